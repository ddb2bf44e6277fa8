using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/*
	The mothership controller is in charge of controlling the actions and UI of the mother ship in your base, including upgrading components, abilities and more
*/
public class MotherShipController : LazyModalBaseController {
	//mother ship reference
	private MotherShip motherShip;

	//reference for keeping the correct sprite for the selected ability
	private Sprite sAbilitySelected;
	private Sprite sAbilityRegular;

	//some reference data that hold the id of the current selected ability and component
	private int _abilityId;
	private int _componentId;

	//keeps the current cfgId of the time based ability (Sonar) for quicker access
	private int _timeAbilityId;

	//the right panel where all the component details are shown
	private GameObject goRightPanel;

	//main references that hold the components of the right panel that change depending on the panel state
	private Transform tRightDetails;
	private Transform tRightGeneral;
	private Transform tRightTrain;
	private Transform tUpgrade;

	//The left panel to hold the ability details
	private Transform tLeftPanel;

	//reference keeping the current shown main right panel (detail, general, train ...)
	private Transform tRightMain;
	//reference keeping the current shown ability on the left panel
	private GameObject goAbilityPanel;
	private GameObject goAbilityBackgroundPanel;

	//the upgrade button references for gray scaling purposes
	private Transform tAbilityB1;
	private Transform tAbilityB2;
	private Transform tAbilityB3;

	//To keep a reference of the upgrading arm to disable it when not necessary
	private Transform tComponentSelected;

	//The image reference for the bottom right corner hologram
	private Image iFill;

	//status booleans
	private bool isUpgrading;
	private bool isWorking;
	private bool hasTimeAbility;

	//One time init call to the train controls, fully separated from the other building details to make the init faster
	private bool trainInitCalled;

	// The click animation on active component panel assembly pieces
	private UIAnimation clickAnimation;
	private UIAnimation panelAnimation;

	//The ui piece dividers to access them quicker
	private List<Transform> tComponentsElements;
    private List<Transform> tAbilitiesElements;

	#region public

	//modal public open method
	public override void open() {
		open(true);
	}

	private void open(bool onDetails) {
        base.open();
        if (!canOpen)
		{
            return;
        }
		// Admin ability is never selected by default
		_abilityId = 0;
		// Component info is never open by default
		_componentId = -1;
		//since its reloaded component selected is null
		tComponentSelected = null;
		//update the whole building status
		isUpgrading = motherShip.isUpgrading();
		isWorking = motherShip.isWorking();
		//keeps the time ability flag off by default
		hasTimeAbility = motherShip.hasTimeAbility();
		//init the fill amount of the hologram on 0
		iFill.fillAmount = 0;
		//update status and the ability quantities also the component status
		updateStatus(false);
		updateAbilities();
		updateComponents();
		
		//we take to a specific tab on open depending on where you entered (train when available, details if not)
		if (onDetails || !motherShip.canTrain())
		{
			//refresh right panel and open on general tab
			tRightMain = tRightGeneral;
			//check for the correct panel to open
			if (isWorking && motherShip.isRegularWorking())
			{
				openRightPanel(motherShip.getComponentUpgrading(), true);
			}
			else
			{
				openRightPanel(0, true);
			}
		}
		else
		{
			//refresh right panel and open on train content
			tRightMain = tRightTrain;
			openRightPanel(0, true);
		}
		//call to run to make the first refresh if necessary
		run();
	}
    
	public int getComponentSelectedId() {
		return _componentId;
	}
	#endregion

	#region Init
	protected override bool init() {
		//init variable references
		section = SectionEnum.MOTHERSHIP;
		//try to assign the correct building of after the base class init function
		setStructure(Region.instance.getBuilding((int)BuildingEnum.MOTHERSHIP));
		// Without the mothership building, init reports failure and none of the references below
		// are assigned.
		if (building == null)
		{
			return false;
		}
		//Set the correct title
		setTitle("motherShip.title");
		//try to assign the motherShip
		motherShip = Region.instance.getMotherShip();
		//assign the references to the two main panels, right and left
		goAbilityPanel = tPanel.Find("Left/Section").gameObject;
		goAbilityBackgroundPanel = tPanel.Find("AbilityBackgroundPanel").gameObject;
		goRightPanel = tPanel.Find("Right/Panel").gameObject;
		//draw references on the left panel (ability panel)
		tLeftPanel = goAbilityPanel.transform.Find("Panel");
		//drawn references on the right panel
		tRightDetails = goRightPanel.transform.Find("Details");
		tRightTrain = goRightPanel.transform.Find("Train");
		tRightGeneral = goRightPanel.transform.Find("General Info");
		tUpgrade = tRightDetails.Find("Upgrade");
		// assign the ability standard sprites that change when one panel is showing its context (background sprite change to keep track of the selected ability)
		sAbilityRegular = Resources.Load<Sprite>("MotherShip/chip");
		sAbilitySelected = Resources.Load<Sprite>("MotherShip/chip-selected");
		//the hologram image reference
		iFill = tPanel.Find("Podium/Fill").GetComponent<Image>();
		//set all the texts initial texts
		tRightGeneral.Find("Laser/Title").GetComponent<Text>().text = Language.get("motherShip.mlaser.name");
		tRightGeneral.Find("Plasma/Title").GetComponent<Text>().text = Language.get("motherShip.mplasm.name");
		tRightGeneral.Find("Armor/Title").GetComponent<Text>().text = Language.get("motherShip.marmor.name");
		tRightGeneral.Find("Generic Properties/Range/Label").GetComponent<Text>().text = Language.get("motherShip.range.name");
		tRightGeneral.Find("Generic Properties/Speed/Label").GetComponent<Text>().text = Language.get("motherShip.speed.name");
		tUpgrade.Find("Requirements/Label").GetComponent<Text>().text = Language.get("motherShip.require");
		tUpgrade.Find("Time/Label").GetComponent<Text>().text = Language.get("motherShip.time");
		tUpgrade.Find("Experience/Label").GetComponent<Text>().text = Language.get("motherShip.experience");
		tPanel.Find("Right/Panel/MaxLevel").GetComponent<Text>().text = Language.get("motherShip.maxLevel");
		tUpgrade.Find("Price/Button/Text").GetComponent<Text>().text = Language.get("motherShip.button.upgrade");
		tRightDetails.Find("Upgrading/Cancel/Text").GetComponent<Text>().text = Language.get("motherShip.button.cancel");
		//set refs to abilities buttons for gray scaling purpose
		tAbilityB1 = tLeftPanel.Find("Buy Section/Actions/B1");
		tAbilityB2 = tLeftPanel.Find("Buy Section/Actions/B2");
		tAbilityB3 = tLeftPanel.Find("Buy Section/Actions/B3");
		//and also set the texts of the different texts on the left side, requirements and the buy options
		tLeftPanel.Find("Requirements/Label").GetComponent<Text>().text = Language.get("motherShip.require");
		tLeftPanel.Find("Buy Section/Add Info").GetComponent<Text>().text = Language.get("motherShip.abilities.addInfo");
		// initialize all the elements and add the listeners to it
		initAbilities();
		initComponents();

		// Experience listener for the XP icons to explain what this is (on right panel)
		addExperienceListener(tRightGeneral);

		// Listeners for the close buttons and others
		setListener(tRightDetails.Find("Close"), onCloseComponent);
		setListener(goAbilityBackgroundPanel.transform, onCloseAbility);
		
		return true;
	}

	private void initTrain() {
		//The init of the trai section of the right panel
		if (trainInitCalled)
		{
			return;
		}
		trainInitCalled = true;
		//Set the texts
		tRightTrain.Find("Title").GetComponent<Text>().text = Language.get("motherShip.train.title");
		tRightTrain.Find("Details").GetComponent<Text>().text = Language.get("motherShip.train.details");
		Transform tTrain = tRightTrain.Find("Train");
		tTrain.Find("Time/Label").GetComponent<Text>().text = Language.get("motherShip.train.time");
		tTrain.Find("Experience/Label").GetComponent<Text>().text = Language.get("motherShip.train.experience");
		tTrain.Find("Price/Button/Text").GetComponent<Text>().text = Language.get("motherShip.button.train");
		// Add the xp listeners
		addExperienceListener(tRightTrain);
		// Set the train button listener
		setListener(tTrain.Find("Price/Button"), onTrain);
	}
	// Adding the xp listeners to a tBase
	private void addExperienceListener(Transform tBase) {
		//XP is the first image that opens the first tooltip
		setListener(tBase.Find("Experience/XP"), onXPClick);
		//The second tooltip is the XP bonus
		setListener(tBase.Find("Experience/Bonus"), onXPBonusClick);
	}
	//opens the modal directly on the train tab when available
	public void onOpenTrain() {
		//open ignoring train
		open(false);
	}
	// The xp icon (left one in the XP section)
	private void onXPClick() {
		string summary = Language.get("motherShip.xp.text", new string[]{
			Environment.NewLine, motherShip.getXPLevel() + Environment.NewLine, NumberUtils.format(motherShip.getXPPoints()) + Environment.NewLine, NumberUtils.format(motherShip.getNextXPLevelPoints())
		});
		// tRightMain is the general or the train panel. Both hold Experience/XP, so the tooltip
		// anchors to whichever one is showing.
		Tooltip.instance.open(Language.get("motherShip.xp.title"), summary, tRightMain.Find("Experience/XP"));
	}
	// The xp bonus icon (attack and armor bonus)
	private void onXPBonusClick() {
		Tooltip.instance.open(Language.get("motherShip.xpBonus.title"), Language.get("motherShip.xpBonus.text"), tRightMain.Find("Experience/Bonus"));
	}

	private void initAbilities() {
		//init all the ability buttons with prefab
		Transform tAbilities = tPanel.Find("Left/Abilities");
		tAbilitiesElements = new List<Transform>();
		//cleanup
       	for (int i = tAbilities.childCount - 1; i >= 0; i--)
		{
			Destroy(tAbilities.GetChild(i).gameObject);
		}
		//get the prefab
		UnityEngine.Object prefab = Resources.Load("Prefabs/MSAbility");
		//parse all abilities and create the buttons
		List<CfgMotherShipAbility> abilities = Game.instance.getCfgMsAbilities();
		foreach (CfgMotherShipAbility ability in abilities)
		{
			//create the instance and access it to change the properties, also give it the correct name to use code findins not aprox index
			GameObject goAbility = (GameObject) Instantiate(prefab, Vector3.zero, Quaternion.identity);
			Transform tAbility = goAbility.transform;
			// also save the id of the time based dependant ability
			if (ability.isTimePeriodBased()) {
				_timeAbilityId = ability.getCfgId();
			}
			tAbility.name = ability.getCode();
			//set the parent tab
			tAbility.SetParent(tAbilities);
			tAbility.localScale = Vector3.one;
			//set the correct icon
			Transform icon = tAbility.Find("Icon");
			icon.GetComponent<Image>().sprite = Resources.Load<Sprite>("MotherShip/Abilities/" + ability.getCode());
			//add the listener
			int cfgId = ability.getCfgId();
			Button buttonAbility = tAbility.GetComponent<Button>();
			buttonAbility.onClick.AddListener(()=> openAbility(cfgId));
			//this is to access directly while doing upgrades
			tAbilitiesElements.Add(tAbility);
		}
		//add buy listener, also this is hardcoded because its less painful to create the 3 lines one by one than create a manager to create them
		setListener(tAbilityB1, ()=> onBuyAbility(1));
		setListener(tAbilityB2, ()=> onBuyAbility(2));
		setListener(tAbilityB3, ()=> onBuyAbility(3));
		//add a listener to the requirement link to navigate to the base section
		setListener(tLeftPanel.Find("Requirements/Requirement"), ()=> {
			Game.getController<BuildingController>().openDetails((int)BuildingEnum.MOTHERSHIP);
		});
	}

	private void initComponents() {
		//init all the diferent components from the prefab and manage them
		Transform tComponents = tPanel.Find("MotherShip/Dots");
		tComponentsElements = new List<Transform>();
        //cleanup
       	for (int i = tComponents.childCount - 1; i >= 0; i--)
		{
			Destroy(tComponents.GetChild(i).gameObject);
		}
		//get the prefab
		UnityEngine.Object prefab = Resources.Load("Prefabs/MSComponent");
		//parse all components and create the buttons
		List<CfgMotherShipComponent> components = Game.instance.getCfgMsComponents();
		foreach (CfgMotherShipComponent component in components) {
			//create the instance and access it to change the properties
			GameObject goComponent = (GameObject) Instantiate(prefab, Vector3.zero, Quaternion.identity);
			Transform tComponent = goComponent.transform;
			//and give the component all it needs, name for climbing, parent if
			tComponent.name = component.getCode();
			//set the parent tab
			tComponent.SetParent(tComponents);
			tComponent.localScale = Vector3.one;
			//set the position of the dot on the ship
			tComponent.localPosition = component.getPosition();
			//add the listener
			int cfgId = component.getId();
			Button buttonComponent = tComponent.GetComponent<Button>();
			buttonComponent.onClick.AddListener(()=> openRightPanel(cfgId, false));
			tComponentsElements.Add(tComponent);
			//check if the dot should show up on the ship by level
			if (component.getBuildingRequired() >= (motherShip.getLevel() + 1)) {
				goComponent.SetActive(false);
			}
		}
		//general components
		setListener(tRightDetails.Find("Component/Info"), onPowerInfo);
		setListener(tRightDetails.Find("Upgrading/Cancel"), onCancelUpgrade);
		//listener for build update button
		setListener(tUpgrade.Find("Price/Button"), onBuildComponent);
		//add a listener to the requirement link to navigate to the base section
		setListener(tUpgrade.Find("Requirements/Requirement"), ()=> {
			Game.getController<BuildingController>().openDetails((int)BuildingEnum.MOTHERSHIP);
		});
	}

	public override void run() {
		if (motherShip == null) {
			//this can happen at a weird time when the ship is being attacked and the battle layout is open getting a run attempt after the initial attack gets a null reference
			return;
		}
		//run ignore working unless it was working and now isnt which means upgrade finished
		if (isWorking) {
			if (motherShip.isWorking()) {
				refreshUpgradingData();
				updateTitle(false);
			}
			else {
				//its really over, getting ended or working ended
				isWorking = false;
				updateComponents();
				updateRightPanel();
				// Passing true fills the hologram to 1 and fades it out to mark the end.
				updateStatus(true);
				updateTitle(true);
			}
		}
		else if (isUpgrading) {
			if (motherShip.isUpgrading()) {
				updateTitle(false);
			}
			else {
				//its really over, getting ended or working ended
				isUpgrading = false;
				updateComponents();
				updateRightPanel();
				updateStatus(true);
				updateTitle(true);
			}
		}
		//if its on train mode has to update the UI of the train counter
		if (hasTimeAbility) {
			refreshTimeAbility();
		}
	}
	//simple update of the countdown in case the ability is on and its using sonar
	private void refreshTimeAbility() {
		//refresh it always on background (even if the details is closed)
		int value = motherShip.getAbilityQuantity(_timeAbilityId);
		// Ability buttons were added in config order, so the button for cfgId n sits at index n -
		// 1. This holds only while ability ids are contiguous from 1.
		tAbilitiesElements[_timeAbilityId - 1].Find("Quantity/Text").GetComponent<Text>().text = NumberUtils.secondsToTime(value, 1);
		//check if the selected tab is the ability
		bool isSelected = _abilityId == _timeAbilityId;
		//none? no more running unless more are bought
		if (value == 0) {
			hasTimeAbility = false;
			if (isSelected) {
				goAbilityPanel.transform.Find("Panel/Buy Section/Status").gameObject.SetActive(false);
			}
		}
		else if (isSelected) {
			string text = Language.get("motherShip.abilities.timeInfo", new string[]{
				NumberUtils.secondsToTime(value, 2)
			});
			goAbilityPanel.transform.Find("Panel/Buy Section/Status").GetComponent<Text>().text = text;
		}
	}

	// Updates the MotherShip status, works, and what the MotherShip is doing
	private void updateStatus(bool ended) {
		// The status should be: "Upgrading", "Working", or alike ...
		string status = string.Empty;
		if (isUpgrading) {
			status = Language.get("motherShip.status.upgrading");
		}
		else if (isWorking) {
			if (motherShip.isRepairing()) {
				status = Language.get("motherShip.status.repairing");
			}
			else if (motherShip.isTraining()) {
				status = Language.get("motherShip.status.training");
			}
			else {
				status = Language.get("motherShip.status.working");
			}
		}
		tPanel.Find("Podium/Text").GetComponent<Text>().text = status;
		// Check if it was upgrading or working
		if (ended) {
			//fill the bar completely and fade it out
			iFill.fillAmount = 1;
			AnimationManager.addFade(iFill.gameObject, 0.3f, false);
		}
		else {
			General.clearAlpha(iFill);
		}
	}
	//the hologram unlike in other sections has no response to provide the initial setting of the fill, since no buy actions is involved
	private void refreshUpgradingData() {
		// Image.fillAmount is clamped to 0..1, so getUpgradePerc is read as a fraction.
		iFill.fillAmount = motherShip.getUpgradePerc();
	}

	private void updateRightPanel() {
		// when building just refresh the right panel
		showRightPanel(true);
	}

	private void openGenericPanel() {
		// MotherShip, experience level and progress
		refreshXPElements(tRightGeneral);
		// Overall XP Bonus
		tRightGeneral.Find("Experience/Bonus/Text").GetComponent<Text>().text = "+" + NumberUtils.format((motherShip.getBonus() - 1) * 100, 1) + "%";

		// MotherShip, weapon power
		tRightGeneral.Find("Laser/Value").GetComponent<Text>().text = NumberUtils.format(motherShip.getUIPower(true));
		tRightGeneral.Find("Plasma/Value").GetComponent<Text>().text = NumberUtils.format(motherShip.getUIPower(false));
		// MotherShip, armor
		tRightGeneral.Find("Armor/Value").GetComponent<Text>().text = NumberUtils.format(motherShip.getArmor());
		
		//set range and speeds
		General.setRangeMetricBar(tRightGeneral.Find("Generic Properties/Range/Bars"), motherShip.getRange());
		General.setSpeedMetricBar(tRightGeneral.Find("Generic Properties/Speed/Bars"), motherShip.getSpeed());

		tRightGeneral.gameObject.SetActive(true);
		tRightTrain.gameObject.SetActive(false);
		tRightDetails.gameObject.SetActive(false);
		goRightPanel.transform.Find("MaxLevel").gameObject.SetActive(false);
	}

	private void openTrainPanel() {
		//init the train if needed
		initTrain();
		// Conteniners
		Text description;
		Transform tTrain;
		// Refresh the XP level, the XP points to next level and the bonus
		refreshXPElements(tRightTrain);
		// The current stats
		description = tRightTrain.Find("Experience/Current").GetComponent<Text>();
		description.text = Language.get("motherShip.train.currentStats", new string[] {
			Environment.NewLine, "<b>" + motherShip.getXPLevel() + "</b>", "<b>" + NumberUtils.format(motherShip.getXPPoints()) + "</b>", "<b>" + 
			NumberUtils.format(motherShip.getNextXPLevelPoints()) + "</b>", "<b>" + NumberUtils.format((motherShip.getBonus() - 1) * 100, 1) + "%</b>"
		});
		//check if it should use the next level cgf data instead of the current one, to give the info of the next train prior to the upgrade
		CfgMotherShipLevel cfgLevel = motherShip.isUpgrading() ? motherShip.getNextCfgLevel() : motherShip.getCfgLevel();
		tTrain = tRightTrain.Find("Train");
		// Open the details that refers to this specific level
		tTrain.Find("Time/Wrapper/Value").GetComponent<Text>().text = NumberUtils.secondsToTime(cfgLevel.getTrainingSeconds());
		tTrain.Find("Experience/Wrapper/Value").GetComponent<Text>().text = NumberUtils.format(cfgLevel.getTrainingXP());
		//set the price
		new PriceUtils(cfgLevel.getTrainingPrice()).setPrice(tTrain.Find("Price"), Region.instance.getResources());
		//some showing and hiding
		tRightTrain.gameObject.SetActive(true);
		tRightGeneral.gameObject.SetActive(false);
		tRightDetails.gameObject.SetActive(false);
		//gray scale button depending on training possibility (could be upgrading)
		Transform tButton = tTrain.Find("Price/Button");
		// Only an ongoing training disables the button. The Button component and the gray material
		// are switched together, so they stay in step.
		if (motherShip.isTraining()) {
			tButton.GetComponent<Button>().enabled = false ;
			tButton.GetComponent<Image>().material = General.grayScale;
		}
		else {
			tButton.GetComponent<Button>().enabled = true ;
			tButton.GetComponent<Image>().material = null;
		}
	}
	// Some common xp elements in both train and general info pages
	private void refreshXPElements(Transform tBase) {
		tBase.Find("Experience/XP/Text").GetComponent<Text>().text = motherShip.getXPLevel().ToString();
		tBase.Find("Experience/XP/Fill").GetComponent<Image>().fillAmount = motherShip.getXPPercentage();
	}
    
	public void openRightPanel(int cfgId, bool auto) {
		//skip unless the panel is currently different to the already opened one
		if (_componentId == cfgId) {
			return;
		}
		bool hasTween = false;		
		if (_componentId > 0) {
			//when the selected id is a component fade out its active claws
			hasTween = clickAnimation == null || !clickAnimation.isActive();
			if (hasTween) {
				AnimationManager.addFade(tComponentSelected.Find("Active").gameObject, 0.1f, false);
			}
			else {
				clickAnimation.finish();
				AnimationManager.addFade(tComponentSelected.Find("Active").gameObject, 0f, false);
			}
		}
		//save the index to the next candidate
		_componentId = cfgId;
		//if selectable proceed to fill Images
		if (cfgId > 0) {
			// Dots are looked up by cfgId - 1. This assumes component ids run 1, 2, 3 … in the
			// same order as getCfgMsComponents, so id 4 reads the fourth dot.
			Transform tComponent = tComponentsElements[cfgId - 1];
			//save reference to dot selected
			tComponentSelected = tComponent;
			//add animation
			clickAnimation = AnimationManager.addFade(tComponent.Find("Active").gameObject, 0.2f, true);
		}
		//select if auto action or simple animation is required
		//check whether the panel animation is still running
		hasTween = panelAnimation == null || !panelAnimation.isActive();
		// While the previous panel fade is still active, the content is swapped without a new
		// fade, so rapid clicks do not stack fade-out callbacks.
		if (auto || !hasTween) {
			//show the panel directly without animation
			showRightPanel(true);
		}
		else {
			panelAnimation = AnimationManager.addFade(goRightPanel, 0.1f, false);
			// After the 0.1 s fade-out, the parameterless overload rebuilds the panel with auto
			// false, which then fades it back in over 0.5 s.
			panelAnimation.setCallBack(showRightPanel);
		}
	}
    
	private void showRightPanel() {
		showRightPanel(false);
	}
	//to avoid duplicate code this is the reaction of the switch to the zero acording to the state of the main panel on the right
	private void showRightPanel(bool auto) {
		// Zero means no component is selected. General or train is then chosen by tRightMain,
		// which only open sets.
		if (_componentId == 0) {
			if (tRightMain == tRightGeneral) {
				openGenericPanel();
			}
			else {
				openTrainPanel();
			}
		}
		else {
			openComponentPanel();
		}
		//animation to the default again and show up, if its auto no animations involved
		if (!auto) {
			panelAnimation = AnimationManager.addFade(goRightPanel, 0.5f, true);
		}
	}

	private void openComponentPanel() {
		// Hide the generic panel
		tRightGeneral.gameObject.SetActive(false);
		tRightTrain.gameObject.SetActive(false);
		// Get the configurations to fill up all the headers and info
		CfgMotherShipComponent cfgComponent = Game.instance.getCfgMsComponent(_componentId);
		int level = motherShip.getComponentLevel(_componentId);
		int nextLevel = level + 1;
		//current level of the component
		Text sLevel = tRightDetails.Find("Level/Text").GetComponent<Text>();
		sLevel.text = level.ToString();
		// The name and level of the selected component
		tRightDetails.Find("Component/Label").GetComponent<Text>().text = cfgComponent.getName();
		// The picture on the top image
		Image topImage = tRightDetails.Find("Top Image").GetComponent<Image>();
		topImage.sprite = Resources.Load<Sprite>("MotherShip/Components/" + cfgComponent.getCode());
		topImage.SetNativeSize();
		// The name and amount on this level for power or armor
		bool isArmor = _componentId == 2;
		bool isLaser = _componentId == (int)MotherShipComponentEnum.LASER;
		int amount = isArmor ? motherShip.getArmor(level) : motherShip.getUIPower(isLaser, level);
		// The power info button appears only for weapons that already have some power. Armor never
		// gets it.
		tRightDetails.Find("Component/Info").gameObject.SetActive(amount > 0 && !isArmor);
		
		// some visible properties
		tRightDetails.gameObject.SetActive(true);
		// Proceed to display the icon and dmg or armor
		Sprite icon = Resources.Load<Sprite>("Icons/" + (isArmor ? "armor" : "power"));
		tRightDetails.Find("Component/Wrapper/Icon").GetComponent<Image>().sprite = icon;
		tRightDetails.Find("Component/Wrapper/Value").GetComponent<Text>().text = NumberUtils.format(amount);
		//check if its the max level posible for this component
		if (level >= cfgComponent.getMaxLevel()) {
			//hide the build button and the upgrade section
			tRightDetails.Find("Upgrade").gameObject.SetActive(false);
			tRightDetails.Find("Upgrading").gameObject.SetActive(false);
			//hide the Dif field and show the red max level one instead
			tRightDetails.Find("Component/Wrapper/Dif").gameObject.SetActive(false);
			goRightPanel.transform.Find("MaxLevel").gameObject.SetActive(true);
		}
		else {
			//get the data of the next level
			CfgLevelInfo nextCfgLevel = cfgComponent.getLevelInfo(nextLevel);
			// Show all the components that might be missing on build/upgrade.
			tRightDetails.Find("Upgrade").gameObject.SetActive(true);
			goRightPanel.transform.Find("MaxLevel").gameObject.SetActive(false);
			// Display the upgrade text and the amount of indicator
			int nextAmount = isArmor ? motherShip.getArmor(nextLevel) : motherShip.getUIPower(isLaser, nextLevel);
			// Shows what the next level adds. For example, 120 now and 150 next gives "+30"; a
			// gain of 0 hides the field.
			int dif = nextAmount - amount;
			//hide this when the upgrade has no difference effect to the player
			tRightDetails.Find("Component/Wrapper/Dif").gameObject.SetActive(dif != 0);
			tRightDetails.Find("Component/Wrapper/Dif").GetComponent<Text>().text = "+" + NumberUtils.format(dif);
			//check if its actually ready to build or upgrade
			if (cfgComponent.isFulfilled(nextLevel)) {
				//enable button because its fulfilled
				tUpgrade.Find("Price/Button").GetComponent<Button>().enabled = true;
				tUpgrade.Find("Price/Button").GetComponent<Image>().material = null;
				//fulfilled, hide the requirements
				tUpgrade.Find("Requirements").gameObject.SetActive(false);
			}
			else {
				//disable button because its not fulfilled
				tUpgrade.Find("Price/Button").GetComponent<Button>().enabled = false;
				// A disabled button is also grayed, and the requirement shown is the building
				// level needed for the next level.
				tUpgrade.Find("Price/Button").GetComponent<Image>().material = General.grayScale;
				//not fulfilled, show the requirements
				tUpgrade.Find("Requirements").gameObject.SetActive(true);
				tUpgrade.Find("Requirements/Requirement/Level/Text").GetComponent<Text>().text = nextCfgLevel.getRequirements().getBuildingLevel().ToString();
			}
			tUpgrade.Find("Experience/Wrapper/Value").GetComponent<Text>().text = NumberUtils.format(nextCfgLevel.getPrice().getExperiencePoints());
			tUpgrade.Find("Time/Wrapper/Value").GetComponent<Text>().text = NumberUtils.secondsToTime(nextCfgLevel.getConstructionSeconds());
			Transform tPrice = tUpgrade.Find("Price");
			// The price is swapped for the upgrading view only when this exact component is the
			// one being upgraded.
			if (isWorking && motherShip.getComponentUpgrading() == _componentId) {
				tPrice.gameObject.SetActive(false);
				tRightDetails.Find("Upgrading").gameObject.SetActive(true);
				refreshUpgradingData();
			}
			else {
				//show the price of the next level
				tPrice.gameObject.SetActive(true);
				tRightDetails.Find("Upgrading").gameObject.SetActive(false);
				new PriceUtils(cfgComponent.getPrice(nextLevel)).setPrice(tPrice, Region.instance.getResources());
			}
		}
        if (isWorking && motherShip.getComponentUpgrading() == _componentId) {
            refreshUpgradingData();
        }
	}

	private void onBuildComponent() {
		onBuildComponent(_componentId);
	}

	private void onBuildComponent(int cfgId) {
		Response response = motherShip.startUpgrade(cfgId);
		if (response.result) {
			// On success the modal closes all the way back to the region.
			close(true);
		}
		else {
			response.parse(onBuildComponent);
		}
	}

	private void onCancelUpgrade() {
		MiniModal.instance.openCancel(motherShip.getWorking());
	}

	private void onTrain() {
		Response response = motherShip.startTraining();
		if (response.result) {
			close(true);
		}
		else {
			response.parse(onTrain);
		}
	}

	public override void close(bool closeToRegion) {
		//if ability is showing close it prior
		if (_abilityId != 0) {
			onCloseAbility();
		}
		base.close(closeToRegion);
	}

	private void openAbility(int cfgId) {
		//recycle sprite of background unless its opening for the first time
		if (_abilityId != 0) {
			if (_abilityId == cfgId) {
				return;
			}
			// Switching from one ability to another restores the old button's sprite. The panels
			// are shown only when nothing was selected before.
			tAbilitiesElements[_abilityId - 1].GetComponent<Image>().sprite = sAbilityRegular;
		}
		else {
			goAbilityBackgroundPanel.SetActive(true);
			goAbilityPanel.SetActive(true);
		}
		//save the id of the ability selected to avoid the issue with open
		_abilityId = cfgId;
		//update the sprite of the background
		tAbilitiesElements[cfgId - 1].GetComponent<Image>().sprite = sAbilitySelected;
		//get the cfgability and use it for the data
		CfgMotherShipAbility cfgAbility = Game.instance.getCfgMsAbility(cfgId);
		int duration = cfgAbility.getDuration();
		//except for sonar use the value if theres no seconds to avoid the (0 seconds) trouble
		if (duration == 0 || cfgId == 3) {
			duration = (int)cfgAbility.getValue();
		}
		tLeftPanel.Find("Title").GetComponent<Text>().text = Language.get("motherShip." + cfgAbility.getCode() + ".name");
		tLeftPanel.Find("Description").GetComponent<Text>().text = Language.get("motherShip." + cfgAbility.getCode() + ".description", new string[]{duration + ""});
		//check if its unlocked to show buy section or requirements
		if (cfgAbility.isFulfilled()) {
			//disable requirements and enable the buy section
			tLeftPanel.Find("Requirements").gameObject.SetActive(false);
			tLeftPanel.Find("Buy Section").gameObject.SetActive(true);
			//set the title
			tLeftPanel.Find("Buy Section/Title").GetComponent<Text>().text = Language.get("motherShip." + (cfgAbility.isTimePeriodBased() ? "time" : "units") + ".buy.title");
			//check if theres a quantity prior and show the text
			int quantity = motherShip.getAbilityQuantity(cfgAbility.getCfgId());
			if (quantity > 0) {
				updateAbilityBuySection(cfgAbility, quantity);
			}
			else {
				tLeftPanel.Find("Buy Section/Status").gameObject.SetActive(false);
				tLeftPanel.Find("Buy Section/Add Info").gameObject.SetActive(false);
			}
			//set the buttons
			setAbilityButton(tAbilityB1, cfgAbility, 1);
			setAbilityButton(tAbilityB2, cfgAbility, 2);
			setAbilityButton(tAbilityB3, cfgAbility, 3);
		}
		else {
			//enable requirements and disable the buy section
			tLeftPanel.Find("Requirements").gameObject.SetActive(true);
			tLeftPanel.Find("Buy Section").gameObject.SetActive(false);
			//set the required building level (only one requirement always mothership level)
			tLeftPanel.Find("Requirements/Requirement/Level/Text").GetComponent<Text>().text = cfgAbility.getLevelRequired().ToString();
		}
	}
	//ability buy calls
	private void onBuyAbility(int packageId) {
		onBuyAbility(_abilityId, packageId);
	}

	private void onBuyAbility(int abilityId, int packageId) {
		//try to do the buy package
		if (!motherShip.buyAbility(abilityId, packageId)) {
			//ups cant be only if the rubits are not enough, the ability check if greyscaled has false, so its safe to ask it here
			close(false);
			MiniModal.instance.openShop();
			return;
		}
		//if possible the buy is now activated, so cfg ability will have some quantity so update the UI text and number
		CfgMotherShipAbility cfgAbility = Game.instance.getCfgMsAbility(abilityId);
		setAbilityCount(abilityId, cfgAbility.isTimePeriodBased());
		//update the text quantity of the ability
		int quantity = motherShip.getAbilityQuantity(abilityId);
		updateAbilityBuySection(cfgAbility, quantity);
		// Manage time based update
		hasTimeAbility = motherShip.hasTimeAbility();
	}

	private void updateAbilityBuySection(CfgMotherShipAbility cfgAbility, int quantity) {
		tLeftPanel.Find("Buy Section/Status").gameObject.SetActive(true);
		//it has a quantity, show it
		string text;
		if (cfgAbility.isTimePeriodBased()) {
			text = Language.get("motherShip.abilities.timeInfo", new string[] {
				NumberUtils.secondsToTime(quantity, 2)
			});
		}
		else {
			text = Language.get("motherShip.abilities.unitsInfo", new string[] {
				NumberUtils.format(quantity)
			});
		}
		tLeftPanel.Find("Buy Section/Status").GetComponent<Text>().text = text;
		//show the additional info
		tLeftPanel.Find("Buy Section/Add Info").gameObject.SetActive(true);
	}

	private void setAbilityButton(Transform tElement, CfgMotherShipAbility cfgAbility, int packageId) {
		//the price
		int price = cfgAbility.getRubitsPrice(packageId);
		string quantity = cfgAbility.getBuyQuantity(packageId) + "";
		if (cfgAbility.isTimePeriodBased()) {
			//ups need to convert to time the quantity
			quantity = NumberUtils.secondsToTime(cfgAbility.getBuyQuantity(packageId), 1);
		}
		tElement.Find("Quantity").GetComponent<Text>().text = quantity;
		tElement.Find("Price").GetComponent<Text>().text = price + "";
	}

	public void onCloseAbility() {
		if (_abilityId == 0) {
			return;
		}
		//recycle the background
		tAbilitiesElements[_abilityId - 1].GetComponent<Image>().sprite = sAbilityRegular;
		_abilityId = 0;
		goAbilityBackgroundPanel.SetActive(false);
		goAbilityPanel.SetActive(false);
	}
    
	private void setAbilityCount(int abilityId, bool isTimeBased) {
		//update the counter of the ability button
		Transform tAbility = tAbilitiesElements[abilityId - 1];
		int quantity = motherShip.getAbilityQuantity(abilityId);
		string text;
		if (isTimeBased) {
			text = NumberUtils.secondsToTime(quantity, 1);
		}
		else {
			text = NumberUtils.format(quantity);
		}
		tAbility.Find("Quantity/Text").GetComponent<Text>().text = text;
	}

	private void updateAbilities() { 
		foreach (CfgMotherShipAbility cfgAbility in Game.instance.getCfgMsAbilities()) {
			// Config ids map to buttons by cfgId - 1, the same rule used when the buttons were
			// created.
			Transform tElement = tAbilitiesElements[cfgAbility.getCfgId() - 1];
			//get images in childs
			foreach (Image image in tElement.GetComponentsInChildren<Image>()) {
				// A locked ability grays every image under its button, the icon included.
				image.material = cfgAbility.isFulfilled() ? null : General.grayScale;
			}
			//set amount
			setAbilityCount(cfgAbility.getCfgId(), cfgAbility.isTimePeriodBased());
		}
	}

	private void updateComponents() {
		foreach (CfgMotherShipComponent cfgComponent in Game.instance.getCfgMsComponents()) {
			// A hidden status turns the dot off and skips the sprite work; any other status turns
			// it back on.
			Transform tElement = tComponentsElements[cfgComponent.getId() - 1];
			//get the images in childs (2)
			MotherShip.COMPONENT_STATUS status = motherShip.getComponentStatus(cfgComponent);
			if (status == MotherShip.COMPONENT_STATUS.HIDDEN) {
				tElement.gameObject.SetActive(false);
				continue;
			}
			tElement.gameObject.SetActive(true);
			Image iIcon = tElement.GetComponent<Image>();
			Image iSelected = tElement.Find("Active").GetComponent<Image>();
			Color color = iSelected.color;
			// Claws are fully visible only on the selected dot, so a rebuild keeps the current
			// selection marked and clears the others.
			color.a = _componentId == cfgComponent.getId() ? 1 : 0;
			iSelected.color = color;
			//define the icon needed
			string icon = "regular";
			Material iconMaterial = null;
			// Statuses not listed here keep the regular sprites and no material.
			switch (status) {
				case MotherShip.COMPONENT_STATUS.AVAILABLE: icon = "ready"; break;
				case MotherShip.COMPONENT_STATUS.DISABLED: iconMaterial = General.grayScale; break;
				case MotherShip.COMPONENT_STATUS.UPGRADING: icon = "upgrading"; break;
			}
			//change sprites where needed
			iIcon.sprite = Resources.Load<Sprite>("MotherShip/dot-" + icon);
			iSelected.sprite = Resources.Load<Sprite>("MotherShip/dot-claws-" + icon);
			//set material if needed
			iIcon.material = iconMaterial;
			iSelected.material = iconMaterial;
		}
	}

	private void onCloseComponent() {
		openRightPanel(0, false);
	}

	private void onPowerInfo() {
		// Open always replaces -1 with 0 or a component id before any button can be clicked, so
		// checking 0 is enough here.
		if (_componentId == 0) {
			return;
		}
		CfgMotherShipComponent cfgComponent = Game.instance.getCfgMsComponent(_componentId);
		int level = motherShip.getComponentLevel(_componentId);
		// Uses the same laser check as the details panel, so the tooltip and the panel show
		// figures for the same weapon and level.
		CombatFireInfo fireInfo = motherShip.getFireInfo(cfgComponent.getId() == (int)MotherShipComponentEnum.LASER, level, false);
		Tooltip.instance.openPowerTooltip(tRightDetails.Find("Component/Info"), motherShip.getUIPower(cfgComponent.getId() == (int)MotherShipComponentEnum.LASER, level), fireInfo.shotPower, fireInfo.shotQuantity, -15);
	}
	#endregion
}
