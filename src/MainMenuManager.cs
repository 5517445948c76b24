using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Main menu scene controller. Writes the chosen mode into a static field before loading the game
/// scene, because the game scene reads that field in its own Start.
/// </summary>
public class MainMenuManager : MonoBehaviour {
	
	public UIPanel[] mainMenuPanels;
	public UIPanel highScoresPanel;
	public UIPanel howToPlayPanel;
	public UILabel[] normalScoreLabels;
	public UILabel[] sixtySecondScoreLabels;
	public UILabel[] endlessScoreLabels;
	
	// Save the selection as static, so it can be accessed from the game scene
	public static SliceGameManager.GameMode selectedGameMode;
	
	private const string howToPlayDisplayedKey = "HTPDK";
	
	// Use this for initialization
	void Start () {
		SetMainMenuVisible(true);
		highScoresPanel.gameObject.SetActiveRecursively(false);
		howToPlayPanel.gameObject.SetActiveRecursively(false);
		
		// Check if this is the first time this user opens the app
		int alreadyDisplayed = PlayerPrefs.GetInt(howToPlayDisplayedKey, 0);
		// A missing key reads as 0, so the tutorial opens only on the first launch. The flag is
		// set right after the scene load is requested.
		if(alreadyDisplayed == 0)
		{
			// Display the first time tutorial
			OnHowToPlayClicked();
			PlayerPrefs.SetInt(howToPlayDisplayedKey, 1);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Escape closes whichever sub-panel is open and brings back the main menu. It quits the
		// app only when no sub-panel is active.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// User pressed escape in a menu. Close the menu and go back
			if(highScoresPanel.gameObject.active)
			{
				highScoresPanel.gameObject.SetActiveRecursively(false);
				SetMainMenuVisible(true);
			}
			else if(howToPlayPanel.gameObject.active)
			{
				howToPlayPanel.gameObject.SetActiveRecursively(false);
				SetMainMenuVisible(true);
			}
			else // no other panel was active. Exit
			{
				Application.Quit();
			}
		}
	}
	
	#region main menu clicks
	public void OnNormalClicked()
	{
		selectedGameMode = SliceGameManager.GameMode.Normal;
		// Scene index 1 is the game scene. The same index is reloaded by restart, and
		// selectedGameMode keeps its value across loads because it is static.
		Application.LoadLevel(1);
	}
	
	public void OnEndlessClicked()
	{
		selectedGameMode = SliceGameManager.GameMode.Endless;
		Application.LoadLevel(1);
	}
	
	public void OnSixtySecondsClicked()
	{
		selectedGameMode = SliceGameManager.GameMode.SixtySeconds;
		Application.LoadLevel(1);
	}
	#endregion
	
	#region how to play
	public void OnHowToPlayClicked()
	{
		// This loads scene 2 instead of showing howToPlayPanel, so the panel's close handler only
		// runs if that panel is opened some other way.
		Application.LoadLevel(2);
	}
	
	public void OnCloseHowToPlayClicked()
	{
		SetMainMenuVisible(true);
		howToPlayPanel.gameObject.SetActiveRecursively(false);
	}
	#endregion
	
	public void OnHighscoresClicked()
	{
		SetMainMenuVisible(false);
		highScoresPanel.gameObject.SetActiveRecursively(true);
		
		
		List<Highscore> normalModeScores = HighscoreLoader.LoadAllHighscoresForMode(SliceGameManager.GameMode.Normal);
		FillLabelsWithData(normalModeScores, normalScoreLabels);
		
		List<Highscore> sixtySecondModeScores = HighscoreLoader.LoadAllHighscoresForMode(SliceGameManager.GameMode.SixtySeconds);
		FillLabelsWithData(sixtySecondModeScores, sixtySecondScoreLabels);
		
		List<Highscore> endlessModeScores = HighscoreLoader.LoadAllHighscoresForMode(SliceGameManager.GameMode.Endless);
		FillLabelsWithData(endlessModeScores, endlessScoreLabels);
	}
	
	/// <summary>
	/// Expects six labels per mode, paired as name then score for rows 0 to 2. A shorter array
	/// throws when indexed.
	/// </summary>
	private void FillLabelsWithData(List<Highscore> scores, UILabel[] gameModeLabels)
	{
		for(int i = 0; i < HighscoreLoader.tableSize; i++)
		{
			UILabel nameLabel = gameModeLabels[i * 2];
			UILabel scoreLabel = gameModeLabels[i * 2 + 1];
			
			// Check we have enough scores for all the labels
			if(scores.Count > i)
			{
				// this is the current highscore that should be output to those labels
				Highscore score = scores[i];
				if(score != null)
				{
					nameLabel.text = score.playerName;
					scoreLabel.text = score.playerScore.ToString();
					continue; // highscore was present, output it and go to the next one
				}
			}
			
			// no highscore found, output the dummy text instead
			nameLabel.text = "---";
			scoreLabel.text = "---";
		}
	}
	
	public void OnHighScoreTableCloseClick()
	{
		highScoresPanel.gameObject.SetActiveRecursively(false);
		SetMainMenuVisible(true);
	}
	
	public void OnFacebookClick()
	{
		// Open the facebook like page. The fb app will intercept this url
		Application.OpenURL("http://www.facebook.com/example-page");
	}
	
	public void SetMainMenuVisible(bool visible)
	{
		// Hides or shows every main-menu panel together, so the sub-panels can take over the whole
		// screen.
		foreach(UIPanel panel in mainMenuPanels)
		{
			panel.gameObject.SetActiveRecursively(visible);
		}
	}
}
