// Stand-in for the Unity engine (UnityEngine): Object ("fake null" after Destroy), Component, Behaviour,
// MonoBehaviour (coroutines, Invoke), the yield instructions and the attributes the game uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		readonly int instanceId = System.Threading.Interlocked.Increment(ref nextId);
		string objName;
		internal bool destroyed;

		public virtual string name { get => objName; set => objName = value; }
		public int GetInstanceID() => instanceId;
		public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";
		public override int GetHashCode() => instanceId;
		public override bool Equals(object o) => ReferenceEquals(this, o) || (o == null && destroyed);

		static bool isNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (isNull(a) && isNull(b));
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !isNull(o);

		public static Object Instantiate(Object original) => Runtime.instantiate(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Runtime.instantiate(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Runtime.instantiate(original, parent, worldPositionStays, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Runtime.instantiate(original, null, false, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Runtime.instantiate(original, parent, false, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Runtime.instantiate(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Runtime.instantiate(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Runtime.instantiate(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Runtime.instantiate(original, null, false, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Runtime.instantiate(original, parent, false, position, rotation);

		public static void Destroy(Object obj) => Runtime.destroyLater(obj, 0);
		public static void Destroy(Object obj, float t) => Runtime.destroyLater(obj, t);
		public static void DestroyImmediate(Object obj) => Runtime.destroyNow(obj);
		public static void DontDestroyOnLoad(Object target) => Runtime.dontDestroy(target);
		public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
		/// <summary>
		/// This stub searches only registered components, so asking for GameObject gives an empty
		/// array. Unity returns the active GameObjects for that type.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type) => Runtime.findObjects(type).ToArray();
	}

	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken, enabledCalled, started, pendingWake;

		protected Component() { go = Runtime.constructing; }
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get => go?.name; set { if (go != null) go.name = value; } }
		public string tag { get => go.tag; set => go.tag = value; }
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;
		public bool enabled {
			get => isEnabled;
			set { if (isEnabled == value) return; isEnabled = value; Runtime.enabledChanged(this); }
		}
		public bool isActiveAndEnabled => isEnabled && go != null && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => Runtime.startCoroutine(this, routine);
		public void StopCoroutine(Coroutine routine) => Runtime.stopCoroutines(this, c => c == routine);
		public void StopCoroutine(IEnumerator routine) => Runtime.stopCoroutines(this, c => c.routine == routine);
		public void Invoke(string methodName, float time) => Runtime.invoke(this, methodName, time);
		public static void print(object message) => Debug.Log(message);
	}

	// ---- coroutines and what they can wait for ----
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object waitFor;          // what the last step yielded
		internal int yieldFrame;
		internal float resumeTime;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal int buildIndex, requestFrame;
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}

	// ---- attributes ----
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
}
