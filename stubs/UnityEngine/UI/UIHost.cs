// Host-facing input for the UI stand-in: what Unity's input module does when a user taps, holds, types or
// chooses on a UI element. The host program and tests call it; the game never does.
// A tap goes as in Unity: pointer-down to the first object (the element or a parent) handling it, then
// pointer-up to that object and a click when it also handles clicks. Buttons and toggles answer clicks,
// EventTrigger entries and the project's pointer handlers get their calls; a handler's exception is logged.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public static class UIHost
	{
		private static GameObject pressedOn;
		private static GameObject pressTarget;
		private static PointerEventData pressData;

		// A tap on a UI element. False when it is inactive, under a CanvasGroup blocking raycasts, or nothing
		// there takes taps (no handler, or only controls that are not interactable).
		public static bool click(GameObject go)
		{
			bool handled = press(go);
			if (pressTarget != null)
				release(go);
			return handled;
		}

		// The finger goes down on the element (the first half of a tap, or the start of a hold); null: a press
		// over no UI element, which only takes the selection away.
		public static bool press(GameObject go)
		{
			pressedOn = null;
			pressTarget = null;
			EventSystem es = EventSystem.current;
			// As in Unity, a press moves the selection away unless it lands on the selected control.
			GameObject over = reachable(go) ? go : null;
			if (Dispatch.target<ISelectHandler>(over) != es.currentSelectedGameObject)
				es.SetSelectedGameObject(null);
			if (over == null)
				return false;
			pressData = new PointerEventData(es);
			GameObject target = Dispatch.target<IPointerDownHandler>(go) ?? Dispatch.target<IPointerClickHandler>(go);
			if (target == null)
				return false;
			bool takes = takesTaps(target);
			PointerEventData data = pressData;
			Dispatch.execute<IPointerDownHandler>(target, h => h.OnPointerDown(data));
			pressedOn = go;
			pressTarget = target;
			return takes;
		}

		// The finger lifts from the element pressed last: pointer-up, and a click if it is still there.
		public static bool release(GameObject go)
		{
			GameObject target = pressTarget;
			PointerEventData data = pressData;
			bool same = pressedOn != null && pressedOn == go;
			pressedOn = null;
			pressTarget = null;
			if (target == null)
				return false;
			Dispatch.execute<IPointerUpHandler>(target, h => h.OnPointerUp(data));
			if (same && reachable(go) && Dispatch.target<IPointerClickHandler>(go) == target)
				Dispatch.execute<IPointerClickHandler>(target, h => h.OnPointerClick(data));
			return true;
		}

		// Typing into an InputField: its text is replaced character by character (validator, limit,
		// onValueChanged each), then editing ends (onEndEdit).
		public static bool type(GameObject go, string text)
		{
			InputField field = control<InputField>(go);
			if (field == null)
				return false;
			field.Select();
			field.typeText(text ?? "");
			return true;
		}

		// Picking an entry of a Dropdown, or a Slider position.
		public static bool choose(GameObject go, int index)
		{
			Dropdown dropdown = control<Dropdown>(go);
			if (dropdown != null) {
				dropdown.value = index;
				return true;
			}
			return slide(go, index);
		}

		public static bool slide(GameObject go, float value)
		{
			Slider slider = control<Slider>(go);
			if (slider == null)
				return false;
			slider.value = value;
			return true;
		}

		// An interactable control of type T on go that a user can reach.
		private static T control<T>(GameObject go) where T : Selectable
		{
			if (!reachable(go))
				return null;
			foreach (T c in Dispatch.handlers<T>(go))
				if (c.IsInteractable())
					return c;
			return null;
		}

		// Active, and no CanvasGroup on it or above it stops raycasts.
		private static bool reachable(GameObject go)
		{
			if (go == null || !go.activeInHierarchy)
				return false;
			for (Transform t = go.transform; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
					if (g.enabled && !g.blocksRaycasts)
						return false;
			return true;
		}

		// Whether the handlers of the pressed object do something with a tap: any handler other than a control,
		// or a control that is interactable.
		private static bool takesTaps(GameObject target)
		{
			foreach (Component c in Dispatch.handlers<IEventSystemHandler>(target)) {
				Selectable s = c as Selectable;
				if (s == null || s.IsInteractable())
					return true;
			}
			return false;
		}
	}
}
