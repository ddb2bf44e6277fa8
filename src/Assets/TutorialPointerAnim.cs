/*
 * Pulses a tutorial pointer image through a 50-step cycle about every 25 ms of real time, moving
 * alpha between 0.5 and 1 and scale between 0.85 and 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialPointerAnim : MonoBehaviour {
	public Image image;

	private Color color;
	private float lastCall;
	private int step = 1;

	void Start () {
		// Keeps the image's starting RGB. Only alpha is rewritten each step.
		color = image.color;
	}
	
	void Update () {
		float deltaTime = Time.realtimeSinceStartup - lastCall;
		if (deltaTime > 0.025f) {
			anim();
			lastCall += deltaTime;
		}
	}
	
	void anim () {
		float sizeFactor = 0.85f;
		color.a = 0.5f;

		// Steps 1–25 fade and shrink toward alpha 0.5 and scale 0.85. Steps 26–50 grow back, and
		// step 50 gives alpha 1 and scale 1.
		if (step <= 25) {
			color.a += (1f-step/25f) * 0.5f;
			sizeFactor += (1f-step/25f) * 0.15f;
		} else {
			color.a += (step-25)/25f * 0.5f;
			sizeFactor += (step-25)/25f * 0.15f;
		}

		image.color = color;
		transform.localScale = new Vector3(sizeFactor, sizeFactor, 1);
		
		if (++step > 50) {
			step = 1;
		}
	}
}
