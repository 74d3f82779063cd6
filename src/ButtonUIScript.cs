/*
 * Handles menu and in-game buttons for two modes: a Challenger mode driven by ControllerScript and
 * a classic mode driven by ControllerLevelScript. It switches each mode's root objects and overlay
 * canvases on and off. A static sound flag, loaded from and saved to PlayerPrefs, decides whether
 * a handler spawns prefSoundButton under objSounds as a click. Canvases are hidden by firing an
 * Animator "isHide" trigger. Some follow-up work is delayed half a second through Invoke.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ButtonUIScript : MonoBehaviour
{
	public GameObject cvMenu;
	public GameObject cvGameover;
	public GameObject cvPause;
	public GameObject cvRate;
	public GameObject cvStartgame;
	public GameObject cvTutorials;
	public GameObject cvNextClassic;
	public GameObject cvGameoverClassic;
	public GameObject cvPauseClassic;

	public GameObject objRoot;
	private ControllerScript controller;


	public GameObject objRootClassic;

	public GameObject objSounds;

	/// <summary>
	/// 0 means sound on and 1 means off. It is static, so ButtonScript reads the same value. A
	/// "sound" key that was never saved reads as 0, which is on.
	/// </summary>
	public static int sound = 0;

	/// <summary>
	/// Sprites 0 and 2 show the on state, and 1 and 3 the off state; btnSound0 uses the first
	/// sprite of each pair, and the other two buttons use the second.
	/// </summary>
	public Sprite[] sprSounds;

	public Button btnSound0;

	public Button btnSound1;

	public Button btnSound2;

	public static bool isLoadAds;

	string idBanner = "YOUR_BANNER_AD_UNIT_ID";
	string idFull = "YOUR_INTERSTITIAL_AD_UNIT_ID";

	public GameObject objChallenger;
	public GameObject UIChallenger;

	public GameObject objClassic;
	public GameObject UIClassic;
	public GameObject objBackgroundClassic;


	public GameObject prefSoundButton;

	void Awake ()
	{
	}

	void OnFullLoaded ()
	{
		isLoadAds = true;
	}

	void OnFullClose ()
	{
		isLoadAds = false;
	}

	// Use this for initialization
	void Start ()
	{
		controller = objRoot.GetComponent<ControllerScript> ();

		sound = PlayerPrefs.GetInt ("sound");

		// Only the off state is applied here; when sound is 0, the objects and sprites keep their
		// scene setup.
		if (sound == 1) {
			objSounds.SetActive (false);
			btnSound0.GetComponent<Image> ().sprite = sprSounds [1];
			btnSound1.GetComponent<Image> ().sprite = sprSounds [3];
			btnSound2.GetComponent<Image> ().sprite = sprSounds [3];
		}

	}

	void OnApplicationFocus (bool focus)
	{
	}

	public void ButtonPlayChallenger ()
	{
		cvMenu.GetComponent<Animator> ().enabled = false;
		cvMenu.SetActive (false);

		objChallenger.SetActive (true);
		UIChallenger.SetActive (true);

		// A missing "first" key reads as 0, so the tutorial runs only on the first Challenger
		// start; the key is written before the tutorial begins.
		if (PlayerPrefs.GetInt ("first") == 0) {

			PlayerPrefs.SetInt ("first", 1);

			ControllerScript.isTutorials = true;

			cvTutorials.SetActive (true);

			controller.StartTutorials ();
		} else {
			cvStartgame.SetActive (true);
		
			controller.StartGame ();
		}
		// Both branches share this reset, which runs after StartTutorials or StartGame returns.
		ControllerScript.timeCount = 60;
		ControllerScript.scoreCount = 0;

		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
			// Plays the AudioSource found by index on objSounds' first child, so child order under
			// objSounds matters.
			objSounds.transform.GetChild (0).GetComponent<AudioSource> ().Play ();
		}
	}

	public void ButtonPlayClassic ()
	{
		cvMenu.GetComponent<Animator> ().enabled = false;
		cvMenu.SetActive (false);

		objClassic.SetActive (true);
		UIClassic.SetActive (true);
		objBackgroundClassic.SetActive (true);



		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
			objSounds.transform.GetChild (0).GetComponent<AudioSource> ().Play ();
		}
	}

	public void ButtonSound ()
	{
		if (sound == 0) {

			sound = 1;

			PlayerPrefs.SetInt ("sound", 1);

			// Turning sound off deactivates objSounds, which holds the spawned clicks and the
			// indexed AudioSource.
			objSounds.SetActive (false);

			btnSound0.GetComponent<Image> ().sprite = sprSounds [1];
			btnSound1.GetComponent<Image> ().sprite = sprSounds [3];
			btnSound2.GetComponent<Image> ().sprite = sprSounds [3];
		} else {
			// Only the switch to on spawns a click; the click is parented while objSounds is still
			// inactive and becomes active with it a few lines below.
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;

			sound = 0;

			PlayerPrefs.SetInt ("sound", 0);

			objSounds.SetActive (true);

			btnSound0.GetComponent<Image> ().sprite = sprSounds [0];
			btnSound1.GetComponent<Image> ().sprite = sprSounds [2];
			btnSound2.GetComponent<Image> ().sprite = sprSounds [2];
		}
	}

	public void ButtonRate ()
	{
		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
		}
			
		Application.OpenURL ("market://details?id=" + Application.identifier);
	}

	public void ButtonLeaderboard (int type)
	{
		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
		}
	}

	public void ButtonHome ()
	{
		cvMenu.SetActive (true);
		cvPause.SetActive (false);
		cvGameover.SetActive (false);
		cvNextClassic.SetActive (false);
		cvPauseClassic.SetActive (false);
		cvGameoverClassic.SetActive (false);

		objChallenger.SetActive (false);
		UIChallenger.SetActive (false);

		objClassic.SetActive (false);
		UIClassic.SetActive (false);
		objBackgroundClassic.SetActive (false);
	}

	public void ButtonReplay ()
	{
		cvGameover.GetComponent<Animator> ().SetTrigger ("isHide");
		cvPause.GetComponent<Animator> ().SetTrigger ("isHide");

		// Invoke finds the method by its name, so renaming replay breaks this call without a
		// compile error; replay runs 0.5 seconds after both hide triggers.
		Invoke ("replay", 0.5f);

		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
		}
	}

	void replay ()
	{
		cvStartgame.SetActive (true);

		ControllerScript.timeCount = 60;
		ControllerScript.scoreCount = 0;

		controller.ReLoad ();

		// A second click is spawned here, half a second after the one ButtonReplay made.
		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
			objSounds.transform.GetChild (0).GetComponent<AudioSource> ().Play ();
		}
	}

	public void ButtonReplayClassic ()
	{
		cvGameoverClassic.GetComponent<Animator> ().SetTrigger ("isHide");

		Invoke ("replayClassic", 0.5f);

		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
		}
	}

	void replayClassic ()
	{
		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
			objSounds.transform.GetChild (0).GetComponent<AudioSource> ().Play ();
		}

		cvGameoverClassic.GetComponent<Animator> ().SetTrigger ("isHide");
		cvPauseClassic.GetComponent<Animator> ().SetTrigger ("isHide");

		// Clears the classic pause flag that ButtonPauseClassic sets, before ReplayGame is called.
		ControllerLevelScript.isPause = false;

		objRootClassic.GetComponent<ControllerLevelScript> ().ReplayGame ();
	}

	public void ButtonResumeClassic ()
	{
		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
		}

		ControllerLevelScript.isPause = false;
		cvPauseClassic.GetComponent<Animator> ().SetTrigger ("isHide");
	}

	public void ButtonNextClassic ()
	{
		// Unpauses and starts the next level without spawning a click, unlike the other classic
		// handlers.
		ControllerLevelScript.isPause = false;

		cvNextClassic.GetComponent<Animator> ().SetTrigger ("isHide");

		objRootClassic.GetComponent<ControllerLevelScript> ().StartGame ();
	}

	public void ButtonPauseClassic ()
	{
		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
		}
		// In this class, classic mode pauses only through this static flag, with no Pause call of
		// the kind ButtonScript makes.
		ControllerLevelScript.isPause = true;


		cvPauseClassic.SetActive (true);
	}

	public void ButtonShare ()
	{
		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
		}
	}

	public void ButtonResume ()
	{
		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
		}
		cvPause.GetComponent<Animator> ().SetTrigger ("isHide");
		// Delays controller.Resume by half a second after the hide trigger; the string must match
		// the resume method's name.
		Invoke ("resume", 0.5f);

	}

	void resume ()
	{
		controller.Resume ();
	}

	public void ButtonYes ()
	{
		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
		}
		PlayerPrefs.SetInt ("rate", 1);
		cvRate.GetComponent<Animator> ().SetTrigger ("isHide");

		cvGameover.SetActive (true);

		Application.OpenURL ("market://details?id=" + Application.identifier);
	}

	public void ButtonNo ()
	{
		if (sound == 0) {
			GameObject objSoundButton = Instantiate (prefSoundButton);
			objSoundButton.transform.parent = objSounds.transform;
		}
		cvRate.GetComponent<Animator> ().SetTrigger ("isHide");

		cvGameover.SetActive (true);
	}

	public void ButtonOKTutorials ()
	{
		cvTutorials.GetComponent<Animator> ().SetTrigger ("isHide");

		cvStartgame.SetActive (true);

		// Reloads the Challenger board after the tutorial, then resets the counters that
		// ButtonPlayChallenger also set.
		controller.ReLoad ();

		ControllerScript.timeCount = 60;
		ControllerScript.scoreCount = 0;
	}

	public void ButtonAchievements ()
	{
	}
}
