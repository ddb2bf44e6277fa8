/*
 * A pooled projectile that flies toward either a tracked Transform or a fixed point, moving a
 * fixed distance on each run call. On arrival it hits one unit or every living unit within range,
 * then returns itself to ObjectPool and unregisters from CombatManager. Every launch overload
 * resets state, sets the target, copies shot data, computes distancePerFrame and registers with
 * CombatManager.instance.addBullet last. Boost bullets from the missile overload move along local
 * z toward a local point and damage defenses. All other area shots damage ships in world space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatBullet : MonoBehaviour
{
	/// <summary>
	/// Scaled by 0.03 per run call, so the default moves 12 * 0.03 = 0.36 units per step.
	/// </summary>
	public const float DEFAULT_SPEED = 12f;

	public SpriteRenderer sr;

	public bool isBoost;

	private Transform tTarget;

	/// <summary>
	/// Null means the bullet chases tTarget instead; run checks HasValue before it looks at
	/// tTarget.
	/// </summary>
	private Vector3? vTarget = null;

	private int power;

	private ShotEnum type;

	private int freezeCycles;

	private float speed = DEFAULT_SPEED;

	private float distancePerFrame;

	/// <summary>
	/// Zero means no cap on how many units one area hit can damage.
	/// </summary>
	private int targetLimitCount;

	private float damageRange;

	private bool showFX = true;

	/// <summary>
	/// Reset comes first so a reused pooled bullet drops the previous target, boost flag and custom
	/// speed.
	/// </summary>
	public void launch(Transform tTarget, CombatFireInfo fireInfo)
	{
		this.reset();
		this.tTarget = tTarget;
		this.launch(fireInfo);
	}

	public void launch(Vector3 vTarget, CombatFireInfo fireInfo)
	{
		this.reset();
		this.vTarget = vTarget;
		this.launch(fireInfo);
	}

	private void launch(CombatFireInfo fireInfo)
	{
		this.power = fireInfo.shotPower;
		this.type = fireInfo.type;
		this.freezeCycles = fireInfo.freezeCycles;
		this.damageRange = fireInfo.damageRange;
		this.sr.sprite = fireInfo.getSprite();
		this.sr.transform.localScale = new Vector3(fireInfo.getScale(), fireInfo.getScale(), 1f);
		// The same value is both the step length and the arrival threshold, so the bullet lands
		// within one step of the target.
		this.distancePerFrame = this.speed * 0.03f;
		CombatManager.instance.addBullet(this);
	}

	/// <summary>
	/// Marking isBoost switches run to the local-z path and switches area damage to defenses in
	/// local coordinates; the custom speed lasts only until the next reset.
	/// </summary>
	public void launch(Vector3 vTarget, int power, float damageRange, float speed)
	{
		this.reset();
		this.vTarget = vTarget;
		this.isBoost = true;
		this.power = power;
		this.damageRange = damageRange;
		this.freezeCycles = 0;
		this.speed = speed;
		this.type = ShotEnum.MISSILE;
		this.sr.sprite = General.getSprite(CombatController.getAtlas(), "missil");
		this.sr.transform.localScale = new Vector3(1.35f, 1.35f, 1f);
		this.distancePerFrame = this.speed * 0.03f;
		CombatManager.instance.addBullet(this);
	}

	/// <summary>
	/// Because every launch calls this, a target limit set before launch is cleared back to zero.
	/// </summary>
	private void reset()
	{
		this.vTarget = null;
		this.tTarget = null;
		this.isBoost = false;
		this.speed = DEFAULT_SPEED;
		this.targetLimitCount = 0;
	}

	/// <summary>
	/// Call this after launch, since launch's reset zeroes the count.
	/// </summary>
	public void setTargetLimitCount(int count)
	{
		this.targetLimitCount = count;
	}

	public ShotEnum getType()
	{
		return this.type;
	}

	public int getPower()
	{
		return this.power;
	}

	public void setShowHitFX(bool showFX)
	{
		this.showFX = showFX;
	}

	public bool getShowFX()
	{
		return this.showFX;
	}

	public int getFreezeCycles()
	{
		return this.freezeCycles;
	}

	public void run()
	{
		bool hasPositionTarget = this.vTarget.HasValue;
		if (hasPositionTarget)
		{
			if (this.isBoost)
			{
				this.runBoostTarget();
			}
			else
			{
				this.runTarget(this.vTarget.Value, false);
			}
		}
		else
		{
			// Unity's overloaded equality also treats a destroyed target as null, so the bullet is
			// released without hitting anything.
			bool isTargetGone = this.tTarget == null;
			if (isTargetGone)
			{
				if (this.isBoost)
				{
					base.gameObject.transform.SetParent(ObjectPool.instance.transform);
				}
				ObjectPool.instance.release(base.gameObject);
				CombatManager.instance.removeBullet(this);
			}
			else
			{
				// Electric bombs and missiles deal area damage around the tracked unit; every
				// other type hits only that unit.
				bool isSingleHit = this.type != ShotEnum.ELECTRIC_BOMB && this.type != ShotEnum.MISSILE;
				this.runTarget(this.tTarget.position, isSingleHit);
			}
		}
	}

	/// <summary>
	/// Only local z changes, so arrival happens only if vTarget lies within one step of that
	/// straight z path.
	/// </summary>
	private void runBoostTarget()
	{
		Vector3 localPosition = base.transform.localPosition;
		localPosition.z = base.transform.localPosition.z + this.distancePerFrame;
		base.transform.localPosition = localPosition;
		bool hasArrived = Vector3.Distance(base.transform.localPosition, this.vTarget.Value) <= this.distancePerFrame;
		if (hasArrived)
		{
			// Boost damage is centred on the local target point and checked against defenses
			// rather than ships.
			this.hitInRangeTargets<CombatDefense>(CombatManager.instance.getDefenses(), this.vTarget.Value);
			GameObject goExplosion = ObjectPool.instance.get("CombatMissileExplosion");
			goExplosion.transform.position = base.transform.position;
			goExplosion.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
			SpriteRenderer srExplosion = goExplosion.GetComponent<SpriteRenderer>();
			srExplosion.sortingLayerID = General.SORT_LAYER_MOVING;
			srExplosion.sortingOrder = 6;
			// Boost bullets are re-parented to the pool before release, as on the target-gone
			// path.
			base.gameObject.transform.SetParent(ObjectPool.instance.transform);
			ObjectPool.instance.release(base.gameObject);
			CombatManager.instance.removeBullet(this);
		}
	}

	private void runTarget(Vector3 targetPosition, bool isSingleHit)
	{
		Vector3 direction = targetPosition - base.transform.position;
		// Using the vector away from the target as the up hint turns the sprite's down axis toward
		// the target.
		base.transform.rotation = Quaternion.LookRotation(Vector3.forward, base.transform.position - targetPosition);
		base.transform.Translate(direction.normalized * this.distancePerFrame);
		// At the default speed, a bullet 0.3 units from its target counts as arrived because 0.3
		// <= 0.36.
		bool hasArrived = Vector3.Distance(base.transform.position, targetPosition) <= this.distancePerFrame;
		if (hasArrived)
		{
			if (isSingleHit)
			{
				this.hitTarget();
			}
			else
			{
				// Ships are tested by their world positions around the target's position at
				// arrival.
				this.hitInRangeTargets<CombatShip>(CombatManager.instance.getShips(), targetPosition);
				bool isElectricBomb = this.type == ShotEnum.ELECTRIC_BOMB;
				if (isElectricBomb)
				{
					GameObject goExplosion = ObjectPool.instance.get("CombatEBombExplosion");
					goExplosion.transform.position = base.transform.position;
					// The explosion scales with damageRange, so a range of 2 gives a scale of (2,
					// 2, 1).
					goExplosion.transform.localScale = new Vector3(this.damageRange, this.damageRange, 1f);
				}
			}
			ObjectPool.instance.release(base.gameObject);
			CombatManager.instance.removeBullet(this);
		}
	}

	private void hitTarget()
	{
		// The alive check prevents a second hit on a unit that is already dead.
		CombatUnit target = this.tTarget.GetComponent<CombatUnit>();
		if (target.isAlive())
		{
			target.hit(this);
		}
	}

	private void hitInRangeTargets<T>(List<T> unitList, Vector3 targetPosition) where T : CombatUnit
	{
		int hitCount = 0;
		// Walking from the end means that if a hit removes the current or a later entry from the
		// list, no earlier entry is skipped.
		for (int i = unitList.Count - 1; i >= 0; i--)
		{
			CombatUnit combatUnit = unitList[i];
			if (combatUnit.isAlive())
			{
				float unitRadius;
				Vector2 unitPosition;
				// Under a boost, config id 1 uses a fixed radius of 3.42 and a centre shifted by
				// 1.6 on x and y from its local position.
				bool isBoostOnMainBuilding = this.isBoost && combatUnit.getCfgId() == 1;
				if (isBoostOnMainBuilding)
				{
					unitRadius = 3.42f;
					unitPosition = combatUnit.transform.localPosition;
					unitPosition.x += 1.6f;
					unitPosition.y += 1.6f;
				}
				else
				{
					// The radius is half the larger side, so a size of (2, 3) gives 1.5.
					unitRadius = Math.Max(combatUnit.getSize().x, combatUnit.getSize().y) / 2f;
					// Boost hits compare local positions because the boost target point is local.
					unitPosition = ((!this.isBoost) ? combatUnit.transform.position : combatUnit.transform.localPosition);
				}
				// With damageRange 1 and radius 1.5, a unit is hit when its centre is within 2.5
				// of the target point.
				float hitDistance = this.damageRange + unitRadius;
				bool isOutOfRange = Vector2.Distance(targetPosition, unitPosition) > hitDistance;
				if (!isOutOfRange)
				{
					if (this.isBoost)
					{
						// Under a boost, config ids 12 and 13 get orbBombed instead of hit and do
						// not count toward the limit; the cast relies on the boost path passing
						// defenses.
						bool isOrb = combatUnit.getCfgId() == 12 || combatUnit.getCfgId() == 13;
						if (isOrb)
						{
							((CombatDefense)combatUnit).orbBombed();
							continue;
						}
					}
					combatUnit.hit(this);
					hitCount++;
					// With a limit of 2, the loop stops right after the second counted hit.
					bool isLimitReached = this.targetLimitCount > 0 && hitCount >= this.targetLimitCount;
					if (isLimitReached)
					{
						break;
					}
				}
			}
		}
	}
}
