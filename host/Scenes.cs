// The scene table and the prefab table: what Unity's scenes and prefabs would hold, for each build index the root
// objects with their project components in start order and the values the scene sets.
using UnityEngine;
using UnityEngine.UI;

public static class Scenes {
	public static string host = "127.0.0.1";

	public static void register() {
		EngineHost.registerScene(0, "Loading", loading);
		EngineHost.registerScene(3, "UnderAttack", underAttack);
	}

	private static T add<T>(string name) where T : Component {
		return new GameObject(name).AddComponent<T>();
	}

	private static RectTransform rect(Transform parent, string path, float width, float height) {
		RectTransform rt = parent.Find(path).GetComponent<RectTransform>();
		rt.sizeDelta = new Vector2(width, height);
		return rt;
	}

	// scene 0: the loading screen and the server link, which stays for the other scenes
	private static void loading() {
		Server server = add<Server>("Server");
		server.host = host;
		server.fallbackIP = "127.0.0.1";
		server.fallbackIPv6 = "::1";

		Transform canvas = add<RectTransform>("Canvas");
		LoadingController lc = add<LoadingController>("Controllers");
		lc.rtCanvas = rect(canvas, "", 1280, 720);
		lc.rtBackground = rect(canvas, "Background", 1280, 720);
		rect(canvas, "Bar Wrapper", 600, 20);
		lc.rtBar = rect(canvas, "Bar Wrapper/Bar", 20, 20);
		lc.txHint = canvas.Find("Hint").GetComponent<Text>();
		lc.txStatus = canvas.Find("Status").GetComponent<Text>();
		lc.txButton = canvas.Find("Button/Text").GetComponent<Text>();
		canvas.Find("Button").GetComponent<Button>().onClick.AddListener(lc.onButtonClick);
		canvas.Find("Button").gameObject.SetActive(false);
		lc.goTermsWrapper = Resources.Load<GameObject>("Prefabs/Loading/Terms");
		lc.goAccountsWrapper = Resources.Load<GameObject>("Prefabs/Loading/Accounts");
		lc.goAccountDetails = Resources.Load<GameObject>("Prefabs/Loading/AccountDetails");
	}

	// scene 3: the base is under attack
	private static void underAttack() {
		add<UnderAttack>("UnderAttack").txTime = add<RectTransform>("Canvas").Find("Time").GetComponent<Text>();
	}
}
