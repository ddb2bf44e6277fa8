// The scene table and the prefab table: what Unity's scenes and prefabs would hold, for each build index the root
// objects with their project components in start order and the values the scene sets.
using UnityEngine;
using UnityEngine.UI;

public static class Scenes {
	public static string host = "127.0.0.1";

	public static void register() {
		EngineHost.registerScene(0, "Loading", loading);
		EngineHost.registerScene(1, "Region", region);
		EngineHost.registerScene(3, "UnderAttack", underAttack);
		foreach (string name in new[] { "BaseBuilding", "BaseDefense", "BaseDebris" })
			EngineHost.registerPrefab("Prefabs/" + name, structure);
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

	// scene 1: the player's base
	private static void region() {
		Transform canvas = add<RectTransform>("Canvas");
		rect(canvas, "", 1280, 720);
		canvas.Find("Loaded Panels");
		canvas.Find("Shadow/Loading");
		MiniModal miniModal = canvas.Find("MiniModal").gameObject.AddComponent<MiniModal>();
		miniModal.goPanel = canvas.Find("MiniModal/Panel").gameObject;
		canvas.Find("Tooltip").gameObject.AddComponent<Tooltip>();
		canvas.Find("NotificationManager").gameObject.AddComponent<NotificationManager>().prefab = Resources.Load<GameObject>("Prefabs/Notification");
		Tutorial tutorial = canvas.Find("Tutorial").gameObject.AddComponent<Tutorial>();
		tutorial.tCanvas = canvas;

		Transform terrain = add<TerrainManager>("Terrain").transform;
		TerrainManager tm = terrain.GetComponent<TerrainManager>();
		tm.buildingSize = tm.defenseSize = 30;
		tm.tBuildings = terrain.Find("Buildings");
		tm.tDefenses = terrain.Find("Defenses");
		tm.tBuildSelecteds = new Transform[4];
		tm.tBuildMovings = new Transform[4];
		tm.tDefMovings = new Transform[4];
		tm.tDefRanges = new Transform[2];
		tm.tDefDebSelecteds = new Transform[4];
		tutorial.tTerrain = terrain;

		GameObject controllers = new GameObject("RegionController");
		RegionController rc = controllers.AddComponent<RegionController>();
		rc.terrainManager = tm;
		rc.ringPanel = canvas.Find("BuildingRingPanel");
		rc.tFrame = canvas.Find("Frame");
		rc.tFrameTop = canvas.Find("FrameTop");
		rc.topRightPanel = (RectTransform) canvas.Find("FrameTop/Right");
		rc.resourcesPanel = (RectTransform) canvas.Find("FrameTop/Right/Resources");
		rc.rubitsElement = (RectTransform) canvas.Find("FrameTop/Right/Rubits");
		foreach (var pair in panels) {
			LazyModalBaseController lm = (LazyModalBaseController) controllers.AddComponent(pair.Key);
			lm.prefab = Resources.Load<GameObject>("Panels/" + pair.Value);
		}
		foreach (System.Type type in new[] { typeof(RubitsController), typeof(ProtectionController), typeof(DailyBonusController), typeof(AllianceSettingsController) })
			if (controllers.GetComponent(type) == null)
				controllers.AddComponent(type);
		ChatController chat = controllers.AddComponent<ChatController>();
		chat.tPanel = canvas.Find("Chat");
		chat.tInputWrapper = canvas.Find("Chat/Input");

		add<Region>("Region");
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>().orthographic = true;
		camera.transform.position = new Vector3(0, 0, -10);
		camera.AddComponent<TouchManager>().regionController = rc;
		add<AnimationManager>("AnimationManager");

		GameObject game = new GameObject("Game");
		game.AddComponent<AudioSource>();
		game.transform.Find("Canvas/Loading").gameObject.AddComponent<CombatLoadingController>();
		game.transform.Find("Canvas/Loading").gameObject.SetActive(false);
		Transform exception = game.transform.Find("Canvas/Exception");
		exception.Find("Box/Text");
		exception.gameObject.SetActive(false);
		Game g = game.AddComponent<Game>();
		exception.Find("Box/Button").GetComponent<Button>().onClick.AddListener(g.onRetry);
	}

	// the lazily opened panels: controller and the name of its panel prefab
	private static readonly System.Collections.Generic.Dictionary<System.Type, string> panels = new System.Collections.Generic.Dictionary<System.Type, string> {
		{ typeof(BuildingCardsController), "BuildingCardsPanel" }, { typeof(BuildingController), "BuildingDetailsPanel" },
		{ typeof(DefenseController), "DefenseDetailsPanel" }, { typeof(ShieldController), "ShieldDetailsPanel" },
		{ typeof(HangarController), "HangarPanel" }, { typeof(MotherShipController), "MotherShipPanel" },
		{ typeof(FleetController), "FleetPanel" }, { typeof(TrainZoneController), "TrainZonePanel" },
		{ typeof(ProfileController), "ProfilePanel" }, { typeof(CampaignController), "CampaignPanel" },
		{ typeof(LaboratoryController), "LaboratoryPanel" }, { typeof(MarketController), "MarketPanel" },
		{ typeof(AllianceController), "AlliancePanel" }, { typeof(ReportController), "ReportsPanel" },
		{ typeof(SettingsController), "SettingsPanel" }, { typeof(StatisticsController), "StatisticsPanel" },
		{ typeof(RubitsController), "RubitsPanel" }, { typeof(ProtectionController), "ProtectionPanel" },
		{ typeof(DailyBonusController), "DailyBonusPanel" }
	};

	// a structure prefab: the root carries Building, Defense or Debris with a collider
	private static void structure(GameObject prefab) {
		switch (prefab.name) {
			case "BaseBuilding": prefab.AddComponent<Building>(); break;
			case "BaseDefense": prefab.AddComponent<Defense>(); break;
			default: prefab.AddComponent<Debris>(); break;
		}
		prefab.AddComponent<BoxCollider2D>();
	}

	// scene 3: the base is under attack
	private static void underAttack() {
		add<UnderAttack>("UnderAttack").txTime = add<RectTransform>("Canvas").Find("Time").GetComponent<Text>();
	}
}
