using UnityEngine;

/// <summary>
/// The how-to-play scene: the player tries slicing a fruit, and Escape goes back to the main menu.
/// </summary>
public class TutorialGameManager : MonoBehaviour {
	
	public UILabel cutPiecesLabel;
	
	SliceUpdateHandler sliceHandler;
	
	// The fruit starts as one piece
	int piecesCut = 1;
	
	// Use this for initialization
	void Start ()
	{
		sliceHandler = new SliceUpdateHandler();
		
		TutorialFruitFactory fruitFactory = (TutorialFruitFactory)FindObjectOfType(typeof(TutorialFruitFactory));
		fruitFactory.CreateTutorialFruit(this);
	}
	
	void FixedUpdate()
	{
		sliceHandler.FixedUpdate();
	}
	
	// Update is called once per frame
	void Update ()
	{
		sliceHandler.UpdateSlices();
		
		// Go back to the main menu
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Application.LoadLevel(0);
		}
	}
	
	public void OnFruitCut(GameObject[] pieces)
	{
		// Each cut turns one piece into several
		piecesCut += pieces.Length - 1;
		cutPiecesLabel.text = piecesCut + " pieces";
	}
}
