using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The rules that need no scene: the high score tables, the slice limit and the choice of cut line.
/// </summary>
public class RuleTests
{
	[Fact]
	public void HighscoreTableKeepsTheThreeBestWithTiesBelow()
	{
		PlayerPrefs.DeleteAll();
		SliceGameManager.GameMode mode = SliceGameManager.GameMode.SixtySeconds;
		// An empty table reports position 0.
		Assert.Equal(0, HighscoreLoader.ScorePositionInTableForMode(5, mode));
		HighscoreLoader.InsertHighscoreToTable("Ann", 10, 0, mode);
		HighscoreLoader.InsertHighscoreToTable("Bob", 30, 0, mode);
		HighscoreLoader.InsertHighscoreToTable("Cid", 20, 0, mode);
		// With Bob 30, Cid 20 and Ann 10 stored, a score of 20 reports position 2.
		Assert.Equal(2, HighscoreLoader.ScorePositionInTableForMode(20, mode));

		HighscoreLoader.InsertHighscoreToTable("Dee", 20, 0, mode);
		// Dee ties Cid and lands below it, and Ann drops out so only three remain.
		Assert.Equal(new[] { "Bob 30", "Cid 20", "Dee 20" }, HighscoreLoader.LoadAllHighscoresForMode(mode).Select(h => h.playerName + " " + h.playerScore));
		Assert.Equal(3, HighscoreLoader.ScorePositionInTableForMode(20, mode));
		// Each mode has its own table.
		Assert.Empty(HighscoreLoader.LoadAllHighscoresForMode(SliceGameManager.GameMode.Endless));
	}

	[Fact]
	public void FruitOfTheCurrentBatchIsSlicedUpToTheLimit()
	{
		FruitFactory factory = new GameObject("factory").AddComponent<FruitFactory>();
		factory.fruitPrefabs = new[] { new GameObject("fruit") };
		factory.fruitPrefabs[0].AddComponent<Fruit>();
		factory.fruitPlaces = new[] { factory.transform };
		int id = factory.CreateBatch(0, 1, 0).First.Value.fruitRegisterId;

		Assert.True(factory.CheckFruitWithId(id));
		// A fruit takes two slices; the third is refused and the fruit no longer checks as
		// present.
		Assert.True(factory.OnFruitSliceWithId(id));
		Assert.True(factory.OnFruitSliceWithId(id));
		Assert.False(factory.OnFruitSliceWithId(id));
		Assert.False(factory.CheckFruitWithId(id));

		// A new batch drops the old fruit, and its fruit gets the next id.
		factory.CreateBatch(0, 1, 0);
		Assert.False(factory.CheckFruitWithId(id));
		Assert.True(factory.CheckFruitWithId(id + 1));
	}

	/// <summary>
	/// Keeps the planes handed to Split so Cut can read them.
	/// </summary>
	class SplitCatcher : MonoBehaviour
	{
		public Plane[] planes;

		void Split(Plane[] planes)
		{
			this.planes = planes;
		}
	}

	static SliceUpdateHandler.CollisionResult Hit(float x, float z)
	{
		// The hit point is (x, 0, z), with a ray cast straight down from ten units above it.
		return new SliceUpdateHandler.CollisionResult(new RaycastHit { point = new Vector3(x, 0, z) }, new Ray(new Vector3(x, 10, z), Vector3.down));
	}

	static Plane[] Cut(Action<Fruit> register, Vector3 swipeEnd)
	{
		GameObject fruitObject = new GameObject("fruit");
		Fruit fruit = fruitObject.AddComponent<Fruit>();
		SplitCatcher catcher = fruitObject.AddComponent<SplitCatcher>();
		register(fruit);
		fruit.EndCut(0, swipeEnd);
		return catcher.planes;
	}

	[Fact]
	public void CutLineComesFromTwoHitsElseTheStartElseTheSwipeEnd()
	{
		Vector3 end = new Vector3(5, 0, 5);
		// Hits at (0,0,0) and (1,0,0) give a cut along x, so the normal points along z.
		Plane twoHits = Cut(f => { f.RegisterCutPoint(0, Hit(0, 0), new Vector3(-5, 0, 5)); f.RegisterCutPoint(0, Hit(1, 0)); }, end)[0];
		Assert.Equal(1, Math.Abs(twoHits.normal.z), 3);
		Assert.Equal(0, twoHits.GetDistanceToPoint(new Vector3(1, 0, 0)), 3);

		// One hit plus a start below it gives a cut along z, so the normal points along x.
		Plane fromStart = Cut(f => f.RegisterCutPoint(0, Hit(0, 0), new Vector3(0, 0, -1)), end)[0];
		Assert.Equal(1, Math.Abs(fromStart.normal.x), 3);

		// With one hit and no start, the cut runs to the swipe end at (1,0,1).
		Plane toSwipeEnd = Cut(f => f.RegisterCutPoint(0, Hit(0, 0)), new Vector3(1, 0, 1))[0];
		Assert.Equal(-toSwipeEnd.normal.x, toSwipeEnd.normal.z, 3);
		Assert.NotEqual(0, toSwipeEnd.normal.x, 3);

		// Without cut points, Split is never called and no planes come back.
		Assert.Null(Cut(f => { }, end));
	}
}
