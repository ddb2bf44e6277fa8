using UnityEngine;
using UnityEngine.UI;

// Scene 3: the player's base is being attacked; the loading starts again when the attack ends.
public class UnderAttack : MonoBehaviour {
	public static int secondsLeft = 0;
	public static bool finished = false;
	private static float endTime;

	public Text txTime;

	public static void set(int seconds) {
		secondsLeft = seconds;
		finished = false;
		endTime = Time.realtimeSinceStartup + seconds;
	}

	private void Update() {
		secondsLeft = Mathf.Max(0, Mathf.CeilToInt(endTime - Time.realtimeSinceStartup));
		txTime.text = NumberUtils.secondsToTime(secondsLeft);
		if (finished || secondsLeft == 0) {
			secondsLeft = 0;
			Game.restart(0);
		}
	}
}
