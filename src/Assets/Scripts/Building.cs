/*
 * Manages one placed building on the region map: its sprite and scale, its resource production,
 * and the floating collect button and info label over it. `init` loads the config and, for
 * producers, builds the collect button and sets the production rate. Each tick, `run` advances the
 * base upgrade timer, accrues production up to a capacity cap, shows the button once enough has
 * built up and advances any attached work. `collect`, `collectMotherTraining` and the daily-reward
 * action all share the single `goCollect` button and `goInfo` label. `getActionString` serialises
 * the state as an "@"-separated record.
 */
using UnityEngine.Events;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class Building : BaseStructure
{
	/// <summary>
	/// Optional ongoing job (repair, training, research or hangar queue); while it is set, the
	/// progress bar and construction icon reflect it instead of the upgrade.
	/// </summary>
	public WorkingBase working;

	/// <summary>
	/// Cap on stored production, recomputed by setProductionRate from the level's rate.
	/// </summary>
	private int maxCollectable;
	/// <summary>
	/// Produced but not yet collected amount; for the mother ship it instead holds pending training
	/// experience.
	/// </summary>
	private double collectable;
	private double productionRate;
	private bool collectableVisible;
	private bool isStorageFull;
	public static int itemIdCounter = 0;
	private CfgBuilding cfgBuilding;
	private GameObject goCollect = null;
	private GameObject goInfo = null;
	/// <summary>
	/// Collected seconds are reported with each COLLECT action and then reset.
	/// </summary>
	private int deltaSecondsLog = 0; // considerar o tempo entre os envios de recursos para o servidor

	public Building(){

	}

	/// <summary>
	/// The static counter is pre-incremented, so the first building gets itemId 1 and ids keep
	/// rising across instances until checkItemId shifts them down.
	/// </summary>
	public void init(int cfgId, int level)
	{
		cfgBuilding = Game.instance.getCfgBuilding(cfgId);
		init (++itemIdCounter, cfgBuilding, level);

		string code = cfgBuilding.getCode ();
		name = code;
		srStructure.sprite = General.getSprite (RegionController.getBuildingAtlas (), code);
		srStructure.transform.localScale = cfgBuilding.getRegionScale ();

		if (cfgBuilding.isProducer ()) {
			// Only producers get the collect button here; the mother ship and daily reward create
			// it lazily with their own icon and action.
			setGoCollect (getProductionSprite (), new UnityAction (collect));
			goInfo.GetComponent<Text> ().color = getResourceColor ();
			setProductionRate ();
		} else if (cfgId == CfgBuilding.FK_BUILDING_HQ){
			goCanvas.transform.localPosition = new Vector3(0.085f, 2.43f, 0);
			goProgress.transform.localPosition = new Vector3(16, -30, 0);
		}

		setTerrain (tTerrain);
	}

	/// <summary>
	/// Throws for any building that is not one of the three producers; init only calls it inside
	/// the producer branch.
	/// </summary>
	private Color getResourceColor(){

		switch (cfgId) {
		case CfgBuilding.FK_BUILDING_METAL:
			return UIColor.METAL;
		case CfgBuilding.FK_BUILDING_DIAMOND:
			return UIColor.DIAMOND;
		case CfgBuilding.FK_BUILDING_ZION:
			return UIColor.ZION;
		}

		throw new Exception ("Unknown color");
	}

	/// <summary>
	/// Keeps ids contiguous after a removal: with ids 3, 4 and 5, removing 4 turns 5 into 4.
	/// </summary>
	public override void checkItemId(int removedId)
	{
		if (itemId > removedId)
			itemId--;
	}

	/// <summary>
	/// The mother ship reuses collectable for saved training experience, so a positive value shows
	/// its collect button at once.
	/// </summary>
	public void load(double collectable, int upgradeLeft)
	{
		base.load (upgradeLeft);
		this.collectable = collectable;

		if (collectable > 0 && cfgId == CfgBuilding.FK_BUILDING_MOTHER)
			showMotherTrainingCollect ((int)this.collectable);
	}

	private void setGoCollect(string path, UnityAction action){
		setGoCollect (Resources.Load<Sprite> (path), action);
	}

	/// <summary>
	/// Only the first call creates the button and label; later calls are ignored, so its icon and
	/// click action cannot be replaced.
	/// </summary>
	private void setGoCollect(Sprite icon, UnityAction action)
	{
		if (goCollect != null)
			return;

		goCollect = Instantiate (General.structureCanvasCollect, goCanvas.transform, false);
		goCollect.name = "Collect";
		goInfo = Instantiate (General.structureCanvasInfo, goCanvas.transform, false);
		goInfo.name = "Info";

		goCollect.transform.Find ("Icon").GetComponent<Image>().sprite = icon;
		goCollect.GetComponent<Button> ().onClick.AddListener (action);
	}

	/// <summary>
	/// Returns false while an upgrade is still running, which also skips production and work
	/// refresh for that tick.
	/// </summary>
	public override bool run(int deltaSeconds)
	{
		deltaSecondsLog += deltaSeconds;
		// Captured before base.run so the seconds spent finishing an upgrade in this tick are not
		// counted as production time.
		int auxUpgradeLeft = upgradeLeft;

		bool finished = base.run (deltaSeconds);
		if (upgradeLeft > 0)
			return false;

		if (productionRate > 0) {
			if (collectable < maxCollectable) {
				// Example: 10 seconds of upgrade left and a 30-second tick that finishes it, so
				// only 20 seconds produce.
				if (finished && auxUpgradeLeft > 0)
					deltaSeconds -= auxUpgradeLeft;

				// Both the increment and the total are floored to 5 decimals: a rate of 0.123456
				// over 10 seconds adds 1.23456.
				collectable = NumberUtils.floor (collectable + NumberUtils.floor(productionRate * deltaSeconds, 5), 5);

				if (collectable > maxCollectable)
					collectable = maxCollectable;
			}

			if (!collectableVisible && showCollect ())
				showCollectButton (true);

			// Restores the normal, clickable button once storage frees up after it was greyed out
			// as full.
			if (isStorageFull && getFreeValue () > 0)
				setCollectBackground ();
		}

		if (working != null)
			refreshWork (deltaSeconds);

		return finished;
	}

	public void refresh()
	{
		if (productionRate > 0)
			showCollectButton (showCollect ());
	}

	/// <summary>
	/// Level 0 leaves both rate and cap at zero, so nothing is produced.
	/// </summary>
	private void setProductionRate()
	{
		if (level == 0)
			return;

		productionRate = cfgBuilding.getLevelInfo (level).getProductionRate ();
		maxCollectable = getMaxProductionCapacity ();
	}

	private int getMaxProductionCapacity()
	{
		// Zion producers store half the global maximum seconds. Other producers store 7200 ×
		// 2^(level−1) seconds, capped by the global maximum: 7200 at level 1 and 28800 at level 3.
		// With a rate of 0.5 at level 2, the cap is 0.5 × 14400 = 7200.
		int maxCollectibleSeconds = Game.instance.getIntProperty (PropertyEnum.MAX_COLLECTIBLE_SECONDS);

		int seconds;
		if (cfgId == CfgBuilding.FK_BUILDING_ZION)
			seconds = maxCollectibleSeconds / 2;
		else
			seconds = Math.Min (maxCollectibleSeconds, 7200 * (int)Math.Pow (2, level - 1));
				
		return (int)Math.Round (productionRate * seconds);
	}

	public bool isWorking()
	{
		return working != null;
	}

	/// <summary>
	/// Needs at least one whole unit and at least 600 seconds of production: with a rate of 0.5 per
	/// second, 300. Nothing shows while the building is being moved.
	/// </summary>
	private bool showCollect()
	{
		return collectable >= 1 && collectable >= productionRate * 600 && !moving;
	}

	public double getProduction()
	{
		return collectable;
	}

	public double getProductionRate()
	{
		return productionRate;
	}

	public int getCurrentValue()
	{
		return cfgBuilding.getLevelInfo (level).getValue ();
	}

	public CfgBuilding getCfg()
	{
		return cfgBuilding;
	}

	public Sprite getProductionSprite()
	{
		switch (cfgId) {
		case CfgBuilding.FK_BUILDING_METAL:
			return General.metalIcon;
		case CfgBuilding.FK_BUILDING_DIAMOND:
			return General.diamondIcon;
		case CfgBuilding.FK_BUILDING_ZION:
			return General.zionIcon;
		}

		return null;
	}

	/// <summary>
	/// Takes only whole units and no more than the free storage. With 120.7 pending and 100 free,
	/// 100 is collected and 20.7 stays. Non-producers report 0 free storage, so nothing happens for
	/// them.
	/// </summary>
	public void collect()
	{
		int capacity = Mathf.Min (getFreeValue (), (int)collectable);
		if (capacity == 0)
			return;

		Region.instance.addResources (getProductionResources (capacity));
		RegionController.instance._updateRing = true;

		collectable -= capacity;
		showCollectText (capacity);
		showCollectButton (false);
		// The server receives the building id, the amount and the seconds accumulated since the
		// last collect.
		Server.send (ActionEnum.COLLECT, new object[]{ itemId, capacity, deltaSecondsLog });
		deltaSecondsLog = 0;
	}

	/// <summary>
	/// Hands all whole experience to the mother ship and drops any fractional part by zeroing
	/// collectable.
	/// </summary>
	private void collectMotherTraining()
	{
		if (collectable < 1)
			return;

		int xp = (int)collectable;
		MotherShip motherShip = Region.instance.getMotherShip ();
		motherShip.addTrainingExperience (xp);

		collectable = 0;
		showCollectText (xp);
		showCollectButton (false);
		Server.send (ActionEnum.COLLECT_TRAINING, new object[]{ xp });
	}

	/// <summary>
	/// The label starts 35 units below the button, then rises 50 units and fades over one second.
	/// </summary>
	private void showCollectText(int value)
	{
		Text txtInfo = goInfo.GetComponent<Text> ();
		txtInfo.text = NumberUtils.format (value);
		goInfo.GetComponent<RectTransform> ().localPosition = new Vector3 (0, -35, 0);
		goInfo.SetActive (true);

		AnimationManager.addMove (goInfo, 1, new Vector3 (0, 50, 0));
		AnimationManager.addFade (goInfo, 1, 0.4f, false);
	}

	/// <summary>
	/// Runs whichever action the shared button holds; the HQ is excluded.
	/// </summary>
	public void collectIfVisible()
	{
		if (collectableVisible)
		{
			if (cfgId == CfgBuilding.FK_BUILDING_HQ)
				return;
			goCollect.GetComponent<Button> ().onClick.Invoke ();
		}
	}

	/// <summary>
	/// The background is re-evaluated on every activating call, but the fade-in plays only when the
	/// button goes from hidden to shown.
	/// </summary>
	public void showCollectButton(bool active)
	{
		if (active)
			setCollectBackground ();

		if (collectableVisible == active)
			return;

		collectableVisible = active;

		if (active) {
			AnimationManager.addFade (goCollect, 0.75f, true);
		}

		goCollect.SetActive (active);
	}

	public void showMotherTrainingCollect(int collectable)
	{
		this.collectable = collectable;

		if (goCollect == null)
		{
			// Shifted up 50 units relative to the button's default position.
			setGoCollect ("Icons/experience", new UnityAction(collectMotherTraining));
			Transform transform = goCollect.transform;
			transform.localPosition = new Vector3 (transform.localPosition.x, transform.localPosition.y + 50, transform.localPosition.z);
		}

		showCollectButton (true);
	}

	/// <summary>
	/// Recolours the shared label with the reward's resource colour before showing the collected
	/// amount.
	/// </summary>
	public void hideDailyCollect(PriceUtils utils)
	{
		this.goInfo.GetComponent<Text> ().color = utils.getResourceColor();
		showCollectText (utils.uniqueValue);
		showCollectButton (false);
	}

	public void showDailyCollect()
	{
		if (goCollect == null) {
			DailyBonusController controller = RegionController.instance.GetComponent<DailyBonusController> ();
			setGoCollect ("Icons/daily-reward-collect", () => {
				controller.open ();
			});
		}

		showCollectButton (true);
	}

	/// <summary>
	/// A full storage greys the button to 60% alpha and disables clicks and raycasts. isStorageFull
	/// is remembered so run can re-enable it once space frees up.
	/// </summary>
	private void setCollectBackground()
	{
		if (!cfgBuilding.isProducer())
			return;

		isStorageFull = (getFreeValue () <= 0);
		Image background = goCollect.transform.Find ("Background").GetComponent<Image>();
		Image icon = goCollect.transform.Find ("Icon").GetComponent<Image>();
		CanvasGroup canvasGroup = goCollect.transform.GetComponent<CanvasGroup> ();

		if (isStorageFull) {
			background.sprite = Resources.Load<Sprite>("Region/res-collect-full");
			goCollect.GetComponent<Button> ().enabled = false;
			canvasGroup.blocksRaycasts = false;
			background.color = UIColor.getAlpha(0.6f);
			icon.color = UIColor.getAlpha (0.6f);
		} else {
			background.sprite = General.collectSprite;
			goCollect.GetComponent<Button> ().enabled = true;
			canvasGroup.blocksRaycasts = true;
			background.color = UIColor.getAlpha(1);
			icon.color = UIColor.getAlpha (1);
		}
	}

	protected override Sprite getConstructionIcon()
	{
		Sprite ret = General.upgradingSprite;

		if (working != null) {
			if (working.GetType () == typeof(WorkingMotherShipRepair))
				ret = General.repairingSprite;
			else if (working.GetType () == typeof(WorkingMotherShipTraining))
				ret = Resources.Load<Sprite> ("Icons/train");
			else
				ret = General.workingSprite;
		}

		return ret;
	}

	/// <summary>
	/// Free storage for the resource this building produces; 0 for any other building.
	/// </summary>
	private int getFreeValue()
	{
		GameResources resources = Region.instance.getFreeStorage ();

		switch (cfgId) {
		case CfgBuilding.FK_BUILDING_METAL:
			return resources.metal;
		case CfgBuilding.FK_BUILDING_DIAMOND:
			return resources.diamond;
		case CfgBuilding.FK_BUILDING_ZION:
			return resources.zion;
		}

		return 0;
	}

	/// <summary>
	/// Returns null for non-producers; only reached from collect after the free-storage check.
	/// </summary>
	private GameResources getProductionResources(int value)
	{
		switch (cfgId) {
		case CfgBuilding.FK_BUILDING_METAL:
			return new GameResources (value, 0, 0);
		case CfgBuilding.FK_BUILDING_DIAMOND:
			return new GameResources (0, value, 0);
		case CfgBuilding.FK_BUILDING_ZION:
			return new GameResources (0, 0, value);
		}

		return null;
	}

	protected override float getConstructionPerc()
	{
		if (working == null)
			return base.getConstructionPerc ();
		
		return working.getUpgradePerc ();
	}

	protected override int getConstructionLeft()
	{
		if (working == null)
			return base.getConstructionLeft ();
		
		return working.upgradeLeft;	
	}

	/// <summary>
	/// working.refresh returns true once the job is done; the bar is then hidden and the job
	/// cleared, otherwise the bar is updated.
	/// </summary>
	private void refreshWork(int deltaSeconds)
	{
		if (working.refresh (deltaSeconds)) {
			showProgressBarObject (false);
			working = null;
			refreshControllers ();
		} else {
			refreshBar ();
			refreshControllers ();
		}
	}

	/// <summary>
	/// Lets the job apply its own completion first, then clears it exactly as the no-argument
	/// overload does.
	/// </summary>
	public void finishWork(bool payed)
	{
		working.finish (payed);
		finishWork ();
	}

	public void finishWork()
	{
		showProgressBarObject (false);
		working = null;
		refreshControllers ();
	}

	public void addWork(WorkingBase working)
	{
		this.working = working;
		refreshBar ();
		showProgressBarObject(true);
	}

	/// <summary>
	/// Producers collect what fits before the upgrade resets both rate and stock to 0, so anything
	/// beyond free storage is lost. The mother ship hands over its pending experience.
	/// </summary>
	public override void startUpgrade()
	{
		if (cfgBuilding.isProducer() && productionRate > 0)
		{
			this.collect ();
			this.productionRate = 0;
			this.collectable = 0;

			if (collectableVisible) {
				collectableVisible = false;
				this.goCollect.SetActive (false);
			}
		}
		else if(cfgId == CfgBuilding.FK_BUILDING_MOTHER)
		{
			this.collectMotherTraining ();
		}

		base.startUpgrade ();
	}

	/// <summary>
	/// Zeroing the rate stops production while a saved upgrade runs; finishUpgrade restores it.
	/// </summary>
	protected override void loadUpgrade(int upgradeLeft)
	{
		base.loadUpgrade (upgradeLeft);
		this.productionRate = 0;
	}

	protected override void finishUpgrade()
	{
		base.finishUpgrade ();

		if (cfgBuilding.isProducer ())
			setProductionRate ();
	}

	protected override string getLanguageKey()
	{
		return "building";
	}

	protected override Response setResponse(Response response)
	{
		response.isWorking = isWorking ();
		return response;
	}

	public string getActionString()
	{
		string ret = cfgId + "@" + level + "@" + tilePos.x.ToString("#0.0", CultureInfo.InvariantCulture) + "@" + tilePos.y.ToString("#0.0", CultureInfo.InvariantCulture) + "@" + collectable.ToString("#0.0##", CultureInfo.InvariantCulture) + "@" + upgradeLeft;

		if (isWorking ()) {
			
			ret += "@";
			if (cfgId == CfgBuilding.FK_BUILDING_MOTHER){
				// Repair and training are tagged with a 0/1 flag behind two zeros, then the
				// seconds left of the job.
				if (working.GetType () == typeof(WorkingMotherShipRepair))
					ret += "0@0@0@" + working.upgradeLeft;
				else if (working.GetType () == typeof(WorkingMotherShipTraining))
					ret += "0@0@1@" + working.upgradeLeft;
				else
					ret += working.cfgId + "@" + working.level + "@" + working.upgradeLeft;
			}
			else if(cfgId == CfgBuilding.FK_BUILDING_LABORATORY)
				ret += working.cfgId + "@" + working.level + "@" + working.upgradeLeft;
			else if(cfgId == CfgBuilding.FK_BUILDING_HANGAR_M || cfgId == CfgBuilding.FK_BUILDING_HANGAR_D || cfgId == CfgBuilding.FK_BUILDING_HANGAR_Z){
				WorkingHangar working = (WorkingHangar)this.working;
				bool first = true;
				foreach(ConstructionItem construction in working.list){
					ret += (first ? "" : "@") + construction.cfg.getId() + "@" + construction.quantity;
					if (first) {
						first = false;
						// Only the first queue entry carries a time: seconds to its next unit plus
						// the rest of its batch. For example, 30 + (4−1) × 60 = 210.
						int secondsLeft = working.getNextSeconds() + (construction.quantity - 1) * construction.unitConstructionSeconds;
						ret += "@" + secondsLeft;
					}
				}
			}
		}

		return ret;
	}
}
