using UnityEngine;

/// <summary>
/// Makes the how-to-play fruit, with the slice rule of the game's fruit factory.
/// </summary>
public class TutorialFruitFactory : FruitFactory {
	
	public Fruit CreateTutorialFruit(TutorialGameManager tutorialGameManager)
	{
		Fruit fruit = CreateFruit(0, fruitPlaces[0].position);
		fruit.isTutorialMode = true;
		fruit.tutorialFruitFactory = this;
		fruit.tutorialGameManager = tutorialGameManager;
		return fruit;
	}
}
