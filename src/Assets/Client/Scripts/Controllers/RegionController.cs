/*
 * Runs the region screen's HUD and the selection of one structure at a time. Clicks and drags
 * arrive through click, setMovingMode and moveObject; these update structureSelected, pass the
 * selection and drags on to terrainManager, and call setRing. setRing shows or hides each named
 * child of the ring panel according to the selected structure's state. While _updateRing is set,
 * Update rebuilds the ring every frame. The class also fills resource tooltips, the maintenance
 * indicator and the campaign notification, and switches the terrain side.
 */
using System.Text;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public class RegionController : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake; the static getters read through it and throw a NullReferenceException if
	/// called while it is still null.
	/// </summary>
	public static RegionController instance = null;
	public static bool isKeyboardActive = false;

	/// <summary>
	/// Chooses which details controller onDetails opens; onChangeSide flips it only when
	/// terrainManager accepts the new side.
	/// </summary>
	public bool isBuildingSide = true;

	public SpriteAtlas buildingAtlas;
	public SpriteAtlas debrisAtlas;

	public Transform ringPanel;
	public Transform topCenterPanel;

	public Transform tFrame;
	public Transform tFrameTop;
	public Text availableRobots;
	public Text totalRobots;
	public RectTransform topRightPanel;
	public RectTransform resourcesPanel;
	public RectTransform rubitsElement;

	public GameObject zionObject;

	private BaseStructure structureSelected;
	/// <summary>
	/// Time.time of the last selection; click ignores clicks that come within 0.1 seconds of it.
	/// </summary>
	private float structureSelectedTime;

	/// <summary>
	/// While true, setRing returns without drawing and moveObject forwards drag targets to
	/// terrainManager.
	/// </summary>
	public bool movingMode = false;
	public bool actionTaken = false;

	/// <summary>
	/// Set when the Collect button is grayed out, so that Update redraws the ring until production
	/// reaches 1; hiding the ring clears it.
	/// </summary>
	public bool _updateRing = false;

	public TerrainManager terrainManager;

	private Region region;

	private Text upgradeRingText;
	private Text txMaintenance;
	private Image collectImage;

	private GameObject goCampaign;

	private void Awake() {
		instance = this;
	}

	private void Start() {
		region = Region.instance;
		NotificationManager.clear();
		// Both frames are reset to their parents' local origin before their children are looked
		// up.
		tFrame.localPosition = Vector3.zero;
		tFrameTop.transform.localPosition = Vector3.zero;
		upgradeRingText = ringPanel.Find("Buttons/Upgrade/Label").GetComponent<Text>();
		collectImage = ringPanel.Find("Buttons/Collect/Icon").GetComponent<Image>();
		txMaintenance = tFrame.Find("Maintenance/Text").GetComponent<Text>();
		goCampaign = tFrame.Find("Campaign").gameObject;

		// Upgrade is left out because setRing sets its label to either the upgrade or the
		// upgrading text.
		setRingButtonLabel("Info");
		setRingButtonLabel("Shield");
		setRingButtonLabel("Collect");
		setRingButtonLabel("Enter");
		setRingButtonLabel("Train");
		setRingButtonLabel("Remove");
		setRingButtonLabel("Cancel");
		setRingButtonLabel("Finish");
	}

	private void setRingButtonLabel(string label) {
		// For example, "Finish" sets the text of "Buttons/Finish/Label" from the key
		// "structure.ring.finish".
		ringPanel.Find("Buttons/" + label + "/Label").GetComponent<Text>().text = Language.get("structure.ring." + label.ToLower());
	}

	public void setMaintenanceStatus() {
		Transform tMaintenance = tFrame.Find("Maintenance");
		// A negative maintenanceLeft hides the indicator. Otherwise each call also queues a new
		// error notification.
		if (Game.instance.maintenanceLeft >= 0) {
			Button button = tMaintenance.GetComponent<Button>();
			// Old listeners are removed first, so repeated calls do not stack several tooltip
			// handlers on the button.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(delegate { Tooltip.instance.open(string.Empty, Language.get("maintenance.tooltip"), tMaintenance.Find("Icon"), 20, 20); });

			string notificationTxt = Language.get("maintenance.notification", NumberUtils.secondsToTime(Game.instance.maintenanceLeft));
			NotificationManager.addError(notificationTxt, 10);
			tMaintenance.gameObject.SetActive(true);
		}
		else {
			tMaintenance.gameObject.SetActive(false);
		}
	}

	public static SpriteAtlas getBuildingAtlas() {
		return instance.buildingAtlas;
	}

	public static SpriteAtlas getDebrisAtlas() {
		return instance.debrisAtlas;
	}

	private void Update() {
		// Outside the region section, neither the ring, the chat nor the terrain is run.
		if (Game.currentSection != SectionEnum.REGION) return;
		if (structureSelected != null && _updateRing) {
			setRing(structureSelected, true);
		}
		if (ChatController.isOpen) {
			ChatController.instance.run();
		}
		terrainManager.run();
	}

	public void setMaintenanceLeft() {
		txMaintenance.text = NumberUtils.secondsToTime(Game.instance.maintenanceLeft);
	}

	public BaseStructure getStructureSelected() {
		return structureSelected;
	}

	public Building getBuildingSelected() {
		if (structureSelected != null && structureSelected.isBuilding()) {
			return (Building)structureSelected;
		}
		return null;
	}

	public Defense getDefenseSelected() {
		if (structureSelected != null && structureSelected.isDefense()) {
			return (Defense)structureSelected;
		}
		return null;
	}

	public Debris getDebrisSelected() {
		if (structureSelected != null && structureSelected.isDebris()) {
			return (Debris)structureSelected;
		}
		return null;
	}

	public void openResourceTooltip(Transform transform) {
		GameResources production = region.getProduction();
		GameResources storage = region.getStorage();

		// The child's name picks the resource; any other name opens no tooltip.
		switch (transform.name) {
			case "Metal":
				openResourceTooltip(transform, production.metal, storage.metal);
				break;
			case "Diamond":
				openResourceTooltip(transform, production.diamond, storage.diamond);
				break;
			case "Zion":
				openResourceTooltip(transform, production.zion, storage.zion);
				break;
		}
	}

	private void openResourceTooltip(Transform transform, int productionValue, int storageValue) {
		string title = Language.get("resource." + transform.name.ToLower() + ".name");
		string subTitleProduction = Language.get("resource.currentProduction", "<color=#00ffffff>" + NumberUtils.format(productionValue) + " </color>");
		string subTitleStorage = Language.get("resource.maxStorage", "<color=#00ffffff>" + NumberUtils.format(storageValue) + " </color>");
		StringBuilder text = new StringBuilder();
		// The production line is drawn at size 18 and the storage line follows it on a new line.
		text.Append("<size=18>").Append(subTitleProduction).Append("</size>\n").Append(subTitleStorage);
		Tooltip.instance.open(title, text.ToString(), transform);
		AnimationManager.addScaleUpDown(transform.gameObject, 0.1f, 1, 1.15f);
	}

	public void setResourcesPosition(bool toCenter) {
		// Centered: rubits is nested inside the resources panel. Otherwise both sit in the
		// top-right panel, with rubits pinned at y = -58.
		if (toCenter) {
			resourcesPanel.SetParent(topCenterPanel);
			rubitsElement.SetParent(resourcesPanel);
		}
		else {
			resourcesPanel.SetParent(topRightPanel);
			rubitsElement.SetParent(topRightPanel);
			Vector2 position = rubitsElement.anchoredPosition;
			rubitsElement.anchoredPosition = new Vector2(position.x, -58);
		}
	}

	/// <summary>
	/// auto marks a programmatic refresh. It skips the collect-on-select and the ring's pop
	/// animation. The terrain selection is cleared only when switching to a different structure.
	/// </summary>
	public void setStructureSelected(BaseStructure structure, bool auto) {
		if (structureSelected != null && !structureSelected.Equals(structure)) {
			terrainManager.clearSelection();
		}

		structureSelected = structure;
		structureSelectedTime = Time.time;

		Building building = getBuildingSelected();
		// Only a selection made by the user (auto false) collects from a building.
		if (!auto && building != null) {
			building.collectIfVisible();
		}

		terrainManager.setSelection(structureSelected);
		setRing(structureSelected, auto);
	}

	public void setMovingMode(BaseStructure structure, Vector3 touchPosition) {
		// Debris cannot be dragged, and a null structure is ignored.
		if (structure == null || structure.isDebris()) return;
		if (structureSelected != null) {
			if (movingMode) {
				if (structureSelected.Equals(structure)) {
					// User is dragging selected structure
					return;
				}
				// Another structure is being moved, so click ends that move and commits its
				// position before the new one is picked up.
				click(null);
			}
			else {
				setStructureUnselected();
			}
		}
		setStructureSelected(structure, false);
		// The ring stays hidden while dragging; click shows it again when the move ends.
		setRingStatus(false, true);
		startMovingMode(touchPosition);
	}

	private void setRing(BaseStructure structure, bool auto) {
		// The ring is not drawn during a move; click redraws it after stopMovingMode.
		if (movingMode) return;

		bool isDebris = structure.isDebris();

		ringPanel.Find("Labels/Name").GetComponent<Text>().text = structure.getName();
		if (isDebris) {
			ringPanel.Find("Labels/Level").gameObject.SetActive(false);
		}
		else {
			ringPanel.Find("Labels/Level").gameObject.SetActive(true);
			ringPanel.Find("Labels/Level/Text").GetComponent<Text>().text = structure.getLevel().ToString();
		}

		Transform tButtons = ringPanel.Find("Buttons");
		Building building = getBuildingSelected();
		Defense defense = getDefenseSelected();

		// Each child is matched by name; children whose names are not listed below are left
		// unchanged.
		for (int i = tButtons.childCount - 1; i >= 0; i--) {
			Transform tButton = tButtons.GetChild(i);

			switch (tButton.name) {
				case "Info":
					if (isDebris) {
						tButton.gameObject.SetActive(false);
					}
					else {
						tButton.gameObject.SetActive(true);
					}
					break;

				case "Upgrade":
					// A structure at max level hides Upgrade entirely and skips the icon logic.
					bool isAtMaxLevel = structure.isAtMaxLevel();
					tButton.gameObject.SetActive(!isAtMaxLevel);
					if (isAtMaxLevel) break;

					bool lockIcon = false;
					bool availableIcon = false;

					if (structure.isUpgrading()) {
						upgradeRingText.text = Language.get("structure.ring.upgrading");
					}
					else {
						upgradeRingText.text = Language.get("structure.ring.upgrade");
						if (structure.isFulfilled()) {
							if (structure.canUpgrade()) {
								availableIcon = true;
							}
						}
						else {
							lockIcon = true;
						}
					}

					// The plain icon shows while upgrading, or when requirements are met but the
					// upgrade cannot be afforded. The lock icon shows for unmet requirements, and
					// the available icon shows when an upgrade is possible.
					tButton.Find("Icon").gameObject.SetActive(!lockIcon && !availableIcon);
					tButton.Find("LockIcon").gameObject.SetActive(lockIcon);
					tButton.Find("AvailableIcon").gameObject.SetActive(availableIcon);
					break;

				case "Collect":
					if (building != null && !structure.isUpgrading()) {
						Sprite productionSprite = building.getProductionSprite();
						if (productionSprite != null) {
							tButton.gameObject.SetActive(true);
							collectImage.sprite = productionSprite;
							// Below 1 unit there is nothing to collect, so the button is grayed
							// out and _updateRing keeps the ring refreshing until it becomes
							// collectable.
							if (building.getProduction() < 1) {
								_updateRing = true;
								collectImage.material = General.grayScale;
								tButton.GetComponent<Image>().material = General.grayScale;
							}
							else {
								_updateRing = false;
								collectImage.material = null;
								tButton.GetComponent<Image>().material = null;
							}
							// This break leaves the switch and skips the hide below, which is
							// reached only when no production sprite applies.
							break;
						}
					}
					tButton.gameObject.SetActive(false);
					break;

				case "Enter":
					if (building != null && building.getCfg().canEnter()) {
						tButton.gameObject.SetActive(true);
					}
					else {
						tButton.gameObject.SetActive(false);
					}
					break;

				case "Train":
					// Requires the mothership to be built (level above 0) and the region's
					// mothership to report that it can train.
					if (building != null && building.getCfgId() == (int)BuildingEnum.MOTHERSHIP && building.getLevel() > 0 && region.getMotherShip().canTrain()) {
						tButton.gameObject.SetActive(true);
					}
					else {
						tButton.gameObject.SetActive(false);
					}
					break;

				case "Shield":
					// Shown only for a built defense with a slot whose shield is below its max
					// level; the lock and available icons test the next shield level, shield level
					// + 1.
					if (defense != null && defense.getCfg().hasSlot() && defense.getLevel() > 0 &&
						defense.getShieldLevel() < defense.getCfgShield().getMaxLevel()) {
						bool lockIconShield = false;
						bool availableIconShield = false;

						if (defense.getCfgShield().isFulfilled(defense.getShieldLevel() + 1)) {
							if (defense.canUpgradeShield()) {
								availableIconShield = true;
							}
						}
						else {
							lockIconShield = true;
						}

						tButton.Find("Icon").gameObject.SetActive(!lockIconShield && !availableIconShield);
						tButton.Find("LockIcon").gameObject.SetActive(lockIconShield);
						tButton.Find("AvailableIcon").gameObject.SetActive(availableIconShield);

						tButton.gameObject.SetActive(true);
					}
					else {
						tButton.gameObject.SetActive(false);
					}
					break;

				case "Remove":
					if (isDebris && !structure.isUpgrading()) {
						tButton.gameObject.SetActive(true);
						// The time shown is for the next level; for example, debris at level 0
						// reads the construction seconds of level 1.
						int level = (structure.getLevel() + 1);
						int constructionSeconds = getDebrisSelected().getCfg().getLevelInfo(level).getConstructionSeconds();
						tButton.Find("Time/Text").GetComponent<Text>().text = NumberUtils.secondsToTime(constructionSeconds);
					}
					else {
						tButton.gameObject.SetActive(false);
					}
					break;

				case "Finish":
					// An upgrade's finish price takes precedence over a working building's job
					// price.
					if (structure.isUpgrading()) {
						tButton.gameObject.SetActive(true);
						int finishPrice = structure.getFinishPrice();
						tButton.Find("Price").GetComponent<Text>().text = NumberUtils.format(finishPrice);
					}
					else if (building != null && building.isWorking()) {
						tButton.gameObject.SetActive(true);
						int finishPrice = building.working.getFinishPrice();
						tButton.Find("Price").GetComponent<Text>().text = NumberUtils.format(finishPrice);
					}
					else {
						tButton.gameObject.SetActive(false);
					}
					break;

				case "Cancel":
					if (isDebris && structure.isUpgrading()) {
						tButton.gameObject.SetActive(true);
					}
					else {
						tButton.gameObject.SetActive(false);
					}
					break;
			}
		}

		// The ring panel is always shown at the end; the pop animation plays only when auto is
		// false.
		setRingStatus(true, auto);
	}

	public void checkBuildingButton() {
		GameObject goBuildButton = tFrame.Find("LeftBottom/BuildButton").gameObject;
		BuildingCardsController.updateBuildButton(isBuildingSide, goBuildButton);
	}

	public void setStructureUnselected() {
		// The move is ended first, so the structure's position is settled before the selection is
		// dropped.
		if (movingMode) {
			stopMovingMode();
		}
		setRingStatus(false, true);
		terrainManager.clearSelection();
		structureSelected = null;
	}

	private void setRingStatus(bool active, bool auto) {
		if (active && !auto) {
			AnimationManager.addScaleUpDown(ringPanel.gameObject, 0.25f, 1, 1.04f);
		}

		// Hiding the ring also stops the per-frame refresh in Update.
		if (!active) {
			_updateRing = false;
		}

		ringPanel.gameObject.SetActive(active);
	}

	private void startMovingMode(Vector3 touchPosition) {
		movingMode = true;
		terrainManager.startMoving(structureSelected, touchPosition);
		structureSelected.startMoving();
	}

	private void stopMovingMode() {
		movingMode = false;
		// Validity is read before endMoving, then handed to the structure, and the terrain
		// selection is restored on it.
		bool validPosition = terrainManager.isValidPosition(structureSelected);
		terrainManager.endMoving();
		structureSelected.updatePosition(validPosition);
		terrainManager.setSelection(structureSelected);
	}

	/// <summary>
	/// With nothing selected, the click selects the structure (null does nothing). During a move,
	/// any click ends the move and redraws the ring. Otherwise, clicking the selected structure
	/// deselects it, clicking another switches to it, and clicking empty space deselects.
	/// </summary>
	public void click(BaseStructure structure) {
		if (structure != null && ChatController.isOpen) {
			ChatController.instance.toggleChat();
		}
		if (structureSelected == null) {
			if (structure != null) {
				setStructureSelected(structure, false);
			}
			return;
		}

		// This ignores the tap that just made the selection, so it does not immediately deselect
		// again.
		if ((Time.time - structureSelectedTime) <= 0.1f) {
			return;
		}

		if (movingMode) {
			stopMovingMode();
			setRing(structureSelected, false);
		}
		else {
			if (structure == null) {
				setStructureUnselected();
			}
			else {
				// Computed before setStructureUnselected clears structureSelected.
				bool sameStructure = structureSelected.Equals(structure);
				setStructureUnselected();

				if (sameStructure) return;

				setStructureSelected(structure, false);
			}
		}
	}

	public void moveObject(Vector3 target) {
		if (structureSelected == null || !movingMode) return;
		terrainManager.moveObject(structureSelected, target);
	}

	public void refreshStructure(BaseStructure structure) {
		if (structureSelected == null) return;

		// The selected ring is redrawn when the changed structure is idle (not upgrading and not a
		// working building) or is the selected one itself.
		if ((!structure.isUpgrading() && !(structure.isBuilding() && ((Building)structure).isWorking())) || structure.Equals(structureSelected)) {
			setRing(structureSelected, true);
		}
	}

	public void onCollect() {
		Building building = getBuildingSelected();
		if (building != null) {
			building.collect();
			// Reselecting with auto true refreshes the ring without animating or collecting a
			// second time.
			setStructureSelected(building, true);
		}
	}

	public void onDetails(int tabIndex) {
		// On the building side, tabIndex 0 passes true. On the defense side, tabs 0 and 1 open
		// DefenseController (true for 0), and 2 and above open ShieldController.
		if (isBuildingSide) {
			GetComponent<BuildingController>().open(tabIndex == 0);
			return;
		}

		if (tabIndex < 2) {
			GetComponent<DefenseController>().open(tabIndex == 0);
		}
		else {
			GetComponent<ShieldController>().open();
		}
	}

	public void onCleanDebris() {
		Debris debris = getDebrisSelected();
		if (debris != null) {
			Response response = BaseStructure.checkAndPay(Region.instance, debris, true);
			if (!response.result) {
				// On failure the response is parsed with onCleanDebris as its callback; the ring
				// is refreshed either way.
				response.parse(onCleanDebris);
			}
			setStructureSelected(debris, true);
		}
	}

	public void onCancelDebris() {
		float currentTime = Time.realtimeSinceStartup;
		Debris debris = getDebrisSelected();
		if (debris != null && debris.isUpgrading()) {
			// Passes GameResources(0) and the real-time clock; nothing happens unless the debris
			// is being removed.
			debris.cancelUpgrade(new GameResources(0), currentTime);
		}
	}

	public void setAvailableRobots(int availableRobots) {
		this.availableRobots.text = availableRobots.ToString();
	}

	public void setTotalRobots(int totalRobots) {
		this.totalRobots.text = totalRobots.ToString();
	}

	public void setZionStatus(bool active) {
		zionObject.SetActive(active);
	}

	public void updateShieldStatus() {
		// The shield icon is grayed out while the region's protection is inactive.
		Material material = region.isProtectionActive() ? null : General.grayScale;
		tFrame.Find("Shield").GetComponent<Image>().material = material;
	}

	public void afterLoad() {
		// Reads the league, protection and maintenance from region, so it needs the region data
		// already in place.
		tFrame.Find("League/Icon").GetComponent<Image>().sprite = region.getLeague().getSprite();
		updateShieldStatus();
		setMaintenanceStatus();
	}

	public void checkCampaigns(params CampaignTypeEnum[] types) {
		// A null types forces a full recheck that can show or hide the warning. Non-null types are
		// checked only while the warning is hidden, and can only show it.
		if (types == null || !goCampaign.activeSelf) {
			if (GetComponent<CampaignController>().isAtLeastOneCollectable(types)) {
				goCampaign.SetActive(true);
				// Invoke looks the method up by its string name, so renaming
				// animCampaignNotification silently stops the animation.
				Invoke("animCampaignNotification", 2f);
			}
			else if (types == null) {
				goCampaign.SetActive(false);
			}
		}
	}

	private void animCampaignNotification() {
		AnimationManager.addScaleUpDown(goCampaign, 0.7f, 2, 1.2f);
	}

	public bool isCampaignWarningEnabled() {
		return goCampaign.activeSelf;
	}

	public void onChangeSide() {
		// The selection is dropped before the switch; the side and the build button change only if
		// terrainManager.setSide returns true.
		setStructureUnselected();
		bool buildingSide = !isBuildingSide;
		if (terrainManager.setSide(buildingSide)) {
			isBuildingSide = buildingSide;
			checkBuildingButton();
		}
	}

	public void refreshDefensesLevel(int hqLevel) {
		// Every defense in the region redraws its level sprite for the given HQ level.
		foreach (Defense defense in region.getDefenses()) {
			defense.refreshLevelSprite(hqLevel);
		}
	}

	public void setCombatNotification(bool status) {
		tFrame.Find("RightBottom/AttackButton/Notification").gameObject.SetActive(status);
	}

	public static void setFrameTopStatus(bool status) {
		instance.tFrameTop.gameObject.SetActive(status);
	}
}
