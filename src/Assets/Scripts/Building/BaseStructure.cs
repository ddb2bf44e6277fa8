/*
 * Base MonoBehaviour for placed map structures, tracking a level and a countdown toward the next
 * level. startUpgrade or load starts the countdown; run is fed elapsed seconds and ends it through
 * finishUpgrade, which raises the level or, for debris, removes the object. cancelUpgrade can end
 * it early with a partial refund, destroying the structure if it never reached level 1. The static
 * checkAndPay checks limits, robots and price before a build or upgrade; startMoving and
 * updatePosition bracket a drag, sharing the list of hidden world canvases.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseStructure : MonoBehaviour, ICancelable, IFinishable, IComparable {

	public SpriteRenderer srStructure;
	public Transform tTerrain;

	public GameObject goCanvas;
	public GameObject goProgress;
	
	protected int itemId;
	protected int cfgId;
	protected int level;

	protected int upgradeDuration;
	protected int upgradeLeft;

	protected CfgBaseStructure cfg;
	protected Vector2 tilePos;

	protected bool moving;

	private GameObject[] disabledCanvas;

	protected abstract string getLanguageKey();
	public abstract void checkItemId(int removedId);

	/// <summary>
	/// tilePos is copied from the current local position, so the transform must already be placed;
	/// it is set before setStructureOrder because the sorting order is computed from it.
	/// </summary>
	protected void init(int itemId, CfgBaseStructure cfg, int level) {
		this.itemId = itemId;
		this.level = level;
		this.cfg = cfg;
		this.cfgId = cfg.getId();
		this.tilePos = transform.localPosition;
		srStructure.transform.localPosition += this.cfg.getStructureAdjustment();
		setStructureOrder();
		GetComponent<BoxCollider2D>().size = this.cfg.getSize();
	}

	/// <summary>
	/// Returns true only when an upgrade ended during this tick, and false while a countdown is
	/// still running or none is active.
	/// </summary>
	public virtual bool run(int deltaSeconds) {
		bool hasCancel = false;
		if(upgradeLeft > 0) {
			if(refreshUpgrade(deltaSeconds)) {
				hasCancel = true;
			} else {
				return false;
			}
		}
		return hasCancel;
	}

	public virtual void load(int upgradeLeft) {
		if(upgradeLeft > 0) {
			loadUpgrade(upgradeLeft);
		}
	}

	/// <summary>
	/// Only square sizes 3 and 2 are rescaled; 5x3 and 4x2 footprints swap the terrain sprite
	/// instead, and any other size keeps the prefab terrain as is.
	/// </summary>
	protected virtual void setTerrain(Transform tTerrain) {
		Vector2 size = cfg.getSize();
		if(size.x == size.y) {
			if(size.x == 3) {
				tTerrain.localScale = new Vector3(1.459458f, 1.459458f, 1f);
			} else if(size.x == 2) {
				tTerrain.localScale = new Vector3(0.918918f, 0.918918f, 1f);
			}
		} else if(size.x == 5 && size.y == 3) {
			tTerrain.GetComponent<SpriteRenderer>().sprite = General.getSprite(RegionController.getBuildingAtlas(), "building-terrain-ret53");
		} else if(size.x == 4 && size.y == 2) {
			tTerrain.GetComponent<SpriteRenderer>().sprite = General.getSprite(RegionController.getBuildingAtlas(), "building-terrain-ret42");
		} 
	}

	/// <summary>
	/// Duration comes from the next level's config, so a loaded remainder of 50 on a 200 second
	/// level shows 75% done.
	/// </summary>
	protected virtual void loadUpgrade(int upgradeLeft) {
		upgradeDuration = cfg.getLevelInfo(level + 1).getConstructionSeconds();
		this.upgradeLeft = upgradeLeft;
		showProgressBarObject(true);
	}

	/// <summary>
	/// With upgradeLeft 20 and deltaSeconds 30, the value drops to -10, finishUpgrade(false) passes
	/// its check, and the 10 leftover seconds are handed back to run.
	/// </summary>
	private bool refreshUpgrade(int deltaSeconds) {
		upgradeLeft -= deltaSeconds;
		if(upgradeLeft <= 0) {
			finishUpgrade(false);
			if(upgradeLeft < 0) {
				run(-upgradeLeft);
			}
			return true;
		}
		refreshBar();
		refreshControllers();
		return false;
	}

	protected void refreshBar() {
		Transform tProgress = goProgress.transform;
		Image iProgress = tProgress.Find("Bar").GetComponent<Image>();
		iProgress.fillAmount = getConstructionPerc();
		Text txtProgress = tProgress.Find("Bar/Text").GetComponent<Text>();
		txtProgress.text = NumberUtils.secondsToTime(getConstructionLeft());
	}

	protected virtual float getConstructionPerc() {
		return getUpgradePerc();
	}
	
	/// <summary>
	/// Duration 200 and 50 left gives 1 - 50/200 = 0.75.
	/// </summary>
	public float getUpgradePerc() {
		return 1f - (float) upgradeLeft / (float) upgradeDuration;
	}

	protected virtual int getConstructionLeft() {
		return upgradeLeft;
	}

	public int getCfgId() {
		return cfgId;
	}

	public int getItemId() {
		return itemId;
	}

	public int getLevel() {
		return level;
	}

	/**
	 * @returns size in tiles
	 */
	public Vector2 getSize() {
		return cfg.getSize();
	}

	public Vector2 getTilePos() {
		return tilePos;
	}

	public CfgBaseStructure getCfgStructure() {
		return cfg;
	}

	public int getSortingOrder() {
		return srStructure.sortingOrder;
	}

	public void setPosition(Vector3 target) {
		transform.localPosition = target;
		adjustZPosition(target);
	}

	/// <summary>
	/// The structure sprite is fixed at z -10 and the terrain 5 units further along z, whatever
	/// rootPos holds.
	/// </summary>
	public virtual void adjustZPosition(Vector2 rootPos) {
		Vector3 p = srStructure.transform.localPosition;
		p.z = -10;
		srStructure.transform.localPosition = p;
		Vector3 p2 = tTerrain.localPosition;
		p2.z = p.z + 5;
		tTerrain.localPosition = p2;
	}

	public void startMoving() {
		moving = true;
		setSortLayer(General.SORT_LAYER_MOVING);
		//Disable canvas
		disabledCanvas = GameObject.FindGameObjectsWithTag("WorldCanvas");
		foreach (GameObject go in disabledCanvas) {
			go.SetActive(false);
		}
	}

	/// <summary>
	/// On a valid drop the server is told and tilePos takes the new position; otherwise the object
	/// snaps back to the old tilePos, keeping its current z.
	/// </summary>
	public virtual void updatePosition(bool isValidPosition) {
		if(isValidPosition) {
			Server.send(ActionEnum.STRUCTURE_MOVE, itemId, transform.localPosition.x, transform.localPosition.y);
			tilePos.x = transform.localPosition.x;
			tilePos.y = transform.localPosition.y;
		} else {
			transform.localPosition = new Vector3(tilePos.x, tilePos.y, transform.localPosition.z);
		}
		moving = false;
		setStructureOrder();
		setSortLayer(General.SORT_LAYER_DEFAULT);
		//Enable canvas
		foreach (GameObject go in disabledCanvas) {
			if(go != null) {
				go.SetActive(true);
			}
		}
		this.disabledCanvas = null;
	}

	public void setStructureOrder() {
		// Order grows with the distance of x+y from 26: tile (10,12) gives 4 + |22-26|*2 = 12, and
		// the Anim child gets 13, so step 2 leaves each structure a free slot for its animation.
		srStructure.sortingOrder = 4 + Math.Abs((int)(tilePos.x + tilePos.y) - 26) * 2;
		Transform animTransform = srStructure.transform.Find("Anim");
		if(animTransform) {
			animTransform.GetComponent<SpriteRenderer>().sortingOrder = srStructure.sortingOrder + 1;
		}
	}

	private void setSortLayer(int layerId) {
		SpriteRenderer[] childrens = GetComponentsInChildren<SpriteRenderer>();
		foreach(SpriteRenderer child in childrens) {
			child.sortingLayerID = layerId;
		}
	}

	public bool isAtMaxLevel() {
		return level >= cfg.getMaxLevel();
	}

	public bool isUpgrading() {
		return upgradeLeft > 0;
	}

	public bool canUpgrade() {
		Response response = checkAndPay(Region.instance, this, false);
		return response.result;
	}

	public bool isFulfilled() {
		return cfg.isFulfilled(1, level + 1);
	}

	public string getName() {
		return cfg.getName();
	}

	public int getFinishPrice() {
		return Rubits.getPrice(upgradeDuration, upgradeLeft);
	}

	public virtual void cancelUpgrade(GameResources resources, float secondsFromStart) {
		// A countdown of one second or less (including none) cannot be cancelled, and nothing is
		// sent.
		if(getUpgradeLeft() <= 1) {
			return;
		}
		if(resources != null) {
			// The allowed refund is based on 40 seconds more than actually remain; the requested
			// amount is rejected unless this refund covers it.
			GameResources refund = getCancelResources(-40);
			//Check refund proper value
			if(!refund.contains(resources)) {
				return;
			}
			//Add the refunded resources
			Region.instance.addResources(resources);
			Server.sendWithTime(ActionEnum.STRUCTURE_CANCEL, secondsFromStart, itemId, resources.metal, resources.diamond, resources.zion);
		} else {
			Server.sendWithTime(ActionEnum.STRUCTURE_CANCEL, secondsFromStart, itemId, 0, 0, 0);
		}
		finishUpgrade();
		NotificationManager.add(Language.get(getLanguageKey() + ".construction.canceled", getName()));
		// A structure cancelled before ever finishing level 1 is removed entirely.
		if(level == 0) {
			removeStructure();
			RegionController.instance.checkBuildingButton();
		}
	}

	private void removeStructure() {
		Region.instance.removeBaseStructure(this);
		level = 0;
		Destroy(gameObject);
	}

	public virtual void startUpgrade() {
		if(level > 0) {
			Server.send(ActionEnum.STRUCTURE_UPGRADE, itemId);
		} else {
			Server.send(ActionEnum.STRUCTURE_CREATE, itemId, cfgId, tilePos.x, tilePos.y);
		}
		// The server message is sent before the timer starts, and one available robot is taken for
		// the duration.
		upgradeDuration = cfg.getLevelInfo(level + 1).getConstructionSeconds();
		upgradeLeft = upgradeDuration;
		Region.instance.setAvailableRobots(Region.instance.getAvailableRobots() - 1);
		refreshBar();
		showProgressBarObject(true);
		if(isDebris()) {
			refreshControllers();
		}
	}

	public void finishUpgrade(bool payed) {
		// Throws if no upgrade is in progress, or if time remains and the caller has not paid to
		// finish early.
		if(upgradeDuration == 0 || (upgradeLeft > 0 && !payed)) {
			throw new Exception("Invalid request");
		}
		if(isDebris()) {
			((Debris) this).removeDebris();
			removeStructure();
		} else {
			level++;
			structureFinished();
			NotificationManager.add(Language.get(getLanguageKey() + ".construction.finished", getName()));
		}
		finishUpgrade();
	}

	protected void structureFinished() {
		CfgLevelInfo levelInfo = cfg.getLevelInfo(level);
		Region.instance.structureFinished(this, levelInfo.getPrice().getExperiencePoints());
	}

	/// <summary>
	/// Every finished or cancelled countdown returns its robot. At level 0 the object is about to
	/// be destroyed, so the progress bar and controllers are left alone.
	/// </summary>
	protected virtual void finishUpgrade() {
		Region.instance.freedRobot();
		upgradeLeft = 0;
		upgradeDuration = 0;
		if(this.level == 0) {
			//Its the most cancel case
			return;
		}
		showProgressBarObject(false);
		refreshControllers();
	}

	protected void refreshControllers() {
		RegionController.instance.refreshStructure(this);
	}

	public GameResources getCancelResources(int dif) {
		GameResources price = cfg.getPrice(level + 1);
		return price.prod(getCancelPercentage(dif));
	}

	/// <summary>
	/// With dif -40, 60 seconds left of 200 gives (60+40)/200 = 0.5; the fraction is capped at 1
	/// and floored to two decimals.
	/// </summary>
	public float getCancelPercentage(int dif) {
		float perc = (float) (upgradeLeft - dif) / (float) upgradeDuration;
		return NumberUtils.floor(Mathf.Min(1f, perc), 2);
	}

	public int getUpgradeLeft() {
		return upgradeLeft;
	}

	public BaseStructure getStructure() {
		return this;
	}

	public string getCfgName() {
		return cfg.getName();
	}

	public string getMiniModalKey() {
		return getLanguageKey();
	}

	protected void showProgressBarObject(bool active) {
		goProgress.SetActive(active);
		if(!active) {
			return;
		}
		Transform tAction = goProgress.transform.Find("Action/Icon");
		tAction.GetComponent<Image>().sprite = getConstructionIcon();
	}

	protected virtual Sprite getConstructionIcon() {
		return General.upgradingSprite;
	}

	public static Response checkAndPay(Region region, BaseStructure structure, bool pay) {
		return checkAndPay(region, structure.getCfgStructure(), structure, structure.getLevel() + 1, pay);
	}

	/// <summary>
	/// A new structure starts at level 1 with pay set; since no instance exists yet, startUpgrade
	/// is not called here.
	/// </summary>
	public static Response checkAndPay(Region region, CfgBaseStructure cfgStructure) {
		return checkAndPay(region, cfgStructure, null, 1, true);
	}

	private static Response checkAndPay(Region region, CfgBaseStructure cfgStructure, BaseStructure structure, int newLevel, bool pay) {
		Response response = new Response(structure);
		// Debris skips the level, requirement and quantity checks and is only checked for robots
		// and price.
		if((structure == null || !structure.isDebris())) {
			//Check properties
			int quantity = region.countCfgStructure(cfgStructure) + 1;
			if(newLevel > cfgStructure.getMaxLevel()) {
				return response;
			}
			if(!cfgStructure.isFulfilled(quantity, newLevel)) {
				return response;
			}
			if(newLevel == 1) {
				if(quantity > cfgStructure.getMaxQuantity()) {
					return response;
				}
			} else {
				// Only reached with newLevel above 1, which comes from the overload that always
				// passes a structure.
				response.isUpgrading = structure.isUpgrading();
			}
			if(structure != null) {
				response = structure.setResponse(response);
			}
		}
		response.robotsMissing = region.getAvailableRobots() < 1;
		GameResources price = cfgStructure.getPrice(newLevel);
		// The first canBuy passes false for the pay flag; the price is only recorded in the
		// response when it is not affordable.
		if(!region.canBuy(price, false)) {
			response.price = price;
		}
		//Check all conditions
		if(response.isAllOk()) {
			//Pay
			if(region.canBuy(price, pay)) {
				response.result = true;
				if(pay && structure != null) {
					structure.startUpgrade();
				}
			} else {
				response.price = price;
			}
		}
		return response;
	}

	protected virtual Response setResponse(Response response) {
		return response;
	}

	public bool isBuilding() {
		return GetType() == typeof(Building);
	}

	public bool isDefense() {
		return GetType() == typeof(Defense);
	}

	public bool isDebris() {
		return GetType() == typeof(Debris);
	}

	/// <summary>
	/// Compares distances from the world origin as other minus this, so an ascending sort puts the
	/// farthest structures first.
	/// </summary>
	public int CompareTo(object other) {
		float dist = transform.position.magnitude;
		float dif = ((BaseStructure) other).transform.position.magnitude - dist;
		return dif.CompareTo(0f);
	}
}
