/*
 * Checks whether a region meets a minimum experience level and a minimum building level, and
 * builds the localized message for the first one that is not met.
 */
using System;
using UnityEngine;

public class CfgLevelRequirements
{
    private int xpLevel;
    private int buildingLevel;

    public CfgLevelRequirements(int xpLevel, int buildingLevel)
    {
        this.xpLevel = xpLevel;
        this.buildingLevel = buildingLevel;
    }

    public int getXpLevel() { return this.xpLevel; }

    public int getBuildingLevel() { return this.buildingLevel; }

    /// <summary>
    /// Both minimums are inclusive, so experience 5 with building level 3 meets a requirement of 5
    /// and 3.
    /// </summary>
    public bool isFulfilled(int buildingCfgId, IBaseRegion region)
    {
        int xpLevel = region.getExperienceLevel();
        int thisBuildingLevel = region.getBuildingLevel(buildingCfgId);
        return xpLevel >= this.xpLevel && thisBuildingLevel >= this.buildingLevel;
    }

    public bool isFulfilled(int buildingCfgId) { return isFulfilled(buildingCfgId, Region.instance); }

    /// <summary>
    /// Unlike isFulfilled, this reads Region.instance and the level of hqCfgId. Experience is
    /// reported before building level, and null means both are met. A required level above
    /// Game.MAX_HQ_LEVEL gives the coming-soon text instead of a level that cannot be reached.
    /// </summary>
    public string getString(int hqCfgId)
    {
        int xpLevel = Region.instance.getExperienceLevel();
        if (xpLevel < this.xpLevel)
            return Language.get("requirement.missing.xp", new string[] { this.xpLevel.ToString() });

        int buildingLevel = Region.instance.getBuildingLevel(hqCfgId);
        if (buildingLevel < this.buildingLevel)
        {
            if (this.buildingLevel > Game.MAX_HQ_LEVEL)
            {
                return Language.get("requirement.comingSoon");
            }

            string buildingName = Game.instance.getCfgBuilding(hqCfgId).getName();
            return Language.get("requirement.missing.building", new string[] { buildingName + Environment.NewLine, this.buildingLevel.ToString() });
        }

        return null;
    }
}
