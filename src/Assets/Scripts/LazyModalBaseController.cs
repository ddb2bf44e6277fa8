/*
 * Runs lazily built modal panels for structures. The first open() calls _init(), which clones the
 * prefab under the shared "/Canvas/Loaded Panels" transform, wires an optional "Close" button and
 * then runs the subclass init(); if init() fails, the clone is destroyed and opening stops. After
 * that, open() refreshes the title, passes this controller and runInterval to Game.setSection, and
 * shows the panel, while close() reselects the structure in the region, may reset the section, and
 * hides it. The title band shows the level and, while the structure upgrades or works, an icon,
 * the time left and a finish-price button wired to finish().
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public abstract class LazyModalBaseController : MonoBehaviour, IRun {
	/// <summary>
	/// Cloned once, on the first successful open; the clone takes the prefab's name.
	/// </summary>
	public UnityEngine.Object prefab;

	protected GameObject goPanel;
	protected Transform tPanel;
	protected Transform tTitle;
	protected BaseStructure structure;
	protected Building building;
	protected Defense defense;
	protected SectionEnum section;
	/// <summary>
	/// Set to true only at the end of open(), and nothing here sets it back to false, so subclasses
	/// check it after base.open() to know whether the panel exists.
	/// </summary>
	protected bool canOpen;

	private bool _initCalled;
	private bool _buttonSet;
	private bool _withTitle;
	/// <summary>
	/// Static, so the first controller to initialise resolves it and every subclass reuses that
	/// transform.
	/// </summary>
	private static Transform tCanvas = null;

	#region interface functions
	protected abstract bool init();
	#endregion

	protected float runInterval = 1f;
	protected LazyModalBaseController() {}
	protected bool _init() {
		if(this._initCalled) {
			return true;
		}
		if(tCanvas == null) {
			tCanvas = GameObject.Find("/Canvas/Loaded Panels").transform;
		}
		this.goPanel = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity, tCanvas);
		this.goPanel.name = prefab.name;
		this.tPanel = goPanel.transform;
		this.tPanel.localPosition = Vector3.zero;
		if(this.tPanel.Find("Close") != null) {
			this.setCloseEvent("Close");
		}
		// On failure _initCalled stays false, so the next open() clones a fresh panel and calls
		// init() again.
		if(this.init()) {
			this._initCalled = true;
		} else {
			Destroy(this.goPanel);
		}
		return this._initCalled; // if it is true, we can not call init() again, and this can freeze the session
	}
	/// <summary>
	/// Clears building and defense first so a cast left from an earlier structure never survives;
	/// at most one of the two is set.
	/// </summary>
	protected void setStructure(BaseStructure structure) {
		this.building = null;
		this.defense = null;
		this.structure = structure;
		if(this.structure == null) {
			return;
		}
		if(structure.isBuilding()) {
			this.building = (Building)structure;
		} else if(structure.isDefense()) {
			this.defense = (Defense)structure;
		}
	}
	public virtual void open() {
		if(!this._initCalled && !this._init()) {
			return;
		}
		// Only panels that called setTitle have tTitle set, so the title is left alone otherwise.
		if(this._withTitle) {
			if(this.structure == null) {
				this.clearTitle();
			} else {
				this.updateTitle(true);
			}
		}
		Game.instance.setSection(this.section, this, this.runInterval);
		this.updateResourcesPosition(true);
		this.goPanel.SetActive(true);
		this.canOpen = true;
	}

	public virtual void close(bool closeToRegion) {
		// Reselects the structure in the region only while it still has a scene object.
		if(this.structure != null && this.structure.gameObject != null) { // gameObject is null when Library gets a building that has become legacy
			RegionController.instance.setStructureSelected(this.structure, true);
		}
		if(closeToRegion) {
			Game.instance.resetSection();
		}
		this.updateResourcesPosition(false);
		this.goPanel.SetActive(false);
	}

	protected virtual void updateResourcesPosition(bool active) {
		RegionController.instance.setResourcesPosition(active);
	}

	/// <summary>
	/// If the instant finish is bought, run() refreshes the panel; otherwise the panel closes back
	/// to the region.
	/// </summary>
	protected virtual void finish() {
		if(Region.instance.buyFinish(this.structure)) {
			this.run();
		} else {
			this.close(true);
		}
	}
	#region interface functions
	public virtual void run (){}
	#endregion

	protected void setTitle(string key) {
		this.setTitle(key, false);
	}
	protected void setTitle(string text, bool finalText) {
		this.tTitle = tPanel.Find("Title");
		this.tTitle.Find("Text").GetComponent<Text>().text = (finalText)? text : Language.get(text);
		this._withTitle = true;
	}
	protected virtual int getLevel() {
		return this.structure.getLevel();
	}
	/// <summary>
	/// With statusChanged true it rebuilds the level badge, icon and side colours; with false it
	/// only rewrites the time and price. It needs tTitle and a non-null structure.
	/// </summary>
	protected void updateTitle(bool statusChanged) {
		if(statusChanged) {
			int level = this.getLevel();
			if(level > 0) {
				this.tTitle.Find("Level").gameObject.SetActive(true);
				this.tTitle.Find("Level/Text").GetComponent<Text>().text = level.ToString();
			} else {
				this.tTitle.Find("Level").gameObject.SetActive(false);
			}
			bool doing = false;
			Color color = UIColor.BLUE;
			if(this.structure.isUpgrading()) {
				this.tTitle.Find("Doing/Icon").GetComponent<Image>().sprite = General.upgradingSprite;
				color = UIColor.GOLD;
				doing = true;
				this.setBuyAction();
			} else if (this.structure.isBuilding() && ((Building)this.structure).isWorking()) {
				Sprite spriteDoing = General.workingSprite;
				// Mothership repair work gets the repair sprite instead of the generic working
				// one.
				if(((Building)this.structure).working.GetType() == typeof(WorkingMotherShipRepair)) {
					spriteDoing = General.repairingSprite;
				}
				this.tTitle.Find("Doing/Icon").GetComponent<Image>().sprite = spriteDoing;
				color = UIColor.GOLD;
				doing = true;
				this.setBuyAction();
			} 
			this.tTitle.Find("Doing").gameObject.SetActive(doing);
			this.tTitle.Find("Left").GetComponent<Image>().color = color;
			this.tTitle.Find("Right").GetComponent<Image>().color = color;
		}
		if(this.structure.isUpgrading()) {
			this.updateFinish(this.structure);
		} else if (this.structure.isBuilding() && ((Building)this.structure).isWorking()) {
			this.updateFinish(((Building)this.structure).working);
		}
	}
	private void clearTitle() {
		this.tTitle.Find("Level").gameObject.SetActive(false);
		this.tTitle.Find("Doing").gameObject.SetActive(false);
		this.tTitle.Find("Left").GetComponent<Image>().color = UIColor.BLUE;
		this.tTitle.Find("Right").GetComponent<Image>().color = UIColor.BLUE;
	}
	/// <summary>
	/// AddListener stacks listeners, so the flag keeps finish from being added, and then fired,
	/// more than once per controller.
	/// </summary>
	protected void setBuyAction() {
		if(this._buttonSet) {
			return;
		}
		this._buttonSet = true;
		setListener(tTitle.Find("Doing/Button"), this.finish);
	}
	private void updateFinish(IFinishable item) {
		this.tTitle.Find("Doing/Time").GetComponent<Text>().text = NumberUtils.secondsToTime(item.getUpgradeLeft());
		this.tTitle.Find("Doing/Button/Text").GetComponent<Text>().text = NumberUtils.format(item.getFinishPrice());
	}

	public void setFrameTopStatus(bool status) {
		RegionController.setFrameTopStatus(status);
	}

	/// <summary>
	/// Each child header gets a listener that passes that header to action; the per-iteration local
	/// keeps each closure bound to its own child.
	/// </summary>
	protected void setTabs(Transform tTabsHeader, Action<Transform> action) {
		for(int i = 0; i < tTabsHeader.childCount; i++) {
			Transform tTabHeader = tTabsHeader.GetChild(i);
			setListener(tTabHeader, () => {
				action(tTabHeader);
			});
		}
		General.resetTabs(tTabsHeader);
	}

	protected void setCloseEvent(string path) {
		setListener(path, () => { close(true); });
	}
	protected void setListener(string buttonPath, UnityAction action) {
		setListener(tPanel.Find(buttonPath), action);
	}
	protected void setListener(Transform tButton, UnityAction action) {
		tButton.GetComponent<Button>().onClick.AddListener(action);
	}
}
