using UnityEngine;

public class AnimLoading : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		// Turns 3 degrees every frame, so the spin speed follows the frame rate.
		transform.localRotation *= Quaternion.Euler(0, 0, 3);
	}
}
