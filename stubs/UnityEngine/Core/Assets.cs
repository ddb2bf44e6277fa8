// Stand-in for the Unity engine (UnityEngine): assets as blank placeholders (sprites, textures, materials, text
// assets), Resources reading real text files from the host's resource folders, renderers, Camera projection and
// Physics2D point tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object { }
	public class Texture2D : Texture { }

	public class Sprite : Object
	{
		Texture2D tex;
		/// <summary>
		/// Every sprite is 100 by 100 pixels with a centred pivot here, unlike Unity, where these
		/// come from the imported texture.
		/// </summary>
		public Rect rect = new Rect(0, 0, 100, 100);
		public float pixelsPerUnit = 100;
		public Vector2 pivot = new Vector2(50, 50);
		public Texture2D texture => tex ?? (tex = new Texture2D { name = name });
		public Bounds bounds => new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit),
			new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Vector2 mainTextureScale = Vector2.one;
		public Material() { }
		public Material(Material source)
		{
			name = source.name; mainTextureScale = source.mainTextureScale;
			foreach (var p in source.colors) colors[p.Key] = p.Value;
		}
		public void SetColor(string name, Color value) => colors[name] = value;
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text {
			get {
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}
		public override string ToString() => text;
	}

	public static class SortingLayer
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int> { { "Default", 0 } };
		public static int NameToID(string name)
		{
			lock (ids) { int id; if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count; return id; }
		}
	}

	public abstract class Renderer : Behaviour
	{
		Material mat;
		public Material sharedMaterial;
		public int sortingLayerID, sortingOrder;
		public Material material => mat ?? (mat = sharedMaterial != null ? new Material(sharedMaterial) : new Material { name = "Default-Material" });
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX;
	}

	// An orthographic projection from the camera's transform onto the Screen's pixels.
	public class Camera : Behaviour
	{
		public float orthographicSize = 5;
		public float aspect => (float)Screen.width / Screen.height;

		public static Camera main {
			get {
				foreach (Component c in Runtime.all)
					if (c is Camera cam && !c.destroyed && cam.enabled && c.go.tag == "MainCamera" && Runtime.live(c.go)) return cam;
				return null;
			}
		}

		/// <summary>
		/// Always orthographic here, unlike a Unity Camera, which may use a perspective projection.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float h = orthographicSize, w = h * aspect;
			var local = new Vector3((p.x / Screen.width * 2 - 1) * w, (p.y / Screen.height * 2 - 1) * h, p.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float h = orthographicSize, w = h * aspect;
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3((l.x / w + 1) / 2 * Screen.width, (l.y / h + 1) / 2 * Screen.height, l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));
		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
	}

	public abstract class Collider2D : Behaviour
	{
		public Vector2 offset;
		internal abstract bool inside(Vector2 local);
		public bool OverlapPoint(Vector2 point)
		{
			Vector3 l = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
			return inside(new Vector2(l.x, l.y) - offset);
		}
	}
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal override bool inside(Vector2 l) => Math.Abs(l.x) <= size.x / 2 && Math.Abs(l.y) <= size.y / 2;
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1;
		// The hit collider of the enabled, active ones; the last added when several overlap.
		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			for (int i = Runtime.all.Count - 1; i >= 0; i--)
				if (Runtime.all[i] is Collider2D c && !c.destroyed && c.enabled && (layerMask & (1 << c.go.layer)) != 0 && Runtime.live(c.go) && c.OverlapPoint(point)) return c;
			return null;
		}
	}

	// Text assets are real files under EngineHost.resourceRoots; prefabs come from the host's prefab table or are
	// blank; every other asset is a blank placeholder named after the path's last segment.
	public static class Resources
	{
		internal static readonly Dictionary<string, Action<GameObject>> prefabs = new Dictionary<string, Action<GameObject>>();
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] extensions = { ".txt", ".bytes", ".csv", ".json", ".xml", ".html", ".htm", ".yaml" };

		internal static void clear() { prefabs.Clear(); foreach (Object o in cache.Values) Runtime.destroyNow(o); cache.Clear(); }
		static string last(string path) { int i = path.LastIndexOf('/'); return i < 0 ? path : path.Substring(i + 1); }

		/// <summary>
		/// A path with no text file and no prefab gives a blank prefab here, unlike Unity, which
		/// returns null for a missing asset.
		/// </summary>
		public static Object Load(string path) => prefabs.ContainsKey(path) ? prefab(path) : (Object)text(path) ?? prefab(path);
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type type)
		{
			if (type == typeof(Object)) return Load(path);
			if (type == typeof(GameObject)) return prefab(path);
			if (type == typeof(TextAsset)) return text(path);
			if (typeof(Component).IsAssignableFrom(type)) return prefab(path).GetComponent(type);
			Object o;
			string key = type.FullName + ":" + path;
			// Other concrete asset types get a blank placeholder named after the last path
			// segment, where Unity would return null for a missing asset.
			if (!cache.TryGetValue(key, out o) || o.destroyed) cache[key] = o = placeholder(type, last(path));
			return o;
		}
		public static T[] LoadAll<T>(string path) where T : Object
		{
			if (typeof(T) == typeof(TextAsset) || typeof(T) == typeof(GameObject)) { T one = Load<T>(path); return one == null ? new T[0] : new[] { one }; }
			// Gives four assets named path_0 to path_3 here, unlike Unity, which loads what is
			// under the folder.
			var a = new T[4];
			for (int i = 0; i < a.Length; i++) a[i] = Load<T>(path + "_" + i);
			return a;
		}

		static TextAsset text(string path)
		{
			foreach (string root in EngineHost.resourceRoots)
				foreach (string ext in extensions) {
					string f = Path.Combine(root, path + ext);
					if (File.Exists(f)) return new TextAsset(File.ReadAllBytes(f)) { name = last(path) };
				}
			return null;
		}

		static GameObject prefab(string path)
		{
			Object o;
			if (cache.TryGetValue("prefab:" + path, out o) && !o.destroyed) return (GameObject)o;
			Action<GameObject> build;
			prefabs.TryGetValue(path, out build);
			GameObject g = blankPrefab(last(path));
			cache["prefab:" + path] = g;
			if (build != null) Runtime.build(() => build(g));
			return g;
		}

		// A root object kept outside every scene: its components get no messages.
		internal static GameObject blankPrefab(string name)
		{
			var g = new GameObject(name);
			g.AddComponent<RectTransform>();
			g.prefab = true;
			Runtime.roots.Remove(g);
			return g;
		}

		internal static Object placeholder(Type type, string name)
		{
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
			var o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}
	}
}
