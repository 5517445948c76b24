using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lets the fingers drag fruit pieces in remove mode. A piece let go where the board is not under
/// it leaves the batch and falls.
/// </summary>
public class GrabUpdateHandler
{
	SliceGameManager gameManager;
	FruitFactory fruitFactory;
	
	// The piece each finger holds
	Dictionary<int, Fruit> heldPieces = new Dictionary<int, Fruit>();
	
	public GrabUpdateHandler(SliceGameManager gameManager)
	{
		this.gameManager = gameManager;
		fruitFactory = (FruitFactory)Object.FindObjectOfType(typeof(FruitFactory));
	}
	
	public void UpdateGrab()
	{
		foreach(Touch touch in Input.touches)
		{
			Ray ray = Camera.main.ScreenPointToRay(touch.position);
			Fruit piece;
			heldPieces.TryGetValue(touch.fingerId, out piece);
			
			RaycastHit hit;
			if(touch.phase == TouchPhase.Began && Physics.Raycast(ray, out hit))
			{
				piece = hit.collider.GetComponent<Fruit>();
				if(piece != null)
				{
					// A held piece doesn't fall
					piece.rigidbody.isKinematic = true;
					heldPieces[touch.fingerId] = piece;
				}
			}
			else if(piece != null)
			{
				// The piece follows the finger at its own height
				piece.transform.position = new Vector3(ray.origin.x, piece.transform.position.y, ray.origin.z);
				
				if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
					heldPieces.Remove(touch.fingerId);
					piece.rigidbody.isKinematic = false;
					if(!fruitFactory.IsOnBoard(piece.transform))
					{
						gameManager.OnRemovedFruitPiece(piece.isGameTarget);
					}
				}
			}
		}
	}
}
