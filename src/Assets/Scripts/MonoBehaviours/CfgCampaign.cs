/*
 * Holds one campaign's configuration: its ids, a type, the building or defense config it points
 * to, and an ordered list of steps. The constructor presets the building id for the marketplace,
 * laboratory and units-storage types. Other building-based campaigns need setBuildingCfgId, and
 * defense campaigns need setDefenseCfgId, before setBadge runs, because setBadge looks those ids
 * up in the game config to pick and size the badge sprite. For medal campaigns, addStep reads each
 * step's value as a league id, so leagues must be loaded before steps are added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CfgCampaign
{
    private int id;
    private int referenceId;
    private string code;
    private CampaignTypeEnum type;
    private int buildingCfgId;
    private int defenseCfgId;
    /// <summary>
    /// Steps are kept in the order they were added and read back 1-based through getStep.
    /// </summary>
    private List<CfgCampaignStep> steps = new List<CfgCampaignStep>();

    public CfgCampaign(int id, string code, CampaignTypeEnum type)
    {
        this.id = id;
        this.code = code;
        this.type = type;

        if (this.type == CampaignTypeEnum.TRADE_CREDITS)
        {
            this.buildingCfgId = (int)BuildingEnum.MARKETPLACE;
        }
        else if (type == CampaignTypeEnum.TECH_UPGRADES)
        {
            this.buildingCfgId = (int)BuildingEnum.LABORATORY;
        }
        else if (type == CampaignTypeEnum.UNITS_STORAGE)
        {
            this.buildingCfgId = (int)BuildingEnum.UNITS_STORAGE;
        }
    }

    public void addStep(CfgCampaignStep step)
    {
        // The step's medal target is copied from the league, so a later change to that league does
        // not reach steps already added.
        if (type == CampaignTypeEnum.MEDALS)
        {
            CfgLeague cfgLeague = Game.instance.getCfgLeague(step.getValue());
            step.setMedals(cfgLeague.getMedalsRequired());
        }
        this.steps.Add(step);
    }

    public void setBuildingCfgId(int cfgId) { this.buildingCfgId = cfgId; }
    public void setDefenseCfgId(int cfgId) { this.defenseCfgId = cfgId; }
    public void setReferenceId(int referenceId) { this.referenceId = referenceId; }
    public int getId() { return this.id; }
    public string getCode() { return this.code; }
    public int getBuildingCfgId() { return this.buildingCfgId; }
    public int getDefenseCfgId() { return this.defenseCfgId; }
    public int getReferenceId() { return this.referenceId; }
    public CampaignTypeEnum getType() { return this.type; }
    public int getStepsCount() { return this.steps.Count; }
    /// <summary>
    /// Step numbers start at 1, so getStep(1) is the first step added; 0 or a number above
    /// getStepsCount throws from the list indexer.
    /// </summary>
    public CfgCampaignStep getStep(int step) { return this.steps[step - 1]; }

    public void setBadge(Transform tBadge)
    {
        Image iconImage = tBadge.GetComponent<Image>();
        // Default path built from the campaign code. Only types with no case below use it;
        // MOTHERSHIP_TRAIN replaces it with a fixed path.
        string path = "Campaign/Badges/" + this.code;
        switch (this.type)
        {
            case CampaignTypeEnum.MEDALS:
                iconImage.sprite = Resources.Load<Sprite>("Icons/Leagues/ldiamo");
                iconImage.SetNativeSize();
                iconImage.transform.localPosition = Vector3.zero;
                iconImage.transform.localScale = new Vector3(0.85f, 0.85f, 1f);
                // Each case that returns sets its own sprite and transform and skips the shared
                // loading at the end.
                return;

            case CampaignTypeEnum.MOTHERSHIP_TRAIN:
                path = "Campaign/Badges/cmsxp";
                break;

            case CampaignTypeEnum.TRADE_CREDITS:
            case CampaignTypeEnum.UNITS_STORAGE:
            case CampaignTypeEnum.TECH_UPGRADES:
            case CampaignTypeEnum.BUILDING:
                CfgBuilding cfgBuilding = Game.instance.getCfgBuilding(this.buildingCfgId);
                iconImage.sprite = General.getSprite(RegionController.getBuildingAtlas(), cfgBuilding.getCode());
                iconImage.SetNativeSize();

                Vector3 scale = cfgBuilding.getScale(0.35f);
                // Shifts the badge sideways from its current position instead of resetting it, so
                // the result depends on where the transform starts.
                iconImage.transform.localPosition += new Vector3(cfgBuilding.getShadowAdjustment(scale.x), 0f, 0f);
                iconImage.transform.localScale = scale;
                return;

            case CampaignTypeEnum.DEFENSE:
                CfgDefense cfgDefense = Game.instance.getCfgDefense(this.defenseCfgId);
                iconImage.sprite = General.getSprite(DefenseBaseController.getAtlas(), cfgDefense.getCode());
                iconImage.SetNativeSize();
                iconImage.transform.localScale = new Vector3(0.4f, 0.4f, 1f);
                return;
        }

        // Reached only for MOTHERSHIP_TRAIN and types without a case. A missing resource falls
        // back to the generic badge, and position and scale go back to defaults.
        iconImage.sprite = Resources.Load<Sprite>(path);
        if (iconImage.sprite == null)
        {
            iconImage.sprite = Resources.Load<Sprite>("Campaign/Badges/generic");
        }
        iconImage.SetNativeSize();
        iconImage.transform.localPosition = Vector3.zero;
        iconImage.transform.localScale = new Vector3(1f, 1f, 1f);
    }
}
