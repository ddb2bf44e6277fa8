/*
 * Pairs an integer value with a rubits reward for a campaign step; setMedals replaces only the
 * value and leaves the reward unchanged.
 */
using UnityEngine;
public class CfgCampaignStep
{
    private int value;
    private int rubitsReward;

    public CfgCampaignStep(int value, int rubitsReward)
    {
        this.value = value;
        this.rubitsReward = rubitsReward;
    }

    public int getValue() { return this.value; }
    public int getRubitsReward() { return this.rubitsReward; }
    public void setMedals(int medals)
    {
        this.value = medals;
    }
}
