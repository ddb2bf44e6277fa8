/*
 * Drives the detail panel for one defense structure, with a Details tab, an Upgrade tab and a link
 * to the shield panel. open resets its flags and picks a tab. openTab fills that tab through
 * setDetailsRows, then showActions picks one of three action views: the build or upgrade button,
 * the cancel view while upgrading, or a headquarters requirement prompt. run checks the selected
 * defense each call and, when an upgrade it was tracking ends, reselects the structure and reopens
 * the same tab. init caches the tab transforms and wires the buttons that the other methods rely
 * on.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class DefenseController : DefenseBaseController
{
    /// <summary>
    /// Content roots of the two tabs, looked up once in init and reused by every fill and tooltip
    /// call.
    /// </summary>
    private Transform tDetails;
    private Transform tUpgrade;
    private bool _detailsLoaded = false;
    private bool _upgradeLoaded = false;
    /// <summary>
    /// Remembers which tab was last shown, so upgradeDetails can reopen the same tab after an
    /// upgrade finishes.
    /// </summary>
    private bool inDetails = true;

	/// <summary>
	/// The parameterless open always starts on the Details tab.
	/// </summary>
	public override void open(){
        this.open(true);
	}
    public void open(bool isDetails)
    {
        base.open();
        // Leaves the panel untouched when the base open cleared canOpen or allOk.
        if (!canOpen)
        {
            return;
        }
        if (!allOk)
        {
            return;
        }
        _detailsLoaded = false;
        _upgradeLoaded = false;
        openTab(isDetails);
    }

    //////////////////// TABS /////////////////////////
    protected override void openTab(Transform tTabHeader)
    {
        // Tab headers are told apart by position: the first is Details, the second is Upgrade, and
        // any later header opens the shield panel.
        switch (tTabHeader.GetSiblingIndex())
        {
            case 0:
                openTab(true);
                break;
            case 1:
                openTab(false);
                break;
            default:
                onShieldTab();
                break;
        }
    }
    public void openTab(bool isDetails)
    {
        Transform tTab;
        // Upgrade is only allowed below the maximum level, because openUpgrade reads the next
        // level's data. For example, at level 10 with a maximum of 10, Details is shown even when
        // isDetails is false.
        inDetails = isDetails || getCurrentLevel() >= this.cfgDefense.getMaxLevel();
        if (!inDetails)
        {
            openUpgrade();
            tTab = tPanel.Find("Tabs/Tabs/Upgrade");
        }
        else
        {
            openDetails();
            tTab = tPanel.Find("Tabs/Tabs/Details");
        }
        // Runs after the content is filled, because the action bar depends on the same current
        // level and upgrade state.
        showActions();
        General.openTab(tTab);
    }

    /// <summary>
    /// Opens the panel for a given defense config. The current region selection is cleared first
    /// and the id is stored before open runs.
    /// </summary>
    public void openDetails(int cfgId)
    {
        RegionController.instance.setStructureUnselected();
        this._cfgId = cfgId;
        this.open();
    }

    protected override void setInnerTitle(string code)
    {
        this.setTitle("defense." + code + ".name");
    }

    protected override bool init()
    {
		// section is assigned before base.init, so the base setup runs with the defense section
		// already set.
		section = SectionEnum.DEFENSE_DETAILS;
		base.init();
        tPanel.Find("Tabs/Tabs/Details").GetComponent<Text>().text = Language.get("defense.details.tab.info");
        tPanel.Find("Tabs/Tabs/Shield").GetComponent<Text>().text = Language.get("defense.details.tab.shield");

        tDetails = tPanel.Find("Tabs/Contents/Details");
        tUpgrade = tPanel.Find("Tabs/Contents/Upgrade");
        tDetails.Find("Details/Amp Bonus/Label").GetComponent<Text>().text = Language.get("defense.details.ampBonus");
        tUpgrade.Find("Details/Experience/Label").GetComponent<Text>().text = Language.get("defense.details.experience");
        tUpgrade.Find("Details/Time/Label").GetComponent<Text>().text = Language.get("defense.details.constructionTime");

        tActions.Find("Upgrading/Cancel/Text").GetComponent<Text>().text = Language.get("defense.details.button.cancel");
        // Both tabs have their own power Info button: Details shows the current level's power and
        // Upgrade shows the next level's.
        this.setListener(tActions.Find("Upgrade/Price/Button"), onUpgrade);
        this.setListener(tActions.Find("Upgrading/Cancel"), onCancelUpgrade);
        this.setListener(tActions.Find("Requirements/Requirement/Structure"), onRequirement);
        this.setListener(tDetails.Find("Details/Power/Info"), onPowerInfo);
        this.setListener(tUpgrade.Find("Details/Power/Info"), onNextPowerInfo);

        return true;
    }

    private void openDetails()
    {
        if (!_detailsLoaded)
        {
            _detailsLoaded = true;
        }
        this.setDetailsRows(this.tDetails, getCurrentLevel(), false);
        setAMPBonus();
        Text tText = tDetails.Find("Text Section/Text").GetComponent<Text>();
        // The localized description receives a newline as its single argument.
        tText.text = Language.get("defense." + cfgDefense.getCode() + ".description", new string[] { Environment.NewLine });
	}

    /// <summary>
    /// Shows the amp bonus row only when the defense's power multiplier is above 1. Most defenses
    /// show a percentage; for example, a bonus of 1.25 gives "+25%". Id 7 instead shows an absolute
    /// value: with a bonus of 1.5 and a level decimal value of 4, it shows "+2", rounded to two
    /// places.
    /// </summary>
    private void setAMPBonus()
    {
        if (defense != null)
        {
            int _levelPower = cfgDefense.getUIPower(getCurrentLevel());
            float _powerBonus = defense.getPowerBonus();

            // Id 8 gets the percentage even when its UI power is zero.
            if ((_powerBonus > 1) && (_levelPower > 0 || cfgDefense.getId() == 8)) {
                tDetails.Find("Details/Amp Bonus").gameObject.SetActive(true);
                tDetails.Find("Details/Amp Bonus/Plus").GetComponent<Text>().text = "+" + Mathf.RoundToInt((_powerBonus - 1) * 100) + "%";
                return;
            }

            if ((_powerBonus > 1) && cfgDefense.getId() == 7) {
                float _levelDbl = (float)defense.getLevelInfo().getDecimalValue();
                tDetails.Find("Details/Amp Bonus").gameObject.SetActive(true);
                tDetails.Find("Details/Amp Bonus/Plus").GetComponent<Text>().text = "+" + NumberUtils.round(((_powerBonus - 1) * _levelDbl), 2);
                return;
            }
        }

        // Reached when there is no placed defense or no branch applied, so the row is hidden.
        tDetails.Find("Details/Amp Bonus").gameObject.SetActive(false);
    }

    private void openUpgrade()
    {
        if (!_upgradeLoaded)
        {
            _upgradeLoaded = true;
        }
        int _currentLevel = getCurrentLevel();
        this.setDetailsRows(this.tUpgrade, _currentLevel, true);
        // The price and construction time come from the next level; the experience shown is the
        // one granted by that price.
        CfgLevelInfo _cfgLevelInfo = cfgDefense.getLevelInfo(_currentLevel + 1);

        GameResources _gameResources = _cfgLevelInfo.getPrice();
        tUpgrade.Find("Details/Experience/Value").GetComponent<Text>().text = NumberUtils.format(_gameResources.getExperiencePoints());
        tUpgrade.Find("Details/Time/Value").GetComponent<Text>().text = NumberUtils.secondsToTime(_cfgLevelInfo.getConstructionSeconds());
    }

    private void showActions()
    {
        bool showUpgradeResource = false;
        bool showUpgradeButton = false;
        bool showRequirement = false;

        // At maximum level there is nothing left to build or upgrade, so the whole action bar is
        // hidden.
        if (getCurrentLevel() >= this.cfgDefense.getMaxLevel()) {
            tActions.gameObject.SetActive(false);
            return;
        }
        
        tActions.gameObject.SetActive(true);
        Transform tUpgrade = tActions.Find("Upgrade");
        GameObject goUpgrade = tUpgrade.gameObject;
        GameObject goUpgrading = tActions.Find("Upgrading").gameObject;
        GameObject goRequir = tActions.Find("Requirements").gameObject;

        if (defense != null && defense.isUpgrading())
        {
            showUpgradeResource = true;
        }
        else
        {
            showUpgradeButton = true;
            int currentLevel = getCurrentLevel();
            CfgLevelInfo nextLevel = this.cfgDefense.getLevelInfo(currentLevel + 1);
            Transform tPrice = tUpgrade.Find("Price");

            new PriceUtils(nextLevel.getPrice()).setPrice(tPrice, Region.instance.getResources());

            // Counts the structures of this config that would exist after the action: one is added
            // when building a new one at level 0. For example, two existing ones plus a new build
            // gives 3, which is checked against the level 1 requirements.
            int numDefense = (currentLevel == 0 ? 1 : 0) + Region.instance.countCfgStructure(this.cfgDefense);
            Transform tButton = tPrice.Find("Button");
            Text tTextButton = tPrice.Find("Button/Text").GetComponent<Text>();
            string codeUpDefFull = "defense.details.button." + ((currentLevel == 0) ? "build" : "upgrade");
            tTextButton.text = Language.get(codeUpDefFull);

            // The result is stored in requirementsNeeded, so onUpgrade plays the requirement
            // animation instead of paying. The button is greyed out while the requirement is
            // unmet.
            if (this.cfgDefense.isFulfilled(numDefense, currentLevel + 1))
            {
                this.requirementsNeeded = false;
                tButton.GetComponent<Image>().material = null;
            }
            else
            {
                this.requirementsNeeded = true;
                tButton.GetComponent<Image>().material = General.grayScale;
                // Only the required building level is shown, taken from the requirement entry for
                // this count and the next level.
                int headquartersLevel = this.cfgDefense.getLevelRequirements(numDefense, currentLevel + 1).getBuildingLevel();
                goRequir.transform.Find("Requirement/Structure").gameObject.SetActive(true);
                goRequir.transform.Find("Requirement/Level/Text").GetComponent<Text>().text = headquartersLevel.ToString();
                showRequirement = true;
            }
        }
        goUpgrade.SetActive(showUpgradeButton);
        goUpgrading.SetActive(showUpgradeResource);
        // When the requirement prompt is visible, the upgrade group moves 100 units left to make
        // room; otherwise it is reset to the origin.
        if (showRequirement)
        {
            tUpgrade.GetComponent<RectTransform>().anchoredPosition = new Vector3(-100, 0);
            goRequir.SetActive(true);

        }
        else
        {
            tUpgrade.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            goRequir.SetActive(false);
        }
    }

	public override void run(){
        if (defense == null)
            return;
        // isUpgrading tracks what the panel last showed. When the structure stops upgrading, the
        // flag is cleared once, the panel is refilled and the title is updated, so this branch
        // runs only on that transition.
        if (isUpgrading)
        {
            if (defense.isUpgrading())
            {
                updateTitle(false);
            }
            else
            {
                isUpgrading = false;
                upgradeDetails();
                updateTitle(true);
            }
        }
	}

    private void upgradeDetails()
    {
        RegionController.instance.setStructureSelected(defense, true);
        this.open(inDetails);
    }

    /// <summary>
    /// Builds a new structure from _cfgId when no defense is selected, and otherwise checks and
    /// pays for the upgrade. On success the panel closes; on failure the response is parsed, with
    /// onUpgrade passed along as the callback.
    /// </summary>
    private void onUpgrade()
    {
        if (this.requirementsNeeded)
        {
            checkRequirementsAnim();
            return;
        }
        Response resp;
        if (defense == null)
        {
            resp = Region.instance.addStructure(this._cfgId, false);
        }
        else
        {
            resp = BaseStructure.checkAndPay(Region.instance, defense, true);
        }
        if (resp.result)
        {
            this.close(true);
        }
        else
        {
            resp.parse(this.onUpgrade);
        }
    }

    private void onCancelUpgrade()
    {
        MiniModal.instance.openCancel(this.defense);
    }

    /// <summary>
    /// Moves the selection to the headquarters and opens the building panel on the same GameObject.
    /// This overwrites _cfgId with the headquarters config id.
    /// </summary>
    private void onRequirement()
    {
        RegionController.instance.onChangeSide();
        _cfgId = CfgBuilding.FK_BUILDING_HQ;
        Building headquarters = Region.instance.getBuilding(_cfgId);
        RegionController.instance.setStructureSelected(headquarters, true);
        this.GetComponent<BuildingController>().open();
    }

    /// <summary>
    /// The shield tab is a separate controller, so this panel closes before the ShieldController on
    /// the same GameObject opens.
    /// </summary>
    private void onShieldTab()
    {
        this.close(false);
        this.GetComponent<ShieldController>().open();
    }

    /// <summary>
    /// Fills the stat rows of one tab. With showDif true (Upgrade tab), each row also gets the
    /// change to the next level, and the method stops before the target rows. With showDif false
    /// (Details tab), it also fills Target Type and Main Target.
    /// </summary>
    protected void setDetailsRows(Transform tabContent, int currentLevel, bool showDif)
    {
        int value = 0;
        int dif = 0;
        int cfgDefenseId = this.cfgDefense.getId();

        // Ids 12 and 13 have no armor row.
        if ((cfgDefenseId == 12) || (cfgDefenseId == 13))
        {
            setDetailsRow(tabContent.Find("Details/Armor"), false);
        }
        else
        {
            value = this.cfgDefense.getArmor(currentLevel);
            dif = showDif ? this.cfgDefense.getArmor(currentLevel + 1) - value : 0;
            setDetailsRow(tabContent.Find("Details/Armor"), "armor", value, dif);
        }

        // Distance and the power Info button start hidden; the branches below turn on only what
        // applies to each config.
        tabContent.Find("Details/Distance").gameObject.SetActive(false);
        tabContent.Find("Details/Power/Info").gameObject.SetActive(false);
        if (cfgDefenseId == 1)
        {
            setDetailsRow(tabContent.Find("Details/Power"), false);
        }
        else if (cfgDefenseId == 5)
        {
            // Id 5 shows a decimal as a percentage: values of 0.15 and then 0.2 give "15%" with a
            // change of "5".
            value = Mathf.RoundToInt(100f * this.getFloatValue(this.cfgDefense, currentLevel));
            string difStr = (showDif) ? NumberUtils.format(Mathf.RoundToInt(100f * this.getFloatValue(this.cfgDefense, currentLevel + 1)) - value) : string.Empty;
            setDetailsRow(tabContent.Find("Details/Power"), "powerBonus", value + "%", difStr);
        }
        else if (cfgDefenseId == 8)
        {
            // Id 8 shows a time in seconds, with the change rounded to two decimals.
            float castTime = this.getFloatValue(this.cfgDefense, currentLevel);
            string difStr = showDif ? NumberUtils.round(this.getFloatValue(this.cfgDefense, currentLevel + 1) - castTime, 2).ToString() : string.Empty;
            string timeStr = Language.get("date.abbreviation.second");
            setDetailsRow(tabContent.Find("Details/Power"), "effect", castTime + timeStr, difStr);
        }
        else if (cfgDefenseId == 7)
        {
            // Id 7 shows its value as extra distance instead of power.
            tabContent.Find("Details/Power").gameObject.SetActive(false);
            float extraDistance = this.getFloatValue(this.cfgDefense, currentLevel);
            string difStr = showDif ? NumberUtils.round(this.getFloatValue(this.cfgDefense, currentLevel + 1) - extraDistance, 2).ToString() : string.Empty;
            setDetailsRow(tabContent.Find("Details/Distance"), "distance", extraDistance + string.Empty, difStr);
        }
        else
        {
            value = this.cfgDefense.getUIPower(currentLevel);
            dif = showDif ? this.cfgDefense.getUIPower(currentLevel + 1) - value : 0;
            setDetailsRow(tabContent.Find("Details/Power"), "power", value, dif);
            // The Info button appears only when there is power now or gained at the next level.
            if ((cfgDefenseId != 12 && cfgDefenseId != 13) && (value > 0 || dif > 0))
            {
                tabContent.Find("Details/Power/Info").gameObject.SetActive(true);
            }
        }

        // The Upgrade tab skips the target rows.
        if (showDif)
        {
            return;
        }

        if ((cfgDefenseId == 1 || cfgDefenseId == 5))
        {
            setDetailsRow(tabContent.Find("Details/Target Type"), false);
        }
        else
        {
            // Defaults to single target; ids 4, 7, 8, 9 and 10 are area, and ids 12 and 13 are
            // explosion.
            string targetType = "single";
            switch (cfgDefenseId)
            {
                case 4:
                case 7:
                case 8:
                case 9:
                case 10:
                    targetType = "area";
                    break;
                case 12:
                case 13:
                    targetType = "explosion";
                    break;
            }
            setDetailsRow(tabContent.Find("Details/Target Type"), "targetType", Language.get("defense.details.targetType." + targetType));
        }
        // Hides the Main Target row when the config has no favorite ship.
        CfgShip favoriteTarget = this.cfgDefense.getFavoriteTarget();
        if (favoriteTarget == null)
        {
            setDetailsRow(tabContent.Find("Details/Main Target"), false);
        }
        else
        {
            setDetailsRow(tabContent.Find("Details/Main Target"), "favorite", favoriteTarget.getName());
        }
    }

    private void onPowerInfo()
    {
        // Returns early when getCfgDefense yields null. The tooltip itself reads the cfgDefense
        // field.
        CfgDefense cfgDefense = this.getCfgDefense();
        if (cfgDefense == null)
        {
            return;
        }
        this.showPowerTooltip(tDetails, getCurrentLevel());
    }

    private void onNextPowerInfo() {
        CfgDefense cfgDefense = this.getCfgDefense();
        if (cfgDefense == null)
        {
            return;
        }
        // The Upgrade tab's tooltip describes the next level.
        this.showPowerTooltip(tUpgrade, getCurrentLevel() + 1);
    }

    private void showPowerTooltip(Transform tDetailsTab, int level)
    {
        Tooltip.instance.openPowerTooltip(tDetailsTab.Find("Details/Power/Info"), cfgDefense.getUIPower(level), cfgDefense.getPower(level), cfgDefense.getShotQuantity());
    }

    /// <summary>
    /// Level 0 returns 0 without looking up any level data; other levels return the config's
    /// decimal value for that level, cast to float.
    /// </summary>
    private float getFloatValue(CfgDefense cfgDefense, int level)
    {
        if (level == 0)
        {
            return 0;
        }
        return (float)this.cfgDefense.getLevelInfo(level).getDecimalValue();
    }
}
