/*
 * Awake makes this the static instance and builds a CombatManager over Game.instance.combatData,
 * generating test data first when none is set. Start wires the buttons and, once a defender
 * exists, setTarget places the defenses, starts the manager and fills the skill bar. Taps reach
 * onClick and holds reach setHoldDeployment from outside this class. Update then repeats ship
 * deployment during a hold, advances the manager in fixed cycles, feeds the damage to the UI
 * animation and redraws the skill bar when energy or mothership life changes. When the manager
 * reports the end, the result is saved at once and the result screen opens a second later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;

// The combat scene: builds the defender's base, offers the attacker's ships, mothership, abilities and boosts on
// the skill bar, deploys the selected one where the player taps (ships also while holding), steps the fight and
// opens the result at its end.
public class CombatController : MonoBehaviour {
	/// <summary>
	/// Fixed simulation step in seconds; Update runs as many manager cycles as the gathered frame
	/// time covers, and CombatManager.save uses the same 0.03 to turn cycles into seconds.
	/// </summary>
	private const float CYCLE_SECONDS = 0.03f;
	/// <summary>
	/// Real-time gap between ships deployed during a hold, about eight ships a second.
	/// </summary>
	private const float HOLD_SECONDS = 0.12f;
	/// <summary>
	/// Used by createShip for every tapped or held deployment; drones spawned by the manager use 0
	/// instead.
	/// </summary>
	private const float WARP_DISTANCE = 8.05f;
	/// <summary>
	/// Indexed by boost cfgId minus 1 in deployBoost, so boost cfgIds must run from 1 in exactly
	/// this order.
	/// </summary>
	private static readonly string[] BOOST_PREFABS = {
		"CombatHealBoost", "CombatMissilesBoost", "CombatFlareBoost", "CombatFreezeDefenseBoost", "CombatFreezeShieldBoost"
	};

	/// <summary>
	/// Set in Awake; CombatManager.addMSDrone spawns drones through it.
	/// </summary>
	public static CombatController instance;
	/// <summary>
	/// Static, so the atlas is loaded on the first getAtlas call and kept across scene loads.
	/// </summary>
	private static SpriteAtlas atlas;

	// Map containers (one frame: missiles move from the boosts' container to its parent) and the HUD
	public Transform tShips, tDefenses, tBoosts;
	/// <summary>
	/// tSkills receives the skill buttons, tTarget shows the defender's name, alliance and medals,
	/// and tResources and tDamage are handed to CombatUIAnim.
	/// </summary>
	public Transform tSkills, tResources, tDamage, tTarget;
	public Text txEnergy;
	public Button btNext, btExit;
	public ResultController resultController;

	/// <summary>
	/// The fight's input, read from Game.instance.combatData in Awake.
	/// </summary>
	private CombatLoadingData data;
	private CombatManager manager;
	private CombatUIAnim uiAnim;
	/// <summary>
	/// The skill the next tap deploys; it is null when selectDefault finds nothing enabled, and
	/// onClick then ignores taps.
	/// </summary>
	private ICombatSelect selected;
	private List<ICombatSelect> skills = new List<ICombatSelect>();
	/// <summary>
	/// Ability buttons by cfgId, kept apart from skills because an ability fires on click instead
	/// of being selected.
	/// </summary>
	private Dictionary<int, Transform> abilityButtons = new Dictionary<int, Transform>();
	/// <summary>
	/// Set when the mothership is deployed; each ability is initialised with it.
	/// </summary>
	private CombatMotherShip motherShip;
	/// <summary>
	/// World point of the current hold with z forced to 0; null when no hold is active and after
	/// the fight ends.
	/// </summary>
	private Vector3? holdPosition;
	/// <summary>
	/// elapsed keeps unspent frame time toward the next cycle; nextHoldDeploy is the
	/// realtimeSinceStartup at which the next held ship may go.
	/// </summary>
	private float elapsed, nextHoldDeploy;
	/// <summary>
	/// started flips on the first deployment, after which the fight steps and Exit finishes it
	/// instead of leaving; ended stops Update and further taps.
	/// </summary>
	private bool targetLoaded, started, ended, shownMotherAlive;
	/// <summary>
	/// shipCount gives each created ship a higher sorting order; shownEnergy holds -1 until
	/// refreshSkills first records the energy.
	/// </summary>
	private int shipCount, shownEnergy = -1;

	private void Awake() {
		instance = this;
		// Without combat data the scene runs alone, with generated sides.
		if (Game.instance.combatData == null) {
			createTestData();
		}
		data = Game.instance.combatData;
		// The manager's constructor also sets CombatManager.instance.
		manager = new CombatManager(data);
	}

	private void Start() {
		btNext.onClick.AddListener(onNext);
		btExit.onClick.AddListener(onExit);
		// Without a defender, setTarget waits for a later call and Update does nothing until it
		// has run.
		if (data.defender != null) {
			setTarget();
		}
	}

	private void Update() {
		// Nothing runs before the target is built, because uiAnim and the skill bar do not exist
		// yet, nor after the end.
		if (!targetLoaded || ended) {
			return;
		}
		// The mothership check is needed because CombatMotherShipInfo is also a CombatShipInfo;
		// boosts are excluded as well, so only regular ships repeat during a hold.
		if (holdPosition != null && Time.realtimeSinceStartup >= nextHoldDeploy && selected is CombatShipInfo
		    && !(selected is CombatMotherShipInfo)) {
			nextHoldDeploy = Time.realtimeSinceStartup + HOLD_SECONDS;
			deployShip((CombatShipInfo) selected, (Vector3) holdPosition, (Vector3) holdPosition);
		}
		if (started) {
			// Capped at ten cycles, so after a long frame at most 0.3 s of fight is caught up and
			// the rest is dropped. Example: a 0.05 s frame with 0.02 left over gives 0.07, two
			// cycles run and 0.01 carries over.
			elapsed = Mathf.Min(elapsed + Time.deltaTime, 10 * CYCLE_SECONDS);
			// Checking isFinished inside the loop stops stepping in the very cycle that ends the
			// fight.
			while (elapsed >= CYCLE_SECONDS && !manager.isFinished()) {
				elapsed -= CYCLE_SECONDS;
				manager.run();
			}
		}
		uiAnim.run(manager.getDamage());
		// Redraw only when energy or mothership life changed; select and onDeploy redraw for the
		// other changes.
		if (manager.getEnergy() != shownEnergy || manager.isMotherAlive() != shownMotherAlive) {
			refreshSkills();
		}
		// ended keeps this branch from running twice, so saving and opening the result happen
		// once.
		if (manager.isFinished()) {
			ended = true;
			holdPosition = null;
			// Saved before the result screen opens; save itself also ignores repeats and fights
			// where nothing was deployed.
			manager.save();
			Invoke("openResult", 1f);
		}
	}

	private void openResult() {
		resultController.open();
	}

	#region target
	public bool isTargetLoaded() {
		return targetLoaded;
	}

	public void setTarget() {
		// A second call would duplicate the defenses and the skill buttons.
		if (targetLoaded) {
			return;
		}
		CombatLoadingData.Defender defender = data.defender;
		foreach (CombatLoadingData.Defense def in defender.defenses) {
			GameObject go = (GameObject) Instantiate(Resources.Load("Prefabs/CombatDefense"), tDefenses);
			go.tag = "Defense";
			go.transform.localPosition = new Vector3(def.position.x, def.position.y, 0);
			CombatDefense defense = go.GetComponent<CombatDefense>();
			// A defense whose HQ level is 0 or less borrows the player's HQ level.
			defense.init(def.cfgId, def.level, def.shieldLevel, defender.hqLevel > 0 ? defender.hqLevel : data.attacker.hqLevel);
			// Defenses of level 0 are added unbuilt, so they neither give nor take AMP bonuses.
			manager.addDefense(defense, def.level > 0);
		}
		// Must follow every addDefense: the generator's health is the sum of the others, and the
		// AMP bonuses need every neighbour present.
		manager.start();
		uiAnim = new CombatUIAnim(defender.resources, data.attacker.hasZion, tResources, tDamage);

		// Only target and revenge fights show the defender panel, because daily targets are
		// excluded here.
		bool isPlayer = manager.isRegularTarget(false);
		tTarget.gameObject.SetActive(isPlayer);
		if (isPlayer) {
			tTarget.Find("Name").GetComponent<Text>().text = defender.name;
			tTarget.Find("Alliance").GetComponent<Text>().text = defender.allianceName;
			tTarget.Find("Medals").GetComponent<Text>().text = NumberUtils.format(defender.medals);
		}
		// Next is offered only when searching targets; its label shows the metal price for the
		// player's HQ level.
		btNext.gameObject.SetActive(data.actionEnum == ActionEnum.COMBAT_TARGET);
		btNext.transform.Find("Price").GetComponent<Text>().text = NumberUtils.format(CombatManager.getAttackPrice(data.attacker.hqLevel).metal);

		// Skills come last, after manager.start, since isEnabled reads the manager's energy.
		createSkills();
		targetLoaded = true;
	}

	private void onNext() {
		GameResources price = CombatManager.getAttackPrice(data.attacker.hqLevel);
		// Next is refused once the fight has started or when the player cannot pay hqLevel squared
		// times 100 metal; HQ 5 costs 2500.
		if (started || !data.attacker.resources.contains(price)) {
			return;
		}
		// Pays by adding the negated price to the player's resources.
		data.attacker.resources.add(price.invert());
		Game.instance.searchNextTarget();
	}

	private void onExit() {
		if (ended) {
			return;
		}
		// During the fight Exit ends it through the manager, so Update then saves and shows the
		// result; before it the player leaves with no result.
		if (started) {
			manager.finish();
		} else {
			Game.instance.changeToRegion();
		}
	}
	#endregion

	#region skill bar
	private void createSkills() {
		foreach (CombatShipInfo info in data.attacker.ships) {
			// Ship types with none left get no button.
			if (info.quantity > 0) {
				addSkill("Ship" + info.getCfgId(), info, true);
			}
		}
		CombatMotherShipInfo msInfo = data.attacker.motherShip;
		// Abilities only get buttons when the mothership is available; each click uses its ability
		// at once.
		if (msInfo.isAvailable()) {
			addSkill("MotherShip", msInfo, false);
			foreach (CfgMotherShipAbility cfg in Game.instance.getCfgMsAbilities()) {
				if (!msInfo.isAbilityAvailable(cfg.getCfgId())) {
					continue;
				}
				Transform tButton = newSkill("Ability" + cfg.getCfgId());
				CfgMotherShipAbility cfgAbility = cfg;
				// Each listener captures its own cfg and button.
				tButton.GetComponent<Button>().onClick.AddListener(() => useAbility(cfgAbility, tButton));
				abilityButtons.Add(cfg.getCfgId(), tButton);
			}
		}
		foreach (CombatBoostInfo info in data.attacker.boosts) {
			addSkill("Boost" + info.getCfgId(), info, true);
			// The energy label is written once here and is not redrawn later.
			info.getTransform().Find("Energy").GetComponent<Text>().text = info.getEnergyRequired().ToString();
		}
		// Boosts are never picked by default.
		selectDefault();
	}

	private Transform newSkill(string name) {
		Transform tButton = ((GameObject) Instantiate(Resources.Load("Prefabs/CombatSkill"), tSkills)).transform;
		tButton.name = name;
		return tButton;
	}

	private void addSkill(string name, ICombatSelect skill, bool setSprite) {
		skill.setTransform(newSkill(name), setSprite);
		skill.getTransform().GetComponent<Button>().onClick.AddListener(() => select(skill));
		skills.Add(skill);
	}

	private void select(ICombatSelect skill) {
		// A disabled skill cannot be selected, but the bar redraws either way.
		if (isEnabled(skill)) {
			selected = skill;
		}
		refreshSkills();
	}

	private void selectDefault() {
		// First enabled non-boost skill in creation order, so ships come before the mothership;
		// null when none is enabled.
		selected = skills.Find(skill => !(skill is CombatBoostInfo) && isEnabled(skill));
		refreshSkills();
	}

	private bool isEnabled(ICombatSelect skill) {
		CombatBoostInfo boost = skill as CombatBoostInfo;
		if (boost != null) {
			// A boost needs to be available and to cost no more than the current energy.
			return boost.isAvailable() && boost.getEnergyRequired() <= manager.getEnergy();
		}
		if (skill is CombatMotherShipInfo) {
			// The mothership can be deployed once per fight.
			return !manager.wasMotherUsed();
		}
		// Any other skill on the bar is a ship, so the cast holds.
		return ((CombatShipInfo) skill).quantity > 0;
	}

	private void refreshSkills() {
		shownEnergy = manager.getEnergy();
		shownMotherAlive = manager.isMotherAlive();
		txEnergy.text = shownEnergy.ToString();
		foreach (ICombatSelect skill in skills) {
			Transform tButton = skill.getTransform();
			General.setMaterialInChildren(tButton, isEnabled(skill) ? null : General.grayScale);
			tButton.Find("Selected").gameObject.SetActive(skill == selected);
			// The exact type check keeps the mothership button, whose info derives from
			// CombatShipInfo, from showing a quantity.
			if (skill.GetType() == typeof(CombatShipInfo)) {
				tButton.Find("Quantity/Text").GetComponent<Text>().text = ((CombatShipInfo) skill).quantity.ToString();
			}
		}
		foreach (KeyValuePair<int, Transform> ability in abilityButtons) {
			// Only abilities still available are recoloured; they stay grey while the mothership
			// is not alive, which includes before its deployment.
			if (data.attacker.motherShip.isAbilityAvailable(ability.Key)) {
				General.setMaterialInChildren(ability.Value, shownMotherAlive ? null : General.grayScale);
			}
		}
	}
	#endregion

	#region deployment
	public void onClick(Vector3 pos, Vector3 target) {
		if (!targetLoaded || ended || selected == null) {
			return;
		}
		// Both points are flattened onto the map plane.
		pos.z = target.z = 0;
		if (selected is CombatBoostInfo) {
			deployBoost((CombatBoostInfo) selected, pos);
		} else {
			deployShip((CombatShipInfo) selected, pos, target);
		}
	}

	/// <summary>
	/// null ends the hold; otherwise the point is kept with z set to 0.
	/// </summary>
	public void setHoldDeployment(Vector3? pos) {
		holdPosition = pos;
		if (pos != null) {
			holdPosition = new Vector3(pos.Value.x, pos.Value.y, 0);
		}
	}

	private void deployShip(CombatShipInfo info, Vector3 pos, Vector3 target) {
		if (info is CombatMotherShipInfo) {
			// Further taps after the mothership was deployed are ignored.
			if (manager.wasMotherUsed()) {
				return;
			}
			motherShip = (CombatMotherShip) createShip(info, pos, target, WARP_DISTANCE, General.SORT_LAYER_SHIPS_MS);
			manager.addMotherShip(motherShip);
		} else {
			// When create returns false, nothing is spawned and the fight does not start.
			if (!info.create()) {
				return;
			}
			manager.addShip(createShip(info, pos, target, WARP_DISTANCE, getSortingLayer(info.getCfgId())));
		}
		onDeploy();
	}

	// The ship warps in from warpDistance below pos (world units) and arrives there facing target.
	public CombatShip createShip(CombatShipInfo info, Vector3 pos, Vector3 target, float warpDistance, int sortingLayer) {
		string prefab = info is CombatMotherShipInfo ? "Prefabs/CombatMotherShip" : "Prefabs/CombatShip";
		GameObject go = (GameObject) Instantiate(Resources.Load(prefab), tShips);
		go.tag = "Ship";
		go.transform.localPosition = pos;
		// localPosition places it at pos inside tShips, then the world offset lowers it by
		// warpDistance.
		go.transform.position -= new Vector3(0, warpDistance, 0);
		CombatShip ship = go.GetComponent<CombatShip>();
		ship.init(info, target);
		// Every new ship is ordered above all earlier ones within its sorting layer.
		ship.setOrder(++shipCount, sortingLayer);
		return ship;
	}

	private void deployBoost(CombatBoostInfo info, Vector3 pos) {
		int energy = info.getEnergyRequired();
		if (!info.isAvailable() || energy > manager.getEnergy()) {
			return;
		}
		// Boost cfgId 1 maps to the first prefab name, cfgId 5 to the last.
		GameObject go = (GameObject) Instantiate(Resources.Load("Prefabs/" + BOOST_PREFABS[info.getCfgId() - 1]), tBoosts);
		CombatBoostBase boost = go.GetComponent<CombatBoostBase>();
		// The boost is told the cycle it starts in.
		boost.init(info, pos, manager.getCycleCount());
		info.incrementUsage();
		manager.addBoost(boost, energy);
		onDeploy();
	}

	private void useAbility(CfgMotherShipAbility cfg, Transform tButton) {
		CombatMotherShipInfo msInfo = data.attacker.motherShip;
		// An ability needs a living mothership and must still be available, and it is refused
		// after the end.
		if (ended || !manager.isMotherAlive() || !msInfo.isAbilityAvailable(cfg.getCfgId())) {
			return;
		}
		string code = cfg.getCode().ToLower();
		// The ability type comes from the lowercase code: one containing drone, else one
		// containing invis, anything else becomes CombatMSRage.
		CombatMSAbilityBase ability = code.Contains("drone") ? (CombatMSAbilityBase) new CombatMSDrones()
			: code.Contains("invis") ? (CombatMSAbilityBase) new CombatMSInvisibility() : new CombatMSRage();
		ability.init(motherShip, cfg, tButton, manager.getCycleCount());
		msInfo.setUsedAbility(cfg.getCfgId());
		manager.addMSAbility(ability);
	}

	private void onDeploy() {
		if (!started) {
			// The first deployment hides Next, so no new target can be searched mid-fight.
			started = true;
			btNext.gameObject.SetActive(false);
		}
		// After a boost, or when the selected skill has run out, selection returns to the default;
		// otherwise it stays.
		if (selected is CombatBoostInfo || !isEnabled(selected)) {
			selectDefault();
		} else {
			refreshSkills();
		}
	}

	/// <summary>
	/// Ship cfgIds 1 and 7 draw in the smallest layer, 2 to 4 in the small one, 5 and 8 in the
	/// medium one and any other id in the large one.
	/// </summary>
	private static int getSortingLayer(int cfgId) {
		switch (cfgId) {
			case 1:
			case 7:
				return General.SORT_LAYER_SHIPS_XS;
			case 2:
			case 3:
			case 4:
				return General.SORT_LAYER_SHIPS_S;
			case 5:
			case 8:
				return General.SORT_LAYER_SHIPS_M;
			default:
				return General.SORT_LAYER_SHIPS_L;
		}
	}
	#endregion

	public static SpriteAtlas getAtlas() {
		if (atlas == null) {
			atlas = Resources.Load<SpriteAtlas>("Combat/CombatAtlas");
		}
		return atlas;
	}

	// Sorting order of a structure at a tile of the map (as in the region).
	public static int getTerrainPositionOrder(Vector3 localPosition) {
		// Lowest on the diagonal where x plus y is 26 and rising away from it on both sides; x
		// plus y of 20 gives 4 + 6 × 2 = 16. The int cast truncates toward zero.
		return 4 + Mathf.Abs((int) (localPosition.x + localPosition.y) - 26) * 2;
	}

	#region test mode (no user: the scene is played alone)
	public void resetTest() {
		// With combatData cleared, the next Awake of this controller builds fresh test data.
		Game.instance.combatData = null;
		SceneManager.LoadScene(2);
	}

	private void createTestData() {
		Game.instance.loadCombatCfgs();
		CombatLoadingData test = new CombatLoadingData();
		test.attacker.motherShip = new MotherShip(null).getCombatInfo();
		foreach (CfgShip cfg in Game.instance.getCfgShips()) {
			// Every ship type is offered, each built with the same arguments.
			test.attacker.ships.Add(new CombatShipInfo(cfg, 10, 1));
		}
		test.setDefender();
		test.defender.resources = new GameResources(10000, 10000, 1000);
		test.defender.defenses = new List<CombatLoadingData.Defense>();
		// Defense 1 sits at (11, 11); each other cfgId lines up at y 20, 2.5 apart, so cfgId 4 is
		// at x 10.
		test.defender.defenses.Add(new CombatLoadingData.Defense(1, new Vector3(11, 11), 1, 0));
		for (int cfgId = 2; cfgId <= Game.instance.getCfgDefenses().Count; cfgId++) {
			test.defender.defenses.Add(new CombatLoadingData.Defense(cfgId, new Vector3(2.5f * cfgId, 20), 1, 0));
		}
		Game.instance.combatData = test;
	}
	#endregion
}
