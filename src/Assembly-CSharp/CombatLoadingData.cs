/*
 * Collects the data a combat needs: an attacker from the local Region and configs, and a defender
 * parsed from a server string array. The Attacker constructor gathers fulfilled boosts, one
 * CombatShipInfo per ship count, and starting energy from the HQ config. Defender skips the first
 * three elements, reads a header whose fields depend on the action, and parses every remaining
 * element as an '@'-separated Defense. The parameterless constructors leave all fields at their
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class CombatLoadingData {
	public CombatLoadingData.Attacker attacker;
	public CombatLoadingData.Defender defender;
	public ActionEnum actionEnum;
	/// <summary>
	/// Both constructors set this false, and nothing in this class sets it true.
	/// </summary>
	public bool revengeTargetOnline;

	public CombatLoadingData(Region region) {
		this.attacker = new CombatLoadingData.Attacker(region);
		this.revengeTargetOnline = false;
	}

	public CombatLoadingData() {
		this.attacker = new CombatLoadingData.Attacker();
		this.revengeTargetOnline = false;
	}

	public void setDefender(string[] elements, ActionEnum actionEnum) {
		this.actionEnum = actionEnum;
		this.defender = new CombatLoadingData.Defender(elements, actionEnum);
	}

	public void setDefender() {
		this.defender = new CombatLoadingData.Defender();
	}

	public class Attacker {
		public int hqLevel;
		public int xpLevel;
		public int league;
		public int medals;
		public int iniEnergy;
		public int msLevel;
		public int regularShipsQtt;
		public GameResources resources;
		public CombatMotherShipInfo motherShip;
		public List<CombatShipInfo> ships = new List<CombatShipInfo>();
		public List<CombatBoostInfo> boosts = new List<CombatBoostInfo>();
		public bool hasZion;

		public Attacker(Region region) {
			this.resources = region.getResources();
			this.hasZion = region.hasZion();
			this.motherShip = region.getMotherShip().getCombatInfo();
			this.hqLevel = region.getHQLevel();
			this.xpLevel = region.getExperienceLevel();
			this.msLevel = region.getMotherShip().getLevel();
			this.league = region.getLeagueId();
			this.medals = region.getMedals();
			// Starting energy is the HQ config's level value at the region's HQ level.
			this.iniEnergy = Game.instance.getCfgBuilding((int)BuildingEnum.HEADQUARTERS).getLevelInfo(this.hqLevel).getValue();

			// Only boosts reporting isFulfilled are added, each at its current level.
			foreach (CfgBoost cfgBoost in Game.instance.getCfgBoosts()) {
				if (!cfgBoost.isFulfilled()) {
					continue;
				}

				int level = cfgBoost.getLevel();
				this.boosts.Add(new CombatBoostInfo(cfgBoost, level));
			}

			string shipsTrace = string.Empty;
			// Ship counts map to config ids in order from 1. Counts [5, 0, 2] add ids 1 to 3 with
			// those counts, including the zero, and give regularShipsQtt 7 and trace ":5:0:2".
			int cfgShipId = 1;
			regularShipsQtt = 0;
			foreach (int shipQtt in region.getShips()) {
				CfgShip cfgShip = Game.instance.getCfgShip(cfgShipId);
				this.ships.Add(new CombatShipInfo(cfgShip, shipQtt, cfgShip.getLevel(region)));
				cfgShipId++;
				shipsTrace += ":" + shipQtt;
				this.regularShipsQtt += shipQtt;
			}

			Server.debug("UNITY says :: Ships to combat" + shipsTrace);
		}

		public Attacker() {
		}
	}

	public class Defender {
		public int userId;
		public int leagueId;
		public int medals;
		public int hqLevel;
		public int xpLevel;
		public int trainZoneId;
		public string name;
		public string allianceName;
		public GameResources resources;
		public List<CombatLoadingData.Defense> defenses;
		public float currentDamage;

		public Defender(string[] elements, ActionEnum actionEnum) {
			// Elements 0 to 2 are skipped. C# evaluates arguments left to right, so the four
			// resource parses read consecutive elements.
			int index = 3;
			switch (actionEnum) {
				// Header: user id, XP, HQ level, league, medals, name, alliance, four resources;
				// defenses start at element 14.
				case ActionEnum.COMBAT_REVENGE:
				case ActionEnum.COMBAT_TARGET:
					this.userId = int.Parse(elements[index++]);
					this.xpLevel = int.Parse(elements[index++]);
					this.hqLevel = int.Parse(elements[index++]);
					this.leagueId = int.Parse(elements[index++]);
					this.medals = int.Parse(elements[index++]);
					this.name = elements[index++];
					this.allianceName = elements[index++];
					this.currentDamage = 0.0f;
					this.resources = new GameResources(int.Parse(elements[index++]), int.Parse(elements[index++]),
						int.Parse(elements[index++]), int.Parse(elements[index++]));
					break;
				// Header: current damage, read with invariant culture so '.' is the decimal point,
				// then four resources; defenses start at element 8.
				case ActionEnum.COMBAT_DAILY_TARGET:
					this.currentDamage = float.Parse(elements[index++], CultureInfo.InvariantCulture);
					this.resources = new GameResources(int.Parse(elements[index++]), int.Parse(elements[index++]),
						int.Parse(elements[index++]), int.Parse(elements[index++]));
					break;
				// No header is read, resources are zero, and defenses start at element 3.
				case ActionEnum.COMBAT_OWN_REGION:
					this.resources = new GameResources(0);
					break;
				// Header: train zone id, current damage, four resources; defenses start at element
				// 9.
				case ActionEnum.COMBAT_TRAIN_TARGET:
					this.trainZoneId = int.Parse(elements[index++]);
					this.currentDamage = float.Parse(elements[index++], CultureInfo.InvariantCulture);
					this.resources = new GameResources(int.Parse(elements[index++]), int.Parse(elements[index++]),
						int.Parse(elements[index++]), int.Parse(elements[index++]));
					break;
			}

			this.defenses = new List<CombatLoadingData.Defense>();
			// Any other action reads no header, so its defenses also start at element 3; a tail
			// with no elements gives an empty list.
			for (; index < elements.Length; index++) {
				this.defenses.Add(new CombatLoadingData.Defense(elements[index].Split('@')));
			}
		}

		public Defender() {
		}
	}

	public class Defense {
		public int cfgId;
		public int level;
		public int shieldLevel;
		public Vector2 position;

		public Defense(string[] elements) {
			int index = 0;
			this.cfgId = int.Parse(elements[index++]);
			this.level = int.Parse(elements[index++]);
			this.shieldLevel = int.Parse(elements[index++]);
			this.position = new Vector2(float.Parse(elements[index++], CultureInfo.InvariantCulture), float.Parse(elements[index++], CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// The Vector3 position is stored as a Vector2, so its z is dropped.
		/// </summary>
		public Defense(int cfgId, Vector3 position, int level, int shieldLevel) {
			this.cfgId = cfgId;
			this.level = level;
			this.shieldLevel = shieldLevel;
			this.position = position;
		}
	}
}
