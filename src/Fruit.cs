/*
 * Turns finger swipes into slicing planes for a fruit and reports the results to the game or
 * tutorial managers. For each finger, RegisterCutPoint records collision results in a CutProgress.
 * EndCut removes that record, derives a line from the best pair of points it holds, and builds a
 * plane from that line and the ray direction. The plane is queued as a SplitTask when a scheduler
 * is set, or sent as a "Split" message otherwise. PreSplit asks the factory chosen by
 * isTutorialMode whether this fruit id may be split, and PostSplit pushes the first piece,
 * notifies the managers and can mark pieces uncuttable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fruit : MonoBehaviour
{
	[SerializeField]
	public bool isGameTarget;
	
	public bool isTutorialMode;
	
	public int fruitRegisterId = -1;
	
	/// <summary>
	/// Open cuts keyed by finger id; an entry exists from the first RegisterCutPoint for that
	/// finger until EndCut removes it.
	/// </summary>
	private IDictionary<int, Fruit.CutProgress> fingerCuts = new Dictionary<int, Fruit.CutProgress>();
	
	public SliceGameManager gameManager;

	public FruitFactory fruitFactory;

	public ShatterScheduler scheduler;

	public TutorialFruitFactory tutorialFruitFactory;

	public TutorialGameManager tutorialGameManager;

	private	bool fellOnTable = false;

	public AudioClip cutSound;

	public Collider counterCollider;
	
	void Start ()
	{
	}
	
	public Fruit.CutProgress RegisterCutPoint(int fingerId, SliceUpdateHandler.CollisionResult collisionResult, Vector3 cutStart)
	{
		// Going through the two-argument overload sets EndCollision to the same result as
		// StartCollision, so a cut with no later hit has equal start and end collisions.
		Fruit.CutProgress cutProgress = this.RegisterCutPoint(fingerId, collisionResult);
		cutProgress.StartCollision = collisionResult;
		cutProgress.Start = cutStart;
		return cutProgress;
	}
	
	public Fruit.CutProgress RegisterCutPoint(int fingerId, SliceUpdateHandler.CollisionResult collisionResult)
	{
		Fruit.CutProgress cutProgress = null;
		if (!this.fingerCuts.ContainsKey(fingerId))
		{
			cutProgress = new Fruit.CutProgress();
			this.fingerCuts[fingerId] = cutProgress;
		}
		else
		{
			cutProgress = this.fingerCuts[fingerId];
		}
		// Each later call overwrites EndCollision, so it holds the latest hit for the finger.
		cutProgress.EndCollision = collisionResult;
		return cutProgress;
	}

	public void EndCut(int fingerId, Vector3 cutEnd)
	{
		if (!this.fingerCuts.ContainsKey(fingerId))
		{
			return;
		}
		Fruit.CutProgress cutProgress = this.fingerCuts[fingerId];
		this.fingerCuts.Remove(fingerId);
		// Order of choice for the two ends: two different collisions first; otherwise the recorded
		// start point with the latest or first collision; otherwise a collision with the release
		// point cutEnd.
		if (cutProgress.StartCollision != null && cutProgress.EndCollision != null && cutProgress.StartCollision != cutProgress.EndCollision)
		{
			this.SplitFruit(cutProgress.StartCollision, cutProgress.EndCollision);
			return;
		}
		if (cutProgress.StartSet)
		{
			if (cutProgress.EndCollision != null)
			{
				this.SplitFruit(cutProgress.Start, cutProgress.EndCollision);
			}
			else
			{
				this.SplitFruit(cutProgress.Start, cutProgress.StartCollision);
			}
		}
		else if (cutProgress.StartCollision != null)
		{
			this.SplitFruit(cutProgress.StartCollision, cutEnd);
		}
		else
		{
			// Reached when only the two-argument overload was used, so EndCollision is the last
			// hit and cutEnd the release point.
			this.SplitFruit(cutProgress.EndCollision, cutEnd);
		}
	}
	
	private void SplitFruit(SliceUpdateHandler.CollisionResult start, SliceUpdateHandler.CollisionResult end)
	{
		if (start == null || end == null)
		{
			Debug.Log("Oh Bollocks ... both are null");
			return;
		}
		this.SplitFruit(end.hit.point - start.hit.point, end.ray.direction, end.hit.point);
	}
	
	private void SplitFruit(Vector3 start, SliceUpdateHandler.CollisionResult end)
	{
		if (end == null)
		{
			Debug.Log("Oh Bollocks ... end is null");
			return;
		}

		this.SplitFruit(end.hit.point - start , end.ray.direction, end.hit.point);
	}
	
	private void SplitFruit(SliceUpdateHandler.CollisionResult start, Vector3 end)
	{
		if (start == null)
		{
			Debug.Log("Oh Bollocks ... start is null");
			return;
		}
		this.SplitFruit(end - start.hit.point, start.ray.direction, start.hit.point);
	}
	
	private void SplitFruit(Vector3 line, Vector3 rayDirection, Vector3 hitPoint)
	{ 
		// The normal is perpendicular to both the cut line and the view ray, so the plane contains
		// the swipe as seen along the ray and passes through the hit point.
		Plane plane = new Plane(Vector3.Normalize(Vector3.Cross(line, rayDirection)), hitPoint);
		if (this.scheduler != null)
		{
			this.scheduler.AddTask(new SplitTask(base.gameObject, new Plane[]
			                     {
				plane
			}));
			return;
		}
		base.SendMessage("Split", new Plane[]
		                 {
			plane
		}, SendMessageOptions.DontRequireReceiver);
	}
	
	public void OnCollisionEnter(Collision collision)
	{
		// Only the first contact with counterCollider is reported; the flag blocks repeats.
		if(!this.fellOnTable && collision.collider.Equals(this.counterCollider))
		{
			this.fellOnTable = true;
			this.gameManager.OnFruitFellOnTable();
		}
	}
	
	public bool PreSplit(Plane[] planes)
	{
		if (!this.isTutorialMode)
		{
			// The chosen factory decides by fruitRegisterId whether the split may go ahead.
			return this.fruitFactory.CheckFruitWithId(this.fruitRegisterId);
		}
		else
		{
			return this.tutorialFruitFactory.CheckFruitWithId(this.fruitRegisterId);
		}
	}
	
	public void PostSplit(GameObject[] newGameObjects)
	{
		GameObject firstPiece = newGameObjects[0];
		// Explosion force 35 with radius 3 is applied at the piece's own position.
		firstPiece.rigidbody.AddExplosionForce(35f, firstPiece.transform.position, 3f);
		if (!this.isTutorialMode)
		{
			// Game scoring happens only when the split produced exactly two pieces.
			if (newGameObjects.Length == 2)
			{
				if (!this.isGameTarget)
				{
					this.gameManager.OnDistractionFruitCut(this);
				}
				else
				{
					this.gameManager.OnTargetFruitCut(this);
				}
				// When the factory returns false, every piece is moved to the uncuttable layer.
				if (!this.fruitFactory.OnFruitSliceWithId(this.fruitRegisterId))
				{
					for (int i = 0; i < newGameObjects.Length; i++)
					{
						newGameObjects[i].layer = SliceUpdateHandler.uncuttableLayer;
					}
				}
				Fruit secondPiece = newGameObjects[1].GetComponent<Fruit>();
				if (secondPiece != null)
				{
					// With counterCollider cleared, the second piece's collisions can no longer
					// match it, so it never reports a landing on the table.
					secondPiece.counterCollider = null;
				}
			}
		}
		else
		{
			if (!this.tutorialFruitFactory.OnFruitSliceWithId(this.fruitRegisterId))
			{
				for (int i = 0; i < newGameObjects.Length; i++)
				{
					newGameObjects[i].layer = SliceUpdateHandler.uncuttableLayer;
				}
			}
			this.tutorialGameManager.OnFruitCut(newGameObjects);
		}
	}
	
	public class CutProgress
	{
		private Vector3 start;
		
		private bool startSet;
		
		/// <summary>
		/// StartSet tells an assigned Start apart from the default zero vector; only the Start
		/// setter sets it.
		/// </summary>
		public bool StartSet
		{
			get
			{
				return this.startSet;
			}
		}
		
		public Vector3 Start
		{
			get
			{
				return this.start;
			}
			set
			{
				this.start = value;
				this.startSet = true;
			}
		}

        public SliceUpdateHandler.CollisionResult StartCollision
        {
            get;
            set;
        }
		
		public SliceUpdateHandler.CollisionResult EndCollision
		{
			get;
			set;
		}
	}
}
