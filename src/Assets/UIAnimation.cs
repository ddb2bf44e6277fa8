/*
 * A tween, driven by repeated calls to run until it returns false. One of the setup methods picks
 * a Kind and stores the target in the shared from/to vectors, where scalar kinds use only x. On
 * the first frame at or past startAfter, begin reads the start values from the object. Each later
 * frame turns elapsed time into progress, and finish snaps to the end state and runs the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// One tween run by AnimationManager every frame. Timed ones go from startAfter to duration seconds after they are
// added (duration is the end time, not the length); fade in/out and scale up/down pulse in steps of stepDuration.
public class UIAnimation {
	/// <summary>
	/// The kind picks the branch taken in run, begin, apply and finish.
	/// </summary>
	private enum Kind { MOVE, FADE, FADE_IN_OUT, SCALE, SCALE_UP_DOWN, ROTATE, VALUE, FILL, SEQUENCE }

	private Kind kind;
	private GameObject go;
	private Action callback;
	private bool active = true;
	private bool started;
	private float elapsed;
	private float duration;
	private float startAfter;
	private int steps;			// 0: until finish()
	private Vector3 from, to;	// move, scale, rotate; x holds alpha, value or fill
	private SpriteRenderer spriteRenderer;
	private Sprite[] sprites;

	public void moveAnimation(GameObject go, float duration, float startAfter, Vector3 posDif) {
		set(Kind.MOVE, go, duration, startAfter);
		// Here to is an offset: begin adds the start position, so a start of (10,0,0) with posDif
		// (5,0,0) ends at (15,0,0).
		to = posDif;
	}

	public void fadeAnimation(GameObject go, float duration, float startAfter, bool fadeIn) {
		set(Kind.FADE, go, duration, startAfter);
		to.x = fadeIn ? 1f : 0f;
		if (fadeIn) {
			// A fade in goes transparent at once, so the object stays hidden during the startAfter
			// wait.
			setAlpha(0f);
		}
	}

	public void fadeInOutAnimation(GameObject go, float stepDuration) {
		set(Kind.FADE_IN_OUT, go, stepDuration, 0);
	}

	public void scaleAnimation(GameObject go, float duration, float startAfter, float endScale) {
		set(Kind.SCALE, go, duration, startAfter);
		to = Vector3.one * endScale;
	}

	public void scaleUpDownAnimation(GameObject go, float stepDuration, int steps, float otherScale) {
		set(Kind.SCALE_UP_DOWN, go, stepDuration, 0);
		this.steps = steps;
		// otherScale multiplies the start scale, so 1.2 grows the object by 20% at the middle of
		// each step.
		to.x = otherScale;
	}

	public void rotateAnimation(GameObject go, float duration, float startAfter, Vector3 rotation) {
		set(Kind.ROTATE, go, duration, startAfter);
		to = rotation;
	}

	public void changeValue(Transform transform, float duration, float startAfter, int endValue) {
		set(Kind.VALUE, transform.gameObject, duration, startAfter);
		to.x = endValue;
	}

	public void changeFill(Transform transform, float duration, float startAfter, float endFill) {
		set(Kind.FILL, transform.gameObject, duration, startAfter);
		to.x = endFill;
	}

	public void imageSequence(SpriteRenderer spriteRenderer, Sprite[] sprites, float stepDuration) {
		set(Kind.SEQUENCE, spriteRenderer.gameObject, stepDuration * sprites.Length, 0);
		this.spriteRenderer = spriteRenderer;
		this.sprites = sprites;
		if (sprites.Length > 0) {
			spriteRenderer.sprite = sprites[0];
		}
	}

	private void set(Kind kind, GameObject go, float duration, float startAfter) {
		this.kind = kind;
		this.go = go;
		this.duration = duration;
		this.startAfter = startAfter;
	}

	// called every frame; false once finished
	public bool run() {
		if (!active) {
			return false;
		}
		if (go == null) {
			active = false;
			return false;
		}
		// elapsed counts from the first run call, so it includes the startAfter wait.
		elapsed += Time.deltaTime;
		if (elapsed < startAfter) {
			return true;
		}
		begin();
		switch (kind) {
		case Kind.FADE_IN_OUT:
			// half goes from 0 to 2 over two steps, so alpha runs 1 to 0 to 1. With a 0.5 s step
			// and 0.75 s elapsed, half is 1.5 and alpha is 0.5. This kind never ends by itself.
			float half = elapsed / Mathf.Max(duration, 0.0001f) % 2f;
			setAlpha(half < 1f ? 1f - half : half - 1f);
			return true;
		case Kind.SCALE_UP_DOWN:
			// A steps value of 0 pulses forever; otherwise it stops after steps times the step
			// length.
			if (steps > 0 && elapsed >= duration * steps) {
				break;
			}
			float pulse = elapsed / Mathf.Max(duration, 0.0001f) % 1f;
			// The weight 1-|2p-1| rises from 0 to 1 and back within a step, so the scale reaches
			// from*otherScale at mid-step.
			go.transform.localScale = from * Mathf.Lerp(1f, to.x, 1f - Mathf.Abs(pulse * 2f - 1f));
			return true;
		case Kind.SEQUENCE:
			if (elapsed >= duration) {
				break;
			}
			// With 8 sprites over 0.8 s and 0.35 s elapsed, the index is 3; Min keeps it inside
			// the array.
			spriteRenderer.sprite = sprites[Mathf.Min(sprites.Length - 1, (int)(elapsed / duration * sprites.Length))];
			return true;
		default:
			// Because duration is the end time, progress is measured from startAfter. With
			// startAfter 1, duration 3 and elapsed 2, p is 0.5. When duration equals startAfter
			// this break comes first, so the division by zero is never reached.
			if (elapsed >= duration) {
				break;
			}
			apply((elapsed - startAfter) / (duration - startAfter));
			return true;
		}
		// The exact end value is set here, since the last frame's progress may stop short of 1.
		finish(true);
		return false;
	}

	// takes the start values when the animation starts moving
	private void begin() {
		if (started) {
			return;
		}
		started = true;
		Transform t = go.transform;
		switch (kind) {
		case Kind.MOVE:
			from = t.localPosition;
			to += from;
			break;
		case Kind.SCALE:
		case Kind.SCALE_UP_DOWN:
			from = t.localScale;
			break;
		case Kind.ROTATE:
			from = t.localEulerAngles;
			// The start angles move by whole turns so the Lerp takes the short way.
			from = new Vector3(nearAngle(from.x, to.x), nearAngle(from.y, to.y), nearAngle(from.z, to.z));
			break;
		case Kind.FADE:
			// A fade in always starts from 0, whatever the current alpha; a fade out starts from
			// the current alpha.
			from.x = to.x > 0 ? 0f : getAlpha();
			break;
		case Kind.VALUE:
			from.x = parseValue(go.GetComponent<Text>().text);
			break;
		case Kind.FILL:
			from.x = go.GetComponent<Image>().fillAmount;
			break;
		}
	}

	// the same angle, within half a turn of the target (so 330 -> 360 turns 30 degrees)
	private static float nearAngle(float angle, float target) {
		// With angle 10 and target 350, angle becomes 370, so the turn is 20 degrees backwards.
		while (target - angle > 180f) {
			angle += 360f;
		}
		while (angle - target > 180f) {
			angle -= 360f;
		}
		return angle;
	}

	private void apply(float p) {
		// Clamping keeps a late frame from overshooting the target.
		p = Mathf.Clamp01(p);
		Transform t = go.transform;
		switch (kind) {
		case Kind.MOVE:
			t.localPosition = Vector3.Lerp(from, to, p);
			break;
		case Kind.SCALE:
			t.localScale = Vector3.Lerp(from, to, p);
			break;
		case Kind.ROTATE:
			t.localEulerAngles = Vector3.Lerp(from, to, p);
			break;
		case Kind.FADE:
			setAlpha(Mathf.Lerp(from.x, to.x, p));
			break;
		case Kind.VALUE:
			// Rounding and thousands separators give the same form that parseValue reads back.
			go.GetComponent<Text>().text = NumberUtils.format(Mathf.RoundToInt(Mathf.Lerp(from.x, to.x, p)));
			break;
		case Kind.FILL:
			go.GetComponent<Image>().fillAmount = Mathf.Lerp(from.x, to.x, p);
			break;
		}
	}

	private static int parseValue(string text) {
		int value = 0;
		if (text != null) {
			foreach (char c in text) {
				// Every digit is kept and every separator dropped, so "1,234" gives 1234.
				if (c >= '0' && c <= '9') {
					value = value * 10 + (c - '0');
				}
			}
			// A minus sign counts only at the start, after whitespace.
			if (text.TrimStart().StartsWith("-")) {
				value = -value;
			}
		}
		return value;
	}

	// CanvasGroup when there is one, else the Text, Image or SpriteRenderer colour
	private float getAlpha() {
		// The lookup order matches setAlpha; an object with none of these components counts as
		// opaque.
		CanvasGroup canvasGroup = go.GetComponent<CanvasGroup>();
		if (canvasGroup != null) {
			return canvasGroup.alpha;
		}
		Text text = go.GetComponent<Text>();
		if (text != null) {
			return text.color.a;
		}
		Image image = go.GetComponent<Image>();
		if (image != null) {
			return image.color.a;
		}
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		return sr != null ? sr.color.a : 1f;
	}

	private void setAlpha(float alpha) {
		CanvasGroup canvasGroup = go.GetComponent<CanvasGroup>();
		if (canvasGroup != null) {
			canvasGroup.alpha = alpha;
			return;
		}
		Text text = go.GetComponent<Text>();
		if (text != null) {
			Color c = text.color;
			c.a = alpha;
			text.color = c;
			return;
		}
		Image image = go.GetComponent<Image>();
		if (image != null) {
			Color c = image.color;
			c.a = alpha;
			image.color = c;
			return;
		}
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if (sr != null) {
			Color c = sr.color;
			c.a = alpha;
			sr.color = c;
		}
	}

	/// <summary>
	/// Turns false after finish, or once run sees that the object was destroyed.
	/// </summary>
	public bool isActive() {
		return active;
	}

	public void finish() {
		finish(true);
	}

	// jumps to the end state (pulses back to the start state); the callback runs if asked
	public void finish(bool fireCallback) {
		// active is never set back to true, so the end state and the callback happen at most once.
		if (!active) {
			return;
		}
		active = false;
		// A destroyed object ends without its callback.
		if (go == null) {
			return;
		}
		// An animation finished before it started still needs its start values, for example to
		// turn a move offset into an absolute target.
		begin();
		switch (kind) {
		case Kind.FADE_IN_OUT:
			setAlpha(1f);
			break;
		case Kind.SCALE_UP_DOWN:
			// Pulses end back at the start scale, and a fade in/out ends fully opaque.
			go.transform.localScale = from;
			break;
		case Kind.SEQUENCE:
			if (sprites.Length > 0) {
				spriteRenderer.sprite = sprites[sprites.Length - 1];
			}
			break;
		default:
			apply(1f);
			break;
		}
		if (fireCallback && callback != null) {
			callback();
		}
	}

	public void setCallBack(Action callback) {
		this.callback = callback;
	}

	public GameObject getGameObject() {
		return go;
	}

	public Text getText() {
		return go.GetComponent<Text>();
	}
}
