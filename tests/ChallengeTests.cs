/*
 * Drives challenge mode through Play and Scene: a test presses buttons, clicks Box cells and
 * waits, then checks the board rows, score, clock and printed screen. Rows hold eight cells each:
 * gems 0 to 4, bombs 7, stars 8, line clearers 9 and '.' for empty. Play.Challenge has already
 * waited out the two-second start panel, and Tap waits so that each clear and refill settles
 * before a check.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ChallengeTests
{
	static string Time (Scene scene) => scene.challenge.txtTime.GetComponent<UnityEngine.UI.Text> ().text;

	[Fact]
	public void FirstChallengeIsTheTutorial ()
	{
		// Without the saved first flag, the tutorial board has a run of three 3s at columns 2 to 4
		// of row 4, and types 0 to 2 fill the other 77 of the 80 cells. Tapping (3, 4) clears the
		// run for 5 × 3² = 45.
		var scene = Play.Start ();
		var screen = scene.Run ("press ButtonPlayChallenger");
		var board = scene.Board ();
		Assert.Equal ("333", board [4].Substring (2, 3));
		Assert.Equal (77, string.Concat (board).Count (c => "012".Contains (c)));
		Assert.Contains ("panels: cvTutorials\n", screen);

		Assert.StartsWith ("nothing to tap", scene.Run ("click Box0-0"));
		scene.Tap ((3, 4));
		Assert.Equal (45, scene.Score ());
		Assert.Contains ("cvTutorials(isActive)", scene.Run ("wait 1"));

		// OK trades the tutorial for the start panel, and two seconds later the clock has taken
		// its first second.
		screen = scene.Run ("press ButtonOKTutorials");
		Assert.Contains ("cvStartgame", screen);
		Assert.All (scene.Board (), row => Assert.Matches ("^[012]{8}$", row));
		Assert.Contains ("time: 0:59", scene.Run ("wait 2"));

		// OK before the tutorial's tap: the round's first tap is still taken once.
		scene = Play.Start ();
		scene.Run ("press ButtonPlayChallenger");
		scene.Run ("press ButtonOKTutorials");
		scene.Run ("wait 2");
		scene.Tap (Play.FindGroup (scene.Board (), n => n >= 2).Value);
		Assert.Single (Children (scene.ui.objSounds).Split (','), name => name == "eat0(Clone)");
	}

	[Fact]
	public void RoundDealsThreeTypesAndRunsTheClockAfterTheStartPanel ()
	{
		var scene = Play.Start (() => PlayerPrefs.SetInt ("first", 1));
		var screen = scene.Run ("press ButtonPlayChallenger");
		Assert.Equal (10, scene.Board ().Count);
		Assert.All (scene.Board (), row => Assert.Matches ("^[012]{8}$", row));
		Assert.Contains ("time: 1:00", screen);
		Assert.Contains ("panels: cvStartgame\n", screen);

		// The clock holds 1:00 up to 1.9 s and drops to 0:59 at 2 s, as the panel list empties.
		scene.Run ("wait 1.9");
		Assert.Equal ("1:00", Time (scene));
		screen = scene.Run ("wait 0.1");
		Assert.Contains ("time: 0:59", screen);
		Assert.Contains ("panels: \n", screen);
		scene.Run ("wait 1");
		Assert.Equal ("0:58", Time (scene));
	}

	[Fact]
	public void TapClearsAGroupScoresAndBuildsACombo ()
	{
		// A clear of n gems scores 5n², so 3 gems give 45. A second clear in a row shows COMBO 2,
		// while a lone gem scores nothing and drops the combo.
		var (scene, first) = Play.ChallengeWith (n => n >= 2 && n < 5);
		int n = Play.Group (scene.Board (), first.x, first.y).Count;
		scene.Tap (first);
		Assert.Equal (5 * n * n, scene.Score ());
		Assert.DoesNotContain ('.', string.Concat (scene.Board ()));

		var second = Play.FindGroup (scene.Board (), m => m >= 2 && m < 5).Value;
		int m = Play.Group (scene.Board (), second.x, second.y).Count;
		var screen = scene.Tap (second);
		Assert.Equal (5 * n * n + 5 * m * m, scene.Score ());
		Assert.Contains ("combo: COMBO 2", screen);

		var lone = Play.FindGroup (scene.Board (), size => size == 1).Value;
		screen = scene.Tap (lone);
		Assert.Equal (5 * n * n + 5 * m * m, scene.Score ());
		Assert.DoesNotContain ("combo:", screen);
	}

	[Fact]
	public void BombFromFiveClearsItsSquareAndAddsTime ()
	{
		// A group of five leaves one bomb. Its 5 × 5 square, clipped to the board, must hold only
		// gems and the bomb. The bomb itself is not counted, so an inner bomb clears 24 cells for
		// 5 × 24² = 2880.
		var (scene, cell) = Play.ChallengeWith (n => n == 5);
		scene.Tap (cell, 2.5f);
		var board = scene.Board ();
		Assert.Equal (1, Play.Count (board, '7'));
		int y = board.FindIndex (row => row.Contains ('7')), x = board [y].IndexOf ('7');
		var square = Enumerable.Range (x - 2, 5).SelectMany (i => Enumerable.Range (y - 2, 5).Select (j => (i, j))).Where (c => c.i >= 0 && c.i < 8 && c.j >= 0 && c.j < 10).ToList ();
		Assert.All (square, c => Assert.Contains (board [c.j] [c.i], "012347"));
		TapBomb (scene, x, y, 1, square.Count - 1);
	}

	/// <summary>Taps a bomb and pauses, so that only the bombs move the clock, 3 s each; the clear scores 5n².</summary>
	static void TapBomb (Scene scene, int x, int y, int bombs, int cleared)
	{
		int score = scene.Score ();
		scene.Run ("click Box" + x + "-" + y);
		// The pause stops the regular countdown, so across the wait timeCount moves only by the
		// bombs' bonus.
		scene.Run ("click btnPause");
		int time = ControllerScript.timeCount;
		scene.Run ("wait 3");
		Assert.Equal (time + 3 * bombs, ControllerScript.timeCount);
		Assert.Equal (score + 5 * cleared * cleared, scene.Score ());
	}

	[Fact]
	public void BombInABlastGoesOffInTurn ()
	{
		// Seed 31 leaves bombs at (3, 3) and (5, 5). The first blast covers columns and rows 1 to
		// 5 and sets off the second, which covers 3 to 7. That is 25 + 25 − 9 shared = 41 cells,
		// or 39 without the bombs, giving 6 s and 5 × 39² = 7605.
		var scene = Play.Challenge (31);
		scene.Tap ((5, 4), 2.5f);
		scene.Tap ((3, 2), 2.5f);
		var board = scene.Board ();
		Assert.Equal ('7', board [3] [3]);
		Assert.Equal ('7', board [5] [5]);
		Assert.Equal ("77", string.Concat (string.Concat (board).Where (c => "789".Contains (c))));
		TapBomb (scene, 3, 3, 2, 25 + 25 - 9 - 2);
	}

	[Fact]
	public void StarInABlastSetsOffEveryBombAndTheirBlastsClearStarsToo ()
	{
		// Seed 177 leaves stars at (5, 4) and (0, 7) and bombs at (6, 4) and (2, 9), read as
		// board[y][x]. The bomb at (6, 4) reaches the star beside it, both bombs add 6 s, and 33
		// cleared cells score 5 × 33² = 5445. No special piece or empty cell is left afterwards.
		var scene = Play.Challenge (177);
		foreach (var cell in new[] { (6, 3), (2, 8), (5, 4), (0, 7) })
			scene.Tap (cell, 3);
		var board = scene.Board ();
		Assert.Equal ("8787", new string (new[] { board [4] [5], board [4] [6], board [7] [0], board [9] [2] }));
		Assert.Equal ("8787", string.Concat (string.Concat (board).Where (c => "789".Contains (c))));
		TapBomb (scene, 6, 4, 2, 19 + 14);
		Assert.DoesNotContain (string.Concat (scene.Board ()), c => ".789".Contains (c));
	}

	[Fact]
	public void ClockEndsTheRoundWithTheRatePrompt ()
	{
		var (scene, cell) = Play.ChallengeWith (n => n >= 2 && n < 5);
		scene.Tap (cell);
		Assert.Equal ("isShow", scene.challenge.objHigh.GetComponent<Animator> ().lastTrigger);
		int score = scene.Score ();

		// The clock reads 61 minus the seconds since play: 0:11 at 50 s, and 0:10 at 51 s with
		// last10s and a tick sound. At 61 s it reads 0:00, the rate panel shows, the score becomes
		// best, and taps no longer change the board.
		Assert.DoesNotContain ("last10s", scene.Run ("wait 47"));
		var screen = scene.Run ("wait 1");
		Assert.Contains ("last10s", screen);
		Assert.Contains ("tick(Clone)", Children (scene.ui.objSounds));

		screen = scene.Run ("wait 10");
		Assert.Contains ("time: 0:00", screen);
		Assert.Contains ("panels: cvRate\n", screen);
		Assert.Equal (score, PlayerPrefs.GetInt ("best"));
		Assert.Equal (score.ToString (), scene.challenge.txtScoreOver.GetComponent<UnityEngine.UI.Text> ().text);
		var board = scene.Board ();
		scene.Tap (cell);
		Assert.Equal (board, scene.Board ());
	}

	static string Children (GameObject obj) => string.Join (",", Enumerable.Range (0, obj.transform.childCount).Select (i => obj.transform.GetChild (i).name));

	[Fact]
	public void PauseStopsTheClockAndResumeRunsIt ()
	{
		// Paused at 0:59, the clock stays put through 3 s; after Resume the next tick comes within
		// 0.5 s.
		var scene = Play.Challenge (1);
		var screen = scene.Run ("click btnPause");
		Assert.Contains ("panels: cvPause\n", screen);
		Assert.Equal ("0:59", Time (scene));
		scene.Run ("wait 3");
		Assert.Equal ("0:59", Time (scene));

		screen = scene.Run ("press ButtonResume");
		Assert.Contains ("cvPause(isHide)", screen);
		screen = scene.Run ("wait 0.5");
		Assert.Contains ("time: 0:58", screen);
		Assert.Contains ("panels: \n", screen);
		scene.Run ("wait 1");
		Assert.Equal ("0:57", Time (scene));
	}

	[Theory]
	[InlineData (4, "")]
	[InlineData (9, "7")]
	[InlineData (10, "8")]
	public void GroupSizeDecidesThePieceLeft (int size, string piece)
	{
		// Sizes 4, 9 and 10 leave nothing, a bomb and a star; the string gathers every 7, 8 and 9
		// on the board.
		var (scene, cell) = Play.ChallengeWith (n => n == size);
		scene.Tap (cell);
		Assert.Equal (piece, string.Concat (string.Concat (scene.Board ()).Where (c => "789".Contains (c))));
	}

	[Fact]
	public void StarNextToAGroupClearsEveryGemOfItsTypeAndNextToALoneGemNothing ()
	{
		var (scene, cell) = Play.ChallengeWith (n => n >= 10);
		scene.Tap (cell, 2.5f);
		var board = scene.Board ();
		var lone = Play.FindGroup (board, n => n == 1, "79", true).Value;
		int score = scene.Score ();
		scene.Tap (lone, 2.5f);
		Assert.Equal (board, scene.Board ());
		Assert.Equal (score, scene.Score ());

		// board still equals the live board. A 2 to 4 group beside exactly one star clears every
		// gem of its type plus the star: with 20 such gems, 21 cleared give 5 × 21² = 2205.
		var next = Play.FindGroup (board, n => n >= 2 && n < 5, "79", true).Value;
		var group = Play.Group (board, next.x, next.y);
		Assert.Equal (1, group.SelectMany (c => Play.Neighbours (board, c.x, c.y)).Distinct ().Count (c => board [c.y] [c.x] == '8'));
		int cleared = Play.Count (board, board [next.y] [next.x]) + 1;
		scene.Tap (next, 2);
		Assert.Equal (score + 5 * cleared * cleared, scene.Score ());
	}

	[Theory]
	[InlineData (393, 7, 0, 7, 2)]
	[InlineData (939, 4, 0, 2, 3, 1, 4)]
	public void LineClearerFromAFortyClearEmptiesItsColumnsUpToTheEdge (int seed, params int[] taps)
	{
		// Taps are (x, y) pairs. The last one leaves a single line clearer at column 0 or 7, with
		// no bomb in its column or the next one inward. Those 20 cells less the clearer give 5 ×
		// 19² = 1805.
		var scene = Play.Challenge (seed);
		for (int i = 0; i < taps.Length; i += 2) {
			Assert.Equal (0, Play.Count (scene.Board (), '9'));
			scene.Tap ((taps [i], taps [i + 1]), 1.5f);
		}
		var board = scene.Board ();
		Assert.Equal (1, Play.Count (board, '9'));
		int y = board.FindIndex (row => row.Contains ('9')), x = board [y].IndexOf ('9');
		Assert.True (x == 0 || x == 7);
		Assert.DoesNotContain ('7', string.Concat (board.Select (row => row.Substring (System.Math.Max (x - 1, 0), 2))));
		scene.Run ("wait 2");
		int score = scene.Score ();

		scene.Tap ((x, y), 3);
		Assert.Equal (score + 5 * 19 * 19, scene.Score ());
	}

	[Fact]
	public void TenthComboInARowDoublesTheScore ()
	{
		// Nine quick clears build COMBO 9; the tenth doubles its 5n², so 3 gems give 90.
		var scene = Play.Challenge (1);
		for (int combo = 1; combo < 10; combo++)
			scene.Tap (Play.FindGroup (scene.Board (), n => n >= 2 && n < 5).Value, 0.6f);
		var cell = Play.FindGroup (scene.Board (), n => n >= 2 && n < 5).Value;
		int n = Play.Group (scene.Board (), cell.x, cell.y).Count, score = scene.Score ();

		var screen = scene.Tap (cell, 0.6f);
		Assert.Contains ("combo: COMBO 10  multiplier: Score x 2", screen);
		Assert.Equal (score + 2 * 5 * n * n, scene.Score ());
	}

	[Fact]
	public void RatedPlayersAndLaterRoundsGetTheGameOverPanel ()
	{
		// With first and rate saved, the round ends on game over. Without rate the rate panel
		// comes first, and a replayed round then ends on game over.
		var scene = Play.Start (() => {
			PlayerPrefs.SetInt ("first", 1);
			PlayerPrefs.SetInt ("rate", 1);
		});
		scene.Run ("press ButtonPlayChallenger");
		Assert.Contains ("panels: cvGameover\n", scene.Run ("wait 62"));

		scene = Play.Start (() => PlayerPrefs.SetInt ("first", 1));
		scene.Run ("press ButtonPlayChallenger");
		Assert.Contains ("panels: cvRate\n", scene.Run ("wait 62"));
		scene.Run ("press ButtonNo");
		scene.Run ("press ButtonReplay");
		Assert.Contains ("panels: cvGameover\n", scene.Run ("wait 63"));
	}
}
