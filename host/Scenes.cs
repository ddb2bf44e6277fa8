// The scene table and the prefab table: what Unity's scenes and prefabs would hold, for each build index the root
// objects with their project components in start order and the values the scene sets.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Static tables that EngineHost reads when a scene or prefab is built; they hold no state besides
/// host.
/// </summary>
public static class Scenes {
	/// <summary>
	/// Main in Program overwrites this with the value after --host, and it does so before start
	/// calls register and loadScene(0), so loading copies the command-line value into Server.host.
	/// </summary>
	public static string host = "127.0.0.1";

	/// <summary>
	/// Each call here only hands over a builder delegate with its key, a build index for scenes or
	/// a Resources path for prefabs; none of the builders runs here.
	/// </summary>
	public static void register() {
		EngineHost.registerScene(0, "Loading", loading);
		EngineHost.registerScene(1, "Region", region);
		EngineHost.registerScene(2, "Combat", combat);
		EngineHost.registerScene(3, "UnderAttack", underAttack);
		// The three structure prefabs share one setup, which switches on prefab.name with these
		// same strings: BaseBuilding gets Building, BaseDefense gets Defense, and any other name
		// gets Debris.
		foreach (string name in new[] { "BaseBuilding", "BaseDefense", "BaseDebris" })
			EngineHost.registerPrefab("Prefabs/" + name, structure);
		EngineHost.registerPrefab("Prefabs/ChatMessage", p => p.AddComponent<ChatMessage>());
		// The three children are set inactive on the prefab, so every card instantiated from it
		// starts with them hidden.
		EngineHost.registerPrefab("Prefabs/Campaign", p => {	// a campaign card: the collect button, the reward text and the finished note show when the code says
			foreach (string path in new[] { "Left/Circle/Collect", "Left/Circle/Info", "Details/Finished" })
				p.transform.Find(path).gameObject.SetActive(false);
		});
		// Only the Pool child is deactivated; the rest of the panel keeps its state.
		EngineHost.registerPrefab("Panels/BuildingCardsPanel", p => p.transform.Find("Pool").gameObject.SetActive(false));	// the other side's cards
		// Each queue item of the hangar carries HangarRemoveClick.
		EngineHost.registerPrefab("Prefabs/ConstructionItem", p => p.AddComponent<HangarRemoveClick>());	// a ship in the hangar's queue
		// The item of the ship in construction gets the same HangarRemoveClick as the queued
		// ConstructionItem prefabs, so both rows take a click the same way.
		EngineHost.registerPrefab("Panels/HangarPanel", p => {	// the ship in construction, and the hidden pool of queue items
			p.transform.Find("Bottom/List/Building/Item").gameObject.AddComponent<HangarRemoveClick>();
			p.transform.Find("Bottom/List/Pool").gameObject.SetActive(false);
		});
		// The ship and the mothership share combatShip, which picks CombatMotherShip only for the
		// name CombatMotherShip.
		EngineHost.registerPrefab("Prefabs/CombatSkill", combatSkill);
		EngineHost.registerPrefab("Prefabs/CombatShip", combatShip);
		EngineHost.registerPrefab("Prefabs/CombatMotherShip", combatShip);
		EngineHost.registerPrefab("Prefabs/CombatDefense", combatDefense);
		// The bullet's sr field is set to the SpriteRenderer found on the prefab root; the
		// missiles boost loads this same path as its bulletPrefab.
		EngineHost.registerPrefab("Prefabs/CombatBullet", p => p.AddComponent<CombatBullet>().sr = p.GetComponent<SpriteRenderer>());
		// For example, Heal gives Prefabs/CombatHealBoost. combatBoost switches on prefab.name
		// with these full names, so a name added here without a matching case there gets
		// CombatFreezeShieldBoost by default.
		foreach (string name in new[] { "Heal", "Missiles", "Flare", "FreezeDefense", "FreezeShield" })
			EngineHost.registerPrefab("Prefabs/Combat" + name + "Boost", combatBoost);
		// All nine effects share combatEffect, which tags them CombatFX and loads the sprite under
		// Combat/Anims with the prefab's own name, so each name needs a sprite of that name.
		foreach (string name in new[] { "CombatKillExplosion", "CombatShieldRipple", "CombatLaserSparks", "CombatPlasmaSparks", "CombatMissileExplosion",
				"CombatEBombHit", "CombatEBombExplosion", "CombatOrbExplosion", "CombatEsusCircle" })
			EngineHost.registerPrefab("Prefabs/" + name, combatEffect);
		// Only the report rows get a setup; the panel's tabs are set up below.
		EngineHost.registerPrefab("Prefabs/CombatReport", combatReport);
		EngineHost.registerPrefab("Panels/ReportsPanel", p => {	// the attack and the defense tab
			foreach (string tab in new[] { "Tab 1", "Tab 2" }) {
				p.transform.Find("Tabs/Tabs/" + tab);
				p.transform.Find("Tabs/Contents/" + tab);
			}
		});
		// The three details panels share tabs, which gives BuildingDetailsPanel two tabs and the
		// other two panels three.
		foreach (string name in new[] { "BuildingDetailsPanel", "DefenseDetailsPanel", "ShieldDetailsPanel" })
			EngineHost.registerPrefab("Panels/" + name, tabs);
	}

	/// <summary>
	/// Makes a new root object with the given name and returns the one component added to it;
	/// add&lt;RectTransform&gt; is how the scenes get their Canvas transform.
	/// </summary>
	private static T add<T>(string name) where T : Component {
		return new GameObject(name).AddComponent<T>();
	}

	/// <summary>
	/// Looks up the child at path and sets its sizeDelta. The empty path is used to size the canvas
	/// itself, as in loading and region. For example, Bar Wrapper at 600 by 20 holds Bar at 20 by
	/// 20.
	/// </summary>
	private static RectTransform rect(Transform parent, string path, float width, float height) {
		RectTransform rt = parent.Find(path).GetComponent<RectTransform>();
		rt.sizeDelta = new Vector2(width, height);
		return rt;
	}

	/// <summary>
	/// AddListener appends to onClick, so wiring the same path twice makes one click call both
	/// actions.
	/// </summary>
	private static void wire(Transform parent, string path, UnityEngine.Events.UnityAction action) {
		parent.Find(path).GetComponent<Button>().onClick.AddListener(action);
	}

	// scene 0: the loading screen and the server link, which stays for the other scenes
	private static void loading() {
		// The Server is the first root made in scene 0, and it is the link that stays for the
		// later scenes.
		Server server = add<Server>("Server");
		server.host = host;
		server.fallbackIP = "127.0.0.1";
		server.fallbackIPv6 = "::1";

		Transform canvas = add<RectTransform>("Canvas");
		LoadingController lc = add<LoadingController>("Controllers");
		// The canvas and its background both get the 1280 by 720 size that the other scenes also
		// give their canvas.
		lc.rtCanvas = rect(canvas, "", 1280, 720);
		lc.rtBackground = rect(canvas, "Background", 1280, 720);
		rect(canvas, "Bar Wrapper", 600, 20);
		lc.rtBar = rect(canvas, "Bar Wrapper/Bar", 20, 20);
		lc.txHint = canvas.Find("Hint").GetComponent<Text>();
		lc.txStatus = canvas.Find("Status").GetComponent<Text>();
		lc.txButton = canvas.Find("Button/Text").GetComponent<Text>();
		// The listener is added before the button is hidden on the next line; deactivating the
		// object does not remove the listener.
		canvas.Find("Button").GetComponent<Button>().onClick.AddListener(lc.onButtonClick);
		canvas.Find("Button").gameObject.SetActive(false);
		// These three fields hold the prefabs themselves, loaded from Resources, not instances of
		// them.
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
		// MiniModal goes on the existing MiniModal child, and its panel is its Panel child.
		MiniModal miniModal = canvas.Find("MiniModal").gameObject.AddComponent<MiniModal>();
		miniModal.goPanel = canvas.Find("MiniModal/Panel").gameObject;
		canvas.Find("Tooltip").gameObject.AddComponent<Tooltip>();
		// The notification manager gets its Notification prefab right away.
		canvas.Find("NotificationManager").gameObject.AddComponent<NotificationManager>().prefab = Resources.Load<GameObject>("Prefabs/Notification");
		Tutorial tutorial = canvas.Find("Tutorial").gameObject.AddComponent<Tutorial>();
		tutorial.tCanvas = canvas;
		// rect sizes the Tutorial object to 1280 by 720 and returns it, so tPanel is its Panel
		// child.
		tutorial.tPanel = rect(canvas, "Tutorial", 1280, 720).Find("Panel");
		tutorial.tPointer = canvas.Find("Tutorial/Pointer");
		tutorial.tBuildButton = canvas.Find("Frame/LeftBottom/BuildButton");
		tutorial.gWrapper = tutorial.tPanel.Find("Wrapper").GetComponent<CanvasGroup>();
		wire(tutorial.gWrapper.transform, "", tutorial.onClick);	// a tap on the cloud goes on
		tutorial.gContent = tutorial.gWrapper.transform.Find("Content").GetComponent<CanvasGroup>();
		tutorial.txText = tutorial.gContent.transform.Find("Box/Text").GetComponent<Text>();
		tutorial.txStepInfo = tutorial.gContent.transform.Find("Box/Step").GetComponent<Text>();
		tutorial.tNickForm = tutorial.gContent.transform.Find("Box/Nick Form");
		tutorial.tNickForm.Find("Input").GetComponent<InputField>();
		// The nick form's Info line starts hidden.
		tutorial.tNickForm.Find("Info").gameObject.SetActive(false);
		wire(tutorial.tNickForm, "Button", tutorial.onNickChanged);
		// The nick form starts hidden; its button is wired on the line before, while it is still
		// active.
		tutorial.tNickForm.gameObject.SetActive(false);
		tutorial.goBig = tutorial.tPanel.Find("P@P").gameObject;
		tutorial.goDisplayScreen = tutorial.goBig.transform.Find("Display").gameObject;
		tutorial.goLeftHand = tutorial.goBig.transform.Find("Left Hand").gameObject;
		tutorial.goRightHand = tutorial.goBig.transform.Find("Right Hand").gameObject;
		tutorial.goSmall = tutorial.tPanel.Find("Small").gameObject;
		tutorial.goSmall.transform.Find("Button").GetComponent<Button>();
		// The explicit cast throws InvalidCastException if Small's transform is not a
		// RectTransform.
		tutorial.rtSmall = (RectTransform) tutorial.goSmall.transform;
		// The small tutorial box starts hidden; only the P@P view is active at first.
		tutorial.goSmall.SetActive(false);

		Transform terrain = add<TerrainManager>("Terrain").transform;
		// Reads back the TerrainManager that add put on the Terrain object.
		TerrainManager tm = terrain.GetComponent<TerrainManager>();
		// The chained assignment gives both sizes 30.
		tm.buildingSize = tm.defenseSize = 30;
		tm.slideCamera = 20;
		tm.goWrapper = terrain.Find("Wrapper").gameObject;
		tm.tBuildings = terrain.Find("Wrapper/Buildings");
		tm.tDefenses = terrain.Find("Wrapper/Defenses");
		// With slideCamera 20, the defenses sit at local y -20, below the buildings.
		tm.tDefenses.localPosition = new Vector3(0, -tm.slideCamera, 0);
		// The five arrays are created with null elements: four each for selecteds, movings and
		// debris, and two for the ranges.
		tm.tBuildSelecteds = new Transform[4];
		tm.tBuildMovings = new Transform[4];
		tm.tDefMovings = new Transform[4];
		tm.tDefRanges = new Transform[2];
		tm.tDefDebSelecteds = new Transform[4];
		// The tutorial works on the terrain's Wrapper object, not on the Terrain root.
		tutorial.tTerrain = tm.goWrapper.transform;

		GameObject controllers = new GameObject("RegionController");
		// One RegionController object hosts rc and every panel controller added below, so
		// GetComponent on it finds them all.
		RegionController rc = controllers.AddComponent<RegionController>();
		rc.terrainManager = tm;
		rc.ringPanel = canvas.Find("BuildingRingPanel");
		rc.ringPanel.gameObject.SetActive(false);
		rc.tFrame = canvas.Find("Frame");
		rc.tFrameTop = canvas.Find("FrameTop");
		rc.topRightPanel = (RectTransform) canvas.Find("FrameTop/Right");
		rc.topCenterPanel = canvas.Find("FrameTop/Center");	// where the resources go while a panel is open
		rc.resourcesPanel = (RectTransform) canvas.Find("FrameTop/Right/Resources");
		rc.rubitsElement = (RectTransform) canvas.Find("FrameTop/Right/Rubits");
		rc.zionObject = canvas.Find("FrameTop/Right/Resources/Zion").gameObject;	// shown from HQ 9
		rc.zionObject.SetActive(false);
		rc.availableRobots = canvas.Find("FrameTop/Robots/Available").GetComponent<Text>();
		rc.totalRobots = canvas.Find("FrameTop/Robots/Total").GetComponent<Text>();
		// This loop must run before the wiring below, because those lines read the controllers
		// with GetComponent. If a controller is missing, GetComponent returns null, and making a
		// delegate from a method of a null instance throws NullReferenceException. The cast throws
		// if a type in panels is not a LazyModalBaseController.
		foreach (var pair in panels) {
			LazyModalBaseController lm = (LazyModalBaseController) controllers.AddComponent(pair.Key);
			lm.prefab = Resources.Load<GameObject>("Panels/" + pair.Value);
		}
		// AllianceSettingsController is not in panels; its prefab is set further down, from
		// Panels/AllianceSettingsPanel.
		controllers.AddComponent<AllianceSettingsController>();
		ChatController chat = controllers.AddComponent<ChatController>();
		chat.tPanel = canvas.Find("Chat");
		chat.tInputWrapper = canvas.Find("Chat/Input");
		foreach (string name in new[] { "Tab Global", "Tab Alliance", "Tab Messages", "Loading" })	// the contents in the tabs' order
			chat.tPanel.Find("Tabs/Contents/" + name);
		foreach (string name in new[] { "Tab 1", "Tab 2", "Tab 3" }) {
			Transform tab = chat.tPanel.Find("Tabs/Tabs/" + name);
			// tab is declared inside the loop body, so each lambda captures its own tab and passes
			// it to onTab.
			wire(tab, "", () => chat.onTab(tab));
		}
		wire(chat.tPanel, "ChatKnob", chat.toggleChat);
		wire(chat.tPanel, "Write", chat.onWrite);
		wire(chat.tPanel, "Tabs/Contents/Tab Alliance/Alliance/Button", chat.onAlliance);
		// From the alliance tab, Create opens the profile ready to create an alliance and Apply
		// opens the statistics list of alliances.
		wire(chat.tPanel, "Tabs/Contents/Tab Alliance/User/Actions/Create", controllers.GetComponent<ProfileController>().openToCreateAlliance);
		wire(chat.tPanel, "Tabs/Contents/Tab Alliance/User/Actions/Apply", controllers.GetComponent<StatisticsController>().openAlliancesToApply);
		controllers.GetComponent<AllianceSettingsController>().prefab = Resources.Load<GameObject>("Panels/AllianceSettingsPanel");
		// the HUD's profile, rankings and settings buttons
		wire(canvas, "FrameTop/Experience", controllers.GetComponent<ProfileController>().open);
		wire(canvas, "Frame/League", controllers.GetComponent<StatisticsController>().open);
		wire(canvas, "Frame/Settings", controllers.GetComponent<SettingsController>().open);

		// the ring around the selected structure, the build button and the pay dialog's buttons
		Transform ring = canvas.Find("BuildingRingPanel/Buttons");
		// The indices 0, 1 and 2 follow the tab order Details, Upgrade, Shield that tabs() gives
		// the details panels.
		wire(ring, "Info", () => rc.onDetails(0));
		wire(ring, "Upgrade", () => rc.onDetails(1));
		wire(ring, "Shield", () => rc.onDetails(2));
		wire(ring, "Collect", rc.onCollect);
		wire(ring, "Enter", controllers.GetComponent<BuildingController>().enter);
		wire(ring, "Train", controllers.GetComponent<MotherShipController>().onOpenTrain);
		wire(ring, "Remove", rc.onCleanDebris);
		// Finish opens the mini modal directly instead of going through rc.
		wire(ring, "Finish", miniModal.openFinish);
		wire(ring, "Cancel", rc.onCancelDebris);
		wire(canvas, "Frame/LeftBottom/BuildButton", controllers.GetComponent<BuildingCardsController>().open);
		wire(canvas, "Frame/RightBottom/AttackButton", controllers.GetComponent<FleetController>().open);
		wire(canvas, "Frame/Shield", controllers.GetComponent<ProtectionController>().open);	// the HUD's protection and campaign icons
		wire(canvas, "Frame/Campaign", controllers.GetComponent<CampaignController>().open);
		wire(miniModal.goPanel.transform, "Box/PaySection/Actions/PayButton", miniModal.onPay);
		wire(miniModal.goPanel.transform, "Box/PaySection/Actions/StoreButton", miniModal.openRubitsSection);
		wire(miniModal.goPanel.transform, "Box/CancelSection/Actions/No", miniModal.close);
		wire(miniModal.goPanel.transform, "Shadow", miniModal.close);	// a tap beside the box
		// The assignment inside the argument stores the Gate transform in tm.tGateObjects, and
		// then wires the Canvas child under Gate.
		wire(tm.tGateObjects = terrain.Find("Gate"), "Canvas", rc.onChangeSide);	// the gate between the base and the defenses

		add<Region>("Region");
		GameObject camera = new GameObject("Main Camera");
		// The MainCamera tag makes this camera Camera.main, which touch in Program uses to turn
		// world points into screen points.
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 0, -10);
		// TouchManager gets the region controller to report its touches to.
		camera.AddComponent<TouchManager>().regionController = rc;
		add<AnimationManager>("AnimationManager");

		GameObject game = new GameObject("Game");
		game.AddComponent<AudioSource>();
		// The Loading child gets its CombatLoadingController while still active and is hidden on
		// the next line.
		game.transform.Find("Canvas/Loading").gameObject.AddComponent<CombatLoadingController>();
		game.transform.Find("Canvas/Loading").gameObject.SetActive(false);
		Transform exception = game.transform.Find("Canvas/Exception");
		exception.Find("Box/Text");
		// The exception box starts hidden.
		exception.gameObject.SetActive(false);
		// Game is added after its children are set up, and its onRetry is then wired to the
		// exception box's button.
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
		// The component depends on the registered name, and anything other than the two named
		// cases becomes Debris.
		switch (prefab.name) {
			case "BaseBuilding": prefab.AddComponent<Building>(); break;
			case "BaseDefense": prefab.AddComponent<Defense>(); break;
			default: prefab.AddComponent<Debris>(); break;
		}
		// Every structure root gets a BoxCollider2D, whatever component the switch added.
		prefab.AddComponent<BoxCollider2D>();
	}

	// a details panel: its tab headers and their contents in the order the code counts them
	private static void tabs(GameObject panel) {
		// BuildingDetailsPanel has no Shield tab; DefenseDetailsPanel and ShieldDetailsPanel have
		// all three.
		foreach (string tab in panel.name == "BuildingDetailsPanel" ? new[] { "Details", "Upgrade" } : new[] { "Details", "Upgrade", "Shield" }) {
			panel.transform.Find("Tabs/Tabs/" + tab);
			panel.transform.Find("Tabs/Contents/" + tab);
		}
	}

	// scene 2: the combat (the Game object stays from the base)
	private static void combat() {
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		// The combat camera sits higher than the base camera, at y 8.5, and keeps the same z of
		// -10.
		camera.transform.position = new Vector3(0, 8.5f, -10);
		camera.AddComponent<CombatTouchManager>();
		add<AnimationManager>("AnimationManager");

		Transform canvas = add<RectTransform>("Canvas");
		rect(canvas, "", 1280, 720);
		canvas.Find("Loaded Panels");
		canvas.Find("Shadow/Loading");
		// ResultController gets the result prefab and the prefab of one ship row, and
		// CombatController reaches it through resultController.
		ResultController result = add<ResultController>("Result");
		result.prefab = Resources.Load<GameObject>("Prefabs/CombatResult");
		result.shipPrefab = Resources.Load<GameObject>("Prefabs/CombatResultShip");
		// The ObjectPool root serves the pooled effects that combatEffect tags CombatFX.
		add<ObjectPool>("ObjectPool");

		Transform map = new GameObject("Map").transform;
		// The ship, defense and boost parents come from the Map root, while skills, resources,
		// damage, target and buttons come from the canvas.
		CombatController cc = add<CombatController>("CombatController");
		cc.tShips = map.Find("Ships");
		cc.tDefenses = map.Find("Defenses");
		cc.tBoosts = map.Find("Boosts");
		cc.tSkills = canvas.Find("Skills");
		cc.tResources = canvas.Find("Resources");
		foreach (string name in new[] { "Metal", "Diamond", "Zion" })
			canvas.Find("Resources/" + name + "/Text");
		cc.tDamage = canvas.Find("Damage");
		canvas.Find("Damage/Value");
		canvas.Find("Damage/Fill");
		cc.tTarget = canvas.Find("Target");
		foreach (string name in new[] { "Name", "Alliance", "Medals" })
			canvas.Find("Target/" + name);
		cc.txEnergy = canvas.Find("Energy").GetComponent<Text>();
		cc.btNext = canvas.Find("Next").GetComponent<Button>();
		canvas.Find("Next/Price");
		cc.btExit = canvas.Find("Exit").GetComponent<Button>();
		cc.resultController = result;
	}

	// a button of the combat skill bar (ship, mothership, ability, boost)
	private static void combatSkill(GameObject prefab) {
		// Each skill prefab gets a Button on its root.
		prefab.AddComponent<Button>();
		foreach (string path in new[] { "Mask/Image", "Image", "Background", "Quantity/Text", "Energy", "Timer/Fill", "Selected" })
			prefab.transform.Find(path);
		// The timer starts hidden through alpha 0 rather than deactivation, so the object stays
		// active.
		prefab.transform.Find("Timer").GetComponent<CanvasGroup>().alpha = 0;
	}

	// a ship in battle
	private static void combatShip(GameObject prefab) {
		// The conditional stores both types in one CombatShip variable, so the fields set below
		// apply to the mothership as well.
		CombatShip ship = prefab.name == "CombatMotherShip" ? prefab.AddComponent<CombatMotherShip>() : prefab.AddComponent<CombatShip>();
		Transform axis = prefab.transform.Find("AxisAdjustment");
		ship.srAnim = axis.Find("Ship").GetComponent<SpriteRenderer>();
		ship.srThruster = axis.Find("Thruster").GetComponent<SpriteRenderer>();
		// The thruster starts hidden.
		ship.srThruster.gameObject.SetActive(false);
		ship.srShadow = axis.Find("Shadow").GetComponent<SpriteRenderer>();
		ship.canvas = axis.Find("Canvas").GetComponent<Canvas>();
		ship.tHealth = axis.Find("Canvas/Health");
		ship.tHealth.Find("Health Bar").GetComponent<Image>();
	}

	// a defense of the attacked base: the structure with its turret, the slot with its level and shield light, the health bars
	private static void combatDefense(GameObject prefab) {
		// Unlike ships, defenses get a BoxCollider2D on their root.
		prefab.AddComponent<BoxCollider2D>();
		CombatDefense defense = prefab.AddComponent<CombatDefense>();
		Transform axis = prefab.transform.Find("AxisAdjustment");
		defense.srStructure = axis.Find("Structure").GetComponent<SpriteRenderer>();
		defense.srAnim = axis.Find("Structure/Anim").GetComponent<SpriteRenderer>();
		defense.srGlow = axis.Find("Glow").GetComponent<SpriteRenderer>();
		defense.tSlot = axis.Find("Slot");
		defense.tSlot.GetComponent<SpriteRenderer>();
		defense.tSlot.Find("Shield Light").GetComponent<SpriteRenderer>();
		defense.tSlot.Find("Level").GetComponent<SpriteRenderer>();
		defense.canvas = axis.Find("Canvas").GetComponent<Canvas>();
		defense.tHealth = axis.Find("Canvas/Health");
		defense.tHealth.Find("Health Bar").GetComponent<Image>();
		// Besides its health bar, the defense has a separate bar for its shield, under
		// Canvas/Shield.
		defense.tShieldHealth = axis.Find("Canvas/Shield");
		defense.tShieldHealth.Find("Health Bar").GetComponent<Image>();
	}

	// a boost: its sprite, its animation frames, its timer
	private static void combatBoost(GameObject prefab) {
		CombatBoostBase boost;
		// The switch uses the full prefab names built in register; CombatFreezeShieldBoost is the
		// default branch.
		switch (prefab.name) {
			case "CombatHealBoost": boost = prefab.AddComponent<CombatHealBoost>(); break;
			case "CombatMissilesBoost": boost = prefab.AddComponent<CombatMissilesBoost>(); break;
			case "CombatFlareBoost": boost = prefab.AddComponent<CombatFlareBoost>(); break;
			case "CombatFreezeDefenseBoost": boost = prefab.AddComponent<CombatFreezeDefenseBoost>(); break;
			default: boost = prefab.AddComponent<CombatFreezeShieldBoost>(); break;
		}
		boost.srBoost = prefab.transform.Find("Boost").GetComponent<SpriteRenderer>();
		boost.cgTimer = prefab.transform.Find("Timer").GetComponent<CanvasGroup>();
		boost.iTimer = prefab.transform.Find("Timer/Fill").GetComponent<Image>();
		// The animation frames are every sprite loaded under Combat/Boosts with the prefab's name,
		// and the array is empty if there are none.
		boost.animSprites = Resources.LoadAll<Sprite>("Combat/Boosts/" + prefab.name);
		// Only the missiles boost gets a bullet prefab, the same path that is registered with
		// CombatBullet.
		if (boost is CombatMissilesBoost)
			((CombatMissilesBoost) boost).bulletPrefab = Resources.Load<GameObject>("Prefabs/CombatBullet");
		if (boost is CombatFlareBoost)
			prefab.transform.Find("Light").GetComponent<SpriteRenderer>();
	}

	// an effect of the combat's object pool: an animated sprite that goes back to the pool when played
	private static void combatEffect(GameObject prefab) {
		prefab.tag = "CombatFX";
		// The effect's sprite is loaded by the prefab's name, so each effect name needs a sprite
		// under Combat/Anims.
		prefab.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Combat/Anims/" + prefab.name);
		prefab.AddComponent<AnimScript>();
	}

	// a report of a fight: result, opponent, loot, the ships sent (after the margin) and the mothership, the revenge
	private static void combatReport(GameObject prefab) {
		CombatReport report = prefab.AddComponent<CombatReport>();
		Transform t = prefab.transform;
		report.goResult = t.Find("Result").gameObject;
		report.txName = t.Find("Name").GetComponent<Text>();
		report.txAlliance = t.Find("Alliance").GetComponent<Text>();
		// goDefMedals is the Medals object, and txMedals is its Text child.
		report.goDefMedals = t.Find("Medals").gameObject;
		report.txMedals = t.Find("Medals/Text").GetComponent<Text>();
		report.txDamage = t.Find("Damage").GetComponent<Text>();
		report.txMedalsDif = t.Find("MedalsDif").GetComponent<Text>();
		report.txTimestamp = t.Find("Time").GetComponent<Text>();
		report.txMetal = t.Find("Loot/Metal/Text").GetComponent<Text>();
		report.txDiamond = t.Find("Loot/Diamond/Text").GetComponent<Text>();
		report.txZion = t.Find("Loot/Zion/Text").GetComponent<Text>();
		report.tShips = t.Find("Ships");
		report.tShips.Find("Margin");
		report.iMotherShip = t.Find("MotherShip").GetComponent<Image>();
		report.txMotherLevel = t.Find("MotherShip/Level/Text").GetComponent<Text>();
		report.goRevenge = t.Find("Revenge").gameObject;
		// Each report builds its ship rows from the ReportShip prefab under tShips.
		report.shipPrefab = Resources.Load<GameObject>("Prefabs/ReportShip");
	}

	// scene 3: the base is under attack
	private static void underAttack() {
		// The Canvas root is made inside this expression, and txTime is its Time child's Text.
		add<UnderAttack>("UnderAttack").txTime = add<RectTransform>("Canvas").Find("Time").GetComponent<Text>();
	}
}
