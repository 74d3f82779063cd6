// The host's part of Unity (the scene file is not written): builds the scene's objects in code with
// the scripts attached and their public fields wired, routes the console's commands to them as
// Unity's input and onClick would, plays the panels' hide clips and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
	/// <summary>
	/// World distance between neighbouring cells. Cell centres the grid on the origin, so column 0
	/// sits at x = (0 - 4.5) * 0.85 = -3.825 and row 9 at y = (4.5 - 9) * 0.85 = -3.825, which puts
	/// row 0 at the top.
	/// </summary>
	const float cellSize = 0.85f;

	/// <summary>
	/// The button script that every press command is invoked on, by reflection in Run.
	/// </summary>
	public readonly ButtonUIScript ui;
	public readonly ControllerScript challenge;
	public readonly ControllerLevelScript classic;
	/// <summary>
	/// The two game roots; Board draws whichever is active, and the challenge root wins when both
	/// are.
	/// </summary>
	public readonly GameObject objChallenger, objClassic;

	/// <summary>
	/// Objects made without a parent. The click command searches only their trees, so objects made
	/// by Prefab, Sound and Piece can never be tapped.
	/// </summary>
	readonly List<GameObject> roots = new List<GameObject> ();
	/// <summary>
	/// Objects that Frames watches for the isHide trigger and that Screen lists on its panels line,
	/// in creation order.
	/// </summary>
	readonly List<GameObject> panels = new List<GameObject> ();
	/// <summary>
	/// Every Text made by Label; Screen prints those that are active in the hierarchy and have
	/// non-empty text.
	/// </summary>
	readonly List<Text> labels = new List<Text> ();
	/// <summary>
	/// For each panel that is hiding, the host time at which Frames deactivates it.
	/// </summary>
	readonly Dictionary<GameObject, double> hideAt = new Dictionary<GameObject, double> ();
	/// <summary>
	/// Host time in seconds. Frames advances it by one frame each time it runs the engine.
	/// </summary>
	double now;

	public Scene ()
	{
		// A parentless root, like the sound holder and both game roots, so click can search the UI
		// under it.
		var canvas = Make ("Canvas", null, typeof (RectTransform));
		// Holds the three named child sources. Both controllers and the button script get this
		// object as objSounds.
		var sounds = Make ("objSounds", null, typeof (AudioSource));
		foreach (var name in new[] { "music", "gameover", "nextstage" })
			Make (name, sounds.transform, typeof (AudioSource));
		// Made with Sound, so it stays outside the scene. The pause button and the button script
		// share it.
		var click = Sound ("click");

		// Panels are made in this order, which is the order Screen lists them in.
		var cvMenu = Panel ("cvMenu", canvas);
		var cvGameover = Panel ("cvGameover", canvas);
		var cvPause = Panel ("cvPause", canvas);
		var cvRate = Panel ("cvRate", canvas);
		var cvStartgame = Panel ("cvStartgame", canvas);
		var cvTutorials = Panel ("cvTutorials", canvas);
		var cvNextClassic = Panel ("cvNextClassic", canvas);
		var cvGameoverClassic = Panel ("cvGameoverClassic", canvas);
		var cvPauseClassic = Panel ("cvPauseClassic", canvas);

		// Challenge: eight columns of ten boxes, row 9 at the bottom.
		objChallenger = Make ("objChallenger", null);
		// The board's children must be the columns in order, and each column's children must be
		// the boxes in order, because Board reads cell (x, y) as child y of child x.
		var board = Make ("Board", objChallenger.transform);
		challenge = board.AddComponent<ControllerScript> ();
		for (int x = 0; x < 8; x++) {
			var column = Make ("Column" + x, board.transform);
			for (int y = 0; y < 10; y++)
				Cell ("Box" + x + "-" + y, column, x, y, typeof (BoxScript));
		}
		var UIChallenger = Make ("UIChallenger", canvas.transform, typeof (RectTransform));
		var objCanvas = Make ("objCanvas", UIChallenger.transform, typeof (RectTransform));
		Make ("timeIcon", objCanvas.transform, typeof (RectTransform)).transform.position = new Vector3 (900, 1800);
		// The collider lets click find the pause button. OnMouseDown and OnMouseUp then reach
		// ButtonScript through SendMessage.
		var pause = Make ("btnPause", UIChallenger.transform, typeof (BoxCollider2D), typeof (ButtonScript)).GetComponent<ButtonScript> ();
		pause.typeBtn = ButtonScript.TypeOfButton.btnPause;
		pause.cvPause = cvPause;
		pause.objRoot = board;
		pause.prefSoundButton = click;

		// Indexed by piece type, and slots 5 and 6 stay null. Each piece's sprite is named after
		// its type, so Board prints the digit.
		var pieces = new GameObject[10];
		foreach (var type in new[] { 0, 1, 2, 3, 4, 7, 8, 9 })
			pieces [type] = Piece ("piece" + type, type.ToString ());
		challenge.prefListObjectInBox = pieces;
		// All six sprites are named 9, so a cell holding one of them prints 9.
		challenge.spr3x3 = Enumerable.Range (0, 6).Select (i => new Sprite { name = "9" }).ToArray ();
		challenge.prefEffectStar = Prefab ("effectStar");
		challenge.prefEffectBom5x5 = Prefab ("effectBom5x5");
		challenge.prefEffectStar2 = Prefab ("effectStar2", typeof (ParticleSystem));
		challenge.prefEfectDot = Prefab ("effectDot", typeof (SpriteRenderer));
		Make ("particles", challenge.prefEfectDot.transform, typeof (ParticleSystem));
		challenge.prefEffect3x3 = Prefab ("effect3x3");
		challenge.prefEffectTime = Prefab ("effectTime", typeof (RectTransform));
		challenge.objCanvas = objCanvas;
		// One colour for each gem type, 0-4.
		challenge.listColor = Enumerable.Range (0, 5).Select (i => new Color (i / 5f, 1 - i / 5f, 0.5f)).ToArray ();
		challenge.txtTime = Label ("time", UIChallenger).gameObject;
		challenge.Timebar = Enumerable.Range (0, 3).Select (i => Make ("Timebar" + i, UIChallenger.transform, typeof (RectTransform), typeof (Image))).ToArray ();
		challenge.objTime10s = Label ("last10s", UIChallenger, "10 s left").gameObject;
		challenge.objScore = Label ("score", UIChallenger);
		challenge.objCombo = Label ("combo", UIChallenger).gameObject;
		challenge.objCombo.AddComponent<Animator> ();
		challenge.objScoreX = Label ("multiplier", UIChallenger).gameObject;
		challenge.objHigh = Make ("newHigh", UIChallenger.transform, typeof (RectTransform), typeof (Animator));
		challenge.cvGameover = cvGameover;
		challenge.txtScoreOver = Label ("overScore", cvGameover).gameObject;
		challenge.txtBestOver = Label ("overBest", cvGameover).gameObject;
		challenge.cvRate = cvRate;
		challenge.cvTutorials = cvTutorials;
		challenge.objSounds = sounds;
		challenge.prefSoundEat0 = Sound ("eat0");
		challenge.prefSoundEat1 = Sound ("eat1");
		challenge.prefSoundEat5x5 = Sound ("eat5x5");
		challenge.prefSoundEatStar = Sound ("eatStar");
		challenge.prefSoundEat3x3 = Sound ("eat3x3");
		challenge.prefSoundRoiKC = Sound ("drop");
		challenge.prefSoundAddtime = Sound ("addTime");
		challenge.prefSound10s = Sound ("tick");
		// The panel starts inactive, so its script's OnEnable, and with it the countdown, runs
		// each time the panel is shown.
		cvStartgame.AddComponent<StartgameScript> ().objRoot = board;

		// Classic: a hundred cells named x-y, child index x*10+y.
		objClassic = Make ("objClassic", null);
		// Cells are added x-major (0-0, 0-1 … 9-9), so cell (x, y) is child x*10+y, the index
		// Board reads.
		var boardClassic = Make ("BoardClassic", objClassic.transform);
		classic = boardClassic.AddComponent<ControllerLevelScript> ();
		for (int x = 0; x < 10; x++)
			for (int y = 0; y < 10; y++)
				Cell (x + "-" + y, boardClassic, x, y, typeof (BlockScript));
		var UIClassic = Make ("UIClassic", canvas.transform, typeof (RectTransform));
		classic.block = Piece ("block", null);
		// Block sprites are named A to E. Board prints that letter, in lower case when the block's
		// colour has red below 1.
		classic.sprBlock = "ABCDE".Select (c => new Sprite { name = c.ToString () }).ToArray ();
		classic.txtBest = Label ("best", UIClassic);
		classic.txtScore = Label ("score", UIClassic);
		classic.txtStage = Label ("stage", UIClassic);
		classic.txtTarget = Label ("target", UIClassic);
		classic.cvGameover = cvGameoverClassic;
		classic.txtBestOver = Label ("overBest", cvGameoverClassic);
		classic.txtScoreOver = Label ("overScore", cvGameoverClassic);
		classic.cvNext = cvNextClassic;
		classic.txtStageNext = Label ("nextStage", cvNextClassic);
		classic.txtScoreNext = Label ("nextScore", cvNextClassic);
		classic.txtTargetNext = Label ("nextTarget", cvNextClassic);
		classic.objEnd = Make ("objEnd", UIClassic.transform, typeof (RectTransform), typeof (Animator));
		classic.txtRemove = Label ("removed", classic.objEnd);
		classic.txtBonus = Label ("bonus", classic.objEnd);
		classic.objSounds = sounds;
		classic.prefSoundCombo = Enumerable.Range (0, 5).Select (i => Sound ("combo" + i)).ToArray ();
		classic.prefSoundEat = Sound ("eat");
		classic.objTarget = Make ("objTarget", UIClassic.transform, typeof (RectTransform), typeof (Animator));
		classic.txtObjTarget = Make ("targetBanner", classic.objTarget.transform, typeof (RectTransform), typeof (Text)).GetComponent<Text> ();
		classic.objSpecial = Make ("objSpecial", UIClassic.transform, typeof (RectTransform));
		// Range (4, 5) yields 4 through 8, so the prefabs are special4 to special8.
		classic.prefSpecials = Enumerable.Range (4, 5).Select (i => Prefab ("special" + i, typeof (RectTransform))).ToArray ();
		classic.prefStar = Prefab ("star");
		classic.prefStar2 = Prefab ("star2", typeof (ParticleSystem));
		classic.colorStar2 = Enumerable.Range (0, 5).Select (i => new Color (i / 5f, 1 - i / 5f, 0.5f)).ToArray ();
		classic.txtScoreEat = Prefab ("txtScoreEat", typeof (RectTransform), typeof (Text));
		classic.txtScoreE = Label ("points", UIClassic).gameObject;
		classic.txtScoreE.AddComponent<Animator> ();
		classic.objStageclear = Label ("stageClear", UIClassic, "STAGE CLEAR").gameObject;
		classic.objStageclear.AddComponent<AudioSource> ();
		var objBackgroundClassic = Make ("objBackgroundClassic", null);

		ui = Make ("UI", canvas.transform).AddComponent<ButtonUIScript> ();
		ui.cvMenu = cvMenu;
		ui.cvGameover = cvGameover;
		ui.cvPause = cvPause;
		ui.cvRate = cvRate;
		ui.cvStartgame = cvStartgame;
		ui.cvTutorials = cvTutorials;
		ui.cvNextClassic = cvNextClassic;
		ui.cvGameoverClassic = cvGameoverClassic;
		ui.cvPauseClassic = cvPauseClassic;
		ui.objRoot = board;
		ui.objRootClassic = boardClassic;
		ui.objSounds = sounds;
		// Index 0 is sound on and 1 is sound off; 2 and 3 are their small forms. The menu button
		// starts on 0 and both pause buttons on 2.
		ui.sprSounds = new[] { "on", "off", "on small", "off small" }.Select (n => new Sprite { name = "sound " + n }).ToArray ();
		ui.btnSound0 = Make ("btnSound0", cvMenu.transform, typeof (RectTransform), typeof (Button), typeof (Image)).GetComponent<Button> ();
		ui.btnSound1 = Make ("btnSound1", cvPause.transform, typeof (RectTransform), typeof (Button), typeof (Image)).GetComponent<Button> ();
		ui.btnSound2 = Make ("btnSound2", cvPauseClassic.transform, typeof (RectTransform), typeof (Button), typeof (Image)).GetComponent<Button> ();
		ui.btnSound0.GetComponent<Image> ().sprite = ui.sprSounds [0];
		ui.btnSound1.GetComponent<Image> ().sprite = ui.sprSounds [2];
		ui.btnSound2.GetComponent<Image> ().sprite = ui.sprSounds [2];
		ui.objChallenger = objChallenger;
		ui.UIChallenger = UIChallenger;
		ui.objClassic = objClassic;
		ui.UIClassic = UIClassic;
		ui.objBackgroundClassic = objBackgroundClassic;
		ui.prefSoundButton = click;

		// Only the menu shows at load.
		foreach (var hidden in panels.Where (p => p != cvMenu).Concat (new[] { objChallenger, UIChallenger, objClassic, UIClassic, objBackgroundClassic, challenge.objTime10s, challenge.objScoreX, classic.objEnd, classic.txtScoreE, classic.objStageclear }))
			hidden.SetActive (false);
		// Everything but the menu has been deactivated just above. This first frame then sends
		// Awake, OnEnable and Start only to behaviours that are still active, so the scripts under
		// the hidden game roots wait until those are shown.
		Frames (1);
	}

	/// <summary>
	/// Setting parent keeps the world position, which is zero for a new object. Callers therefore
	/// set positions after Make, and those are world positions.
	/// </summary>
	GameObject Make (string name, Transform parent, params Type[] components)
	{
		var obj = new GameObject (name, components);
		if (parent == null)
			roots.Add (obj);
		else
			obj.transform.parent = parent;
		return obj;
	}

	/// <summary>An object outside the scene, for Instantiate.</summary>
	static GameObject Prefab (string name, params Type[] components) => new GameObject (name, components);

	/// <summary>
	/// Sound prefabs stay outside the scene, like every Prefab, so they are never searched or
	/// drawn.
	/// </summary>
	static GameObject Sound (string name) => Prefab (name, typeof (AudioSource));

	/// <summary>
	/// A null sprite name, as for the classic block, still gives the renderer a Sprite object.
	/// </summary>
	static GameObject Piece (string name, string sprite)
	{
		var piece = Prefab (name, typeof (SpriteRenderer), typeof (Animator));
		piece.GetComponent<SpriteRenderer> ().sprite = new Sprite { name = sprite };
		return piece;
	}

	void Cell (string name, GameObject parent, int x, int y, Type script)
	{
		// Worked example: Box3-9 gets x = (3 - 4.5) * 0.85 = -1.275 and y = (4.5 - 9) * 0.85 =
		// -3.825.
		Make (name, parent.transform, typeof (BoxCollider2D), script).transform.position = new Vector3 ((x - 4.5f) * cellSize, (4.5f - y) * cellSize);
	}

	GameObject Panel (string name, GameObject canvas)
	{
		// The Animator is where Frames and Screen read the last trigger from, so every panel needs
		// one.
		var panel = Make (name, canvas.transform, typeof (RectTransform), typeof (Animator));
		panels.Add (panel);
		return panel;
	}

	Text Label (string name, GameObject parent, string text = "")
	{
		// A label starts with the given text, empty by default, so Screen omits it until a script
		// writes to it.
		var label = Make (name, parent.transform, typeof (RectTransform), typeof (Text)).GetComponent<Text> ();
		label.text = text;
		labels.Add (label);
		return label;
	}

	/// <summary>Runs one command and returns the screen, after a note when the command did nothing.</summary>
	public string Run (string command)
	{
		// Program passes only lines with non-space text, so words[0] exists. Words are split on
		// single spaces, and empty ones are dropped.
		var words = command.Split (' ', StringSplitOptions.RemoveEmptyEntries);
		string note = null;
		switch (words [0]) {
		case "press":
			// Looks up a public method of ButtonUIScript by the given name. Any further words are
			// parsed as int arguments, so press NAME 2 calls NAME(2).
			var button = typeof (ButtonUIScript).GetMethod (words [1]);
			if (button == null)
				note = "no button " + words [1];
			else
				button.Invoke (ui, words.Skip (2).Select (w => (object)int.Parse (w)).ToArray ());
			Frames (1);
			break;
		case "click":
			// Searches depth-first over all roots for the first object that has that name, is
			// active in the hierarchy and has an enabled BoxCollider2D.
			var target = roots.SelectMany (Tree).FirstOrDefault (o => o.name == words [1] && o.activeInHierarchy && o.GetComponent<BoxCollider2D> ()?.enabled == true);
			if (target == null) {
				note = "nothing to tap at " + words [1];
			} else {
				// A tap is a press and a release within the same frame, sent to every
				// MonoBehaviour on the object.
				target.SendMessage ("OnMouseDown");
				target.SendMessage ("OnMouseUp");
			}
			Frames (1);
			break;
		case "wait":
			// Seconds become whole frames of 0.02 s: wait 1 runs 50 frames and wait 0.2 runs 10.
			// The invariant culture makes the decimal point a dot whatever the machine's locale.
			Frames ((int)Math.Round (float.Parse (words [1], CultureInfo.InvariantCulture) / Engine.frame));
			break;
		default:
			note = "commands: press NAME [int], click OBJECT, wait SECONDS, quit";
			break;
		}
		// When there is a note, it comes on its own line above the screen.
		return note == null ? Screen () : note + "\n" + Screen ();
	}

	static IEnumerable<GameObject> Tree (GameObject obj)
	{
		// Yields an object, then each child's subtree in child order, so earlier siblings are
		// found first.
		return new[] { obj }.Concat (Enumerable.Range (0, obj.transform.childCount).SelectMany (i => Tree (obj.transform.GetChild (i).gameObject)));
	}

	/// <summary>Runs frames; a panel whose Animator was last told isHide goes inactive 0.5 s later, as its clip ends.</summary>
	void Frames (int count)
	{
		// Each pass runs exactly one engine frame, since Advance rounds 0.02 / 0.02 to 1.
		for (int i = 0; i < count; i++) {
			Engine.Advance (Engine.frame);
			now += Engine.frame;
			// txtScoreE is a label but has an Animator, so it hides the same way. Worked example:
			// a panel first seen with isHide at now = 1.00 is stored as due at 1.50 and goes
			// inactive 25 frames later, with the 1e-4 margin absorbing the rounding of summed 0.02
			// steps. Showing the panel again clears its trigger, which drops the entry.
			foreach (var panel in panels.Append (classic.txtScoreE)) {
				if (!panel.activeSelf || panel.GetComponent<Animator> ().lastTrigger != "isHide")
					hideAt.Remove (panel);
				else if (!hideAt.ContainsKey (panel))
					hideAt [panel] = now + 0.5;
				else if (now >= hideAt [panel] - 1e-4)
					panel.SetActive (false);
			}
		}
	}

	/// <summary>The active board, one row a line from the top: a cell's piece, '.' when empty; a dimmed classic block in lower case.</summary>
	public List<string> Board ()
	{
		var rows = new List<string> ();
		// With neither root active, the list is empty and Screen prints no board rows.
		var board = objChallenger.activeSelf ? challenge.transform : objClassic.activeSelf ? classic.transform : null;
		if (board == null)
			return rows;
		int columns = board == challenge.transform ? 8 : 10;
		for (int y = 0; y < 10; y++) {
			var row = new StringBuilder ();
			for (int x = 0; x < columns; x++) {
				// Challenge cells are nested column then box; classic cells are flat, at index
				// x*10+y.
				var cell = columns == 8 ? board.GetChild (x).GetChild (y) : board.GetChild (x * 10 + y);
				if (cell.childCount == 0) {
					row.Append ('.');
				} else {
					// Only a cell's first child is read, and the first character of its sprite
					// name stands for the piece.
					var piece = cell.GetChild (0).GetComponent<SpriteRenderer> ();
					// A red channel below 1 marks a dimmed block, so a block with colour (0.5,
					// 0.5, 0.5) and sprite C prints c. ToLower leaves the challenge digits
					// unchanged.
					row.Append (piece.color.r < 1 ? char.ToLower (piece.sprite.name [0]) : piece.sprite.name [0]);
				}
			}
			rows.Add (row.ToString ());
		}
		return rows;
	}

	public string Screen ()
	{
		var screen = new StringBuilder ();
		foreach (var row in Board ())
			screen.AppendLine (row);
		// Labels go on one line as name: text, joined by two spaces.
		var texts = labels.Where (l => l.gameObject.activeInHierarchy && l.text.Length > 0).Select (l => l.name + ": " + l.text);
		screen.AppendLine (string.Join ("  ", texts));
		// Each shown panel is followed by its last trigger in brackets, when one was set while it
		// was active, as in cvPause(isHide).
		var shown = panels.Where (p => p.activeInHierarchy).Select (p => p.name + (p.GetComponent<Animator> ().lastTrigger is string t ? "(" + t + ")" : ""));
		screen.AppendLine ("panels: " + string.Join (", ", shown));
		// The static sound flag: 0 prints sound on and any other value prints sound off.
		screen.Append (ButtonUIScript.sound == 0 ? "sound on" : "sound off");
		return screen.ToString ();
	}
}
