// The engine's part on this machine: builds the game's three scenes in code as the scene files
// would hold them (art and sounds are blank placeholders), runs frames of 1/60 s, and turns the
// commands typed on standard input into taps, swipes, keys and tilts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Host
{
	static readonly string[] fruitKinds = { "Apple", "Orange", "Melon" };

	public static void Main()
	{
		Start();
		string line;
		while (!Engine.quit && (line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			Do(line);
		}
	}

	public static void Start()
	{
		Engine.quit = false;
		// The callback must be in place before LoadLevel. LoadLevel calls it at once here, and
		// again at the end of any frame in which the game has asked Application.LoadLevel for a
		// level.
		Engine.buildScene = Build;
		Engine.LoadLevel(0);
		// Two frames let the new scene's Awake and Start run, along with its first updates, before
		// the first command is read.
		Frames(2);
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count && !Engine.quit; i++)
		{
			Engine.Frame();
		}
	}

	/// <summary>
	/// Carries out one typed command, then writes what changed on the visible labels.
	/// </summary>
	public static void Do(string command)
	{
		// Label texts are taken before the command so that afterwards only new or changed labels
		// are printed.
		Dictionary<UILabel, string> before = Labels();
		string[] words = command.Trim().Split(' ');
		// This is the text after the first word with inner spaces kept, so a name such as Sixty
		// Seconds or High Scores reaches the lookup whole.
		string rest = command.Trim().Substring(words[0].Length).Trim();
		float f;
		// Each word after the first is read as a number in the invariant culture, or 0 where it is
		// not one. Four zeros are appended so n[0] to n[3] always exist: tilt 0.5 gives n = {0.5,
		// 0, 0, 0, 0}.
		float[] n = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0).Concat(new float[4]).ToArray();
		switch (words[0])
		{
			case "click":
				// Buttons and checkboxes both answer to click. The first enabled one on an active
				// object whose name matches exactly is taken.
				Component button = Visible<MonoBehaviour>().FirstOrDefault(b => b.gameObject.name == rest && (b is UIButtonMessage || b is UICheckbox));
				if (button == null)
				{
					Console.WriteLine("no button " + rest + " on screen");
					return;
				}
				// OnClick reaches each script on the object, and the button or checkbox script
				// turns it into its handler call on its target.
				button.SendMessage("OnClick");
				break;
			case "type":
				// Each enabled input gets the text; the scenes built here hold at most one, the
				// high score name field.
				foreach (UIInput input in Visible<UIInput>())
				{
					input.text = rest;
				}
				break;
			case "touch":
				Swipe(n[0], n[1], n[2], n[3]);
				break;
			case "key":
				// Whatever word follows, key presses Escape, the only key there is. The press is
				// seen by the next frame's updates, and that frame clears keysDown at its end.
				Input.keysDown.Add(KeyCode.Escape);
				break;
			case "tilt":
				// The z part stays at -1, so only x and y come from the command.
				Input.acceleration = new Vector3(n[0], n[1], -1);
				break;
			case "wait":
				// Seconds become frames at 60 a second, cut down to whole frames: wait 0.5 runs 30
				// frames and wait 0.01 runs none.
				Frames((int)(n[0] * 60));
				break;
			case "look":
				Look();
				break;
			default:
				Console.WriteLine("commands: click NAME, type TEXT, touch X1 Y1 X2 Y2, key escape, tilt X Y, wait SECONDS, look, quit");
				// An unknown command prints the help and returns before any frame runs, so the
				// game does not move on.
				return;
		}
		// A level change asked for by the command is built at the end of the first frame, and the
		// second frame runs that scene's Awake and Start. So the report below already sees the new
		// screen.
		Frames(2);
		foreach (KeyValuePair<UILabel, string> label in Labels())
		{
			string old;
			// A label is printed when it was not visible before or its text changed; labels that
			// disappeared are not mentioned.
			if (!before.TryGetValue(label.Key, out old) || old != label.Value)
			{
				Console.WriteLine(label.Key.gameObject.name + ": " + label.Value);
			}
		}
	}

	// One finger moving across the screen, about 10 pixels a frame
	static void Swipe(float x1, float y1, float x2, float y2)
	{
		// Steps are the distance over 10 pixels, rounded up, with at least 2. From (100, 100) to
		// (130, 140) is 50 pixels, so 5 steps and 6 frames: one Began, four Moved and one Ended.
		// The minimum of 2 keeps one Moved frame even for a tap in place.
		int steps = Math.Max(2, (int)Math.Ceiling(Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)) / 10));
		for (int i = 0; i <= steps; i++)
		{
			TouchPhase phase = i == 0 ? TouchPhase.Began : i == steps ? TouchPhase.Ended : TouchPhase.Moved;
			// This is point i of steps along the straight line, so the last step lands exactly on
			// the end point.
			Vector3 position = new Vector3(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps, 0);
			// One finger, id 0, whose touch is replaced each step and run through a full engine
			// frame.
			Input.touches = new Touch[] { new Touch { fingerId = 0, position = position, phase = phase } };
			Engine.Frame();
		}
		// With the touches cleared, later frames see no finger, so nothing goes on cutting or
		// holding a piece.
		Input.touches = new Touch[0];
	}

	static void Look()
	{
		foreach (UIPanel panel in Visible<UIPanel>())
		{
			Console.WriteLine("panel " + panel.gameObject.name);
		}
		foreach (KeyValuePair<UILabel, string> label in Labels())
		{
			Console.WriteLine("label " + label.Key.gameObject.name + ": " + label.Value + " (" + label.Key.color + ")");
		}
		// HUD icons are the active children of the HUD Fruit object; (Clone) is cut from copied
		// names.
		foreach (GameObject icon in Engine.objects.Where(o => o.active && o.transform.parent != null && o.transform.parent.gameObject.name == "HUD Fruit"))
		{
			Console.WriteLine("icon " + icon.name.Replace("(Clone)", "") + " scale " + icon.transform.localScale);
		}
		foreach (UIInput input in Visible<UIInput>())
		{
			Console.WriteLine("input " + input.gameObject.name + ": " + input.text);
		}
		foreach (UIButtonMessage button in Visible<UIButtonMessage>())
		{
			Console.WriteLine("button " + button.gameObject.name);
		}
		foreach (UICheckbox box in Visible<UICheckbox>())
		{
			Console.WriteLine("checkbox " + box.gameObject.name + (box.isChecked ? " on" : " off"));
		}
		foreach (Fruit fruit in Object.FindObjectsOfType(typeof(Fruit)))
		{
			// Positions are printed in screen pixels through the main camera, the same space the
			// touch command takes, so a listed fruit can be swiped by its numbers.
			Vector3 p = Camera.main.WorldToScreenPoint(fruit.transform.position);
			Console.WriteLine(string.Format("fruit {0} at {1:F0} {2:F0}{3}", fruit.gameObject.name.Replace("(Clone)", ""), p.x, p.y, fruit.isGameTarget ? " target" : ""));
		}
		foreach (CuttingBoardTilt board in Object.FindObjectsOfType(typeof(CuttingBoardTilt)))
		{
			Console.WriteLine("board tilt " + board.transform.rotation.eulerAngles);
		}
		foreach (Camera camera in Visible<Camera>())
		{
			Console.WriteLine("camera " + camera.gameObject.name + " rect " + camera.rect);
		}
	}

	/// <summary>
	/// Only enabled behaviours on active objects: FindObjectsOfType skips inactive objects, and the
	/// filter drops disabled components.
	/// </summary>
	static IEnumerable<T> Visible<T>() where T : Behaviour
	{
		return Object.FindObjectsOfType(typeof(T)).Cast<T>().Where(b => b.enabled);
	}

	static Dictionary<UILabel, string> Labels()
	{
		return Visible<UILabel>().ToDictionary(l => l, l => l.text);
	}

	/// <summary>
	/// Level 0 is the main menu, 1 the game, and any other number the how-to-play scene.
	/// </summary>
	static void Build(int level)
	{
		if (level == 0)
		{
			MainMenu();
		}
		else if (level == 1)
		{
			Game();
		}
		else
		{
			TutorialGameManager tutorial = Obj("Tutorial Game Manager").AddComponent<TutorialGameManager>();
			tutorial.cutPiecesLabel = Label("Pieces", null, "Swipe across the fruit");
			Kitchen<TutorialFruitFactory>();
		}
	}

	static void MainMenu()
	{
		Obj("Camera").AddComponent<Camera>();
		MainMenuManager menu = Obj("Main Menu Manager").AddComponent<MainMenuManager>();
		GameObject main = Panel("Main Menu");
		menu.mainMenuPanels = new UIPanel[] { main.GetComponent<UIPanel>() };
		Button("Normal", main, menu, "OnNormalClicked");
		Button("Sixty Seconds", main, menu, "OnSixtySecondsClicked");
		Button("Endless", main, menu, "OnEndlessClicked");
		Button("How to Play", main, menu, "OnHowToPlayClicked");
		Button("High Scores", main, menu, "OnHighscoresClicked");
		Button("Facebook", main, menu, "OnFacebookClick");
		Sounds(main);

		GameObject highScores = Panel("High Score Table");
		menu.highScoresPanel = highScores.GetComponent<UIPanel>();
		menu.normalScoreLabels = ScoreLabels("Normal", highScores);
		menu.sixtySecondScoreLabels = ScoreLabels("Sixty Seconds", highScores);
		menu.endlessScoreLabels = ScoreLabels("Endless", highScores);
		Button("Close High Scores", highScores, menu, "OnHighScoreTableCloseClick");

		GameObject howToPlay = Panel("How to Play Panel");
		menu.howToPlayPanel = howToPlay.GetComponent<UIPanel>();
		Button("Close How to Play", howToPlay, menu, "OnCloseHowToPlayClicked");
	}

	static void Game()
	{
		SliceGameManager game = Obj("Slice Game Manager").AddComponent<SliceGameManager>();
		GameObject root = Obj("UI Root");
		root.AddComponent<UIScaler>();
		Button("Start", root, game, "OnStartGameTap");

		GameObject inGame = Panel("In Game", root);
		game.ingamePanel = inGame.GetComponent<UIPanel>();
		game.targetCountLabel = Label("Target Count", inGame);
		// Look lists the active children of this object as the HUD icons.
		game.HUDFruitPosition = Obj("HUD Fruit", inGame);
		Button("Finish", inGame, game, "OnBatchFinishedClicked");
		Button("Pause", inGame, game, "OnPauseClicked");
		Button("Slice", inGame, game, "OnSlicingModeClicked");
		Button("Remove", inGame, game, "OnRemoveModeClicked");

		GameObject pause = Panel("Pause Menu", root);
		game.menuPanel = pause.GetComponent<UIPanel>();
		Button("Resume", pause, game, "OnResumeClicked");
		Button("Restart", pause, game, "OnRestartClicked");
		Button("Quit", pause, game, "OnMenuQuitClicked");
		Sounds(pause);

		GameObject gameOver = Panel("Game Over", root);
		game.gameOverPanel = gameOver.GetComponent<UIPanel>();
		game.gameOverScoreLabel = Label("Final Score", gameOver);
		Button("Quit to Menu", gameOver, game, "OnGameOverMenuQuitClicked");

		GameObject highScore = Panel("New High Score", root);
		game.highScorePanel = highScore.GetComponent<UIPanel>();
		game.highScoreScoreLabel = Label("High Score", highScore);
		game.highscoreNameInput = Obj("Name", highScore).AddComponent<UIInput>();
		Button("Save", highScore, game, "OnSaveHighScoreClicked");
		Button("Cancel", highScore, game, "OnCancelSaveHighScoreClicked");

		GameObject score = Obj("Scoring");
		ScoreKeeper scoreKeeper = Obj("Score Keeper", score).AddComponent<ScoreKeeper>();
		Obj("Gameplay Manager", score).AddComponent<GameplayManager>();
		scoreKeeper.scoreLabel = Label("Score", inGame, "Score: 0");
		scoreKeeper.remainingTimeLabel = Label("Time", inGame);
		scoreKeeper.redTimeZone = 5;
		scoreKeeper.floatingText = Obj("HUD Text").AddComponent<HUDText>();

		FruitFactory fruitFactory = Kitchen<FruitFactory>();
		// Icon prefabs are made in fruitKinds order, so each icon sits at the same index as its
		// fruit prefab in Kitchen.
		fruitFactory.fruitIconPrefabs = fruitKinds.Select(kind => Prefab(kind + " Icon").transform).ToArray();

		GameObject viewport = Obj("Viewport Camera");
		UIViewport corners = viewport.AddComponent<UIViewport>();
		viewport.AddComponent<Camera>();
		// The two corners span x from -4 to 4 and z from 3 to -3, the same 8 by 6 extent as the
		// cutting board's collider in Kitchen.
		corners.topLeft = Obj("Top Left", null, -4, 0, 3).transform;
		corners.bottomRight = Obj("Bottom Right", null, 4, 0, -3).transform;
		Obj("FPS Counter").AddComponent<FPSCounter>();
	}

	/// <summary>
	/// The camera looking down on the cutting board, the board on the counter, the shatter
	/// scheduler and the fruit factory with its fruit and the places on the board.
	/// </summary>
	static T Kitchen<T>() where T : FruitFactory
	{
		// The camera sits ten units above the board and is tagged MainCamera, which is how
		// Camera.main finds it. With the 480-pixel screen height and an orthographic size of 5
		// there are 48 pixels to a unit, with world x 0 at screen x 400 and z 0 at screen y 240.
		GameObject camera = Obj("Main Camera", null, 0, 10, 0);
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		// The board's box is 0.2 high and centred at -0.1, so its top lies at y 0. The counter's
		// top lies 2 lower, at -2.
		GameObject board = Obj("Cutting Board", null, 0, -0.1f, 0);
		board.AddComponent<CuttingBoardTilt>();
		board.AddComponent<BoxCollider>().size = new Vector3(8, 0.2f, 6);
		BoxCollider counter = Obj("Counter", null, 0, -2.1f, 0).AddComponent<BoxCollider>();
		counter.size = new Vector3(40, 0.2f, 40);
		Obj("Shatter Scheduler").AddComponent<ShatterScheduler>();

		T fruitFactory = Obj("Fruit Factory").AddComponent<T>();
		fruitFactory.boardCollider = board.collider;
		fruitFactory.counterCollider = counter;
		// Four places stand 0.6 above the board, and CreateBatch puts fruit number i on place i.
		// The place at (-2.5, 1.5) shows on screen at x 400 - 2.5·48 = 280, y 240 + 1.5·48 = 312.
		fruitFactory.fruitPlaces = new Transform[] { Place(-2.5f, 1.5f), Place(2.5f, 1.5f), Place(-2.5f, -1.5f), Place(2.5f, -1.5f) };
		fruitFactory.fruitPrefabs = fruitKinds.Select(kind => FruitPrefab(kind)).ToArray();
		return fruitFactory;
	}

	static Transform Place(float x, float z)
	{
		return Obj("Fruit Place", null, x, 0.6f, z).transform;
	}

	static GameObject FruitPrefab(string kind)
	{
		GameObject fruit = Prefab(kind);
		fruit.AddComponent<Fruit>().cutSound = new AudioClip(kind + " cut", 1);
		fruit.AddComponent<ShatterTool>();
		fruit.AddComponent<Rigidbody>();
		fruit.AddComponent<SphereCollider>();
		return fruit;
	}

	// A prefab is kept out of the scene
	static GameObject Prefab(string name)
	{
		GameObject prefab = new GameObject(name);
		// The constructor adds each new object to the scene list, so the prefab is taken out
		// again. Frames then send it no messages and FindObjectsOfType does not see it, while the
		// copies Instantiate makes from it join the scene.
		Engine.objects.Remove(prefab);
		return prefab;
	}

	static void Sounds(GameObject panel)
	{
		// Each call makes its own Sound Manager at the top of the scene, with its effects and
		// music checkboxes on the given panel; the music clip goes to the third of its five
		// sources.
		SoundManager sounds = Obj("Sound Manager").AddComponent<SoundManager>();
		for (int i = 0; i < 5; i++)
		{
			sounds.gameObject.AddComponent<AudioSource>();
		}
		sounds.GetComponents<AudioSource>()[2].clip = new AudioClip("music", 120);
		sounds.targetSliceEffect = new AudioClip("target slice", 1);
		sounds.distractionSliceEffect = new AudioClip("wrong fruit", 1);
		sounds.timePressureTickingEffect = new AudioClip("ticking", 1);
		sounds.highScoreAchievedEffect = new AudioClip("high score", 2);
		sounds.perfectBatchTurnInEffect = new AudioClip("perfect", 1);
		sounds.imperfectBatchTurnInEffect = new AudioClip("imperfect", 1);
		sounds.fruitFallEffect = new AudioClip[] { new AudioClip("fall", 1), new AudioClip("thud", 1) };
		Checkbox("Sound", panel, sounds, "OnEffectsToggled");
		Checkbox("Music", panel, sounds, "OnMusicToggled");
	}

	static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
	{
		GameObject gameObject = new GameObject(name);
		// The position is set before parenting, and the parent setter leaves it alone, so x, y and
		// z are the object's world position.
		gameObject.transform.position = new Vector3(x, y, z);
		gameObject.transform.parent = parent == null ? null : parent.transform;
		return gameObject;
	}

	static GameObject Panel(string name, GameObject parent = null)
	{
		GameObject panel = Obj(name, parent);
		panel.AddComponent<UIPanel>();
		return panel;
	}

	static UILabel Label(string name, GameObject parent, string text = "")
	{
		UILabel label = Obj(name, parent).AddComponent<UILabel>();
		label.text = text;
		return label;
	}

	static UILabel[] ScoreLabels(string mode, GameObject panel)
	{
		// Six labels alternate name and score for rows 1 to 3. For Normal they run Normal Name 1,
		// Normal Score 1, Normal Name 2 and so on up to Normal Score 3.
		return Enumerable.Range(0, 6).Select(i => Label(mode + (i % 2 == 0 ? " Name " : " Score ") + (i / 2 + 1), panel)).ToArray();
	}

	static void Button(string name, GameObject panel, Component target, string handler)
	{
		UIButtonMessage button = Obj(name, panel).AddComponent<UIButtonMessage>();
		// Clicking sends the handler's name to each script on the target object, with the button's
		// GameObject as the argument.
		button.target = target.gameObject;
		button.functionName = handler;
	}

	static void Checkbox(string name, GameObject panel, Component receiver, string handler)
	{
		UICheckbox checkbox = Obj(name, panel).AddComponent<UICheckbox>();
		// The handler receives the checkbox's new state, which flips on each click.
		checkbox.eventReceiver = receiver.gameObject;
		checkbox.functionName = handler;
	}
}
