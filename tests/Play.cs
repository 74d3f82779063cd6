using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>Starts the program's scene on fresh state and reads its board.</summary>
static class Play
{
	/// <summary>A program start: no objects or timers, the scripts' statics as loaded, the given saved values.</summary>
	public static Scene Start (Action saved = null, bool keepSaved = false)
	{
		Engine.Reset ();
		if (!keepSaved)
			PlayerPrefs.DeleteAll ();
		saved?.Invoke ();
		ControllerScript.isCalculate = false;
		ControllerScript.isPause = true;
		ControllerScript.timeCount = 60;
		ControllerScript.scoreCount = 0;
		ControllerScript.bestCount = 0;
		ControllerScript.isTutorials = false;
		ControllerLevelScript.isPause = false;
		ControllerLevelScript.isWait = false;
		ControllerLevelScript.bestC = 0;
		ControllerLevelScript.countAds = 0;
		ButtonUIScript.sound = 0;
		ButtonUIScript.isLoadAds = false;
		return new Scene ();
	}

	/// <summary>A challenge round past the tutorial and the start panel, its board dealt from the seed.</summary>
	public static Scene Challenge (int seed)
	{
		var scene = Start (() => PlayerPrefs.SetInt ("first", 1));
		UnityEngine.Random.InitState (seed);
		scene.Run ("press ButtonPlayChallenger");
		scene.Run ("wait 2");
		return scene;
	}

	/// <summary>The first challenge round, by seed, whose board holds a group of the size, and that group.</summary>
	public static (Scene scene, (int x, int y) cell) ChallengeWith (Func<int, bool> size)
	{
		for (int seed = 1; ; seed++) {
			var scene = Challenge (seed);
			var cell = FindGroup (scene.Board (), size);
			if (cell != null)
				return (scene, cell.Value);
		}
	}

	/// <summary>Saves a classic board, rows from the top, blocks A-E and '.' empty, for the game's restore path.</summary>
	public static void SaveClassic (int score, int stage, params string[] rows)
	{
		PlayerPrefs.SetInt ("scoreC", score);
		PlayerPrefs.SetInt ("stageC", stage);
		for (int x = 0; x < 10; x++)
			for (int y = 0; y < 10; y++)
				PlayerPrefs.SetInt (x + "-" + y, rows [y] [x] == '.' ? -1 : rows [y] [x] - 'A');
	}

	public static Scene Classic (int score, int stage, params string[] rows)
	{
		var scene = Start (() => SaveClassic (score, stage, rows));
		scene.Run ("press ButtonPlayClassic");
		return scene;
	}

	/// <summary>The cells of the group of one piece around (x, y), as the game's flood fill finds it.</summary>
	public static List<(int x, int y)> Group (List<string> board, int x, int y)
	{
		var group = new List<(int x, int y)> { (x, y) };
		for (int i = 0; i < group.Count; i++) {
			foreach (var (nx, ny) in Neighbours (board, group [i].x, group [i].y))
				if (char.ToUpper (board [ny] [nx]) == char.ToUpper (board [y] [x]) && !group.Contains ((nx, ny)))
					group.Add ((nx, ny));
		}
		return group;
	}

	public static IEnumerable<(int x, int y)> Neighbours (List<string> board, int x, int y)
	{
		return new[] { (x - 1, y), (x + 1, y), (x, y - 1), (x, y + 1) }.Where (c => c.Item1 >= 0 && c.Item2 >= 0 && c.Item1 < board [0].Length && c.Item2 < board.Count);
	}

	/// <summary>The first gem whose group size fits, touches none of the untouched pieces and, when given, a star.</summary>
	public static (int x, int y)? FindGroup (List<string> board, Func<int, bool> size, string untouched = "789", bool star = false)
	{
		for (int y = 0; y < board.Count; y++) {
			for (int x = 0; x < board [0].Length; x++) {
				if ("01234".Contains (board [y] [x])) {
					var group = Group (board, x, y);
					var around = group.SelectMany (c => Neighbours (board, c.x, c.y)).Select (c => board [c.y] [c.x]);
					if (size (group.Count) && !around.Any (untouched.Contains) && (!star || around.Contains ('8')))
						return (x, y);
				}
			}
		}
		return null;
	}

	public static int Count (List<string> board, char piece) => board.Sum (row => row.Count (c => c == piece));

	/// <summary>Taps a challenge cell and lets the clear and the refill finish.</summary>
	public static string Tap (this Scene scene, (int x, int y) cell, float wait = 1)
	{
		scene.Run ("click Box" + cell.x + "-" + cell.y);
		return scene.Run ("wait " + wait.ToString (CultureInfo.InvariantCulture));
	}

	public static int Score (this Scene scene) => int.Parse (scene.challenge.objScore.text.Replace (".", ""));
}
