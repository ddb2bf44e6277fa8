// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners only
// (a scene's persistent listeners do not exist here). Listeners added while an event runs
// take effect from the next Invoke, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	// The listener list of one event; not copied by Instantiate (runtime listeners belong to their object).
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] private List<Delegate> calls;

		protected void add(Delegate call) { if (call != null) (calls ?? (calls = new List<Delegate>())).Add(call); }
		public void RemoveAllListeners() { calls = null; }
		protected Delegate[] snapshot() { return calls == null ? new Delegate[0] : calls.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { add(call); }
		public void Invoke() { foreach (UnityAction call in snapshot()) call(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in snapshot()) call(arg0); }
	}
}
