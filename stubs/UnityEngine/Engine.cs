// Stand-in for the Unity engine (UnityEngine): the player loop, time, application, logging and
// resources. Engine is the stand-in's own runner, which the start drives: it wakes components,
// runs frames of a fixed step, resumes coroutines, carries out Destroy and quits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Time.time and Time.realtimeSinceStartup are plain writable fields here, whereas in Unity
	/// they are read-only. Engine.Step moves both on by 0.05 a frame, and scales the first by
	/// timeScale.
	/// </summary>
	public static class Engine
	{
		public const float frameTime = 0.05f;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<(GameObject obj, float due)> destroyQueue = new List<(GameObject, float)>();
		static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();
		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

		public static IEnumerable<GameObject> Objects { get { return objects; } }

		public static void Reset()
		{
			objects.Clear();
			destroyQueue.Clear();
			routines.Clear();
			Time.timeScale = 1;
			Time.time = Time.realtimeSinceStartup = 0;
		}

		/// <summary>One frame: Start for new components, Update, coroutines, then due destroys.</summary>
		public static void Step()
		{
			var waiting = routines.ToList();
			Time.realtimeSinceStartup += frameTime;
			Time.time += frameTime * Time.timeScale;
			var live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).Where(c => c.awoken).ToList();
			foreach (Component c in live.Where(c => !c.started)) {
				c.started = true;
				Send(c, "Start");
			}
			foreach (Component c in live)
				Send(c, "Update");
			foreach (var r in waiting) {
				if (r.owner.gameObject.destroyed)
					routines.Remove(r);
				else if (!(r.routine.Current is WaitForSecondsRealtime w && w.keepWaiting))
					Advance(r);
			}
			foreach (var d in destroyQueue.Where(d => d.due <= Time.time).ToList()) {
				destroyQueue.Remove(d);
				Kill(d.obj);
			}
		}

		public static void Quit()
		{
			foreach (Component c in objects.SelectMany(o => o.components).ToList())
				Send(c, "OnApplicationQuit");
		}

		/// <summary>Builds objects from a layout: a line an object, tabs for depth, then its name, its
		/// components by type name, a number for its height and "-" when it starts inactive. Scene roots
		/// are left inactive, so fields can be set before they are activated and woken.</summary>
		public static List<GameObject> Build(string layout, bool inScene)
		{
			var built = new List<(GameObject, bool)>();
			var path = new List<GameObject>();
			foreach (string line in layout.Split('\n').Where(l => l.Trim() != "")) {
				int depth = line.Length - line.TrimStart('\t').Length;
				string[] words = line.Trim().Split(' ');
				GameObject go = new GameObject(words[0], inScene) { active = false };
				foreach (string word in words.Skip(1).Where(w => w != "-")) {
					if (float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float height))
						((RectTransform)go.transform).sizeDelta = new Vector2(0, height);
					else
						go.AddComponent(ComponentType(word));
				}
				path.RemoveRange(depth, path.Count - depth);
				if (depth > 0)
					go.transform.SetParent(path[depth - 1].transform, false);
				path.Add(go);
				built.Add((go, !words.Contains("-") && (depth > 0 || !inScene)));
			}
			foreach (var (go, on) in built)
				go.active = on;
			return built.Where(b => b.Item1.transform.parent == null).Select(b => b.Item1).ToList();
		}

		static Type ComponentType(string name)
		{
			if (!componentTypes.TryGetValue(name, out Type type)) {
				type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
					.First(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
				componentTypes[name] = type;
			}
			return type;
		}

		internal static GameObject Copy(GameObject source, Transform parent)
		{
			GameObject go = new GameObject(parent == null ? source.name + "(Clone)" : source.name) { active = false };
			foreach (Component c in source.components.Skip(1))
				go.AddComponent(c.GetType());
			((RectTransform)go.transform).sizeDelta = ((RectTransform)source.transform).sizeDelta;
			foreach (Transform child in source.transform.children)
				Copy(child.gameObject, go.transform).active = child.gameObject.active;
			go.transform.SetParent(parent, false);
			if (parent == null)
				go.SetActive(source.active);
			return go;
		}

		/// <summary>Awake for the components not yet woken, when the object is in the scene and active.</summary>
		internal static void Wake(GameObject go)
		{
			if (!go.inScene || !go.activeInHierarchy)
				return;
			foreach (Component c in go.components.Where(c => !c.awoken).ToList()) {
				c.awoken = true;
				Send(c, "Awake");
			}
			foreach (Transform child in go.transform.children.ToList())
				Wake(child.gameObject);
		}

		internal static void Destroy(GameObject go, float due) { destroyQueue.Add((go, due)); }

		static void Kill(GameObject go)
		{
			if (go.destroyed)
				return;
			foreach (Transform child in go.transform.children.ToList())
				Kill(child.gameObject);
			go.destroyed = true;
			foreach (Component c in go.components.Where(c => c.awoken))
				Send(c, "OnDestroy");
			go.transform.SetParent(null, false);
			objects.Remove(go);
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			routines.Add((owner, routine));
			Advance((owner, routine));
		}

		static void Advance((MonoBehaviour, IEnumerator) r)
		{
			try {
				if (!r.Item2.MoveNext())
					routines.Remove(r);
			} catch (Exception e) {
				routines.Remove(r);
				Debug.LogException(e);
			}
		}

		static void Send(Component c, string message)
		{
			MethodInfo method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
			try {
				method?.Invoke(c, null);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}
	}

	public static class Time
	{
		public static float timeScale = 1, time, realtimeSinceStartup;
	}

	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer }

	public enum LogType { Error, Log, Exception }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		/// <summary>The folder named by GAME_DATA_DIR, else one under the user's local data.</summary>
		public static string persistentDataPath {
			get {
				// Unity builds this path from the platform and the company and product names. Here
				// GAME_DATA_DIR wins when it is set, and the folder is created on each read.
				string path = Environment.GetEnvironmentVariable("GAME_DATA_DIR")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-data");
				return Directory.CreateDirectory(path).FullName;
			}
		}

		/// <summary>
		/// Fixed to LinuxPlayer here, and version to "1.0", where Unity reports the running
		/// platform and the build's version.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string version { get { return "1.0"; } }

		/// <summary>
		/// Only prints the address, where Unity asks the system to open it.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }

		internal static void Log(object message, string stackTrace, LogType type)
		{
			Console.WriteLine(type + ": " + message);
			logMessageReceived?.Invoke(message + "", stackTrace, type);
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Application.Log(message, "", LogType.Log); }
		public static void LogError(object message) { Application.Log(message, "", LogType.Error); }
		public static void LogException(Exception exception) { Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace + "", LogType.Exception); }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier {
			get { return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName; }
		}
	}

	public static class Resources
	{
		/// <summary>Reads the layout Resources/PATH.txt beside the build; null when there is none.</summary>
		public static Object Load(string path)
		{
			// Unity loads assets packed from Resources folders. Here a text layout is built into
			// objects outside the scene, and its first root is returned.
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			return File.Exists(file) ? Engine.Build(File.ReadAllText(file), false)[0] : null;
		}
	}
}
