using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Owns the game state and the panel visibility, and routes input and fruit events to the score,
/// sound and gameplay managers.
/// </summary>
public class SliceGameManager : MonoBehaviour {
	
	// Setup a delay between new batches so users don't cut the entire batch
	// unintentionally by cutting repeatedly in a very short interval
	const long minimumTimeBetweenNewBatches = 700; // in ms
	
	
	public enum GameMode
	{
		Normal,
		SixtySeconds,
		Endless,
	}
	
	#region definitions
	public enum GameState
	{
		WaitingForStart,
		Slicing,
		Removing,
		Paused,
		GameOver,
	}
	#endregion
	
	#region inspector assigned variables
	public UIPanel ingamePanel;
	public UIPanel menuPanel;
	public UIPanel gameOverPanel;
	public UIPanel highScorePanel;
	
	public UILabel targetCountLabel;
	public UILabel gameOverScoreLabel;
	public UILabel highScoreScoreLabel;
	
	public UIInput highscoreNameInput;
	
	public GameObject HUDFruitPosition;
	
	#endregion
	
	private SliceUpdateHandler 	sliceHandler;
	private GrabUpdateHandler 	grabHandler;
	
	GameplayManager	gameplayManager;
	ScoreKeeper 	scoreKeeper;
	SoundManager	soundManager;
	FruitFactory	fruitFactory;
	UIScaler		uiScaler;
	
	long lastBatchTime;
	
	public GameMode gameMode;
	
	public GameState currentGameState;
	
	private GameState prePauseGameState;
	
	private bool userClickedQuitFlag;
	
	// Use this for initialization
	void Start () 
	{
		// Copied from the main menu's static selection, so entering this scene directly uses
		// whatever value that field already holds.
		gameMode = MainMenuManager.selectedGameMode;
		
		// Setup the update handlers, so that Update() is only defined in this class
		sliceHandler = new SliceUpdateHandler();
		// The slice and grab handlers are driven from this object's Update and FixedUpdate, gated
		// by the game state.
		grabHandler = new GrabUpdateHandler(this);
		
		gameplayManager = (GameplayManager)FindObjectOfType(typeof(GameplayManager));
		scoreKeeper		= (ScoreKeeper)FindObjectOfType(typeof(ScoreKeeper));
		soundManager	= (SoundManager)FindObjectOfType(typeof(SoundManager));
		fruitFactory 	= (FruitFactory)FindObjectOfType(typeof(FruitFactory));
		uiScaler		= (UIScaler)FindObjectOfType(typeof(UIScaler));
		
		// Apply the initial game state to the menus
		SetGameState(currentGameState);
		
		// Initially false, because user hasn't clicked anything
		userClickedQuitFlag = false;
	}
	
	void OnApplicationPause(bool paused)
	{

	}
	
	public void OnStartGameTap()
	{
		SetGameState(GameState.Slicing);
		gameplayManager.CreateNewBatch();
	}
	
	// Update unity timed physics calculations
	void FixedUpdate()
	{
		sliceHandler.FixedUpdate();
	}
	
	// Update is called once per frame
	void Update () 
	{	
		if(currentGameState == GameState.Removing)
		{
			grabHandler.UpdateGrab();
		}
		
		if(currentGameState == GameState.Slicing)
		{
			sliceHandler.UpdateSlices();
		}
		
		// Check if we should change game state
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// Pause the game while playing
			if(currentGameState == GameState.Slicing ||
				currentGameState == GameState.Removing)
			{
				SetGameState(GameState.Paused);
			}
			
			// Continue with no action
		}

	}
	
	// Change the game's current mode to a new mode
	public void SetGameState(GameState newMode)
	{
		// The state before the pause is saved only when entering Paused, so Resume returns to
		// Slicing or Removing. A second pause would overwrite it with Paused.
		if(newMode == GameState.Paused)
		{
			prePauseGameState = currentGameState;
		}
		
		// Update game state
		currentGameState = newMode;
		
		if(currentGameState == GameState.WaitingForStart)
		{
			SetGameOverMenuVisible(false);
			SetPausedMenuVisible(false);
			SetInGameMenuVisible(false);
			SetHighscoreMenuVisible(false);
			return;
		}
		else if(currentGameState == GameState.Paused)
		{
			SetGameOverMenuVisible(false);
			SetPausedMenuVisible(true);
			SetInGameMenuVisible(false);
			SetHighscoreMenuVisible(false);
			return;
		}
		else if(currentGameState == GameState.GameOver)
		{
			// The game-over and highscore panels are left for the caller to choose after this
			// state change.
			SetInGameMenuVisible(false);
			SetPausedMenuVisible(false);
			SetHighscoreMenuVisible(false);
			
			// Dont show game over yet. The highscore or game over menu will be shown from the OnRemainingTimeRanOut method
			return;
		}
		else if(currentGameState == GameState.Slicing || 
				currentGameState == GameState.Removing)
		{
			SetGameOverMenuVisible(false);
			SetPausedMenuVisible(false);
			SetInGameMenuVisible(true);
			SetHighscoreMenuVisible(false);
			return;
		}
	}
	
	public void OnNewBatchCreated(LinkedList<Fruit> createdGameObjects, int fruitCount, int targetPieceCount, int distractionCount, Transform fruitIconPrefab)
	{	
		// Display new fruit icon
		ShowFruitInHUD(fruitIconPrefab);
		
		// Update target fruit info labels
		targetCountLabel.text = targetPieceCount + "x";
	}
	
	public void ShowFruitInHUD(Transform fruitIconPrefab)
	{
		// Remove the children of the HUD fruit icon
		foreach(Transform child in HUDFruitPosition.transform)
		{
			Destroy(child.gameObject);
		}
		
		GameObject fruitIconObject = NGUITools.AddChild(HUDFruitPosition, fruitIconPrefab.gameObject);

		// Divides by the UI scale, so the icon keeps the same size on screen whatever the screen
		// scaling. calculatedScale must be non-zero.
		float scale = fruitFactory.fruitIconScale * (1f / uiScaler.calculatedScale);
		fruitIconObject.transform.localScale = new Vector3(scale, scale, 1);
	}
	
	public void OnTargetFruitCut(Fruit fruitCut)
	{
		scoreKeeper.OnTargetCut();
		soundManager.PlayFruitSound(fruitCut);
	}
	
	public void OnDistractionFruitCut(Fruit fruitCut)
	{
		scoreKeeper.OnDistractionCut();
		soundManager.OnDistractionFruitSliced();
	}
	
	public void OnRemovedFruitPiece(bool isGameTarget)
	{
		scoreKeeper.OnRemovedFruitPiece(isGameTarget);
	}

	public void OnFruitFellOnTable()
	{
		soundManager.OnFruitFellOnTable();
	}
	
	public void OnRemainingTimeRanOut()
	{
		SetGameState(GameState.GameOver);
		
		int currentScore = scoreKeeper.gameScore;
		// A zero score never qualifies for the highscore table.
		if(currentScore == 0)
		{
			ShowGameOverMenu();
			// nothing more, user scored 0 points
			return;
		}
		
		int highscorePosition = HighscoreLoader.ScorePositionInTableForMode(currentScore, gameMode);
		
		// The user scored a new high score! Allow the user to input his name and save the score
		if(highscorePosition < HighscoreLoader.tableSize)
		{	
			ShowHighScoreMenu();
		}
		// The player scored higher than 0, but not enough to get to the highscore table
		else
		{
			ShowGameOverMenu();
		}
	}
	
	private void ShowHighScoreMenu()
	{
		SetGameOverMenuVisible(false);
		SetHighscoreMenuVisible(true);
	
		soundManager.PlayYaaaaaaaySound();
	
		// update labels
		highScoreScoreLabel.text = scoreKeeper.gameScore.ToString();
		highscoreNameInput.text = "Player";
	}
	
	private void ShowGameOverMenu()
	{
		SetGameOverMenuVisible(true);
		SetHighscoreMenuVisible(false);
		
		gameOverScoreLabel.text = scoreKeeper.gameScore.ToString();
	}
	
	public void SetPausedMenuVisible(bool visible)
	{
		// The panel is toggled only when its state actually changes, which avoids repeated
		// recursive activation.
		if(menuPanel.enabled != visible)
		{
			menuPanel.enabled = visible;
			menuPanel.gameObject.SetActiveRecursively(visible);
		}
	}
	
	public void SetInGameMenuVisible(bool visible)
	{
		if(ingamePanel.enabled != visible)
		{
			ingamePanel.enabled = visible;
			ingamePanel.gameObject.SetActiveRecursively(visible);
		}
	}
	
	public void SetGameOverMenuVisible(bool visible)
	{
		if(gameOverPanel.enabled != visible)
		{
			gameOverPanel.enabled = visible;
			gameOverPanel.gameObject.SetActiveRecursively(visible);
		}
	}
	
	public void SetHighscoreMenuVisible(bool visible)
	{
		if(highScorePanel.enabled != visible)
		{
			highScorePanel.enabled = visible;
			highScorePanel.gameObject.SetActiveRecursively(visible);
		}
	}
	
	public void SetPanelVisible(UIPanel panel, bool visible)
	{
		if(panel.enabled != visible)
		{
			panel.enabled = visible;
			panel.gameObject.SetActiveRecursively(visible);
		}
	}
	
	public void OnBatchFinishedClicked()
	{
		// Check if the finish batch is pressed too quickly again
		long now = (long)(Time.time * 1000);
		
		// Short cut if user clicked too soon
		if(now - lastBatchTime < minimumTimeBetweenNewBatches)
		{
			return;
		}
		
		// Report to the game play manager that the batch is done
		bool perfect = gameplayManager.OnBatchFinished();
		
		if(perfect)
			soundManager.PlayPerfectBatchSound();
		else
			soundManager.PlayImperfectBatchSound();
	
		// tell gameplay manager to create new batch
		gameplayManager.CreateNewBatch();
		
		// The timestamp is set only after a batch actually finishes, so ignored taps do not extend
		// the wait.
		lastBatchTime = now;
	}
	
	public void OnPauseClicked()
	{
		SetGameState(GameState.Paused);
	}
	
	public void OnSlicingModeClicked()
	{
		SetGameState(GameState.Slicing);
	}
	
	public void OnRemoveModeClicked()
	{
		SetGameState(GameState.Removing);
	}
	
	public void OnResumeClicked()
	{
		SetGameState(prePauseGameState);
	}
	
	public void OnRestartClicked()
	{
		// Reload the game scene; the selected game mode is kept
		Application.LoadLevel(1);
	}
	
	public void OnMenuQuitClicked()
	{
		// Save the fact that the user clicked quit, so that if a highscore input panel appears
		// However, the user doesn't save his score and click cancel, the flag userClickedQuitFlag
		// will be checked, and if it is true, instead of showing the game over menu, the user will be
		// directed to the main menu
		userClickedQuitFlag = true;
		
		int currentScore = scoreKeeper.gameScore;
		int highscorePosition = HighscoreLoader.ScorePositionInTableForMode(currentScore, gameMode);
		// Check if this is a new high score		
		if(currentScore != 0 &&
			highscorePosition < HighscoreLoader.tableSize)
		{
			SetGameState(GameState.GameOver);
			
			// show the highscore dialog
			ShowHighScoreMenu();
		}
		else
		{
			// Go back to the main menu
			Application.LoadLevel(0);
		}
	}
	
	public void OnGameOverMenuQuitClicked()
	{
		Application.LoadLevel(0);
	}
	
	public void OnSaveHighScoreClicked()
	{
		// Save the highscore table
		HighscoreLoader.InsertHighscoreToTable(highscoreNameInput.text, scoreKeeper.gameScore, 0, gameMode);
		
		ShowGameOverMenu();
	}
	
	public void OnCancelSaveHighScoreClicked()
	{
		// See OnMenuQuitClicked for info
		if(userClickedQuitFlag)
		{
			Application.LoadLevel(0);
		}
		else
		{
			ShowGameOverMenu();
		}
	}
}
