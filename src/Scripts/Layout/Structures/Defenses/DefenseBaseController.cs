/*
 * Drives a modal panel that shows details of a defense structure: the selected defense when one
 * exists, otherwise the config found by _cfgId. open() sets up the panel once through _init(),
 * stops early on the region's building side or when canOpenBase refuses, sets the title through
 * the subclass, runs the base open, then sets tabs and images from the current and shield levels.
 * Subclasses supply openTab and setInnerTitle and may override setImages and canOpenBase. The
 * shared helpers fill detail rows and pulse the requirements block, and the sprite atlas is loaded
 * once and cached.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public abstract class DefenseBaseController : LazyModalBaseController
{
    protected int _cfgId;
    protected bool isUpgrading;
    /// <summary>
    /// False until open() finishes every step, and reset at the start of each call, so any early
    /// return leaves it false.
    /// </summary>
    protected bool allOk;        
    protected bool requirementsNeeded = true;

    protected CfgDefense cfgDefense;
    protected Transform tActions;

    protected UIAnimation requirementAnim;

    private Transform tSlot, tTowerSlot;

    private SpriteAtlas defenseDetailsAtlas;

    public override void open()
    {
		_init();
        // Both flags are cleared before any early return. Nothing in this class sets canOpen back
        // to true, so the check after base.open() relies on the base class.
        canOpen = allOk = false;
        
        if (RegionController.instance.isBuildingSide)
        {
            return;
        }

        setStructure(RegionController.instance.getDefenseSelected());
        
        // Must be set before canOpenBase, setTabs and setImages, which all read cfgDefense.
        cfgDefense = getCfgDefense();
        string code = cfgDefense.getCode();

        if (!canOpenBase())
        {
            return;
        }
        
        setInnerTitle(code);

        base.open();
        if (!canOpen)
        {
            return;
        }

        if (defense != null)
        {
            isUpgrading = defense.isUpgrading();
        }

        // With no defense the level is 0, so an unbuilt defense shows the build tab whenever the
        // config's max level is above 0.
        setTabs(getCurrentLevel());
        setImages(code, getCurrentLevel(), getShieldLevel());

        allOk = true;
    }

    public CfgDefense getCfgDefense()
    {
        // Falls back to the config looked up by _cfgId when no defense instance exists.
        return defense != null ? defense.getCfg() : Game.instance.getCfgDefense(_cfgId);
    }

    protected int getCurrentLevel()
    {
        return defense == null ? 0 : defense.getLevel();
    }

    protected int getShieldLevel()
    {
        return defense == null ? 0 : defense.getShieldLevel();
    }

    //SHARED FUNCTIONS
    public static SpriteAtlas getAtlas()
    {
        // Goes through the registered controller instance so every caller shares one cached atlas.
        return Game.getController<DefenseBaseController>().calcAtlas();
    }

    private SpriteAtlas calcAtlas()
    {
        if (defenseDetailsAtlas == null)
        {
            defenseDetailsAtlas = Resources.Load<SpriteAtlas>("Defenses/DefensesDetailsAtlas");
        }
        return defenseDetailsAtlas;
    }

    protected override bool init()
    {
        // setImages reads the defenseDetailsAtlas field directly, so the atlas has to be loaded
        // here first.
        calcAtlas();
        
        Transform tTabs = tPanel.Find("Tabs/Tabs");

        ((Text) tTabs.Find("Details").GetComponent(typeof(Text))).text = Language.get("defense.details.tab.info");
        ((Text) tTabs.Find("Shield").GetComponent(typeof(Text))).text = Language.get("defense.details.tab.shield");
        
        tActions = tPanel.Find("Actions");
        ((Text) tActions.Find("Requirements/Label").GetComponent(typeof(Text))).text = Language.get("defense.details.require");
        
        tSlot = tPanel.Find("Right/Wrapper/Slot");
        tTowerSlot = tPanel.Find("Right/Wrapper/Tower Slot");

        // openTab is passed as the callback for the tab headers.
        setTabs(tTabs, openTab);
        return true;
    }

    protected abstract void openTab(Transform tTabHeader);

    protected abstract void setInnerTitle(string code);

    protected virtual void setImages(string code, int currentLevel, int shieldCurrentLevel)
    {
        Image iDefense = (Image)tPanel.Find("Right/Wrapper/Defense").GetComponent(typeof(Image));
        iDefense.sprite = General.getSprite(defenseDetailsAtlas, code);
        iDefense.SetNativeSize();

        // Both slots are hidden first so that only the one chosen by getSlot appears, and configs
        // without a slot show neither.
        tSlot.gameObject.SetActive(false);
        tTowerSlot.gameObject.SetActive(false);

        if (!cfgDefense.hasSlot())
        {
            return;
        }

        Transform tCurrentSlot = getSlot();
        tCurrentSlot.gameObject.SetActive(true);

        Image iLevel = (Image)tCurrentSlot.Find("Level").GetComponent(typeof(Image));

        // currentLevel is above 0 only when defense is non-null, since getCurrentLevel returns 0
        // otherwise, so defense is safe to use here and in the shield branch.
        if (currentLevel > 0)
        {
            iLevel.gameObject.SetActive(true);

            iLevel.sprite = defense.getLevelSprite(Region.instance.getHQLevel());
            iLevel.SetNativeSize();
        }
        else
        {
            iLevel.gameObject.SetActive(false);
        }

        Image iShield = (Image)tCurrentSlot.Find("Shield Light").GetComponent(typeof(Image));

        if (shieldCurrentLevel > 0)
        {
            iShield.gameObject.SetActive(true);

            iShield.color = defense.getShieldColor();
            // The shield sprite is looked up as "shield-" followed by the defense code.
            iShield.sprite = General.getSprite(defenseDetailsAtlas, "shield-" + code);
            iShield.SetNativeSize();
        }
        else
        {
            iShield.gameObject.SetActive(false);
        }
    }

    private void setTabs(int currentLevel)
    {
        GameObject goTabs = tPanel.Find("Tabs/Tabs").gameObject;
        Transform tUpgradeBuildTab = tPanel.Find("Tabs/Tabs/Upgrade");
        Transform tShieldTab = tPanel.Find("Tabs/Tabs/Shield");

        // Starts at 1 for the Details tab, which always shows. For example, at max level with no
        // shield tab, count stays 1 and the whole tab strip is hidden.
        int count = 1;
        
        if(currentLevel < cfgDefense.getMaxLevel())
        {
            tUpgradeBuildTab.gameObject.SetActive(true);
            count++;

            // The key ends in "build" when no defense exists yet and in "upgrade" otherwise.
            string tabTextKey = "defense.details.tab." + (defense == null ? "build" : "upgrade");
            ((Text) tUpgradeBuildTab.GetComponent(typeof(Text))).text = Language.get(tabTextKey);
        }
        else
        {
            tUpgradeBuildTab.gameObject.SetActive(false);
        }

        if(hasShieldTab())
        {
            tShieldTab.gameObject.SetActive(true);
            count++;   
        }
        else
        {
            tShieldTab.gameObject.SetActive(false);
        }

        goTabs.SetActive(count > 1);
    }
    
    protected void checkRequirementsAnim()
    {
        // Does not restart while the pulse is still running. The light red tint is reset to white
        // by endRequirementAnim when the animation ends.
        if (requirementAnim == null || !requirementAnim.isActive())
        {
            Transform tRequirements = tActions.Find("Requirements");

            Image iRequirement = (Image) tRequirements.Find("Requirement/Structure").GetComponent(typeof(Image));
            iRequirement.color = UIColor.LIGHT_RED;

            requirementAnim = AnimationManager.addScaleUpDown(tRequirements.gameObject, 0.15f, 1, 1.13f);
            requirementAnim.setCallBack(endRequirementAnim);
        }
    }

    protected void endRequirementAnim()
    {
        Transform tRequirements = tActions.Find("Requirements/Requirement");

        Image iRequirement = (Image)tRequirements.Find("Structure").GetComponent(typeof(Image));
        iRequirement.color = UIColor.WHITE;
    }

    protected bool hasShieldTab()
    {
        // Requires a config with a slot and an existing defense above level 0.
        return cfgDefense.hasSlot() && defense != null && defense.getLevel() > 0;
    }

    protected Transform getSlot()
    {
        // Config id 10 uses the tower slot; every other id uses the regular slot.
        return cfgDefense.getId() == 10 ? tTowerSlot : tSlot;
    }

    protected void setDetailsRow(Transform detailsRow, string labelKey, int value, int plus)
    {
        // A plus of 0 or less becomes an empty string, which hides the Plus label in the overload
        // below.
        setDetailsRow(detailsRow, labelKey, NumberUtils.format(value), plus > 0 ? NumberUtils.format(plus) : string.Empty);
    }

    protected void setDetailsRow(Transform detailsRow, string labelKey, string value, string plus)
    {
        // The "+" sign is added here, so callers pass only the formatted number.
        if(plus != string.Empty)
        {
            ((Text)detailsRow.Find("Plus").GetComponent(typeof(Text))).text = "+" + plus;
            detailsRow.Find("Plus").gameObject.SetActive(true);
        }
        else
        {
            detailsRow.Find("Plus").gameObject.SetActive(false);
        }

        setDetailsRow(detailsRow, labelKey, value);
    }

    /// <summary>
    /// The label key gets the "defense.details." prefix, and the row is always made visible.
    /// </summary>
    protected void setDetailsRow(Transform detailsRow, string labelKey, string value)
    {
        ((Text)detailsRow.Find("Label").GetComponent(typeof(Text))).text = Language.get("defense.details." + labelKey);
        ((Text)detailsRow.Find("Value").GetComponent(typeof(Text))).text = value;

        detailsRow.gameObject.SetActive(true);
    }

    protected void setDetailsRow(Transform detailsRow, bool active)
    {
        detailsRow.gameObject.SetActive(active);
    }

    /// <summary>
    /// Subclasses override this to stop open() before the title is set and before the base open
    /// runs.
    /// </summary>
    protected virtual bool canOpenBase()
    {
        return true;
    }
}
