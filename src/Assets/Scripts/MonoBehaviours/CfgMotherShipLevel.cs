/*
 * Holds the combat stats of one mother ship level (armor, laser, speed, range) together with the
 * training cost, training seconds and training XP for that level.
 */
using UnityEngine;

public class CfgMotherShipLevel
{
    private int baseArmor;
    private int baseLaser;
    private int trainingCost;
    private int trainingSeconds;
    private int trainingXP;
    private float speed;
    private float range;

    /// <summary>
    /// The parameter order differs from the field order: speed and range come before the three
    /// training values.
    /// </summary>
    public CfgMotherShipLevel(int baseArmor, int baseLaser, float speed, float range,
                              int trainingCost, int trainingSeconds, int trainingXP)
    {
        this.baseArmor = baseArmor;
        this.baseLaser = baseLaser;
        this.speed = speed;
        this.range = range;
        this.trainingCost = trainingCost;
        this.trainingSeconds = trainingSeconds;
        this.trainingXP = trainingXP;
    }

    public int getBaseArmor() { return this.baseArmor; }

    public int getBaseLaser() { return this.baseLaser; }

    public float getSpeed() { return this.speed; }

    public float getRange() { return this.range; }

    /// <summary>
    /// Only the second of the three GameResources constructor arguments carries trainingCost; the
    /// other two are 0.
    /// </summary>
    public GameResources getTrainingPrice() { return new GameResources(0, this.trainingCost, 0); }

    public int getTrainingSeconds() { return this.trainingSeconds; }

    public int getTrainingXP() { return this.trainingXP; }

    /// <summary>
    /// Training is allowed only when trainingSeconds is positive, so a level configured with 0
    /// seconds cannot be trained.
    /// </summary>
    public bool canTrain() { return this.trainingSeconds > 0; }
}
