using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Tracks the remaining time, the batch scoring, the multiplier and the HUD text for one game
/// scene.
/// </summary>
public class ScoreKeeper : MonoBehaviour {
	
	public const float startingRemainingTime = 30f;
	public const float maxRemainingTime = 30f;
	
	public UILabel scoreLabel;
	public UILabel remainingTimeLabel;
	public HUDText floatingText;
	
	// The limit where the remaining time label becomes red (below or at)
	public int redTimeZone;
	// The limit where the remaining time label becomes yellow (below or at)
	public int yellowTimeZone = 10;
	// anything above the yellow is automatically green
	public int greenTimeZone = 20;
	
	// The bonus for each fruit in a batch
	public float perFruitTimeBonus = 5;
	// The number of seconds available to earn per fruit
	public float perFruitTimeBonusLimitSeconds = 1.5f; 
	// The minimal number of seconds available for time bonus
	public float minimalTimeBonusLimit = 3;
	
	public float batchScoreToRemainingTimePercentage = 0.2f;
	
	public float timeRemaining;
	public int gameScore;
	
	public float sixtySecondRemainingTime = 60;
	
	
	SliceGameManager gameManager;
	GameplayManager gameplayManager;
	SoundManager soundManager;
	
	// The score currently displayed on the HUD
	int displayingScore;
	
	int currentMultiplier;
	
	int batchScore;
	int maxBatchScore;
	int maxBatchTimeBonus;
	float batchTimeBonusLimit;
	float batchStartTime;
	
	// These parameters are used when a batch is finished to calculate bonus/
	// minus score, depending on whether the batch was perfect
	int totalInitialFruitCount;
	
	// these are set to true when the first piece of target fruit is cut, and false when the batch is finished and score calculated
	bool targetWasCut;
	bool targetWasRemoved;
	bool distractionWasCut;
	bool wasPerfect;
	
	LinkedList<string> HUDMessageStack = new LinkedList<string>();
	
	
	// Use this for initialization
	void Start () 
	{	
		// Find all the needed components from the scene
		gameManager 	= (SliceGameManager)FindObjectOfType(typeof(SliceGameManager));
		gameplayManager = transform.parent.GetComponentInChildren<GameplayManager>();
		soundManager 	= (SoundManager)FindObjectOfType(typeof(SoundManager));
		
		currentMultiplier = 1;
		// Normal and Endless both start at 30 seconds. Endless never counts down, and its time
		// label is hidden.
		timeRemaining = startingRemainingTime;
		
		if(MainMenuManager.selectedGameMode == SliceGameManager.GameMode.Normal)
		{
			timeRemaining = startingRemainingTime;
		}
		if(MainMenuManager.selectedGameMode == SliceGameManager.GameMode.Endless)
		{
			timeRemaining = startingRemainingTime;
			remainingTimeLabel.enabled = false;
			remainingTimeLabel.gameObject.SetActiveRecursively(false);
		}
		if(MainMenuManager.selectedGameMode == SliceGameManager.GameMode.SixtySeconds)
		{
			timeRemaining = sixtySecondRemainingTime;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// never count the time or update the HUD when the game is not being played
		if(gameManager.currentGameState != SliceGameManager.GameState.Slicing &&
			gameManager.currentGameState != SliceGameManager.GameState.Removing)
		{
			return;
		}
		
		// Endless mode skips the countdown, so it never reaches the time-out game over from here.
		if(gameManager.gameMode == SliceGameManager.GameMode.Normal ||
			gameManager.gameMode == SliceGameManager.GameMode.SixtySeconds)
		{
			timeRemaining -= Time.deltaTime;
			
			// Inform the game manager if time has ran out
			if(timeRemaining < 0)
			{
				// This is called on every frame while time is below zero. It stops once the state
				// leaves Slicing/Removing, because the guard above then returns early.
				gameManager.OnRemainingTimeRanOut();
			}
		}
			
		// Update UI
		remainingTimeLabel.text = timeRemaining.ToString("n0");
		
		// Animate the colour where necessary
		if(timeRemaining > yellowTimeZone)
		{
			remainingTimeLabel.color = Color.green;
		}
		else if(timeRemaining > redTimeZone)
		{
			remainingTimeLabel.color = Color.yellow;
		}
		else 
		{
			remainingTimeLabel.color = Color.red;
		}
	}
	
	public void OnNewBatchCreated(int initialFruitCount, int targetCount, int initialDistractionFruitCount)
	{	
		int maxNumberOfSlices = gameplayManager.maxNumberOfSingleFruitSlices;
		
		// The batch starts at its maximum score, and each mistake subtracts from it. Example: 3
		// slices max, 2 fruit, target 4, 1 distraction gives 3*2 + 4 + 3*1 = 13.
		maxBatchScore = maxNumberOfSlices * initialFruitCount + targetCount + maxNumberOfSlices * initialDistractionFruitCount;
		// Reset the score for this batch
		batchScore = maxBatchScore;
		totalInitialFruitCount = initialFruitCount + initialDistractionFruitCount;
		
		// Reset flags
		targetWasCut 		= false;
		targetWasRemoved 	= false;
		distractionWasCut 	= false;
		
		batchStartTime = Time.time;
		
		// Example with 4 fruit in total: a bonus cap of 20 and a limit of 6 s. With 1 fruit the
		// 1.5 s limit is raised to the minimum of 3 s, and 8 or more fruit is clamped to 10 s.
		maxBatchTimeBonus = (int)(perFruitTimeBonus * totalInitialFruitCount);
		batchTimeBonusLimit = perFruitTimeBonusLimitSeconds * totalInitialFruitCount;
		// if less than the minimal limit, use the minimal limit
		if(batchTimeBonusLimit < minimalTimeBonusLimit)
			batchTimeBonusLimit = minimalTimeBonusLimit;
		// cap at 10 seconds
		else if(batchTimeBonusLimit > 10)
			batchTimeBonusLimit = 10;
	}
	
	void IncreaseMultiplier()
	{
		currentMultiplier++;
		// The multiplier stays in the range 1 to 5.
		if(currentMultiplier > 5)
			currentMultiplier = 5;
	}
	
	void DecreaseMultiplier()
	{
		currentMultiplier--;
		if(currentMultiplier <= 0)
			currentMultiplier = 1;
	}
	
	void ResetMultiplier()
	{
		currentMultiplier = 1;
	}
	
	float CalculateTimeBonusPercentage(int targetFruitCount)
	{
		// compare current time to batch start timex
		float timeForBatchCompletion = Time.time - batchStartTime;
		// The target piece count is treated as a number of seconds. targetFruitCount / 2 is
		// integer division, so it floors. Example: 5 pieces done in 4 s gives max(1, 2) = 2.
		// Because of that floor the result is never below zero, so the positive check only fails
		// for 0 or 1 piece.
		float remainingTime = targetFruitCount - timeForBatchCompletion;
		// Takes into account laggs and so on
		return Mathf.Max(remainingTime, targetFruitCount / 2);
	}
	
	public void OnBatchFinished(int targetCount, int actualCount, out bool isPerfect)
	{
		isPerfect = false;
		
		// User didn't cut at least 1 fruit?! This is essentially the same as if the batch was imperfect
		if(targetWasCut == false)
		{
			String message = "Fruit";
			message += actualCount > 1 ? "s were" : " was";
			message += " not cut!";
			
			floatingText.Add(message, Color.red, 1.0f);
			
			// And reset the multiplier back to 1x
			ResetMultiplier();
			
			// Update UI
			UpdateHUD();
			return;
		}
		
		// Check if target fruit counts match, the target wasn't removed and didn't distractor was cut, and count the texts percentage
		if(targetCount == actualCount && 
			targetWasRemoved == false && 
			distractionWasCut == false)
		{
			// Batch was perfect!
			isPerfect = true;
			floatingText.Add("Perfect!", Color.blue, 1.0f);
			
			// Increase multiplier for consequtive positive batches
			IncreaseMultiplier();
			
			float timeBonusPercentage = CalculateTimeBonusPercentage(targetCount);
			
			// Give bonus seconds, only in normal mode
			if(timeBonusPercentage > 0 && 
				gameManager.gameMode == SliceGameManager.GameMode.Normal)
			{
				// Double check it was perfect
				if(isPerfect)
				{
					int actualBonus = Mathf.CeilToInt(timeBonusPercentage);
					// Time is added before the 30-second cap is applied, so any excess converts
					// into score one-for-one. Example: 28 s + 4 s gives 30 s and +2 points.
					timeRemaining += actualBonus;
					floatingText.Add(string.Format("TIME BONUS +{0} second{1}", actualBonus, actualBonus ==1 ? string.Empty : "s"), Color.green, 1.0f);
			
					// Eliminate time over 30 seconds
					float overFlow = timeRemaining - maxRemainingTime;
					if(overFlow > 0)
					{
						// Transform the extra seconds to score
						timeRemaining = maxRemainingTime;
						gameScore += Mathf.CeilToInt(overFlow);
					}	
				}
			}
	
			wasPerfect = true;
			// Additional multiplication by 4 for increased percentage on the score
			batchScore *= 4;
		}
		// If the batch wasn't perfect
		else
		{
			// Reset the multiplier back to 1x
			ResetMultiplier();
			
			// Calculate the difference from the target count (+1 means one more piece)
			int diffFromTarget = actualCount - targetCount;
			if(diffFromTarget != 0)
			{
				if(diffFromTarget > 0)
				{
					floatingText.Add(Mathf.Abs(diffFromTarget) + " piece(s) too many!", Color.yellow, 1.0f);
				}
				else
				{
					floatingText.Add(Mathf.Abs(diffFromTarget) + " piece(s) short!", Color.yellow, 1.0f);
				}	
			}

			
			wasPerfect = false;
		}
		
		// If the user cut a distraction, he loses the multiplier
		if(distractionWasCut)
			ResetMultiplier();
		
		// calclate fruit count diff
		int fruitCountDiff = Mathf.Abs(actualCount - targetCount);
		
		// if the count is higher/lower than the target, remove 1 from the score per piece		
		batchScore -= fruitCountDiff;
		
		// Add the batch score times the multiplier to the total
		gameScore += batchScore * currentMultiplier;
		
		// Dsiplay the change in score and announce good work
		UpdateHUD();
	}
	
	public void OnTargetCut()
	{
		targetWasCut = true;
		// Play sound in the game manager
	}
	
	public void OnDistractionCut()
	{
		distractionWasCut = true;
		// decrease the batch score
		batchScore -= 1;
		
		floatingText.Add("Incorrect fruit cut!", Color.red, 1.0f);
		
		UpdateHUD();
		// play bad sound in the SOund manager
	}
	
	public void OnRemovedFruitPiece(bool isGameTarget)
	{
		if(isGameTarget)
		{
			// Penalty for moving target fruit away
			targetWasRemoved = true;
			batchScore -= 1;
		}
	}
	
	public void UpdateHUD()
	{
		// Get the difference of the just finished batch
		int difference = gameScore - displayingScore;
		
		// Update the score label
		scoreLabel.text = "Score: " + gameScore;
		
		// Append the multiplier when it is active
		if(currentMultiplier > 1)
		{
			scoreLabel.text += " x" + currentMultiplier;
		}
		
		// Note that the diff can be negative, in which case there
		// would appear a '-' sign in the added text automatically
		floatingText.Add(difference, difference > 0 ? Color.green : Color.red, 1.0f);
		
		// Increase the displayed score quickly
		displayingScore = gameScore;
	}
}
