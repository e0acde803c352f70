// Stand-in for the Unity engine's object model and frame loop: one scene at a time, built by the
// host's registered builders and run in fixed 1/60 s frames by the host. No rendering, editor or assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		public string name = "";

		public static bool operator ==(Object a, Object b) => ReferenceEquals(a is null || a.destroyed ? null : a, b is null || b.destroyed ? null : b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => base.GetHashCode();

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			GameObject root = original as GameObject ?? (original as Component).gameObject;
			return (T)Engine.Copy(root, parent, null)[original];
		}

		public static T[] FindObjectsOfType<T>() where T : Object => Engine.Live<T>().ToArray();

		public static void Destroy(Object obj)
		{
			if (obj != null) Engine.destroyQueue.Add(obj);
		}
		public static void DestroyImmediate(Object obj) => Engine.Kill(obj);
		/// <summary>
		/// Any object counts here, and its root is kept, while Unity acts only on root GameObjects
		/// and components on them and only warns for others.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) => Engine.Root(target as GameObject ?? (target as Component).gameObject).kept = true;
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true, live, kept;

		public GameObject(string name = "")
		{
			this.name = name;
			transform = Add(new Transform());
			if (Engine.building != null) Engine.building.Add(this);
			else Engine.Activate(new List<GameObject> { this });
		}

		public Transform transform { get; }
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			active = value;
			Engine.Awaken(this);
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

		internal Component AddComponent(Type type)
		{
			Component c = Add((Component)Activator.CreateInstance(type));
			Engine.Awaken(this);
			return c;
		}

		internal T Add<T>(T c) where T : Component
		{
			c.gameObject = this;
			components.Add(c);
			return c;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get; private set; }

		public Vector3 position
		{
			get => parent is null ? localPosition : parent.position + parent.rotation * localPosition;
			set => localPosition = parent is null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
		}

		public Quaternion rotation
		{
			get => parent is null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
			}
		}

		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		/// <summary>
		/// Only a direct child with exactly that name is found, while Unity's Find also takes
		/// slash-separated paths into deeper levels.
		/// </summary>
		public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);
	}

	public class MonoBehaviour : Component
	{
		internal bool awake, started;

		/// <summary>
		/// A coroutine starts here even on an inactive object, while Unity refuses and logs an
		/// error.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine { owner = this, routine = routine };
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.done = true;
		}

		public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

		// Unity calls its messages (Awake, Start, Update, OnDestroy) by name, private ones too.
		internal void Send(string message)
		{
			if (!Engine.methods.TryGetValue((GetType(), message), out MethodInfo m))
			{
				for (Type t = GetType(); m == null && t != null; t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				Engine.methods[(GetType(), message)] = m;
			}
			m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done, realtime;
		internal float until;
		internal int frame;

		internal bool Ready => Engine.frame > frame && (realtime ? Time.unscaledTime : Time.time) >= until;

		internal void Step()
		{
			frame = Engine.frame;
			if (!routine.MoveNext())
			{
				done = true;
				return;
			}
			// Any yielded value other than a WaitForSeconds, a nested Coroutine or IEnumerator
			// included, waits only one frame here, while Unity waits for a yielded coroutine to
			// finish.
			var wait = routine.Current as WaitForSeconds;
			realtime = wait?.realtime == true;
			until = wait == null ? 0f : (realtime ? Time.unscaledTime : Time.time) + wait.seconds;
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;
		internal bool realtime;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForSecondsRealtime : WaitForSeconds
	{
		public WaitForSecondsRealtime(float time) : base(time) { realtime = true; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max) { }
	}

	// Marks the stand-in's private fields that Instantiate copies, as Unity's serialization does.
	[AttributeUsage(AttributeTargets.Field)]
	internal class SerializeField : Attribute { }

	/// <summary>
	/// The host's side of the engine: scene builders, prefab templates and the frame loop.
	/// </summary>
	public static class Engine
	{
		public const double FrameTime = 1.0 / 60.0;
		public static int frame { get; private set; }
		public static string scene { get; private set; }
		public static int sceneFrame { get; private set; }

		/// <summary>Per-frame work of the other stand-ins: after Starts, before Updates.</summary>
		public static event Action Hooks;
		/// <summary>Raised by Reset so that the other stand-ins forget their state too.</summary>
		public static event Action Resetting;

		internal static List<GameObject> objects = new List<GameObject>(), building;
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<(MonoBehaviour b, string m, float t)> invokes = new List<(MonoBehaviour, string, float)>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static string sceneToLoad;
		static List<Action> later = new List<Action>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

		public static void RegisterScene(string name, Action build) => scenes[name] = build;

		/// <summary>Builds a template that is never live: no Awake, Start or Update.</summary>
		public static GameObject Prefab(Func<GameObject> build)
		{
			GameObject root = null;
			Build(() => root = build());
			return root;
		}

		/// <summary>Runs an action at the start of the next frame, as an answer from far away comes.</summary>
		public static void Later(Action action) => later.Add(action);

		public static void Run(float seconds)
		{
			for (long i = (long)Math.Round(seconds / FrameTime); i > 0; i--) Frame();
		}

		/// <summary>
		/// The frame sends no FixedUpdate, LateUpdate, OnEnable or OnDisable, unlike Unity.
		/// </summary>
		public static void Frame()
		{
			frame++;
			Time.time = Time.unscaledTime = (float)(frame * FrameTime);
			Action[] now = later.ToArray();
			later.Clear();
			foreach (MonoBehaviour b in Live<MonoBehaviour>())
				if (!b.started && !b.destroyed)
				{
					b.started = true;
					b.Send("Start");
				}
			foreach (Action a in now) a();
			Hooks?.Invoke();
			foreach (MonoBehaviour b in Live<MonoBehaviour>())
				if (b.started && !b.destroyed && b.gameObject.activeInHierarchy) b.Send("Update");
			foreach (var i in invokes.ToArray())
				if (Time.time >= i.t)
				{
					invokes.Remove(i);
					if (!i.b.destroyed) i.b.Send(i.m);
				}
			foreach (Coroutine c in coroutines.ToArray())
				if (c.owner.destroyed) c.done = true;
				else if (!c.done && c.Ready) c.Step();
			coroutines.RemoveAll(c => c.done);
			Input.down.Clear();
			while (destroyQueue.Count > 0)
			{
				Object o = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				Kill(o);
			}
			if (sceneToLoad != null) LoadScene();
		}

		public static void Reset()
		{
			objects.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			later.Clear();
			Input.down.Clear();
			Input.axes.Clear();
			Input.joysticks = new string[0];
			sceneToLoad = scene = null;
			frame = sceneFrame = 0;
			Time.time = Time.unscaledTime = 0f;
			Application.openedURL = null;
			Application.quitting = false;
			Random.rng = new System.Random(1);
			Resetting?.Invoke();
		}

		/// <summary>Live, active components of a type, in creation order (MonoBehaviours once awake).</summary>
		internal static List<T> Live<T>() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>())
			.Where(c => !(c is MonoBehaviour b) || b.awake).ToList();

		internal static GameObject Root(GameObject g) => g.transform.parent is null ? g : Root(g.transform.parent.gameObject);

		static void LoadScene()
		{
			string name = sceneToLoad;
			sceneToLoad = null;
			for (GameObject g; (g = objects.FirstOrDefault(o => !Root(o).kept)) != null;) Kill(Root(g));
			scene = name;
			sceneFrame = frame;
			// An unregistered scene name throws KeyNotFoundException at the end of the frame,
			// while Unity logs an error and keeps the current scene.
			Activate(Build(scenes[name]));
		}

		internal static List<GameObject> Build(Action build)
		{
			List<GameObject> outer = building;
			building = new List<GameObject>();
			try
			{
				build();
				return building;
			}
			finally
			{
				building = outer;
			}
		}

		internal static void Activate(List<GameObject> made)
		{
			foreach (GameObject g in made) g.live = true;
			objects.AddRange(made);
			foreach (GameObject g in made) Awaken(g);
		}

		internal static void Awaken(GameObject g)
		{
			if (!g.live || !g.activeInHierarchy) return;
			foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
				if (!b.awake && !b.destroyed)
				{
					b.awake = true;
					b.Send("Awake");
				}
			foreach (Transform child in g.transform.children.ToList()) Awaken(child.gameObject);
		}

		internal static void Kill(Object o)
		{
			if (o is Component c)
			{
				if (c.destroyed) return;
				if (c is MonoBehaviour b && b.awake) b.Send("OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			var root = (GameObject)o;
			var all = new List<GameObject>();
			Collect(root, all);
			foreach (GameObject g in all)
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>())
					if (b.awake) b.Send("OnDestroy");
			root.transform.parent?.children.Remove(root.transform);
			foreach (GameObject g in all)
			{
				g.destroyed = true;
				foreach (Component k in g.components) k.destroyed = true;
				objects.Remove(g);
			}
		}

		static void Collect(GameObject g, List<GameObject> all)
		{
			if (!g.destroyed) all.Add(g);
			foreach (Transform child in g.transform.children) Collect(child.gameObject, all);
		}

		// Instantiate: new objects and components, public and serialized fields copied, references
		// inside the original re-pointed to the copy; place runs before the copy is live.
		internal static Dictionary<Object, Object> Copy(GameObject root, Transform parent, Action<GameObject> place)
		{
			var map = new Dictionary<Object, Object>();
			List<GameObject> made = Build(() => Clone(root.transform, parent, map));
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
			place?.Invoke((GameObject)map[root]);
			Activate(made);
			return map;
		}

		static void Clone(Transform t, Transform parent, Dictionary<Object, Object> map)
		{
			// The copy keeps the original's name, while Unity's Instantiate appends (Clone).
			var g = new GameObject(t.gameObject.name) { active = t.gameObject.active };
			map[t.gameObject] = g;
			map[t] = g.transform;
			g.transform.SetParent(parent, false);
			g.transform.localPosition = t.localPosition;
			g.transform.localRotation = t.localRotation;
			g.transform.localScale = t.localScale;
			foreach (Component c in t.gameObject.components)
				if (!(c is Transform)) map[c] = g.Add((Component)Activator.CreateInstance(c.GetType()));
			foreach (Transform child in t.children) Clone(child, g.transform, map);
		}

		/// <summary>
		/// Every public or marked field is copied, whatever its type, and a list or class instance
		/// it holds ends up shared by original and copy, while Unity serializes only serializable
		/// types and gives the copy its own lists and nested objects.
		/// </summary>
		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(ValueType); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
						f.SetValue(to, Remap(f.GetValue(from), map));
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			if (v is Array a)
			{
				var copy = (Array)a.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
				return copy;
			}
			if (v != null && v.GetType().IsValueType && !v.GetType().IsPrimitive) CopyFields(v, v, map);
			return v;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float deltaTime => (float)Engine.FrameTime;
	}

	public enum KeyCode { Escape, P, F12, Alpha1, Alpha2, Alpha3 }

	/// <summary>Fed by the host: keys and buttons pressed for one frame, axes held until changed.</summary>
	public static class Input
	{
		internal static HashSet<string> down = new HashSet<string>();
		internal static Dictionary<string, float> axes = new Dictionary<string, float>();
		public static string[] joysticks = new string[0];
		public static Vector3 mousePosition;

		public static void Press(string keyOrButton) => down.Add(keyOrButton);
		public static void SetAxis(string axisName, float value) => axes[axisName] = value;

		public static bool GetKeyDown(KeyCode key) => down.Contains(key.ToString());
		/// <summary>
		/// A button name never pressed just gives false, while Unity throws for a button not set up
		/// in the Input Manager.
		/// </summary>
		public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);
		/// <summary>
		/// An axis that was never set reads 0 here, while Unity throws an ArgumentException for an
		/// axis not defined in the Input Manager.
		/// </summary>
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
		public static string[] GetJoystickNames() => joysticks;
	}

	/// <summary>OpenURL and Quit are recorded for the host.</summary>
	public static class Application
	{
		static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Arena Brawler");
		/// <summary>
		/// It can be set here, and each read creates the folder, while Unity's persistentDataPath
		/// is read-only and its location comes from the company and product names.
		/// </summary>
		public static string persistentDataPath { get => Directory.CreateDirectory(dataPath).FullName; set => dataPath = value; }
		public static int targetFrameRate;
		public static string openedURL;
		public static bool quitting;

		public static void OpenURL(string url) => openedURL = url;
		public static void Quit() => quitting = true;
	}

	public enum CursorMode { Auto, ForceSoftware }

	public static class Cursor
	{
		// No pointer to draw here.
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}

	public static class QualitySettings
	{
		static int level = 2;
		public static int GetQualityLevel() => level;
		public static void SetQualityLevel(int index) => level = index;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine("log: " + message);
	}

	/// <summary>No network here: a ping never answers.</summary>
	public class Ping
	{
		public Ping(string address) { }
		public bool isDone => false;
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>Takes effect at the end of the frame, as in Unity.</summary>
		public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;
	}
}

namespace UnityEngine.UI
{
	// The scripts import this namespace and use none of its members.
	internal class Graphic { }
}
