/*
 * Holds the mother ship's combat data on top of the base ship info, which always gets 100 and
 * "hmother". The constructor rescales every fire info from the ship scale, and abilities are
 * tracked as flags indexed by 1-based config id.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatMotherShipInfo : CombatShipInfo {

	private bool available;
	private float scale;
	private float powerBonus;

	private List<bool> abilitiesAvailable = new List<bool>();

	public CombatMotherShipInfo(bool available, int armor, List<CombatFireInfo> fireInfos, float speed, float range, float scale, float powerBonus) : base(
		100, "hmother", armor, fireInfos, speed, range) {
		this.available = available;

		this.scale = scale;
		// Kept as an offset from 1, so a bonus of 1.2 is stored as 0.2.
		this.powerBonus = powerBonus - 1;

		this.setBulletScale();
	}

	private void setBulletScale() {
		// A scale of 0.26 gives 0.8, and each extra 0.055 adds 0.05, so 0.315 gives 0.85.
		float fireScale = 0.8f + 0.05f*((scale - 0.26f)/0.055f);

		foreach (var info in fireInfos)
			info.setScale(fireScale);
	}

	public void setAbilitiesAvailable(List<bool> abilitiesAvailable) {
		// Keeps the caller's list itself, so setUsedAbility also changes that list.
		this.abilitiesAvailable = abilitiesAvailable;
	}
		
	public void setAbilitiesAvailable(List<int> abilities) {

		// Appends to the existing flags without clearing them.
		foreach (var ability in abilities)
			this.abilitiesAvailable.Add(ability > 0);
	}

	public bool isAvailable() {
		return this.available;
	}

	public Vector3 getScale() {
		return new Vector3(scale, scale, 1);
	}

	public override Vector2 getShadowScale() {
		return new Vector2(1.375f, 1.375f);
	}
		
	public float getPowerBonus() {
		return powerBonus;
	}

	public bool isAbilityAvailable(int cfgId) {
		// Ids start at 1, so id 1 reads index 0.
		return this.abilitiesAvailable[cfgId - 1];
	}

	public void setUsedAbility(int cfgId) {
		this.abilitiesAvailable[cfgId - 1] = false;
	}

	protected override CfgThruster getCfgThruster() {
		return Game.instance.getCfgThruster(0);
	}
}
