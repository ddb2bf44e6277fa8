/*
 * Reports Unity log messages to the game server and reacts to exceptions. handleLog ignores plain
 * logs and posts other types through sendToServer, which drops two known network messages. It then
 * passes exceptions to handleException. On an out-of-sync message, handleException also uploads a
 * snapshot of the region state. It then hands off to Game if one exists, or else acts on the
 * active scene index. The static id counter numbers reports within a run.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

public class ExceptionHandler {

	/// <summary>
	/// Sequence number sent with each report; it starts at 1 and goes up by one per post.
	/// </summary>
	private static int id = 1;

	public static void handleLog (string message, string stackTrace, LogType type) {
		if (type == LogType.Log) {
			return;
		}
		sendToServer (message, stackTrace, type);
		if (type != LogType.Exception) {
			return;
		}
		// Failures here are written with Debug.Log at Log level, which handleLog returns on at
		// once, so they are not reported again.
		try {
			handleException (message, stackTrace);
		} catch (Exception e) {
			Debug.Log ("ExceptionHandler :: handleException - " + e);
		}
	}

	private static void handleException (string exceptionString, string stackTrace) {
		if (exceptionString.StartsWith ("Exception: Out of sync")) {
			// Sends the token after the last space, e.g. "Exception: Out of sync 42" sends "42".
			snapshotToServer (exceptionString.Split (new char[] { ' '}).Last ());
		}
		if (Game.instance != null) {
			Game.instance.handleException (exceptionString, stackTrace);
			return;
		}
		// Without a Game, index 0 shows a status on the LoadingController and index 3 restarts
		// into loading; other indices do nothing.
		int scenario = SceneManager.GetActiveScene ().buildIndex;
		if (scenario == 0) {
			Server.STATUS status = Server.STATUS.OTHER;
			if (isDiskFull (exceptionString)) {
				status = Server.STATUS.DISK_FULL;
			}
			GameObject.Find ("Controllers").GetComponent<LoadingController> ().showStatus (status);
		} else if (scenario == 3) {
			Game.restart (General.Scenario.Loading);
		}
	}

	private static void sendToServer (string message, string stackTrace, LogType type) {
		// Timeout and socket-error messages are never posted.
		if (message == "Exception: Timeout" || message == "Exception: Server error :: SOCKET_ERROR") {
			return;
		}
		WWWForm form = new WWWForm();
		long currentSeconds = NumberUtils.getUnixSeconds ();
        int userId;
        // Uses the server config's user id when one is loaded, otherwise the id from a new Config.
        if(Server.instance != null && Server.instance.config != null)
        {
            userId = Server.instance.config.userId;
        }
        else
        {
            userId = new Config().userId;
        }

		form.AddField("id", (id++) + string.Empty);
		form.AddField("seconds", currentSeconds + string.Empty);
		form.AddField("level", (int) type);
		form.AddField("msg", message);
		form.AddField("stack", stackTrace);
		form.AddField("user", userId);
		form.AddField("version", Game.VERSION + string.Empty);
		// The MD5 covers only the seconds, message and user id plus a fixed suffix; level, stack
		// and version are outside it.
		string str = currentSeconds + message + userId + "LOG_HASH_SALT_PLACEHOLDER";
		string hash = General.getMD5(str);
		form.AddField("h", hash);
		string url = "http://" + (Server.instance == null ? "www.game-server.example" : Server.instance.host) + "/site/log";
		// The request is started but not awaited, and its result is never read.
		new WWW(url, form);
	}

	private static void snapshotToServer (string exceptionString) {
		// Returns early without a Region, since every snapshot field comes from it.
		if (!Region.instance) {
			return;
		}

		string url = "http://www.game-server.example/site/snapshot";

        int userId;
        if (Server.instance != null && Server.instance.config != null)
        {
            userId = Server.instance.config.userId;
        }
        else
        {
            userId = new Config().userId;
        }
		string genuine = "?"; // Unknown
		if (Application.genuineCheckAvailable) {
			genuine = Application.genuine ? "1" : "0";
		}
		string defenseActionString = Region.instance.getDefensesActionString ();
		string defenseActionHashString = General.getMD5 (userId + defenseActionString);
		// Holds these fields joined by semicolons: user id, a literal 0, the MD5 of user id plus
		// defense string, the genuine flag (1, 0 or ? when unavailable), the signature hash, and
		// the exception token.
		string iniString = userId + ";0;" + defenseActionHashString + ";" + genuine + ";" + getSignatureHash() + ";" + exceptionString;
		
		WWWForm form = new WWWForm ();
		form.AddField ("ini", iniString);
		form.AddField ("rg", Region.instance.getActionString ());
		form.AddField ("bl", Region.instance.getBuildingsActionString ());
		form.AddField ("df", defenseActionString);
		form.AddField ("de", Region.instance.getDebrisActionString ());
		form.AddField ("tc", Region.instance.getTechnologiesActionString ());
		form.AddField ("ms", Region.instance.getMotherShip().getActionString ());
		form.AddField ("sh", Region.instance.getShipsActionString ());
		form.AddField ("ca", Region.instance.getCampaignsActionString());
		new WWW (url, form);
	}

	/// <summary>
	/// Counts only IOExceptions whose message contains "Disk full".
	/// </summary>
	public static bool isDiskFull (Exception exception) {
		return (exception is IOException) && isDiskFull (exception.Message);
	}

	public static bool isDiskFull (string exceptionMessage) {
		return exceptionMessage.Contains("Disk full");
	}


	/// <summary>
	/// Reads the hashCode of the app's first signing signature through Android JNI. It returns "-"
	/// when there are no signatures and the exception text if any call fails.
	/// </summary>
	public static string getSignatureHash() {
		try {
			using (var unityClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer"))
			using (var currentActivity = unityClass.GetStatic<AndroidJavaObject> ("currentActivity"))
			using (var packageManager = currentActivity.Call<AndroidJavaObject> ("getPackageManager")) {
				var packageName = currentActivity.Call<string> ("getPackageName");
				var GET_SIGNATURES = packageManager.GetStatic<int> ("GET_SIGNATURES");
				using (var packageInfo = packageManager.Call<AndroidJavaObject> ("getPackageInfo", packageName, GET_SIGNATURES)) {
					var signatures = packageInfo.Get<AndroidJavaObject[]>("signatures");
					if (signatures != null && signatures.Length > 0) {
						int signatureHashCode = signatures[0].Call<int> ("hashCode");
						return signatureHashCode + string.Empty;
					}
				}
			}
		} catch (Exception e) {
			return e + string.Empty;
		}
		return "-";
	}

	public static bool isFromStore () {
		// True only when the hash equals a fixed value, so "-" or an error text never matches.
		return getSignatureHash().Equals("343572074");
	}
}
