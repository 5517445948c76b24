using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turns the fingers' swipes into cuts: a ray from the camera through each touch finds the fruit
/// under the finger, and the fruit is told where its cut starts, goes and ends.
/// </summary>
public class SliceUpdateHandler
{
	// Pieces that may not be cut again are put on this layer, and the rays pass through it
	public const int uncuttableLayer = 12;
	
	public class CollisionResult
	{
		public RaycastHit hit;
		public Ray ray;
		
		public CollisionResult(RaycastHit hit, Ray ray)
		{
			this.hit = hit;
			this.ray = ray;
		}
	}
	
	// The fruit each finger is cutting, and where each finger was on the last frame
	Dictionary<int, Fruit> fingerFruit = new Dictionary<int, Fruit>();
	Dictionary<int, Vector3> lastFingerPoints = new Dictionary<int, Vector3>();
	
	public void UpdateSlices()
	{
		foreach(Touch touch in Input.touches)
		{
			Ray ray = Camera.main.ScreenPointToRay(touch.position);
			Fruit fruit = null;
			RaycastHit hit = new RaycastHit();
			if(touch.phase != TouchPhase.Ended && Physics.Raycast(ray, out hit, 100f, ~(1 << uncuttableLayer)))
			{
				fruit = hit.collider.GetComponent<Fruit>();
			}
			
			// The ray left the fruit or the finger lifted, so the cut ends here
			Fruit cutFruit;
			fingerFruit.TryGetValue(touch.fingerId, out cutFruit);
			if(cutFruit != null && cutFruit != fruit)
			{
				cutFruit.EndCut(touch.fingerId, ray.origin);
				fingerFruit.Remove(touch.fingerId);
			}
			
			if(fruit != null && fruit == cutFruit)
			{
				fruit.RegisterCutPoint(touch.fingerId, new CollisionResult(hit, ray));
			}
			else if(fruit != null)
			{
				// The cut starts where the swipe was before it reached the fruit
				Vector3 cutStart;
				if(!lastFingerPoints.TryGetValue(touch.fingerId, out cutStart))
					cutStart = ray.origin;
				fruit.RegisterCutPoint(touch.fingerId, new CollisionResult(hit, ray), cutStart);
				fingerFruit[touch.fingerId] = fruit;
			}
			
			lastFingerPoints[touch.fingerId] = ray.origin;
			if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				lastFingerPoints.Remove(touch.fingerId);
		}
	}
	
	// The cuts follow the touches of each frame, so nothing is timed to the physics steps
	public void FixedUpdate()
	{
	}
}
