using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Makes the fruit of a batch on the cutting board, and counts how often each fruit of the current
/// batch has been sliced. The pieces of a fruit keep its register id, so they share its slices.
/// </summary>
public class FruitFactory : MonoBehaviour {
	
	#region inspector assigned variables
	// The fruit kinds, with their HUD icons at the same index
	public GameObject[] fruitPrefabs;
	public Transform[] fruitIconPrefabs;
	public float fruitIconScale = 1;
	
	// The places on the board where the fruit of a batch is put
	public Transform[] fruitPlaces;
	
	public Collider boardCollider;
	public Collider counterCollider;
	
	public int maxNumberOfSingleFruitSlices = 3;
	#endregion
	
	// The number of slices per register id of the current batch
	Dictionary<int, int> fruitSlices = new Dictionary<int, int>();
	
	int nextRegisterId;
	
	public LinkedList<Fruit> CreateBatch(int targetKind, int fruitCount, int distractionCount)
	{
		fruitSlices.Clear();
		SliceGameManager gameManager = (SliceGameManager)FindObjectOfType(typeof(SliceGameManager));
		
		LinkedList<Fruit> batch = new LinkedList<Fruit>();
		for(int i = 0; i < fruitCount + distractionCount; i++)
		{
			// Distraction fruit is of any kind but the target's
			int kind = targetKind;
			if(i >= fruitCount)
			{
				kind = Random.Range(0, fruitPrefabs.Length - 1);
				if(kind >= targetKind)
					kind++;
			}
			
			Fruit fruit = CreateFruit(kind, fruitPlaces[i].position);
			fruit.isGameTarget = i < fruitCount;
			fruit.gameManager = gameManager;
			fruit.fruitFactory = this;
			batch.AddLast(fruit);
		}
		return batch;
	}
	
	protected Fruit CreateFruit(int kind, Vector3 position)
	{
		GameObject fruitObject = (GameObject)Instantiate(fruitPrefabs[kind], position, Quaternion.identity);
		
		Fruit fruit = fruitObject.GetComponent<Fruit>();
		fruit.fruitRegisterId = nextRegisterId++;
		fruit.scheduler = (ShatterScheduler)FindObjectOfType(typeof(ShatterScheduler));
		fruit.counterCollider = counterCollider;
		fruitSlices[fruit.fruitRegisterId] = 0;
		return fruit;
	}
	
	// A fruit may be cut while it is in the current batch and has slices left
	public bool CheckFruitWithId(int id)
	{
		int slices;
		return fruitSlices.TryGetValue(id, out slices) && slices < maxNumberOfSingleFruitSlices;
	}
	
	// Counts a slice of the fruit, and tells whether another one is allowed
	public bool OnFruitSliceWithId(int id)
	{
		fruitSlices[id]++;
		return CheckFruitWithId(id);
	}
	
	public bool IsOnBoard(Transform piece)
	{
		RaycastHit hit;
		return boardCollider.Raycast(new Ray(piece.position, Vector3.down), out hit, 100f);
	}
}
