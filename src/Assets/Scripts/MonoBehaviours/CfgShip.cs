/*
 * Holds the fixed configuration of one ship type and answers level-dependent questions through a
 * list of CfgUnitLevelInfo entries, one per level. The current level is not stored on the ship; it
 * is read as the technology level for cfgTechnologyId, from Region.instance or from a region
 * passed in. Level entries must be added with addUnitLevelInfo in level order, because level N
 * reads entry N-1. A static maximum of space across all constructed ships drives getScale, so a
 * ship's scale depends on which ships have been constructed so far.
 */
using System.Collections.Generic;
using UnityEngine;

public class CfgShip
{
    /// <summary>
    /// The largest space of any CfgShip constructed so far. It only grows, and all instances share
    /// it through getScale.
    /// </summary>
    private static int maxSpace = 0;
    private int id; // CONSTANTE
    private int cfgBuildingId; // CONSTANTE, ID del CfgBuilding
    private int cfgTechnologyId; // CONSTANTE, ID del CfgTechnology
    private int constructionSeconds;
    private int space;
    private int favoriteTargetId;
    private int shotQuantity;
    private float speed;
    private float range;
    private float shotGapSeconds;
    private float unitRestSeconds;
    private string code; // CONSTANTE
    private CfgLevelRequirements requirements;
    private ShotEnum fireType;
    private List<CfgUnitLevelInfo> levelInfos = new List<CfgUnitLevelInfo>();

    public CfgShip(int id, string code, int constructionSeconds, int space, int cfgBuildingId, CfgTechnology cfgTechnology,
                   float speed, float range, ShotEnum fireType, int shotQuantity, float shotGapSeconds, float unitRestSeconds,
                    int favoriteTargetId, CfgLevelRequirements requirements)
    {
        this.id = id;
        this.code = code;
        this.constructionSeconds = constructionSeconds;
        this.space = space;
        this.speed = speed;
        this.range = range;
        this.fireType = fireType;
        this.shotQuantity = shotQuantity;
        this.shotGapSeconds = shotGapSeconds;
        this.unitRestSeconds = unitRestSeconds;
        this.favoriteTargetId = favoriteTargetId;
        this.cfgBuildingId = cfgBuildingId;
        // cfgTechnology must not be null here. Its id is stored, and the next call points the
        // technology back at this ship's id, so constructing a ship links both ways.
        this.cfgTechnologyId = cfgTechnology.getId();
        this.requirements = requirements;
        cfgTechnology.setCfgShipId(this.id);
        if (CfgShip.maxSpace < this.space)
        {
            CfgShip.maxSpace = this.space;
        }
    }

    public float getUnitRestSeconds() { return this.unitRestSeconds; }

    public float getShotGapSeconds() { return this.shotGapSeconds; }

    public int getShotQuantity() { return this.shotQuantity; }

    public int getConstructionSeconds() { return this.constructionSeconds; }

    public void addUnitLevelInfo(CfgUnitLevelInfo levelInfo) { this.levelInfos.Add(levelInfo); }

    public CfgLevelRequirements getLevelRequirements() { return this.requirements; }

    public int getLevel() { return Region.instance.getTechnologyLevel(this.cfgTechnologyId); }

    public CfgUnitLevelInfo getLevelInfo() { return this.getLevelInfo(this.getLevel()); }

    public GameResources getPrice() { return this.getLevelInfo().getPrice(); }

    /// <summary>
    /// Levels are 1-based: level 1 reads index 0. Values outside 1..getMaxLevel make the List
    /// indexer throw ArgumentOutOfRangeException.
    /// </summary>
    public CfgUnitLevelInfo getLevelInfo(int techLevel) { return this.levelInfos[techLevel - 1]; }

    public int getMaxLevel() { return this.levelInfos.Count; }

    public int getId() { return this.id; }

    public string getCode() { return this.code; }

    public int getCfgBuildingId() { return this.cfgBuildingId; }

    public string getName() { return Language.get("units." + this.code + ".name"); }

    public Sprite getSprite(IBaseRegion region) { return this.getSprite(this.getLevel(region)); }

    public Sprite getSprite(int techLevel) {
        return General.getSprite(General.getShipsAtlas(), this.getSpriteCode(techLevel)); 
    }

    public string getSpriteCode(int techLevel)
    {
        string sufix = string.Empty;
        string imgVer = this.getLevelInfo(techLevel).getImageVersion();
        // An image version of "2" on code "x" gives "x-2". A null, empty or "1" version keeps the
        // bare code, so version 1 has no suffix.
        if (imgVer != null && imgVer != string.Empty && imgVer != "1")
            sufix = "-" + imgVer;
		
        return this.code + sufix;
    }

    public GameResources getPrice(int techLevel) { return this.getLevelInfo(techLevel).getPrice(); }

    /// <summary>
    /// Compares the requirement's building level with the level of this ship's own building, plus
    /// the experience level, in Region.instance.
    /// </summary>
    public bool isFulfilled() { return this.requirements.isFulfilled(this.cfgBuildingId); }

    public int getLevel(IBaseRegion region) { return region.getTechnologyLevel(this.cfgTechnologyId); }

    public bool isFulfilled(IBaseRegion region) { return this.requirements.isFulfilled(this.cfgBuildingId, region); }

    public int getSpace() { return this.space; }

    /// <summary>
    /// An id of 0 means no technology and returns null without a lookup.
    /// </summary>
    public CfgTechnology getCfgTechnology() { return this.cfgTechnologyId == 0 ? null : Game.instance.getCfgTechnology(this.cfgTechnologyId); }

    public ShotEnum getFireType() { return this.fireType; }

    public float getSpeed() { return this.speed; }

    public float getRange() { return this.range; }

    public int getArmor(int level)
    {
        // Level 0 (technology not researched) returns 0 here, before getLevelInfo would try index
        // -1.
        if (level == 0)
            return 0;
        return this.getLevelInfo(level).getArmor();
    }

    public int getPower(int level)
    {
        if (level == 0)
            return 0;
        return this.getLevelInfo(level).getPower();
    }

    public int getUIPower() { return this.getUIPower(this.getLevel()); }

    public int getUIPower(int level)
    {
        if (level == 0)
            return 0;
        // Power per shot times shots per volley, divided by the volley's duration (the gaps
        // between shots plus the rest time), then floored. Power 10 with 3 shots, a 0.5 s gap and
        // 2 s rest gives 30 / (0.5*2 + 2) = 10.
        return Mathf.FloorToInt((this.getPower(level) * this.shotQuantity) /
                                (this.shotGapSeconds * (this.shotQuantity - 1) + this.unitRestSeconds));
    }

    /// <summary>
    /// An id of 0 means no favorite target and returns null.
    /// </summary>
    public CfgDefense getFavoriteTarget() { return this.favoriteTargetId == 0 ? null : Game.instance.getCfgDefense(this.favoriteTargetId); }

    public bool isUnlockedByHangar(int buildingCfgId, int hangarLevel)
    {
        // The hangar level must equal the required building level exactly, so this is true only at
        // the level that unlocks the ship, not at higher ones.
        return this.cfgBuildingId == buildingCfgId && this.requirements.getBuildingLevel() == hangarLevel;
    }

    public Vector3 getScale(float maxScale)
    {
        // Scale runs from 0.67 to 1.0 of maxScale, in proportion to space / maxSpace; Mathf.Lerp
        // clamps the fraction to 0..1. Space 5 with maxSpace 20 gives (0.67 + 0.0825) * maxScale =
        // 0.7525 * maxScale, and the largest ship gets the full maxScale.
        float scaleSize = (0.67f + Mathf.Lerp(0f, 0.33f, (float)this.space / CfgShip.maxSpace)) * maxScale;
        return new Vector3(scaleSize, scaleSize, 1f);
    }
}
