// Stand-in for the Unity engine (UnityEngine): Debug and the log hook, Application, Time on a real clock, Screen,
// SystemInfo, Input driven by the host's pointer, JsonUtility, and the enums the game uses.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum SystemLanguage { English = 10, Portuguese = 28 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum KeyCode { X = 120, Z = 122, UpArrow = 273, DownArrow, RightArrow, LeftArrow }

	public static class Debug
	{
		internal static int mainThread = Thread.CurrentThread.ManagedThreadId;
		static readonly ConcurrentQueue<Tuple<string, string, LogType>> queued = new ConcurrentQueue<Tuple<string, string, LogType>>();
		static readonly object printLock = new object();

		public static void Log(object message) => log(str(message), LogType.Log);
		/// <summary>
		/// The context argument is ignored here, unlike Unity, which uses it to point at the object
		/// in the editor.
		/// </summary>
		public static void Log(object message, Object context) => log(str(message), LogType.Log);
		public static void LogWarning(object message) => log(str(message), LogType.Warning);
		public static void LogWarning(object message, Object context) => log(str(message), LogType.Warning);
		public static void LogError(object message) => log(str(message), LogType.Error);
		public static void LogError(object message, Object context) => log(str(message), LogType.Error);
		public static void LogException(Exception e) => log(e.GetType().Name + ": " + e.Message, LogType.Exception, trim(e.StackTrace ?? ""));
		public static void LogException(Exception e, Object context) => LogException(e);

		// The game's frames only: the stand-in's dispatch (reflection, player loop) is cut off.
		static string trim(string trace)
		{
			var b = new StringBuilder();
			foreach (string line in trace.Split('\n')) {
				if (line.Contains("System.Reflection.") || line.Contains("(wrapper managed-to-native)") || line.Contains("UnityEngine.Runtime.")) break;
				b.Append(line.Trim()).Append('\n');
			}
			return b.ToString();
		}

		static string str(object m) => m == null ? "Null" : m is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : m.ToString();

		static void log(string condition, LogType type, string stackTrace = null)
		{
			if (stackTrace == null) stackTrace = trim(new StackTrace(2, false).ToString());
			if (EngineHost.printLog)
				lock (printLock) try {
					Console.WriteLine("[" + type + "] " + condition);
					if (type == LogType.Exception && stackTrace != "")
						foreach (string line in stackTrace.Split('\n')) if (line.Trim() != "") Console.WriteLine("    " + line.Trim());
				} catch (IOException) { }
			if (Thread.CurrentThread.ManagedThreadId == mainThread) Application.raise(condition, stackTrace, type);
			else queued.Enqueue(Tuple.Create(condition, stackTrace, type));
		}

		// Logs made on other threads reach Application.logMessageReceived on the main thread, at the next frame.
		internal static void deliver()
		{
			Tuple<string, string, LogType> t;
			while (queued.TryDequeue(out t)) Application.raise(t.Item1, t.Item2, t.Item3);
		}

		internal static void reset()
		{
			Tuple<string, string, LogType> t;
			while (queued.TryDequeue(out t)) { }
			Application.clearLogHandlers();
			mainThread = Thread.CurrentThread.ManagedThreadId;
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void clearLogHandlers() => logMessageReceived = null;
		internal static void raise(string condition, string stackTrace, LogType type)
		{
			LogCallback h = logMessageReceived;
			if (h == null) return;
			try { h(condition, stackTrace, type); }
			catch (Exception e) { if (EngineHost.printLog) Console.WriteLine("[Exception] in a log handler: " + e); }
		}

		public static string persistentDataPath {
			get {
				// Without a host path, this is a unity-persistent folder in the system temp
				// folder, created on each read, unlike Unity's per-app data folder.
				if (EngineHost.persistentDataPath == null) EngineHost.persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");
				Directory.CreateDirectory(EngineHost.persistentDataPath);
				return EngineHost.persistentDataPath;
			}
		}
		/// <summary>
		/// Platform, language and reachability are fixed here, unlike Unity, which reports the
		/// running device and network.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>
		/// Always genuine, with no check available here, unlike Unity, which can check the build.
		/// </summary>
		public static bool genuine => true;
		public static bool genuineCheckAvailable => false;
		/// <summary>
		/// Only logs the URL here, unlike Unity, which opens it.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
	}

	public static class SystemInfo
	{
		public static string deviceModel => "PC";
		public static string deviceName => Environment.MachineName;
		public static string operatingSystem => Environment.OSVersion.ToString();
		/// <summary>
		/// A SHA-1 hex of the persistent data path here, so it changes with that path, unlike
		/// Unity's identifier of the device.
		/// </summary>
		public static string deviceUniqueIdentifier {
			get {
				using (var sha = System.Security.Cryptography.SHA1.Create()) {
					byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFullPath(Application.persistentDataPath)));
					return BitConverter.ToString(h).Replace("-", "").ToLowerInvariant();
				}
			}
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Size and dpi are fixed here, unlike Unity, which reports the real display.
		/// </summary>
		public static int width => 1280;
		public static int height => 720;
		public static float dpi => 160;
		public static int sleepTimeout { get; set; }
	}

	public static class Time
	{
		static Stopwatch clock = Stopwatch.StartNew();
		static float lastReal;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float timeScale { get; set; } = 1;
		const float maximumDeltaTime = 1f / 3;
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

		internal static void advance()
		{
			float now = realtimeSinceStartup;
			float dt = Runtime.frameCount <= 1 ? 0.02f : Math.Min(now - lastReal, maximumDeltaTime);
			lastReal = now;
			unscaledTime += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			smoothDeltaTime = Runtime.frameCount <= 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
		}

		internal static void reset()
		{
			clock = Stopwatch.StartNew();
			lastReal = time = deltaTime = smoothDeltaTime = unscaledTime = 0;
			timeScale = 1;
		}
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	// One finger (and the mouse mirroring it), set by EngineHost.setPointer; each queued state lasts one frame at least.
	public static class Input
	{
		static readonly Queue<KeyValuePair<Vector3, bool>> states = new Queue<KeyValuePair<Vector3, bool>>();
		static Vector3 pos;
		static bool down, wasDown, touching;

		internal static void queue(Vector3 p, bool d) { lock (states) states.Enqueue(new KeyValuePair<Vector3, bool>(p, d)); }
		internal static void advance()
		{
			lock (states) if (states.Count > 0) { var s = states.Dequeue(); pos = s.Key; down = s.Value; }
			touching = down || wasDown;
			wasDown = down;
		}
		internal static void reset()
		{
			lock (states) states.Clear();
			pos = Vector3.zero; down = wasDown = touching = false;
		}

		public static Vector3 mousePosition => pos;
		public static bool GetMouseButton(int button) => button == 0 && down;
		public static int touchCount => touching ? 1 : 0;
		public static Touch GetTouch(int index)
		{
			if (index != 0 || !touching) throw new ArgumentException("Index out of bounds.");
			return new Touch { position = pos };
		}
		/// <summary>
		/// No keys or axes are read here: GetKey is always false and GetAxis always 0, unlike
		/// Unity's keyboard and axis input.
		/// </summary>
		public static bool GetKey(KeyCode key) => false;
		public static float GetAxis(string axisName) => 0;
	}

	// Reads a JSON object into a new T's public (and [SerializeField]) fields.
	public static class JsonUtility
	{
		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			int i = 0;
			return convert(parse(json, ref i), type);
		}

		static object convert(object v, Type t)
		{
			if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (v is Dictionary<string, object> d) {
				object o = Activator.CreateInstance(t, true);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && d.ContainsKey(f.Name)) f.SetValue(o, convert(d[f.Name], f.FieldType));
				return o;
			}
			if (v is List<object> l) {
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
				foreach (object e in l) list.Add(convert(e, et));
				if (!t.IsArray) return list;
				Array a = Array.CreateInstance(et, list.Count); list.CopyTo(a, 0); return a;
			}
			if (t == typeof(string)) return v is string ? v : Convert.ToString(v, CultureInfo.InvariantCulture);
			if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture));
			return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}

		static object parse(string s, ref int i)
		{
			while (char.IsWhiteSpace(s[i])) i++;
			char c = s[i];
			if (c == '{') {
				var d = new Dictionary<string, object>(); i++;
				while (true) {
					while (char.IsWhiteSpace(s[i]) || s[i] == ',') i++;
					if (s[i] == '}') { i++; return d; }
					string key = (string)parse(s, ref i);
					while (s[i] != ':') i++;
					i++;
					d[key] = parse(s, ref i);
				}
			}
			if (c == '[') {
				var l = new List<object>(); i++;
				while (true) {
					while (char.IsWhiteSpace(s[i]) || s[i] == ',') i++;
					if (s[i] == ']') { i++; return l; }
					l.Add(parse(s, ref i));
				}
			}
			if (c == '"') {
				var b = new StringBuilder(); i++;
				while (s[i] != '"') {
					if (s[i] == '\\') {
						char e = s[++i];
						if (e == 'u') { b.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16)); i += 4; }
						else b.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == 'b' ? '\b' : e == 'f' ? '\f' : e);
					} else b.Append(s[i]);
					i++;
				}
				i++;
				return b.ToString();
			}
			int start = i;
			while (i < s.Length && ",}] \t\r\n".IndexOf(s[i]) < 0) i++;
			string w = s.Substring(start, i - start);
			if (w == "true") return true;
			if (w == "false") return false;
			if (w == "null") return null;
			return double.Parse(w, CultureInfo.InvariantCulture);
		}
	}
}
