/*
 * Holds a fixed snapshot of a life value and available resources, and derives a win flag and a
 * damage amount from that life.
 */
using UnityEngine;

public class TrainZoneStatus {

    private float life;
    private GameResources availableResources;

    public TrainZoneStatus(float life, GameResources availableResources) {
        this.life = life;
        this.availableResources = availableResources;
    }

    public GameResources getAvailableResources() {
        return availableResources;
    }

    public float getLife() {
        return life;
    }

    /// <summary>
    /// Winning needs life at or below 0.5, which is damage of at least 0.5.
    /// </summary>
    public bool hasWon() {
        return life <= 0.5f;
    }

    /// <summary>
    /// Damage is one minus life, so life 0.3 gives damage 0.7.
    /// </summary>
    public float getDamage() {
        return 1 - life;
    }
}
