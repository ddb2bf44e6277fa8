/*
 * Holds one level of a configurable item: build time in seconds, price, unlock requirements, and a
 * double and an int whose meaning depends on the caller. The double is returned by both
 * getProductionRate and getDecimalValue. CfgShieldLevelInfo stores its armor in the int.
 */
using UnityEngine;

public class CfgLevelInfo
{
    private int constructionSeconds;
    private GameResources price;
    private CfgLevelRequirements requirements;
    private double decimalValue;
    private int value;

    public CfgLevelInfo(int constructionSeconds, GameResources price, CfgLevelRequirements requirements, double decimalValue, int value)
    {
        this.constructionSeconds = constructionSeconds;
        this.price = price;
        this.requirements = requirements;
        this.decimalValue = decimalValue;
        this.value = value;
    }

    public int getConstructionSeconds() { return this.constructionSeconds; }

    public GameResources getPrice() { return this.price; }

    public CfgLevelRequirements getRequirements() { return this.requirements; }

    public double getProductionRate() { return this.decimalValue; }

    public double getDecimalValue() { return this.decimalValue; }

    public int getValue() { return this.value; }
}
