/*
 * Debris is a base structure with one extra scale, applied equally on x and y, and a name taken
 * from the debris language key.
 */
using UnityEngine;

public class CfgDebris : CfgBaseStructure
{
    private float scale;

    public CfgDebris(int id, string code, Vector2 size, float scale, Vector3 structureAdjustment, bool buildingSide,
              bool defenseSide, bool canGenerate)
        : base(id, code, size, structureAdjustment, null)
    {
        this.scale = scale;
    }

    public override string getName() { return Language.get("debris." + this.code + ".name"); }

    public Vector3 getRegionScale() { return new Vector3(this.scale, scale, 1f); }

    /// <summary>
    /// Shifts the level down by one before asking the base class, so level 3 here reads the base's
    /// level 2 entry.
    /// </summary>
    public override CfgLevelInfo getLevelInfo(int level) { return base.getLevelInfo(level - 1); }
}
