using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One row of a high score table.
/// </summary>
public class Highscore
{
	public string playerName;
	public int playerScore;
	
	public Highscore(string playerName, int playerScore)
	{
		this.playerName = playerName;
		this.playerScore = playerScore;
	}
}

/// <summary>
/// Keeps a table of the three best scores of each game mode in PlayerPrefs, best first.
/// </summary>
public static class HighscoreLoader
{
	public const int tableSize = 3;
	
	static string Key(SliceGameManager.GameMode gameMode, int row, string field)
	{
		return "Highscore" + gameMode + row + field;
	}
	
	public static List<Highscore> LoadAllHighscoresForMode(SliceGameManager.GameMode gameMode)
	{
		List<Highscore> scores = new List<Highscore>();
		// The rows are filled from the top, so the first missing row ends the table
		for(int row = 0; row < tableSize && PlayerPrefs.GetString(Key(gameMode, row, "Name"), null) != null; row++)
		{
			scores.Add(new Highscore(PlayerPrefs.GetString(Key(gameMode, row, "Name")), PlayerPrefs.GetInt(Key(gameMode, row, "Score"))));
		}
		return scores;
	}
	
	/// <summary>
	/// The 0-based row the score would take, 3 when it takes none.
	/// </summary>
	public static int ScorePositionInTableForMode(int score, SliceGameManager.GameMode gameMode)
	{
		return PositionFromRow(LoadAllHighscoresForMode(gameMode), score, 0);
	}
	
	// A tie goes below the score already in the table
	static int PositionFromRow(List<Highscore> scores, int score, int startRow)
	{
		int row = startRow;
		while(row < scores.Count && scores[row].playerScore >= score)
		{
			row++;
		}
		return row;
	}
	
	public static void InsertHighscoreToTable(string playerName, int score, int startRow, SliceGameManager.GameMode gameMode)
	{
		List<Highscore> scores = LoadAllHighscoresForMode(gameMode);
		scores.Insert(PositionFromRow(scores, score, startRow), new Highscore(playerName, score));
		
		// What falls below the third row is not saved
		for(int row = 0; row < scores.Count && row < tableSize; row++)
		{
			PlayerPrefs.SetString(Key(gameMode, row, "Name"), scores[row].playerName);
			PlayerPrefs.SetInt(Key(gameMode, row, "Score"), scores[row].playerScore);
		}
	}
}
