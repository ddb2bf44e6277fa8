/*
 * Holds one mothership component: its id, code, position and a 1-based list of level infos whose
 * count is the max level. Prices and requirements come from the level info for the asked level,
 * and requirements are checked against the mothership building.
 */
using System.Collections.Generic;
using UnityEngine;

public class CfgMotherShipComponent
{
    private int id;
    private string code;
    private Vector3 position;
    private List<CfgLevelInfo> levelInfos = new List<CfgLevelInfo>();

    public CfgMotherShipComponent(int id, string code, Vector3 position)
    {
        this.id = id;
        this.code = code;
        this.position = position;
    }

    public void addLevelInfo(CfgLevelInfo cfgLevelInfo) { this.levelInfos.Add(cfgLevelInfo); }

    private CfgLevelRequirements getLevelRequirements(int level) { return this.getLevelInfo(level).getRequirements(); }

    public CfgLevelInfo getLevelInfo(int level) { return this.levelInfos[level - 1]; }

    public int getMaxLevel() { return this.levelInfos.Count; }

    public int getId() { return this.id; }

    public string getCode() { return this.code; }

    public string getName() { return Language.get("motherShip." + this.code + ".name"); }

    public GameResources getPrice(int level) { return this.getLevelInfo(level).getPrice(); }

    public bool isFulfilled(int level) { return this.getLevelRequirements(level).isFulfilled((int)BuildingEnum.MOTHERSHIP); }

    public Vector3 getPosition() { return this.position; }

    /// <summary>
    /// True only for the exact mothership level that level 1 requires, not for any higher level.
    /// </summary>
    public bool isUnlockedByMotherShip(int msLevel) { return this.getLevelRequirements(1).getBuildingLevel() == msLevel; }

    public int getBuildingRequired() { return this.getLevelRequirements(1).getBuildingLevel(); }
}
