/*
 * Runs one defensive structure during a combat simulation, one cycle at a time, plus the burst
 * timer that paces its shots. init reads the structure's config, sizes its collider and sprites
 * and builds a CombatFire before the first run call. Each run first applies freeze boosts, then
 * keeps or picks a target, then hands control to the first behaviour that claims the cycle:
 * rotating turret, mine countdown, Helion push wave or Esus pulse. Several of these share
 * auxCycleCount as their step counter, and its meaning depends on cfgId. Hits arrive through hit,
 * which updates health and shield, spawns effects and marks the structure destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CombatDefense : CombatUnit
{
    /// <summary>
    /// Cycles a mine counts before it explodes; also the base for orbBombed, which jumps the count
    /// to 15.
    /// </summary>
    private const int ORB_CYCLE_LAG = 35;
    /// <summary>
    /// Fade-in length in cycles, used by the Medusa reveal and by the Esus circle.
    /// </summary>
    private const int ORB_CYCLE_MISSILE_LAG = 20;
    /// <summary>
    /// Cycles Helion waits after firing starts before its wave begins to grow.
    /// </summary>
    private const int HELION_CYCLE_LAG = 8;
    /// <summary>
    /// Distance the Helion wave grows per cycle, and the push applied to each ship it reaches.
    /// </summary>
    private const float HELION_DISTANCE_PER_CYCLE = 0.2f;

    public Transform tSlot;
    public Transform tShieldHealth;
    public SpriteRenderer srStructure;
    public SpriteRenderer srGlow;
    public Canvas canvas;

    /// <summary>
    /// Returned by isAlive. Set false when destroyed, when a mine begins counting down, or by
    /// orbBombed, so a mine stops being alive as soon as it is triggered.
    /// </summary>
    private bool alive = true;
    /// <summary>
    /// Starting at -99 lets the first ripple or spark pass the three-cycle throttle in
    /// createHitShield and createHitSparks at any cycle count.
    /// </summary>
    private int lastShieldRippleCycle = -99;
    private int lastLaserSparksCycle = -99;
    private int lastPlasmaSparksCycle = -99;
    private CfgDefense cfgDefense;
    private CfgShield cfgShield;
    private int cfgId;
    private int shieldLevel;
    private int levelIndex;
    /// <summary>
    /// Shared step counter whose meaning depends on cfgId: reveal step for cfgId 8, countdown for
    /// mines, wave step for Helion, fade step for Esus. Zero means idle for all of them.
    /// </summary>
    private int auxCycleCount;
    /// <summary>
    /// Number of overlapping freeze boosts now covering this structure; run does nothing else while
    /// it is above zero.
    /// </summary>
    private int frozenCount;
    private Transform tTarget;
    private GameObject bulletPrefab;
    private float maxRange;
    private float minRange;
    private float totalHelionTiles;
    private CombatFire cFire;
    private Sprite[] auxAnimSprites;
    private AnimScript freezeHitScript;
    private GameObject esusCircle;

    /// <summary>
    /// Shield value saved by the first overlapping shield freeze and restored when the last one
    /// ends.
    /// </summary>
    private int shieldHealthBeforeFreeze;
    private int shieldFreezingCount;

    /// <summary>
    /// Offsets added to each cfgId 4 shot target, indexed by the shot's position in the current
    /// burst (0 to shotQuantity - 1), so the table covers bursts of up to 12 shots.
    /// </summary>
    private Vector3[] chaosTargetDeviation = new Vector3[] {
        new Vector3( -0.425f,   0.35f,      0f),
        new Vector3(  0.35f,  -0.225f,      0f),
        new Vector3( 0.075f,   -0.1f,       0f),
        new Vector3(  0.45f,    0.4f,       0f),
        new Vector3( 0.575f,   0.05f,       0f),
        new Vector3(-0.725f,    0.1f,       0f),
        new Vector3(-0.275f,    0.1f,       0f),
        new Vector3(-0.0925f, -0.4625f,     0f),
        new Vector3(-0.525f,   -0.3f,       0f),
        new Vector3( -0.295f, 0.6825f,      0f),
        new Vector3( 0.5775f, -0.39175f,    0f),
        new Vector3(     0f,   0.45f,       0f)
    };

    /// <summary>
    /// Must run before run or hit. levelIndex comes from both the HQ level and the structure level,
    /// and is later used for the level badge sprite and getBoostEnergy.
    /// </summary>
    public void init(int cfgId, int level, int shieldLevel, int hqLevel) {
        cfgDefense = Game.instance.getCfgDefense(cfgId);
        cfgShield = Game.instance.getCfgShield();

        this.cfgId = cfgId;
        this.level = level;
        this.shieldLevel = shieldLevel;
        this.levelIndex = cfgDefense.getLevelIndex(hqLevel, level);
        srStructure.transform.localPosition = cfgDefense.getStructureAdjustment();

        BoxCollider2D boxCollider = GetComponent<BoxCollider2D>();
        boxCollider.size = cfgDefense.getSize();

        name = cfgDefense.getCode();

        canvas.transform.localPosition = cfgDefense.getCanvasAdjustment();

        // The generator overrides the collider size from config with a fixed 6 by 6 box and widens
        // its health bar.
        if (this.cfgId == (int)DefenseEnum.GENERATOR) {
            tHealth.parent.localScale = new Vector3(1.4f, 1f, 1f);
            boxCollider.offset = new Vector2(1.7f, 1.7f);
            boxCollider.size   = new Vector2(6f, 6f);
        }
        
        cFire = new CombatFire(new CombatFireInfo(cfgDefense, this.level));
        maxRange = cfgDefense.getMaxRange(this.level);
        minRange = cfgDefense.getMinRange();

        srStructure.sprite = General.getSprite(General.getDefenseGeneralAtlas(), name);
        srAnim = srStructure.transform.Find("Anim").GetComponent<SpriteRenderer>();
        // Sorting order comes from terrain position, so structures lower on screen draw over
        // higher ones; the anim layer sits one above its structure.
        srStructure.sortingOrder = CombatController.getTerrainPositionOrder(transform.localPosition);
        srAnim.sortingOrder = srStructure.sortingOrder + 1;
        srGlow.enabled = false;

        if (cfgDefense.getAnimType() != DefenseAnimEnum.NONE && cfgDefense.getAnimType() != DefenseAnimEnum.AMP) {
            // Helion's anim layer is a tilted circle sprite used as its push-wave ring. It stays
            // hidden until runHelion starts a wave, and its reach is loaded once here from the
            // level's decimal value.
            if (this.cfgId == 7) {
                srAnim.gameObject.SetActive(false);
                srAnim.transform.localPosition = new Vector3(-0.043f, -0.111f);
                srAnim.transform.eulerAngles = new Vector3(45f, 0f, 45f);
                srAnim.sprite = Resources.Load<Sprite>("Generic/Circle-border");
                srAnim.color = new Color(0.067f, 0.851f, 0.863f, 0.412f);
                totalHelionTiles = (float)getDecimalValue();
            } else {
                if (this.cfgId == 12 || this.cfgId == 13) {
                    animSprites = new Sprite[1];
                    animSprites[0] = General.getSprite(CombatController.getAtlas(), name + "-head");
                } else {
                    animSprites = General.getSprites(General.getDefenseGeneralAtlas(), name + "-anim");
                }
                srAnim.transform.localPosition = cfgDefense.getAnimAdjustment();
                srAnim.sprite = animSprites[0];
                spritesLength = animSprites.Length;
                baseAngle = 22.5f;
                
                // cfgId 8 starts untagged and fully transparent, so searches by the "Defense" tag
                // skip it until runMedusaReveal sets the tag at step 12. Its structure shows the
                // first of 11 reveal frames.
                if (this.cfgId == 8) {
                    tag = "Untagged";
                    setDefenseAlpha(0f);
                    srAnim.gameObject.SetActive(false);
                    auxAnimSprites = General.getSprites(CombatController.getAtlas(), name + "-up-anim", 11);
                    srStructure.sprite = auxAnimSprites[0];
                } else if (this.cfgId == 13) {
                    setDefenseAlpha(0f);
                }
            }

        } else {
            srAnim.gameObject.SetActive(false);            
        }

        if (cfgDefense.hasSlot()) {
            tSlot.gameObject.SetActive(true);
            Vector2 slotModelSize = new Vector2(0.01f, 0.0267f);
            float slotScale = 0.35f;
            // Slot offset scales with the config slot size: a slot size of (100, 30) gives an
            // offset of (1.0, 0.801).
            tSlot.localPosition = new Vector3(cfgDefense.getSlotSize().x * slotModelSize.x, cfgDefense.getSlotSize().y * slotModelSize.y , 0f);
            tSlot.localScale = cfgDefense.getSlotSize() * slotScale;
            setSlotLevel();
            setShieldColor();
        } else {
            tSlot.gameObject.SetActive(false);

            // cfgId 12 and 13 drop their tag and move the glow under the structure transform, so
            // the glow follows the structure sprite.
            if (cfgId == 12 || cfgId == 13) {
                tag = "Untagged";
                srGlow.transform.SetParent(srStructure.transform);
                srGlow.transform.localPosition = new Vector3(0.01f, -0.07f, 0f);
                srGlow.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            }
        }

        this.bulletPrefab = Resources.Load<GameObject>("Prefabs/CombatBullet");
        this.fullHealth = cfgDefense.getArmor(this.level);
        this.health = fullHealth;

        // With no shield level, shield health keeps whatever value the base class holds.
        if (this.shieldLevel > 0) {
            this.fullShieldHealth = this.shieldHealth = cfgShield.getArmor(this.shieldLevel);
        }

    }

    /// <summary>
    /// The order matters: boosts first, so a freeze landing this cycle already stops the structure;
    /// then target selection, which every behaviour below reads through tTarget.
    /// </summary>
    public void run(int cycle, List<CombatBoostBase> boosts) {
        runAttackerBoosts(cycle, boosts);

        if (frozenCount > 0) {
            // Medusa freeze;
            return;
        }

        setTarget();

        // Each behaviour checks its own anim type or cfgId and returns false when it does not
        // apply, so at most one of them acts per cycle.
        if(runRotateDefenses(cycle)) {
            return;
        }

        if(runMineDefenses()) {
            return;
        }

        if(runHelion()) {
            return;
        }

        if(runEsus()) {
            return;
        }

    }

    private void runAttackerBoosts(int cycle, List<CombatBoostBase> boosts) {
        // The generator ignores every boost, including freezes.
        if (cfgId == (int)DefenseEnum.GENERATOR) {
            return;
        }

        foreach(CombatBoostBase boost in boosts) {
            if (boost.getCfgId() == 4) {
                CombatFreezeDefenseBoost freezeBoost = (CombatFreezeDefenseBoost) boost;
                // A cfgId 8 structure that has not begun its reveal (auxCycleCount 0) ignores
                // freezes, matching hit, which also ignores it in that state.
                if (!freezeBoost.isApplicable() || (getCfgId() == 8 && auxCycleCount == 0)) {
                    continue;
                }

                if (freezeBoost.getStatusEnum() == BoostStatusEnum.START && effectInRadius(freezeBoost)) {
                    // Only the first overlapping freeze spawns the hit animation and removes the
                    // AMP bonus (cfgId 5) or drops the Esus circle. Later freezes only raise the
                    // count.
                    if (frozenCount == 0) {
                        float scale = getKillExplosionScale();
                        GameObject go = ObjectPool.instance.get("CombatEBombHit", transform);
                        go.transform.position = transform.position;
                        go.transform.localScale = new Vector3(scale, scale, scale);
                        freezeHitScript = go.GetComponent<AnimScript>();

                        if (cfgId == 5) {
                            CombatManager.instance.subAMPBonus(this);
                        } else {
                            releaseEsusCircle();
                        }
                    }
                    frozenCount++;
                } else if (frozenCount > 0 && freezeBoost.getStatusEnum() == BoostStatusEnum.DONE && effectInRadius(freezeBoost)) {
                    frozenCount--;
                    // The hit animation ends and the AMP bonus returns only when the last
                    // overlapping freeze ends.
                    if (frozenCount == 0) {
                        freezeHitScript.finish();
                        if (cfgId == 5) {
                            CombatManager.instance.addAMPBonus(this);
                        }
                    }
                }

            } else if (boost.getCfgId() == 5) {
                CombatFreezeShieldBoost freezeBoost = (CombatFreezeShieldBoost)boost;
                if (!freezeBoost.isApplicable() || (getCfgId() == 8 && auxCycleCount == 0)) {
                    continue;
                }

                // A shield freeze starting in radius turns the shield off; the same boost
                // finishing turns it back on. setShieldFreezeStatus counts overlaps.
                if (freezeBoost.getStatusEnum() == BoostStatusEnum.START && effectInRadius(freezeBoost)) {
                    setShieldFreezeStatus(false);
                } else if (freezeBoost.getStatusEnum() == BoostStatusEnum.DONE && effectInRadius(freezeBoost)) {
                    setShieldFreezeStatus(true);
                }
            }

        }

    }

    private bool effectInRadius(CombatBoostBase boostBase) {
        return boostBase.inRadius(transform.localPosition);
    }

    /// <summary>
    /// Example with two overlapping freezes: the first raises the count to 1, saves shield health
    /// and zeroes it. The second raises it to 2 and leaves the saved value alone. Ending the first
    /// drops the count to 1 and returns early, and ending the second restores the saved value.
    /// </summary>
    private void setShieldFreezeStatus(bool shieldEnabled) {
        if (shieldEnabled) {
            shieldFreezingCount--;
        } else {
            shieldFreezingCount++;
        }

        // With no current shield and nothing saved, there is nothing to hide or restore, so only
        // the counter changes.
        if (shieldHealth <= 0 && shieldHealthBeforeFreeze == 0) {
            return;
        }

        SpriteRenderer lightSprite = tSlot.Find("Shield Light").GetComponent<SpriteRenderer>();

        if (shieldEnabled) {
            if (shieldFreezingCount > 0) {
                return;
            }
            lightSprite.color = getShieldColor();
            this.shieldHealth = shieldHealthBeforeFreeze;
            this.fullShieldHealth = cfgShield.getArmor(this.shieldLevel);
        } else {
            if (shieldFreezingCount < 2) {
                lightSprite.color = UIColor.DARK_SHIELD;
                shieldHealthBeforeFreeze = shieldHealth;
                fullShieldHealth = 0;
                shieldHealth = 0;
            }

        }
        
        // When a shield is restored to full on an undamaged structure, the health bar stays as it
        // was instead of being shown.
        if (shieldEnabled && this.health == this.fullHealth && this.shieldHealth == this.fullShieldHealth) {            
            return;
        }

        tShieldHealth.gameObject.SetActive(shieldEnabled);

    }

    /// <summary>
    /// Claims every cycle for rotating defenses, even with no target. The reveal runs first for
    /// cfgId 8, and the turret turns toward the target, firing only once the current sprite index
    /// matches the target index.
    /// </summary>
    private bool runRotateDefenses(int cycle) {
        if (cfgDefense.getAnimType() != DefenseAnimEnum.ROTATE) {
            return false;
        }

        if (runMedusaReveal(cycle)) {
            return true;
        }

        if (tTarget != null) {
            setTargetIndex(tTarget.localPosition);
            rotateToTarget(cycle);
            if (srTargetIndex == srCurrentIndex) {
                shoot();
            }
        } else {
            // With no target, an unfinished burst is reset and the rest timer keeps running, so
            // the turret is ready sooner when a target arrives.
            cFire.checkAndResetBurst();
            cFire.fireCountdown -= 0.03f;
        }

        return true;
    }

    /// <summary>
    /// Reveal timeline for cfgId 8, which starts on the first cycle with a target and then
    /// continues regardless. Steps 0–20 fade in, and at step 12 it becomes targetable and ships
    /// recalculate targets. Steps 21–60 show reveal frames. Step 61 switches to the turret sprite,
    /// and at 62 this returns false so normal turret logic takes over.
    /// </summary>
    private bool runMedusaReveal(int cycle) {

        if (cfgId != 8 || auxCycleCount > 61 || (tTarget == null && auxCycleCount == 0)) {
            return false;
        }

        if (auxCycleCount <= ORB_CYCLE_MISSILE_LAG) {
            if (auxCycleCount == 12) {
                tag = "Defense";
                CombatManager.instance.setRecalcShipsTarget(true);
            }
            setDefenseAlpha(auxCycleCount / (float)ORB_CYCLE_MISSILE_LAG);
        } else if (auxCycleCount <= (ORB_CYCLE_MISSILE_LAG + 40)) {
            // Frame index runs 1 to 10 over steps 21–60, four steps per frame: step 21 gives 1,
            // step 25 gives 2, step 60 gives 10, all within the 11 frames loaded in init.
            int index = 1 + ((auxCycleCount - ORB_CYCLE_MISSILE_LAG - 1) / 4);
            srStructure.sprite = auxAnimSprites[index];
        } else {
            srStructure.sprite = null;
            UIColor.setAlpha(srAnim, 1f);
            srAnim.gameObject.SetActive(true);
            srAnim.sprite = animSprites[0];
            srCurrentIndex = 14;
            setAnimSprite();
            // Delays the first turret rotation by 5 cycles after the reveal.
            lastRotationCycle = cycle + 5;
        }
        auxCycleCount++;

        return true;
    }

    /// <summary>
    /// Mines wait idle until a target appears. After that, the countdown continues every cycle even
    /// if the target leaves, and the mine explodes at step 35.
    /// </summary>
    private bool runMineDefenses() {
        if (cfgDefense.getAnimType() != DefenseAnimEnum.MINE) {
            return false;
        }

        if (tTarget == null && auxCycleCount == 0) {
            return true;
        }

        if (auxCycleCount >= ORB_CYCLE_LAG) {
            orbExplosion();
        } else { 
            alive = false;
            auxCycleCount++;

            if (cfgId == 13) {
                // cfgId 13 fades in as it counts down: step 7 gives alpha 0.2, and step 35 gives
                // 1.
                setDefenseAlpha(auxCycleCount / (float)ORB_CYCLE_LAG);
            }

        }

        return true;

    }

    /// <summary>
    /// Helion waits for its fire timer, then a lag of 8 cycles, then grows a wave outward one step
    /// per cycle. The wave pushes every ship inside it, and the cycle ends by starting the rest
    /// timer.
    /// </summary>
    private bool runHelion() {
        if (cfgId != 7) {
            return false;
        }

        if (tTarget == null && auxCycleCount == 0) {
            cFire.checkAndResetBurst();
            cFire.fireCountdown -= 0.03f;
            return true;
        }
        
        // Only checked before a wave starts; once auxCycleCount is above zero, the wave runs to
        // the end even if the target is lost.
        if (auxCycleCount == 0 && cFire.fireCountdown > 0) {
            // Wait the duration of the fire when the ship is near.
            cFire.fireCountdown -= 0.03f;
            return true;
        }

        if (auxCycleCount < HELION_CYCLE_LAG) {
            auxCycleCount++;
            return true;
        }

        // Example: with totalHelionTiles 3, totalCycles is round(3 / 0.2) = 15. At wave step 5 the
        // ring scale is 0.8 × 3 × 5/15 = 0.8, and ships from minRange out to 1.0 away are pushed.
        int totalCycles = (int) System.Math.Round(totalHelionTiles / HELION_DISTANCE_PER_CYCLE);
        int cycle = auxCycleCount - HELION_CYCLE_LAG;
        float percentage = (float) cycle / (float) totalCycles;
        float animScale = 0.8f * totalHelionTiles * percentage;
        srAnim.transform.localScale = new Vector3(animScale, animScale, 1f);

        foreach (CombatShip ship in CombatManager.instance.getShips()) {
            float distanceToShip = Vector3.Distance(ship.getLocalPosition(), transform.localPosition);

            if (distanceToShip > (cycle * HELION_DISTANCE_PER_CYCLE) || distanceToShip < minRange) {
                continue;
            }

            Vector3 dir = ship.getLocalPosition() - transform.localPosition;
            // Each reached ship is pushed 0.2 straight away from the structure. The second
            // argument is true only on the wave's final step.
            ship.helionPush(dir.normalized * HELION_DISTANCE_PER_CYCLE, cycle == totalCycles);
        }

        if (cycle < totalCycles) {
            if (auxCycleCount == HELION_CYCLE_LAG) {
                srAnim.gameObject.SetActive(true);
            }
            auxCycleCount++;
        } else  {
            cFire.shotFired();
            auxCycleCount = 0;
            srAnim.gameObject.SetActive(false);
        }

        return true;
    }

    /// <summary>
    /// Esus fades in a looping circle scaled to its range, then on each shot hits every live ship
    /// between minRange and maxRange. Losing the target drops the circle and resets the fade.
    /// </summary>
    private bool runEsus() {
        if (cfgId != 10) {
            return false;
        }

        if (tTarget == null) {
            cFire.checkAndResetBurst();
            cFire.fireCountdown -= 0.03f;
            releaseEsusCircle();
            return true;
        }

        if (esusCircle == null) {
            auxCycleCount = 0;
            esusCircle = ObjectPool.instance.get("CombatEsusCircle");
            esusCircle.GetComponent<AnimScript>().keepLooping = true;
            float scale = 1.1f * maxRange;
            esusCircle.transform.position = transform.position;
            esusCircle.transform.localScale = new Vector3(scale, scale, 1f);
        }
        
        // Fade runs 20 steps. Through the first 10 nothing else happens, and returning false there
        // has no effect because runEsus is the last behaviour in run.
        if (auxCycleCount <= ORB_CYCLE_MISSILE_LAG) {
            auxCycleCount++;
            UIColor.setAlpha(esusCircle.GetComponent<SpriteRenderer>(), auxCycleCount / (float)ORB_CYCLE_MISSILE_LAG);

            if (auxCycleCount <= 10) {
                return false;
            }
        } 

        if (cFire.fireCountdown > 0) {
            cFire.fireCountdown -= 0.03f;
            return true;
        }

        // Esus damage reaches every ship in range, not just the chosen target.
        GameObject[] ships = GameObject.FindGameObjectsWithTag("Ship");

        foreach(GameObject ship in ships) {
            CombatShip shipComp = ship.GetComponent<CombatShip>();
            float distanceToShip = Vector3.Distance(shipComp.getLocalPosition(), transform.localPosition);
            if(!shipComp.isAlive() || distanceToShip > maxRange || distanceToShip < minRange) {
                continue;
            }
            shipComp.hit(cFire.getCombatFireInfo().shotPower);
        }

        cFire.shotFired();
        return true;
    }

    /// <summary>
    /// Also resets auxCycleCount, so the next Esus activation fades in from the start.
    /// </summary>
    private void releaseEsusCircle() {
        if (esusCircle == null) {
            return;
        }
        ObjectPool.instance.release(esusCircle);
        esusCircle.GetComponent<AnimScript>().keepLooping = false;
        esusCircle = null;
        auxCycleCount = 0;
    }

    /// <summary>
    /// Wait until the fire timer runs out, then fire in a loop. If the burst's gap is zero or less,
    /// the whole burst leaves in one cycle. Example: 3 shots, gap 0, rest 1.5 give three bullets
    /// now, then 50 cycles of waiting at 0.03 per cycle.
    /// </summary>
    private void shoot() {
        if (cFire.fireCountdown > 0) {
            cFire.fireCountdown -= 0.03f;
            return;
        }
        
        int srRealIndex = getRealSpriteIndex();

        while (cFire.fireCountdown <= 0) {
            Vector3 shotPosition = cFire.getShotPosition(
                transform.position,
                srCurrentIndex,
                srRealIndex
            );

            GameObject shot = ObjectPool.instance.get(bulletPrefab);
            shot.transform.position = shotPosition;

            if (cfgId == 4 || cfgId == 8) {
                // Medusa, Chaos
                Vector3 diff = (transform.position - tTarget.position) * 0.9f;
                Vector3 target = transform.position - diff;

                if (cfgId == 4) {
                    // Adding deviation when the cell is Chaos
                    Vector3 deviation = chaosTargetDeviation[cFire.getShotIndex()];
                    target += deviation;
                }

                shot.transform.rotation = Quaternion.LookRotation(Vector3.forward, transform.position - target);
                CombatBullet bullet = shot.GetComponent<CombatBullet>();
                bullet.launch(target, cFire.getCombatFireInfo());

                if (cfgId == 4) {
                    // Caps how many targets a cfgId 4 bullet may affect: level 5 gives 6, level 7
                    // gives 10.
                    bullet.setTargetLimitCount(6 + (this.level - 5) * 2);
                }

            } else {
                shot.transform.rotation = Quaternion.LookRotation(Vector3.forward, transform.position - tTarget.position);
                CombatBullet bullet = shot.GetComponent<CombatBullet>();
                bullet.launch(tTarget, cFire.getCombatFireInfo());

                if (cfgId == 9) {
                    // For cfgId 9: level 2 gives 8, level 4 gives 12.
                    bullet.setTargetLimitCount(8 + (this.level - 2) * 2);
                }
            }
            
            cFire.shotFired();
        }

    }

    /// <summary>
    /// Damages every live ship within 1.5 times maxRange, measured from the structure, not from the
    /// explosion sprite raised 0.8 above it. The mine then becomes a destroyed mine sprite.
    /// </summary>
    private void orbExplosion() {
        Vector3 pos = transform.position;
        pos.y += 0.8f;
        createPositionExplosion(pos, 1.8f, "CombatOrbExplosion");

        GameObject[] ships = GameObject.FindGameObjectsWithTag("Ship");

        foreach (GameObject ship in ships) {
            float distanceToShip = Vector3.Distance(transform.localPosition, ship.transform.localPosition);
            if (ship.GetComponent<CombatShip>().isAlive() && distanceToShip <= maxRange * 1.5f) {
                ship.GetComponent<CombatShip>().hit(cFire.getCombatFireInfo().shotPower);
            }
        }
        releaseObjectsToPool();
        
        setAsDestroyed(false);
    }

    /// <summary>
    /// Removes the structure from the manager and hides its canvas. With withSlot true, the
    /// structure is hidden and the slot shows its destroyed sprite with all slot children off;
    /// otherwise the structure itself shows the destroyed mine sprite.
    /// </summary>
    private void setAsDestroyed(bool withSlot) {
        CombatManager.instance.removeDefense(this);
        releaseEsusCircle();

        name += " destroyed";
        tag = "Untagged";

        transform.Find("AxisAdjustment/Canvas").gameObject.SetActive(false);

        if (frozenCount > 0) {
            freezeHitScript.finish();
        }

        if (withSlot) {
            srStructure.gameObject.SetActive(false);
            Transform tSlot = transform.Find("AxisAdjustment/Slot");
            tSlot.GetComponent<SpriteRenderer>().sprite = CombatManager.spSlotDestroyed;
            foreach (Transform c in tSlot) {
                c.gameObject.SetActive(false);
            }
        } else {
            srStructure.sprite = CombatManager.spMineDestroyed;
            srAnim.gameObject.SetActive(false);
            srGlow.enabled = false;
        }
    }

    public override bool hit(CombatBullet bullet) {
        // An unrevealed cfgId 8 takes no damage and only reports whether it was already at zero
        // health.
        if (getCfgId() == 8 && auxCycleCount == 0) {
            // Medusa never shows up its real resistance. 
            return health <= 0;
        }

        // The shield state is read before the hit is applied, so effects reflect the shield as the
        // bullet reached it.
        bool destroyedShield = shieldHealth <= 0;
        bool destroyed = base.hit(bullet);

        if (destroyed) {
            this.alive = false;
            if (bullet.getShowFX()) {
                createKillExplosion(transform.position, getKillExplosionScale(), srAnim);
            }

            releaseObjectsToPool();
            // Hide slot and, on Generator case, remove it

            if (cfgId == (int)DefenseEnum.GENERATOR) {
                CombatManager.instance.removeDefense(this);
                Object.Destroy(gameObject);
            } else {
                setAsDestroyed(true);
            }

        } else {
            if (bullet.getShowFX()) {
                // Plasma always makes sparks, lasers only when the shield was already down. Other
                // bullet types ripple the shield while it was still up and show nothing once it is
                // down.
                if (bullet.getType() == ShotEnum.PLASMA_RAY || bullet.getType() == ShotEnum.PLASMA_DISK
                    || (destroyedShield && bullet.getType() == ShotEnum.LASER_RAY)) {
                    createHitSparks(bullet.getType());
                } else if (!destroyedShield) {
                    createHitShield();
                }
            }
            CombatManager.instance.defenseHit(this, bullet.isBoost);
        }

        return destroyed;
    }

    /// <summary>
    /// Only for cfgId 12 and 13: jumps the mine countdown to step 15, so it explodes 20 cycles
    /// later instead of 35, even with no target nearby.
    /// </summary>
    public void orbBombed() {
        if (cfgId != 12 && cfgId != 13) {
            return;
        }
        this.alive = false;
        auxCycleCount = 15;
    }

    /// <summary>
    /// Range is a ring: closer than minRange is out of range as well as beyond maxRange.
    /// </summary>
    public bool isInRange(Vector3 target) {
        float distance = Vector3.Distance(transform.localPosition, target);
        return distance <= maxRange && distance >= minRange;
    }

    /// <summary>
    /// Keeps the current target while it stays targetable and in range. Otherwise it picks the
    /// nearest targetable ship in range, and on equal distance keeps the first one found.
    /// </summary>
    private void setTarget() {
        // Validate if the previous target is still in the path ship's
        if (tTarget != null && tTarget.GetComponent<CombatUnit>().isPossibleTarget()
            && isInRange(tTarget.localPosition)) {
            return;
        }

        tTarget = null;
        float shortestDistance = 0f;
        Transform tClosestTarget = null;

        GameObject[] ships = GameObject.FindGameObjectsWithTag("Ship");

        foreach (GameObject ship in ships) {
            float distanceToShip = Vector3.Distance(transform.localPosition, ship.transform.localPosition);

            if (ship.GetComponent<CombatUnit>().isPossibleTarget() && distanceToShip <= maxRange
                && distanceToShip >= minRange) {
                if (tClosestTarget == null || shortestDistance > distanceToShip) {
                    tClosestTarget = ship.transform;
                    shortestDistance = distanceToShip;
                }
            }
        }

        tTarget = tClosestTarget;
    }

    private void createHitShield() {
        // Throttle: after a ripple at cycle 100, hits at cycles 101–103 show none, and the next
        // can appear at 104.
        if (this.lastShieldRippleCycle >= CombatManager.instance.getCycleCount() - 3) {
            return;
        }

        this.lastShieldRippleCycle = CombatManager.instance.getCycleCount();
        GameObject go = ObjectPool.instance.get("CombatShieldRipple", tSlot);

        Vector3 pos = tSlot.position;
        string rippleSpriteName = "shield-ripple";
        // cfgId 10 uses its own ripple sprite, placed higher on the slot.
        if (cfgDefense.getId() == 10) {
            rippleSpriteName = "tower-shield-ripple";
            pos.x += 0.02f;
            pos.y += 0.56f;
        } else {
            pos.x += 0.04f;
            pos.y += 0.17f;
        }

        go.transform.position = pos;
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        sr.sortingOrder = srAnim.sortingOrder + 1;
        sr.color = getShieldColor();
        sr.sprite = General.getSprite(CombatController.getAtlas(), rippleSpriteName + "-0");
    }
    
    /// <summary>
    /// Lasers and plasma have separate throttle timers with the same three-cycle window as the
    /// shield ripple.
    /// </summary>
    private void createHitSparks(ShotEnum bulletType) {
        string prefabName;

        if (bulletType == ShotEnum.LASER_RAY) {
            if (this.lastLaserSparksCycle >= CombatManager.instance.getCycleCount() - 3) {
                return;
            }
            this.lastLaserSparksCycle = CombatManager.instance.getCycleCount();
            prefabName = "CombatLaserSparks";
        } else {
            if (this.lastPlasmaSparksCycle >= CombatManager.instance.getCycleCount() - 3) {
                return;
            }
            this.lastPlasmaSparksCycle = CombatManager.instance.getCycleCount();
            prefabName = "CombatPlasmaSparks";
        }
        // The Generator does not show its slot
        GameObject go = ObjectPool.instance.get(prefabName, cfgId == (int)DefenseEnum.GENERATOR ? srStructure.transform : tSlot);
        go.transform.position = tSlot.position;
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        sr.sortingOrder = srAnim.sortingOrder + 1;
        sr.sortingLayerID = srAnim.sortingLayerID;
        
    }

    /// <summary>
    /// Bullet types not listed use the default burst effect at scale 1.
    /// </summary>
    private void createShootFx(BulletEnum bulletType, Quaternion rotation) {
        string fxName = "CombatShootBurst";
        float fxScale = 1;

        switch (bulletType) {
            case BulletEnum.HYDRA:
                fxScale = 3;
                fxName = "CombatShotHydra";
                break;
            case BulletEnum.CRONUS:
                fxName = "CombatShotExplosion";
                break;
            case BulletEnum.PBW:
                fxScale = 4;
                fxName = "CombatShotPBW";
                break;
            case BulletEnum.MEDUSA:
                fxScale = 1;
                fxName = "CombatShotMedusa";
                break;
        }
        
        Object shootFxPrefab = Resources.Load("Prefabs/" + fxName);

        GameObject shootFx = (GameObject) Object.Instantiate(shootFxPrefab, srAnim.transform);

        shootFx.transform.position = srAnim.transform.position;
        shootFx.transform.rotation = rotation;
        shootFx.transform.localScale = new Vector3(fxScale, fxScale, 1f);
    }

    /// <summary>
    /// Hides only the shield light; shield health values are left unchanged.
    /// </summary>
    public void killShield() {
        // N-Shield Case
        SpriteRenderer spLight = tSlot.Find("Shield Light").GetComponent<SpriteRenderer>();
        spLight.gameObject.SetActive(false);
    }

    private void setShieldColor() {
        SpriteRenderer spLight = tSlot.Find("Shield Light").GetComponent<SpriteRenderer>();
        if (shieldLevel > 0) {
            spLight.gameObject.SetActive(true);
            Color colorLight = getShieldColor();
            // Keeps the light's current alpha and takes only the hue from the shield level.
            colorLight.a = spLight.color.a;
            spLight.color = colorLight;
        } else {
            spLight.gameObject.SetActive(false);
        }
    }

    private void setSlotLevel() {
        SpriteRenderer spLevel = tSlot.Find("Level").GetComponent<SpriteRenderer>();
        if (level > 0) {
            spLevel.gameObject.SetActive(true);
            spLevel.sprite = cfgDefense.getLevelSprite(levelIndex);
        } else {
            spLevel.gameObject.SetActive(false);
        }
    }

    private Color getShieldColor() {
        return cfgShield.getColor(this.shieldLevel);
    }

    /// <summary>
    /// Example: a structure 3 wide gets an explosion scale of 1.8; the generator always uses 2.
    /// </summary>
    private float getKillExplosionScale() {
        return cfgId == (int)DefenseEnum.GENERATOR ? 2f : cfgDefense.getSize().x * 0.6f;
    }

    public override int getCfgId() {
        return cfgId;
    }

    public override Vector2 getSize() {
        return cfgDefense.getSize();
    }

    public double getDecimalValue() {
        return cfgDefense.getLevelInfo(level).getDecimalValue();
    }

    /// <summary>
    /// Bonus changes power and, for Helion, wave reach. The glow stays on until subAMPBonus finds
    /// no bonus left.
    /// </summary>
    public void addAMPBonus(double bonus) {
        cFire.getCombatFireInfo().addPowerBonus(bonus);
        setHelionTotalTiles();
        srGlow.enabled = true;
    }

    public void subAMPBonus(double bonus) {
        cFire.getCombatFireInfo().subPowerBonus(bonus);
        setHelionTotalTiles();

        if (!cFire.getCombatFireInfo().hasBonus()) {
            srGlow.enabled = false;
        }
    }

    private void setHelionTotalTiles() {
        if (cfgId != 7) {
            return;
        }
        float helionTiles = (float)getDecimalValue();
        // Bonus reach applies only to the part beyond the level-0 max range. Example: tiles 4,
        // level-0 range 2, bonus 0.25 give 0.5 more, so the total is 4.5.
        float helionBonusTiles = (float)NumberUtils.round(cFire.getCombatFireInfo().getPowerBonus() * (helionTiles - cfgDefense.getMaxRange(0)), 2);

        this.totalHelionTiles = helionTiles + helionBonusTiles;
    }

    /// <summary>
    /// The generator's health is set from a total supplied by the caller rather than from its own
    /// armor config.
    /// </summary>
    public void setGeneratorHealth(int totalDefensesHealth) {
        if (cfgId != (int)DefenseEnum.GENERATOR) {
            return;
        }
        this.fullHealth = totalDefensesHealth;
        this.health = fullHealth;
    }

    public void subGeneratorHealth(int health) {
        if (cfgId != (int)DefenseEnum.GENERATOR) {
            return;
        }
        // The health bar appears on the first damage, while health still equals full.
        if (this.health == fullHealth) {
            tHealth.gameObject.SetActive(true);
        }
        this.health -= health;
        if (this.health < 0) {
            this.health = 0;
        }

        // Example: 300 health left of 1200 fills the bar to 0.25.
        tHealth.Find("Health Bar").GetComponent<Image>().fillAmount = (float)(this.health / (float)fullHealth);
    }

    public override bool isAlive() {
        return alive;
    }

    /// <summary>
    /// The generator and cfgId 12 and 13 give no energy. Others give levelIndex minus 2, at least
    /// 1: levelIndex 1 gives 1, levelIndex 5 gives 3.
    /// </summary>
    public int getBoostEnergy() {
        switch (cfgDefense.getId()) {
            case (int)DefenseEnum.GENERATOR:
            case 12:
            case 13:
                return 0;
            default:
                return Mathf.Max(1, this.levelIndex - 2);
        }
    }

    /// <summary>
    /// Applies to every child sprite renderer, including slot and glow, and keeps each one's own
    /// color.
    /// </summary>
    private void setDefenseAlpha(float alpha) {
        SpriteRenderer[] defenseSprites = GetComponentsInChildren<SpriteRenderer>();
        Color c;

        foreach (SpriteRenderer sr in defenseSprites) {
            c = sr.color;
            c.a = alpha;
            sr.color = c;
        }
    }

}

/// <summary>
/// Paces shots in bursts. shotsCountdown counts shots left in the current burst, and fireCountdown
/// is the time until the next shot. Callers lower fireCountdown by 0.03 each cycle and call
/// shotFired after each shot.
/// </summary>
public class CombatFire {
    public float fireCountdown;
    private CombatFireInfo fireInfo;
    private int shotsCountdown;
    private int firePointIndex;

    public CombatFire(CombatFireInfo fireInfo) {
        this.fireInfo = fireInfo;
        shotsCountdown = this.fireInfo.shotQuantity;
    }

    public CombatFireInfo getCombatFireInfo() {
        return fireInfo;
    }

    /// <summary>
    /// Zero-based position of the next shot in the burst: with 4 shots and 3 left, it is 1.
    /// </summary>
    public int getShotIndex() {
        return fireInfo.shotQuantity - shotsCountdown;
    }

    /// <summary>
    /// Mid-burst, the next shot waits the gap. After the last shot, the count refills, the rest
    /// time applies and fire points start over.
    /// </summary>
    public void shotFired() {
        this.shotsCountdown--;
        if(shotsCountdown <= 0) {
            this.shotsCountdown = fireInfo.shotQuantity;
            this.fireCountdown = fireInfo.unitRestSeconds;
            this.firePointIndex = 0;
        } else {
            this.fireCountdown = fireInfo.shotGapSeconds;
        }
    }

    /// <summary>
    /// Only acts on a burst left unfinished with its timer already out. The rest minus gap leaves
    /// the same total pause the burst would have had if its next gap had already passed.
    /// </summary>
    public void checkAndResetBurst() {
        // Reset when there are no targets
        if (fireCountdown > 0 || this.shotsCountdown == fireInfo.shotQuantity) {
            return;
        }
        this.shotsCountdown = fireInfo.shotQuantity;
        this.fireCountdown = fireInfo.unitRestSeconds - fireInfo.shotGapSeconds;
        this.firePointIndex = 0;
    }

    /// <summary>
    /// fireInfo advances firePointIndex through the ref, so successive shots can come from
    /// different fire points until shotFired resets it.
    /// </summary>
    public Vector3 getShotPosition(Vector3 unitPosition, int srCurrentIndex, int srRealIndex) {
        return fireInfo.getShotPosition(unitPosition, srCurrentIndex, srRealIndex, ref firePointIndex);
    }

}
