// Stand-in for the interactive controls of UnityEngine.UI (Selectable, Button, Toggle, ToggleGroup, InputField,
// Dropdown, Slider): their state and events behave as in Unity; UIHost drives them as a user's taps would.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler
	{
		// Not switched off by a CanvasGroup above it.
		public virtual bool IsInteractable()
		{
			for (Transform t = transform; t != null; t = t.parent)
				foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
					if (g.enabled && !g.interactable)
						return false;
			return true;
		}

		public virtual void Select()
		{
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (IsInteractable())
				Select();
		}

		public virtual void OnSelect(BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[NonSerialized] private ButtonClickedEvent m_OnClick;

		public ButtonClickedEvent onClick {
			get { return m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
				onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[NonSerialized] private ToggleEvent m_OnValueChanged;
		private ToggleGroup m_Group;
		private bool m_IsOn;

		public ToggleEvent onValueChanged {
			get { return m_OnValueChanged ?? (m_OnValueChanged = new ToggleEvent()); }
		}

		public ToggleGroup group {
			set {
				if (m_Group != null)
					m_Group.unregister(this);
				m_Group = value;
				if (m_Group != null && IsActive()) {
					m_Group.register(this);
					if (m_IsOn)
						m_Group.notifyOn(this);
				}
			}
		}

		// Setting fires onValueChanged when the value changes; turning one on turns the others of its group off.
		// The last one on in a group that cannot be all off stays on.
		public bool isOn {
			get { return m_IsOn; }
			set {
				if (m_IsOn == value)
					return;
				if (!value && m_Group != null && IsActive() && !m_Group.allowSwitchOff && !m_Group.anyOtherOn(this))
					return;
				m_IsOn = value;
				if (m_IsOn && m_Group != null && IsActive())
					m_Group.notifyOn(this);
				onValueChanged.Invoke(m_IsOn);
			}
		}

		private void OnEnable() { if (m_Group != null) m_Group.register(this); }
		private void OnDisable() { if (m_Group != null) m_Group.unregister(this); }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
				isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff;
		[NonSerialized] private List<Toggle> toggles;

		private List<Toggle> members {
			get {
				if (toggles == null)
					toggles = new List<Toggle>();
				toggles.RemoveAll(t => t == null);
				return toggles;
			}
		}

		internal void register(Toggle t) { if (!members.Contains(t)) members.Add(t); }
		internal void unregister(Toggle t) { members.Remove(t); }
		internal bool anyOtherOn(Toggle t) { return members.Exists(o => o != t && o.isOn); }

		internal void notifyOn(Toggle on)
		{
			foreach (Toggle t in members.ToArray())
				if (t != on && t.isOn)
					t.isOn = false;
		}
	}

	public class InputField : Selectable
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		private string m_Text = "";
		public int characterLimit;
		[NonSerialized] public OnValidateInput onValidateInput;
		[NonSerialized] private OnChangeEvent m_OnValueChanged;
		[NonSerialized] private SubmitEvent m_OnEndEdit;

		public OnChangeEvent onValueChanged {
			get { return m_OnValueChanged ?? (m_OnValueChanged = new OnChangeEvent()); }
		}

		public SubmitEvent onEndEdit {
			get { return m_OnEndEdit ?? (m_OnEndEdit = new SubmitEvent()); }
		}

		// Setting the text passes it through the validator and the character limit, then fires onValueChanged.
		public string text {
			get { return m_Text; }
			set {
				value = (value ?? "").Replace("\0", "");
				if (value == m_Text)
					return;
				string t = "";
				int count = characterLimit > 0 ? Math.Min(characterLimit, value.Length) : value.Length;
				if (onValidateInput == null)
					t = value.Substring(0, count);
				else
					for (int i = 0; i < count; i++) {
						char c = onValidateInput(t, t.Length, value[i]);
						if (c != '\0')
							t += c;
					}
				m_Text = t;
				onValueChanged.Invoke(m_Text);
			}
		}

		// Opens the on-screen keyboard in Unity; here typing comes from UIHost.type.
		public void ActivateInputField() { }

		// What a user's typing does: each character through the validator and the limit, one change each.
		internal void typeText(string typed)
		{
			if (m_Text.Length > 0) {
				m_Text = "";
				onValueChanged.Invoke(m_Text);
			}
			foreach (char ch in typed) {
				if (characterLimit > 0 && m_Text.Length >= characterLimit)
					break;
				char c = onValidateInput == null ? ch : onValidateInput(m_Text, m_Text.Length, ch);
				if (c == '\0')
					continue;
				m_Text += c;
				onValueChanged.Invoke(m_Text);
			}
			onEndEdit.Invoke(m_Text);
		}
	}

	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text;

			public OptionData(string text) { this.text = text; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[NonSerialized] private List<OptionData> m_Options;
		[NonSerialized] private DropdownEvent m_OnValueChanged;
		private int m_Value;

		public List<OptionData> options {
			get { return m_Options ?? (m_Options = new List<OptionData>()); }
		}

		public DropdownEvent onValueChanged {
			get { return m_OnValueChanged ?? (m_OnValueChanged = new DropdownEvent()); }
		}

		// Clamped to the options; fires onValueChanged when it changes. Without options (the scene's list is not
		// known here) any index is kept.
		public int value {
			get { return m_Value; }
			set {
				int v = options.Count > 0 ? Mathf.Clamp(value, 0, options.Count - 1) : Math.Max(value, 0);
				if (v == m_Value)
					return;
				m_Value = v;
				refreshShownValue();
				onValueChanged.Invoke(m_Value);
			}
		}

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
			refreshShownValue();
		}

		public void AddOptions(List<OptionData> list)
		{
			options.AddRange(list);
			refreshShownValue();
		}

		// The caption (child "Label") shows the chosen option, as the scene's dropdown does.
		private void refreshShownValue()
		{
			if (m_Value < options.Count)
				transform.Find("Label").GetComponent<Text>().text = options[m_Value].text;
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[NonSerialized] private SliderEvent m_OnValueChanged;
		public float minValue = 0;
		public float maxValue = 1;
		public bool wholeNumbers;
		private float m_Value;

		public SliderEvent onValueChanged {
			get { return m_OnValueChanged ?? (m_OnValueChanged = new SliderEvent()); }
		}

		// Clamped to [minValue, maxValue] (rounded with wholeNumbers); fires onValueChanged when it changes.
		public float value {
			get { return m_Value; }
			set {
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers)
					v = Mathf.Round(v);
				if (v == m_Value)
					return;
				m_Value = v;
				onValueChanged.Invoke(m_Value);
			}
		}
	}
}
