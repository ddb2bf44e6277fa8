/*
 * Drives the building modal, which opens either for the building selected in the region or for an
 * unbuilt config id, and shows a details tab, an upgrade/build tab and an action strip with price,
 * requirements or a running upgrade. open() resolves the structure and its config, sets the title
 * and image, then openTab fills the chosen tab and calls showActions, which sets
 * requirementsNeeded for onUpgrade to read. run() compares the live building against the
 * isWorking/isUpgrading snapshots taken in open and reopens the modal when either finishes. On the
 * headquarters upgrade tab a hint suggests what to build or upgrade next, chosen by setTip from
 * new-building, priority-upgrade and pending-experience checks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class BuildingController : LazyModalBaseController {

	/// <summary>
	/// Compared against config ids in setDetailsCapacityRow to choose getBunkerCapacity over
	/// getMarketCapacity.
	/// </summary>
	private const int ID_BUNKER = 11;

	private Transform tDetails, tUpgrade, tActions, tHint;
	private UnityEngine.Object prefabUnlockItem;
	private UIAnimation requirementAnim, hintAnim;

	private int _cfgId;
	/// <summary>
	/// inDetailsTab lets upgradeDetails reopen on the same tab. requirementsNeeded starts true, so
	/// onUpgrade stays blocked until showActions has checked requirements. The loaded flags are
	/// reset on every open. isWorking and isUpgrading are snapshots that run compares with the live
	/// building to detect a finished job.
	/// </summary>
	private bool inDetailsTab = true, requirementsNeeded = true, _detailsLoaded, _upgradeLoaded, isWorking, isUpgrading;

	public override void open () {
		open(true);
	}

	public void open (bool details) {

		// _init runs before the building-side check, so the panel is set up even when the method
		// returns early.
		_init();

		// BUILDING SIDE
		if (!RegionController.instance.isBuildingSide) {
			return;
		}

		// BUILDING
		setStructure(RegionController.instance.getBuildingSelected());

		// TITLE
		CfgBuilding cfg = getCfgBuilding();
		setTitle("building." + cfg.getCode() + ".name");

		// OPEN
		base.open();
		// If the base open refused, stop before writing anything into the panel.
		if (!canOpen) {
			return;
		}

		// LOADED TABS
		_detailsLoaded = false;
		_upgradeLoaded = false;

		// TOP RIGHT
		Image image = tPanel.Find("Right/Wrapper/Image").GetComponent<Image>();
		image.sprite = General.getSprite(RegionController.getBuildingAtlas(), cfg.getCode());
		image.SetNativeSize();
		image.GetComponent<RectTransform>().anchoredPosition = cfg.getModalAdjustment();

		// IS WORKING
		if (building != null) {
			isUpgrading	= building.isUpgrading();
			isWorking	= building.isWorking();
		}

		// TABS
		GameObject tabs = tPanel.Find("Tabs/Tabs").gameObject;
		Transform upgradeTab = tPanel.Find("Tabs/Tabs/Upgrade");
		// At max level there is no next level to show, and openUpgrade and showActions both read
		// getLevelInfo(currentLevel + 1), so the tab row is hidden and the details tab forced.
		if (getCurrentLevel() >= cfg.getMaxLevel()) {
			tabs.SetActive(false);
			details = true;
		} else {
			tabs.SetActive(true);
			// Level 0 means nothing is built yet, so the second tab reads "build" instead of
			// "upgrade".
			string tabText = Language.get("building.details.tab." + (building == null ? "build" : "upgrade"));
			upgradeTab.GetComponent<Text>().text = tabText;
		}

		// OPEN TAB
		if (details) {
			openTab(tPanel.Find("Tabs/Tabs/Details"));
		} else {
			openTab(upgradeTab);
		}
	}

	/// <summary>
	/// An existing building's config wins; otherwise the id stored by openNewOnDetails or
	/// onRequirement is used.
	/// </summary>
	public CfgBuilding getCfgBuilding () {
		if (building != null) {
			return building.getCfg();
		}
		return Game.instance.getCfgBuilding(_cfgId);
	}

	/// <summary>
	/// 0 stands for "not built", which makes currentLevel + 1 equal 1 for a new building.
	/// </summary>
	private int getCurrentLevel() {
		return building == null ? 0 : building.getLevel();
	}

	/// <summary>
	/// Only marks the tab as loaded; open clears the flag, so this runs once per opening.
	/// </summary>
	private void setDetailsTab (CfgBuilding cfg) {
		_detailsLoaded = true;

	}

	private void setUpgradeTab (CfgBuilding cfg) {
		_upgradeLoaded = true;
	}

	/// <summary>
	/// Sets the section, caches the tab, action and hint transforms, writes the fixed labels, loads
	/// the unlock item prefab and wires the tab and button listeners. Must run before open uses
	/// tDetails, tUpgrade, tActions or tHint.
	/// </summary>
	protected override bool init () {
		section = SectionEnum.BUILDING_DETAILS;

		// TABS
		tPanel.Find("Tabs/Tabs/Details").GetComponent<Text>().text = Language.get("building.details.tab.info");
		tDetails	= tPanel.Find("Tabs/Contents/Details");
		tUpgrade	= tPanel.Find("Tabs/Contents/Upgrade");
		tUpgrade.Find("Details/Experience/Label").GetComponent<Text>().text = Language.get("building.details.experience");
		tUpgrade.Find("Details/Time/Label").GetComponent<Text>().text = Language.get("building.details.constructionTime");
		tUpgrade.Find("Details/Unlock/Label").GetComponent<Text>().text = Language.get("building.details.unlock");

		// ACTIONS
		tActions = tPanel.Find("Actions");
		tActions.Find("Upgrading/Cancel/Text").GetComponent<Text>().text = Language.get("building.details.button.cancel");
		tActions.Find("Requirements/Label").GetComponent<Text>().text = Language.get("building.details.require");

		// HINT
		tHint = tPanel.Find("Hint");

		// PREFABS
		prefabUnlockItem = Resources.Load("Prefabs/Unlock");

		// LISTENERS
		setTabs (tPanel.Find("Tabs/Tabs"), openTab);
		setListener(tActions.Find("Upgrade/Price/Button"), onUpgrade);
		setListener(tActions.Find("Upgrading/Cancel"), onCancelUpgrade);
		setListener(tActions.Find("Requirements/Requirement/HQ"), onRequirement);
		setListener(tActions.Find("Requirements/Requirement/XP"), onXPRequirement);

		return true;
	}

	/// <summary>
	/// Any tab not named "Details" is treated as the upgrade tab. showActions runs after the tab is
	/// filled so requirementsNeeded matches the current state.
	/// </summary>
	public void openTab (Transform tab) {
		if (tab.name == "Details") {
			inDetailsTab = true;
			openDetails();
		} else {
			inDetailsTab = false;
			openUpgrade();
		}
		showActions();
		General.openTab (tab);
	}

	private void openDetails () {

		// DETAILS
		CfgBuilding cfg = getCfgBuilding();
		if (!_detailsLoaded) {
			this.setDetailsTab(cfg);
		}
		// showDif false means the rows show only current values, with no "+" differences.
		setDetailsTopRows(tDetails, cfg, getCurrentLevel(), false);

		// TEXT
		Text descriptionText = tDetails.Find("Text Section/Text").GetComponent<Text>();
		// The description text takes a newline as its parameter.
		descriptionText.text = Language.get("building." + cfg.getCode() + ".description", new string[]{Environment.NewLine});

		// HINT
		tHint.gameObject.SetActive(false);
	}

	private void openUpgrade () {
		CfgBuilding cfg = getCfgBuilding();
		if (!_upgradeLoaded) {
			this.setUpgradeTab(cfg);
		}

		// DETAILS
		int currentLevel = getCurrentLevel();
		setDetailsTopRows(tUpgrade, cfg, currentLevel, true);

		// Reads the next level, which is valid because open hides the tabs at max level.
		CfgLevelInfo cfgLevelInfo = cfg.getLevelInfo(currentLevel + 1);
		GameResources price = cfgLevelInfo.getPrice();
		setUnlock(cfg, currentLevel + 1);

		tUpgrade.Find("Details/Experience/Value").GetComponent<Text>().text = NumberUtils.format(price.getExperiencePoints());
		tUpgrade.Find("Details/Time/Value").GetComponent<Text>().text = NumberUtils.secondsToTime(cfgLevelInfo.getConstructionSeconds());

		// HINT
		bool isSetTip = cfg.getId() == Game.ID_HEADQUARTER && setTip(price);
		tHint.gameObject.SetActive(isSetTip);
		if (isSetTip) {
			startHintAnim();
		}
	}

	/// <summary>
	/// A running fade is finished first, and the wrapper and panel are put back to fixed positions
	/// before the moves are added, so every opening starts the animation from the same place.
	/// </summary>
	private void startHintAnim () {
		if (hintAnim != null && hintAnim.isActive()) {
			hintAnim.finish();
		}
		Transform wrapper = tHint.Find("P@P");
		wrapper.localPosition = new Vector3(-200f, wrapper.localPosition.y);
		Transform holder = tHint.Find("Panel");
		holder.localPosition = new Vector3(holder.localPosition.x, 0f);
		AnimationManager.addMove (wrapper.gameObject, 0.6f, 0.1f, new Vector3(200f, 0f, 0f));
		AnimationManager.addMove (holder.gameObject, 0.6f, 0.1f, new Vector3(0f, 100f, 0f));
		hintAnim = AnimationManager.addFade (holder.Find("Wrapper").gameObject, 1f, 0.6f, true);
	}

	/// <summary>
	/// At max level the whole strip is hidden. While upgrading, only the cancel group shows.
	/// Otherwise it shows the price and button, and, when requirements are unmet, a requirement
	/// badge.
	/// </summary>
	private void showActions () {

		bool upgradingText = false;
		bool upgradeButton = false;
		bool requirements  = false;

		if (getCurrentLevel() >= getCfgBuilding().getMaxLevel()) {
			tActions.gameObject.SetActive(false);
			return;
		}
		tActions.gameObject.SetActive(true);

		Transform tUpgrade 		= tActions.Find("Upgrade");
		GameObject upgrade 		= tUpgrade.gameObject;
		GameObject upgrading 	= tActions.Find("Upgrading").gameObject;
		GameObject goRequirements= tActions.Find("Requirements").gameObject;

		// UPGRADING
		if (building != null && building.isUpgrading()) {
			upgradingText = true;
		}

		// UPGRADE
		else {
			upgradeButton = true;

			int currentLevel 			 = getCurrentLevel();
			CfgBuilding cfgBuilding 	 = getCfgBuilding();
			CfgLevelInfo cfgLevelInfo 	 = cfgBuilding.getLevelInfo(currentLevel + 1);
			GameResources priceNeeded 	 = cfgLevelInfo.getPrice();

			Transform panelPrice = tUpgrade.Find("Price");
			PriceUtils priceUtils = new PriceUtils (priceNeeded);
			priceUtils.setPrice(panelPrice, Region.instance.getResources());
			// Counts existing structures of this config, plus one when building a new one, so the
			// new instance is part of the check. Example: two mines exist and currentLevel is 0,
			// so isFulfilled(3, 1) is asked.
			int totalProducers 			 = (currentLevel == 0 ? 1 : 0) + Region.instance.countCfgStructure(cfgBuilding);

			// BUTTON
			Transform button = panelPrice.Find("Button");
			Text buttonText  = panelPrice.Find("Button/Text").GetComponent<Text>();
			buttonText.text = Language.get ("building.details.button." + (currentLevel == 0 ? "build" : "upgrade"));

			// REQUIREMENTS
			if (cfgBuilding.isFulfilled(totalProducers, currentLevel + 1)) {
				requirementsNeeded = false;
				button.GetComponent<Image>().material = null;
			} else {
				requirementsNeeded = true;
				button.GetComponent<Image>().material = General.grayScale;

				int xpLevel = cfgLevelInfo.getRequirements().getXpLevel();
				// A non-zero xpLevel is shown with the XP icon. Otherwise the HQ icon shows the
				// building level from getLevelRequirements. Example: xpLevel 0 and required
				// building level 5 give the HQ icon with "5".
				int level 	= xpLevel == 0 ? cfgBuilding.getLevelRequirements(totalProducers, currentLevel + 1).getBuildingLevel() : xpLevel;

				goRequirements.transform.Find("Requirement/XP").gameObject.SetActive(xpLevel != 0);
				goRequirements.transform.Find("Requirement/HQ").gameObject.SetActive(xpLevel == 0);
				goRequirements.transform.Find("Requirement/Level/Text").GetComponent<Text>().text = level.ToString();

				requirements = true;
			}
		}

		// SET
		upgrade.SetActive (upgradeButton);
		upgrading.SetActive (upgradingText);

		// SHOW REQUIREMENTS
		if (requirements) {
			// Moves the upgrade panel 100 units left to make room for the requirement badge, and
			// puts it back to zero when there is none.
			tUpgrade.GetComponent<RectTransform>().anchoredPosition = new Vector3(-100, 0);
			goRequirements.SetActive (true);
		} else {
			tUpgrade.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
			goRequirements.SetActive (false);
		}
	}

	/// <summary>
	/// Does nothing for an unbuilt config. While a job runs, the title is refreshed. When the
	/// building stops reporting it, the flag is cleared and the modal reopened so the new level's
	/// values appear.
	/// </summary>
	public override void run () {
		if (building == null) {
			return;
		}
		if (isWorking) {
			if (building.isWorking()) {
				updateTitle(false);
			} else {
				isWorking = false;
				upgradeDetails();
				updateTitle(true);
			}
		} else if (isUpgrading) {
			if (building.isUpgrading()) {
				updateTitle(false);
			} else {
				isUpgrading = false;
				upgradeDetails();
				updateTitle(true);
			}
		}
	}

	/// <summary>
	/// Reselects the building before reopening, then returns to the tab the user was on.
	/// </summary>
	private void upgradeDetails () {
		RegionController.instance.setStructureSelected (building, true);
		open(inDetailsTab);
	}

	/// <summary>
	/// With unmet requirements, the XP and HQ icons turn red and the requirement group pulses. A
	/// pulse that is already running is not restarted, and endRequirementAnim restores white.
	/// Otherwise a new building is added from _cfgId, or an existing one checked and paid. Success
	/// closes the modal, and a failed response is passed to parse together with onUpgrade.
	/// </summary>
	private void onUpgrade () {
		if (requirementsNeeded) {
			if (requirementsNeeded && (requirementAnim == null || !requirementAnim.isActive())) {
				Transform requirements = tActions.Find ("Requirements");
				requirements.Find("Requirement/XP").GetComponent<Image>().color = UIColor.LIGHT_RED;
				requirements.Find("Requirement/HQ").GetComponent<Image>().color = UIColor.LIGHT_RED;
				requirementAnim = AnimationManager.addScaleUpDown (requirements.gameObject, 0.1f * 1.5f, 1, 1.13f);
				requirementAnim.setCallBack(endRequirementAnim);
			}
			return;
		}
		Response response;
		if (building == null) {
			response = Region.instance.addStructure(_cfgId, true);
		} else {
			response = BaseStructure.checkAndPay(Region.instance, building, true);
		}
		if (response.result) {
			close(true);
		} else {
			response.parse (onUpgrade);
		}
	}

	private void endRequirementAnim (){
		Transform requirements = tActions.Find("Requirements/Requirement");
		requirements.Find("HQ").GetComponent<Image>().color = UIColor.WHITE;
		requirements.Find("XP").GetComponent<Image>().color = UIColor.WHITE;
	}


	private void onCancelUpgrade () {
		MiniModal.instance.openCancel (building);
	}

	/// <summary>
	/// Old items are destroyed from the last child back, the list is rebuilt, and the section is
	/// shown scrolled to the left only when something unlocks at nextLevel.
	/// </summary>
	private void setUnlock (CfgBuilding cfgBuilding, int nextLevel) {
		Transform unlock = tUpgrade.Find("Details/Unlock");
		Transform list = unlock.Find("ScrollView/Contents");
		for (int i=list.childCount-1; i>=0; i--) {
			GameObject.Destroy (list.GetChild(i).gameObject);
		}
		if (setUnlockItems (list, cfgBuilding, nextLevel)) {
			unlock.gameObject.SetActive(true);
			unlock.Find("ScrollView").GetComponent<ScrollRect>().horizontalNormalizedPosition = 0;
		} else {
			unlock.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The headquarters lists unlocked buildings, defenses and boosts whose required HQ level
	/// equals nextLevel. The three hangars list ships unlocked by that hangar and level, the
	/// laboratory lists technologies, and the mother ship lists components. Any other building adds
	/// nothing, and the result is false.
	/// </summary>
	private bool setUnlockItems (Transform list, CfgBuilding cfgBuilding, int nextLevel) {
		int count = 0;
		Sprite sprite;

		if (cfgBuilding.getId() == Game.ID_HEADQUARTER) {

			List<CfgBaseStructure> buildings = cfgBuilding.getUnlockBuildings(nextLevel);
			List<CfgBaseStructure> defenses  = cfgBuilding.getUnlockDefenses (nextLevel);

			foreach (CfgBaseStructure cfg in buildings) {
				CfgBuilding cfgUnlockBuilding = (CfgBuilding) cfg;
				sprite = General.getSprite(RegionController.getBuildingAtlas(), cfgUnlockBuilding.getCode());
				Vector3 scale = cfgUnlockBuilding.getScale(1.1f);
				Transform unlockObject = createUnlockItem (list, sprite, scale);
				// createUnlockItem returns the image transform, so this nudges the sprite inside
				// its item by the shadow adjustment divided by 3.5.
				unlockObject.localPosition = unlockObject.localPosition + new Vector3(cfgUnlockBuilding.getShadowAdjustment(scale.x)/3.5f, 0, 0);
				count++;
			}

			foreach (CfgBaseStructure cfg in defenses) {
				CfgDefense cfgUnlockDefense = (CfgDefense) cfg;
				sprite = General.getSprite(DefenseBaseController.getAtlas(), cfgUnlockDefense.getCode());
				createUnlockItem (list, sprite, cfgUnlockDefense.getScale(0.8f));
				count++;
			}

			foreach (CfgBoost cfg in Game.instance.getCfgBoosts()) {
				if (cfg.getHQLevelRequired() != nextLevel) {
					continue;
				}
				sprite = Resources.Load<Sprite> ("Laboratory/Techs/" + cfg.getCfgTechnology().getCode());
				createUnlockItem (list, sprite, Vector3.one);
				count++;
			}


		} else if (cfgBuilding.getId() == Game.ID_HANGAR_METAL || cfgBuilding.getId() == Game.ID_HANGAR_DIAMOND || cfgBuilding.getId() == Game.ID_HANGAR_ZION) {
			foreach (CfgShip cfgShip in Game.instance.getCfgShips()) {
				if (!cfgShip.isUnlockedByHangar(cfgBuilding.getId(), nextLevel)) {
					continue;
				}
				sprite = General.getSprite(General.getShipsAtlas (), cfgShip.getSpriteCode(1));
				createUnlockItem (list, sprite, cfgShip.getScale(1f));
				count++;
			}

		} else if (cfgBuilding.getId() == Game.ID_LABORATORY) {
			foreach (CfgTechnology cfgTechnology in Game.instance.getCfgTechnologies()) {
				if (!cfgTechnology.isUnlockedByLaboratory(nextLevel)) {
					continue;
				}
				sprite = Resources.Load<Sprite> ("Laboratory/Techs/" + cfgTechnology.getSpriteCode(1));
				createUnlockItem (list, sprite, Vector3.one);
				count++;
			}
		} else if (cfgBuilding.getId() == Game.ID_MOTHER_SHIP) {
			foreach (CfgMotherShipComponent cfgComponent in Game.instance.getCfgMsComponents()) {
				if (!cfgComponent.isUnlockedByMotherShip(nextLevel)) {
					continue;
				}
				sprite = Resources.Load<Sprite> ("MotherShip/Components/" + cfgComponent.getCode());
				createUnlockItem (list, sprite, Vector3.one);
				count++;
			}
		}
		return count > 0;
	}

	private Transform createUnlockItem (Transform tList, Sprite sprite, Vector3 scale) {
		// The item is scaled back to one after SetParent because reparenting can change its local
		// scale. The per-sprite scale goes on the inner image, and that image transform is
		// returned.
		GameObject newItem   = (GameObject) Instantiate (prefabUnlockItem, Vector3.zero, Quaternion.identity);
		Transform tNewItem   = newItem.transform;
		Image image			 = tNewItem.Find("Mask/Image").GetComponent<Image>();
		image.sprite  		 = sprite;
		image.transform.localScale   = scale;
		tNewItem.SetParent (tList);
		tNewItem.localScale  = Vector3.one;
		return image.transform;
	}


	/// <summary>
	/// The first row holds the building's main stat, the second is used only by the mother ship,
	/// and the third shows resource capacities. Each row hides itself when it does not apply.
	/// </summary>
	private void setDetailsTopRows (Transform tabContent, CfgBuilding cfgBuilding, int currentLevel, bool showDif) {
		Transform details1 = tabContent.Find("Details/First");
		setFirstDetailsRow (details1, cfgBuilding, currentLevel, showDif);

		Transform details2 = tabContent.Find("Details/Second");
		setDetailsRow (details2, cfgBuilding, currentLevel, showDif);

		Transform details3 = tabContent.Find("Details/Capacity/Capacities");
		setDetailsCapacityRow (details3, cfgBuilding, currentLevel, showDif);
	}

	private void setFirstDetailsRow(Transform detailsRow, CfgBuilding cfgBuilding, int currentLevel, bool showDif) {
		// current is null for an unbuilt building, so its value is 0. upgrade is only read on the
		// upgrade tab below max level. Each plus is next minus current.
		CfgLevelInfo current 	= currentLevel == 0 						? null : cfgBuilding.getLevelInfo(currentLevel);
		CfgLevelInfo upgrade	= showDif && currentLevel != cfgBuilding.getMaxLevel()	? cfgBuilding.getLevelInfo(currentLevel + 1) : null;
		int value = 0;
		int plus  = 0;

		switch (cfgBuilding.getId()) {
		case Game.ID_METAL_MINE:
			// The rate is multiplied by 3600 and truncated. Example: rates 0.5 and 0.75 give value
			// 1800 and plus 900.
			value = current == null ? 0 : (int)(current.getProductionRate () * 3600);
			plus  = upgrade == null ? 0 : (int)(upgrade.getProductionRate () * 3600) - value;
			setDetailsRow (detailsRow, "production", "metal", value, plus);
			break;

		case Game.ID_DIAMOND_MINE:
			value = current == null ? 0 : (int)(current.getProductionRate () * 3600);
			plus  = upgrade == null ? 0 : (int)(upgrade.getProductionRate () * 3600) - value;
			setDetailsRow (detailsRow, "production", "diamond", value, plus);
			break;

		case Game.ID_ZION_EXTRACTOR:
			value = current == null ? 0 : (int)(current.getProductionRate () * 3600);
			plus  = upgrade == null ? 0 : (int)(upgrade.getProductionRate () * 3600) - value;
			setDetailsRow (detailsRow, "production", "zion", value, plus);
			break;

		case Game.ID_METAL_BUNKER:
			value = current == null ? 0 : current.getValue();
			plus  = upgrade == null ? 0 : upgrade.getValue() - value;
			setDetailsRow (detailsRow, "capacity", "metal", value, plus);
			break;

		case Game.ID_DIAMOND_BUNKER:
			value = current == null ? 0 : current.getValue();
			plus  = upgrade == null ? 0 : upgrade.getValue() - value;
			setDetailsRow (detailsRow, "capacity", "diamond", value, plus);
			break;

		case Game.ID_ZION_TANK:
			value = current == null ? 0 : current.getValue();
			plus  = upgrade == null ? 0 : upgrade.getValue() - value;
			setDetailsRow (detailsRow, "capacity", "zion", value, plus);
			break;

		case Game.ID_SPACE:
			value = current == null ? 0 : current.getValue();
			plus  = upgrade == null ? 0 : upgrade.getValue() - value;
			setDetailsRow (detailsRow, "space", "space", value, plus);
			break;

		case Game.ID_ROBOTICS:
			value = current == null ? 0 : current.getValue();
			plus  = upgrade == null ? 0 : upgrade.getValue() - value;
			setDetailsRow (detailsRow, "robots", "robot", value, plus);
			break;

		case Game.ID_MOTHER_SHIP:
			CfgMotherShipLevel currentMSL = currentLevel == 0 						? null : Game.instance.getCfgMsLevel(currentLevel);
			CfgMotherShipLevel upgradeMSL = showDif && currentLevel != cfgBuilding.getMaxLevel()	? Game.instance.getCfgMsLevel(currentLevel + 1) : null;
			value = currentMSL == null ? 0 : currentMSL.getBaseArmor ();
			plus  = upgradeMSL == null ? 0 : upgradeMSL.getBaseArmor () - value;
			// On the upgrade tab the armor row is hidden when the next level adds no armor.
			if (showDif && plus <= 0) {
				setDetailsRow (detailsRow, false);
			} else {
				setDetailsRow (detailsRow, "msArmor", "armor", value, plus);
			}
			break;

		default:
			setDetailsRow (detailsRow, false);
			break;
		}
	}

	/// <summary>
	/// Only the mother ship uses this row: base laser times the MS_LASER_SHOT_QUANTITY property.
	/// Example: base laser 10 and quantity 3 show 30.
	/// </summary>
	private void setDetailsRow (Transform detailsRow, CfgBuilding cfgBuilding, int currentLevel, bool showDif) {
		int id = cfgBuilding.getId();
		if (id != Game.ID_MOTHER_SHIP) {
			setDetailsRow (detailsRow, false);
			return;
		}

		CfgMotherShipLevel currentMSL = currentLevel == 0 			? null : Game.instance.getCfgMsLevel(currentLevel);
		CfgMotherShipLevel upgradeMSL = showDif && currentLevel != cfgBuilding.getMaxLevel()	? Game.instance.getCfgMsLevel(currentLevel + 1) : null;
		int value = currentMSL == null ? 0 : currentMSL.getBaseLaser()*(int)Game.prop (PropertyEnum.MS_LASER_SHOT_QUANTITY);
		int plus  = upgradeMSL == null ? 0 : upgradeMSL.getBaseLaser()*(int)Game.prop(PropertyEnum.MS_LASER_SHOT_QUANTITY) - value;
		if (showDif && plus <= 0) {
			setDetailsRow (detailsRow, false);
		} else {
			setDetailsRow (detailsRow, "msPower", "power", value, plus);
		}
	}

	/// <summary>
	/// Fills label, icon and value. "+" is shown only for a positive plus, and the row is activated
	/// at the end.
	/// </summary>
	private void setDetailsRow (Transform detailsRow, string labelKey, string icon, int value, int plus) {
		detailsRow.Find("Label").GetComponent<Text>().text = Language.get ("building.details." + labelKey);
		detailsRow.Find("Icon").GetComponent<Image>().sprite = General.getIcon (icon);
		detailsRow.Find("Value").GetComponent<Text>().text = NumberUtils.format(value);
		if (plus > 0) {
			detailsRow.Find("Plus").GetComponent<Text>().text = "+" + NumberUtils.format(plus);
			detailsRow.Find("Plus").gameObject.SetActive(true);
		} else {
			detailsRow.Find("Plus").gameObject.SetActive(false);
		}
		setDetailsRow (detailsRow, true);
	}

	private void setDetailsRow (Transform detailsRow, bool active) {
		detailsRow.gameObject.SetActive (active);
	}

	/// <summary>
	/// Bunker and market show their capacity for the current level, plus the next level's when
	/// showDif is set and a next level exists. A null current capacity hides the row. The
	/// headquarters shows capacity only on the details tab. Every other case hides the row's parent
	/// group.
	/// </summary>
	private void setDetailsCapacityRow (Transform capacityWrapper, CfgBuilding cfgBuilding, int currentLevel, bool showDif) {
		GameResources current;
		GameResources upgrade;

		switch (cfgBuilding.getId()) {
		case ID_BUNKER:
		case Game.ID_MARKET:
			current = cfgBuilding.getId() == ID_BUNKER
				? cfgBuilding.getBunkerCapacity (currentLevel)
				: cfgBuilding.getMarketCapacity (currentLevel);
			upgrade = showDif && currentLevel + 1 <= cfgBuilding.getMaxLevel() ? (cfgBuilding.getId() == ID_BUNKER
				? cfgBuilding.getBunkerCapacity (currentLevel + 1) : cfgBuilding.getMarketCapacity (currentLevel + 1)) : null;
			if (current != null) {
				setDetailsCapacityRow (capacityWrapper, current, upgrade);
				return;
			}
			break;

		case Game.ID_HEADQUARTER:
			if (!showDif) {
				setDetailsCapacityRow (capacityWrapper, cfgBuilding.getHQCapacity(currentLevel), null);
				return;
			}
			break;
		}
		setDetailsRow (capacityWrapper.parent, false);
	}

	private void setDetailsCapacityRow (Transform capacityWrapper, GameResources currentCap, GameResources newCap) {
		// capacityWrapper is the Capacities node, so its parent is the group that is shown and
		// labelled.
		setDetailsRow (capacityWrapper.parent, true);
		capacityWrapper.parent.Find("Text").GetComponent<Text>().text = Language.get("building.details.capacity");

		capacityWrapper.Find("Metal/Value").GetComponent<Text>().text = NumberUtils.format(currentCap.metal);
		capacityWrapper.Find("Diamond/Value").GetComponent<Text>().text = NumberUtils.format(currentCap.diamond);
		capacityWrapper.Find("Zion/Value").GetComponent<Text>().text = NumberUtils.format(currentCap.zion);
		// The zion column shows only when the current or next capacity has zion.
		capacityWrapper.Find("Zion").gameObject.SetActive (currentCap.zion > 0 || (newCap != null && newCap.zion > 0));
		if (newCap == null) {
			capacityWrapper.Find("Metal/Plus").gameObject.SetActive(false);
			capacityWrapper.Find("Diamond/Plus").gameObject.SetActive(false);
			capacityWrapper.Find("Zion/Plus").gameObject.SetActive(false);
		} else {
			// When a next capacity exists, each plus shows the plain difference, so an unchanged
			// amount reads "+0".
			capacityWrapper.Find("Metal/Plus").gameObject.SetActive(true);
			capacityWrapper.Find("Metal/Plus").GetComponent<Text>().text = "+" + NumberUtils.format((newCap.metal - currentCap.metal));

			capacityWrapper.Find("Diamond/Plus").gameObject.SetActive(true);
			capacityWrapper.Find("Diamond/Plus").GetComponent<Text>().text = "+" + NumberUtils.format((newCap.diamond - currentCap.diamond));

			capacityWrapper.Find("Zion/Plus").gameObject.SetActive(true);
			capacityWrapper.Find("Zion/Plus").GetComponent<Text>().text = "+" + NumberUtils.format((newCap.zion - currentCap.zion));
		}
	}

	/// <summary>
	/// Opens the dedicated modal for market, laboratory, hangars and mother ship. Other types, and
	/// no selection, do nothing.
	/// </summary>
	public void enter () {
		Building building = RegionController.instance.getBuildingSelected();
		if (building == null) {
			return;
		}
		switch (building.getCfgId()) {
		case Game.ID_MARKET:
			GetComponent<MarketController>().open ();
			break;
		case Game.ID_LABORATORY:
			GetComponent<LaboratoryController>().open();
			break;
		case Game.ID_HANGAR_METAL:
		case Game.ID_HANGAR_DIAMOND:
		case Game.ID_HANGAR_ZION:
			GetComponent<HangarController>().open();
			break;
		case Game.ID_MOTHER_SHIP:
			GetComponent<MotherShipController>().open();
			break;
		}
	}

	/// <summary>
	/// Clearing the selection makes getCfgBuilding fall back to the stored _cfgId.
	/// </summary>
	public void openNewOnDetails (int cfgId) {
		RegionController.instance.setStructureUnselected();
		_cfgId = cfgId;
		open(true);
	}

	/// <summary>
	/// Opens an existing building of this config if the region has one, and otherwise the
	/// new-building view.
	/// </summary>
	public void openDetails (int cfgId) {
		Building building = Region.instance.getBuilding(cfgId);
		if (building == null) {
			openNewOnDetails (cfgId);
		} else {
			RegionController.instance.setStructureSelected(building, true);
			open(true);
		}
	}

	/// <summary>
	/// Jumps to the headquarters modal from the requirement badge, on the details tab.
	/// </summary>
	private void onRequirement () {
		_cfgId = Game.ID_HEADQUARTER;
		Building building = Region.instance.getBuilding(_cfgId);
		RegionController.instance.setStructureSelected(building, true);
		open();
	}

	private void onXPRequirement () {
		Tooltip.instance.open(null, Language.get("building.details.xpRequirement", new string[]{Environment.NewLine}), tActions.Find ("Requirements"));
	}

	/// <summary>
	/// Preference order: any placeable new building, tipped at level 1. Then the upgrade target
	/// from getNextUpgradeTip. Then, when there is none, a building whose running upgrade will
	/// reach the next experience level, shown with level 0 as a wait message. For an upgrade
	/// target, the lowest-level instance not upgrading is chosen. Example: mines at levels 3 and 5
	/// tip the level-3 one as level 4.
	/// </summary>
	private bool setTip (GameResources hqPrice) {
		int currentCfgId = getNewBuildingTip ();
		if (currentCfgId > 0) {
			setTip(currentCfgId, null, 1);
			return true;
		}
		currentCfgId = getNextUpgradeTip(hqPrice);
		if (currentCfgId == 0) {
			Building building = waitForConstruction();
			if (building == null) {
				return false;
			}
			setTip(building.getCfgId(), building, 0);
			return true;
		}
		// 99 starts the minimum search, so only instances below level 99 can be picked.
		int currentLevel = 99;
		Building currentBuilding = null;
		foreach (Building building in Region.instance.getBuildings()) {
			if (building.getCfgId() != currentCfgId || building.isUpgrading()) {
				continue;
			}
			if (building.getLevel() < currentLevel) {
				currentLevel 	 = building.getLevel();
				currentBuilding  = building;
			}
		}
		if (currentBuilding == null) {
			return false;
		}
		setTip (currentCfgId, currentBuilding, currentLevel + 1);
		return true;
	}

	/// <summary>
	/// Expects the region to have a headquarters. Returns null if it is upgrading or the next
	/// experience level is already reached. Otherwise it subtracts the XP of each running upgrade's
	/// next level and returns the first upgrading building found once the gap is covered. Example:
	/// 500 needed, upgrades worth 300 and 250, so the gap is covered after the second.
	/// </summary>
	private Building waitForConstruction () {
		Building hq = Region.instance.getBuilding (Game.ID_HEADQUARTER);
		if (hq.isUpgrading()) {
			return null;
		}
		int xpNeeded = Region.instance.getNextExperienceLevelPoints() - Region.instance.getExperiencePoints();
		if (xpNeeded <= 0) {
			return null;
		}
		Building bestBuildingToUpgrade = null;
		foreach (Building building in Region.instance.getBuildings()) {
			if (!building.isUpgrading()) {
				continue;
			}
			if (bestBuildingToUpgrade == null) {
				bestBuildingToUpgrade = building;
			}
			xpNeeded -= building.getCfg().getLevelInfo (building.getLevel () + 1).getPrice().getExperiencePoints();
			if (xpNeeded <= 0) {
				break;
			}
		}
		return xpNeeded <= 0 ? bestBuildingToUpgrade : null;
	}

	/// <summary>
	/// A level above 0 shows the level badge, title and a new or upgrade text with the building
	/// name. Level 0 shows only the wait text. Old click listeners are removed first so they do not
	/// pile up over repeated openings. Then the image opens the new-building view or selects and
	/// opens the existing building.
	/// </summary>
	private void setTip (int cfgId, Building building, int level) {
		CfgBuilding cfgBuilding = Game.instance.getCfgBuilding(cfgId);
		Transform tHolder = tHint.Find("Panel/Wrapper");
		if (level > 0) {
			tHolder.Find("Level/Text").GetComponent<Text>().text = level.ToString();
			tHolder.Find("Level").gameObject.SetActive(true);
			tHolder.Find("Info/Title").GetComponent<Text>().text = Language.get("building.details.hint.title");
			tHolder.Find("Info/Title").gameObject.SetActive(true);
			string lang = building == null ? "newBuilding" : "upgradeBuilding";
			tHolder.Find("Info/Text").GetComponent<Text>().text = Language.get("building.details.hint." + lang, new string[]{cfgBuilding.getName()});
		} else {
			tHolder.Find("Level").gameObject.SetActive(false);
			tHolder.Find("Info/Title").gameObject.SetActive(false);
			tHolder.Find("Info/Text").GetComponent<Text>().text = Language.get ("building.details.hint.waitConstruction", new string[]{Environment.NewLine});
		}
		Image image = tHolder.Find("Image").GetComponent<Image>();
		image.sprite = General.getSprite(RegionController.getBuildingAtlas(), cfgBuilding.getCode());
		image.SetNativeSize();
		Vector3 position = image.GetComponent<RectTransform>().anchoredPosition;
		position.x = cfgBuilding.getShadowAdjustment(0.25f);
		image.GetComponent<RectTransform>().anchoredPosition = position;
		Button button = tHolder.Find("Image").GetComponent<Button>();
		button.onClick.RemoveAllListeners ();
		if (building == null) {
			button.onClick.AddListener(() => {
				GetComponent<BuildingController>().openNewOnDetails(cfgId);
			});
		} else {
			button.onClick.AddListener(() => {
				RegionController.instance.setStructureSelected(building, true);
				this.open();
			});
		}
	}

	/// <summary>
	/// Returns the first config in getCfgBuildings order that is below its max quantity and whose
	/// requirements for one more instance at level 1 are met. Example: count 2 and max 3 ask
	/// isFulfilled(3, 1). 0 means none.
	/// </summary>
	private int getNewBuildingTip () {
		foreach (CfgBuilding cfg in Game.instance.getCfgBuildings()) {
			int count = Region.instance.countCfgStructure(cfg);
			int max   = cfg.getMaxQuantity();
			if (count >= max || !cfg.isFulfilled(count+1, 1)) {
				continue;
			}
			return cfg.getId();
		}
		return 0;
	}

	private int getNextUpgradeTip (GameResources hqPrice) {
		// The array is indexed by cfgId - 1 and marks configs with at least one instance that is
		// below max level, not upgrading and fulfilled. The priority list is checked in order.
		bool[] buildings = new bool[Game.instance.getCfgBuildings().Count];
		foreach (Building building in Region.instance.getBuildings()) {
			if (building.isAtMaxLevel() || building.isUpgrading() || !building.isFulfilled()) {
				continue;
			}
			buildings[building.getCfgId()-1] = true;
		}
		List<int> priorities = new List<int>(){Game.ID_METAL_MINE, Game.ID_DIAMOND_MINE, Game.ID_ZION_EXTRACTOR, Game.ID_SPACE, Game.ID_HANGAR_METAL, Game.ID_HANGAR_DIAMOND, Game.ID_HANGAR_ZION, Game.ID_MOTHER_SHIP};
		foreach (int number in priorities) {
			if (buildings [number - 1]) {
				return number;
			}
		}
		GameResources storage = Region.instance.getStorage ();
		GameResources freeStorage = Region.instance.getFreeStorage ();
		// With no priority match, a storage building is suggested when that resource's free
		// storage is 20% or less, or when the HQ price reaches the capacity. Example: metal
		// storage 10000 and free 1500 give 0.15, so the metal bunker is chosen.
		if (buildings[Game.ID_METAL_BUNKER - 1] && ((freeStorage.metal / (float)storage.metal) <= 0.2f || hqPrice.metal >= storage.metal))
			return Game.ID_METAL_BUNKER;
		if (buildings[Game.ID_DIAMOND_BUNKER - 1] && ((freeStorage.diamond / (float)storage.diamond) <= 0.2f || hqPrice.diamond >= storage.diamond))
			return Game.ID_DIAMOND_BUNKER;
		if (buildings[Game.ID_ZION_TANK - 1] && ((freeStorage.zion / (float)storage.zion) <= 0.2f || hqPrice.zion >= storage.zion))
			return Game.ID_ZION_TANK;
		return 0;
	}

}
