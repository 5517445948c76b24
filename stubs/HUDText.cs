// Stand-in for HUD Text's floating text: each text that would float up over the game is written
// to the console with its colour.
using System;
using UnityEngine;

public class HUDText : MonoBehaviour
{
	public void Add(object obj, Color color, float stayDuration)
	{
		Console.WriteLine("[text] " + obj + " (" + color + ")");
	}
}
