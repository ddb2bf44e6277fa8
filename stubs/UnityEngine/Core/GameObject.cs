// Stand-in for the Unity engine (UnityEngine): GameObject with its components, active state and lookups.
// GetComponent of an engine component adds it when absent (as if the scene held it).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal Transform tr;
		internal bool active = true, prefab, dontDestroy;
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Runtime.addGameObject(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform => tr;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (tr.parentT == null || tr.parentT.go.activeInHierarchy);
		public void SetActive(bool value) => Runtime.setActive(this, value);

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) => Runtime.addComponent(this, type);

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type)
		{
			foreach (Component c in comps) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return Runtime.autoAdds(type) ? AddComponent(type) : null;
		}
		public T[] GetComponents<T>() { var l = new List<T>(); collect(l, false, true); return l.ToArray(); }
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var l = new List<T>(); collect(l, true, includeInactive);
			// When nothing matches below, this falls back to GetComponent, which can return a
			// component of this inactive object or add an engine component; Unity returns null
			// instead.
			return l.Count > 0 ? l[0] : GetComponent<T>();
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); collect(l, true, includeInactive); return l.ToArray(); }
		public T GetComponentInParent<T>()
		{
			for (Transform t = tr; t != null; t = t.parentT)
				foreach (Component c in t.go.comps) if (!c.destroyed && c is T r) return r;
			return default(T);
		}

		void collect<T>(List<T> into, bool children, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in comps) if (!c.destroyed && c is T r) into.Add(r);
			if (children) foreach (Transform ch in tr.kids.ToArray()) ch.go.collect(into, true, includeInactive);
		}

		// "Root" or "Root/Child/...": an existing root object first, then through its children (created when missing).
		public static GameObject Find(string name)
		{
			string path = name.TrimStart('/');
			int i = path.IndexOf('/');
			string first = i < 0 ? path : path.Substring(0, i), rest = i < 0 ? "" : path.Substring(i + 1);
			GameObject root = null;
			foreach (GameObject r in Runtime.sceneRoots()) if (r.name == first && r.active) { root = r; break; }
			if (root == null && !name.StartsWith("/"))
				foreach (GameObject g in Runtime.sceneObjects()) if (g.name == first && g.activeInHierarchy) { root = g; break; }
			return root == null ? null : root.tr.Find(rest).go;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var l = new List<GameObject>();
			// A tag that was never defined gives an empty array in this stub, unlike Unity, which
			// throws for an undefined tag.
			foreach (GameObject g in Runtime.sceneObjects()) if (g.tag == tag && g.activeInHierarchy) l.Add(g);
			return l.ToArray();
		}
	}
}
