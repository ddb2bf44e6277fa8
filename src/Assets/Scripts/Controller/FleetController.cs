/*
 * Drives the fleet modal: init builds the ship and mother-ship-ability cells once, and open
 * refreshes them from the region's hangars, ship counts, mother ship state, daily target and
 * attack rules. Each update method sets flags (isHangarWorking, isMotherShipWorking,
 * isMotherShipUpgrading, isDailyTargetChanging) that tell run which parts are still changing, so
 * run redraws only those. open must run before run, because it fills the hangar fields and the
 * flags. Paying to finish hangar or mother ship work goes through Region.buyFinish and then calls
 * run, so finished work is shown at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class FleetController : LazyModalBaseController
{
	private Transform tFirstRow;
	private Transform tSecondRow;
	private Transform tMotherShip;
	private Transform tTrainZone;
	private Transform tAttack;

	private UnityEngine.Object prefabShip;
	private UnityEngine.Object prefabAbility;

	/// <summary>
	/// Pool of deactivated ship cells: releaseShip fills it and getNewShip takes from it before it
	/// instantiates prefabShip.
	/// </summary>
	private List<Transform> tPrefabShips = new List<Transform>();
	/// <summary>
	/// Indexed by ship config id minus one, so the update methods assume the ship enumerated i-th
	/// in init has id i + 1.
	/// </summary>
	private List<Transform> tShips = new List<Transform>();
	private List<Transform> tPrefabAbilities = new List<Transform>();
	private List<Transform> tAbilities = new List<Transform>();

	private MotherShip motherShip;
	/// <summary>
	/// Set by updateMotherShip and cleared by run once the work ends; canAttack also reads these
	/// two.
	/// </summary>
	private bool isMotherShipUpgrading = false;
	private bool isMotherShipWorking = false;
	private bool isHangarWorking = false;
	private bool isDailyTargetChanging = false;
	/// <summary>
	/// Recomputed by every updateShipsQuantity call; true when any ship quantity is above zero.
	/// </summary>
	private bool hasShips = false;

	/// <summary>
	/// Read in open and possibly null; every use checks for null first.
	/// </summary>
	private Building h1;
	private Building h2;
	private Building h3;

	public FleetController() {}

	override public void open()
	{
		base.open();

		if (!canOpen)
		{
			return;
		}
		setFrameTopStatus(false);

		// Cleared so that no state from an earlier opening keeps run polling; setHeader and
		// updateMotherShip set them again when work is under way.
		isMotherShipUpgrading = false;
		isMotherShipWorking = false;
		isHangarWorking = false;
		h1 = Region.instance.getBuilding((int)BuildingEnum.HANGAR_1);
		h2 = Region.instance.getBuilding((int)BuildingEnum.HANGAR_2);
		h3 = Region.instance.getBuilding((int)BuildingEnum.HANGAR_ULTRA);

		// Order matters: updateShips sets hasShips and updateMotherShip sets the mother ship
		// flags, and updateAttack reads both through canAttack.
		updateShips();
		updateMotherShip();
		updateAttack();
		updateSinglePlayer();

		updateReports();
	}

	protected override bool init()
	{
		section = SectionEnum.FLEET;
		setTitle("fleet.title");

		// These prefabs are instantiated only when the matching pool is empty.
		prefabShip = Resources.Load("Prefabs/FleetShip");
		prefabAbility = Resources.Load("Prefabs/FleetMotherShipAbility");

		tFirstRow = tPanel.Find("Ships/First Row");
		tSecondRow = tPanel.Find("Ships/Second Row");

		string infoMessage = Language.get("fleet.hangarRequired");
		// The same localized message is used three times, with its {#0} placeholder replaced by
		// each hangar's name.
		tPanel.Find("Ships/Infos/Text 1").GetComponent<Text>().text = infoMessage.Replace("{#0}", getCfgHangar(BuildingEnum.HANGAR_1).getName());
		tPanel.Find("Ships/Infos/Text 2").GetComponent<Text>().text = infoMessage.Replace("{#0}", getCfgHangar(BuildingEnum.HANGAR_2).getName());
		tPanel.Find("Ships/Infos/Text 3").GetComponent<Text>().text = infoMessage.Replace("{#0}", getCfgHangar(BuildingEnum.HANGAR_ULTRA).getName());


		tTrainZone = tPanel.Find("Bottom/Train Zone");
		tTrainZone.Find("Daily Target/Text Wrapper/Title").GetComponent<Text>().text = Language.get("fleet.dailyTarget.title");

		tTrainZone.Find("Button/Text").GetComponent<Text>().text = Language.get("fleet.trainZone.title");
		tMotherShip = tPanel.Find("Bottom/MotherShip");
		tMotherShip.Find("Header/Right").GetComponent<Image>().color = UIColor.GOLD;

		tTitle.Find("Doing/Icon").GetComponent<Image>().sprite = General.workingSprite;

		tAttack = tPanel.Find("Bottom/Attack");
		tAttack.Find("Text").GetComponent<Text>().text = Language.get("fleet.attack.title");

		// Existing children of both rows go into the pool, so cells already in the layout are
		// reused before new ones are made.
		releaseShip(tFirstRow);
		releaseShip(tSecondRow);

		int i = 0;
		foreach (CfgShip cfgShip in Game.instance.getCfgShips())
		{
			// firstRow picks the row from the enumeration index, not from the ship id.
			Transform tShip = getNewShip(firstRow(i) ? tFirstRow : tSecondRow, cfgShip.getCode());
			tShip.Find("Image").localScale = cfgShip.getScale(0.44f);
			tShips.Add(tShip);
			i++;
		}

		// MotherShip Abilities
		Transform tList = tMotherShip.Find("Abilities");
		// Ability cells are pooled the same way as ship cells.
		releaseAbility(tList);
		List<CfgMotherShipAbility> abilities = Game.instance.getCfgMsAbilities();
		foreach (CfgMotherShipAbility ability in abilities)
		{
			Transform tAbility = getNewAbility(tList, ability.getCode());
			tAbility.GetComponent<Image>().sprite = Resources.Load<Sprite>("MotherShip/Abilities/" + ability.getCode());
			tAbilities.Add(tAbility);
			i++;
		}

		TrainZoneController trainZone = Game.getController<TrainZoneController>();
		// Button wiring happens once here, since init runs before the first open.
		setListener(tAttack, onAttack);
		setListener(tTrainZone.Find("Button"), trainZone.open);
		setListener(tTrainZone.Find("Daily Target/Button"), trainZone.onDailyAttack);
		setListener(tMotherShip.Find("Header/Doing/Button"), buyMotherFinish);
		setListener(tPanel.Find("Bottom/Reports"), Game.getController<ReportController>().open);

		return true;
	}

	private CfgBuilding getCfgHangar(BuildingEnum bEnum)
	{
		return Game.instance.getCfgBuilding((int)bEnum);
	}

	private bool hasHangar(BuildingEnum bEnum)
	{
		return Region.instance.getBuildingLevel((int)bEnum) > 0;
	}

	override public void run()
	{
		if (isHangarWorking)
		{
			// updateHeader returns true when no hangar is working anymore; it also clears
			// isHangarWorking, so this block runs one last time and then stops.
			bool hasFinished = updateHeader();
			updateShipsQuantity();
			if (hasFinished)
			{
				updateDailyTarget();
				updateAttack();
			}
		}

		// Working is checked before upgrading; when either ends, the header is told it finished so
		// it plays its exit animation and shows the abilities.
		if (isMotherShipWorking)
		{
			if (motherShip.isWorking())
			{
				updateMotherHeader();
			}
			else
			{
				isMotherShipWorking = false;
				updateMotherHeader(true);
				updateDailyTarget();
				updateAttack();
			}
		}
		else if (isMotherShipUpgrading)
		{
			if (motherShip.isUpgrading())
			{
				updateMotherHeader();
			}
			else
			{
				isMotherShipUpgrading = false;
				updateMotherHeader(true);
				updateDailyTarget();
				updateAttack();
			}
		}

		if (isDailyTargetChanging)
		{
			updateDailyTarget();
		}
	}

	private void updateShips()
	{
		foreach (CfgShip cfgShip in Game.instance.getCfgShips())
		{
			// Each ship cell is found by id, not by enumeration order.
			Transform tShip = tShips[cfgShip.getId() - 1];

			// A ship counts as unlocked when its producing building has a level above zero; locked
			// ships are tinted and lose their quantity and base.
			bool hasBaseBuilding = Region.instance.getBuildingLevel(cfgShip.getCfgBuildingId()) > 0;

			Image tImage = tShip.Find("Image").GetComponent<Image>();
			tImage.sprite = cfgShip.getSprite(Region.instance);
			tImage.color = hasBaseBuilding ? UIColor.WHITE : UIColor.SHIP_LOCKED;
			// Unlocked ships whose config reports not fulfilled are drawn in gray scale.
			tImage.material = hasBaseBuilding && !cfgShip.isFulfilled() ? General.grayScale : null;
			tImage.SetNativeSize();

			if (hasBaseBuilding)
			{
				tShip.Find("Quantity").gameObject.SetActive(true);
				tShip.Find("Base").gameObject.SetActive(true);
			}
			else
			{
				tShip.Find("Quantity").gameObject.SetActive(false);
				tShip.Find("Base").gameObject.SetActive(false);
			}
		}

		updateShipsQuantity();

		int totalSpace = Region.instance.getUnitsSpace();
		tPanel.Find("Space/Total").GetComponent<Text>().text = totalSpace.format();
		int used = Region.instance.getUnitSpaceOccupied();
		tPanel.Find("Space/Current").GetComponent<Text>().text = used.format();
		setHeader();

		// Each hangar-required message is shown only while that hangar has level zero.
		tPanel.Find("Ships/Infos/Text 1").gameObject.SetActive(!hasHangar(BuildingEnum.HANGAR_1));
		tPanel.Find("Ships/Infos/Text 2").gameObject.SetActive(!hasHangar(BuildingEnum.HANGAR_2));
		tPanel.Find("Ships/Infos/Text 3").gameObject.SetActive(!hasHangar(BuildingEnum.HANGAR_ULTRA));
	}

	private void updateShipsQuantity()
	{
		// Reset first, so hasShips ends false when every quantity is zero.
		hasShips = false;
		foreach (CfgShip cfgShip in Game.instance.getCfgShips())
		{
			Transform tShip = tShips[cfgShip.getId() - 1];

			int shipQuantity = Region.instance.getShipQuantity(cfgShip.getId());
			tShip.Find("Quantity/Text").GetComponent<Text>().text = shipQuantity.format();
			if (shipQuantity > 0)
			{
				hasShips = true;
			}

			// The building badge shows only while at least one ship of this type is in
			// construction.
			int buildingQuantity = Region.instance.getShipsInConstruction(cfgShip.getId(), cfgShip.getCfgBuildingId());
			if (buildingQuantity > 0)
			{
				tShip.Find("Building").gameObject.SetActive(true);
				tShip.Find("Building/Quantity").GetComponent<Text>().text = buildingQuantity.ToString();
			}
			else
			{
				tShip.Find("Building").gameObject.SetActive(false);
			}
		}
	}

	private void setHeader()
	{
		// setCommonHeader accumulates into these, so it must get zeros.
		int maxSeconds = 0;
		int rubitsPrice = 0;
		setCommonHeader(ref maxSeconds, ref rubitsPrice);
		// A positive time means at least one hangar is working, so polling starts; the time and
		// price text is left for run to fill.
		if (maxSeconds > 0)
		{
			setBuyAction();
			isHangarWorking = true;
			tTitle.Find("Doing").gameObject.SetActive(true);
			tTitle.Find("Left").GetComponent<Image>().color = UIColor.GOLD;
			tTitle.Find("Right").GetComponent<Image>().color = UIColor.GOLD;
		}
		else
		{
			tTitle.Find("Doing").gameObject.SetActive(false);
			tTitle.Find("Left").GetComponent<Image>().color = UIColor.BLUE;
			tTitle.Find("Right").GetComponent<Image>().color = UIColor.BLUE;
		}
	}

	private bool updateHeader()
	{
		int maxSeconds = 0;
		int rubitsPrice = 0;
		setCommonHeader(ref maxSeconds, ref rubitsPrice);

		// Zero means every hangar is done: the header goes back to blue and polling stops.
		if (maxSeconds == 0)
		{
			isHangarWorking = false;
			tTitle.Find("Doing").gameObject.SetActive(false);
			tTitle.Find("Left").GetComponent<Image>().color = UIColor.BLUE;
			tTitle.Find("Right").GetComponent<Image>().color = UIColor.BLUE;

			return true;
		}

		updateHeaderFinish(tTitle, maxSeconds, rubitsPrice);
		return false;
	}

	/// <summary>
	/// Gives the longest remaining time among working hangars and the sum of their finish prices;
	/// e.g. h1 at 120 s costing 5 and h3 at 300 s costing 8 give maxSeconds 300 and rubitsPrice 13.
	/// h1 assigns maxSeconds directly, which is only correct because callers start it at zero.
	/// </summary>
	private void setCommonHeader(ref int maxSeconds, ref int rubitsPrice)
	{
		if (h1 != null && h1.isWorking())
		{
			maxSeconds = h1.working.getUpgradeLeft();
			rubitsPrice += h1.working.getFinishPrice();
		}

		if (h2 != null && h2.isWorking())
		{
			if (maxSeconds < h2.working.getUpgradeLeft())
			{
				maxSeconds = h2.working.getUpgradeLeft();
			}
			rubitsPrice += h2.working.getFinishPrice();
		}

		if (h3 != null && h3.isWorking())
		{
			if (maxSeconds < h3.working.getUpgradeLeft())
			{
				maxSeconds = h3.working.getUpgradeLeft();
			}
			rubitsPrice += h3.working.getFinishPrice();
		}
	}

	private void finishHangar()
	{
		if (h1 != null && h1.isWorking())
		{
			Region.instance.buyFinish(h1);
		}

		if (h2 != null && h2.isWorking())
		{
			Region.instance.buyFinish(h2);
		}

		if (h3 != null && h3.isWorking())
		{
			Region.instance.buyFinish(h3);
		}
	}

	private void updateHeaderFinish(Transform title, int timeLeft, int finishPrice)
	{
		title.Find("Doing/Time").GetComponent<Text>().text = timeLeft.secondsToTime();
		title.Find("Doing/Button/Text").GetComponent<Text>().text = finishPrice.format();
	}

	/// <summary>
	/// Pays for every working hangar at once when the summed price is affordable and then refreshes
	/// through run; otherwise it opens the mini modal with that total and the longest time.
	/// </summary>
	protected override void finish()
	{
		int maxSeconds = 0;
		int rubitsPrice = 0;
		setCommonHeader(ref maxSeconds, ref rubitsPrice);

		GameResources price = new GameResources(rubitsPrice);
		if (Region.instance.canBuy(price, false))
		{
			finishHangar();
			run();
		}
		else
		{
			MiniModal.instance.openFleetFinish(rubitsPrice, maxSeconds);
		}
	}

	private void updateMotherShip()
	{
		motherShip = Region.instance.getMotherShip();
		tMotherShip.Find("Header").gameObject.SetActive(false);
		tMotherShip.Find("Abilities").gameObject.SetActive(false);
		// Default image position; setMotherHeader lowers it to 119 to make room for the header,
		// and the finish animation moves it back up by 20.
		tMotherShip.Find("Image").localPosition = new Vector2(160, 139);

		bool hasHeader = false;
		// A mother ship is treated as destroyed when its level is 0 and it has no building.
		bool isDestroyed = motherShip.getLevel() == 0 && motherShip.getBuilding() == null;
		if (!isDestroyed)
		{
			isMotherShipUpgrading = motherShip.isUpgrading();
			isMotherShipWorking = motherShip.isWorking();
			if (motherShip.isWorking() || motherShip.isUpgrading())
			{
				setMotherHeader();
				hasHeader = true;
			}
			else
			{
				updateMotherAbilities();
			}
		}

		tMotherShip.Find("Image/Text").GetComponent<Text>().text = motherShip.getName();
		Image imgMs = tMotherShip.Find("Image").GetComponent<Image>();
		// The image is grayed while destroyed or while busy with work or an upgrade.
		imgMs.material = (isDestroyed || hasHeader) ? General.grayScale : null;
	}

	private void updateMotherAbilities()
	{
		tMotherShip.Find("Abilities").gameObject.SetActive(true);
		List<CfgMotherShipAbility> abilities = Game.instance.getCfgMsAbilities();
		foreach (CfgMotherShipAbility ability in abilities)
		{
			// Ability cells are indexed by config id minus one, like the ship cells.
			Transform tAbility = tAbilities[ability.getCfgId() - 1];

			// Abilities with zero quantity are drawn in gray scale.
			bool active = motherShip.getAbilityQuantity(ability.getCfgId()) > 0;
			tAbility.GetComponent<Image>().material = active ? null : General.grayScale;
		}
	}

	private void setMotherHeader()
	{
		Transform title = tMotherShip.Find("Header");
		Building working =  motherShip.getBuilding();
		// Upgrading gets the upgrading icon; work gets the working icon, or the repairing icon
		// when the work object is a WorkingMotherShipRepair. Any other state returns with the
		// header still hidden.
		if (working.isUpgrading())
		{
			title.Find("Doing/Icon").GetComponent<Image>().sprite = General.upgradingSprite;
		}
		else if (working.isBuilding() && working.isWorking())
		{
			Sprite sprite = General.workingSprite;
			if (working.working.GetType() == typeof(WorkingMotherShipRepair))
			{
				sprite = General.repairingSprite;
			}
			title.Find("Doing/Icon").GetComponent<Image>().sprite = sprite;
		}
		else
		{
			return;
		}

		tMotherShip.Find("Image").localPosition = new Vector2(160, 119);
		title.Find("Doing/Button").GetComponent<CanvasGroup>().alpha = 1f;
		title.localPosition = new Vector3(160, 188, 0);
		title.gameObject.SetActive(true);
	}

	private void updateMotherHeader(bool finished = false)
	{
		Transform title = tMotherShip.Find("Header");
		Building working =  motherShip.getBuilding();

		// Finishing fades out the buy button, slides the header 350 units left, restores the image
		// color, moves the image up 20 (from 119 back to 139) and fades the abilities in.
		if (finished)
		{
			AnimationManager.addFade(title.Find("Doing/Button").gameObject, 0.15f, false);
			AnimationManager.addMove(title.gameObject, 0.8f, new Vector3(-350, 0, 0));
			tMotherShip.Find("Image").GetComponent<Image>().material = null;
			AnimationManager.addMove(tMotherShip.Find("Image").gameObject, 1f, 0.5f, new Vector3(0, 20f, 0f));
			AnimationManager.addFade(tMotherShip.Find("Abilities").gameObject, 1f, 0.5f, true);
			updateMotherAbilities();
			return;
		}

		if (working.isUpgrading())
		{
			updateMotherFinish(title, working);
		}
		else if (working.isWorking())
		{
			updateMotherFinish(title, working.working);
		}
	}

	private void updateMotherFinish(Transform title, IFinishable item)
	{
		title.Find("Doing/Time").GetComponent<Text>().text = item.getUpgradeLeft().secondsToTime();
		title.Find("Doing/Button/Text").GetComponent<Text>().text = item.getFinishPrice().format();
	}

	public void buyMotherFinish()
	{
		// run is called only when the purchase succeeds, so the next check sees the work ended and
		// plays the finish animation.
		if (Region.instance.buyFinish(motherShip.getBuilding()))
		{
			run();
		}
	}

	private bool firstRow(int index)
	{
		// Indices 0, 1, 5, 7 and 8 go to the first row; e.g. index 2 goes to the second row.
		return index == 0 || index == 1 || index == 5 || index == 7 || index == 8;
	}

	private void releaseShip(Transform tList)
	{
		// Walks backwards through the children and moves each one into the pool.
		for (int i = tList.childCount - 1; i >= 0; i--)
		{
			Transform value = tList.GetChild(i);
			value.gameObject.SetActive(false);
			tPrefabShips.Add(value);
		}
	}

	private Transform getNewShip(Transform tParent, string name)
	{
		Transform value = null;
		if (tPrefabShips.Count > 0)
		{
			// Takes the pool's first entry and moves it to the end of the new parent, so cell
			// order follows the enumeration order.
			value = tPrefabShips[0];
			value.gameObject.SetActive(true);
			tPrefabShips.RemoveAt(0);
		}
		else
		{
			GameObject cell = (GameObject)Instantiate(prefabShip, Vector3.zero, Quaternion.identity);
			value = cell.transform;
		}
		value.name = name;
		value.SetParent(tParent, false);
		value.SetAsLastSibling();
		return value;
	}

	private void releaseAbility(Transform tList)
	{
		for (int i = tList.childCount - 1; i >= 0; i--)
		{
			Transform value = tList.GetChild(i);
			value.gameObject.SetActive(false);
			tPrefabAbilities.Add(value);
		}
	}

	private Transform getNewAbility(Transform tParent, string name)
	{
		Transform value = null;
		if (tPrefabAbilities.Count > 0)
		{
			value = tPrefabAbilities[0];
			value.gameObject.SetActive(true);
			tPrefabAbilities.RemoveAt(0);
		}
		else
		{
			GameObject cell = (GameObject)Instantiate(prefabAbility, Vector3.zero, Quaternion.identity);
			value = cell.transform;
		}
		value.name = name;
		value.SetParent(tParent, false);
		value.SetAsLastSibling();
		return value;
	}

	override public void close(bool closeToRegion = true)
	{
		// Restores the frame top status that open switched off.
		setFrameTopStatus(true);
		base.close(closeToRegion);
	}

	private void updateSinglePlayer()
	{
		Text title = tTrainZone.Find("Bar Title").GetComponent<Text>();
		TrainZoneController.setBar(title, tTrainZone.Find("Bar"));

		if (Region.instance.canAttack())
		{
			tTrainZone.Find("Daily Target").gameObject.SetActive(true);
			updateDailyTarget();
		}
		else
		{
			tTrainZone.Find("Daily Target").gameObject.SetActive(false);
		}
	}

	private void updateDailyTarget()
	{
		// The returned flag tells run whether to keep redrawing the daily target.
		isDailyTargetChanging = TrainZoneController.updateDailyTarget(tTrainZone.Find("Daily Target"));
	}

	private void updateAttack()
	{
		// Disabled attack shows a reason: first unmet region requirements, then negative rubits,
		// otherwise the no-ships message, which also covers a busy mother ship with no ships.
		bool canAttack = this.canAttack();
		if (canAttack)
		{
			tAttack.Find("Info").gameObject.SetActive(false);
			tAttack.Find("Text").gameObject.SetActive(true);
			tAttack.GetComponent<Image>().material = null;
			tAttack.GetComponent<Button>().enabled = true;
		}
		else
		{
			tAttack.Find("Info").gameObject.SetActive(true);
			tAttack.Find("Text").gameObject.SetActive(false);

			string infoText;
			if (Region.instance.canAttack())
			{
				if (Region.instance.getResources().rubits < 0)
				{
					infoText = Language.get("fleet.attack.negativeRubits");
				}
				else
				{
					infoText = Language.get("fleet.attack.noShips");
				}
			}
			else
			{
				infoText = Language.get("fleet.attack.noRequirements", Environment.NewLine);
			}
			tAttack.Find("Info").GetComponent<Text>().text = infoText;
			tAttack.GetComponent<Image>().material = General.grayScale;
			tAttack.GetComponent<Button>().enabled = false;
		}

		GameResources price = CombatManager.getAttackPrice(Region.instance.getHQLevel());
		Text tMetalCost = tAttack.Find("Price/Text").GetComponent<Text>();
		tMetalCost.text = price.metal.format();
		// The metal cost turns red when the attack price cannot be afforded.
		tMetalCost.color = Region.instance.canBuy(price, false) ? UIColor.WHITE : UIColor.RED;

		int protection = Region.instance.getProtectionLeft();
		// The protection loss is shown only while protection remains and an attack is possible.
		if (protection <= 0 || !canAttack)
		{
			tAttack.Find("Protection").gameObject.SetActive(false);
		}
		else
		{
			tAttack.Find("Protection").gameObject.SetActive(true);
			tAttack.Find("Protection/Text").GetComponent<Text>().text = "-" + getSecondsLostIfAttack(protection).secondsToTime(1);
		}
	}

	public void onAttack()
	{
		// If the attack price can be bought, the game switches to combat; otherwise the mini modal
		// shows the price and gets onAttack as the callback to try again.
		if (!Game.instance.canAttackWithMaintenance(true))
		{
			return;
		}

		GameResources value = CombatManager.getAttackPrice(Region.instance.getHQLevel());
		if (Region.instance.canBuy(value, true))
		{
			Game.instance.changeToCombat();
			return;
		}

		Response response = new Response();
		response.price = value;
		MiniModal.instance.open(response, onAttack);
	}

	private int getSecondsLostIfAttack(int leftSeconds)
	{
		// Cost is a quarter of the remaining hours, rounded up to whole hours; e.g. 10000 s gives
		// 2.78 h / 4 = 0.69, rounded up to 1, so 3600 s, and 50000 s gives 3.47, rounded up to 4,
		// so 14400 s. Math.Max keeps the result at 1 or more for non-positive input.
		int ifAttack = (int)Mathf.Ceil(leftSeconds / 3600f / 4);
		return Math.Max(1, Mathf.RoundToInt(ifAttack * 3600));
	}

	private bool canAttack()
	{
		// A busy mother ship blocks attacking only when no ships exist; rubits must not be
		// negative.
		return Region.instance.canAttack() && Region.instance.getResources().rubits >= 0
		       && (hasShips || (!isMotherShipUpgrading && !isMotherShipWorking));
	}

	private void updateReports()
	{
		// Reports are shown only when the region has a user name, with the notification marker
		// only when there are new reports.
		tPanel.Find("Bottom/Reports").gameObject.SetActive(Region.instance.hasUserName());
		tPanel.Find("Bottom/Reports/Notification").gameObject.SetActive(Region.instance.hasNewReports());
	}
}
