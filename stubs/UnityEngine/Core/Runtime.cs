// Stand-in for the Unity engine (UnityEngine): the player loop. Object registry, active state and MonoBehaviour
// messages (by reflection), coroutines, Invoke, deferred Destroy, Instantiate as a deep copy, scene loading through
// the host's scene table, and the filling of a component's serialized fields the way a scene would hold them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal sealed class InvokeEntry { internal MonoBehaviour target; internal string method; internal float time; }

	internal static class Runtime
	{
		internal static readonly Assembly engine = typeof(Object).Assembly;
		internal static GameObject constructing;
		internal static List<GameObject> roots = new List<GameObject>();
		internal static List<Component> all = new List<Component>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<InvokeEntry> invokes = new List<InvokeEntry>();
		static List<Component> pending = new List<Component>();
		static List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
		static int buildDepth;
		internal static int frameCount;
		internal static bool inFrame;

		// ---------- registry ----------
		internal static void addGameObject(GameObject g)
		{
			g.tr = (Transform)create(g, typeof(Transform));
			g.comps.Add(g.tr);
			roots.Add(g);
		}

		static Component create(GameObject g, Type type)
		{
			GameObject saved = constructing;
			constructing = g;
			try { return (Component)Activator.CreateInstance(type, true); }
			catch (TargetInvocationException e) { throw e.InnerException; }
			finally { constructing = saved; }
		}

		internal static Component addComponent(GameObject g, Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) {
				Debug.LogError("AddComponent: " + type.Name + " is not a component that can be added");
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (type.IsInstanceOfType(g.tr) || type != typeof(RectTransform)) return g.tr;
				Transform old = g.tr, rt = (Transform)create(g, type);      // replaces the plain Transform
				rt.copyLocal(old);
				rt.parentT = old.parentT;
				if (old.parentT != null) old.parentT.kids[old.parentT.kids.IndexOf(old)] = rt;
				foreach (Transform k in old.kids) { rt.kids.Add(k); k.parentT = rt; }
				g.comps[0] = g.tr = rt;
				old.destroyed = true;
				return rt;
			}
			Component c = create(g, type);
			g.comps.Add(c);
			all.Add(c);
			if (buildDepth > 0) { c.pendingWake = true; pending.Add(c); }
			else { fill(c); wake(c); }
			return c;
		}

		// GetComponent adds an absent engine component (one declared in this stand-in that is not a base type).
		internal static bool autoAdds(Type t) => t.Assembly == engine && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract
			&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Component) && t.Name != "Selectable";

		internal static bool inScene(GameObject g) { Transform t = g.tr; while (t.parentT != null) t = t.parentT; return !t.go.prefab && !t.go.destroyed; }
		internal static bool live(GameObject g) => g != null && !g.destroyed && g.activeInHierarchy && inScene(g);

		internal static IEnumerable<GameObject> sceneRoots() { foreach (GameObject g in roots.ToArray()) if (!g.prefab && !g.destroyed) yield return g; }
		internal static IEnumerable<GameObject> sceneObjects()
		{
			var stack = new Stack<Transform>();
			var list = new List<GameObject>(sceneRoots());
			for (int i = list.Count - 1; i >= 0; i--) stack.Push(list[i].tr);
			while (stack.Count > 0) {
				Transform t = stack.Pop();
				yield return t.go;
				for (int i = t.kids.Count - 1; i >= 0; i--) stack.Push(t.kids[i]);
			}
		}
		internal static List<Object> findObjects(Type type)
		{
			var l = new List<Object>();
			foreach (Component c in all) if (!c.destroyed && type.IsInstanceOfType(c) && live(c.go)) l.Add(c);
			return l;
		}

		// ---------- build contexts (scene builds, prefab builds, Instantiate): messages wait until the end ----------
		internal static void build(Action action)
		{
			buildDepth++;
			try { action(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { buildDepth--; }
			flush();
		}

		static void flush()
		{
			if (buildDepth > 0) return;
			while (pending.Count > 0) {
				List<Component> list = pending;
				pending = new List<Component>();
				foreach (Component c in list) if (!c.destroyed) safe(() => fill(c));
				foreach (Component c in list) { c.pendingWake = false; wake(c); }
			}
		}

		static void wake(Component c)
		{
			if (c.destroyed || !live(c.go)) return;
			if (!c.awoken) { c.awoken = true; send(c, "Awake"); }
			if (!c.destroyed && c is Behaviour b && b.enabled && !c.enabledCalled && live(c.go)) { c.enabledCalled = true; send(c, "OnEnable"); }
		}

		// ---------- active state ----------
		internal static void setActive(GameObject g, bool value)
		{
			if (g.active == value) return;
			bool before = live(g);
			g.active = value;
			changed(g, before);
		}

		static void changed(GameObject g, bool before)
		{
			bool after = live(g);
			if (before == after) return;
			if (after) activate(g); else deactivate(g);
		}

		static void activate(GameObject g)
		{
			foreach (Component c in g.comps.ToArray()) if (!c.pendingWake) wake(c);
			foreach (Transform k in g.tr.kids.ToArray()) if (k.go.active && !k.go.destroyed) activate(k.go);
		}

		static void deactivate(GameObject g)
		{
			foreach (Component c in g.comps.ToArray()) {
				if (c.enabledCalled) { c.enabledCalled = false; send(c, "OnDisable"); }
				if (c is MonoBehaviour mb) stopCoroutines(mb, x => true);
			}
			foreach (Transform k in g.tr.kids.ToArray()) if (k.go.active) deactivate(k.go);
		}

		internal static void enabledChanged(Behaviour b)
		{
			if (b.pendingWake || !b.awoken || b.destroyed || !live(b.go)) return;
			if (b.enabled && !b.enabledCalled) { b.enabledCalled = true; send(b, "OnEnable"); }
			else if (!b.enabled && b.enabledCalled) { b.enabledCalled = false; send(b, "OnDisable"); }
		}

		internal static void setParent(Transform t, Transform p, bool worldStays)
		{
			if (p == t.parentT) return;
			if (p != null && p.IsChildOf(t)) { Debug.LogError("SetParent: a transform cannot be its own ancestor"); return; }
			bool before = live(t.go);
			Vector3 wp = t.position, ws = t.lossyScale;
			Quaternion wr = t.rotation;
			if (t.parentT != null) t.parentT.kids.Remove(t); else roots.Remove(t.go);
			t.parentT = p;
			if (p != null) p.kids.Add(t); else roots.Add(t.go);
			if (worldStays) t.setWorld(wp, wr, ws);
			changed(t.go, before);
		}

		internal static void dontDestroy(Object o)
		{
			GameObject g = o as GameObject ?? (o as Component)?.go;
			// This stub marks the root of the hierarchy, so a call on a child keeps that child's
			// whole tree across loads. Unity applies DontDestroyOnLoad only to root objects and
			// warns when it is given a child.
			if (g != null) g.tr.root.go.dontDestroy = true;
		}

		// ---------- messages ----------
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Type[] noArgs = new Type[0];

		internal static MethodInfo method(Type type, string name, Type[] args)
		{
			var key = (type, name, args.Length);
			MethodInfo m;
			lock (methods) {
				if (methods.TryGetValue(key, out m)) return m;
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
				methods[key] = m;
			}
			return m;
		}

		internal static void send(Component c, string name, params object[] args)
		{
			if (!(c is MonoBehaviour)) return;
			MethodInfo m = method(c.GetType(), name, args.Length == 0 ? noArgs : Array.ConvertAll(args, a => a.GetType()));
			if (m != null) call(c, m, args);
		}

		internal static void call(object target, MethodInfo m, object[] args)
		{
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
		}

		static void safe(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

		static void broadcast(string name, params object[] args)
		{
			foreach (Component c in all.ToArray()) if (!c.destroyed && c.awoken && live(c.go)) send(c, name, args);
		}

		// ---------- coroutines and Invoke ----------
		internal static Coroutine startCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!live(mb.go)) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = mb, routine = routine };
			coroutines.Add(co);
			step(co);
			return co;
		}

		static void step(Coroutine co)
		{
			try {
				if (!co.routine.MoveNext()) { co.done = true; return; }
			} catch (Exception e) { co.done = true; Debug.LogException(e); return; }
			object y = co.routine.Current;
			co.waitFor = y;
			co.yieldFrame = frameCount;
			if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
			else if (y is IEnumerator e && !(y is CustomYieldInstruction)) co.waitFor = startCoroutine(co.owner, e);
		}

		static bool ready(Coroutine co)
		{
			switch (co.waitFor) {
				case WaitForSeconds w: return Time.time >= co.resumeTime;
				case Coroutine c: return c.done;
				case AsyncOperation a: return a.isDone;
				case CustomYieldInstruction y: return !y.keepWaiting;
				default: return frameCount > co.yieldFrame;
			}
		}

		internal static void stopCoroutines(MonoBehaviour mb, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in coroutines) if (c.owner == mb && !c.done && which(c)) c.done = true;
		}

		internal static void invoke(MonoBehaviour mb, string name, float time) =>
			invokes.Add(new InvokeEntry { target = mb, method = name, time = Time.time + time });

		// ---------- destroy ----------
		internal static void destroyLater(Object o, float t)
		{
			if (ReferenceEquals(o, null) || o.destroyed) return;
			toDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + t));
		}

		internal static void destroyNow(Object o)
		{
			if (ReferenceEquals(o, null) || o.destroyed) return;
			if (o is GameObject g) {
				destroyTree(g, live(g));
				if (g.tr.parentT != null) g.tr.parentT.kids.Remove(g.tr); else roots.Remove(g);
			} else if (o is Transform) {
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			} else if (o is Component c) {
				destroyComponent(c, live(c.go));
				c.go.comps.Remove(c);
			} else o.destroyed = true;
		}

		static void destroyTree(GameObject g, bool wasLive)
		{
			foreach (Component c in g.comps.ToArray()) destroyComponent(c, wasLive);
			foreach (Transform k in g.tr.kids.ToArray()) destroyTree(k.go, wasLive && k.go.active);
			g.destroyed = true;
		}

		static void destroyComponent(Component c, bool wasLive)
		{
			if (c.destroyed) return;
			if (c.enabledCalled) { c.enabledCalled = false; send(c, "OnDisable"); }
			if (c.awoken) send(c, "OnDestroy");
			c.destroyed = true;
			if (c is MonoBehaviour mb) { stopCoroutines(mb, x => true); invokes.RemoveAll(i => i.target == mb); }
		}

		// ---------- serialized fields as a scene would hold them ----------
		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		// Serialized fields: all instance fields of engine types (but [NonSerialized]); of project types the public or
		// [SerializeField] ones that are neither [NonSerialized] nor readonly. Delegates are never serialized.
		static List<FieldInfo> serialized(Type type)
		{
			List<FieldInfo> l;
			if (fieldCache.TryGetValue(type, out l)) return l;
			l = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (t.Assembly == engine || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) l.Add(f);
				}
			return fieldCache[type] = l;
		}

		static bool isEngineObject(Type t) => typeof(Object).IsAssignableFrom(t) && t.Assembly == engine;
		static Type listOf(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		/// <summary>
		/// Unity leaves an unassigned reference field null. This stub fills each null engine-object
		/// field, and each null entry of such a list or array, with one of these: a descendant of
		/// that name, the first Camera, Canvas or EventSystem found, the result of Transform.Find,
		/// or a placeholder.
		/// </summary>
		static void fill(Component c)
		{
			if (c.GetType().Assembly == engine) return;
			foreach (FieldInfo f in serialized(c.GetType())) {
				Type ft = f.FieldType, et = ft.IsArray ? ft.GetElementType() : listOf(ft);
				object v = f.GetValue(c);
				if (et != null) {
					if (!isEngineObject(et)) continue;
					if (v == null) f.SetValue(c, ft.IsArray ? (object)Array.CreateInstance(et, 0) : Activator.CreateInstance(ft));
					else if (v is IList items)
						for (int i = 0; i < items.Count; i++) if (ReferenceEquals(items[i], null)) items[i] = fillValue(c, f.Name + " " + i, et);
				} else if (isEngineObject(ft) && ReferenceEquals(v, null)) f.SetValue(c, fillValue(c, f.Name, ft));
			}
		}

		static Transform descendant(Transform t, string name)
		{
			var queue = new Queue<Transform>(t.kids);
			while (queue.Count > 0) {
				Transform k = queue.Dequeue();
				if (string.Equals(k.go.name, name, StringComparison.OrdinalIgnoreCase)) return k;
				foreach (Transform kk in k.kids) queue.Enqueue(kk);
			}
			return null;
		}

		static Object fillValue(Component c, string name, Type ft)
		{
			if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) {
				Transform d = descendant(c.go.tr, name);
				bool single = ft.Name == "Camera" || ft.Name == "Canvas" || ft.Name == "EventSystem";
				if (d == null && single && inScene(c.go)) { List<Object> found = findObjects(ft); if (found.Count > 0) return found[0]; }
				if (d == null) d = c.go.tr.Find(name);
				if (ft == typeof(GameObject)) return d.go;
				return d.go.GetComponent(ft) ?? (ft.IsAbstract ? null : d.go.AddComponent(ft));
			}
			if (ft == typeof(Object)) return Resources.blankPrefab(name);
			return Resources.placeholder(ft, name);
		}

		// ---------- Instantiate: a deep copy of the hierarchy, serialized fields copied and remapped ----------
		static readonly object skip = new object();

		internal static Object instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.go;
			var map = new Dictionary<Object, Object>();
			if (src == null) {
				object copy = cloneObject(original, map, 0);
				((Object)copy).name = original.name + "(Clone)";
				return (Object)copy;
			}
			GameObject g = null;
			build(() => {
				g = cloneTree(src, null, map);
				foreach (KeyValuePair<Object, Object> p in new List<KeyValuePair<Object, Object>>(map)) {
					if (p.Key is Behaviour sb) ((Behaviour)p.Value).isEnabled = sb.enabled;
					if (p.Key is Component) copyFields(p.Key, p.Value, map);
				}
				g.name = src.name + "(Clone)";
				if (parent != null) g.tr.SetParent(parent, false);
				if (pos != null) { g.tr.position = pos.Value; g.tr.rotation = rot.Value; }
				else if (parent == null || worldStays) g.tr.setWorld(src.tr.position, src.tr.rotation, parent == null ? g.tr.localScale : src.tr.lossyScale);
			});
			return original is Component ? map[original] : g;
		}

		static GameObject cloneTree(GameObject src, GameObject parent, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, active = src.active };
			if (src.tr is RectTransform) addComponent(g, typeof(RectTransform));
			g.tr.copyLocal(src.tr);
			map[src] = g; map[src.tr] = g.tr;
			if (parent != null) { roots.Remove(g); g.tr.parentT = parent.tr; parent.tr.kids.Add(g.tr); }
			foreach (Component c in src.comps.ToArray())
				if (!(c is Transform) && !c.destroyed) map[c] = addComponent(g, c.GetType());
			foreach (Transform k in src.tr.kids.ToArray()) if (!k.go.destroyed) cloneTree(k.go, g, map);
			return g;
		}

		static void copyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in serialized(from.GetType())) {
				object v = copyValue(f.GetValue(from), map, 0);
				if (v != skip) f.SetValue(to, v);
			}
		}

		static object copyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (v is Delegate || depth > 8) return skip;
			if (v is Array a) {
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { object e = copyValue(a.GetValue(i), map, depth + 1); if (e != skip) n.SetValue(e, i); }
				return n;
			}
			if (listOf(t) != null) {
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v) { object e = copyValue(item, map, depth + 1); n.Add(e == skip ? null : e); }
				return n;
			}
			if (t.Assembly == engine || (t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false)))
				return cloneObject(v, map, depth + 1);
			return skip;
		}

		static object cloneObject(object v, Dictionary<Object, Object> map, int depth)
		{
			Type t = v.GetType();
			object n;
			try { n = Activator.CreateInstance(t, true); } catch (MissingMethodException) { n = FormatterServices.GetUninitializedObject(t); }
			foreach (FieldInfo f in serialized(t)) {
				object c = copyValue(f.GetValue(v), map, depth);
				if (c != skip) f.SetValue(n, c);
			}
			return n;
		}

		// ---------- scenes ----------
		internal sealed class SceneEntry { internal int index; internal string name; internal Action build; }
		internal static readonly Dictionary<int, SceneEntry> scenes = new Dictionary<int, SceneEntry>();
		internal static Scene activeScene = new Scene(-1);
		internal static int pendingLoad = -1;
		internal static List<AsyncOperation> asyncLoads = new List<AsyncOperation>();

		internal static bool loading;
		internal static void loadSceneNow(int index)
		{
			if (loading) { pendingLoad = index; return; }      // a load asked for while one runs: at the next frame
			loading = true;
			try { loadScene(index); } finally { loading = false; }
		}
		static void loadScene(int index)
		{
			SceneEntry s;
			if (!scenes.TryGetValue(index, out s)) { Debug.LogError("Scene with build index " + index + " couldn't be loaded: it is not in the scene table"); return; }
			foreach (GameObject g in roots.ToArray()) if (!g.dontDestroy && !g.prefab) destroyNow(g);
			activeScene = new Scene(index);
			build(s.build);
		}

		static void sceneLoads()
		{
			if (pendingLoad >= 0) { int i = pendingLoad; pendingLoad = -1; loadSceneNow(i); }
			foreach (AsyncOperation op in asyncLoads.ToArray()) {
				if (op.requestFrame >= frameCount) continue;
				if (op.progress < 0.9f) op.progress = 0.9f;
				else { asyncLoads.Remove(op); loadSceneNow(op.buildIndex); op.progress = 1; op.isDone = true; }
			}
		}

		// ---------- the frame ----------
		internal static void frame()
		{
			Debug.mainThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
			inFrame = true;
			try {
				frameCount++;
				Time.advance();
				Input.advance();
				sceneLoads();
				Debug.deliver();
				Component[] snapshot = all.ToArray();
				foreach (Component c in snapshot)
					if (c is MonoBehaviour && !c.started && c.awoken && c.enabledCalled && !c.destroyed) { c.started = true; send(c, "Start"); }
				dispatch(snapshot, "Update");
				foreach (InvokeEntry i in invokes.ToArray()) {
					if (Time.time < i.time || !invokes.Contains(i)) continue;
					invokes.Remove(i);
					MethodInfo m = method(i.target.GetType(), i.method, noArgs);
					if (m == null) Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called.");
					else call(i.target, m, null);
				}
				foreach (Coroutine co in coroutines.ToArray()) if (!co.done && ready(co)) step(co);
				coroutines.RemoveAll(co => co.done);
				dispatch(all.ToArray(), "LateUpdate");
				// This stub sends OnGUI to each script once per frame. Unity sends it at least
				// twice per frame, for a layout event and a repaint event, plus once more for each
				// input event.
				dispatch(all.ToArray(), "OnGUI");
				for (int pass = 0; pass < 10; pass++) {
					var due = toDestroy.FindAll(p => p.Value <= Time.time);
					if (due.Count == 0) break;
					toDestroy.RemoveAll(p => p.Value <= Time.time);
					foreach (var p in due) destroyNow(p.Key);
				}
				all.RemoveAll(c => c.destroyed);
				Debug.deliver();
			} finally { inFrame = false; }
		}

		static readonly Dictionary<string, Dictionary<Type, MethodInfo>> perMessage = new Dictionary<string, Dictionary<Type, MethodInfo>>();
		static void dispatch(Component[] list, string name)
		{
			Dictionary<Type, MethodInfo> cache;
			if (!perMessage.TryGetValue(name, out cache)) perMessage[name] = cache = new Dictionary<Type, MethodInfo>();
			foreach (Component c in list) {
				if (!c.started || !c.enabledCalled || c.destroyed) continue;
				Type t = c.GetType();
				MethodInfo m;
				if (!cache.TryGetValue(t, out m)) cache[t] = m = method(t, name, noArgs);
				if (m != null) call(c, m, null);
			}
		}

		internal static void pause(bool paused)
		{
			broadcast("OnApplicationFocus", !paused);
			broadcast("OnApplicationPause", paused);
		}

		internal static void quit()
		{
			broadcast("OnApplicationQuit");
			foreach (GameObject g in roots.ToArray()) destroyNow(g);
		}

		internal static void reset()
		{
			foreach (GameObject g in roots.ToArray()) safe(() => destroyNow(g));
			roots.Clear(); all.Clear(); coroutines.Clear(); invokes.Clear(); pending.Clear(); toDestroy.Clear(); asyncLoads.Clear();
			scenes.Clear(); Resources.clear();
			buildDepth = 0; frameCount = 0; pendingLoad = -1; loading = false;
			activeScene = new Scene(-1);
			Time.reset(); Input.reset(); Debug.reset();
		}
	}

	public static class EngineHost
	{
		static string dataPath;
		public static string persistentDataPath {
			get { return dataPath; }
			set { dataPath = value; if (value != null) System.IO.Directory.CreateDirectory(value); }
		}
		public static List<string> resourceRoots = new List<string>();
		public static bool printLog = true;

		public static void registerScene(int buildIndex, string name, Action build) =>
			Runtime.scenes[buildIndex] = new Runtime.SceneEntry { index = buildIndex, name = name, build = build };
		public static void registerPrefab(string path, Action<GameObject> build) => Resources.prefabs[path] = build;
		public static void loadScene(int buildIndex)
		{
			if (!Runtime.inFrame) Debug.mainThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
			if (Runtime.inFrame) Runtime.pendingLoad = buildIndex; else Runtime.loadSceneNow(buildIndex);
		}
		public static void frame() => Runtime.frame();
		public static void run(float seconds)
		{
			var w = System.Diagnostics.Stopwatch.StartNew();
			do { frame(); System.Threading.Thread.Sleep(16); } while (w.Elapsed.TotalSeconds < seconds);
		}
		// "Root/Child/Sub" among the loaded scenes' objects (inactive ones too); never creates. Where siblings share a
		// name, the first path whose object is active wins (what a user sees), else the first path; "Name#2" is the
		// second sibling of that name.
		public static GameObject find(string path)
		{
			string[] parts = path.Trim('/').Split('/');
			GameObject first = null;
			foreach (GameObject r in Runtime.sceneRoots()) {
				if (r.name != parts[0]) continue;
				GameObject g = find(r.tr, parts, 1, ref first);
				if (g != null) return g;
			}
			return first;
		}
		static GameObject find(Transform t, string[] parts, int i, ref GameObject first)
		{
			if (i == parts.Length) {
				if (first == null) first = t.go;
				return t.go.activeInHierarchy ? t.go : null;
			}
			string name = parts[i];
			int hash = name.LastIndexOf('#'), nth;
			if (hash <= 0 || !int.TryParse(name.Substring(hash + 1), out nth) || t.kids.Exists(k => k.go.name == name))
				nth = 0;
			else
				name = name.Substring(0, hash);
			int seen = 0;
			foreach (Transform k in t.kids.ToArray()) {
				if (k.go.name != name || k.go.destroyed || (nth > 0 && ++seen != nth)) continue;
				GameObject g = find(k, parts, i + 1, ref first);
				if (g != null || nth > 0) return g;
			}
			return null;
		}
		public static IEnumerable<GameObject> roots() => new List<GameObject>(Runtime.sceneRoots());
		public static void setPointer(Vector3 screenPosition, bool down) => Input.queue(screenPosition, down);
		public static void pause(bool paused) => Runtime.pause(paused);
		public static void quit() => Runtime.quit();
		public static void reset() => Runtime.reset();
	}
}
