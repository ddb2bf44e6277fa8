/*
 * Holds one unit's firing settings: shot type, power, shot count, timing, splash range and freeze
 * cycles. They are built from ship config, defense config or game properties. The bullet sprite
 * and its draw scale are worked out from the shot type on first use and then cached.
 * getShotPosition steps through fire point offsets for the unit's current sprite, and the caller
 * keeps the step index by ref. Power bonuses add up in powerBonus and are always reapplied to the
 * base values saved at construction, so repeated add and sub calls never compound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatFireInfo {
	public ShotEnum type;
	public int shotPower;
	public int shotQuantity;
	public float shotGapSeconds;
	public float unitRestSeconds;
	public float damageRange = 0;
	public int freezeCycles;
	private Sprite bulletSprite;
	/// <summary>
	/// Null means no scale has been chosen yet; a value set through setScale before the first
	/// getSprite call survives, because getSprite fills in its per-type default only while this is
	/// null.
	/// </summary>
	private float? bulletScale;
	private double powerBonus = 0;
	/// <summary>
	/// These unbonused values are what the bonus methods multiply; baseFreezeCycles stays 0 unless
	/// the defense constructor's cfgId 8 branch sets it, so bonuses leave freezeCycles at 0 for
	/// every other source.
	/// </summary>
	private int baseShotPower;
	private int baseFreezeCycles;
	/// <summary>
	/// Indexed by the srRealIndex given to getShotPosition, each list holding x/y offsets from the
	/// unit; it stays null when no fire point config was passed.
	/// </summary>
	private List<Vector2>[] firePoints;

	public CombatFireInfo(ShotEnum type, int shotPower, int shotQuantity, float shotGapSeconds, float unitRestSeconds,
	                      CfgFirePoint cfgFirePoint) {
		this.type = type;
		// Both fields get the configured power so later bonus recalculations start from it.
		this.baseShotPower = this.shotPower = shotPower;
		this.shotQuantity = shotQuantity;
		this.shotGapSeconds = shotGapSeconds;
		this.unitRestSeconds = unitRestSeconds;
		if (cfgFirePoint != null) {
			this.firePoints = cfgFirePoint.getAdjustment();
		}
	}

	public CombatFireInfo(CfgShip cfgShip, int level)
		: this(cfgShip.getFireType(), cfgShip.getLevelInfo(level).getPower(), cfgShip.getShotQuantity(),
			cfgShip.getShotGapSeconds(), cfgShip.getUnitRestSeconds(),
			Game.instance.getCfgFirePoint(cfgShip.getId(), true)) {
	}

	public CombatFireInfo(CfgDefense cfgDefense, int level)
		: this(cfgDefense.getFireType(), cfgDefense.getPower(level), cfgDefense.getShotQuantity(),
			cfgDefense.getShotGapSeconds(), cfgDefense.getUnitRestSeconds(),
			Game.instance.getCfgFirePoint(cfgDefense.getId(), false)) {
		if (cfgDefense.getId() == 8) {
			// Freeze cycles are the level's decimal value divided by 0.03 and rounded, e.g. 0.3
			// gives 10.
			this.baseFreezeCycles = this.freezeCycles = Mathf.RoundToInt((float) cfgDefense.getLevelInfo(level).getDecimalValue() / 0.03f);
			this.damageRange = 1f;
		} else if (cfgDefense.getId() == 4) {
			this.damageRange = 0.5f;
		} else if (cfgDefense.getId() == 9) {
			this.damageRange = 0.5f;
		}
	}

	public CombatFireInfo(ShotEnum type, int shotPower, PropertyEnum shotQuantity, PropertyEnum shotGapSeconds,
	                      PropertyEnum unitRestSeconds, CfgFirePoint cfgFirePoint)
		: this(type, shotPower, (int) Game.prop(shotQuantity), Game.prop(shotGapSeconds), Game.prop(unitRestSeconds),
			cfgFirePoint) {
	}

	/// <summary>
	/// The first call picks a sprite name and default scale from the shot type and caches the
	/// sprite; later calls return the cache, and a shot type not listed throws.
	/// </summary>
	public Sprite getSprite() {
		if (this.bulletSprite != null) {
			return this.bulletSprite;
		}

		float srScale = 1;
		string spriteName = String.Empty;
		switch (type) {
			case ShotEnum.DEF_RAY:
				spriteName = "bullet-nyx";
				srScale = 1.5f;
				break;
			case ShotEnum.LASER_RAY:
				spriteName = "laser-shot";
				srScale = 0.8f;
				break;
			case ShotEnum.PLASMA_RAY:
				spriteName = "plasma-shot";
				break;
			case ShotEnum.PLASMA_DISK:
				spriteName = "plasma-ms-shot";
				break;
			case ShotEnum.ELECTRIC_RAY:
				spriteName = "electric";
				srScale = 1.8f;
				break;
			case ShotEnum.ELECTRIC_BOMB:
				spriteName = "eBomb-shot";
				srScale = 2f;
				break;
			case ShotEnum.BULLET:
				spriteName = "bullet-raptor";
				srScale = 0.8f;
				break;
			case ShotEnum.MISSILE:
				spriteName = "missil";
				break;
			case ShotEnum.CRONUS_BULLET:
				spriteName = "cronus-bullet";
				srScale = 1.4f;
				break;
			default:
				throw new Exception("Unkonw shotEnum");
		}

		if (this.bulletScale == null) {
			this.bulletScale = srScale;
		}

		this.bulletSprite = General.getSprite(CombatController.getAtlas(), spriteName);
		return this.bulletSprite;
	}

	/// <summary>
	/// Calls getSprite to fill the default scale when none is set, so the cast below never sees
	/// null.
	/// </summary>
	public float getScale() {
		if (this.bulletScale == null) {
			this.getSprite();
		}

		return (float) (this.bulletScale);
	}

	public void setScale(float scale) {
		this.bulletScale = scale;
	}

	/// <summary>
	/// For srCurrentIndex 9 to 15 the points are read from the end of the list and x is mirrored.
	/// With 3 points and firePointIndex 0 at srCurrentIndex 12, point 2 is used with x negated and
	/// the index becomes 1. It wraps to 0 after the last point, and the result keeps the unit's z.
	/// </summary>
	public Vector3 getShotPosition(Vector3 unitPosition, int srCurrentIndex, int srRealIndex, ref int firePointIndex) {
		if (firePoints == null) {
			return unitPosition;
		}

		List<Vector2> srFirePoints = firePoints[srRealIndex];

		Vector3 fp;
		if (srCurrentIndex > 8 && srCurrentIndex < 16) {
			fp = srFirePoints[srFirePoints.Count - 1 - firePointIndex];
			fp.x *= -1;
		} else {
			fp = srFirePoints[firePointIndex];
		}
		firePointIndex = firePointIndex + 1 < srFirePoints.Count ? firePointIndex + 1 : 0;
		return new Vector3(fp.x + unitPosition.x, fp.y + unitPosition.y, unitPosition.z);
	}

	/// <summary>
	/// Bonuses are additive and floored, e.g. base power 100 with two +0.25 bonuses gives
	/// powerBonus 0.5 and shotPower 150.
	/// </summary>
	public void addPowerBonus(double bonus) {
		this.powerBonus += bonus;
		this.shotPower = (int) Math.Floor(this.baseShotPower * (1 + this.powerBonus));
		this.freezeCycles = (int) Math.Floor(this.baseFreezeCycles * (1 + this.powerBonus));
	}

	public void subPowerBonus(double bonus) {
		this.powerBonus -= bonus;
		// Clamped so removing more bonus than was added never takes power below its base.
		if (this.powerBonus < 0) {
			this.powerBonus = 0f;
		}
		this.shotPower = (int) Math.Floor(this.baseShotPower * (1 + this.powerBonus));
		this.freezeCycles = (int) Math.Floor(this.baseFreezeCycles * (1 + this.powerBonus));
	}

	public bool hasBonus() {
		return powerBonus > 0;
	}

	public double getPowerBonus() {
		return this.powerBonus;
	}


}
