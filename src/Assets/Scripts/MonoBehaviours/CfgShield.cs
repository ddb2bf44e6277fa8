/*
 * Holds one shield type with a 1-based list of level infos that supply armor, price, color and
 * requirements. Level 0 has zero armor and skips the lookup, and getMaxLevel is the number of
 * infos added.
 */
using System.Collections.Generic;
using UnityEngine;

public class CfgShield
{
    private int id;
    private string code;
    private Vector3 position;
    private List<CfgShieldLevelInfo> levelInfos = new List<CfgShieldLevelInfo>();

    public CfgShield(int id, string code)
    {
        this.id = id;
        this.code = code;
    }

    public void addLevelInfo(CfgShieldLevelInfo cfgLevelInfo) { this.levelInfos.Add(cfgLevelInfo); }

    public CfgLevelRequirements getLevelRequirements(int level) { return this.getLevelInfo(level).getRequirements(); }

    public CfgShieldLevelInfo getLevelInfo(int level) { return this.levelInfos[level - 1]; }

    public int getArmor(int level)
    {
        if (level == 0)
            return 0;
        return this.getLevelInfo(level).getArmor();
    }

    public int getMaxLevel() { return this.levelInfos.Count; }

    public int getId() { return this.id; }

    public string getCode() { return this.code; }

    public string getName() { return Language.get("shield." + this.code + ".name"); }

    public GameResources getPrice(int level) { return this.getLevelInfo(level).getPrice(); }

    /// <summary>
    /// A level's requirement is met when its building level is at most the region's generator
    /// defense level, not a building level.
    /// </summary>
    public bool isFulfilled(int level) { return this.getLevelRequirements(level).getBuildingLevel() <= Region.instance.getDefenseLevel((int)DefenseEnum.GENERATOR); }

    public Color getColor(int level) { return this.getLevelInfo(level).getColor(); }
}
