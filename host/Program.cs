// The host example: does Unity's part for the game and no more. It sets the invariant culture, points the scene
// values that a setting gives at this machine, registers the scene and prefab tables, loads scene 0 and runs the
// frame loop, reading the user's input from standard input, one command a line (see README.md).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
	public static int Main(string[] args) {
		string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
		string data = "client-data";
		for (int i = 0; i + 1 < args.Length; i += 2) {
			if (args[i] == "--data") data = args[i + 1];
			else if (args[i] == "--host") Scenes.host = args[i + 1];
			else if (args[i] == "--root") root = args[i + 1];
		}
		start(root, data);

		BlockingCollection<string> input = new BlockingCollection<string>();
		new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null)
				input.Add(line);
			input.CompleteAdding();
		}) { IsBackground = true }.Start();

		while (true) {
			string command;
			if (input.TryTake(out command)) {
				if (!run(command))
					break;
			} else if (input.IsCompleted) {
				break;
			} else {
				EngineHost.frame();
				Thread.Sleep(15);
			}
		}
		EngineHost.quit();
		return 0;
	}

	public static void start(string root, string data) {
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
		EngineHost.persistentDataPath = Path.GetFullPath(data);
		EngineHost.resourceRoots.Add(Path.Combine(root, "src/Assets/Resources"));
		Scenes.register();
		EngineHost.loadScene(0);
	}

	// one command of the user; false to stop
	public static bool run(string line) {
		string[] words = line.Trim().Split(new[] { ' ' }, 2);
		string rest = words.Length > 1 ? words[1] : string.Empty;
		Console.WriteLine("> " + line.Trim());
		try {
			switch (words[0]) {
				case "": case "#": break;
				case "quit": return false;
				case "wait": EngineHost.run(float.Parse(rest)); break;
				case "pause": EngineHost.pause(true); break;
				case "resume": EngineHost.pause(false); break;
				case "show": show(rest); break;
				case "click": report(UIHost.click(find(rest)), rest); EngineHost.frame(); break;
				case "type": { string[] a = splitPath(rest); report(UIHost.type(find(a[0]), a[1]), a[0]); break; }
				case "choose": { int i = rest.LastIndexOf(' '); report(UIHost.choose(find(rest.Substring(0, i)), int.Parse(rest.Substring(i + 1))), rest.Substring(0, i)); break; }
				case "slide": { int i = rest.LastIndexOf(' '); report(UIHost.slide(find(rest.Substring(0, i)), float.Parse(rest.Substring(i + 1))), rest.Substring(0, i)); break; }
				case "send": send(rest); break;
				case "tap": touch(point(rest), 0.1f, null); break;
				case "hold": if (EngineHost.find(rest) != null && UIHost.press(find(rest))) { EngineHost.run(1.5f); UIHost.release(find(rest)); EngineHost.frame(); } else touch(point(rest), 1.5f, null); break;	// a UI element, or a world object
				case "drag": { int i = rest.LastIndexOf(' '); touch(point(rest.Substring(0, i)), 1.5f, point(rest.Substring(i + 1))); break; }
				default: Console.WriteLine("unknown command: " + words[0]); break;
			}
		} catch (Exception e) {
			Console.WriteLine("command failed: " + e.Message);
		}
		return true;
	}

	private static GameObject find(string path) {
		GameObject go = EngineHost.find(path);
		if (go == null)
			throw new Exception("no object " + path);
		return go;
	}

	// "PATH TEXT" where the path may hold spaces: the path is the shortest start (up to a space) naming an object
	private static string[] splitPath(string rest) {
		for (int i = rest.IndexOf(' '); i >= 0; i = rest.IndexOf(' ', i + 1))
			if (EngineHost.find(rest.Substring(0, i)) != null)
				return new[] { rest.Substring(0, i), rest.Substring(i + 1) };
		return new[] { rest, "" };
	}

	private static void report(bool handled, string path) {
		if (!handled)
			Console.WriteLine("nothing at " + path + " took it");
	}

	// the active texts under a path: what the screen shows
	public static void show(string path) {
		var roots = path == "" ? EngineHost.roots().ToArray() : new[] { find(path) };
		foreach (GameObject go in roots)
			foreach (Text text in go.GetComponentsInChildren<Text>(false))
				if (text.enabled && !string.IsNullOrEmpty(text.text))
					Console.WriteLine("  " + pathOf(text.transform) + ": " + text.text.Replace("\n", " | "));
	}

	private static string pathOf(Transform t) {
		return t.parent == null ? t.name : pathOf(t.parent) + "/" + t.name;
	}

	// a handler that the scene wires: METHOD with no argument or with one (int, float, bool or string)
	private static void send(string rest) {
		string[] a = rest.Split(new[] { ' ' }, 3);
		foreach (MonoBehaviour mb in find(a[0]).GetComponents<MonoBehaviour>()) {
			foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
				ParameterInfo[] p = m.GetParameters();
				if (m.Name != a[1] || p.Length != (a.Length > 2 ? 1 : 0))
					continue;
				try {
					m.Invoke(m.IsStatic ? null : mb, p.Length == 0 ? null : new[] { Convert.ChangeType(a[2], p[0].ParameterType, CultureInfo.InvariantCulture) });
				} catch (TargetInvocationException e) {
					Debug.LogException(e.InnerException);	// as Unity logs an exception of a message it sends
				}
				EngineHost.frame();
				return;
			}
		}
		Console.WriteLine("no handler " + a[1] + " on " + a[0]);
	}

	// where a world object is, or a world point "X,Y"
	private static Vector3? point(string where) {
		string[] xy = where.Split(',');
		float x, y;
		if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			return new Vector3(x, y, 0);
		return find(where).transform.position;
	}

	// a touch on the screen at a world point, held for some seconds, dragged to another one
	private static void touch(Vector3? at, float seconds, Vector3? to) {
		Vector3 from = Camera.main.WorldToScreenPoint(at.Value);
		EngineHost.setPointer(from, true);
		EngineHost.run(seconds);
		if (to != null) {
			Vector3 target = Camera.main.WorldToScreenPoint(to.Value);
			for (int i = 1; i <= 10; i++) {
				EngineHost.setPointer(Vector3.Lerp(from, target, i / 10f), true);
				EngineHost.frame();
			}
			from = target;
		}
		EngineHost.setPointer(from, false);
		EngineHost.frame();
		EngineHost.frame();
	}
}
