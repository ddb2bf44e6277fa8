using System;
using UnityEngine;
using UnityEngine.UI;

// The quantity keypad: the keys "0".."9" and "Delete" of the key panel build a number in the target text.
public class KeyNumPad {
	private const int MAX_DIGITS = 9;

	private Text target;
	private Action<int> callback;
	private string digits = string.Empty;
	private bool reset = true;

	public KeyNumPad(Transform keyPanel, Text target) {
		this.target = target;
		for (int i = 0; i < 10; i++) {
			string digit = i.ToString();
			keyPanel.Find(digit).GetComponent<Button>().onClick.AddListener(() => onKey(digit));
		}
		keyPanel.Find("Delete").GetComponent<Button>().onClick.AddListener(() => onKey(null));
	}

	public void setCallback(Action<int> callback) {
		this.callback = callback;
	}

	// the next key starts a new number
	public void markToReset() {
		reset = true;
	}

	private void onKey(string digit) {
		if (reset) {
			digits = string.Empty;
			reset = false;
		}
		if (digit == null) {
			digits = digits.Length > 0 ? digits.Substring(0, digits.Length - 1) : digits;
		} else if (digits.Length < MAX_DIGITS) {
			digits = (digits + digit).TrimStart('0');
		}
		int value = digits.Length > 0 ? int.Parse(digits) : 0;
		target.text = NumberUtils.format(value);
		if (callback != null)
			callback(value);
	}
}
