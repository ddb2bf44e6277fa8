/*
 * Holds one mothership ability: the level it needs, its duration, its value and a base rubit
 * price. Three purchase packages are priced and sized from that data. Package ids 1 and 2 are
 * special, and any other id means the largest package. isFulfilled compares the level needed with
 * the region's current mothership building level.
 */
using UnityEngine;

public class CfgMotherShipAbility
{
    private string code;
    private int cfgId;
    private int baseRubits;

    private int levelRequired;
    private int duration;
    private float value;
    private bool timePeriodBased;

	public CfgMotherShipAbility(int cfgId, string code, int levelRequired, int duration, float value,
                                bool timePeriodBased, int baseRubits)
    {
        this.cfgId = cfgId;
        this.code = code;
        this.levelRequired = levelRequired;
        this.duration = duration;
        this.value = value;
        this.timePeriodBased = timePeriodBased;
        this.baseRubits = baseRubits;
    }

    public int getCfgId() { return this.cfgId; }

    public string getCode() { return this.code; }

    public bool isTimePeriodBased() { return this.timePeriodBased; }

    public float getValue() { return this.value; }

    public int getDuration() { return this.duration; }

    public int getLevelRequired() { return this.levelRequired; }

    public int getRubitsPrice(int packageId)
    {
        switch (packageId)
        {
            // The smaller packages cost a fraction of the base price, rounded up. A base of 100
            // gives 17 for package 1 and 55 for package 2 (100 / 1.85 = 54.05).
            case 1: return Mathf.CeilToInt(baseRubits / 6f);
            case 2: return Mathf.CeilToInt(baseRubits / 1.85f);
        }

        return baseRubits;
    }

    public int getBuyQuantity(int packageId)
    {
        // Time-based abilities sell a duration in seconds; all others sell a number of shots.
        if (timePeriodBased)
        {
            switch (packageId)
            {
                case 1: return 259200; //3 days
                case 2: return 1036800;//12 days
            }

            return 2592000;//30 days
        }

        switch (packageId)
        {
            case 1:
                return 5;//5 shots
            case 2:
                return 20;//20 shots
        }

        return 50;//50 shots
    }

    public bool isFulfilled()
    {
        return this.levelRequired <= Region.instance.getBuildingLevel((int)BuildingEnum.MOTHERSHIP);
    }
}
