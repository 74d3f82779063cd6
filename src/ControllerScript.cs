/*
 * Runs a tap-to-clear gem board of 8 columns by 10 rows. arrRoot holds each cell's type code and
 * objRoot the cell object whose first child is its gem, and the two must be kept in step.
 * StartGame or StartTutorials fill the board, and TimeStart drives a self-rescheduling one-second
 * countdown that ends the round. BoxClick resolves one tap as a coroutine: it clears a same-color
 * group or a special piece, fires chained pieces in waves, drops and spawns gems to fill the gaps,
 * then adds the score. Type codes 0 to 4 are colors, 7 clears a 5x5 square, 8 clears every gem of
 * one color, 9 clears three full columns, and -1 marks an emptied cell. isCalculate, isPause,
 * timeCount, scoreCount and bestCount are public static, so other scripts share them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Must sit on the object whose children are the 8 column objects, each holding 10 cell objects
/// with a BoxCollider2D, since both board builders index transform.GetChild(j).GetChild(i).
/// </summary>
public class ControllerScript : MonoBehaviour
{
	/// <summary>
	/// Indexed [column][row]. Refills move gems from lower row numbers to higher ones, so row 9 is
	/// the bottom.
	/// </summary>
	private GameObject[][] objRoot;
	/// <summary>
	/// Type code per cell, with the same indexing as objRoot. A cell is set to -1 as soon as it is
	/// queued or cleared, so later scans in the same tap skip it.
	/// </summary>
	private int[][] arrRoot;
	/// <summary>
	/// Indexed by type code; this is the prefab instantiated as a cell's gem.
	/// </summary>
	public GameObject[] prefListObjectInBox;
	/// <summary>
	/// A new 9 piece takes one sprite from here by Random.Range(0, 6), so at least six entries are
	/// needed.
	/// </summary>
	public Sprite[] spr3x3;
		
	public GameObject prefEffectStar;
	public GameObject prefEffectBom5x5;
	public GameObject prefEffectStar2;
	public GameObject prefEfectDot;
	public GameObject prefEffect3x3;
	public GameObject prefEffectTime;
	public GameObject objCanvas;

	/// <summary>
	/// Indexed by the color codes 0 to 4 to tint particles; the burst of a tapped 9 picks from
	/// indices 0 to 3.
	/// </summary>
	public Color[] listColor;

	public GameObject txtTime;
	/// <summary>
	/// Three fill images, one per minute left. Their fills are t/60, t/60-1 and t/60-2, which Image
	/// clamps to 0..1, so 150 seconds shows 1, 1 and 0.5.
	/// </summary>
	public GameObject[] Timebar;	
	public GameObject objTime10s;
	public Text objScore;
	public GameObject objCombo;
	public GameObject objScoreX;
	public GameObject objHigh;	
	/// <summary>
	/// Makes the high-score animation fire only the first time the score passes the best; ReLoad
	/// clears it.
	/// </summary>
	private bool isShowHigh = false;
	
	public GameObject cvGameover;
	public GameObject txtScoreOver;
	public GameObject txtBestOver;

	public GameObject cvRate;
	public GameObject cvTutorials;

	public GameObject objSounds;
	public GameObject prefSoundEat0;
	public GameObject prefSoundEat1;
	public GameObject prefSoundEat5x5;
	public GameObject prefSoundEatStar;
	public GameObject prefSoundEat3x3;
	public GameObject prefSoundRoiKC;
	public GameObject prefSoundAddtime;
	public GameObject prefSound10s;

	/// <summary>
	/// Held true while BoxClick or ReLoad is changing the board.
	/// </summary>
	public static bool isCalculate = false;
	/// <summary>
	/// Set by game over and Pause, and cleared by Resume.
	/// </summary>
	public static bool isPause = true;	
	/// <summary>
	/// Seconds left. TimeStart takes one away each second and AddTime gives three back.
	/// </summary>
	public static int timeCount = 60;
	public static int scoreCount = 0;
	public static int bestCount;
	/// <summary>
	/// Counts successful clears in a row. A failed tap, a tap on an 8, or ResetCombo two seconds
	/// after a tap sets it back to zero. Each full ten raises the score multiplier by one.
	/// </summary>
	private int countCombo;

	private bool a100k = false;
	private bool a500k = false;
	private bool a1m = false;
	private bool a2m = false;
	private bool a10m = false;

	public static bool isTutorials;

	/// <summary>
	/// Lets the rate prompt take the place of the game-over screen only on this component's first
	/// game over.
	/// </summary>
	private bool isFirstPlay=true;
	void OnEnable()
	{
		// GetInt returns 0 when "best" was never stored.
		bestCount = PlayerPrefs.GetInt ("best");	
	}

	private string title = "Pop Jewel Legend";
	private string message = "Are you ready for new challenge! Fight for it!";
	/// <summary>
	/// Defaults for the notification; second is one day, 86400 seconds. GetNotification can
	/// overwrite message and second.
	/// </summary>
	private int second = 24 * 60 * 60;

	void Start()
	{
		StartCoroutine(GetNotification());
	}

	/// <summary>
	/// Downloads a published CSV sheet and keeps only the lines that contain this app's identifier.
	/// From the first such line, field 1 becomes message and field 2 the delay in seconds. On a
	/// request error the defaults stay.
	/// </summary>
	private IEnumerator GetNotification()
	{
		string url = "https://docs.google.com/spreadsheets/d/SPREADSHEET_ID/pub?gid=SHEET_GID&single=true&output=csv";
		WWW www = new WWW (url);
		// Yielding the WWW suspends the coroutine until the download finishes.
		yield return www;
		if (www.error == null) {
			var strArr = www.text.Split(new char[] {'\n'});
			strArr = strArr.Where(val => val.Contains(Application.identifier)).ToArray();
			var str = strArr [0].Split (new char[] { ',' });
			message = str [1];
			second = int.Parse(str [2]);
		}

	}

	/// <summary>
	/// Destroys the gem under every cell and rebuilds the board through StartGame, holding
	/// isCalculate true meanwhile. Clearing isShowHigh lets the high-score animation play again.
	/// </summary>
	public void ReLoad()
	{
		isShowHigh = false;

		isCalculate = true;
		for (int j = 0; j < 8; j++) {
			for (int i = 0; i < 10; i++) {	
				Destroy (objRoot [j] [i].transform.GetChild (0).gameObject);
			}
		}
		StartGame ();
		isCalculate = false;
	}

	/// <summary>
	/// Builds a fixed tutorial board in which only three gems can be tapped. Gems drop in the same
	/// way as in StartGame.
	/// </summary>
	public void StartTutorials()
	{
		objRoot = new GameObject[8][];
		arrRoot = new int[8][];

		for (int j = 0; j < 8; j++) {
			objRoot [j] = new GameObject[10];
			arrRoot [j] = new int[10];

			for (int i = 0; i < 10; i++) {
				objRoot [j] [i] = transform.GetChild (j).GetChild (i).gameObject;
				// Cells (2,4), (3,4) and (4,4) get type 3, which the random fill of 0 to 2 never
				// produces, so they form a group of exactly three. Only these cells keep their
				// colliders enabled.
				if ((j == 2 || j == 3 || j == 4) && i == 4) {
					arrRoot [j] [i] = 3;
				} else {
					arrRoot [j] [i] = Random.Range (0, 3);
					objRoot [j] [i].GetComponent<BoxCollider2D> ().enabled = false;
				}
				GameObject temp = Instantiate (prefListObjectInBox [arrRoot [j] [i]]);
				temp.transform.parent = objRoot [j] [i].transform;
				// Each gem starts 8.825 units above its cell, in local space, and eases down onto
				// the cell over 0.8 seconds.
				temp.transform.localPosition = new Vector3 (0, 8.825f);
				iTween.MoveTo (temp, iTween.Hash ("position", objRoot [j] [i].transform.position, "time", 0.8f, "easetype", iTween.EaseType.easeOutBack));
			}
		}
		// Only bars 1 and 2 are emptied here; bar 0 keeps whatever fill it had.
		Timebar [1].GetComponent<Image> ().fillAmount = 0;
		Timebar [2].GetComponent<Image> ().fillAmount = 0;
		txtTime.GetComponent<Text> ().text = ConvertTime (60);
	}

	public IEnumerator ActiveAnimation2Tutorials()
	{
		// The tutorial canvas animation is triggered two seconds after this coroutine starts.
		yield return new  WaitForSeconds (2);
		cvTutorials.GetComponent<Animator> ().SetTrigger ("isActive");
	}

	/// <summary>
	/// Resets the score text, the warning and the music volume, then builds a fresh random board of
	/// 80 gems that drop into place.
	/// </summary>
	public void StartGame()
	{
		objScore.text = 0.ToString ();
		objTime10s.SetActive (false);
		objSounds.GetComponent<AudioSource> ().volume = 0.5f;
		// A child under cell (0,0) means a board already exists, so every old gem is destroyed
		// before the new ones are made.
		if (transform.GetChild (0).GetChild (0).childCount > 0) {
			for (int j = 0; j < 8; j++) {
				for (int i = 0; i < 10; i++) {	
					Destroy (objRoot [j] [i].transform.GetChild (0).gameObject);
				}
			}
		}
		objRoot = new GameObject[8][];
		arrRoot = new int[8][];
		for (int j = 0; j < 8; j++) {
			objRoot [j] = new GameObject[10];
			arrRoot [j] = new int[10];
			for (int i = 0; i < 10; i++) {
				objRoot [j] [i] = transform.GetChild (j).GetChild (i).gameObject;
				// Turns every collider back on, undoing the ones StartTutorials disabled.
				objRoot [j] [i].GetComponent<BoxCollider2D> ().enabled = true;
				// A fresh board uses only types 0 to 2, while the refill in BoxClick draws from 0
				// to 4.
				arrRoot [j] [i] = Random.Range (0, 3);
				GameObject temp = Instantiate (prefListObjectInBox [arrRoot [j] [i]]);
				temp.transform.parent = objRoot [j] [i].transform;
				temp.transform.localPosition = new Vector3 (0, 8.825f);
				iTween.MoveTo (temp, iTween.Hash ("position", objRoot [j] [i].transform.position, "time", 0.8f, "easetype", iTween.EaseType.easeOutBack));
			}
		}
		Timebar [0].GetComponent<Image> ().fillAmount = 1;
		Timebar [1].GetComponent<Image> ().fillAmount = 0;
		Timebar [2].GetComponent<Image> ().fillAmount = 0;
		txtTime.GetComponent<Text> ().text = ConvertTime (60);
	}

	/// <summary>
	/// Takes one second off, redraws the bars and the clock, and either schedules itself again in
	/// one second or ends the round.
	/// </summary>
	public void TimeStart()
	{
		timeCount -= 1;
		Timebar [0].GetComponent<Image> ().fillAmount = ((float)timeCount)/60;
		Timebar [1].GetComponent<Image> ().fillAmount = ((float)timeCount)/60-1;
		Timebar [2].GetComponent<Image> ().fillAmount = ((float)timeCount)/60-2;
		txtTime.GetComponent<Text> ().text = ConvertTime (timeCount);
		if (timeCount > 0) {
			
			// The warning object, the tick sound and the quieter music apply only when
			// ButtonUIScript.sound is 0, the same value every sound here checks before playing.
			if (timeCount < 11) {
				if (ButtonUIScript.sound == 0) {
					objTime10s.SetActive (true);
					Instantiate (prefSound10s, objSounds.transform);
					objSounds.GetComponent<AudioSource> ().volume = 0.3f;
				}
			}
			else
				objSounds.GetComponent<AudioSource> ().volume = 0.5f;
			
			// Cancelling first means a second caller, such as Resume, cannot leave two one-second
			// chains running.
			CancelInvoke ("TimeStart");
			Invoke ("TimeStart", 1);
		}
		else {
			isPause = true;
			// The comparison is >=, so a tie still saves. This is the only place the best score is
			// written to PlayerPrefs; BoxClick raises bestCount only in memory.
			if (scoreCount >= bestCount) {
				bestCount = scoreCount;
				PlayerPrefs.SetInt ("best", bestCount);
			}	
			txtScoreOver.GetComponent<Text> ().text = scoreCount.ToString ();
			txtBestOver.GetComponent<Text> ().text = bestCount.ToString ();
			objSounds.transform.GetChild(1).GetComponent<AudioSource> ().Play ();

			// The rate canvas appears only while the "rate" pref is 0, and only once per
			// component.
			if (PlayerPrefs.GetInt ("rate") == 0 && isFirstPlay) {
				cvRate.SetActive (true);
				isFirstPlay = false;
			} else {
				cvGameover.SetActive (true);
			}
		}
	}

	public void Pause()
	{
		// Stopping the pending TimeStart freezes the clock.
		CancelInvoke ("TimeStart");
		isPause = true;
	}
	public void Resume()
	{
		// TimeStart runs at once, so resuming takes one second off the clock right away and
		// restarts the one-second chain.
		TimeStart ();
		isPause = false;
		isCalculate = false;
	}

	/// <summary>
	/// Resolves one tap on the cell named boxName. The first part handles the tapped piece: a 7, a
	/// 9, a color group, or an 8, which only resets the combo. The chained-pieces loop and the
	/// follow-ups of a caught 8 come next, then the refill, and the score comes last.
	/// </summary>
	public IEnumerator BoxClick (string boxName) {

		isCalculate = true;
		// The name is "x-y" with a one-digit column: "3-7" gives x = 3 from the first character
		// and y = 7 from everything after the dash.
		int x = int.Parse (boxName.Remove (1));
		int y = int.Parse (boxName.Remove(0,2));
		int typeOfBox = arrRoot [x] [y];
		int countEat = 0;
		bool is5x5Lighting = false;
		bool is3x10Lighting = false;
		bool isCreate3x10 = false;
		int countCreate3x10 = 0;
		int countCreate = 0;

		List<string> listBoxEat = new List<string> ();
		// The flood-fill queue starts at the tapped cell, which is not in listBoxEat until a
		// same-type neighbour adds it back. So a lone gem leaves listBoxEat empty, and a group of
		// n leaves all n cells in it.
		List<string> listBoxCheck = new List<string> (){(x+"-"+y)};
		// Pieces hit by a blast are queued here and in list3x10, and each is set to -1 as it is
		// queued so it can be queued only once.
		List<string> list5x5 = new List<string> ();
		List<string> list3x10 = new List<string> ();

		// A tapped 7 sends a time bonus to the clock and clears the 5x5 square around it, clipped
		// to the board. The 7 itself is not counted in countEat.
		if (typeOfBox == 7) {
			if (ButtonUIScript.sound == 0) {
				Instantiate (prefSoundEat5x5, objSounds.transform);
			}
			GameObject timeAdd = Instantiate (prefEffectTime);
			timeAdd.transform.parent = objCanvas.transform;
			timeAdd.GetComponent<RectTransform> ().position = Camera.main.WorldToScreenPoint (objRoot [x] [y].transform.position);
			// AddTime runs when the floating time label reaches canvas child 0.
			iTween.MoveTo (timeAdd, iTween.Hash ("position", objCanvas.transform.GetChild (0).GetComponent<RectTransform> ().position, "time", 1f, "easetype", iTween.EaseType.easeOutCubic, "oncompletetarget", this.gameObject, "oncomplete", "AddTime"));

			countCombo += 1;
			if (countCombo > 1) {
				objCombo.GetComponent<Text> ().text = "COMBO " + countCombo.ToString ();
				objCombo.GetComponent<Animator> ().SetTrigger ("isActive");
				// Integer division: combo 9 shows no multiplier, 10 to 19 show "Score x 2", and 20
				// shows x 3. The same formula scales the score at the end.
				if (countCombo / 10 > 0) {
					objScoreX.SetActive (true);
					objScoreX.GetComponent<Text> ().text = "Score x " + (countCombo / 10 + 1);
				} else
					objScoreX.SetActive (false);
			}
			arrRoot [x] [y] = -1;
			Destroy (objRoot [x] [y].transform.GetChild (0).gameObject);
			GameObject effB = Instantiate (prefEffectBom5x5, objRoot [x] [y].transform.position, Quaternion.identity);
			Destroy (effB, 1.5f);
			yield return new  WaitForSeconds (0.1f);
			// The loop covers columns x-2 to x+2 and rows y-2 to y+2; for x = 0 only columns 0 to
			// 2 pass the bounds check.
			for (int j = x - 2; j < x + 3; j++) {
				for (int i = y - 2; i < y + 3; i++) {
					if (j >= 0 && i >= 0 && j <= 7 && i <= 9) {
						if (j != x || i != y) {
							if (arrRoot [j] [i] == 7) {
								list5x5.Add (j + "-" + i);
							}  else if (arrRoot [j] [i] == 8) {
								// An 8 inside the blast is destroyed and counted, and it also arms
								// the board-wide 7 follow-up that runs after the chain.
								is5x5Lighting = true;
							
								Destroy (objRoot [j] [i].transform.GetChild (0).gameObject);
								countEat++;
							}else if (arrRoot [j] [i] == 9) {
								list3x10.Add (j + "-" + i);
							}else {
								if (arrRoot [j] [i] != -1) {
									GameObject eff = Instantiate (prefEffectStar2, objRoot [j] [i].transform.position, Quaternion.identity);
									eff.GetComponent<ParticleSystem> ().startColor = listColor [arrRoot [j] [i]];
									eff.transform.localEulerAngles = new Vector3 (0, 0, 45);
									Destroy (eff, 2f);
								}
								Destroy (objRoot [j] [i].transform.GetChild (0).gameObject);

								countEat++;
							}
							arrRoot [j] [i] = -1;
						}
					}
				}
			}
			yield return new WaitForSeconds (0.1f);
		}else if (typeOfBox == 9) {

			if (ButtonUIScript.sound == 0) {
				Instantiate (prefSoundEat3x3, objSounds.transform);
			}

			countCombo += 1;
			if (countCombo > 1) {
				objCombo.GetComponent<Text> ().text = "COMBO " + countCombo.ToString ();
				objCombo.GetComponent<Animator> ().SetTrigger ("isActive");
				if (countCombo / 10 > 0) {
					objScoreX.SetActive (true);
					objScoreX.GetComponent<Text> ().text = "Score x " + (countCombo / 10 + 1);
				} else
					objScoreX.SetActive (false);
			}
			arrRoot [x] [y] = -1;

			GameObject effSt = Instantiate (prefEffectStar2, objRoot [x] [y].transform.position, Quaternion.identity);
			effSt.GetComponent<ParticleSystem> ().startColor = listColor [Random.Range(0,4)];
			effSt.transform.localEulerAngles = new Vector3 (0, 0, 45);
			Destroy (effSt, 2f);
		
			Destroy (objRoot [x] [y].transform.GetChild (0).gameObject);
			// Column effects are placed only in row y, and only for columns that exist.
			for (int j = x - 1; j < x + 2; j++) {
				if (j >= 0 && j <= 7) {
					GameObject effB = Instantiate (prefEffect3x3, objRoot [j] [y].transform.position, Quaternion.identity);
					Destroy (effB, 2f);
				}
			}
			yield return new WaitForSeconds (0.1f);

			for (int j = x - 1; j < x + 2; j++) {
				for (int i = 0; i < 10; i++) {
					if (j >= 0 && j <= 7) {
						if (j != x || i != y) {
							if (arrRoot [j] [i] == 7) {
								list5x5.Add (j + "-" + i);
							}  else if (arrRoot [j] [i] == 8) {
								is3x10Lighting = true;
								Destroy (objRoot [j] [i].transform.GetChild (0).gameObject);
								countEat++;
							} else if (arrRoot [j] [i] == 9) {
								list3x10.Add (j + "-" + i);
							}else {
								if (arrRoot [j] [i] != -1) {
									GameObject eff = Instantiate (prefEffectStar2, objRoot [j] [i].transform.position, Quaternion.identity);
									eff.GetComponent<ParticleSystem> ().startColor = listColor [arrRoot [j] [i]];
									eff.transform.localEulerAngles = new Vector3 (0, 0, 45);
									Destroy (eff, 2f);
								}
								Destroy (objRoot [j] [i].transform.GetChild (0).gameObject);
								countEat++;
							}
							arrRoot [j] [i] = -1;
						}
					}
				}
			}
			yield return new WaitForSeconds (0.1f);
		}else if(typeOfBox != 8){
			
			// Collects the 8s touching the group; each is set to -1 at once so it is picked up and
			// counted only once.
			List<string> listLighting = new List<string> ();

			// Breadth-first fill over the four neighbours. Each dequeued cell adds same-type
			// neighbours that are not yet in listBoxEat to both the queue and the eaten list.
			while (listBoxCheck.Count > 0) {
				int tempX = int.Parse (listBoxCheck [0].Remove (1));
				int tempY = int.Parse (listBoxCheck [0].Remove (0, 2));

				if (tempX - 1 >= 0 && !listBoxEat.Contains (tempX - 1 + "-" + tempY)) {
					if (arrRoot [tempX - 1] [tempY] == typeOfBox) {
						listBoxCheck.Add (tempX - 1 + "-" + tempY);
						listBoxEat.Add (tempX - 1 + "-" + tempY);
						countEat++;
					} else if (arrRoot [tempX - 1] [tempY] == 8) {
						listLighting.Add (tempX - 1 + "-" + tempY);
						arrRoot [tempX - 1][tempY] = -1;
						countEat++;
					}
				}
				if (tempX + 1 <= 7 && !listBoxEat.Contains (tempX + 1 + "-" + tempY)) {
					if (arrRoot [tempX + 1] [tempY] == typeOfBox) {
						listBoxCheck.Add (tempX + 1 + "-" + tempY);
						listBoxEat.Add (tempX + 1 + "-" + tempY);
						countEat++;
					} else if (arrRoot [tempX + 1] [tempY] == 8) {
						listLighting.Add (tempX + 1 + "-" + tempY);
						arrRoot [tempX + 1][tempY] = -1;
						countEat++;
					}
				}
				if (tempY - 1 >= 0 && !listBoxEat.Contains (tempX + "-" + (tempY - 1))) {
					if (arrRoot [tempX] [tempY - 1] == typeOfBox) {
						listBoxCheck.Add (tempX + "-" + (tempY - 1));
						listBoxEat.Add (tempX + "-" + (tempY - 1));
						countEat++;
					} else if (arrRoot [tempX] [tempY - 1] == 8) {
						listLighting.Add (tempX + "-" + (tempY - 1));
						arrRoot [tempX][tempY - 1] = -1;
						countEat++;
					}
				}
				if (tempY + 1 <= 9 && !listBoxEat.Contains (tempX + "-" + (tempY + 1))) {
					if (arrRoot [tempX] [tempY + 1] == typeOfBox) {
						listBoxCheck.Add (tempX + "-" + (tempY + 1));
						listBoxEat.Add (tempX + "-" + (tempY + 1));
						countEat++;
					} else if (arrRoot [tempX] [tempY + 1] == 8) {
						listLighting.Add (tempX + "-" + (tempY + 1));
						arrRoot [tempX][tempY + 1] = -1;
						countEat++;
					}
				}
				listBoxCheck.RemoveAt (0);
			}
			// More than one means at least two connected gems; a count of exactly one cannot
			// occur.
			if (listBoxEat.Count > 1) {
				
				if (ButtonUIScript.sound == 0) {
					Instantiate (prefSoundEat0, objSounds.transform);
				}

				GameObject effSt = Instantiate (prefEffectStar, objRoot [x] [y].transform.position, Quaternion.identity);
				Destroy (effSt, 5f);
				for (int i = 0; i < listBoxEat.Count; i++) {
					int temX = int.Parse (listBoxEat [i].Remove (1));
					int temY = int.Parse (listBoxEat [i].Remove (0, 2));
					GameObject gem = objRoot [temX] [temY].transform.GetChild (0).gameObject;
					// The gem is unparented so the refill cannot move it with its cell. It slides
					// to the tapped cell and is destroyed after 0.3 seconds.
					gem.transform.parent = null;
					gem.GetComponent<Animator> ().SetTrigger ("isEat");
					Destroy (gem, 0.3f);
					iTween.MoveTo (gem, objRoot [x] [y].transform.position, 0.3f);
					arrRoot [temX] [temY] = -1;
				}

				Invoke ("CreateSoundEat1", 0.3f);
				countCombo += 1;
				if (countCombo > 1) {
					objCombo.GetComponent<Text> ().text = "COMBO " + countCombo.ToString ();
					objCombo.GetComponent<Animator> ().SetTrigger ("isActive");
					if (countCombo / 10 > 0) {
						objScoreX.SetActive (true);
						objScoreX.GetComponent<Text> ().text = "Score x " + (countCombo / 10 + 1);
					} else
						objScoreX.SetActive (false);
				}

				// Stars touching the group clear every remaining gem of the tapped color. Dots fly
				// from the first star to each star and to each target, then after short waits
				// those gems are destroyed and counted.
				if (listLighting.Count > 0) {
					int posX = int.Parse (listLighting [0].Remove (1));
					int posY = int.Parse (listLighting [0].Remove (0, 2));
				
					yield return new WaitForSeconds (0.1f);
					for (int i = 0; i < listLighting.Count; i++) {
						int temX = int.Parse (listLighting [i].Remove (1));
						int temY = int.Parse (listLighting [i].Remove (0, 2));
						GameObject effD = Instantiate (prefEfectDot, objRoot [posX] [posY].transform.position, Quaternion.identity);
						effD.GetComponent<SpriteRenderer>().color = listColor [typeOfBox];
						effD.transform.GetChild (0).GetComponent<ParticleSystem>().startColor = listColor [typeOfBox];
						iTween.MoveTo (effD, objRoot [temX] [temY].transform.position, 0.5f);
						Destroy (effD, 0.5f);
					}
					for (int j = 0; j < 8; j++) {
						for (int i = 0; i < 10; i++) {
					
							if (arrRoot [j] [i] == typeOfBox) {
								GameObject effD = Instantiate (prefEfectDot, objRoot [posX] [posY].transform.position, Quaternion.identity);
								effD.GetComponent<SpriteRenderer>().color = listColor [typeOfBox];
								effD.transform.GetChild (0).GetComponent<ParticleSystem>().startColor = listColor [typeOfBox];
								iTween.MoveTo (effD, objRoot [j] [i].transform.position, 0.5f);
								Destroy (effD, 0.5f);
							}
						}
					}
				
					yield return new WaitForSeconds (0.1f);

					if (ButtonUIScript.sound == 0) {
						Instantiate (prefSoundEatStar, objSounds.transform);
					}
					yield return new WaitForSeconds (0.1f);
					for (int i = 0; i < listLighting.Count; i++) {
						int temX = int.Parse (listLighting [i].Remove (1));
						int temY = int.Parse (listLighting [i].Remove (0, 2));
						Destroy (objRoot [temX] [temY].transform.GetChild (0).gameObject);
						GameObject effSt2 = Instantiate (prefEffectStar2, objRoot [temX] [temY].transform.position, Quaternion.identity);
						effSt2.GetComponent<ParticleSystem>().startColor = listColor [typeOfBox];
						effSt2.transform.localEulerAngles = new Vector3 (0, 0, 45);
						Destroy (effSt2, 2f);
					}
					for (int j = 0; j < 8; j++) {
						for (int i = 0; i < 10; i++) {

							if (arrRoot [j] [i] == typeOfBox) {
								Destroy (objRoot [j] [i].transform.GetChild (0).gameObject);
								arrRoot [j] [i] = -1;
								countEat++;
								GameObject effSt2 = Instantiate (prefEffectStar2, objRoot [j] [i].transform.position, Quaternion.identity);
								effSt2.GetComponent<ParticleSystem>().startColor = listColor [typeOfBox];
								effSt2.transform.localEulerAngles = new Vector3 (0, 0, 45);
								Destroy (effSt2, 2f);
							}
						}
					}

				}

			} else {
				// A lone gem scores nothing and resets the combo. Stars taken by the search get
				// type 8 back; their gem objects were never destroyed.
				countCombo = 0;
				countEat = 0;
				objScoreX.SetActive (false);
				ResetCombo ();
				for (int i = 0; i < listLighting.Count; i++) {
					int temX = int.Parse (listLighting [i].Remove (1));
					int temY = int.Parse (listLighting [i].Remove (0, 2));
					arrRoot [temX] [temY] = 8;
				}
			}

			yield return new WaitForSeconds (0.1f);
			// After a cleared group, the tapped cell (already -1) gets a new piece: 5 to 9 gems
			// make a 7, and 10 or more make an 8. A failed tap leaves listBoxEat empty, so nothing
			// is placed.
			if (listBoxEat.Count >= 5 && listBoxEat.Count < 10) {
				arrRoot [x] [y] = 7;
				GameObject bomb = Instantiate (prefListObjectInBox [7]);
				bomb.transform.parent = objRoot [x] [y].transform;
				bomb.transform.localPosition = Vector3.zero;
			} else if (listBoxEat.Count >= 10) {
				arrRoot [x] [y] = 8;
				GameObject star = Instantiate (prefListObjectInBox [8]);
				star.transform.parent = objRoot [x] [y].transform;
				star.transform.localPosition = Vector3.zero;
			}
		}else {
			// Tapping an 8 directly clears nothing; it only resets the combo.
			countCombo = 0;
			ResetCombo ();
		}
			
		// Fires chained pieces in waves. Each pass takes the count at its start and removes the
		// head each time, so pieces found during a pass go off in the next pass, 0.2 seconds
		// later.
		while (list5x5.Count > 0 || list3x10.Count>0) {
			if (list5x5.Count > 0) {
				for (int y1 = list5x5.Count, i = 0; i < y1; i++) {
					
					if (ButtonUIScript.sound == 0) {
						Instantiate (prefSoundEat5x5, objSounds.transform);
					}

					int tempX = int.Parse (list5x5 [0].Remove (1));
					int tempY = int.Parse (list5x5 [0].Remove (0, 2));

					Destroy (objRoot [tempX] [tempY].transform.GetChild (0).gameObject);
					GameObject effB = Instantiate (prefEffectBom5x5, objRoot [tempX] [tempY].transform.position, Quaternion.identity);
					Destroy (effB, 1.5f);
				
					GameObject timeAdd = Instantiate (prefEffectTime);
					timeAdd.transform.parent = objCanvas.transform;
					timeAdd.GetComponent<RectTransform> ().position = Camera.main.WorldToScreenPoint (objRoot [tempX] [tempY].transform.position);
					iTween.MoveTo (timeAdd, iTween.Hash ("position", objCanvas.transform.GetChild (0).GetComponent<RectTransform> ().position, "time", 1.5f, "easetype", iTween.EaseType.easeOutCubic, "oncompletetarget", this.gameObject, "oncomplete", "AddTime"));

					for (int j = tempX - 2; j < tempX + 3; j++) {
						for (int t = tempY - 2; t < tempY + 3; t++) {
							if (j >= 0 && t >= 0 && j <= 7 && t <= 9) {
								if (j != tempX || t != tempY) {
									if (arrRoot [j] [t] == 7) {
										list5x5.Add (j + "-" + t);
									}  else if (arrRoot [j] [t] == 8) {
										// Which follow-up a caught 8 arms depends only on the
										// tapped piece: a tapped 7 arms the 7 follow-up, anything
										// else the 9 one.
										if (typeOfBox == 7)
											is5x5Lighting = true;
										else
											is3x10Lighting = true;
										Destroy (objRoot [j] [t].transform.GetChild (0).gameObject);
										countEat++;
									}else if (arrRoot [j] [t] == 9) {
										list3x10.Add (j + "-" + t);
									}else if (arrRoot [j] [t] != -1) {
										GameObject eff = Instantiate (prefEffectStar2, objRoot [j] [t].transform.position, Quaternion.identity);
										eff.GetComponent<ParticleSystem> ().startColor = listColor [arrRoot [j] [t]];
										eff.transform.localEulerAngles = new Vector3 (0, 0, 45);
										Destroy (eff, 2f);
										Destroy (objRoot [j] [t].transform.GetChild (0).gameObject);
										countEat++;
									}
									arrRoot [j] [t] = -1;
								}
							}
						}
					}
					list5x5.RemoveAt (0);
				}
			}
			if (list3x10.Count > 0) {
				for (int y1 = list3x10.Count, i = 0; i < y1; i++) {

					if (ButtonUIScript.sound == 0) {
						Instantiate (prefSoundEat3x3, objSounds.transform);
					}

					int tempX = int.Parse (list3x10 [0].Remove (1));
					int tempY = int.Parse (list3x10 [0].Remove (0, 2));
					Destroy (objRoot [tempX] [tempY].transform.GetChild (0).gameObject);
					for (int j = tempX - 1; j < tempX + 2; j++) {
						if (j >= 0 && j <= 7) {
							GameObject effB = Instantiate (prefEffect3x3, objRoot [j] [tempY].transform.position, Quaternion.identity);
							Destroy (effB, 2f);
						}

						for (int t = 0; t < 10; t++) {
							if (j >= 0 && j <= 7) {
								if (j != tempX || t != tempY) {
									if (arrRoot [j] [t] == 7) {
										list5x5.Add (j + "-" + t);
									}  else if (arrRoot [j] [t] == 8) {
										if (typeOfBox == 7)
											is5x5Lighting = true;
										else
											is3x10Lighting = true;
										Destroy (objRoot [j] [t].transform.GetChild (0).gameObject);
										countEat++;
									} else if (arrRoot [j] [t] == 9) {
										list3x10.Add (j + "-" + t);
									}else if (arrRoot [j] [t] != -1) {
										GameObject eff = Instantiate (prefEffectStar2, objRoot [j] [t].transform.position, Quaternion.identity);
										eff.GetComponent<ParticleSystem> ().startColor = listColor [arrRoot [j] [t]];
										eff.transform.localEulerAngles = new Vector3 (0, 0, 45);
										Destroy (eff, 2f);
										Destroy (objRoot [j] [t].transform.GetChild (0).gameObject);
										countEat++;
									}
									arrRoot [j] [t] = -1;
								}
							}
						}
					}
					list3x10.RemoveAt (0);
				}
			}
			yield return new WaitForSeconds (0.2f);
		}

		// Sets off every remaining 7 on the board. All 7s are queued and marked -1 first, so no 7
		// can turn up again in this loop, and the blasts queue only 9s.
		if (is5x5Lighting) {
			
			if (ButtonUIScript.sound == 0) {
				Instantiate (prefSoundEatStar, objSounds.transform);
			}
			for (int j = 0; j < 8; j++) {
				for (int i = 0; i < 10; i++) {
					if (arrRoot [j] [i] == 7) {
						list5x5.Add (j + "-" + i);
						arrRoot [j] [i] = -1;
					}
				}
			}
			while (list5x5.Count > 0 || list3x10.Count>0) {
				if (list5x5.Count > 0) {
					for (int d = 0; d < list5x5.Count; d++) {

						if (ButtonUIScript.sound == 0) {
							Instantiate (prefSoundEat5x5, objSounds.transform);
						}

						int tempX = int.Parse (list5x5 [0].Remove (1));
						int tempY = int.Parse (list5x5 [0].Remove (0, 2));

						GameObject effB = Instantiate (prefEffectBom5x5, objRoot [tempX] [tempY].transform.position, Quaternion.identity);
						Destroy (effB, 1.5f);
						Destroy (objRoot [tempX] [tempY].transform.GetChild (0).gameObject);
					
						GameObject timeAdd = Instantiate (prefEffectTime);
						timeAdd.transform.parent = objCanvas.transform;
						timeAdd.GetComponent<RectTransform> ().position = Camera.main.WorldToScreenPoint (objRoot [tempX] [tempY].transform.position);
						iTween.MoveTo (timeAdd, iTween.Hash ("position", objCanvas.transform.GetChild (0).GetComponent<RectTransform> ().position, "time", 1.5f, "easetype", iTween.EaseType.easeOutCubic, "oncompletetarget", this.gameObject, "oncomplete", "AddTime"));

						for (int k = tempX - 2; k < tempX + 3; k++) {
							for (int i = tempY - 2; i < tempY + 3; i++) {
								if (k >= 0 && i >= 0 && k <= 7 && i <= 9) {
									if (k != tempX || i != tempY) {										
										if (arrRoot [k] [i] == 9) {
											list3x10.Add (k + "-" + i);
										}else if (arrRoot [k] [i] == 8) {
											// A star caught here is only cleared: the board-wide follow-up it calls is already running.
											Destroy (objRoot [k] [i].transform.GetChild (0).gameObject);
											countEat++;
										}else if (arrRoot [k] [i] != -1) {
											GameObject eff = Instantiate (prefEffectStar2, objRoot [k] [i].transform.position, Quaternion.identity);
											eff.GetComponent<ParticleSystem> ().startColor = listColor [arrRoot [k] [i]];
											eff.transform.localEulerAngles = new Vector3 (0, 0, 45);
											Destroy (eff, 2f);
											Destroy (objRoot [k] [i].transform.GetChild (0).gameObject);
											countEat++;
										}
										arrRoot [k] [i] = -1;
									}
								}
							}
						}
						list5x5.RemoveAt (0);
					}
				}
				if (list3x10.Count > 0) {
					for (int y1 = list3x10.Count, i = 0; i < y1; i++) {

						if (ButtonUIScript.sound == 0) {
							Instantiate (prefSoundEat3x3, objSounds.transform);
						}

						int tempX = int.Parse (list3x10 [0].Remove (1));
						int tempY = int.Parse (list3x10 [0].Remove (0, 2));
						Destroy (objRoot [tempX] [tempY].transform.GetChild (0).gameObject);
						for (int j = tempX - 1; j < tempX + 2; j++) {
							if (j >= 0 && j <= 7) {
								GameObject effB = Instantiate (prefEffect3x3, objRoot [j] [tempY].transform.position, Quaternion.identity);
								Destroy (effB, 2f);
							}

							for (int t = 0; t < 10; t++) {
								if (j >= 0 && j <= 7) {
									if (j != tempX || t != tempY) {
										if (arrRoot [j] [t] == 9) {
											list3x10.Add (j + "-" + t);
										}else if (arrRoot [j] [t] == 8) {
											Destroy (objRoot [j] [t].transform.GetChild (0).gameObject);
											countEat++;
										}else if (arrRoot [j] [t] != -1) {
											GameObject eff = Instantiate (prefEffectStar2, objRoot [j] [t].transform.position, Quaternion.identity);
											eff.GetComponent<ParticleSystem> ().startColor = listColor [arrRoot [j] [t]];
											eff.transform.localEulerAngles = new Vector3 (0, 0, 45);
											Destroy (eff, 2f);
											Destroy (objRoot [j] [t].transform.GetChild (0).gameObject);
											countEat++;
										}
										arrRoot [j] [t] = -1;
									}
								}
							}
						}
						list3x10.RemoveAt (0);
					}
				}
				yield return new  WaitForSeconds (0.2f);
			}

		}

		// Sets off every remaining 9 on the board, processing 9s before 7s in each wave. Any 7
		// they hit is queued for the same loop.
		if (is3x10Lighting) {

			if (ButtonUIScript.sound == 0) {
				Instantiate (prefSoundEatStar, objSounds.transform);
			}

			for (int j = 0; j < 8; j++) {
				for (int i = 0; i < 10; i++) {
					if (arrRoot [j] [i] == 9) {
						list3x10.Add (j + "-" + i);
						arrRoot [j] [i] = -1;
					}
				}
			}
			while (list5x5.Count > 0 || list3x10.Count>0) {
				if (list3x10.Count > 0) {
					for (int d = 0; d < list3x10.Count; d++) {

						if (ButtonUIScript.sound == 0) {
							Instantiate (prefSoundEat3x3, objSounds.transform);
						}

						int tempX = int.Parse (list3x10 [0].Remove (1));
						int tempY = int.Parse (list3x10 [0].Remove (0, 2));
						Destroy (objRoot [tempX] [tempY].transform.GetChild (0).gameObject);
						for (int j = tempX - 1; j < tempX + 2; j++) {
							if (j >= 0 && j <= 7) {
								GameObject effB = Instantiate (prefEffect3x3, objRoot [j] [tempY].transform.position, Quaternion.identity);
								Destroy (effB, 2f);
							}

							for (int t = 0; t < 10; t++) {
								if (j >= 0 && j <= 7) {
									if (j != tempX || t != tempY) {
										if (arrRoot [j] [t] == 7) {
											list5x5.Add (j + "-" + t);
										}else if (arrRoot [j] [t] == 8) {
											Destroy (objRoot [j] [t].transform.GetChild (0).gameObject);
											countEat++;
										}  else if (arrRoot [j] [t] != -1) {
											GameObject eff = Instantiate (prefEffectStar2, objRoot [j] [t].transform.position, Quaternion.identity);
											eff.GetComponent<ParticleSystem> ().startColor = listColor [arrRoot [j] [t]];
											eff.transform.localEulerAngles = new Vector3 (0, 0, 45);
											Destroy (eff, 2f);
											Destroy (objRoot [j] [t].transform.GetChild (0).gameObject);
											countEat++;
										}
										arrRoot [j] [t] = -1;
									}
								}
							}
						}
						list3x10.RemoveAt (0);
					}
				}
				if (list5x5.Count > 0) {
					for (int j = list5x5.Count, i = 0; i < j; i++) {

						if (ButtonUIScript.sound == 0) {
							Instantiate (prefSoundEat5x5, objSounds.transform);
						}

						int tempX = int.Parse (list5x5 [0].Remove (1));
						int tempY = int.Parse (list5x5 [0].Remove (0, 2));

						GameObject effB = Instantiate (prefEffectBom5x5, objRoot [tempX] [tempY].transform.position, Quaternion.identity);
						Destroy (effB, 1.5f);
						Destroy (objRoot [tempX] [tempY].transform.GetChild (0).gameObject);
					
						GameObject timeAdd = Instantiate (prefEffectTime);
						timeAdd.transform.parent = objCanvas.transform;
						timeAdd.GetComponent<RectTransform> ().position = Camera.main.WorldToScreenPoint (objRoot [tempX] [tempY].transform.position);
						iTween.MoveTo (timeAdd, iTween.Hash ("position", objCanvas.transform.GetChild (0).GetComponent<RectTransform> ().position, "time", 1.5f, "easetype", iTween.EaseType.easeOutCubic, "oncompletetarget", this.gameObject, "oncomplete", "AddTime"));

						for (int k = tempX - 2; k < tempX + 3; k++) {
							for (int t = tempY - 2; t < tempY + 3; t++) {
								if (k >= 0 && t >= 0 && k <= 7 && t <= 9) {
									if (k != tempX || t != tempY) {
										if (arrRoot [k] [t] == 7) {
											list5x5.Add (k + "-" + t);
										}else if (arrRoot [k] [t] == 8) {
											Destroy (objRoot [k] [t].transform.GetChild (0).gameObject);
											countEat++;
										}  else if (arrRoot [k] [t] != -1) {
											GameObject eff = Instantiate (prefEffectStar2, objRoot [k] [t].transform.position, Quaternion.identity);
											eff.GetComponent<ParticleSystem> ().startColor = listColor [arrRoot [k] [t]];
											eff.transform.localEulerAngles = new Vector3 (0, 0, 45);
											Destroy (eff, 2f);
											Destroy (objRoot [k] [t].transform.GetChild (0).gameObject);
											countEat++;
										}
										arrRoot [k] [t] = -1;
									}
								}
							}
						}
						list5x5.RemoveAt (0);
					}
				}
				yield return new WaitForSeconds (0.2f);
			}
		}
		
		// Restarts the two-second combo window; a combo continues only if the next tap resolves
		// before ResetCombo runs.
		CancelInvoke ("ResetCombo");
		Invoke ("ResetCombo", 2);

		// A tap that clears 40 or more gems turns one spawned gem into a 9: the spawn whose
		// running index equals a value from 5 to 39. If fewer spawns happen, no 9 appears.
		if (countEat >= 40) {
			isCreate3x10 = true;
			countCreate3x10 = Random.Range (5, 40);
		}
		// In each column, from the bottom row up, an empty cell takes the nearest gem above it,
		// both its type code and its child object. When nothing is left above, a new gem is
		// spawned above the board.
		for (int j = 0, pos = 0; j < 8; j++) {
			float yBox = 4.675f;
			for (int i = 9; i >= 0; i--) {
				if (arrRoot [j] [i] == -1) {
					// pos holds the last column that had a gap. A 0.05-second wait before each new
					// such column staggers the columns; column 0 never waits because pos starts at
					// 0.
					if (j != pos) {
						pos = j;
						yield return new  WaitForSeconds (0.05f);
					}
					
					bool isCreate = false;
					for (int k = i - 1; k >= 0; k--) {
						if (arrRoot [j] [k] != -1) {
							isCreate = true;

							// Emptying the source means the scan reaches it later as a gap of its
							// own, since it lies at a lower row.
							arrRoot [j] [i] = arrRoot [j] [k];
							arrRoot [j] [k] = -1;

							iTween.MoveTo (objRoot [j] [k].transform.GetChild (0).gameObject, iTween.Hash ("position", objRoot [j] [i].transform.position, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack, "oncompletetarget", this.gameObject, "oncomplete", "CreateRoiKC"));

							objRoot [j] [k].transform.GetChild (0).parent = objRoot [j] [i].transform;
							break;
						}
					}
					if (!isCreate) {
						
						// countCreate counts spawns across all columns, not per column.
						if (countCreate == countCreate3x10 && isCreate3x10) {
							arrRoot [j] [i] = 9;
						} else {

							arrRoot [j] [i] = Random.Range (0, 5);
						}

						GameObject temp = Instantiate (prefListObjectInBox [arrRoot [j] [i]]);

						if (arrRoot [j] [i] == 9) {
							temp.GetComponent<SpriteRenderer> ().sprite = spr3x3 [Random.Range (0, 6)];
						}
						// yBox starts at 4.675 in each column and rises by 0.85 per spawn, so new
						// gems in a column stack above each other before they fall.
						temp.transform.position = new Vector3 (objRoot [j] [i].transform.position.x, yBox);

						iTween.MoveTo (temp, iTween.Hash ("position", objRoot [j] [i].transform.position, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack, "oncompletetarget", this.gameObject, "oncomplete", "CreateRoiKC"));

						temp.transform.parent = objRoot [j] [i].transform;
						yBox += 0.85f;
						countCreate++;
					}
				}
			}
		}
		// isCalculate is cleared before the score is added, while drop tweens may still be
		// running.
		isCalculate = false;

		int addScore = 0;
		// The score grows with the square of the gems cleared, times the combo multiplier: 6 gems
		// at combo 12 add 6 * 6 * 5 = 180, times 2, which is 360.
		addScore = (countEat * countEat) * 5;
		scoreCount+=addScore*((countCombo/10)+1);
		if (scoreCount > bestCount) {
			bestCount = scoreCount;
			if(!isShowHigh)
			{
				isShowHigh = true;
				objHigh.GetComponent<Animator> ().SetTrigger ("isShow");
			}
		}
		// With a culture whose group separator is a comma, 1234567 shows as "1.234.567".
		objScore.text = scoreCount.ToString ("#,##0").Replace(',','.');
	}

	/// <summary>
	/// Called by iTween when a time label arrives: it adds three seconds, hides the warning above
	/// 10 seconds, and redraws the bars.
	/// </summary>
	private void AddTime()
	{
		timeCount += 3;
		txtTime.GetComponent<Text> ().text = ConvertTime (timeCount);
		if (timeCount > 10) {
			objTime10s.SetActive (false);
		}
		Timebar [0].GetComponent<Image> ().fillAmount = ((float)timeCount)/60;
		Timebar [1].GetComponent<Image> ().fillAmount = ((float)timeCount)/60-1;
		Timebar [2].GetComponent<Image> ().fillAmount = ((float)timeCount)/60-2;
		if (ButtonUIScript.sound == 0) {
			Instantiate (prefSoundAddtime, objSounds.transform);
		}
	}

	/// <summary>
	/// Runs by Invoke two seconds after a tap, or directly on a failed tap or a tapped 8. It clears
	/// only the combo text and leaves objScoreX as it is.
	/// </summary>
	private void ResetCombo()
	{
		countCombo = 0;
		objCombo.GetComponent<Text> ().text = string.Empty;
	}

	/// <summary>
	/// Seconds to "m:ss". For example, 75 gives "1:15" and 65 "1:05".
	/// </summary>
	private string ConvertTime(int time) {
		if (time < 60)
			return "0:" + time.ToString ("00");
		else
			return (time / 60).ToString () + ":" + (time % 60).ToString ("00");
	}



	/// <summary>
	/// Invoked 0.3 seconds after a group is eaten, when its gems reach the tapped cell.
	/// </summary>
	private void CreateSoundEat1()
	{
		if (ButtonUIScript.sound == 0) {
			Instantiate (prefSoundEat1, objSounds.transform);
		}
	}

	/// <summary>
	/// iTween calls this as each moved or spawned gem lands, so one sound plays per gem.
	/// </summary>
	private void CreateRoiKC()
	{
		if (ButtonUIScript.sound == 0) {
			Instantiate (prefSoundRoiKC, objSounds.transform);
		}
	}
}
