/*
 * Holds one ship type's combat stats, built either from a CfgShip at a given level or from raw
 * values. CombatShip.init reads it. Animation sprites, thruster data and the shoot prefab are
 * loaded on first request and cached. getAnimSprites also computes the shadow values, so it must
 * run before getShadowScale and getShadowPos. quantity counts ships left to deploy, and create
 * uses one up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CombatShipInfo : ICombatSelect {
	public int armor, quantity;
	public string code;
	public float speed, range;
	public CfgDefense favoriteTarget;
	private int _cfgId, _level;

	private bool _thrusterLoaded, _iniShotLoaded;
	private CfgShip _cfg;
	private CfgThruster _cfgThruster;
	private CfgFirePoint _cfgFirePoint;
	private Vector2[] _thrusterPositions;
	private Sprite[] _thrusterSprites;
	private Sprite[] _animSprites;
	private Object iniShotPrefab;
	private Transform _tShip;
	public List<CombatFireInfo> fireInfos = new List<CombatFireInfo>();
	private Vector2 shadowScale;
	private Vector2 shadowPosition;

	public CombatShipInfo(CfgShip cfgShip, int quantity, int level) {
		this._cfg = cfgShip;
		this._cfgId = cfgShip.getId();
		this._level = level;
		this.quantity = quantity;
		this.code = cfgShip.getCode();
		this.armor = cfgShip.getArmor(level);
		this.speed = cfgShip.getSpeed();
		this.range = cfgShip.getRange();
		this.favoriteTarget = cfgShip.getFavoriteTarget();
		// A config-built ship gets exactly one weapon, made from the same config and level.
		this.fireInfos.Add(new CombatFireInfo(cfgShip, level));
	}

	/// <summary>
	/// Leaves _cfg unset, so getAnimSprites uses code as the sprite code. setSprite needs a
	/// config-built instance.
	/// </summary>
	public CombatShipInfo(int cfgId, string code, int armor, List<CombatFireInfo> fireInfos, float speed, float range) {
		this._cfgId = cfgId;
		this.code = code;
		this.armor = armor;
		this.speed = speed;
		this.range = range;
		this.quantity = 1;
		this.fireInfos = fireInfos;
	}

	public Sprite[] getAnimSprites() {
		if (_animSprites == null) {
			var spriteCode = _cfg == null ? code : this._cfg.getSpriteCode(_level);
			_animSprites = General.getSprites(CombatController.getAtlas(), spriteCode);
			var size = _animSprites[0].rect.size;
			// Shadow size grows with the first frame's pixel size: 200×100 gives (300×0.00045 +
			// 0.075)×2.225 ≈ 0.467. The shadow sits half an x extent plus 0.25 to the right and
			// one y extent down.
			var diff = (size.x + size.y) * 0.00045f + 0.075f;
			var scale = 2.225f * diff;
			this.shadowScale = new Vector2(scale, scale);
			var extents = _animSprites[0].bounds.extents;
			this.shadowPosition = new Vector2(extents.x / 2 + 0.25f, -extents.y);
		}
		return _animSprites;
	}

	public virtual Vector2 getShadowScale() {
		return this.shadowScale;
	}

	public Vector2 getShadowPos() {
		return this.shadowPosition;
	}

	public bool setThrusters(ref Vector2[] positions, ref Sprite[] sprites) {
		// Loads only once. Ship cfg id 5 above level 1 uses thruster version 1 and the "-3" atlas.
		// Returns false, with both arrays null, when there is no thruster config.
		if (!this._thrusterLoaded) {
			this._cfgThruster = this.getCfgThruster();
			_thrusterLoaded = true;
			if (this._cfgThruster != null) {
				int thrusterVersion = 0;
				string spriteAtlasCode = code + "-thruster";
				if (_cfgId == 5 && _level > 1) {
					thrusterVersion = 1;
					spriteAtlasCode += "-3";
				}
				this._thrusterPositions = this._cfgThruster.getVersion(thrusterVersion);
				this._thrusterSprites = General.getSprites(CombatController.getAtlas(), spriteAtlasCode);
			}
		}
		positions = this._thrusterPositions;
		sprites = this._thrusterSprites;
		return (this._cfgThruster != null);
	}

	public Object getShootIniPrefab(BulletEnum bulletType) {
		// The prefab is cached on the first call, so bulletType only counts on that call. Cfg ids
		// other than 0, 6 and 9 get null.
		if (!this._iniShotLoaded) {
			this._iniShotLoaded = true;
			string resName = string.Empty;
			switch (_cfgId) {
			case 0:
				resName = bulletType == BulletEnum.MS_LASER ? "CombatShotMSLaser" : "CombatShootMSPlasma";
				break;

			case 6:
			case 9:
				resName = "Combat";
				break;
			}
			if (resName != string.Empty) {
				this.iniShotPrefab = Resources.Load("Prefabs/" + resName);
			}
		}
		return this.iniShotPrefab;
	}

	public void setTransform(Transform tShip, bool setSprite) {
		this._tShip = tShip;
		if (setSprite) {
			this.setSprite();
		}
	}

	public void setSprite() {
		var image = this._tShip.Find("Mask/Image").GetComponent<Image>();
		image.sprite = this._cfg.getSprite(this._level);
		image.SetNativeSize();
		image.transform.localScale = this._cfg.getScale(0.27f);
	}

	public Transform getTransform() {
		return this._tShip;
	}

	public int getCfgId() {
		return this._cfgId;
	}

	public int getTechLevel() {
		return this._level;
	}

	public bool create() {
		// Returns false at zero, and quantity never goes negative.
		if (this.quantity > 0) {
			this.quantity--;
			return true;
		}
		return false;
	}

	protected virtual CfgThruster getCfgThruster() {
		// cfg id 99 has no thrusters.
		if (this._cfgId == 99) {
			return null;
		}
		return Game.instance.getCfgThruster(this._cfgId);
	}

	public Vector3 getCanvasAdjustment() {
		Vector3 adjust = Vector3.zero;
		switch (this._cfgId) {
		case 3:
			adjust.x = 0.04f;
			adjust.y = 0.3f;
			break;

		case 4:
			adjust.y = -0.1f;
			break;

		case 7:
		case 100:
			adjust.y = 0.1f;
			break;

		case 8:
			adjust.x = 0.1f;
			adjust.y = 0.05f;
			break;

		case 2:
			adjust.y = 0.2f;
			break;
		}
		return adjust;
	}

	public float getDetectionRadius() {
		switch (this._cfgId) {
		case 1:
			return 1.13f;

		case 2:
			return 2.2f;

		case 3:
			return 2f;

		case 4:
		case 5:
			return 1f;

		case 7: // Thor
		case 8:
		default:
			return 1f;
		}
	}
}
