/*
 * Animates a level number and a fill bar toward an experience value given as level plus fraction.
 * The constructor finds the UI and shows the start value; set starts or retargets an animation,
 * and run must be called repeatedly to advance it, returning whether the animation is still going.
 */
using UnityEngine;
using UnityEngine.UI;


public class PlayerExperience {

	private float value;
	private float uiValue;
	private float deltaTime;
	private float animationSeconds = 1f;
	/// <summary>
	/// Fill bounds: fraction 0.5 gives 0.158 + 0.5 × 0.418 = 0.367.
	/// </summary>
	private float min = 0.158f;
	private float max = 0.576f;
	private float dif;
	private bool changed;

	private Text text;
	private Image image;

	public PlayerExperience(int level, float nextLevelPercentage) {
		this.value = level + nextLevelPercentage;
		this.uiValue = value;
		Transform t = GameObject.Find("Canvas/FrameTop/Experience").transform;
		image = t.Find("Fill").GetComponent<Image>();
		text = t.Find("Level").GetComponent<Text>();
		dif = max - min;
		setValue(value);
	}

	public bool run() {
		if (!changed) {
			return false;
		}
		refreshUI();
		return changed;
	}

	public void set(int level, float nextLevelPercentage) {
		float newValue = level + nextLevelPercentage;
		if (this.value == newValue) {
			return;
		}

		// Mid-animation, the currently shown value becomes the new start so the bar does not jump.
		if (changed) {
			float perc = deltaTime / animationSeconds;
			this.uiValue = lerp(perc);
			deltaTime = 0f;
		} else {
			changed = true;
		}
		this.value = newValue;
		refreshUI();
	}

	private void refreshUI() {
		deltaTime += Time.deltaTime;
		float perc = deltaTime / animationSeconds;
		if (perc < 1f) {
			setValue(lerp(perc));
		} else {
			changed = false;
			deltaTime = 0f;
			uiValue = value;
			setValue(value);
		}
	}

	private float lerp(float perc) {
		return uiValue + (value - uiValue) * perc;
	}

	/// <summary>
	/// Value 3.25 shows "3" and fill 0.158 + 0.25 × 0.418 ≈ 0.2625.
	/// </summary>
	private void setValue(float value) {
		text.text = ((int)value).ToString();
		image.fillAmount = min + ((value % 1f) * dif);
	}

}
