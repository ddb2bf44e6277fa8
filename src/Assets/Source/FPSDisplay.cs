/*
 * Shows the frame rate on UI text. Update keeps a smoothed frame time, and OnGUI turns it into
 * fps, a running average and the camera zoom.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour {
	public GameObject currentObject;
	public GameObject minObject;
	public Text txZoom;

	private float deltaTime = 0f;
	private int count = 0;
	private float average;

	void Update() {
		// Moves 10% toward each new frame time, e.g. 0.02 smoothed and 0.03 new gives 0.021.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
	}

	void OnGUI() {
		float fps = 1.0f / deltaTime;
		// Skips readings above 200 fps, including the infinite reading before the first Update.
		if (fps > 200) {
			return;
		}
		currentObject.GetComponent<Text> ().text = ((int)fps).ToString ();
		if (count == 0) {
			average = fps;
			count ++;
			return;
		}
		count ++;
		// Cumulative mean of all accepted readings.
		average = (average * (count-1) + fps) / count;

		if (minObject != null) {
			minObject.GetComponent<Text> ().text = ((int) average).ToString ();
		}

		if (txZoom != null) {
			txZoom.text = Camera.main.orthographicSize + string.Empty;
		}

	}
}
