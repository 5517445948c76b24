/*
 * Plays the game through Host with typed commands and checks what it writes to the console, the
 * state of its scene objects and the stored high scores. The constructor captures console output,
 * seeds the random numbers with 1, resets PlayerPrefs and starts the host, so each test begins at
 * a started host and gets the same random batches on every run. Play runs commands and returns
 * only what they wrote. Cut builds a swipe across a fruit from its screen position. The static
 * helpers look objects up by type or by name.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// One test for each thing a player can do, played through the host's scenes with typed commands.
/// </summary>
public class PlayTests
{
	StringWriter output = new StringWriter();

	public PlayTests()
	{
		// Sound and text lines such as "[sound] perfect" reach the console, so they end up in this
		// writer for the asserts to read.
		Console.SetOut(output);
		UnityEngine.Random.seed = 1;
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetInt("HTPDK", 1);
		Host.Start();
	}

	string Play(params string[] commands)
	{
		// Clearing first makes the returned text hold only what these commands wrote; anything the
		// constructor's Host.Start wrote stays readable until the first Play.
		output.GetStringBuilder().Clear();
		foreach (string command in commands)
		{
			Host.Do(command);
		}
		return output.ToString();
	}

	string Cut(Fruit fruit)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(fruit.transform.position);
		// A horizontal swipe from 60 pixels left of the fruit to 60 pixels right at its height: a
		// fruit at screen (400, 300) gives "touch 340 300 460 300". The invariant culture keeps
		// the decimal point a dot.
		return Play(string.Format(CultureInfo.InvariantCulture, "touch {0} {1} {2} {1}", p.x - 60, p.y, p.x + 60));
	}

	// A Normal game with one batch cut and turned in, so its score makes the empty table
	void ScoreABatch()
	{
		Host.Start();
		Play("click Normal", "click Start", "wait 1");
		Cut(Fruits(true)[0]);
		Play("click Finish");
	}

	static T Find<T>() where T : Component
	{
		return (T)Object.FindObjectOfType(typeof(T));
	}

	static Fruit[] Fruits(bool target)
	{
		// With false this gives the fruit that are not targets: the distractions in a game and the
		// tutorial fruit in How to Play.
		return Object.FindObjectsOfType(typeof(Fruit)).Cast<Fruit>().Where(f => f.isGameTarget == target).ToArray();
	}

	static Fruit[] Pieces(int registerId)
	{
		// The pieces of a cut fruit carry its fruitRegisterId, as the piece counts in the slicing
		// test show.
		return Object.FindObjectsOfType(typeof(Fruit)).Cast<Fruit>().Where(f => f.fruitRegisterId == registerId).ToArray();
	}

	static UILabel Label(string name)
	{
		// First throws when no object has the name, so a renamed label fails the test here.
		return Engine.objects.First(o => o.name == name).GetComponent<UILabel>();
	}

	static bool Shown(string panel)
	{
		// A panel counts as shown only when its object is active and its UIPanel is enabled.
		return Engine.objects.Any(o => o.name == panel && o.active && o.GetComponent<UIPanel>().enabled);
	}

	static SliceGameManager.GameState State
	{
		get { return Find<SliceGameManager>().currentGameState; }
	}

	[Fact]
	public void ModeButtonsOpenTheGameInThatMode()
	{
		foreach (string mode in new[] { "Sixty Seconds", "Endless", "Normal" })
		{
			Host.Start();
			// Each mode gets a fresh host, so the button is pressed from the main menu; the mode's
			// enum name is the button text without spaces, so "Sixty Seconds" must give
			// SixtySeconds.
			Play("click " + mode);
			Assert.Equal(1, Application.loadedLevel);
			Assert.Equal(mode.Replace(" ", ""), Find<SliceGameManager>().gameMode.ToString());
		}
	}

	[Fact]
	public void FirstLaunchOpensHowToPlayOnce()
	{
		// This clears what the constructor stored, so the next start counts as a first launch; the
		// second start lands on level 0 without the test storing anything, so the first launch
		// must store its own record.
		PlayerPrefs.DeleteAll();
		Host.Start();
		Assert.Equal(2, Application.loadedLevel);
		Host.Start();
		Assert.Equal(0, Application.loadedLevel);
	}

	[Fact]
	public void HighScoresShowTheBestThreeOfEachMode()
	{
		// With a single Endless score, rows 2 and 3 of that mode and every row of the other modes
		// show "---".
		HighscoreLoader.InsertHighscoreToTable("Ann", 40, 0, SliceGameManager.GameMode.Endless);
		string shown = Play("click High Scores");
		Assert.Contains("Endless Name 1: Ann", shown);
		Assert.Contains("Endless Score 1: 40", shown);
		Assert.Contains("Endless Name 2: ---", shown);
		Assert.Contains("Normal Score 1: ---", shown);
		Play("click Close High Scores");
		Assert.True(Shown("Main Menu"));
		Assert.False(Shown("High Score Table"));
	}

	[Fact]
	public void EscapeClosesHighScoresElseQuits()
	{
		// The first escape only closes the open high score table; the second, from the main menu,
		// quits.
		Play("click High Scores", "key escape");
		Assert.True(Shown("Main Menu"));
		Assert.False(Engine.quit);
		Play("key escape");
		Assert.True(Engine.quit);
	}

	[Fact]
	public void FacebookOpensThePage()
	{
		Assert.Contains("[browser] http://www.facebook.com/", Play("click Facebook"));
	}

	[Fact]
	public void SoundAndMusicSwitchesSilenceAndAreKept()
	{
		// Read before any Play, so this is what the constructor's start wrote: music starts as the
		// app launches.
		Assert.Contains("[sound] music (loop)", output.ToString());
		Assert.Contains("[sound] music (loop)", Play("click Normal", "click Start", "click Pause", "click Sound", "click Resume"));
		// With effects switched off, a cut writes no sound line at all.
		Assert.DoesNotContain("[sound]", Cut(Fruits(true)[0]));
		Play("click Pause", "click Sound", "click Resume");
		Assert.Contains(" cut", Cut(Fruits(true)[0]));
		Assert.Contains("[sound stops] music", Play("click Pause", "click Music"));
		Assert.Contains("[sound] music (loop)", Play("click Music"));
		Play("click Music", "click Sound");
		// Host.Start is called outside Play, so the output is cleared here by hand.
		output.GetStringBuilder().Clear();
		Host.Start();
		Assert.DoesNotContain("music", output.ToString());
		// Both switches were left off before the restart, and both are still off after it.
		Assert.False(Find<SoundManager>().musicEnabled || Find<SoundManager>().effectsEnabled);
	}

	[Fact]
	public void StartShowsTheFirstBatch()
	{
		string shown = Play("click Normal", "click Start");
		Assert.Equal(SliceGameManager.GameState.Slicing, State);
		Assert.Matches(@"Target Count: \d+x", shown);
		// Single throws unless the HUD Fruit object has exactly one child icon.
		Transform icon = Engine.objects.Single(o => o.name == "HUD Fruit").transform.Cast<Transform>().Single();
		// The icon's name is the target's with " Icon" put before "(Clone)", so a fruit named
		// "A(Clone)" must have the icon "A Icon(Clone)".
		Assert.Equal(Fruits(true)[0].gameObject.name.Replace("(Clone)", " Icon(Clone)"), icon.gameObject.name);
		Assert.Equal(1 / Find<UIScaler>().calculatedScale, icon.localScale.x, 4);
	}

	[Fact]
	public void SwipeSplitsFruitUpToItsSliceLimit()
	{
		Play("click Normal", "click Start");
		// Uncut batches are turned in until one has a distraction to cut; with the fixed seed the
		// loop ends the same way on every run.
		while (Fruits(false).Length == 0)
		{
			Play("wait 1", "click Finish");
		}
		Fruit target = Fruits(true)[0];
		int id = target.fruitRegisterId;
		Assert.Contains("[sound] " + target.gameObject.name.Replace("(Clone)", " cut"), Cut(target));
		// Three cuts at most: the first cut gives 2 pieces, two more give 4, and a fourth leaves
		// 4.
		Assert.Equal(2, Pieces(id).Length);
		Cut(Pieces(id)[0]);
		Cut(Pieces(id)[0]);
		Assert.Equal(4, Pieces(id).Length);
		Cut(Pieces(id)[0]);
		Assert.Equal(4, Pieces(id).Length);

		string wrong = Cut(Fruits(false)[0]);
		Assert.Contains("[text] Incorrect fruit cut! (red)", wrong);
		Assert.Contains("[sound] wrong fruit", wrong);
	}

	[Fact]
	public void PieceDraggedOffTheBoardLeavesTheBatch()
	{
		Play("click Normal", "click Start", "wait 1");
		int targets = Fruits(true).Length, distractions = Fruits(false).Length;
		int wanted = int.Parse(Label("Target Count").text.TrimEnd('x'));
		Fruit target = Fruits(true)[0];
		Cut(target);
		Fruit piece = Pieces(target.fruitRegisterId)[0];
		Vector3 p = Camera.main.WorldToScreenPoint(piece.transform.position);
		// Remove mode lets a touch drag the piece from its screen point to (20, 20), off the
		// board; the wait lets it fall onto the counter.
		string fell = Play("click Remove", string.Format(CultureInfo.InvariantCulture, "touch {0} {1} 20 20", p.x, p.y), "wait 1");
		Assert.Matches(@"\[sound\] (fall|thud)", fell);
		Assert.False(Find<FruitFactory>().IsOnBoard(piece.transform));
		// A bounce touches the counter again, but the piece fell only once
		output.GetStringBuilder().Clear();
		piece.OnCollisionEnter(new Collision { collider = Find<FruitFactory>().counterCollider });
		Assert.DoesNotContain("[sound]", output.ToString());

		// Three slices a fruit: the batch's full score, less a point for the removed piece and one
		// for each piece short
		Play("click Finish");
		// Worked case: 1 target, 0 distractions and 2 wanted give 3 + 2 - 1 - 1 = 3.
		Assert.Equal(3 * (targets + distractions) + wanted - 1 - (wanted - targets), Find<ScoreKeeper>().gameScore);
	}

	[Fact]
	public void TurningInScoresTheBatchAndStartsANewOne()
	{
		Play("click Endless", "click Start");
		// Turn in uncut batches until one wants a single cut of a single fruit
		while (Fruits(true).Length != 1 || Label("Target Count").text != "2x")
		{
			string turnedIn = Play("wait 1", "click Finish");
			Assert.Contains("not cut!", turnedIn);
			Assert.Contains("[sound] imperfect", turnedIn);
		}
		Fruit target = Fruits(true)[0];
		Cut(target);
		string perfect = Play("wait 1", "click Finish");
		Assert.Contains("[text] Perfect! (blue)", perfect);
		Assert.Contains("[sound] perfect", perfect);
		Assert.Equal("Score: " + Find<ScoreKeeper>().gameScore + " x2", Label("Score").text);
		Assert.Empty(Pieces(target.fruitRegisterId));
		Assert.NotEmpty(Fruits(true));
		// A second Finish straight after a turn-in, with no wait, writes nothing.
		Assert.Equal("", Play("click Finish"));
	}

	[Fact]
	public void ClockCountsDownInTimedModesOnly()
	{
		Play("click Normal", "click Start");
		UILabel clock = Label("Time");
		// Normal starts at 30 seconds: the clock stays green after 10 seconds, is yellow after 20,
		// and is red with the ticking loop by 26; leaving slicing stops the ticking.
		Assert.Equal("30", clock.text);
		Assert.Equal(Color.green, clock.color);
		Play("wait 10");
		Assert.Equal(Color.green, clock.color);
		Play("wait 10");
		Assert.Equal(Color.yellow, clock.color);
		Assert.Contains("[sound] ticking (loop)", Play("wait 6"));
		Assert.Equal(Color.red, clock.color);
		Assert.Contains("[sound stops] ticking", Play("click Remove"));

		Host.Start();
		Play("click Sixty Seconds", "click Start");
		Assert.Equal("60", Label("Time").text);

		Host.Start();
		// In Endless the clock is hidden, and after 40 seconds the game is still slicing.
		Play("click Endless", "click Start", "wait 40");
		Assert.False(Label("Time").enabled && Label("Time").gameObject.active);
		Assert.Equal(SliceGameManager.GameState.Slicing, State);
	}

	[Fact]
	public void TimeOutShowsGameOverOrHighScoreEntry()
	{
		// With no score, time running out shows Game Over with a final score of 0.
		Play("click Normal", "click Start", "wait 31");
		Assert.True(Shown("Game Over"));
		Assert.Equal("0", Label("Final Score").text);

		ScoreABatch();
		// The scored batch beats the empty table, so time running out now opens high score entry
		// with "Player" filled in.
		string end = Play("wait 35");
		Assert.True(Shown("New High Score"));
		Assert.Equal("Player", Find<UIInput>().text);
		Assert.Contains("[sound] high score", end);
	}

	[Fact]
	public void HighScoreEntrySavesOrCancels()
	{
		ScoreABatch();
		Play("wait 35", "type Eve", "click Save");
		Assert.True(Shown("Game Over"));
		// The first entry is the best one, so the saved score must top the Normal table.
		Highscore best = HighscoreLoader.LoadAllHighscoresForMode(SliceGameManager.GameMode.Normal)[0];
		Assert.Equal("Eve " + Find<ScoreKeeper>().gameScore, best.playerName + " " + best.playerScore);

		ScoreABatch();
		Play("wait 35", "click Cancel");
		Assert.True(Shown("Game Over"));

		ScoreABatch();
		// Quitting from the pause menu with a qualifying score also opens high score entry, and
		// Cancel then returns to the menu level.
		Play("click Pause", "click Quit");
		Assert.True(Shown("New High Score"));
		Play("click Cancel");
		Assert.Equal(0, Application.loadedLevel);
	}

	[Fact]
	public void PauseResumeRestartAndQuit()
	{
		Play("click Sixty Seconds", "click Start", "click Remove", "key escape");
		Assert.True(Shown("Pause Menu"));
		Play("click Resume");
		// Resume returns to the state the game was paused in, here Removing.
		Assert.Equal(SliceGameManager.GameState.Removing, State);
		Play("click Pause", "click Restart");
		Assert.Equal(SliceGameManager.GameState.WaitingForStart, State);
		Assert.Equal(SliceGameManager.GameMode.SixtySeconds, Find<SliceGameManager>().gameMode);
		Play("click Start", "click Pause", "click Quit");
		Assert.Equal(0, Application.loadedLevel);

		Play("click Normal", "click Start", "wait 31", "click Quit to Menu");
		Assert.Equal(0, Application.loadedLevel);
	}

	[Fact]
	public void BoardTiltsWithTheAccelerometerAndEasesBack()
	{
		Play("tilt 0 0", "click Normal", "wait 1", "tilt 0.5 0", "wait 0.5");
		Transform board = Find<CuttingBoardTilt>().transform;
		// The stub's angles run from -180 to 180, so Abs accepts a tilt in either direction; after
		// 0.5 seconds the board should lean 5 to 20 degrees about x with no roll about z, and be
		// back within 1 degree after 5 more seconds.
		Assert.InRange(Math.Abs(board.rotation.eulerAngles.x), 5, 20);
		Assert.Equal(0, board.rotation.eulerAngles.z, 3);
		Play("wait 5");
		Assert.InRange(Math.Abs(board.rotation.eulerAngles.x), 0, 1);
	}

	[Fact]
	public void FpsCounterLogsTheFrameRate()
	{
		StringWriter log = new StringWriter();
		TextWriter error = Console.Error;
		Console.SetError(log);
		Play("click Normal", "wait 1");
		// The error writer is put back before the assert, so a failure does not leave it swapped
		// for later tests.
		Console.SetError(error);
		Assert.Matches(@"fps: (60|59\.99)", log.ToString());
	}

	[Fact]
	public void ViewportCameraTakesTheRectBetweenItsCorners()
	{
		Play("click Normal");
		Camera viewport = Find<UIViewport>().camera;
		// The text uses the stub's two-decimal Rect format, so the rect is checked to a hundredth.
		Assert.Equal("(x:0.26, y:0.20, width:0.48, height:0.60)", viewport.rect.ToString());
		Assert.Equal(0.6f, viewport.orthographicSize, 4);
	}

	[Fact]
	public void HowToPlaySlicesTheTutorialFruit()
	{
		Play("click How to Play");
		// The tutorial fruit keeps the three-cut limit: 2 pieces, then 3, then 4, and a fourth cut
		// writes nothing.
		Assert.Contains("Pieces: 2 pieces", Cut(Fruits(false)[0]));
		Cut(Fruits(false)[0]);
		Assert.Contains("Pieces: 4 pieces", Cut(Fruits(false)[0]));
		Assert.Equal("", Cut(Fruits(false)[0]));
		Play("key escape");
		Assert.Equal(0, Application.loadedLevel);
	}

	[Fact]
	public void ScoreKeeperScoresEachKindOfTurnIn()
	{
		Play("click Normal", "click Start");
		ScoreKeeper keeper = Find<ScoreKeeper>();
		bool perfect;
		// Three slices a fruit: one fruit wanting 2 pieces starts at 3 + 2 = 5 points
		keeper.OnNewBatchCreated(1, 2, 0);
		// Two pieces wanted but only one present means the fruit was never cut, which scores
		// nothing.
		keeper.OnBatchFinished(2, 1, out perfect);
		Assert.Contains("Fruit was not cut!", output.ToString());
		Assert.Equal(0, keeper.gameScore);

		// Perfect: 4 times the batch score times the multiplier, which stops at 5, and the time
		// bonus of 2 s over the 30 s cap as 2 points
		int score = 0;
		for (int multiplier = 2; multiplier <= 6; multiplier++)
		{
			keeper.OnNewBatchCreated(1, 2, 0);
			keeper.OnTargetCut();
			keeper.OnBatchFinished(2, 2, out perfect);
			// Multipliers 2 to 6 add 42, 62, 82, 102 and 102, so score reaches 390.
			score += 2 + 20 * Math.Min(multiplier, 5);
			Assert.True(perfect);
			Assert.Equal(score, keeper.gameScore);
		}
		// The time bonus is paid as points because the clock already sits at its cap.
		Assert.Equal(30, keeper.timeRemaining);
		Assert.Equal("Score: " + score + " x5", Label("Score").text);

		keeper.OnNewBatchCreated(1, 2, 0);
		keeper.OnTargetCut();
		keeper.OnBatchFinished(2, 3, out perfect);
		Assert.Contains("1 piece(s) too many!", output.ToString());
		// One extra piece costs a point: 5 - 1 brings score to 394. The label then shows no
		// multiplier.
		Assert.Equal("Score: " + (score += 5 - 1), Label("Score").text);

		keeper.OnNewBatchCreated(1, 3, 0);
		keeper.OnTargetCut();
		keeper.OnBatchFinished(3, 2, out perfect);
		Assert.Contains("1 piece(s) short!", output.ToString());
		// Wanting 3 pieces from one fruit is worth 3 + 3 = 6, less 1 for the missing piece: 399.
		Assert.Equal(score += 6 - 1, keeper.gameScore);

		keeper.OnNewBatchCreated(1, 2, 1);
		keeper.OnTargetCut();
		keeper.OnDistractionCut();
		keeper.OnBatchFinished(2, 2, out perfect);
		Assert.False(perfect);
		Assert.Contains("Incorrect fruit cut!", output.ToString());
		// One target, one distraction and 2 wanted pieces are worth 3 * 2 + 2 = 8, less 1 for the
		// wrong cut: 406.
		Assert.Equal(score += 8 - 1, keeper.gameScore);
	}
}
