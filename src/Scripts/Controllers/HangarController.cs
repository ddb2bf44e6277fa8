/*
 * Runs the hangar modal, where the player builds ships in three hangar buildings, each shown as up
 * to three ship slots. Opening takes the building selected in the region, fills each HangarInfo
 * with its Building, and shows that hangar. The side arrows cycle to other hangars, skipping
 * unbuilt ones, and ask through checkPending first whenever unpaid pending items exist. Holding a
 * slot button or a queue row sets state that run() repeats, faster as unitPressedCount grows.
 * run() also polls the building's working and upgrading flags and the hangar's version counters,
 * so quantities and lists are redrawn only when they change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class HangarController:LazyModalBaseController {
	/// <summary>
	/// Hangar currently on screen; it is null after close, and openHangar compares it with the new
	/// one to decide whether to play the switch animation.
	/// </summary>
	private HangarInfo info;
	/// <summary>
	/// Cached building flags; run() compares them with the building each tick so the title and
	/// lists refresh exactly once when the state flips.
	/// </summary>
	private bool isWorking;
	private bool isUpgrading;
	/// <summary>
	/// Blocks repeated close taps until endInfoAnim clears it.
	/// </summary>
	private bool isClosing;
	private int totalSpace;
	private int occupiedSpace;
	private Transform tLeft;
	private Transform tRight;
	private Transform tHangar;
	private Transform tDetails;
	private Transform tPool;
	private Text txConstructionSeconds;
	/// <summary>
	/// Indexed by getBuildingIndex: 0 metal, 1 diamond, 2 zion.
	/// </summary>
	private HangarInfo[] infos=new HangarInfo[3];
	private GameObject goPressed;
	private Hangar hangar;
	private UIAnimation anim1;
	private UIAnimation anim2;
	private UIAnimation anim3;
	private UIAnimation scaleAnim;
	private UIAnimation spaceAnim;
	/// <summary>
	/// Non-null only while a slot button is held; run() builds this ship every tick.
	/// </summary>
	private CfgShip unitPressed;
	private CfgShip unitCfgInfo;
	/// <summary>
	/// Ship whose build was stopped by an upgrading building, kept so buildAfterBuyUpgrading can
	/// retry it.
	/// </summary>
	private CfgShip lastCfgSelected;
	/// <summary>
	/// Index of the held queue row, or null when no cancel hold is active; cancelOnConstructionList
	/// says which list the index refers to.
	/// </summary>
	private int? cancelPressedIndex=null;
	private bool cancelOnConstructionList;
	/// <summary>
	/// Units built or cancelled during the current hold, reset on each press; it chooses the step
	/// size (5 from 20 on) and the run interval.
	/// </summary>
	private int unitPressedCount;
	/// <summary>
	/// Copies of the hangar's version counters; a mismatch means items were added or removed, so
	/// lists or quantities must be redrawn.
	/// </summary>
	private int workingVersion;
	private int workingSizeVersion;
	private int pendingSizeVersion;
	private GameObject goShipSelected;
	/// <summary>
	/// Local scale and position of the cloned ship image inside the details panel when it was
	/// opened, used by onCloseInfo to animate it back.
	/// </summary>
	private Vector3 shipIniScale;
	private Vector3 shipIniPos;
	private RectTransform rtDetailsBottom;
	private RectTransform rtDetailsRequirements;
	private CanvasGroup cgDetailsTechnology;
	/// <summary>
	/// Row prefab for the construction lists, instantiated only when the pool holds no spare row.
	/// </summary>
	private Object prefabCI;
	/// <summary>
	/// Time.time of the last queue-row press; run() waits 0.6 s past it before repeating cancels.
	/// </summary>
	private float buttonDownTime;

	/// <summary>
	/// The building selected in the region decides which hangar opens first. updateInfos must run
	/// before openHangar, because openHangar and getInfo read each HangarInfo's Building.
	/// </summary>
	public override void open() {
		setStructure(RegionController.instance.getBuildingSelected());
		if(building==null) {
			return;
		}
		base.open();
		if(!canOpen) {
			return;
		}
		updateSpace(true);
		updateInfos();
		openHangar(infos[getBuildingIndex(building.getCfgId())]);
		updateShipsImage();
		resetDetails();
	}

	public Hangar getHangar() {
		return hangar;
	}

	/// <summary>
	/// Caches transforms once, builds the three HangarInfo records, localises the detail labels and
	/// wires the buttons. The details panel is activated here; resetDetails keeps its parts out of
	/// view until a ship is inspected.
	/// </summary>
	protected override bool init() {
		section=SectionEnum.HANGAR;
		hangar=new Hangar();
		prefabCI=Resources.Load("Prefabs/ConstructionItem");
		tHangar=tPanel.Find("Hangar");
		tDetails=tPanel.Find("Details");
		addHangarInfo(Game.ID_HANGAR_METAL);
		addHangarInfo(Game.ID_HANGAR_DIAMOND);
		addHangarInfo(Game.ID_HANGAR_ZION);
		tLeft=tHangar.Find("Left");
		tRight=tHangar.Find("Right");
		txConstructionSeconds=tPanel.Find("Bottom/List/Building/Time").GetComponent<Text>();
		rtDetailsBottom=(RectTransform)tDetails.Find("Bottom");
		rtDetailsRequirements=(RectTransform)tDetails.Find("Requirements");
		cgDetailsTechnology=tDetails.Find("Tech").GetComponent<CanvasGroup>();
		tPool=tPanel.Find("Bottom/List/Pool");
		Transform tBottom=tDetails.Find("Bottom");
		tBottom.Find("Col 1/Fire Power/Label").GetComponent<Text>().text=Language.get("hangar.details.fireType");
		tBottom.Find("Col 1/Power/Label").GetComponent<Text>().text=Language.get("hangar.details.power");
		tBottom.Find("Col 1/Armor/Label").GetComponent<Text>().text=Language.get("hangar.details.armor");
		tBottom.Find("Col 2/Speed/Label").GetComponent<Text>().text=Language.get("hangar.details.speed");
		tBottom.Find("Col 2/Range/Label").GetComponent<Text>().text=Language.get("hangar.details.range");
		tBottom.Find("Col 2/Favorite Target/Label").GetComponent<Text>().text=Language.get("hangar.details.favoriteTarget");
		tBottom.Find("Col 3/Space/Label").GetComponent<Text>().text=Language.get("hangar.details.space");
		tBottom.Find("Col 3/ConstructionTime/Label").GetComponent<Text>().text=Language.get("hangar.details.constructionTime");
		tBottom.Find("Col 3/ConstructionPrice/Label").GetComponent<Text>().text=Language.get("hangar.details.price");

		initSlot(1);
		initSlot(2);
		initSlot(3);

		setListener(tLeft.Find("Previous"),onOpenPrevious);
		setListener(tRight.Find("Next"),onOpenNext);
		setListener(tPanel.Find("Bottom/Space"),onShowSpaceTooltip);
		setListener(tBottom.Find("Close"),onCloseInfo);
		setListener(tBottom.Find("Col 1/Power/Info"),onPowerInfo);
		setListener(tPanel.Find("Bottom/List/ScrollView/Contents/Pending/Pay"),onBuyPending);
		tDetails.gameObject.SetActive(true);
		return true;
	}

	/// <summary>
	/// The slot number is captured per call, so each slot's lambdas keep their own value.
	/// triggers[0] starts the hold and triggers[1] ends it, so the order of entries in the
	/// EventTrigger matters.
	/// </summary>
	private void initSlot(int number) {
		Transform t=tHangar.Find("Slot "+number);
		setListener(t.Find("Info"),()=>{onInfoClicked(number);});
		EventTrigger trigger=t.Find("Button").GetComponent<EventTrigger>();
		trigger.triggers[0].callback.AddListener((BaseEventData data)=>{onUnitDown(number);});
		trigger.triggers[1].callback.AddListener((BaseEventData data)=>{onUnitUp(number);});
	}

	/// <summary>
	/// Redraws the sprites of every ship in all three hangars, because the sprite is chosen per
	/// region.
	/// </summary>
	public void updateShipsImage() {
		foreach(HangarInfo hang in infos) {
			for(int i=0;i<hang.ships.Length;i++) {
				CfgShip ship=hang.ships[i];
				Transform tShip=hang.tShips[i];
				tShip.GetComponent<Image>().sprite=ship.getSprite(Region.instance);
			}
		}
	}

	private void addHangarInfo(int cfgId) {
		CfgBuilding cfg=Game.instance.getCfgBuilding(cfgId);
		int index=getBuildingIndex(cfgId);
		infos[index]=new HangarInfo(tHangar,cfg);
	}

	/// <summary>
	/// Any id other than metal or diamond maps to 2.
	/// </summary>
	private int getBuildingIndex(int cfgId) {
		switch(cfgId) {
		case Game.ID_HANGAR_METAL:
			return 0;
		case Game.ID_HANGAR_DIAMOND:
			return 1;
		}
		return 2;
	}

	/// <summary>
	/// Parks the detail parts just outside view: the bottom panel one height down and the
	/// requirements panel one width right. onInfoClicked moves them in by the same amounts and
	/// onCloseInfo moves them back. Any leftover "Image" clone is destroyed.
	/// </summary>
	private void resetDetails() {
		isClosing=false;
		tHangar.GetComponent<CanvasGroup>().alpha=1;
		tHangar.GetComponent<CanvasGroup>().blocksRaycasts=true;
		rtDetailsBottom.anchoredPosition=new Vector3(0,-rtDetailsBottom.sizeDelta.y,0);
		rtDetailsRequirements.anchoredPosition=new Vector3(rtDetailsRequirements.sizeDelta.x,rtDetailsRequirements.anchoredPosition.y,0);
		cgDetailsTechnology.alpha=0;
		cgDetailsTechnology.GetComponent<Button>().enabled=false;
		Transform image=tDetails.Find("Image");
		if(image!=null) {
			Destroy(image.gameObject);
		}
	}

	private void updateInfos() {
		for(int i=0;i<infos.Length;i++) {
			infos[i].update();
		}
	}

	/// <summary>
	/// Passing true also rereads the region's total capacity; the occupied space is always reread
	/// from the hangar.
	/// </summary>
	private void updateSpace(bool all) {
		if(all) {
			totalSpace=Region.instance.getUnitsSpace();
			tPanel.Find("Bottom/Space/Total").GetComponent<Text>().text=NumberUtils.format(totalSpace);
		}
		occupiedSpace=hangar.getUnitSpaceOccupied();
		tPanel.Find("Bottom/Space/Current").GetComponent<Text>().text=NumberUtils.format(occupiedSpace);
	}

	/// <summary>
	/// Pending items are cleared and both size versions reset, so the lists are rebuilt for the new
	/// building.
	/// </summary>
	private void openHangar(HangarInfo info) {
		setStructure(info.building);
		if(info==null) return;
		hangar.clearPending();
		workingSizeVersion=0;
		pendingSizeVersion=0;
		stopAnim();
		resetSlotBase();
		// True only when switching from another hangar, not on the first open after close, because
		// close sets info to null. The old hangar's ship images are hidden while this.info still
		// points at it.
		bool invoke=this.info!=null&&info!=this.info;
		if(invoke) {
			setShipSlotsStatus(false);
		}
		this.info=info;
		building=Region.instance.getBuilding(info.cfgId);
		hangar.setBuilding(building);
		unitCfgInfo=null;
		isUpgrading=building.isUpgrading();
		isWorking=building.isWorking();
		setTitle("building."+this.info.cfg.getCode()+".name");
		setSide(true);
		setSide(false);
		setShipSlotsStatus(true);
		updateTitle(true);
		updateConstructionLists();
		updateShipImage();
		// On a switch the new ships are drawn gray and shaken by stopAnim1, stopAnim2 and
		// stopAnim3 over about 0.2 s; that sequence ends with updateShips.
		if(invoke) {
			setShipMaterial(General.grayScale);
			Invoke("stopAnim1",0.1f);
			anim1=AnimationManager.addFadeInOut(tHangar.Find("Slot 1/Ships").gameObject,0.13f);
			anim2=AnimationManager.addFadeInOut(tHangar.Find("Slot 2/Ships").gameObject,0.13f);
			anim3=AnimationManager.addFadeInOut(tHangar.Find("Slot 3/Ships").gameObject,0.13f);
		}else{
			updateShips();
		}
	}

	/// <summary>
	/// With stopAnim2 it moves the ships by (3,3) and then (-3,-3), so the net offset is zero.
	/// </summary>
	private void stopAnim1() {
		setShipPosition(new Vector3(3,3,0));
		Invoke("stopAnim2",0.05f);
	}

	/// <summary>
	/// Restoring a null material affects only fulfilled ships, so locked ships stay gray.
	/// </summary>
	private void stopAnim2() {
		setShipPosition(new Vector3(-3,-3,0));
		setShipMaterial(null);
		Invoke("stopAnim3",0.05f);
	}

	private void stopAnim3() {
		stopAnim();
		updateShips();
	}

	/// <summary>
	/// anim1 acts as the flag for all three fades, because they are always created together.
	/// </summary>
	private void stopAnim() {
		if(anim1==null) {
			return;
		}
		anim1.finish();
		anim2.finish();
		anim3.finish();
		anim1=null;
	}

	private void setShipPosition(Vector3 dif) {
		foreach(Transform t in info.tShips) {
			t.localPosition+=dif;
		}
	}

	/// <summary>
	/// A non-null material goes on every ship; null goes only on fulfilled ships.
	/// </summary>
	private void setShipMaterial(Material material) {
		int i=0;
		foreach(Transform t in info.tShips) {
			if(material!=null||info.ships[i].isFulfilled()) {
				t.GetComponent<Image>().material=material;
			}
			i++;
		}
	}

	/// <summary>
	/// ships[i] is shown in "Slot i+1". A HIDDEN status hides the whole slot, and the other
	/// statuses tint the slot base through setPOD. It ends with updateSpace(false) because built
	/// units change occupied space.
	/// </summary>
	private void updateShips() {
		int i=1;
		foreach(CfgShip ship in info.ships) {
			Hangar.UNIT_STATUS status=hangar.getStatus(ship);
			Transform tHang=tHangar.Find("Slot "+i++);
			if(status==Hangar.UNIT_STATUS.HIDDEN) {
				tHang.gameObject.SetActive(false);
			}else{
				tHang.gameObject.SetActive(true);
				int cont=Region.instance.getShipQuantity(ship.getId());
				tHang.Find("Quantity/Text").GetComponentInChildren<Text>().text=NumberUtils.format(cont);
				switch(status) {
				case Hangar.UNIT_STATUS.AVAILABLE:
					setPOD(tHang,UIColor.UNIT_READY);
					break;
				case Hangar.UNIT_STATUS.DISABLED:
					setPOD(tHang,Color.clear);
					break;
				case Hangar.UNIT_STATUS.REGULAR:
					setPOD(tHang,UIColor.UNIT_REGULAR);
					break;
				}
			}
		}
		updateSpace(false);
	}

	/// <summary>
	/// parent.parent is the slot, since each ship transform sits at "Slot N/Ships/code". An
	/// unfulfilled ship is grayed. If the ship is also out of reach per isOverHQLimit, its quantity
	/// and info button give way to a "Coming Soon" label and its image is drawn at half alpha.
	/// </summary>
	private void updateShipImage() {
		int i=0;
		foreach(CfgShip cfgShip in info.ships) {
			info.tShips[i].GetComponent<Image>().material=cfgShip.isFulfilled()?null:General.grayScale;
			Transform parent=info.tShips[i].parent.parent;
			if(!cfgShip.isFulfilled()&&isOverHQLimit(cfgShip)) {
				parent.Find("Quantity").gameObject.SetActive(false);
				parent.Find("Info").gameObject.SetActive(false);
				parent.Find("Coming Soon").GetComponent<Text>().text=Language.get("general.comingSoon");
				parent.Find("Coming Soon").gameObject.SetActive(true);
				info.tShips[i].GetComponent<Image>().color=UIColor.getAlpha(0.5f);
			}else{
				parent.Find("Quantity").gameObject.SetActive(true);
				parent.Find("Info").gameObject.SetActive(true);
				parent.Find("Coming Soon").gameObject.SetActive(false);
				info.tShips[i].GetComponent<Image>().color=UIColor.getAlpha(1);
			}
			i++;
		}
	}

	/// <summary>
	/// True when the hangar level the ship needs is above the building's max level, or when that
	/// hangar level itself needs an HQ above Game.MAX_HQ_LEVEL. For example, a ship needing level 6
	/// in a hangar capped at 5 returns true. The short-circuit keeps getLevelInfo from being called
	/// with a level past the max.
	/// </summary>
	private bool isOverHQLimit(CfgShip cfgShip) {
		int level=cfgShip.getLevelRequirements().getBuildingLevel();
		if(level>building.getCfg().getMaxLevel()||building.getCfg().getLevelInfo(level).getRequirements().getBuildingLevel()>Game.MAX_HQ_LEVEL) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Refreshes only the counts, without status or visibility, so run() can call it cheaply while
	/// work progresses.
	/// </summary>
	private void updateQuantities() {
		int i=1;
		foreach(CfgShip ship in info.ships) {
			Transform tHang=tHangar.Find("Slot "+i++);
			int cont=Region.instance.getShipQuantity(ship.getId());
			tHang.Find("Quantity/Text").GetComponentInChildren<Text>().text=NumberUtils.format(cont);
		}
	}

	/// <summary>
	/// Color.clear marks a disabled slot: it gets the grayscale material and keeps its current
	/// colour.
	/// </summary>
	private void setPOD(Transform transform,Color color) {
		Image img=transform.Find("Base").GetComponent<Image>();
		if(color==Color.clear) {
			img.material=General.grayScale;
			return;
		}
		img.color=color;
		img.material=null;
	}

	private void setShipSlotsStatus(bool active) {
		foreach(Transform t in info.tShips) {
			t.gameObject.SetActive(active);
		}
	}

	private void resetSlotBase() {
		Color color=new Color(255,255,255,0.4f);
		tHangar.Find("Slot 1/Base").GetComponent<Image>().color=color;
		tHangar.Find("Slot 2/Base").GetComponent<Image>().color=color;
		tHangar.Find("Slot 3/Base").GetComponent<Image>().color=color;
	}

	/// <summary>
	/// The left arrow shows the hangar at dif -1 and the right arrow the one at +1. An arrow is
	/// hidden when getInfo finds no built neighbour. The icon path ends in "-left" or "-right".
	/// </summary>
	private void setSide(bool leftSide) {
		Transform parent=leftSide?tLeft:tRight;
		HangarInfo nextInfo=getInfo(leftSide?-1:1);
		if(nextInfo==null) {
			parent.gameObject.SetActive(false);
			return;
		}
		string sIcon="Hangar/Initials/"+nextInfo.cfg.getCode();
		sIcon+=leftSide?"-left":"-right";
		parent.Find("Title").GetComponent<Image>().sprite=Resources.Load<Sprite>(sIcon);
		parent.Find("Title/Text").GetComponent<Text>().text=nextInfo.cfg.getName();
		parent.gameObject.SetActive(true);
	}

	/// <summary>
	/// With pending items, checkPending opens a prompt that gets openNextInternal as the action to
	/// continue with, so the switch waits for the player.
	/// </summary>
	private void onOpenNext() {
		if(checkPending(getInfo(1).building,openNextInternal)) {
			return;
		}
		openNextInternal();
	}

	private void openNextInternal() {
		openHangar(getInfo(1));
	}

	private void onOpenPrevious() {
		if(checkPending(getInfo(-1).building,openPreviousInternal)) {
			return;
		}
		openPreviousInternal();
	}

	private void openPreviousInternal() {
		openHangar(getInfo(-1));
	}

	/// <summary>
	/// Wraps the index. If that neighbour is not built, it tries the opposite direction and returns
	/// null when both are unbuilt. For example, from index 0 with dif 1 it picks 1, and if 1 is
	/// unbuilt it picks 2, since -1 wraps to 2. With three hangars, both arrows can point at the
	/// same one.
	/// </summary>
	private HangarInfo getInfo(int dif) {
		int index=getBuildingIndex(info.cfgId);
		int nextIndex=getIndexInbound(index+dif);
		HangarInfo nextInfo=infos[nextIndex];
		if(nextInfo.building==null) {
			nextInfo=infos[getIndexInbound(index-dif)];
			if(nextInfo.building==null) {
				return null;
			}
		}
		return nextInfo;
	}

	/// <summary>
	/// Wraps by one step only, which is enough because callers pass index ±1.
	/// </summary>
	private int getIndexInbound(int index) {
		if(index>=infos.Length) {
			return 0;
		}
		if(index<0) {
			return infos.Length-1;
		}
		return index;
	}

	/// <summary>
	/// changeInterval is read after build or cancelUnit, because either can end the hold. The
	/// interval shrinks exactly when the count reaches 1, 2, 5 and 10; steps of one up to 20 make
	/// each of those counts reachable.
	/// </summary>
	public override void run() {
		bool changeInterval=false;
		if(unitPressed!=null) {
			build(unitPressed,unitPressedCount>=20?5:1,Time.realtimeSinceStartup);
			changeInterval=unitPressed!=null;
		}else if(cancelPressedIndex!=null&&Time.time>buttonDownTime+0.6f) {
			cancelUnit(unitPressedCount>=20?5:1,Time.realtimeSinceStartup);
			changeInterval=cancelPressedIndex!=null;
		}
		if(changeInterval) {
			if(unitPressedCount==1) {
				Game.instance.setRunInterval(0.6f);
			}else if(unitPressedCount==2) {
				Game.instance.setRunInterval(0.2f);
			}else if(unitPressedCount==5) {
				Game.instance.setRunInterval(0.1f);
			}else if(unitPressedCount==10) {
				Game.instance.setRunInterval(0.05f);
			}
		}
		// While working, lists and quantities are redrawn only when the hangar version changes.
		// When work ends, one final refresh runs and the version cache resets.
		if(isWorking) {
			if(building.isWorking()) {
				updateTitle(false);
				setNextTime();
				if(workingVersion!=hangar.getVersion()) {
					updateQuantities();
					workingVersion=hangar.getVersion();
					updateConstructionLists();
				}
			}else{
				isWorking=false;
				workingVersion=0;
				updateTitle(true);
				updateQuantities();
				updateConstructionLists();
			}
		}else if(isUpgrading) {
			if(building.isUpgrading()) {
				updateTitle(false);
			}else{
				// A finished upgrade can unlock ships, so statuses and images are redrawn.
				isUpgrading=false;
				updateShips();
				updateShipImage();
				updateTitle(true);
			}
		}
		hangar.run();
	}

	/// <summary>
	/// On success, isWorking flips when the building's state changed, for example when the first
	/// unit starts work. A pulse already running is not restarted, and a new one gets shorter as
	/// the hold goes on: 0.3 s, then 0.15 s below 5 units, then 0.1 s. A noSpace result highlights
	/// the space counter in red; onUnitUp restores it.
	/// </summary>
	private void build(CfgShip cfgShip,int quantity,float secondsFromStart) {
		Response response=hangar.build(cfgShip,quantity,secondsFromStart);
		if(response.result) {
			if(isWorking!=building.isWorking()) {
				updateTitle(true);
				isWorking=!isWorking;
			}
			unitPressedCount+=quantity;
			updateShips();
			updateConstructionLists();
			if(scaleAnim!=null&&scaleAnim.isActive()) {
				return;
			}
			float time=unitPressedCount==1?0.3f:unitPressedCount<5?0.15f:0.1f;
			scaleAnim=AnimationManager.addScaleUpDown(goPressed,time,1,1.1f);
		}else if(response.noSpace) {
			if(spaceAnim!=null&&spaceAnim.isActive()) {
				return;
			}
			Transform tSpace=tPanel.Find("Bottom/Space");
			tSpace.Find("Image").GetComponent<Image>().color=UIColor.RED;
			tSpace.Find("Total").GetComponent<Text>().color=UIColor.LIGHT_RED;
			spaceAnim=AnimationManager.addScaleUpDown(tSpace.gameObject,0.15f,1,1.13f);
		}else if(response.isUpgrading&&response.parse(buildAfterBuyUpgrading)) {
			lastCfgSelected=unitPressed;
			onUnitUp(0);
		}
	}

	public void buildAfterBuyUpgrading() {
		build(lastCfgSelected,1,Time.realtimeSinceStartup);
	}

	private void onSpaceAnimEnd() {
		Transform tSpace=tPanel.Find("Bottom/Space");
		tSpace.Find("Image").GetComponent<Image>().color=UIColor.GOLD;
		tSpace.Find("Total").GetComponent<Text>().color=UIColor.WHITE;
	}

	/// <summary>
	/// The list panel is hidden when both lists are empty.
	/// </summary>
	public void updateConstructionLists() {
		bool hasConstructionList=updateConstructionList();
		bool hasPendingList=updatePendingList();
		tPanel.Find("Bottom/List").gameObject.SetActive(hasConstructionList||hasPendingList);
	}

	/// <summary>
	/// Item 0 of the construction list uses the separate "Building" slot with its timer; the rest
	/// go in the scroll view. Rows are rebuilt when the list is empty or its size version changed;
	/// otherwise only quantities are rewritten in place.
	/// </summary>
	private bool updateConstructionList() {
		List<ConstructionItem> list=hangar.getConstructionList();
		Transform tContent=tPanel.Find("Bottom/List/ScrollView/Contents");
		bool updateAll=false;
		if(list.Count==0) {
			workingSizeVersion=0;
			updateAll=true;
		}else if(workingSizeVersion!=hangar.getSizeVersion()) {
			workingSizeVersion=hangar.getSizeVersion();
			updateAll=true;
		}
		bool has=updateList(list,tContent,updateAll,true);
		if(updateAll) {
			tPanel.Find("Bottom/List/Building/Item").gameObject.SetActive(has);
			tPanel.Find("Bottom/List/Building/Time").gameObject.SetActive(has);
		}
		return has;
	}

	/// <summary>
	/// Pending rows live inside the "Pending" container, which also holds the Pay button; the
	/// container is hidden when empty.
	/// </summary>
	private bool updatePendingList() {
		List<ConstructionItem> list=hangar.getPendingList();
		Transform tContent=tPanel.Find("Bottom/List/ScrollView/Contents/Pending");
		bool updateAll=false;
		if(list.Count==0) {
			pendingSizeVersion=0;
			updateAll=true;
		}else if(pendingSizeVersion!=hangar.getPendingSizeVersion()) {
			pendingSizeVersion=hangar.getPendingSizeVersion();
			updateAll=true;
		}
		bool has=updateList(list,tContent,updateAll,false);
		if(updateAll) {
			tContent.gameObject.SetActive(has);
		}
		return has;
	}

	/// <summary>
	/// A rebuild ends any cancel hold on this list, because row indices shift. Rows go back to the
	/// pool in reverse order, since reparenting removes them from the child list.
	/// </summary>
	private bool updateList(List<ConstructionItem> list,Transform tList,bool updateAll,bool isConstructionList) {
		if(updateAll) {
			if(cancelPressedIndex!=null&&cancelOnConstructionList==isConstructionList) {
				setDeleteIndex();
			}
			for(int i=tList.childCount-1;i>=0;i--) {
				if(tList.GetChild(i).name=="Item") {
					tList.GetChild(i).SetParent(tPool);
				}
			}
		}
		for(int i=0;i<list.Count;i++) {
			ConstructionItem ci=list[i];
			Transform t=null;
			if(!isConstructionList||i>0) {
				if(updateAll) {
					t=getConstructionItemElement();
					t.name="Item";
					t.SetParent(tList);
					t.localScale=Vector3.one;
				}else{
					t=tList.GetChild(isConstructionList?i:i+1);
				}
			}else{
				t=tPanel.Find("Bottom/List/Building/Item");
				setNextTime();
			}
			if(updateAll) {
				Image img=t.Find("Mask/Image").GetComponent<Image>();
				img.sprite=ci.cfg.getSprite(Region.instance);
				img.SetNativeSize();
				img.transform.localScale=ci.cfg.getScale(0.265f);
				// Each row's HangarRemoveClick learns its list and index, so a press reports back
				// to onDeleteDown.
				t.GetComponent<HangarRemoveClick>().hangarController=this;
				t.GetComponent<HangarRemoveClick>().onConstructionList=isConstructionList;
				t.GetComponent<HangarRemoveClick>().index=i;
			}
			t.Find("Background/Quantity").GetComponent<Text>().text=NumberUtils.format(ci.quantity);
		}
		return list.Count>0;
	}

	/// <summary>
	/// Taking child 0 is sound because the caller reparents it out of the pool at once.
	/// </summary>
	private Transform getConstructionItemElement() {
		if(tPool.childCount>0) {
			return tPool.GetChild(0);
		}
		GameObject go=(GameObject)Instantiate(prefabCI,Vector3.zero,Quaternion.identity);
        return go.transform;
	}

	/// <summary>
	/// The count grows even when nothing was cancelled, so the repeat speed still rises. The title
	/// redraw depends on the result of hangar.cancel.
	/// </summary>
	private void cancelUnit(int quantity,float secondsFromStart) {
		unitPressedCount+=quantity;
		if(cancelOnConstructionList) {
			if(hangar.cancel((int)this.cancelPressedIndex,quantity,secondsFromStart)) {
				updateTitle(false);
			}else{
				updateTitle(true);
			}
		}else{
			hangar.cancelPending((int)this.cancelPressedIndex,quantity);
		}
		updateConstructionLists();
		updateShips();
	}

	/// <summary>
	/// The 0.6 s interval makes the first repeat in run() line up with the buttonDownTime delay.
	/// </summary>
	public void onDeleteDown(int index,bool onConstructionList) {
		buttonDownTime=Time.time;
		cancelPressedIndex=index;
		cancelOnConstructionList=onConstructionList;
		unitPressedCount=0;
		Game.instance.setRunInterval(0.6f);
	}

	/// <summary>
	/// Ends the cancel hold and restores this controller's normal run interval.
	/// </summary>
	private void setDeleteIndex() {
		cancelPressedIndex=null;
		Game.instance.setRunInterval(runInterval);
	}

	/// <summary>
	/// A tap that did not scroll and did not repeat cancels one unit; run() is called at once to
	/// redraw.
	/// </summary>
	public void onDeleteUp(bool scrolling) {
		if(!scrolling&&unitPressedCount==0) {
			cancelUnit(1,Time.realtimeSinceStartup);
		}
		setDeleteIndex();
		run();
	}

	private void setNextTime() {
		txConstructionSeconds.text=NumberUtils.secondsToTime(hangar.getNextSeconds());
	}

	/// <summary>
	/// pos is 1-based. The ship image is cloned into the details panel and the original hidden. The
	/// clone moves from its local position to y 83 while scaling to 1; from (40,-20) the move is
	/// (-40,103). A fulfilled ship shows a technology badge that opens the laboratory; otherwise
	/// the required building and level are shown.
	/// </summary>
	private void onInfoClicked(int pos) {
		unitCfgInfo=info.ships[pos-1];
		tHangar.GetComponent<CanvasGroup>().blocksRaycasts=false;
		Transform tBottom=tDetails.Find("Bottom");
		tBottom.Find("Title/Text").GetComponent<Text>().text=unitCfgInfo.getName();
		tBottom.Find("Description").GetComponent<Text>().text=Language.get("units."+unitCfgInfo.getCode()+".details");
		CfgUnitLevelInfo lvlInfo=unitCfgInfo.getLevelInfo();
		tBottom.Find("Col 1/Fire Power/Value").GetComponent<Text>().text=Language.get("hangar.details.fireType."+(unitCfgInfo.getFireType()==ShotEnum.PLASMA_RAY?"plasma":"laser"));
		tBottom.Find("Col 1/Power/Value").GetComponent<Text>().text=NumberUtils.format(unitCfgInfo.getUIPower());
		tBottom.Find("Col 1/Armor/Value").GetComponent<Text>().text=NumberUtils.format(lvlInfo.getArmor());
		CfgDefense df=unitCfgInfo.getFavoriteTarget();
		General.setSpeedMetricBar(tBottom.Find("Col 2/Speed/Bars"),unitCfgInfo.getSpeed());
		General.setRangeMetricBar(tBottom.Find("Col 2/Range/Bars"),unitCfgInfo.getRange());
		tBottom.Find("Col 2/Favorite Target/Value").GetComponent<Text>().text=df==null?"-":df.getName();
		PriceUtils priceUtils=new PriceUtils(lvlInfo.getPrice());
		tBottom.Find("Col 3/Space/Value").GetComponent<Text>().text=NumberUtils.format(unitCfgInfo.getSpace());
		tBottom.Find("Col 3/ConstructionTime/Value").GetComponent<Text>().text=NumberUtils.secondsToTime(lvlInfo.getConstructionSeconds());
		tBottom.Find("Col 3/ConstructionPrice/Value").GetComponent<Text>().text=NumberUtils.format(priceUtils.uniqueValue);
		tBottom.Find("Col 3/ConstructionPrice/Icon").GetComponent<Image>().sprite=priceUtils.uniqueIcon;
		goShipSelected=info.tShips[pos-1].gameObject;
		GameObject go=Object.Instantiate(goShipSelected,tDetails);
		Transform t=go.transform;
		if(tDetails.Find("Image")!=null) {
			Destroy(tDetails.Find("Image").gameObject);
		}
		// The clone is renamed only after the old "Image" is found, so the lookup cannot return
		// the new clone.
		t.name="Image";
		t.localScale=goShipSelected.transform.localScale;
		t.position=goShipSelected.transform.position;
		goShipSelected.SetActive(false);
		shipIniScale=t.localScale;
		// Read after the world position is copied, so the value is in details-panel space for the
		// return move.
		shipIniPos=t.localPosition;
		Vector3 dif=new Vector3(0,83,0)-t.localPosition;
		AnimationManager.addMove(t.gameObject,0.3f,dif);
		AnimationManager.addScale(t.gameObject,0.3f,1);
		AnimationManager.addFade(tHangar.gameObject,0.3f,false);
		AnimationManager.addMove(rtDetailsBottom.gameObject,0.25f,0.1f,new Vector3(0,rtDetailsBottom.sizeDelta.y,0));
		if(unitCfgInfo.isFulfilled()) {
			CfgTechnology cfgTech=unitCfgInfo.getCfgTechnology();
			int level=unitCfgInfo.getLevel(Region.instance);
			cgDetailsTechnology.transform.Find("Image").GetComponent<Image>().sprite=cfgTech.getSprite(level);
			cgDetailsTechnology.transform.Find("Level/Text").GetComponent<Text>().text=NumberUtils.format(level);
			// Copied to a local so the listener keeps this id.
			int cfgTechId=cfgTech.getId();
			Button btTech=cgDetailsTechnology.GetComponent<Button>();
			btTech.enabled=true;
			btTech.onClick.RemoveAllListeners();
			btTech.onClick.AddListener(()=>{GetComponent<LaboratoryController>().openTech(cfgTechId);});
			AnimationManager.addFade(cgDetailsTechnology.gameObject,0.25f,0.1f,true);
		}else{
			int cfgBuildingId=unitCfgInfo.getCfgBuildingId();
			CfgBuilding building=Game.instance.getCfgBuilding(cfgBuildingId);
			string sBuilding=building.getCode();
			rtDetailsRequirements.transform.Find("Requirement/Building").GetComponent<Image>().sprite=General.getSprite(RegionController.getBuildingAtlas(),sBuilding);
			rtDetailsRequirements.transform.Find("Requirement/Level/Text").GetComponent<Text>().text=NumberUtils.format(unitCfgInfo.getLevelRequirements().getBuildingLevel());
			Button btBuild=rtDetailsRequirements.transform.Find("Requirement/Building").GetComponent<Button>();
			btBuild.onClick.RemoveAllListeners();
			btBuild.onClick.AddListener(()=>{GetComponent<BuildingController>().openDetails(cfgBuildingId);});

			AnimationManager.addMove(rtDetailsRequirements.gameObject,0.25f,0.1f,new Vector3(-rtDetailsRequirements.sizeDelta.x,0,0));
		}
	}

	/// <summary>
	/// Reverses onInfoClicked. A technology alpha above zero tells which side panel was shown and
	/// must be hidden. endInfoAnim runs when the 0.15 s return move ends.
	/// </summary>
	private void onCloseInfo() {
		if(isClosing) {
			return;
		}
		isClosing=true;
		AnimationManager.addFade(tHangar.gameObject,0.3f,true);
		AnimationManager.addMove(rtDetailsBottom.gameObject,0.2f,new Vector3(0,-rtDetailsBottom.sizeDelta.y,0));
		if(cgDetailsTechnology.alpha>0) {
			AnimationManager.addFade(cgDetailsTechnology.gameObject,0.2f,false);
			cgDetailsTechnology.GetComponent<Button>().enabled=false;
		}else{
			AnimationManager.addMove(rtDetailsRequirements.gameObject,0.2f,new Vector3(rtDetailsRequirements.sizeDelta.x,0,0));
		}

		Vector3 dif=shipIniPos-tDetails.Find("Image").localPosition;
		AnimationManager.addMove(tDetails.Find("Image").gameObject,0.15f,dif).setCallBack(endInfoAnim);
		AnimationManager.addScale(tDetails.Find("Image").gameObject,0.15f,shipIniScale.x);
	}

	private void endInfoAnim() {
		goShipSelected.SetActive(true);
		Destroy(tDetails.Find("Image").gameObject);
		tHangar.GetComponent<CanvasGroup>().blocksRaycasts=true;
		unitCfgInfo=null;
		isClosing=false;
	}

	/// <summary>
	/// Also restores the space counter colours that a noSpace result turned red.
	/// </summary>
	private void onUnitUp(int pos) {
		Game.instance.setRunInterval(runInterval);
		unitPressed=null;
		onSpaceAnimEnd();
	}

	/// <summary>
	/// Ends any hold when focus changes, so a hold that started before the change does not keep
	/// repeating.
	/// </summary>
	public void OnApplicationFocus() {
		if(unitPressed!=null) {
			onUnitUp(0);
		}
		if(cancelPressedIndex!=null) {
			setDeleteIndex();
		}
	}

	/// <summary>
	/// A zero interval lets run() build on its next tick; goPressed is the slot that pulses on each
	/// build.
	/// </summary>
	private void onUnitDown(int pos) {
		unitPressedCount=0;
		unitPressed=info.ships[pos-1];
		goPressed=tHangar.Find("Slot "+pos+"/Ships").gameObject;
		Game.instance.setRunInterval(0);
	}
	
	/// <summary>
	/// Suppressed while ship details are open.
	/// </summary>
	private void onShowSpaceTooltip() {
		if(unitCfgInfo!=null) {
			return;
		}
		string title=Language.get("hangar.space.tooltip.title");
		string description=Language.get("hangar.space.tooltip.description");
		Tooltip.instance.open(title,description,tPanel.Find("Bottom/Space"),48,-22);
	}

	/// <summary>
	/// When closing to the region with pending items, the prompt gets clearPending as its continue
	/// action. That clears the pending items and calls close(true) again, which then goes through.
	/// info is nulled so the next open does not animate a switch.
	/// </summary>
	public override void close(bool closeToRegion) {
		hangar.close();
		if(closeToRegion&&checkPending(building,clearPending)) {
			return;
		}
		stopAnim();
		if(info!=null) {
			resetSlotBase();
			setShipSlotsStatus(false);
			info=null;
		}
		base.close(closeToRegion);
	}

	/// <summary>
	/// The prompt gets buyPending as its buy action and currentAction as the alternative, priced at
	/// the total pending price.
	/// </summary>
	private bool checkPending(Building building,MiniModal.MiniModalDelegate currentAction) {
		if(hangar.getPendingList().Count>0) {
			Response response=new Response(building);
			response.price=hangar.getPendingPrice();
			MiniModal.instance.openHangarPending(response,buyPending,currentAction);
			return true;
		}

		return false;
	}

	private void clearPending() {
		hangar.clearPending();
		close(true);
	}

	private void onBuyPending() {
		Response response=new Response();
		response.price=hangar.getPendingPrice();
		response.parse(buyPending);
	}

	/// <summary>
	/// isWorking flips when buying started or ended the building's work.
	/// </summary>
	public void buyPending() {
		hangar.buyPending();
		if(isWorking!=building.isWorking()) {
			updateTitle(true);
			isWorking=!isWorking;
		}
		updateShips();
		updateConstructionLists();
	}

	private void onPowerInfo() {
		if(unitCfgInfo==null) {
			return;
		}
		int level=unitCfgInfo.getLevel();
		Tooltip.instance.openPowerTooltip(tDetails.Find("Bottom/Col 1/Power/Info"),unitCfgInfo.getUIPower(level),unitCfgInfo.getPower(level),unitCfgInfo.getShotQuantity());
	}

	/// <summary>
	/// Calls hangar.buyWork before the base finish runs.
	/// </summary>
	protected override void finish() {
		hangar.buyWork();
		base.finish();
	}

	/// <summary>
	/// ships[i] and tShips[i] are filled in the order getCfgShips lists the ships of this building,
	/// so the i-th matching ship takes slot i+1. building stays null until the region has one;
	/// update fills it lazily and never clears it.
	/// </summary>
	private class HangarInfo {
		public Building building;
		public CfgBuilding cfg;
		public int cfgId;
		public Transform[] tShips=new Transform[3];
		public CfgShip[] ships=new CfgShip[3];

		public HangarInfo(Transform tHangar,CfgBuilding cfg) {
			this.cfg=cfg;
			this.cfgId=cfg.getId();
			int i=0;
			foreach(CfgShip cfgShip in Game.instance.getCfgShips()) {
				if(cfgShip.getCfgBuildingId()==this.cfgId) {
					tShips[i]=tHangar.Find("Slot "+(i+1)+"/Ships/"+cfgShip.getCode());
					ships[i++]=cfgShip;
				}
			}
		}

		public void update() {
			if(building==null) {
				building=Region.instance.getBuilding(cfgId);
			}
		}
	}
}
