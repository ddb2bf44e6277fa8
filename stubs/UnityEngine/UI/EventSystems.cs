// Stand-in for UnityEngine.EventSystems: the event system (selection, no raycast: nothing is found under a
// pointer), pointer event data, the handler interfaces the project implements, and EventTrigger.
// Events reach components as in Unity: only active and enabled components get them, and a pointer event goes
// to the first object, going up from the one tapped, that has a handler for it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public bool dragging;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}

	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		private static EventSystem active;
		private GameObject selected;

		// The scene's event system, or one made when the scene has none (it goes with the scene, as the scene's would).
		public static EventSystem current {
			get {
				if (active == null)
					active = new GameObject("EventSystem").AddComponent<EventSystem>();
				return active;
			}
		}

		private void OnEnable() { active = this; }

		public GameObject currentSelectedGameObject { get { return selected == null ? null : selected; } }

		public void SetSelectedGameObject(GameObject go)
		{
			if (go == selected)
				return;
			GameObject previous = selected;
			selected = go;
			BaseEventData data = new BaseEventData(this);
			Dispatch.execute<IDeselectHandler>(previous, h => h.OnDeselect(data));
			Dispatch.execute<ISelectHandler>(go, h => h.OnSelect(data));
		}

		// No UI raycaster here: nothing is ever under the pointer, so touches go to the world.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}
	}

	public enum EventTriggerType { PointerDown = 2, PointerUp, PointerClick }

	public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[NonSerialized] private List<Entry> entries;

		// The scene's triggers (the project uses press-and-hold triggers): a pointer-down then a pointer-up entry.
		public List<Entry> triggers {
			get {
				if (entries == null)
					entries = new List<Entry> {
						new Entry { eventID = EventTriggerType.PointerDown },
						new Entry { eventID = EventTriggerType.PointerUp } };
				return entries;
			}
		}

		private void fire(EventTriggerType id, BaseEventData data)
		{
			foreach (Entry entry in triggers.ToArray())
				if (entry.eventID == id && entry.callback != null)
					entry.callback.Invoke(data);
		}

		public virtual void OnPointerDown(PointerEventData eventData) { fire(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { fire(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { fire(EventTriggerType.PointerClick, eventData); }
	}

	// Delivery of events to handler components, as Unity's ExecuteEvents does it.
	internal static class Dispatch
	{
		internal static List<T> handlers<T>(GameObject go) where T : class
		{
			List<T> found = new List<T>();
			if (go == null || !go.activeInHierarchy)
				return found;
			foreach (Component c in go.GetComponents<Component>()) {
				T h = c as T;
				Behaviour b = c as Behaviour;
				if (h != null && c != null && (b == null || b.isActiveAndEnabled))
					found.Add(h);
			}
			return found;
		}

		// The object itself or its nearest parent with a handler of T.
		internal static GameObject target<T>(GameObject go) where T : class
		{
			for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
				if (handlers<T>(t.gameObject).Count > 0)
					return t.gameObject;
			return null;
		}

		// Calls every handler of T on go; an exception in one is logged and the others still run.
		internal static bool execute<T>(GameObject go, Action<T> call) where T : class
		{
			List<T> found = handlers<T>(go);
			foreach (T h in found) {
				try {
					call(h);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
			return found.Count > 0;
		}
	}
}
