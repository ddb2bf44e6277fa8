/*
 * A shield level entry that keeps armor in the base int value, with zero build time and a zero
 * decimal value, and adds a color.
 */
using UnityEngine;

public class CfgShieldLevelInfo : CfgLevelInfo
{
    private Color color;

    public CfgShieldLevelInfo(GameResources price, CfgLevelRequirements requirements, int armor, Color color) : base(0, price, requirements, 0, armor)
    {
        this.color = color;
    }

    public int getArmor() { return base.getValue(); }

    public Color getColor() { return this.color; }
}
