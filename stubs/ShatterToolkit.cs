// Stand-in for the Shatter Toolkit, which splits a mesh along planes. There is no mesh here: a
// split makes two copies of the object per plane, smaller and set on either side of the plane.
using System.Collections.Generic;
using UnityEngine;

public class ShatterScheduler : MonoBehaviour
{
	Queue<SplitTask> tasks = new Queue<SplitTask>();

	public void AddTask(SplitTask task)
	{
		tasks.Enqueue(task);
	}

	void Update()
	{
		while (tasks.Count > 0)
		{
			tasks.Dequeue().Run();
		}
	}
}

public class SplitTask
{
	GameObject gameObject;
	Plane[] planes;

	public SplitTask(GameObject gameObject, Plane[] planes)
	{
		this.gameObject = gameObject;
		this.planes = planes;
	}

	public void Run()
	{
		gameObject.SendMessage("Split", planes, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>
/// Answers the Split message: the object's behaviours may refuse in PreSplit, and get the pieces
/// in PostSplit before the object is destroyed.
/// </summary>
public class ShatterTool : MonoBehaviour
{
	public void Split(Plane[] planes)
	{
		foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
		{
			if (false.Equals(Engine.Call(b, "PreSplit", new object[] { planes })))
			{
				return;
			}
		}
		List<GameObject> pieces = new List<GameObject>();
		foreach (Plane plane in planes)
		{
			foreach (float side in new float[] { 0.4f, -0.4f })
			{
				GameObject piece = (GameObject)Instantiate(gameObject);
				piece.transform.position = transform.position + plane.normal * (side * transform.localScale.x);
				piece.transform.localScale = transform.localScale * 0.8f;
				pieces.Add(piece);
			}
		}
		SendMessage("PostSplit", pieces.ToArray(), SendMessageOptions.DontRequireReceiver);
		Destroy(gameObject);
	}
}
