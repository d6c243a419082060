// Stand-in for Unity's engine (UnityEngine.dll), not Unity: only the members the scripts call, and the player loop
// (Host) that the Unity player would run: Start, then each frame Update, OnGUI, coroutine steps and due Invokes.
// The phone is a stand-in too: Application.OpenURL and AndroidJavaClass only print what the phone would do.
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using StbImageSharp;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		public string name;
		static Object live(Object o) => o is null || o.destroyed ? null : o;
		public static implicit operator bool(Object o) => live(o) is not null;
		public static bool operator ==(Object a, Object b) => ReferenceEquals(live(a), live(b));
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object b && this == b;
		public override int GetHashCode() => base.GetHashCode();
		/// <summary>
		/// Marks the object at once, unlike Unity, which destroys it at the end of the frame.
		/// </summary>
		public static void Destroy(Object o)
		{
			o.destroyed = true;
			if (o is GameObject g) g.components.ForEach(c => c.destroyed = true);
		}
		/// <summary>
		/// Does nothing here; in Unity it keeps the object when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) { }
		public static Object FindObjectOfType(Type type) => Host.Live().FirstOrDefault(type.IsInstanceOfType);
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new();
		public readonly Transform transform;
		public bool activeSelf = true;
		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Host.scene.Add(this);
		}
		public static GameObject Find(string name) => Host.scene.FirstOrDefault(g => g && g.activeSelf && g.name == name);
		public void SetActive(bool value) => activeSelf = value;
		public T GetComponent<T>() => components.Where(c => c).OfType<T>().FirstOrDefault();
		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T { gameObject = this };
			components.Add(c);
			// Awake runs at once even on an inactive object, unlike Unity, which waits until the
			// object is first active.
			Host.Call(c, "Awake");
			return c;
		}
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (var c in components.ToList())
				received |= Host.Call(c, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogWarning("SendMessage " + methodName + " has no receiver on " + name);
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component { }

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		public void StartCoroutine(IEnumerator routine)
		{
			var r = new Host.Routine { steps = routine };
			if (r.Step())
				Host.routines.Add(r);
		}
		public void Invoke(string methodName, float time) => Host.invokes.Add((this, methodName, Host.clock.Elapsed.TotalSeconds + time));
		public static void print(object message) => Console.WriteLine(message);
	}

	// The player loop: what the Unity player does each frame, driven by the host (the example, or a test).
	public static class Host
	{
		internal static readonly List<GameObject> scene = new();
		internal static readonly List<Routine> routines = new();
		internal static readonly List<(MonoBehaviour target, string method, double at)> invokes = new();
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		static Vector3? tap;
		// What the phone answers to a CallStatic<T>, by "class.method".
		public static readonly Dictionary<string, object> phone = new();

		internal class Routine
		{
			public IEnumerator steps;
			object wait;
			public bool Step()
			{
				if (wait is WWW www && !www.isDone || wait is WaitForSeconds pause && pause.until > clock.Elapsed.TotalSeconds)
					return true;
				if (!steps.MoveNext())
					return false;
				wait = steps.Current;
				return true;
			}
		}

		// Starts the player afresh, with an empty scene and the prefs that this file kept.
		public static void Boot(string prefsFile)
		{
			scene.Clear();
			routines.Clear();
			invokes.Clear();
			phone.Clear();
			PlayerPrefs.Load(prefsFile);
		}

		public static void Tap(float x, float y) => tap = new Vector3 { x = x, y = y };

		// Runs frames until nothing is pending, or for at most that many seconds.
		public static void Run(float seconds)
		{
			double end = clock.Elapsed.TotalSeconds + seconds;
			do
			{
				Frame();
				Thread.Sleep(10);
			} while ((routines.Count > 0 || invokes.Count > 0 || tap != null) && clock.Elapsed.TotalSeconds < end);
		}

		static void Frame()
		{
			Input.up = tap != null;
			Input.mousePosition = tap ?? Input.mousePosition;
			tap = null;
			foreach (var b in Enabled().Where(b => !b.started))
			{
				b.started = true;
				Call(b, "Start");
			}
			foreach (var b in Enabled())
				Call(b, "Update");
			foreach (var b in Enabled())
				Call(b, "OnGUI");
			Input.up = false;
			foreach (var r in routines.ToList())
				if (!r.Step())
					routines.Remove(r);
			foreach (var i in invokes.Where(i => i.at <= clock.Elapsed.TotalSeconds).ToList())
			{
				invokes.Remove(i);
				Call(i.target, i.method);
			}
		}

		internal static List<Component> Live() => scene.Where(g => g && g.activeSelf).SelectMany(g => g.components).Where(c => c).ToList();
		static List<MonoBehaviour> Enabled() => Live().OfType<MonoBehaviour>().Where(b => b.enabled).ToList();

		internal static bool Call(object target, string method, object value = null)
		{
			var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { value }, null);
			return m != null;
		}
	}

	public static class PlayerPrefs
	{
		static string file;
		static Dictionary<string, string> prefs;
		internal static void Load(string path)
		{
			file = path;
			prefs = File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1]) : new();
		}
		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static string GetString(string key, string defaultValue = "") => prefs.GetValueOrDefault(key, defaultValue);
		public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
		public static void SetInt(string key, int value) => SetString(key, value.ToString());
		public static void SetString(string key, string value)
		{
			prefs[key] = value;
			File.WriteAllLines(file, prefs.Select(p => p.Key + "\t" + p.Value));
		}
	}

	public class WaitForSeconds
	{
		internal readonly double until;
		public WaitForSeconds(float seconds) => until = Host.clock.Elapsed.TotalSeconds + seconds;
	}

	// A real HTTP GET; HttpClient takes the HTTP_PROXY setting.
	public class WWW
	{
		readonly Task load;
		byte[] bytes = [];
		public string error;
		public WWW(string url) => load = Get(url);
		async Task Get(string url)
		{
			try
			{
				using var http = new HttpClient();
				using var r = await http.GetAsync(url);
				bytes = await r.Content.ReadAsByteArrayAsync();
				if (!r.IsSuccessStatusCode)
					error = (int)r.StatusCode + " " + r.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}
		public bool isDone => load.IsCompleted;
		public string text => Encoding.UTF8.GetString(bytes);
		public Texture2D texture
		{
			get
			{
				var image = ImageResult.FromMemory(bytes);
				// Only the decoded size is kept; Unity's texture holds the pixels.
				return new Texture2D(image.Width, image.Height);
			}
		}
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Sprite : Object
	{
		public Rect rect;
		/// <summary>
		/// The texture and pivot are ignored; Unity's sprite keeps both.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { rect = rect };
	}

	public class Material : Object
	{
		public Texture mainTexture;
	}

	public class Renderer : Component
	{
		public Material material = new();
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public struct Vector2
	{
		public float x, y;
		public static Vector2 zero => new();
		public static implicit operator Vector2(Vector3 v) => new() { x = v.x, y = v.y };
	}

	public struct Vector3
	{
		public float x, y, z;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new();
	}

	public class GUIStyleState
	{
		public Texture2D background;
	}

	public static class GUI
	{
		// True in the frame of a tap inside the button.
		public static bool Button(Rect r, string text, GUIStyle style)
		{
			var p = Input.mousePosition;
			return Input.up && p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;
		}
	}

	public static class Screen
	{
		public static int width = 1280, height = 720;
	}

	public static class Input
	{
		internal static bool up;
		public static Vector3 mousePosition;
		public static bool GetMouseButtonUp(int button) => up && button == 0;
	}

	public class HideInInspectorAttribute : Attribute { }

	public class AsyncOperation { }

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
	}

	public static class Application
	{
		public static void OpenURL(string url) => Console.WriteLine("Phone opens " + url);
	}

	public class AndroidJavaClass : IDisposable
	{
		readonly string className;
		public AndroidJavaClass(string className) => this.className = className;
		public void CallStatic(string methodName, params object[] args) => CallStatic<object>(methodName, args);
		public T CallStatic<T>(string methodName, params object[] args)
		{
			Console.WriteLine("Phone calls " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
			// A call with no answer set gives the type's default, such as false for isInstalled.
			return Host.phone.TryGetValue(className + "." + methodName, out var answer) ? (T)answer : default;
		}
		public void Dispose() { }
	}
}

namespace UnityEngine.UI
{
	public class RawImage : Behaviour
	{
		public Texture texture;
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			// Only prints the name: no scene is loaded and the current objects stay, unlike Unity.
			Console.WriteLine("Loading scene " + sceneName);
			return new();
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour { }
}
