using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Makes each batch of fruit with its target piece count, and counts the target pieces left on the
/// board when the batch is turned in.
/// </summary>
public class GameplayManager : MonoBehaviour {
	
	public int maxTargetFruitCount = 2;
	public int maxDistractionFruitCount = 2;
	
	SliceGameManager gameManager;
	ScoreKeeper scoreKeeper;
	FruitFactory fruitFactory;
	
	int targetPieceCount;
	
	// Use this for initialization
	void Start ()
	{
		gameManager 	= (SliceGameManager)FindObjectOfType(typeof(SliceGameManager));
		scoreKeeper 	= transform.parent.GetComponentInChildren<ScoreKeeper>();
		fruitFactory 	= (FruitFactory)FindObjectOfType(typeof(FruitFactory));
	}
	
	// The slice limit is kept by the fruit factory, which applies it
	public int maxNumberOfSingleFruitSlices
	{
		get { return fruitFactory.maxNumberOfSingleFruitSlices; }
	}
	
	public void CreateNewBatch()
	{
		int targetKind = Random.Range(0, fruitFactory.fruitPrefabs.Length);
		int fruitCount = Random.Range(1, maxTargetFruitCount + 1);
		// Distraction fruit needs another kind than the target's
		int distractionCount = fruitFactory.fruitPrefabs.Length > 1 ? Random.Range(0, maxDistractionFruitCount + 1) : 0;
		// At least one cut, and no more pieces than the target fruit gives when each is sliced to the limit
		targetPieceCount = Random.Range(fruitCount + 1, fruitCount * (maxNumberOfSingleFruitSlices + 1) + 1);
		
		LinkedList<Fruit> batch = fruitFactory.CreateBatch(targetKind, fruitCount, distractionCount);
		gameManager.OnNewBatchCreated(batch, fruitCount, targetPieceCount, distractionCount, fruitFactory.fruitIconPrefabs[targetKind]);
		scoreKeeper.OnNewBatchCreated(fruitCount, targetPieceCount, distractionCount);
	}
	
	// Scores the batch and clears it. Returns whether it was perfect.
	public bool OnBatchFinished()
	{
		int actualCount = 0;
		foreach(Fruit fruit in FindObjectsOfType(typeof(Fruit)))
		{
			if(fruit.isGameTarget && fruitFactory.IsOnBoard(fruit.transform))
				actualCount++;
			Destroy(fruit.gameObject);
		}
		
		bool perfect;
		scoreKeeper.OnBatchFinished(targetPieceCount, actualCount, out perfect);
		return perfect;
	}
}
