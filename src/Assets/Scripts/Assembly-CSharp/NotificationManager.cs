/*
 * Shows short-lived colored text messages on screen. Static helpers queue a message, and refresh
 * turns each queued message into a scaled, fading text object under the notifications parent.
 * Finished fades are then pruned and their objects destroyed, and every remaining message is moved
 * into a row, with the newest on top. The static instance is set in Awake, so the helpers only
 * work after it runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NotificationManager : MonoBehaviour {

	public static NotificationManager instance;
	public Transform notifications;
	public GameObject prefab;

	private List<UIAnimation> animations;
	private Dictionary<Text, UIAnimation> moveAnimations;

	/// <summary>
	/// Messages added but not yet shown; outside the region and combat sections they wait here
	/// until refresh is called.
	/// </summary>
	private List<Notification> newNotifications;

	private class Notification {
		public string text;
		public Color color;
		public float duration;

		public Notification(string text, Color color, float duration) {
			this.text = text;
			this.color = color;
			this.duration = duration;
		}
	}

	void Awake() {
		instance = this;
		animations = new List<UIAnimation>();
		newNotifications = new List<Notification>();
		moveAnimations = new Dictionary<Text, UIAnimation>();
	}

	/// <summary>
	/// Drops only queued messages; ones already on screen keep running.
	/// </summary>
	public static void clear() {
		instance.newNotifications.Clear();
	}

	public static void add(string text) {
		instance.add(text, UIColor.WHITE);
	}

	public static void addError(string text) {
		instance.add(text, UIColor.RED);
	}

	public static void addError(string text, float duration) {
		instance.add(text, UIColor.RED, duration);
	}

	void add(string text, Color color) {
		add(text, color, 5f);
	}

	void add(string text, Color color, float duration) {
		newNotifications.Add(new Notification(text, color, duration));

		SectionEnum section = Game.instance.getNewSection();
		if (section == SectionEnum.REGION || section == SectionEnum.COMBAT) {
			refresh();
		}
	}

	public void refresh() {
		foreach (Notification notification in newNotifications) {
			GameObject obj = create(notification.text, notification.color);
			AnimationManager.addScale(obj, 0.5f, 1f);
			animations.Add(AnimationManager.addFade(obj, notification.duration, notification.duration - 1, false));
		}
		newNotifications.Clear();

		// Keeps live fades and destroys the objects of finished ones, so the later moves only
		// touch visible messages.
		List<UIAnimation> animationsOld = new List<UIAnimation>();
		foreach (UIAnimation ui in animations) {
			if (ui.isActive()) {
				animationsOld.Add(ui);
			} else {
				remove(ui.getGameObject());
			}
		}

		animations = animationsOld;

		moveOthers();
	}

	void moveOthers() {
		// Walks from the newest message backwards, so the newest gets row 1, the next row 2, and
		// so on.
		int index = animations.Count - 1;
		int times = 1;
		while(index >= 0) {
			Text text = animations[index].getText();
			if (moveAnimations.ContainsKey(text)) {
				moveAnimations[text].finish();
			}
			GameObject go = text.gameObject;
			Vector3 pos = calcAddPosition(go, times);
			// The old entry is removed before Add, since Dictionary.Add throws on an existing key.
			moveAnimations.Remove(text);
			moveAnimations.Add(text, AnimationManager.addMove(go, 0.5f, pos));

			index--;
			times++;
		}
	}

	/// <summary>
	/// Returns the offset from the current local y to the row's y of index * -50; e.g. row 2 from y
	/// = -50 gives -100 - (-50) = -50.
	/// </summary>
	Vector3 calcAddPosition(GameObject go, int index) {
		Vector3 pos = go.transform.localPosition;
		return new Vector3(0, (index * -50) - pos.y, 0f);
	}

	void remove(GameObject go) {
		Destroy(go);
	}

	GameObject create(string text, Color color) {
		GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity);
		go.transform.SetParent(notifications);
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.zero;
		Text txt = go.GetComponent<Text>();
		txt.text = text;
		txt.color = color;

		return go;
	}

}
