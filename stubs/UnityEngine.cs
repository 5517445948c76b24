// Stand-in for the Unity engine (UnityEngine). No engine runs here: this keeps a plain scene of
// objects and components, runs the script messages frame by frame, and has a small physics,
// projection, input, audio and PlayerPrefs part, with only the members that the game and its host
// call. Sounds, the browser and the log are written to the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// The host's side of the engine: the scene's objects, the frame loop and the level loading.
	/// </summary>
	public static class Engine
	{
		public static List<GameObject> objects = new List<GameObject>();
		public static Action<int> buildScene;
		public static bool quit;
		internal static int pendingLevel = -1;
		static List<Object> destroyed = new List<Object>();
		static float fixedTime;
		const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

		public static void LoadLevel(int level)
		{
			objects.Clear();
			destroyed.Clear();
			Application.loadedLevel = level;
			buildScene(level);
		}

		public static void Frame()
		{
			// Every frame lasts exactly 1/60 s times timeScale here, whereas Unity takes deltaTime
			// from the real time between frames.
			Time.deltaTime = Time.timeScale / 60f;
			Time.time += Time.deltaTime;
			foreach (MonoBehaviour b in Behaviours())
			{
				if (!b.awoken)
				{
					b.awoken = true;
					Call(b, "Awake");
				}
			}
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.enabled && !b.started)
				{
					b.started = true;
					Call(b, "Start");
				}
			}
			for (; fixedTime + Time.fixedDeltaTime <= Time.time; fixedTime += Time.fixedDeltaTime)
			{
				Physics.Step();
				Send("FixedUpdate");
			}
			Send("Update");
			Send("LateUpdate");
			foreach (Object o in destroyed)
			{
				if (o is GameObject)
				{
					Remove((GameObject)o);
				}
				else
				{
					((Component)o).gameObject.components.Remove((Component)o);
				}
			}
			destroyed.Clear();
			Input.keysDown.Clear();
			if (pendingLevel >= 0)
			{
				int level = pendingLevel;
				pendingLevel = -1;
				LoadLevel(level);
			}
		}

		internal static void Destroy(Object o)
		{
			destroyed.Add(o);
		}

		static void Remove(GameObject gameObject)
		{
			objects.Remove(gameObject);
			foreach (Transform child in gameObject.transform)
			{
				Remove(child.gameObject);
			}
			gameObject.transform.parent = null;
		}

		static List<MonoBehaviour> Behaviours()
		{
			return objects.Where(o => o.active).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
		}

		static void Send(string method)
		{
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.gameObject.active && b.enabled && b.started)
				{
					Call(b, method);
				}
			}
		}

		/// <summary>
		/// Calls a script's method by name, as the engine's messages do, with the argument when the
		/// method takes one. An exception is logged and the frame goes on.
		/// </summary>
		internal static object Call(object target, string method, params object[] args)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethods(Members).FirstOrDefault(i => i.Name == method);
				if (m != null)
				{
					try
					{
						return m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
					}
					catch (TargetInvocationException e)
					{
						Debug.Log(e.InnerException);
						return null;
					}
				}
			}
			return null;
		}

		internal static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(original.name + "(Clone)");
			map[original] = copy;
			map[original.transform] = copy.transform;
			foreach (Component c in original.components)
			{
				map[c] = copy.AddComponent(c.GetType());
			}
			foreach (Transform child in original.transform)
			{
				Copy(child.gameObject, map).transform.parent = copy.transform;
			}
			return copy;
		}

		/// <summary>
		/// Copies the serialized fields (public or [SerializeField]); references into the copied
		/// objects point at their copies. Other fields keep the fresh object's values.
		/// </summary>
		internal static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Members))
				{
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
					{
						object value = f.GetValue(from);
						Object reference = value as Object;
						f.SetValue(to, reference != null && map.ContainsKey(reference) ? map[reference] : value);
					}
				}
			}
		}
	}

	public class Object
	{
		public string name;

		public static void Destroy(Object obj)
		{
			Engine.Destroy(obj);
		}

		public static Object Instantiate(Object original)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = Engine.Copy((GameObject)original, map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				Engine.CopyFields(pair.Key, pair.Value, map);
			}
			return copy;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = (GameObject)Instantiate(original);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return Engine.objects.Where(o => o.active).SelectMany(o => o.components).Where(type.IsInstanceOfType).ToArray();
		}
	}

	public class GameObject : Object
	{
		public bool active = true;
		public int layer;
		public string tag = "Untagged";
		public Transform transform;
		internal List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			Engine.objects.Add(this);
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>
		/// Awake waits for the next Engine.Frame here, whereas Unity calls Awake at once when
		/// AddComponent adds a script to an active object.
		/// </summary>
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T[] GetComponents<T>() where T : Component
		{
			return components.OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			T found = active ? GetComponent<T>() : null;
			foreach (Transform child in transform)
			{
				found = found ?? child.gameObject.GetComponentInChildren<T>();
			}
			return found;
		}

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in transform)
			{
				child.gameObject.SetActiveRecursively(state);
			}
		}

		/// <summary>
		/// The options argument is ignored, so a message nobody answers passes silently here,
		/// whereas Unity logs an error for it under RequireReceiver.
		/// </summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
			{
				Engine.Call(b, methodName, new object[] { value });
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
		public Camera camera { get { return gameObject.camera; } }
		public Collider collider { get { return gameObject.collider; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : Component { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			gameObject.SendMessage(methodName, value, options);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public void print(object message)
		{
			Debug.Log(message);
		}
	}

	public class Transform : Component, IEnumerable
	{
		/// <summary>
		/// Position, rotation and scale are plain world values with no hierarchy. Moving or scaling
		/// a parent leaves its children as they are, unlike Unity, where children follow their
		/// parent.
		/// </summary>
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		Transform parentTransform;
		List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null)
				{
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null)
				{
					value.children.Add(this);
				}
			}
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToList().GetEnumerator();
		}
	}

	public class Camera : Behaviour
	{
		public Rect rect = new Rect(0, 0, 1, 1);
		public float orthographicSize = 5;

		public static Camera main
		{
			get { return Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera"); }
		}

		// An orthographic view looking straight down: screen x is world x, screen y is world z.
		float PixelsPerUnit { get { return Screen.height / (2 * orthographicSize); } }

		/// <summary>
		/// The projection here ignores the camera's rotation and rect and is always a straight-down
		/// orthographic view. Unity projects through the camera's actual orientation, viewport rect
		/// and projection mode.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 d = position - transform.position;
			return new Vector3(Screen.width / 2f + d.x * PixelsPerUnit, Screen.height / 2f + d.z * PixelsPerUnit, -d.y);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 offset = new Vector3(position.x - Screen.width / 2f, 0, position.y - Screen.height / 2f) / PixelsPerUnit;
			return new Ray(transform.position + offset, Vector3.down);
		}
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed here, whereas Unity reports the real size of the screen or window.
		/// </summary>
		public static int width = 800;
		public static int height = 480;
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime;
		public static float timeScale = 1;
		public static float fixedDeltaTime = 0.02f;
	}

	public static class Application
	{
		public static int loadedLevel;

		public static void LoadLevel(int index)
		{
			Engine.pendingLevel = index;
		}

		public static void Quit()
		{
			Engine.quit = true;
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("[browser] " + url);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	/// <summary>
	/// Input of the current frame, set by the host.
	/// </summary>
	public static class Input
	{
		public static Vector3 acceleration;
		public static Touch[] touches = new Touch[0];
		public static List<KeyCode> keysDown = new List<KeyCode>();

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}
	}

	public struct Touch
	{
		public int fingerId;
		public Vector3 position;
		public TouchPhase phase;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { Escape }

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class SerializeField : Attribute { }

	public class ExecuteInEditMode : Attribute { }

	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	public class RequireComponent : Attribute
	{
		public RequireComponent(Type type) { }
	}

	/// <summary>
	/// Kept in a file of the working directory, so settings and high scores outlast a restart.
	/// </summary>
	public static class PlayerPrefs
	{
		public static string path = "PlayerPrefs.txt";
		static Dictionary<string, string> prefs;

		static Dictionary<string, string> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new Dictionary<string, string>();
					foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
					{
						string[] pair = line.Split('\t');
						prefs[pair[0]] = pair[1];
					}
				}
				return prefs;
			}
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return int.Parse(GetString(key, defaultValue.ToString()));
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string value;
			return Prefs.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			SetString(key, value.ToString());
		}

		public static void SetString(string key, string value)
		{
			Prefs[key] = value;
			// Each change is written to the file at once here, whereas Unity keeps changes in
			// memory until PlayerPrefs.Save or quitting.
			Save();
		}

		public static void DeleteAll()
		{
			Prefs.Clear();
			Save();
		}

		static void Save()
		{
			File.WriteAllLines(path, Prefs.Select(p => p.Key + "\t" + p.Value));
		}
	}

	public class AudioClip : Object
	{
		public float length;

		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}
	}

	/// <summary>
	/// The speaker is the console: a sound that starts writes its clip's name.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		bool playing;
		float startTime;

		public bool isPlaying
		{
			get { return playing && clip != null && (loop || Time.time - startTime < clip.length); }
		}

		public void Play()
		{
			playing = true;
			startTime = Time.time;
			if (clip != null)
			{
				Console.WriteLine("[sound] " + clip.name + (loop ? " (loop)" : ""));
			}
		}

		public void Stop()
		{
			if (isPlaying)
			{
				Console.WriteLine("[sound stops] " + clip.name);
			}
			playing = false;
		}
	}
}
