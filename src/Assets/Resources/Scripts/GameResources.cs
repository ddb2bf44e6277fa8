/*
 * Holds an amount of metal, diamond, zion and rubits, with arithmetic for prices: shortfall,
 * affordability, scaling, summing and a weighted credit value.
 */
using UnityEngine;

public class GameResources {
    public int metal;
    public int diamond;
    public int zion;
    public int rubits;

    public GameResources(int rubits) {
        this.rubits = rubits;
    }

    /// <summary>
    /// Rubits default to 0 here.
    /// </summary>
    public GameResources(int metal, int diamond, int zion) : this(metal, diamond, zion, 0) {}

    public GameResources(int metal, int diamond, int zion, int rubits) {
        this.metal = metal;
        this.diamond = diamond;
        this.zion = zion;
        this.rubits = rubits;
    }

    public override string ToString() {
        string res = metal + " M, " + diamond +" D, "+ zion +" Z";
        if (rubits != 0) {
            res += ", " + rubits + "R";
        }

        return res;
    }

    public GameResources invert() {
        return new GameResources(-metal, -diamond, -zion, -rubits);
    }

    /// <summary>
    /// Per-resource shortfall, clamped at 0. For example, holding 30 metal against a price of 50
    /// gives 20, and holding 80 gives 0.
    /// </summary>
    public GameResources remaining(GameResources price) {
        int metal = 0;
        int diamond = 0;
        int zion = 0;
        int rubits = 0;

        metal = Mathf.Max(0, price.metal - this.metal);
        diamond = Mathf.Max(0, price.diamond - this.diamond);
        zion = Mathf.Max(0, price.zion - this.zion);
        rubits = Mathf.Max(0, price.rubits - this.rubits);

        return new GameResources(metal, diamond, zion, rubits);
    }

    /// <summary>
    /// True only when every one of the four amounts covers the matching amount in the argument.
    /// </summary>
    public bool contains(GameResources resources) {
        if (metal < resources.metal || 
            diamond < resources.diamond || 
            zion < resources.zion || 
            rubits < resources.rubits) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Capped at 999. Resources priced at 0, and rubits, are ignored. For example, 250 metal
    /// against a price of 100 metal and nothing else gives 2.
    /// </summary>
    public int getMaxQuantity(GameResources price) {
        int maxQuantity = 999;

        if (price.metal > 0) {
            maxQuantity = Mathf.Min(maxQuantity, metal / price.metal);
        }
        if (price.diamond > 0) {
            maxQuantity = Mathf.Min(maxQuantity, diamond / price.diamond);
        }
        if (price.zion > 0) {
            maxQuantity = Mathf.Min(maxQuantity, zion / price.zion);
        }

        return maxQuantity;
    }

    /// <summary>
    /// Each weighted term is cast to int separately, so fractions are dropped per resource before
    /// summing.
    /// </summary>
    public int getCredits() {
        GameResourcesRacio racio = Game.instance.getResourcesRacio();

        return (int) (racio.metal * metal) + 
               (int) (racio.diamond * diamond) + 
               (int) (racio.zion * zion);
    }

    public int getExperiencePoints() {
        // One experience point per started 1000 credits, so 1 credit gives 1 and 2500 gives 3.
        return Mathf.CeilToInt(getCredits() * 0.001f);
    }

    /// <summary>
    /// Each scaled amount goes through NumberUtils.round with 2 and is then cast to int, which
    /// truncates toward zero.
    /// </summary>
    public GameResources prod(double factor) {
        return new GameResources(
            (int) NumberUtils.round(this.metal * factor, 2), 
            (int) NumberUtils.round(this.diamond * factor, 2), 
            (int) NumberUtils.round(this.zion * factor, 2), 
            (int) NumberUtils.round(this.rubits * factor, 2)
        );
    }

    public void add(GameResources toAdd) {
        metal += toAdd.metal;
        diamond += toAdd.diamond;
        zion += toAdd.zion;
        rubits += toAdd.rubits;
    }

    public int sum() {
        return metal + diamond + zion + rubits;
    }
}
