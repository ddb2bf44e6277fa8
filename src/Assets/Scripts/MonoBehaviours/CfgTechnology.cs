/*
 * Holds one laboratory technology, tied to a ship or to a boost, with level infos stored from
 * level 2 on. Level 1 has no entry: getLevelInfo subtracts 2 and getMaxLevel adds 1, so three
 * stored infos give levels 2 to 4 and a max of 4. Sprites load from a path built from the code
 * plus an optional image-version suffix.
 */
using System.Collections.Generic;
using UnityEngine;

public class CfgTechnology
{
    private int id;// CONSTANTE
    private int cfgShipId;// CONSTANTE, ID del CfgShip
    private int cfgBoostId;// CONSTANTE, ID del cfgBoost
    private string code; // CONSTANTE
    private List<CfgLevelInfo> levelInfos = new List<CfgLevelInfo>();

    public CfgTechnology(int id, string code)
    {
        this.id = id;
        this.code = code;
    }

    public void addLevelInfo(CfgLevelInfo levelInfo) { this.levelInfos.Add(levelInfo); }

    private CfgLevelRequirements getLevelRequirements(int level) { return this.getLevelInfo(level).getRequirements(); }

    public CfgLevelInfo getLevelInfo(int level) { return this.levelInfos[level - 2]; }

    public int getMaxLevel() { return this.levelInfos.Count + 1; }

    public void setCfgShipId(int cfgShipId) { this.cfgShipId = cfgShipId; }

    public void setCfgBoostId(int cfgBoostId) { this.cfgBoostId = cfgBoostId; }

    public int getId() { return this.id; }

    public string getCode() { return this.code; }

    public string getName() { return Language.get("technology." + this.code + ".name"); }

    public GameResources getPrice(int level) { return this.getLevelInfo(level).getPrice(); }

    public bool isFulfilled(int level) { return this.getLevelRequirements(level).isFulfilled((int)BuildingEnum.LABORATORY); }

    public CfgShip getCfgShip() { return this.cfgShipId == 0 ? null : Game.instance.getCfgShip(this.cfgShipId); }

    public CfgBoost getCfgBoost() { return this.cfgBoostId == 0 ? null : Game.instance.getCfgBoost(this.cfgBoostId); }

    public Sprite getSprite(int level) {
        string path = "Laboratory/Techs/" + this.getSpriteCode(level);
        return Resources.Load<Sprite>(path);
    }

    public string getSpriteCode(int level)
    {
        string sufix = string.Empty;
        // Level 1 and boosts get no suffix. Otherwise the ship's level info gives an image
        // version, and any value other than empty or "1" is appended, so version "2" gives code +
        // "-2".
        string imgVer = (level <= 1 || this.isBoost()) ? null : this.getCfgShip().getLevelInfo(level).getImageVersion();
        if (imgVer != null && imgVer != string.Empty && imgVer != "1")
            sufix = "-" + imgVer;

        return this.code + sufix;
    }

    public bool isBoost() { return this.cfgBoostId > 0; }

    /// <summary>
    /// Uses level 2's requirement, the first one stored, and matches only that exact laboratory
    /// level.
    /// </summary>
    public bool isUnlockedByLaboratory(int labLevel) { return this.getLevelRequirements(2).getBuildingLevel() == labLevel; }
}
