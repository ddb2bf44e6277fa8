/*
 * Configures a combat boost. Its level is the region's level of the linked technology, and its
 * power comes from a per-level list in which level n is at index n−1. The constructor also links
 * the technology back to this boost. Availability depends on HQ level, and the energy cost rises
 * with each use.
 */
using UnityEngine;
using System.Collections.Generic;

public class CfgBoost
{
    private int id;
    private int energyBase;
    private int energyInc;
    private int hqLevelRequired;
    private int cfgTechnologyId;
    private int duration;
    private string code;
    private BoostBonusEnum bonusType;
    /// <summary>
    /// Filled by addPower in level order; getPower has no entry for a level above the count added.
    /// </summary>
    private List<float> powerPerLevel = new List<float>();

    public CfgBoost(int id, string code, int energyBase, int energyInc, int duration, CfgTechnology cfgTechnology, BoostBonusEnum bonusType, int hqLevelRequired)
    {
        this.id = id;
        this.code = code;
        this.energyBase = energyBase;
        this.energyInc = energyInc;
        this.duration = duration;
        this.hqLevelRequired = hqLevelRequired;
        this.bonusType = bonusType;
        this.cfgTechnologyId = cfgTechnology.getId();
		cfgTechnology.setCfgBoostId (this.id);
    }

    public void addPower(float power)
    {
        powerPerLevel.Add(power);
    }

    public int getId()
    {
        return id;
    }

    public string getCode()
    {
        return code;
    }

    /// <summary>
    /// Level 0, for an unresearched technology, would index −1 in getPower.
    /// </summary>
    public int getLevel()
    {
        return getLevel(Region.instance);
    }

    public int getLevel(IBaseRegion region)
    {
        return region.getTechnologyLevel(cfgTechnologyId);
    }

    public float getPower()
    {
        return getPower(getLevel());
    }

    public float getPower(int level)
    {
		return powerPerLevel [level - 1];
    }

    /// <summary>
    /// For duration boosts the level's power value is itself the duration; other types use the
    /// fixed duration.
    /// </summary>
    public int getDuration(int level)
    {
        if (bonusType == BoostBonusEnum.DURATION)
            return (int)getPower(level);
        return duration;
    }

    public BoostBonusEnum getBonusType()
    {
        return bonusType;
    }

    /// <summary>
    /// Example: base 10, increment 5 and 2 prior uses cost 10 + 5 × 2 = 20.
    /// </summary>
    public int getEnergyRequired(int usedCount)
    {
        return energyBase + energyInc * usedCount;
    }

    public bool isFulfilled()
    {
        return isFulfilled(Region.instance);
    }

    public bool isFulfilled(IBaseRegion region)
    {
        return isFulfilled(region.getBuildingLevel(CfgBuilding.FK_BUILDING_HQ));
    }

    public bool isFulfilled(int hqLevel)
    {
        return hqLevel >= hqLevelRequired;
    }

    public int getHQLevelRequired()
    {
        return hqLevelRequired;
    }

    public Sprite getSprite(int techLevel)
    {
        // The sprite is loaded by the boost's code under Combat/Boosts.
        string path = "Combat/Boosts/" + code;
        return Resources.Load<Sprite>(path);
    }

    public CfgTechnology getCfgTechnology()
    {
        // Id 0 is treated as no linked technology.
        if (cfgTechnologyId == 0)
            return null;

        return Game.instance.getCfgTechnology(cfgTechnologyId);
    }
}
