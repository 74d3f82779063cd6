/*
 * Checks menu behaviour: the sound setting saved under sound, where 1 means off, along with its
 * three button icons and the objSounds holder; Replay and Home; and the rate prompt, which prints
 * the store link. Icons, Clicks and Music read the sprites, the click(Clone) children, and how
 * often the first child's AudioSource played.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	static string[] Icons (Scene scene) => new[] { scene.ui.btnSound0, scene.ui.btnSound1, scene.ui.btnSound2 }.Select (b => b.GetComponent<Image> ().sprite.name).ToArray ();

	static int Clicks (Scene scene) => Enumerable.Range (0, scene.ui.objSounds.transform.childCount).Count (i => scene.ui.objSounds.transform.GetChild (i).name == "click(Clone)");

	static int Music (Scene scene) => scene.ui.objSounds.transform.GetChild (0).GetComponent<AudioSource> ().plays;

	/// <summary>What the game printed, such as the store URL it opened.</summary>
	static string Printed (Action action)
	{
		// Swaps Console.Out for a writer and puts it back in finally, so a failing action still
		// restores the console.
		var console = Console.Out;
		var printed = new StringWriter ();
		Console.SetOut (printed);
		try {
			action ();
		} finally {
			Console.SetOut (console);
		}
		return printed.ToString ();
	}

	[Fact]
	public void StartLoadsTheSavedSoundSetting ()
	{
		var scene = Play.Start (() => PlayerPrefs.SetInt ("sound", 1));
		Assert.EndsWith ("panels: cvMenu\nsound off", scene.Screen ());
		Assert.False (scene.ui.objSounds.activeSelf);
		Assert.Equal (new[] { "sound off", "sound off small", "sound off small" }, Icons (scene));
	}

	[Fact]
	public void SoundToggleIsSavedAndSilencesTheClicks ()
	{
		var scene = Play.Start (() => PlayerPrefs.SetInt ("first", 1));
		Assert.Equal (new[] { "sound on", "sound on small", "sound on small" }, Icons (scene));
		Assert.EndsWith ("sound off", scene.Run ("press ButtonSound"));
		Assert.Equal (1, PlayerPrefs.GetInt ("sound"));
		Assert.False (scene.ui.objSounds.activeSelf);
		Assert.Equal (new[] { "sound off", "sound off small", "sound off small" }, Icons (scene));
		// With sound off, a round starts with no click sounds and no music play; once sound is
		// back on, the next start shows two clicks and one music play.
		scene.Run ("press ButtonPlayChallenger");
		Assert.Equal ((0, 0), (Clicks (scene), Music (scene)));

		scene.Run ("press ButtonHome");
		Assert.EndsWith ("sound on", scene.Run ("press ButtonSound"));
		Assert.Equal (0, PlayerPrefs.GetInt ("sound"));
		Assert.True (scene.ui.objSounds.activeSelf);
		Assert.Equal (new[] { "sound on", "sound on small", "sound on small" }, Icons (scene));
		scene.Run ("press ButtonPlayChallenger");
		Assert.Equal ((2, 1), (Clicks (scene), Music (scene)));
	}

	[Fact]
	public void ReplayStartsANewRoundAndHomeShowsTheMenu ()
	{
		var scene = Play.Start (() => {
			PlayerPrefs.SetInt ("first", 1);
			PlayerPrefs.SetInt ("rate", 1);
		});
		scene.Run ("press ButtonPlayChallenger");
		scene.Tap (Play.FindGroup (scene.Board (), n => n >= 2).Value);
		// A rated player's round ends on game over. Replay hides that panel, and half a second
		// later a new round stands at 1:00 with score 0 under the start panel; Home then empties
		// the board.
		Assert.Contains ("panels: cvGameover\n", scene.Run ("wait 60"));

		Assert.Contains ("cvGameover(isHide)", scene.Run ("press ButtonReplay"));
		var screen = scene.Run ("wait 0.5");
		Assert.Contains ("time: 1:00  score: 0", screen);
		Assert.Contains ("panels: cvStartgame\n", screen);
		Assert.All (scene.Board (), row => Assert.Matches ("^[012]{8}$", row));
		Assert.Contains ("time: 0:59", scene.Run ("wait 2"));

		screen = scene.Run ("press ButtonHome");
		Assert.Empty (scene.Board ());
		Assert.Contains ("panels: cvMenu\n", screen);
	}

	[Fact]
	public void RateOpensTheStoreAndShowsTheGameOver ()
	{
		// Yes prints the store link built from Application.identifier and saves rate as 1; No
		// prints nothing and keeps 0. Both swap the rate panel for game over, and the menu's rate
		// button prints the same link.
		const string store = "open market://details?id=" + Application.identifier;
		var scene = Play.Challenge (1);
		Assert.Contains ("panels: cvRate\n", scene.Run ("wait 60"));
		string screen = null;
		Assert.Contains (store, Printed (() => screen = scene.Run ("press ButtonYes")));
		Assert.Equal (1, PlayerPrefs.GetInt ("rate"));
		Assert.Contains ("panels: cvGameover, cvRate(isHide)\n", screen);

		scene = Play.Challenge (1);
		scene.Run ("wait 60");
		Assert.Equal ("", Printed (() => screen = scene.Run ("press ButtonNo")));
		Assert.Equal (0, PlayerPrefs.GetInt ("rate"));
		Assert.Contains ("panels: cvGameover, cvRate(isHide)\n", screen);

		scene = Play.Start ();
		Assert.Contains (store, Printed (() => scene.Run ("press ButtonRate")));
	}
}
