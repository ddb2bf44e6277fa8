/*
 * Describes one defense structure type: slot size, firing pattern, range, animation and per-level
 * stats taken from the base structure's level infos. Stats for level 0 read as zero instead of
 * going to the level table. A static widest-slot value grows as instances are built and feeds
 * getScale, so scales depend on every defense loaded so far. getLevelIndex and getLevelSprite map
 * a level to one of six sprites relative to the highest level the given HQ level allows, which
 * getMaxLevelFor caches for the last HQ level asked.
 */
using System.Collections.Generic;
using UnityEngine;

public class CfgDefense : CfgBaseStructure
{
    private float maxRange;
    private float minRange;
    private float shotGapSeconds;
    private float unitRestSeconds;
    private int favoriteTargetId;
    private int shotQuantity;
    private bool withSlot;
    /// <summary>
    /// Widest slotSize.x of all CfgDefense objects constructed so far; shared across instances and
    /// only ever raised.
    /// </summary>
    private static float maxRadiusSize = 0;
    private ShotEnum fireType;//enum
    private Vector3 animAdjustment;

    private DefenseAnimEnum animType;//enum

    private Vector2 slotSize;
    /// <summary>
    /// Cache for getMaxLevelFor: the last result and the HQ level it was computed for.
    /// </summary>
    private int _maxLevelForHQ = 0;
    private int _maxHQLevelUsed = 0;

    public CfgDefense(int id, string code, Vector2 size, Vector2 slotSize, Vector3 structureAdjustment,
        Vector3 animAdjustment, DefenseAnimEnum animType, bool withSlot, float minRage, float maxRange, ShotEnum fireType,
        int shotQuantity, float shotGapSeconds, float unitRestSeconds, int favoriteTargetId,
              List<CfgLevelRequirements> multiBaseRequirements) : base(id, code, size, structureAdjustment, multiBaseRequirements)
    {
        this.slotSize = slotSize;
        this.withSlot = withSlot;
        this.minRange = minRage;
        this.maxRange = maxRange;
        this.fireType = fireType;
        this.shotQuantity = shotQuantity;
        this.shotGapSeconds = shotGapSeconds;
        this.unitRestSeconds = unitRestSeconds;
        this.animAdjustment = animAdjustment;
        this.animType = animType;
        this.favoriteTargetId = favoriteTargetId;

        if (CfgDefense.maxRadiusSize < this.slotSize.x)
        {
            CfgDefense.maxRadiusSize = this.slotSize.x;
        }
    }

    public override string getName() { return Language.get("defense." + this.code + ".name"); }

    public float getUnitRestSeconds() { return this.unitRestSeconds; }

    public float getShotGapSeconds() { return this.shotGapSeconds; }

    public int getShotQuantity() { return this.shotQuantity; }

    private CfgUnitLevelInfo getUnitLevelInfo(int level) { return (CfgUnitLevelInfo)this.getLevelInfo(level); }

    public int getArmor(int level)
    {
        if (level == 0)
            return 0;
        return this.getUnitLevelInfo(level).getArmor();
    }

    public int getPower(int level)
    {
        if (level == 0)
            return 0;
        return this.getUnitLevelInfo(level).getPower();
    }

    public int getUIPower(int level)
    {
        if (level == 0)
            return 0;
        // Damage of one burst divided by the burst's length: shotQuantity shots with a gap between
        // each, then a rest. Example: power 10, 3 shots, gap 0.5, rest 2 gives 30 / (1 + 2) = 10,
        // floored.
        return Mathf.FloorToInt((getPower(level) * this.shotQuantity) /
                                (this.shotGapSeconds * (this.shotQuantity - 1) + this.unitRestSeconds));
    }

    public int getUIPower(int level, float powerBonus)
    {
        return Mathf.RoundToInt(getUIPower(level) * powerBonus);
    }

    public bool hasSlot() { return this.withSlot; }

    public float getMaxRange(int level)
    {
        // For the defense with id 7 at levels above 0, range is the level's decimal value times
        // 0.8. Every other case uses the configured maxRange.
        if (this.id == 7 && level > 0)
        {
            return ((float)this.getLevelInfo(level).getDecimalValue()) * 0.8f;
        }

        return this.maxRange;
    }

    public float getMinRange() { return this.minRange; }

    public Vector2 getSlotSize() { return this.slotSize; }

    public Vector3 getAnimAdjustment() { return this.animAdjustment; }

    public CfgShip getFavoriteTarget() { return this.favoriteTargetId == 0 ? null : Game.instance.getCfgShip(this.favoriteTargetId); }

    public ShotEnum getFireType() { return this.fireType; }

    public DefenseAnimEnum getAnimType() { return this.animType; }

    public Sprite getLevelSprite(int hqLevel, int level)
    {
        return getLevelSprite(this.getLevelIndex(hqLevel, level));
    }

    public Sprite getLevelSprite(int levelIndex)
    {
        // Index 1 to 6 maps to sprite 0 to 5, and any index below 1 also maps to sprite 0.
        return General.getDefenseLevelSprite(levelIndex < 1 ? 0 : (levelIndex - 1));
    }

    public int getLevelIndex(int hqLevel, int level)
    {
        if (level == 0)
            return 1;//Level 0 is the firts sprite for level 1

        int maxLevelFor = this.getMaxLevelFor(hqLevel);
        // A level above the HQ cap yields 6 and a level exactly at it yields 5. With a cap of 0,
        // every level above 0 yields 6.
        if (level > maxLevelFor)
            return 6;

        if (level == maxLevelFor)
            return 5;

        // Below the cap, the level is placed in quarters of cap - 1. A cap of 9 gives level 1 →
        // 0.125 → 1, level 2 → 0.25 → 2, level 4 → 0.5 → 3 and level 8 → 1.0 → 4. The divisor is
        // not zero here, because a cap of 1 leaves only level 0, which was handled above.
        float curPorcent = ((float)level) / (maxLevelFor - 1);
        if (curPorcent < 0.25f)
        {
            return 1;
        }
        else if (curPorcent < 0.5f)
        {
            return 2;
        }
        else if (curPorcent < 0.75f)
        {
            return 3;
        }
        else
        {
            return 4;
        }
    }

    public int getMaxLevelFor(int hqLevel)
    {
        if (hqLevel != this._maxHQLevelUsed)
        {
            // The cached HQ level is updated only after this call, so _getMaxLevelFor still sees
            // the previous value and runs its scan.
            this._maxLevelForHQ = this._getMaxLevelFor(hqLevel);
            this._maxHQLevelUsed = hqLevel;
        }

        return this._maxLevelForHQ;
    }

    private int _getMaxLevelFor(int hqLevel)
    {
        if (hqLevel != this._maxHQLevelUsed)
        {
            // Scans from the top level down and returns the first level whose required building
            // level is at most hqLevel, or 0 when none qualifies.
            for (int curLevel = this.getMaxLevel(); curLevel > 0; curLevel--)
            {
                if (this.getLevelInfo(curLevel).getRequirements().getBuildingLevel() <= hqLevel)
                {
                    return curLevel;
                }
            }
        }
        return 0;
    }

    public float getAnimationInterval()
    {
        switch (this.animType)
        {
            case DefenseAnimEnum.MINE: return 0.05f;
            // Only the sequence animation with code "dhel" uses the faster 0.05 interval; other
            // sequences use 0.06.
            case DefenseAnimEnum.SEQUENCE: return (this.code == "dhel") ? 0.05f : 0.06f;

            default: return 0.08f;
        }
    }

    public Vector3 getScale(float maxScale)
    {
        float MIN_RADIUS_SIZE = 1.5f;
        // Mathf.Lerp clamps its fraction to 0..1, so the factor runs from 0.6 for slots up to 1.5
        // wide to 1.0 for the widest slot, then is multiplied by maxScale. Example: slot 3, widest
        // 4.5 and maxScale 0.35 give (0.6 + 0.2) × 0.35 = 0.28.
        float scaleSize = (0.6f + Mathf.Lerp(0f, 0.4f,
            (this.slotSize.x - MIN_RADIUS_SIZE) / (CfgDefense.maxRadiusSize - MIN_RADIUS_SIZE))) * maxScale;
        return new Vector3(scaleSize, scaleSize, 1f);
    }

    public Vector3 getHealthBarAdjustment()
    {
        Vector3 adjustment = Vector3.zero;
        // Fixed offsets per id. Ids without a case, and ids 6 and 8, keep a zero offset.
        switch (this.id)
        {
            case 1:
                adjustment.x = -2;
                adjustment.y = 8;
                break;

            case 2:
                adjustment.y = -36;
                break;

            case 3:
                adjustment.y = -18;
                break;

            case 4:
                adjustment.y = -16;
                break;

            case 5:
                adjustment.y = -38;
                break;

            case 7:
                adjustment.y = -28;
                break;

            case 10:
                adjustment.y = 43;
                break;

            case 11:
                adjustment.y = 16;
                break;

            case 9:
                adjustment.y = -8;
                break;

            case 6:
            case 8:
                break;
        }
        return adjustment;
    }

    public Vector3 getCanvasAdjustment()
    {
        Vector3 adjustment = Vector3.zero;
        // Same ids as getHealthBarAdjustment, but here ids 6 and 8 share 1.74, and only unlisted
        // ids stay at zero.
        switch (this.id)
        {
            case 1:
                adjustment.x = -0.05f;
                adjustment.y = 1.90f;
                break;

            case 2:
                adjustment.y = 0.98f;
                break;

            case 3:
                adjustment.y = 1.35f;
                break;

            case 4:
                adjustment.y = 1.41f;
                break;

            case 5:
                adjustment.y = 0.94f;
                break;

            case 7:
                adjustment.y = 1.15f;
                break;

            case 10:
                adjustment.y = 2.65f;
                break;

            case 11:
                adjustment.y = 2.08f;
                break;

            case 9:
                adjustment.y = 1.57f;
                break;

            case 6:
            case 8:
                adjustment.y = 1.74f;
                break;
        }
        return adjustment;
    }
}
