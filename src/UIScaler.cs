using UnityEngine;

/// <summary>
/// Scales the UI root it sits on to the screen's height. The scale is worked out in Awake, so it is
/// ready before any Start reads it.
/// </summary>
public class UIScaler : MonoBehaviour {
	
	// The screen height the UI was laid out for
	public float referenceHeight = 320;
	
	public float calculatedScale;
	
	void Awake ()
	{
		calculatedScale = Screen.height / referenceHeight;
		transform.localScale = new Vector3(calculatedScale, calculatedScale, calculatedScale);
	}
}
