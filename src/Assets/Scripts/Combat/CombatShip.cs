/*
 * Runs one attacking ship in the fixed-step combat loop. init copies stats from a CombatShipInfo,
 * and run is then called once per cycle with the active boosts. A new ship first plays a ten-cycle
 * warp entry. After that, each cycle it applies flare and heal boosts, stays frozen while an
 * electric-bomb hit lasts, picks a flare position or the nearest possible "Defense" unit, then
 * turns, moves and fires. posTarget and tTarget are never both set, and getTargetPosition reads
 * whichever one is. The hit overloads take damage and remove and destroy the ship when health
 * reaches zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CombatShip : CombatUnit {
	public SpriteRenderer srThruster, srShadow;
	public Canvas canvas;

	protected CombatShipInfo shipInfo;
	protected List<CombatFire> combatFireList = new List<CombatFire>();

	private Transform tTarget;
	/// <summary>
	/// Position target from init or a flare; setPositionTarget and setDefenseTarget each clear the
	/// other target.
	/// </summary>
	private Vector3? posTarget;
	/// <summary>
	/// Flips on every setThruster call above 0.8 acceleration, so the thruster alpha alternates and
	/// flickers.
	/// </summary>
	private bool thursterMode = true;
	private Sprite[] thrusterSprites;
	private Vector2[] thrusterPositions;

	private float fullSpeed, currentSpeed, acc;
	private GameObject bulletPrefab;
	private int shootsFired;
	protected bool inWarpSpeed = true;
	private int warpIniStep;
	/// <summary>
	/// Stays -1 for ships other than cfg id 7, so the countdown test in run never passes for them.
	/// </summary>
	private int thorInvisibilyCycles = -1;
	/// <summary>
	/// Zero means visible. For cfg id 7 it starts at the full count, the first shot lowers it by
	/// one, and run then counts it down to zero.
	/// </summary>
	private int invisibleCycleCount;
	/// <summary>
	/// Cycle at which an electric-bomb freeze ends. The starting 0 means the ship is not frozen.
	/// </summary>
	private int eBombReleaseCycle;
	protected bool isFlaredTarget, isUnderHelionEffect;
	private AnimScript eBombHitScript;
	private UIAnimation plasmaAnim;

	public virtual void init(CombatShipInfo shipInfo, Vector3 posTarget) {
		this.shipInfo = shipInfo;
		name = this.shipInfo.code;
		currentSpeed = fullSpeed = this.shipInfo.speed * 0.6f;
		foreach (CombatFireInfo fire in this.shipInfo.fireInfos) {
			this.combatFireList.Add(new CombatFire(fire));
		}

		animSprites = this.shipInfo.getAnimSprites();
		spritesLength = animSprites.Length;

		canvas.transform.localPosition = this.shipInfo.getCanvasAdjustment();
		baseAngle = 22.5f;

		// The ship starts on frame 8, and srCurrentIndex is set to match so rotation starts from
		// the frame actually shown.
		srAnim.sprite = animSprites[8];
		srCurrentIndex = 8;
		// setThrusters fills both arrays by ref. They stay null when there is no thruster config,
		// and setThruster then does nothing.
		if (this.shipInfo.setThrusters(ref this.thrusterPositions, ref this.thrusterSprites)) {
			srThruster.gameObject.SetActive(true);
		}

		this.bulletPrefab = Resources.Load<GameObject>("Prefabs/CombatBullet");
		srShadow.transform.localScale = this.shipInfo.getShadowScale();
		srShadow.transform.localPosition = this.shipInfo.getShadowPos();

		fullHealth = this.shipInfo.armor;
		this.health = fullHealth;
		setPositionTarget(posTarget);
		// Reference cycle for runWarpDeployment: warp step = current cycle minus this value.
		this.warpIniStep = CombatManager.instance.getCycleCount();
		this.lastRotationCycle = CombatManager.instance.getCycleCount();

		if (getCfgId() == 7) {
			// Seconds are turned into 0.03 s cycles, e.g. 3 s / 0.03 = 100 cycles.
			thorInvisibilyCycles = Mathf.RoundToInt(Game.prop(PropertyEnum.THOR_INVISIBILITY_SECONDS) / 0.03f);
			invisibleCycleCount = thorInvisibilyCycles;
		}
	}

	public void setFinalWarpCycle() {
		// Moves the warp reference back 15 cycles, so the next warp step index is already past 9
		// and the warp ends at once.
		warpIniStep -= 15;
	}

	public virtual void run(int cycle, List<CombatBoostBase> boosts, List<CombatMSAbilityBase> msAbilities, bool recalcTarget) {
		if (this.inWarpSpeed) {
			runWarpDeployment(cycle, boosts);
			return;
		}

		// Boosts are applied before the freeze check, so flares still retarget and heals still
		// land on a frozen ship.
		runBoosts(boosts);
		if (isUnderEBomb(cycle)) {
			return;
		}

		// Only runs once the first shot has started the countdown (see shoot). When it reaches
		// zero, the tint from setFade is replaced by plain white and the ship becomes targetable
		// again.
		if (invisibleCycleCount > 0 && invisibleCycleCount < thorInvisibilyCycles) {
			invisibleCycleCount--;
			if (invisibleCycleCount == 0) {
				this.srAnim.color = UIColor.WHITE;
			}
		}

		setTarget();
		if (this.tTarget == null && posTarget == null) {
			return;
		}
		rotateToTarget(cycle);
		var distance = moveShip(recalcTarget);
		// moveShip clears both targets when its range recheck finds no defense.
		if (this.tTarget == null && posTarget == null) {
			return;
		}

		// The ship fires only when its frame is within one index of the frame that faces the
		// target and the target is within weapon range.
		if (this.tTarget != null && Math.Abs(this.srTargetIndex - this.srCurrentIndex) <= 1 && distance <= this.shipInfo.range) {
			this.shoot();
			this.isFlaredTarget = false;
		} else if (posTarget != null && distance <= 1) {
			this.posTarget = null;
			this.isFlaredTarget = false;
		} else {
			// Weapons that did not fire still count down, so they reload while the ship is moving.
			foreach (var fire in this.combatFireList) {
				fire.checkAndResetBurst();
				fire.fireCountdown -= 0.03f;
			}
		}
	}

	/// <summary>
	/// Warp steps 0 to 9 move and fade the ship. From step 10 it leaves warp at quarter
	/// acceleration, drops the init position target and joins any flare already running. Step 10
	/// itself still gets the default warp position and full fade.
	/// </summary>
	private void runWarpDeployment(int cycle, List<CombatBoostBase> boosts) {
		int cycleIndex = cycle - this.warpIniStep;

		transform.position = this.getWarpPosition(cycleIndex);
		if (cycleIndex >= 10) {
			this.acc = 0.25f;
			this.inWarpSpeed = false;
			posTarget = null;
			checkGoingBoosts(boosts);
		}
	}

	/// <summary>
	/// cfg id 3 is treated as a flare. Unlike runBoosts, this also accepts GOING and skips
	/// isApplicable, so a ship that arrives during a flare follows it.
	/// </summary>
	private void checkGoingBoosts(List<CombatBoostBase> boosts) {
		foreach (var boost in boosts) {
			if (boost.getCfgId() == 3) {
				if (boost.getStatusEnum() == BoostStatusEnum.START || boost.getStatusEnum() == BoostStatusEnum.GOING) {
					var flareBoost = (CombatFlareBoost)boost;
					isFlaredTarget = true;
					if (flareBoost.getIsPosition()) {
						this.setPositionTarget(flareBoost.getPosition());
					} else {
						this.setDefenseTarget(flareBoost.getTargetTransform());
					}
				}
			}
		}
	}

	private void runBoosts(List<CombatBoostBase> boosts) {
		foreach (var boost in boosts) {
			if (boost.getCfgId() == 3) {
				var flareBoost = (CombatFlareBoost)boost;
				if (!flareBoost.isApplicable()) {
					continue;
				}
				if (flareBoost.getStatusEnum() == BoostStatusEnum.START) {
					isFlaredTarget = true;
					if (flareBoost.getIsPosition()) {
						this.setPositionTarget(flareBoost.getPosition());
					} else {
						this.setDefenseTarget(flareBoost.getTargetTransform());
					}
				} else if (flareBoost.getStatusEnum() == BoostStatusEnum.DONE) {
					isFlaredTarget = false;
					if (tTarget != null) {
						if (this.tTarget == flareBoost.getTargetTransform()) {
							var distance = Vector3.Distance(transform.localPosition, getTargetPosition());
							if (distance > shipInfo.range) {
								tTarget = null;
							}
						}
					} else {
						posTarget = null;
					}
				}
			} else if (boost.getCfgId() == 1) {
				if (health >= fullHealth) {
					continue;
				}
				var healBoost = (CombatHealBoost)boost;
				// Health is clamped to full, e.g. 90 + 25 = 115 becomes 100, and the bar is
				// redrawn from the new fraction.
				if (healBoost.isInBurst() && boost.inRadius(transform.localPosition)) {
					this.health += healBoost.getPowerPerBurst();
					if (health > fullHealth) {
						this.health = fullHealth;
					}
					tHealth.Find("Health Bar").GetComponent<Image>().fillAmount = (float)(this.health / (float)fullHealth);
				}
			}
		}
	}

	/// <summary>
	/// Returns true for every cycle before the release cycle. Two cycles before release it finishes
	/// the hit animation.
	/// </summary>
	private bool isUnderEBomb(int cycle) {
		if (eBombReleaseCycle > 0 && cycle < eBombReleaseCycle) {
			if (cycle == eBombReleaseCycle - 2) {
				eBombHitScript.finish();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// The translate happens now. isUnderHelionEffect makes the next moveShip skip its own step. On
	/// the final push the ship re-aims and restarts from zero acceleration.
	/// </summary>
	public void helionPush(Vector3 pushDistance, bool isFinalPush) {
		this.isUnderHelionEffect = true;
		transform.Translate(pushDistance);
		if (isFinalPush) {
			if (posTarget != null || tTarget != null) {
				this.setTargetIndex(this.getTargetPosition());
			}
			this.acc = 0f;
		}
	}

	/// <summary>
	/// Returns the distance measured before this cycle's step. It returns 0 when the range recheck
	/// leaves no target, and run then stops because both targets are null.
	/// </summary>
	private float moveShip(bool recalcTarget) {
		var distance = Vector3.Distance(transform.localPosition, getTargetPosition());

		if (isUnderHelionEffect) {
			this.isUnderHelionEffect = false;
			return distance;
		}

		// Only on recalc cycles, and never while a flare holds the target: a target beyond range
		// is dropped and the nearest defense is chosen again.
		if (recalcTarget && (!isFlaredTarget && (distance > shipInfo.range))) {
			tTarget = null;
			posTarget = null;
			setTarget();
			if (tTarget == null && posTarget == null) {
				return 0;
			}
			distance = Vector3.Distance(transform.localPosition, getTargetPosition());
		}

		setSpeed(distance);
		setThruster();
		// Distance covered per 0.03 s cycle at the current speed.
		var step = this.currentSpeed * 0.03f;

		var translatePos = (getTargetPosition() - transform.localPosition);
		transform.Translate(translatePos.normalized * step);
		return distance;
	}

	/// <summary>
	/// Each step adds to the current position. Steps 1 to 9 raise the ship by 8.0 units in total,
	/// slowing as they go, while the fade rises from 0.1 to 0.95.
	/// </summary>
	private Vector3 getWarpPosition(int cycleIndex) {
		var pos = transform.position;
		switch (cycleIndex) {
		case 0:
			this.acc = 1f;
			setThruster();
			this.setFade(0.1f);
			return new Vector3(pos.x, pos.y, pos.z);

		case 1:
			this.setFade(0.3f);
			return new Vector3(pos.x, pos.y + 2f, pos.z);

		case 2:
			this.setFade(0.5f);
			return new Vector3(pos.x, pos.y + 1.8f, pos.z);

		case 3:
			this.setFade(0.6f);
			return new Vector3(pos.x, pos.y + 1.45f, pos.z);

		case 4:
			this.setFade(0.7f);
			return new Vector3(pos.x, pos.y + 1.15f, pos.z);

		case 5:
			this.setFade(0.75f);
			return new Vector3(pos.x, pos.y + 0.85f, pos.z);

		case 6:
			this.setFade(0.8f);
			return new Vector3(pos.x, pos.y + 0.4f, pos.z);

		case 7:
			this.setFade(0.85f);
			return new Vector3(pos.x, pos.y + 0.2f, pos.z);

		case 8:
			this.setFade(0.9f);
			return new Vector3(pos.x, pos.y + 0.1f, pos.z);

		case 9:
			this.setFade(0.95f);
			return new Vector3(pos.x, pos.y + 0.05f, pos.z);

		default:
			this.setFade(1f);
			return new Vector3(pos.x, pos.y + 0.05f, pos.z);
		}
	}

	private void setFade(float value) {
		// cfg id 7 gets a scaled tint whose alpha stays at most 0.588. Other ships use alpha =
		// value and a red channel capped at 1. The thruster follows value, and the shadow gets a
		// quarter of it.
		if (getCfgId() == 7) {
			this.srAnim.color = new Color(value * 0.639f, value * 0.831f, value * 0.957f, value * 0.588f);
		} else {
			this.srAnim.color = new Color(Mathf.Min(1f, value * 1.2f), 1f, 1f, value);
		}
		UIColor.setAlpha(this.srThruster, value);
		UIColor.setAlpha(this.srShadow, value * 0.25f);
	}

	public float getLife() {
		// Gives the health fraction rounded by NumberUtils.ceil to two places, e.g. 37/120 ≈
		// 0.308.
		return NumberUtils.ceil((float)(this.health / (float)this.fullHealth), 2);
	}

	/// <summary>
	/// A weapon still cooling down only ticks by 0.03 s. A ready weapon keeps firing pooled bullets
	/// until shotFired makes its countdown positive again.
	/// </summary>
	private void shoot() {
		int spriteIndex = getRealSpriteIndex();

		foreach (var fire in this.combatFireList) {
			if (fire.fireCountdown > 0f) {
				fire.fireCountdown -= 0.03f;
				continue;
			}

			while (fire.fireCountdown <= 0f) {
				var pos = fire.getShotPosition(transform.position, this.srCurrentIndex, spriteIndex);
				var go = ObjectPool.instance.get(this.bulletPrefab);
				go.transform.position = pos;
				go.transform.rotation = Quaternion.LookRotation(Vector3.forward, transform.position - this.tTarget.position);

				var bullet = go.GetComponent<CombatBullet>();
				bullet.launch(this.tTarget, fire.getCombatFireInfo());
				fire.shotFired();
				shootsFired++;
			}
		}

		// The first shot of a cfg id 7 ship starts its visibility countdown.
		if (invisibleCycleCount == thorInvisibilyCycles) {
			invisibleCycleCount--;
		}
	}

	#region setter/getter
	public override int getCfgId() {
		return this.shipInfo.getCfgId();
	}

	/// <summary>
	/// An electric bomb freezes the ship instead of doing base damage. For other bullets, a death
	/// releases pooled objects, unregisters the ship and destroys it, and the explosion is shown
	/// only if the bullet asks for it.
	/// </summary>
	public override bool hit(CombatBullet bullet) {
		if (bullet.getType() == ShotEnum.ELECTRIC_BOMB) {
			return eBombHit(bullet.getFreezeCycles());
		}
		bool isDead = base.hit(bullet);
		if (isDead) {
			if (bullet.getShowFX()) {
				createKillExplosion(transform.position, getKillExplosionScale(), this.srAnim);
			}
			releaseObjectsToPool();
			CombatManager.instance.removeShip(this);
			Destroy(this.gameObject);
		}
		return isDead;
	}

	public virtual void hit(int power) {
		// The health bar is shown on the first damage taken from full health.
		if (this.health == this.fullHealth) {
			tHealth.gameObject.SetActive(true);
		}
		if (power > 0) {
			this.health -= power;
			if (this.health < 0) {
				this.health = 0;
			}
			tHealth.Find("Health Bar").GetComponent<Image>().fillAmount = (float)(this.health / (float)this.fullHealth);
		}
		// This runs even when power is 0, so a ship already at zero health is still removed.
		if (this.health <= 0) {
			createKillExplosion(transform.position, getKillExplosionScale(), srAnim);
			releaseObjectsToPool();
			CombatManager.instance.removeShip(this);
			Destroy(this.gameObject);
		}
	}

	private bool eBombHit(int totalFreezeCycles) {
		var currentCycle = CombatManager.instance.getCycleCount();
		// A new freeze spawns the hit effect and zeroes speed. A hit during a running freeze only
		// pushes the release cycle later and keeps the existing effect.
		if (currentCycle > eBombReleaseCycle) {
			var scale = getKillExplosionScale();
			var fx = ObjectPool.instance.get("CombatEBombHit", transform);
			fx.transform.position = transform.position;
			fx.transform.localScale = new Vector3(scale, scale, scale);
			this.eBombHitScript = fx.GetComponent<AnimScript>();
			this.currentSpeed = this.acc = 0;
		}
		eBombReleaseCycle = currentCycle + totalFreezeCycles;
		return this.health <= 0;
	}

	private void setTarget() {
		// A position target, or a defense that is still a possible target, is kept. Otherwise a
		// linear scan finds the nearest possible defense, and null is passed when there is none.
		if (posTarget != null || (tTarget != null && tTarget.GetComponent<CombatUnit>().isPossibleTarget())) {
			return;
		}
		float closerDistance = 0;
		Transform nearestDefense = null;
		var defenseList = GameObject.FindGameObjectsWithTag("Defense");
		foreach (var go in defenseList) {
			var distance = Vector3.Distance(transform.localPosition, go.transform.localPosition);
			if (!go.GetComponent<CombatUnit>().isPossibleTarget()) {
				continue;
			}
			if (nearestDefense == null || closerDistance > distance) {
				nearestDefense = go.transform;
				closerDistance = distance;
			}
		}
		setDefenseTarget(nearestDefense);
	}

	private void setPositionTarget(Vector3 positionTarget) {
		posTarget = positionTarget;
		tTarget = null;
		this.setTargetIndex(positionTarget);
	}

	private void setDefenseTarget(Transform tDefenseTarget) {
		// A defense that is not a possible target is refused and the previous target is kept.
		// Passing null clears both targets.
		if (tDefenseTarget != null) {
			if (!tDefenseTarget.GetComponent<CombatUnit>().isPossibleTarget()) {
				return;
			}
		}

		tTarget = tDefenseTarget;
		posTarget = null;
		if (tDefenseTarget == null) {
			return;
		}
		setTargetIndex(tTarget.localPosition);
	}

	/// <summary>
	/// Callers must check that one target is set; with both null this dereferences a null tTarget.
	/// </summary>
	private Vector3 getTargetPosition() {
		if (posTarget != null) {
			return (Vector3)posTarget;
		}
		return tTarget.localPosition;
	}

	private void setSpeed(float distance) {
		// Against a defense in range, speed follows distance inside the outer 20% band. With range
		// 10 the band starts at 8, so distance 9 gives acc 0.5 and distance 8 or less stops the
		// ship. Otherwise acc rises 0.1 per cycle.
		if (this.posTarget == null && distance < shipInfo.range) {
			float middleRange = shipInfo.range * (1 - 0.2f);
			float distanceControl = distance - middleRange;
			if (distanceControl > 0) {
				acc = distanceControl / (shipInfo.range * 0.2f);
			} else {
				acc = 0;
			}
		} else {
			if (this.acc < 1) {
				this.acc += 0.1f;
			}
		}

		if (acc < 0) {
			acc = 0;
		}
		if (acc > 1) {
			acc = 1;
		}

		currentSpeed = this.acc * fullSpeed;
	}

	private void setThruster() {
		if (this.thrusterPositions == null) {
			return;
		}
		var spriteIndex = srCurrentIndex;
		// Frames from spritesLength upward are mirrors: the thruster sprite is flipped, the index
		// is mapped back, and the x offset is negated.
		if (spriteIndex >= this.spritesLength) {
			srThruster.flipX = true;
			spriteIndex = this.getRealSpriteIndex(spriteIndex);
		} else {
			srThruster.flipX = false;
		}
		var position = this.thrusterPositions[spriteIndex];
		if (srThruster.flipX) {
			position.x *= -1;
		}
		srThruster.sprite = thrusterSprites[spriteIndex];
		srThruster.transform.localPosition = new Vector3(position.x, position.y, 0);
		if (acc > 0.8) {
			float alpha = this.acc;
			if (this.thursterMode) {
				this.thursterMode = false;
			} else {
				this.thursterMode = true;
				alpha -= 0.3f;
			}
			this.addFade(srThruster, Mathf.Min(1f, alpha));
		} else {
			this.addFade(srThruster, this.acc);
		}
	}

	private void addFade(SpriteRenderer sr, float alpha) {
		sr.color = new Vector4(sr.color.r, sr.color.g, sr.color.b, alpha);
	}

	/// <summary>
	/// Maps bullet types to a hit prefab and scale. Unlisted types use CombatHitExplosion at scale
	/// 1.
	/// </summary>
	private void createHitFx(BulletEnum bulletType) {
		var resName = "CombatHitExplosion";
		var scale = 1f;
		switch (bulletType) {
		case BulletEnum.HYDRA:
			scale = 0.7f;
			resName = "CombatCronusShotHit";
			break;

		case BulletEnum.CRONUS:
			resName = "CombatCronusShotHit";
			break;

		case BulletEnum.NYX:
			scale = 2f;
			resName = "CombatNyxShotHit";
			break;

		case BulletEnum.RAPTOR:
			scale = 3f;
			resName = "CombatNyxShotHit";
			break;

		case BulletEnum.PBW:
			scale = 2.5f;
			resName = "CombatPBWShotHit";
			break;

		case BulletEnum.MEDUSA:
			resName = "CombatMedusaShotHit";
			break;
		}

		var original = Resources.Load("Prefabs/" + resName);
		var fx = (GameObject)Instantiate(original, this.transform);
		fx.transform.position = transform.position;
		fx.transform.localScale = new Vector3(scale, scale, 1);
	}

	/// <summary>
	/// Ship types without a shoot prefab get no effect. Plasma fades in, then fadePlasma fades it
	/// out, then removePlasma destroys it; any earlier plasma animation is finished first. Other
	/// effects take the given rotation.
	/// </summary>
	private void createShootFx(BulletEnum bulletType, Vector3 pos, Quaternion rotation) {
		var original = shipInfo.getShootIniPrefab(bulletType);
		if (original == null) {
			return;
		}

		var fx = (GameObject)Instantiate(original, this.srAnim.transform);
		fx.transform.position = pos;
		if (bulletType == BulletEnum.MS_PLASMA) {
			if (plasmaAnim != null) {
				plasmaAnim.finish();
			}
			this.plasmaAnim = AnimationManager.addFade(fx, 0.2f, true);
			this.plasmaAnim.setCallBack(this.fadePlasma);
		} else {
			fx.transform.rotation = rotation;
		}
	}

	private void fadePlasma() {
		this.plasmaAnim = AnimationManager.addFade(this.plasmaAnim.getGameObject(), 0.2f, false);
		this.plasmaAnim.setCallBack(this.removePlasma);
	}

	public int getShootsCount() {
		return this.shootsFired;
	}

	private void removePlasma() {
		Destroy(this.plasmaAnim.getGameObject());
	}

	protected virtual float getKillExplosionScale() {
		switch (this.shipInfo.getCfgId()) {
		case 1:
		case 7:
		case 99:
			return 0.6f;

		case 2:
		case 3:
		case 4:
			return 1.1f;

		case 5:
		case 8:
			return 1.6f;

		default:
			return 2f;
		}
	}

	public CombatShipInfo getInfo() {
		return this.shipInfo;
	}

	public void addMotherBonus(double bonus) {
		// This changes the shared CombatShipInfo fire infos. addMotherBonus and subMotherBonus
		// must be called in pairs with the same bonus.
		foreach (var info in this.shipInfo.fireInfos) {
			info.addPowerBonus(bonus);
		}
	}

	public void subMotherBonus(double bonus) {
		foreach (var info in this.shipInfo.fireInfos) {
			info.subPowerBonus(bonus);
		}
	}

	public void setOrder(int order, int layerId) {
		// Each ship owns four sorting orders. For order 3, shadow, sprite, thruster and canvas get
		// 9, 10, 11 and 12.
		order = (order - 1) * 4;
		this.srShadow.sortingOrder = ++order;
		this.srShadow.sortingLayerID = layerId;
		this.srAnim.sortingOrder = ++order;
		this.srAnim.sortingLayerID = layerId;
		this.srThruster.sortingOrder = ++order;
		this.srThruster.sortingLayerID = layerId;
		this.canvas.sortingOrder = ++order;
		this.canvas.sortingLayerID = layerId;
	}

	public Vector3 getLocalPosition() {
		return transform.localPosition;
	}

	public override bool isPossibleTarget() {
		// A ship is never targetable while warping or while its invisibility countdown is above
		// zero.
		return !inWarpSpeed && base.isPossibleTarget() && invisibleCycleCount == 0;
	}
	#endregion
}
