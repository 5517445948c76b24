// Stand-in for NGUI, the menus' UI kit: panels, labels and an input that hold their values, the
// button and checkbox parts that send their handler's name to their target when clicked, and the
// NGUITools calls. Nothing is drawn; the host reads the labels and clicks the buttons.
using System;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
}

public class UILabel : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
}

public class UIInput : MonoBehaviour
{
	public string text = "";
}

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UICheckbox : MonoBehaviour
{
	public bool isChecked = true;
	public GameObject eventReceiver;
	public string functionName;

	void OnClick()
	{
		isChecked = !isChecked;
		eventReceiver.SendMessage(functionName, isChecked, SendMessageOptions.DontRequireReceiver);
	}
}

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject child = (GameObject)UnityEngine.Object.Instantiate(prefab);
		child.transform.parent = parent.transform;
		child.layer = parent.layer;
		return child;
	}

	public static void PlaySound(AudioClip clip, float volume = 1)
	{
		if (clip != null && volume > 0.01f)
		{
			Console.WriteLine("[sound] " + clip.name);
		}
	}
}
