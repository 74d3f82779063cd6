/*
 * Drives classic mode: Play.Classic saves a score, stage and board into PlayerPrefs and presses
 * ButtonPlayClassic so the game restores them, then the test clicks x-y cells and waits. Boards
 * are ten rows of ten, with blocks A to E and '.' for empty. Screen numbers use '.' as a thousands
 * mark, so 1.400 is 1400, and a clear of n blocks scores 5n².
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ClassicTests
{
	static readonly string[] empty = Enumerable.Repeat ("..........", 7).ToArray ();

	/// <summary>
	/// Puts the given rows at the bottom under seven empty rows, so three rows make a full board of
	/// ten.
	/// </summary>
	static string[] Bottom (params string[] rows) => empty.Concat (rows).ToArray ();

	[Fact]
	public void ClassicDealsANewBoardOrRestoresTheSavedOne ()
	{
		var scene = Play.Start ();
		var screen = scene.Run ("press ButtonPlayClassic");
		Assert.Equal (10, scene.Board ().Count);
		Assert.All (scene.Board (), row => Assert.Matches ("^[A-E]{10}$", row));
		Assert.Contains ("best: 0  score: 0  stage: 01  target: 1.400", screen);

		var rows = Bottom ("A.........", "ABCDE.....", "ABCDEABCDE");
		scene = Play.Classic (250, 1, rows);
		Assert.Equal (rows, scene.Board ());
		Assert.Contains ("score: 250  stage: 01  target: 1.400", scene.Screen ());
	}

	[Theory]
	[InlineData (2, "stage: 02  target: 3.000")]
	[InlineData (3, "stage: 03  target: 4.800")]
	public void TargetGrowsWithTheStage (int stage, string texts)
	{
		// Targets run 1400, 3000 and 4800 for stages 1 to 3.
		var scene = Play.Classic (10, stage, Bottom (".........A", ".........B", "ABABABABAB"));
		Assert.Contains (texts, scene.Screen ());
	}

	[Fact]
	public void NextPanelShowsTheTargetTheNextStagePlays ()
	{
		// The A pair is the only move. After it is cleared, the next panel shows a target, cut out
		// up to the next double space, which stage 18 must then display.
		var scene = Play.Classic (60000, 17, Bottom ("..........", "A.........", "A........."));
		scene.Run ("click 0-9");
		scene.Run ("click 0-9");
		var target = scene.Run ("wait 6").Split ("nextTarget: ") [1].Split ("  ") [0];
		Assert.Contains ("stage: 18  target: " + target + "  ", scene.Run ("press ButtonNextClassic"));
	}

	[Fact]
	public void FirstTapPreviewsSecondTapRemovesAndScores ()
	{
		var scene = Play.Classic (1390, 1, Bottom ("B.........", "AC.......E", "AD.......E"));
		// The first click keeps the chosen group uppercase, turns every other block lowercase and
		// shows 20 points for 2 blocks; clicking the lone C drops the preview.
		var screen = scene.Run ("click 0-9");
		Assert.Equal (Bottom ("b.........", "Ac.......e", "Ad.......e"), scene.Board ());
		Assert.Contains ("points: 20", screen);

		scene.Run ("click 1-8");
		Assert.Equal (Bottom ("B.........", "AC.......E", "AD.......E"), scene.Board ());

		// Clicking the group again removes it: B falls to row 9 and the E column closes left to
		// column 2. Since 1390 + 20 = 1410 passes 1400, the stage clears and 1410 becomes best.
		scene.Run ("click 0-9");
		scene.Run ("click 0-8");
		screen = scene.Run ("wait 1");
		Assert.Equal (Bottom ("..........", ".CE.......", "BDE......."), scene.Board ());
		Assert.Contains ("best: 1.410  score: 1.410", screen);
		Assert.Contains ("stageClear: STAGE CLEAR", screen);
		Assert.DoesNotContain ("points", screen);
		Assert.Equal (1410, PlayerPrefs.GetInt ("bestC"));
	}

	[Fact]
	public void BlocksFallThenEmptyColumnsCloseLeftAndTheBoardIsSaved ()
	{
		var scene = Play.Classic (100, 1, Bottom ("..........", "ADB.......", "AAB......."));
		// Three A's go for 5 × 9 = 45, D falls, and the emptied column 0 closes. Each cell is
		// saved under key x-y as its letter index, 0 for A, or -1 when empty.
		scene.Run ("click 0-9");
		scene.Run ("click 0-9");
		var screen = scene.Run ("wait 2");
		var board = Bottom ("..........", ".B........", "DB........");
		Assert.Equal (board, scene.Board ());
		Assert.Contains ("score: 145", screen);
		for (int x = 0; x < 10; x++)
			for (int y = 0; y < 10; y++)
				Assert.Equal (board [y] [x] == '.' ? -1 : board [y] [x] - 'A', PlayerPrefs.GetInt (x + "-" + y));
	}

	[Fact]
	public void PauseResumeThenNoMoveLeftEndsTheStageForNextOrReplay ()
	{
		var scene = Play.Classic (100, 1, Bottom ("..........", "A.........", "ABC......."));
		// Clicks do nothing while paused. After the pair goes, only B and C remain with no move
		// left, so they are removed: 98 of 100 cells for a 1300 bonus, and 100 + 20 + 1300 = 1420
		// opens stage 2.
		Assert.Contains ("panels: cvPauseClassic\n", scene.Run ("press ButtonPauseClassic"));
		scene.Run ("click 0-9");
		Assert.DoesNotContain ("points", scene.Run ("click 0-9"));
		scene.Run ("press ButtonResumeClassic");
		Assert.Contains ("panels: \n", scene.Run ("wait 0.5"));
		Assert.Contains ("points: 20", scene.Run ("click 0-9"));
		scene.Run ("click 0-8");
		var screen = scene.Run ("wait 4");
		Assert.Equal (Bottom ("..........", "..........", ".........."), scene.Board ());
		Assert.Contains ("removed: Removed 98%  bonus: 1.300", screen);
		screen = scene.Run ("wait 3");
		Assert.Contains ("nextStage: 02  nextScore: 1.420  nextTarget: 3.000", screen);
		Assert.Contains ("panels: cvNextClassic\n", screen);

		screen = scene.Run ("press ButtonNextClassic");
		Assert.Contains ("score: 1.420  stage: 02  target: 3.000", screen);
		Assert.All (scene.Board (), row => Assert.Matches ("^[A-E]{10}$", row));

		// Starting from 10, the same moves end at 10 + 20 + 1300 = 1330, short of 1400, so game
		// over follows and Replay deals stage 1 at score 0.
		scene = Play.Classic (10, 1, Bottom ("..........", "A.........", "ABC......."));
		scene.Run ("click 0-9");
		scene.Run ("click 0-8");
		screen = scene.Run ("wait 7");
		Assert.Contains ("overBest: 1.330  overScore: 1.330", screen);
		Assert.Contains ("panels: cvGameoverClassic\n", screen);

		scene.Run ("press ButtonReplayClassic");
		screen = scene.Run ("wait 0.5");
		Assert.Contains ("score: 0  stage: 01  target: 1.400", screen);
		Assert.Contains ("panels: \n", screen);
		Assert.All (scene.Board (), row => Assert.Matches ("^[A-E]{10}$", row));
	}

	[Theory]
	[InlineData ("A.........", "A.........", "2.000", "Removed 100%")]
	[InlineData ("A.........", "ABCBCBCBCB", "50", "Removed 91%")]
	[InlineData ("AD........", "ABCBCBCBCB", "0", "Removed 90%")]
	public void BonusFollowsTheLeftoverCount (string upper, string lower, string bonus, string removed)
	{
		// Leftovers of 0, 9 and 10 blocks give bonuses of 2000, 50 and 0; the percent is 100 less
		// the leftover.
		var scene = Play.Classic (100, 1, Bottom ("..........", upper, lower));
		scene.Run ("click 0-9");
		scene.Run ("click 0-8");
		Assert.Contains ("removed: " + removed + "  bonus: " + bonus + "\n", scene.Run ("wait 8"));
	}

	[Fact]
	public void APairInTheLastColumnIsStillAMove ()
	{
		// With the A pair gone, the E pair in column 9 still counts as a move, so no end-of-stage
		// removal starts.
		var scene = Play.Classic (100, 1, Bottom ("A.........", "A........E", "BCBCBCBCBE"));
		scene.Run ("click 0-7");
		scene.Run ("click 0-7");
		var screen = scene.Run ("wait 5");
		Assert.DoesNotContain ("removed:", screen);
		scene.Run ("click 9-9");
		Assert.Contains ("points: 20", scene.Run ("click 9-9"));
	}

	[Fact]
	public void ProgressSurvivesARestart ()
	{
		var scene = Play.Classic (100, 2, Bottom ("..........", "ADB.......", "AAB......."));
		scene.Run ("click 0-9");
		scene.Run ("click 0-9");
		scene.Run ("wait 2");
		var board = scene.Board ();

		// keepSaved leaves PlayerPrefs in place, so a restart restores the board, score 145 and
		// stage 2.
		scene = Play.Start (keepSaved: true);
		var screen = scene.Run ("press ButtonPlayClassic");
		Assert.Equal (board, scene.Board ());
		Assert.Contains ("score: 145  stage: 02", screen);
	}
}
