/*
 * Debug button handlers that log which of three buttons was pressed; the second also signs out of
 * Play Games.
 */
using UnityEngine;

public class DebugButtons : MonoBehaviour {

	public void button1 () {
		Debug.Log ("B1 pressed");
	}

	public void button2 () {
		Debug.Log ("B2 pressed");
        GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
	}

	public void button3 () {
		Debug.Log ("B3 pressed");
	}

}
