/*
 * Base behaviour for combat units: it tracks health and an optional shield, applies bullet damage
 * and updates the health-bar images. It also turns the unit toward a target by stepping through 16
 * directional sprite positions. setTargetIndex picks the wanted direction index. rotateToTarget,
 * called with a cycle counter, moves srCurrentIndex one step at a time toward that index.
 * setAnimSprite then maps the index onto animSprites, drawing the upper indices as flipped copies
 * of stored frames. Static helpers take explosion objects from the shared pool and place them.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class CombatUnit : MonoBehaviour {
    public const int ROTATION_COUNT = 16;
    /// <summary>
    /// Starts at -5 so that a first rotateToTarget call at cycle 0 is not held back by the
    /// three-cycle throttle.
    /// </summary>
    protected float lastRotationCycle  = -5f;
    protected float baseAngle;
    protected int level;
    protected int spritesLength;
    /// <summary>
    /// -1 matches no index that setTargetIndex can produce, so the first target set always differs
    /// and triggers a sprite update.
    /// </summary>
    protected int srCurrentIndex       = -1;
    protected int srTargetIndex;
    /// <summary>
    /// Kept as a double while fullHealth is an int; hit clamps it at 0.
    /// </summary>
    protected double health;
    protected int fullHealth;
    protected int shieldHealth;
    protected int fullShieldHealth;
    public Transform tHealth;
    public SpriteRenderer srAnim;
    protected Sprite[] animSprites;

    public abstract int getCfgId();

    protected CombatUnit() {
    }

    //Returns: If dead
    public virtual bool hit(CombatBullet bullet) {
        // If health and shield are both still full, this is the first hit, so the health bar is
        // shown only now. The shield bar is also shown when shield health is above 0, and the unit
        // is then treated as a CombatDefense.
        if(this.health == this.fullHealth && this.shieldHealth == this.fullShieldHealth) {
            this.tHealth.gameObject.SetActive(true);
            if(this.shieldHealth > 0) {
                (this as CombatDefense).tShieldHealth.gameObject.SetActive(true);    
            }
        }
        int power = bullet.getPower();   
        // Plasma rays and plasma disks skip the shield and reach health directly. Other shots
        // drain the shield first and carry any excess over: power 30 against shield 20 leaves the
        // shield at 0 and 10 damage for health.
        if(this.shieldHealth > 0 && bullet.getType() != ShotEnum.PLASMA_RAY && bullet.getType() != ShotEnum.PLASMA_DISK) {
            CombatDefense defense = (this as CombatDefense);
            if (power >= this.shieldHealth) {
                power -= this.shieldHealth;
                this.shieldHealth = 0;
                defense.killShield();
                defense.tShieldHealth.gameObject.SetActive(false);
            } else {
                this.shieldHealth -= power;
                power = 0;
            }
            defense.tShieldHealth.Find("Health Bar").GetComponent<Image>().fillAmount = (float) this.shieldHealth / (float) this.fullShieldHealth;
        }
        if (power > 0) {
            this.health -= power;
            // Clamping at 0 keeps the bar's fill amount from going negative.
            if (this.health < 0d) {
                this.health = 0d;
            }
            this.tHealth.Find("Health Bar").GetComponent<Image>().fillAmount = (float) (this.health / (float) this.fullHealth);
        }
        return this.health <= 0d;
    }

    protected void setTargetIndex(Vector3 targetPosition) {
        // The up axis points from the target to the unit, so the z euler angle gives the facing
        // direction in degrees.
        Quaternion rotation = Quaternion.LookRotation(Vector3.forward, this.transform.localPosition - targetPosition);
        float eulerAnglesZ  = rotation.eulerAngles.z;
        // The angle is shifted by 45 degrees and wrapped, then split into baseAngle-wide sectors.
        // For example, with baseAngle 22.5, an angle of 350 becomes 35, and 35 / 22.5 rounds to
        // index 2.
        eulerAnglesZ       += 45f;
        if (eulerAnglesZ > 360f) {
            eulerAnglesZ   -= 360f;
        }
        this.srTargetIndex  = Mathf.RoundToInt(eulerAnglesZ / baseAngle);
        // Rounding can reach ROTATION_COUNT near the top of the circle, and that index means the
        // same direction as 0.
        if (this.srTargetIndex >= ROTATION_COUNT) {
            this.srTargetIndex = 0;
        }
    }

    public void rotateToTarget(int cycle) {  
        if (this.srTargetIndex == this.srCurrentIndex) {
            return;
        } 
        // The unit turns at most one step every three cycles, so a wide turn spreads over several
        // calls.
        if (this.lastRotationCycle + 3 > cycle) {
            return;
        }
        this.lastRotationCycle = cycle;
        int index              = getIndex(this.srCurrentIndex, this.srTargetIndex);
        this.srCurrentIndex    = index;
        this.setAnimSprite();
    }

    protected void setAnimSprite() {
        int index = this.srCurrentIndex;
        // Indices past the stored sprites are drawn as a horizontally flipped frame taken from the
        // mirrored index.
        if (index >= this.spritesLength) {
            this.srAnim.flipX = true;
            index = getRealSpriteIndex(index);
        } else {
            this.srAnim.flipX = false;
        }
        this.srAnim.sprite = this.animSprites[index];
    }

    private int next(int index) {
        index++;
        if (index >= ROTATION_COUNT) {
            return 0;
        }        
        return index;
    }

    private int previous(int index) {
        index--;
        if (index < 0) {
            return 15;
        }   
        return index;
    }

    /// <summary>
    /// Counts the steps each way around the 16-position circle and prefers up on a tie. For
    /// example, current 14 and target 2 give up 4 and down 12, so the unit turns up, wrapping
    /// through 15 and 0.
    /// </summary>
    private bool isUp(int current, int target) { 
        int up, down;
        if (target > current) {
            up   = target - current;
            down = current + ROTATION_COUNT - target;
        } else {
            up   = target + ROTATION_COUNT - current;
            down = current - target;
        }
        return up <= down;
    }

    private int getIndex(int current, int target) {
        // A target that is equal or adjacent is taken directly; otherwise the index moves one step
        // in the shorter direction.
        if (current == target || this.next(current) == target || this.previous(current) == target) {
            return target;
        }
        if (this.isUp(current, target)) {
            return this.next(current);
        } 
        return this.previous(current);
    }

    public int getRealSpriteIndex() {
        return getRealSpriteIndex(this.srCurrentIndex);
    }

    protected int getRealSpriteIndex(int index) {
        if (index < this.spritesLength) {
            return index;
        }
        // Mirrors the index back into the stored range. For example, with spritesLength 9, index 9
        // maps to 7 and index 15 maps to 1.
        return this.spritesLength - (index - this.spritesLength) - 2;
    }

    /// <summary>
    /// The explosion copies sortingOrder and sortingLayerID from the given renderer, so it draws at
    /// the same depth as the unit.
    /// </summary>
    public static void createKillExplosion(Vector3 position, float scale, SpriteRenderer sortingData) {
        GameObject explosion = CombatUnit.createPositionExplosion(position, scale, "CombatKillExplosion");

        SpriteRenderer sr  = explosion.GetComponent<SpriteRenderer>();
        sr.sortingOrder    = sortingData.sortingOrder;
        sr.sortingLayerID  = sortingData.sortingLayerID;
    }

    public static GameObject createPositionExplosion(Vector3 position, float scale, string prefabName) {
        // Objects come from the shared pool, so position and scale are set again on every reuse.
        GameObject explosion          = ObjectPool.instance.get(prefabName);
        explosion.transform.position  = position;
        explosion.transform.localScale= new Vector3(scale, scale, scale);
        return explosion;
    }

    public int getFullHealth() {
        return this.fullHealth;
    }

    public double getHealth() {
        return this.health;
    }

    public virtual bool isAlive() { 
        return this.health > 0d;
    }

    /// <summary>
    /// Uses the same test as isAlive; subclasses can override each one separately.
    /// </summary>
    public virtual bool isPossibleTarget() {
        return this.health > 0d;
    }

    public virtual Vector2 getSize() {
        return Vector2.one;
    }
    
    /// <summary>
    /// Only children tagged CombatFX that carry an AnimScript are handed back to the pool; all
    /// other children stay attached.
    /// </summary>
    protected void releaseObjectsToPool() {
        AnimScript[] animScripts = this.GetComponentsInChildren<AnimScript>();
        foreach (AnimScript animScript in animScripts) {
            if(animScript.gameObject.tag == "CombatFX") {
                ObjectPool.instance.release(animScript.gameObject);
            }
        }
    }
}
