/*
 * Drives the laboratory panel. init() fills two scrolling rows with one element per configured
 * technology and wires the upgrade, cancel and requirement buttons. open() builds a fresh
 * Laboratory, restyles every element by status and, if research is running, shows that technology.
 * Clicking an element stores its id in _cfgId and fills the details view with the current level,
 * next-level stats, cost or progress, and whether requirements block it. run() polls the running
 * research or upgrade: while it lasts it refreshes progress and title, and when it ends it
 * restyles the list, shows the same technology again and rebuilds the title.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LaboratoryController : LazyModalBaseController {
	private Image iFill;

	private List<Transform> elements;
	private Laboratory laboratory;
	private bool isUpgrading;
	private bool isWorking;
	/// <summary>
	/// Id of the technology shown in Details; 0 means none has been clicked since open(), so Info
	/// is still visible.
	/// </summary>
	private int _cfgId;
	/// <summary>
	/// Set by the last click; while true the upgrade button only plays the requirement animation.
	/// </summary>
	private bool requirementsNeeded = true;

	private UIAnimation fadeAnimation;
	private UIAnimation clickAnimation;
	private UIAnimation requirementAnim;
	private Transform tRight;
	private Transform tDetails;
	private Transform tLeftProperties;
	private Transform tUpgrade;
	public override void open() {
		base.open();
		// canOpen stays false only if the panel was never built, so nothing below runs without it.
		if(!this.canOpen) {
			return;
		}
		// Reset so the next click swaps Info for Details again.
		_cfgId = 0;
		laboratory = new Laboratory();
		isUpgrading = laboratory.isUpgrading();

		this.tPanel.Find("Details").gameObject.SetActive(false);
		this.tPanel.Find("Info").gameObject.SetActive(true);
		updateTechnologies();
		// While a technology is being researched, its details open straight away without the click
		// animation.
		if(laboratory.isWorking()) {
			isWorking = true;
			// it will open upgrading panel
			this.click(laboratory.getTechUpgrading(), true);
		} else {
			isWorking = false;
		}
	}

	protected override bool init () {
		this.section = SectionEnum.LABORATORY;
		this.setStructure(Region.instance.getBuilding(Game.ID_LABORATORY));
		// Without a laboratory building, init fails and the base destroys the panel clone.
		if(this.building == null) {
			return false;
		}
		this.setTitle("laboratory.title");
		this.tPanel.Find("Techs/Header/Text").GetComponent<Text>().text = Language.get("laboratory.techs");
		this.tDetails = this.tPanel.Find("Details");
		Transform propertiesTransform = this.tDetails.Find("Left/Properties");
		propertiesTransform.Find("Power/Label").GetComponent<Text>().text = Language.get("laboratory.power");
		propertiesTransform.Find("Armor/Label").GetComponent<Text>().text = Language.get("laboratory.armor");
		propertiesTransform.Find("ConstructionPrice/Label").GetComponent<Text>().text = Language.get("laboratory.constructionPrice");
		this.tRight = this.tDetails.Find("Right");
		this.tUpgrade = tRight.transform.Find("Upgrade");
		this.tLeftProperties = this.tDetails.Find("Left/Properties");
		propertiesTransform = this.tRight.Find("Properties");

		propertiesTransform.Find("Experience/Label").GetComponent<Text>().text = Language.get("laboratory.experience");
		propertiesTransform.Find("Time/Label").GetComponent<Text>().text = Language.get("laboratory.time");
		this.tRight.Find("MaxLevel").GetComponent<Text>().text = Language.get("laboratory.maxLevel");
		this.tRight.Find("Upgrade/PriceWrapper/Price/Button/Text").GetComponent<Text>().text = Language.get("laboratory.button.upgrade");
		Transform tUpgrading = this.tRight.Find("Upgrading");
		tUpgrading.Find("Cancel/Text").GetComponent<Text>().text = Language.get("laboratory.button.cancel");
		this.iFill = this.tDetails.Find("Fill").GetComponent<Image>();
		this.tRight.Find("Upgrade/Requirements/Label").GetComponent<Text>().text = Language.get("laboratory.require");

		// All techs
		Transform tFirstRow = this.tPanel.Find("Techs/ScrollView/Contents/First Row");
		Transform tSecondRow = this.tPanel.Find("Techs/ScrollView/Contents/Second Row");
		// Clears the placeholder children the prefab rows carry before new elements are added.
		for(int i = tFirstRow.childCount-1; i >= 0; i--) {
			Destroy(tFirstRow.GetChild(i).gameObject);
		}
		for(int i = tSecondRow.childCount-1; i >= 0; i--) {
			Destroy(tSecondRow.GetChild(i).gameObject);
		}
		this.elements = new List<Transform>();
		int index = 0;
		Object prefabTech = Resources.Load("Prefabs/Technology");
		foreach (CfgTechnology cfgTech in Game.instance.getCfgTechnologies())	{
			// just 9 icons per row, creates gap
			if (index == 9) {
				GameObject goFillGap = new GameObject();
				goFillGap.AddComponent<RectTransform>();
				Instantiate(goFillGap, tFirstRow);
				Instantiate(goFillGap, tSecondRow);
				Destroy(goFillGap);
			}
			GameObject goTech = (GameObject)Instantiate(prefabTech, Vector3.zero, Quaternion.identity);
			Transform tTech = goTech.transform;
			tTech.name = cfgTech.getCode();
			tTech.SetParent(this.firstRow(index) ? tFirstRow : tSecondRow);
			tTech.localScale = Vector3.one;
			Transform tImage = tTech.Find("Image");
			tImage.GetComponent<Image>().sprite = cfgTech.getSprite(Region.instance.getTechnologyLevel(cfgTech.getId()));
			tImage.GetComponent<Image>().SetNativeSize();
			if(cfgTech.getCfgShip() == null) {
				tImage.localPosition = new Vector2(0, -8);
			}
			// Technologies past the HQ limit are faded, show "coming soon" and get no click
			// listener, so they can never be opened from the list.
			if(isOverHQLimit(cfgTech)) {
				tTech.Find("Level").gameObject.SetActive(false);
				tTech.Find("Coming Soon").GetComponent<Text>().text = Language.get("general.comingSoon");
				tTech.Find("Coming Soon").gameObject.SetActive(true);
				tImage.GetComponent<Image>().color = UIColor.getAlpha(0.3f);
			} else {
				// Copied to a local so each listener captures its own id.
				int cfgId = cfgTech.getId();
				tTech.GetComponent<Button>().onClick.AddListener(() => { this.click(cfgId, false); });
			}
			elements.Add(tTech);
			index++;
		}
		// requirements set
		this.setListener(this.tRight.Find("Upgrade/Requirements/Requirement/Structure"), () => {
			Game.getController<BuildingController>().openDetails(Game.ID_LABORATORY);
		});
		// upgrade clickcity
		this.setListener(this.tRight.Find("Upgrade/PriceWrapper/Price/Button"), this.onBuildTechnology);
		// Cancel button
		this.setListener(tUpgrading.Find("Cancel"), this.onCancelUpgrade);

		return true;
	}

	/// <summary>
	/// Checks the laboratory level that technology level 2 requires. It is over the limit if that
	/// level exceeds the laboratory's max level, or if reaching that laboratory level needs a
	/// building level above Game.MAX_HQ_LEVEL. Example: if level 2 needs laboratory 6 and the
	/// laboratory's max is 5, the result is true.
	/// </summary>
	private bool isOverHQLimit (CfgTechnology cfgTech) {
		int requirementBuildingLevel = cfgTech.getLevelInfo(2).getRequirements().getBuildingLevel();
		if(requirementBuildingLevel > building.getCfg().getMaxLevel() || building.getCfg().getLevelInfo(requirementBuildingLevel).getRequirements().getBuildingLevel() > Game.MAX_HQ_LEVEL) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Acts only while research (isWorking) or a laboratory upgrade (isUpgrading) was running when
	/// last seen; research is checked first.
	/// </summary>
	public override void run() {
		if(laboratory == null) {
			return;
		}
		if(this.isWorking) {
			if(this.laboratory.isWorking()) {
				this.refreshUpgradingData();
				this.updateTitle(false);
			} else {
				this.isWorking = false;
				this.updateTechnologies();
				// Shows the selected technology again with its new level; this does nothing if
				// none was selected.
				this.click();
				this.updateTitle(true);
			}
		} else if(this.isUpgrading) {
			if(this.laboratory.isUpgrading()) {
				this.updateTitle(false);
			} else {
				this.isUpgrading = false;
				this.updateTechnologies();
				this.click();
				this.updateTitle(true);
			}
		}
	}

	// tech status can be: upgrading, ready to upgrade, locked and already leveled
	private void updateTechnologies() {
		// Stops the previous pulse so only the currently upgrading technology fades in and out.
		if (this.fadeAnimation != null) { 
			this.fadeAnimation.finish();
		}
		int index = 0;
		foreach (CfgTechnology cfgTech in Game.instance.getCfgTechnologies())	{
			index++;
			Laboratory.TECH_STATUS status = this.laboratory.getStatus(cfgTech);
			// elements was built in the same configuration order, so position index - 1 matches
			// this technology.
			Transform tTech = elements[index - 1];
			// The status enum's default (zero) value hides the element entirely.
			if(status == default(Laboratory.TECH_STATUS)) {
				tTech.gameObject.SetActive(false);
				continue;
			}
			int level = this.laboratory.getLevel(cfgTech.getId());
			tTech.gameObject.SetActive(true);
			tTech.Find("Level").GetComponentInChildren<Text>().text = level.ToString();
			tTech.Find("Image").GetComponent<Image>().sprite = cfgTech.getSprite(level);
			switch (status) {
				case Laboratory.TECH_STATUS.AVAILABLE:
					this.setPOD(tTech, UIColor.TECH_READY);
					break;
				case Laboratory.TECH_STATUS.DISABLED:
					this.setPOD(tTech, Color.clear);
					break;
				case Laboratory.TECH_STATUS.REGULAR:
					this.setPOD(tTech, UIColor.TECH_REGULAR);
					break;
				case Laboratory.TECH_STATUS.UPGRADING:
					this.fadeAnimation = AnimationManager.addFadeInOut(tTech.Find("Claws").gameObject, 3f);
					this.setPOD(tTech, UIColor.TECH_UPGRADING);
					break;
			}
		}
	}
	/// <summary>
	/// Color.clear means grayscale; colours are left as they were. Any other colour also tints the
	/// pod at alpha 0.157, for example a full-alpha tint becomes a faint backdrop.
	/// </summary>
	private void setPOD(Transform transform, Color color) {
		Image iTech = transform.Find("Image").GetComponent<Image>();
		Image iClaw = transform.Find("Claws").GetComponent<Image>();
		Image iPod = transform.Find("Pod").GetComponent<Image>();
		if(color == Color.clear) {
			iTech.material = General.grayScale;
			iClaw.material = General.grayScale;
			iPod.material = General.grayScale;
			return;
		}
		iTech.material = null;
		iClaw.color = color;
		iClaw.material = null;
		color.a = 0.157f;
		iPod.color = color;
		iPod.material = null;
	}

	private void click() {
		if(this._cfgId == 0) {
			return;
		}
		this.click(this._cfgId, true);
	}
	/// <summary>
	/// auto is true for calls from code (open, run, openTech), which skip the scale animation.
	/// </summary>
	private void click(int cfgId, bool auto) {
		if(this._cfgId == 0) {
			this.tDetails.gameObject.SetActive(true);
			this.tPanel.Find("Info").gameObject.SetActive(false);
		}
		if(!auto) {
			// The scale animation restarts only for a different technology or when the previous
			// one has ended, so repeated clicks don't stack animations.
			bool restartAnimation = this._cfgId != cfgId || this.clickAnimation == null || this.clickAnimation.isActive() == false;
			if(restartAnimation) {
				if(this.clickAnimation != null) {
					this.clickAnimation.finish();
				}
				// elements[cfgId - 1] relies on technology ids matching their 1-based position in
				// the configuration list.
				this.clickAnimation = AnimationManager.addScaleUpDown(this.elements[cfgId - 1].gameObject, 0.3f, 1, 1.1f);
			}
		}
		this._cfgId = cfgId;
		// Example: at level 3, techNextLevel is 4; the image uses the level-3 sprite and the costs
		// come from level 4.
		int techNextLevel = this.laboratory.getLevel(cfgId) + 1;
		CfgTechnology cfgTech = Game.instance.getCfgTechnology(cfgId);
		tDetails.Find("Image").GetComponent<Image>().sprite = cfgTech.getSprite(techNextLevel - 1);
		tDetails.Find("Image").gameObject.SetActive(true);
		tDetails.Find("Name").GetComponent<Text>().text = cfgTech.getName();
		tDetails.Find("Name").gameObject.SetActive(true);
		tDetails.Find("Level").GetComponent<Text>().text = Region.instance.getTechnologyLevel(cfgId).ToString();
		tDetails.Find("Level").gameObject.SetActive(true);
		// Past the max level, for example max 5 at level 5 so next is 6, only current stats are
		// shown (nextLevel 0) with the MaxLevel notice.
		if(cfgTech.getMaxLevel() < techNextLevel) {
			this.setUnitProperties(cfgTech, 0);
			this.tUpgrade.gameObject.SetActive(false);
			this.tRight.Find("MaxLevel").gameObject.SetActive(true);
			this.tRight.Find("Properties").gameObject.SetActive(false);
			this.tRight.Find("Upgrading").gameObject.SetActive(false);
			tDetails.Find("Fill").gameObject.SetActive(false);
		} else {
			CfgLevelInfo cfgLaboratoryInfo = cfgTech.getLevelInfo(techNextLevel);
			this.tRight.Find("MaxLevel").gameObject.SetActive(false);
			this.tRight.Find("Properties").gameObject.SetActive(true);
			bool isTechFulfilled = cfgTech.isFulfilled(techNextLevel);
			if(isTechFulfilled) {
				this.requirementsNeeded = false;
				this.tUpgrade.Find("PriceWrapper/Price/Button").GetComponent<Image>().material = null;
				tDetails.Find("Image").GetComponent<Image>().material = null;
				this.tUpgrade.Find("Requirements").gameObject.SetActive(false);
			} else {
				this.requirementsNeeded = true;
				this.tUpgrade.Find("PriceWrapper/Price/Button").GetComponent<Image>().material = General.grayScale;
				tDetails.Find("Image").GetComponent<Image>().material = General.grayScale;
				this.tUpgrade.Find("Requirements").gameObject.SetActive(true);
				this.tUpgrade.Find("Requirements/Requirement/Level/Text").GetComponent<Text>().text = cfgLaboratoryInfo.getRequirements().getBuildingLevel().ToString();
			}
			this.setUnitProperties(cfgTech, techNextLevel);
			this.tRight.Find("Properties/Experience/Value").GetComponent<Text>().text = NumberUtils.format(cfgLaboratoryInfo.getPrice().getExperiencePoints());
			this.tRight.Find("Properties/Time/Value").GetComponent<Text>().text = NumberUtils.secondsToTime(cfgLaboratoryInfo.getConstructionSeconds());
			// The progress bar appears only when this technology is the one being researched.
			if(this.isWorking && this.laboratory.getTechUpgrading() == cfgId) {
				this.tUpgrade.gameObject.SetActive(false);
				this.tRight.Find("Upgrading").gameObject.SetActive(true);
				tDetails.Find("Fill").gameObject.SetActive(true);
				this.refreshUpgradingData();
			} else {
				this.tUpgrade.gameObject.SetActive(true);
				this.tRight.Find("Upgrading").gameObject.SetActive(false);
				tDetails.Find("Fill").gameObject.SetActive(false);
				PriceUtils priceUtils = new PriceUtils(cfgLaboratoryInfo.getPrice());
				priceUtils.setPrice(this.tUpgrade.Find("PriceWrapper/Price"), Region.instance.getResources());
			}
		}
	}
	private void setUnitProperties(CfgTechnology cfgTech, int nextLevel) {
		CfgShip cfgShip = cfgTech.getCfgShip();
		if(cfgShip != null) { // a ship tech
			CfgUnitLevelInfo unitCurrentInfo = cfgShip.getLevelInfo();
			// nextLevel 0 means no next level, so every next value becomes 0 and no "+" difference
			// is shown.
			CfgUnitLevelInfo unitNextInfo = (nextLevel == 0)? null : cfgShip.getLevelInfo(nextLevel);
			this.setProperty(tLeftProperties.Find("Power"), cfgShip.getUIPower(), (unitNextInfo == null)? 0 : (cfgShip.getUIPower(nextLevel)));
			this.setProperty(tLeftProperties.Find("Armor"), unitCurrentInfo.getArmor(), (unitNextInfo == null)? 0 : unitNextInfo.getArmor());
			setUnitPrice(unitCurrentInfo, unitNextInfo);
            this.tLeftProperties.Find("Boost").gameObject.SetActive(false);
			this.tLeftProperties.Find("BoostOther").gameObject.SetActive(false);
			this.tLeftProperties.Find("BoostInfo").gameObject.SetActive(false);
		} else { // boost
			CfgBoost cfgBoost = cfgTech.getCfgBoost();
			float power = cfgBoost.getPower();
			float nextPower = (nextLevel == 0)? 0 : cfgBoost.getPower(nextLevel);
			this.setBoostProperty(cfgBoost.getBonusType(), power, nextPower);
			if(cfgBoost.getBonusType() == BoostBonusEnum.HEALING) {
				// setBoostProperty hides BoostOther, so for healing the duration row must be
				// filled after it.
				this.setOtherBoostProperty(cfgBoost.getDuration(cfgBoost.getLevel()));
			}
			string description = Language.getWithNull("technology." + cfgTech.getCode() + ".description");
			GameObject goBoostInfo = this.tLeftProperties.Find("BoostInfo").gameObject;
			// When the description lookup gives null, the info box is hidden rather than left
			// blank.
			if(description == null) {
				goBoostInfo.SetActive(false);
			} else {
				goBoostInfo.SetActive(true);
				goBoostInfo.transform.Find("Text").GetComponent<Text>().text = description;
			}
			this.tLeftProperties.Find("Armor").gameObject.SetActive(false);
			this.tLeftProperties.Find("Power").gameObject.SetActive(false);
			this.tLeftProperties.Find("ConstructionPrice").gameObject.SetActive(false);
		}
	}
	private void setUnitPrice(CfgUnitLevelInfo unitCurrentInfo, CfgUnitLevelInfo unitNextInfo) {
		GameResources priceCurrent = unitCurrentInfo.getPrice();
		GameResources priceNext = (unitNextInfo == null)? null : unitNextInfo.getPrice();
		PriceUtils priceCurrentUtils = new PriceUtils(priceCurrent);
		// Costs are compared through PriceUtils.uniqueValue; with no next level, 0 is used.
		int nextValuePrice = (priceNext == null)? 0 : new PriceUtils(priceNext).uniqueValue;
		Transform tProperty = this.tLeftProperties.Find("ConstructionPrice");
		this.setProperty(tProperty, priceCurrentUtils.uniqueValue, nextValuePrice);
		tProperty.Find("Icon").GetComponent<Image>().sprite = priceCurrentUtils.uniqueIcon;
	}
	// updates the progress bar of upgrading process
	private void refreshUpgradingData() {
		// only a tech can be upgrading
		if(_cfgId != this.laboratory.getTechUpgrading()) {
			return;
		}
		// Only the selected technology owns the fill bar.
		this.iFill.fillAmount = this.laboratory.getUpgradePerc();
	}

	/// <summary>
	/// Only an increase is shown as a difference: 120 to 150 shows "+30", while an equal or lower
	/// next value shows nothing.
	/// </summary>
	private void setProperty(Transform tProperty, int value, int nextValue) {
		int plus = 0;
		if(nextValue > value) {
			plus = nextValue - value;			
		}
		tProperty.Find("Value").GetComponent<Text>().text = NumberUtils.format(value);
		tProperty.Find("Plus").GetComponent<Text>().text = (plus > 0)? "+" + NumberUtils.format(plus) : string.Empty;
		tProperty.gameObject.SetActive(true);
	}
	private void setBoostProperty(BoostBonusEnum bonusType, float value, float nextValue) {
		Transform tBoost = this.tLeftProperties.Find("Boost");
		float plus = 0;
		if(nextValue > value) {
			plus = nextValue - value;			
		}
		string symbol = string.Empty;
		string spriteName = string.Empty;
		switch(bonusType) {
		case BoostBonusEnum.DURATION:
			spriteName = "clock";
			symbol = NumberUtils.s;
			break;
		case BoostBonusEnum.DAMAGE:
			spriteName = "power";
			break;
		case BoostBonusEnum.HEALING:
			spriteName = "heal";
			break;
		}
		tBoost.Find("Label").GetComponent<Text>().text = Language.get("laboratory." + bonusType.ToString().ToLower());
		tBoost.Find("Icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("Icons/" + spriteName);
		// Whole values print with no decimals and fractional ones with one: 3 shows "3", 2.5 shows
		// "2.5".
		tBoost.Find("Value").GetComponent<Text>().text = NumberUtils.format(value, (value == (int)value)? 0 : 1) + symbol;
		tBoost.Find("Plus").GetComponent<Text>().text = (plus > 0)? "+" + NumberUtils.format(plus, (plus == (int)plus)? 0 : 1) : string.Empty;
		tBoost.gameObject.SetActive(true);
		this.tLeftProperties.Find("BoostOther").gameObject.SetActive(false);
	}
	private void setOtherBoostProperty(int seconds) {
		Transform tBoost = this.tLeftProperties.Find("BoostOther");
		tBoost.Find("Label").GetComponent<Text>().text = Language.get("laboratory.duration");
		tBoost.Find("Icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("Icons/clock");
		tBoost.Find("Value").GetComponent<Text>().text = NumberUtils.format(seconds) + NumberUtils.s;
		tBoost.Find("Plus").gameObject.SetActive(false);
		tBoost.gameObject.SetActive(true);
	}

	private void onBuildTechnology() {
		this.onBuildTechnology(_cfgId);
	}
	private void onBuildTechnology(int cfgId) {
		// Uses the result of the last click rather than checking the requirements again.
		if(this.requirementsNeeded) {
			checkRequirementsAnim();
			return;
		}
		Response response = laboratory.startUpgrade(cfgId);
		// On success the panel closes to the region; on failure the response is handed to parse
		// together with this overload.
		if(response.result) {
			this.close(true);
		} else {
			response.parse(this.onBuildTechnology);
		}
	}

	private void checkRequirementsAnim () {
		// While the pulse is still running, further presses are ignored; its callback restores the
		// structure icon colour to white.
		if(this.requirementAnim == null || !this.requirementAnim.isActive()) {
			Transform tRequirements = this.tRight.Find("Upgrade/Requirements");
			tRequirements.Find("Requirement/Structure").GetComponent<Image>().color = UIColor.LIGHT_RED;
			this.requirementAnim = AnimationManager.addScaleUpDown(tRequirements.gameObject, 0.15f, 1, 1.13f);
			this.requirementAnim.setCallBack(this.endRequirementAnim);
		}
	}
	private void endRequirementAnim () {
		Transform tRequirement = this.tRight.Find("Upgrade/Requirements/Requirement");
		tRequirement.Find("Structure").GetComponent<Image>().color = UIColor.WHITE;
	}

	public override void close (bool closeToRegion) {
		// Finishes the claw pulse and drops the reference so the next updateTechnologies doesn't
		// finish it again.
		if(this.fadeAnimation != null) {
			this.fadeAnimation.finish();
			this.fadeAnimation = null;
		}
		base.close(closeToRegion);
	}

	private void onCancelUpgrade() {
		MiniModal.instance.openCancel(this.laboratory.getWorking());
	}

	// each A row has 9 elements with a empty space, and B row with 8 elements
	private bool firstRow(int index) {
		return index == 0 || index == 1 || index == 5 || index == 7 || index == 8 || index == 10 || index == 12;
	}

	/// <summary>
	/// open() may already have shown the running research; this click then replaces it with the
	/// requested technology.
	/// </summary>
	public void openTech(int cfgId) {
		this.open();
		if(!this.canOpen) {
			return;
		}
		this.click(cfgId, true);
	}
}
