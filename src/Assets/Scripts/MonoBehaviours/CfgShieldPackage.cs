/*
 * Plain data for a shield package: its duration and cooldown in days and its price in rubits.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class CfgShieldPackage
{
    private string code;
    private int cfgId;
    private int days;
    private int rubitsPrice;
    private int cooldownDays;

    /// <summary>
    /// The constructor takes cooldownDays before rubitsPrice, in a different order from the fields,
    /// so these two ints are easy to swap.
    /// </summary>
    public CfgShieldPackage(int cfgId, string code, int days, int cooldownDays, int rubitsPrice)
    {
        this.cfgId = cfgId;
        this.code = code;
        this.days = days;
        this.cooldownDays = cooldownDays;
        this.rubitsPrice = rubitsPrice;
    }

    public int getCfgId() { return this.cfgId; }

    public string getCode() { return this.code; }

    public int getDays() { return this.days; }

    public int getCooldownDays() { return this.cooldownDays; }

    public int getRubitsPrice() { return this.rubitsPrice; }
}
