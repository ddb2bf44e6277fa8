/*
 * CombatController creates one per scene, adds the defenses, calls start and then adds ships, the
 * mothership, boosts and abilities as the player deploys them. Its run is called once per cycle
 * and steps those lists in a fixed order. Defenses report hits and destruction back through
 * defenseHit and removeDefense, which update the tracked health, the generator's health and the
 * damage fraction, while removeShip ends the abilities when the mothership falls. The damage
 * fraction, from the defender's earlier damage up to 1, decides victory, loot and medals, and save
 * turns it and the ships used into one COMBAT_RESULT message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The fight of one combat scene: steps every unit once per cycle of 0.03 s, keeps the damage of the base
// (the generator holds the health of the whole base), the boost energy and the result sent to the server.
public class CombatManager {
	/// <summary>
	/// Set by the constructor, so the newest manager replaces any earlier one.
	/// </summary>
	public static CombatManager instance;
	/// <summary>
	/// Loaded from the combat atlas by the first manager and kept for later fights.
	/// </summary>
	public static Sprite spSlotDestroyed, spMineDestroyed;

	private CombatLoadingData data;
	private int cycle;
	private int energy;
	/// <summary>
	/// Fraction of the base destroyed, starting at the defender's currentDamage and set to 1 when
	/// the generator falls.
	/// </summary>
	private float damage;
	/// <summary>
	/// recalcShipsTarget is handed to the ships on the next run and then cleared; deployed is
	/// required by save; resultSent limits save to one message.
	/// </summary>
	private bool recalcShipsTarget, deployed, finished, resultSent;
	/// <summary>
	/// motherUsed stays true once the mothership is deployed, while motherAlive drops when it is
	/// removed.
	/// </summary>
	private bool generatorDestroyed, motherUsed, motherAlive;
	/// <summary>
	/// baseHealth sums the full health of every defense except the generator and cfgIds 12 and 13;
	/// lostHealth is what those defenses have lost.
	/// </summary>
	private double baseHealth, lostHealth;
	/// <summary>
	/// Ship quantities at the start by list index, where cfgId n sits at index n minus 1.
	/// </summary>
	private int[] iniQuantities;
	/// <summary>
	/// Use count per ability, indexed by cfgId minus 1.
	/// </summary>
	private int[] abilitiesUsed;
	private CombatDefense generator;
	private CombatMotherShip motherShip;
	/// <summary>
	/// Built for the first drone and reused for every later one.
	/// </summary>
	private CombatShipInfo droneInfo;

	private List<CombatShip> ships = new List<CombatShip>();
	private List<CombatDefense> defenses = new List<CombatDefense>();
	private List<CombatBullet> bullets = new List<CombatBullet>();
	private List<CombatBoostBase> boosts = new List<CombatBoostBase>();
	private List<CombatMSAbilityBase> msAbilities = new List<CombatMSAbilityBase>();
	private List<CombatDefense> activeAMPs = new List<CombatDefense>();
	/// <summary>
	/// Defenses with a level above 0; only these give and take AMP bonuses.
	/// </summary>
	private HashSet<CombatDefense> built = new HashSet<CombatDefense>();
	/// <summary>
	/// Last known health of each counted defense; the generator and cfgIds 12 and 13 are absent, so
	/// their hits add no lost health.
	/// </summary>
	private Dictionary<CombatDefense, double> healths = new Dictionary<CombatDefense, double>();

	public CombatManager(CombatLoadingData data) {
		instance = this;
		this.data = data;
		energy = data.attacker.iniEnergy;
		damage = data.defender.currentDamage;
		iniQuantities = new int[data.attacker.ships.Count];
		for (int i = 0; i < iniQuantities.Length; i++) {
			iniQuantities[i] = data.attacker.ships[i].quantity;
		}
		abilitiesUsed = new int[Game.instance.getCfgMsAbilities().Count];
		if (spSlotDestroyed == null) {
			spSlotDestroyed = General.getSprite(CombatController.getAtlas(), "slot-destroyed");
			spMineDestroyed = General.getSprite(CombatController.getAtlas(), "mine-destroyed");
		}
	}

	public static CombatManager getInstance() {
		return instance;
	}

	/// <summary>
	/// HQ 4 costs 4 × 4 × 100 = 1600 metal.
	/// </summary>
	public static GameResources getAttackPrice(int hqLevel) {
		return new GameResources(hqLevel * hqLevel * 100, 0, 0);
	}

	#region setup and deployment
	public void addDefense(CombatDefense defense, bool isBuilt) {
		defenses.Add(defense);
		if (isBuilt) {
			built.Add(defense);
		}
		// The generator is kept apart, cfgIds 12 and 13 are left out of the health, and every
		// other defense counts toward baseHealth.
		switch (defense.getCfgId()) {
			case (int)DefenseEnum.GENERATOR:
				generator = defense;
				break;
			case 12:
			case 13:
				break;
			default:
				healths[defense] = defense.getHealth();
				baseHealth += defense.getFullHealth();
				break;
		}
	}

	// After every defense is added: the generator takes the health of the whole base, the AMPs boost their neighbours.
	public void start() {
		if (generator != null) {
			// Defenses of 800 and 1200 full health and a generator of 500 give the generator 2500.
			generator.setGeneratorHealth((int) baseHealth + generator.getFullHealth());
		}
		foreach (CombatDefense defense in defenses.ToArray()) {
			// cfgId 5 defenses are AMPs; addAMPBonus skips unbuilt ones.
			if (defense.getCfgId() == 5) {
				addAMPBonus(defense);
			}
		}
	}

	public void addShip(CombatShip ship) {
		ships.Add(ship);
		deployed = true;
	}

	public void addMotherShip(CombatMotherShip ship) {
		motherShip = ship;
		// The mothership counts as an ordinary ship too, so it is stepped and removed like the
		// others.
		motherUsed = motherAlive = true;
		addShip(ship);
	}

	public void addBoost(CombatBoostBase boost, int energyCost) {
		boosts.Add(boost);
		// Energy is not checked here; CombatController checks it before calling.
		energy -= energyCost;
		deployed = true;
	}

	public void addMSAbility(CombatMSAbilityBase ability) {
		msAbilities.Add(ability);
		// Ability cfgIds start at 1.
		abilitiesUsed[ability.getCfgId() - 1]++;
	}

	public void addMSDrone() {
		// No drones once the mothership is gone.
		if (!motherAlive) {
			return;
		}
		if (droneInfo == null) {
			CombatShipInfo info = motherShip.getInfo();
			// The drone code comes from the last drones ability in the list, or drone when there
			// is none.
			string code = "drone";
			foreach (CombatMSAbilityBase ability in msAbilities) {
				if (ability is CombatMSDrones) {
					code = ability.getCfgMotherShipAbility().getCode();
				}
			}
			List<CombatFireInfo> fires = new List<CombatFireInfo>();
			// The drone's shot is a quarter of the mothership's first shot, at least 1, so 40
			// gives 10.
			fires.Add(new CombatFireInfo(ShotEnum.LASER_RAY, Math.Max(1, info.fireInfos[0].shotPower / 4), 1, 0.3f, 0.9f, null));
			// A tenth of the mothership's armour, at least 1, and 1.5 times its speed, under id
			// 99.
			droneInfo = new CombatShipInfo(99, code, Math.Max(1, info.armor / 10), fires, info.speed * 1.5f, 3f);
		}
		Vector3 position = motherShip.getLocalPosition();
		// Spawned on the mothership with no warp distance, facing up.
		CombatShip drone = CombatController.instance.createShip(droneInfo, position, position + Vector3.up, 0, General.SORT_LAYER_SHIPS_XS);
		drone.setFinalWarpCycle();
		ships.Add(drone);
	}
	#endregion

	#region cycle
	// One cycle: boosts, mothership abilities, ships, defenses, bullets (a unit reads the status another set this cycle).
	public void run() {
		// Stepping back with i-- revisits the index the next boost moves into after a removal;
		// destroyed Unity objects compare as null and are dropped too.
		for (int i = 0; i < boosts.Count; i++) {
			if (boosts[i] == null || !boosts[i].run(cycle)) {
				boosts.RemoveAt(i--);
			}
		}
		for (int i = 0; i < msAbilities.Count; i++) {
			if (!msAbilities[i].run(cycle)) {
				msAbilities.RemoveAt(i--);
			}
		}
		// Iterating a copy lets a ship remove itself or add drones during its run without breaking
		// the loop.
		foreach (CombatShip ship in ships.ToArray()) {
			ship.run(cycle, boosts, msAbilities, recalcShipsTarget);
		}
		// A recalc request lasts for one pass over the ships.
		recalcShipsTarget = false;
		foreach (CombatDefense defense in defenses.ToArray()) {
			defense.run(cycle, boosts);
		}
		foreach (CombatBullet bullet in bullets.ToArray()) {
			bullet.run();
		}
		cycle++;
		// finished never goes back to false: the fight ends at full damage, or when nothing
		// remains on the field and nothing is left to deploy.
		finished |= damage >= 1f || (ships.Count == 0 && bullets.Count == 0 && boosts.Count == 0 && msAbilities.Count == 0 && !canDeploy());
	}

	private bool canDeploy() {
		foreach (CombatShipInfo info in data.attacker.ships) {
			if (info.quantity > 0) {
				return true;
			}
		}
		// The mothership still counts as deployable until it is used.
		return data.attacker.motherShip.isAvailable() && !motherUsed;
	}

	public int getCycleCount() {
		return cycle;
	}

	public void finish() {
		finished = true;
	}

	public bool isFinished() {
		return finished;
	}

	public void setRecalcShipsTarget(bool recalc) {
		recalcShipsTarget = recalc;
	}
	#endregion

	#region units
	public void addBullet(CombatBullet bullet) {
		bullets.Add(bullet);
	}

	public void removeBullet(CombatBullet bullet) {
		bullets.Remove(bullet);
	}

	public List<CombatShip> getShips() {
		return ships;
	}

	public List<CombatDefense> getDefenses() {
		return defenses;
	}

	public void removeShip(CombatShip ship) {
		// Only a removed mothership ends the running abilities; any other ship or an unknown one
		// is just dropped.
		if (!ships.Remove(ship) || !(ship is CombatMotherShip)) {
			return;
		}
		motherAlive = false;
		foreach (CombatMSAbilityBase ability in msAbilities) {
			ability.motherDestroyed();
		}
		msAbilities.Clear();
	}

	public void defenseHit(CombatDefense defense, bool isBoost) {
		setHealth(defense, defense.getHealth());
	}

	public void removeDefense(CombatDefense defense) {
		if (!defenses.Remove(defense)) {
			return;
		}
		// A fallen generator sets the damage to 1, and later hits are ignored in setHealth.
		if (defense.getCfgId() == (int)DefenseEnum.GENERATOR) {
			generatorDestroyed = true;
			damage = 1f;
		} else {
			setHealth(defense, 0);
		}
		// The player's energy grows by the destroyed defense's getBoostEnergy.
		energy += defense.getBoostEnergy();
		subAMPBonus(defense);
		foreach (CombatBoostBase boost in boosts) {
			// A flare boost (cfgId 3) aimed at this defense is marked inapplicable.
			if (boost.getCfgId() == 3 && ((CombatFlareBoost) boost).getTargetTransform() == defense.transform) {
				((CombatFlareBoost) boost).setInapplicable();
			}
		}
	}

	// A defense lost health: the generator loses it too; the damage is what the base has lost, after the damage it had.
	private void setHealth(CombatDefense defense, double health) {
		// Once the generator is gone, the damage stays at 1.
		if (generatorDestroyed) {
			return;
		}
		double last;
		// Only a drop in health counts, so heals and untracked defenses add nothing.
		if (healths.TryGetValue(defense, out last) && last > health) {
			healths[defense] = health;
			lostHealth += last - health;
			if (generator != null) {
				generator.subGeneratorHealth((int) Math.Round(last - health));
			}
		}
		// The damage never falls below what the defender already had.
		float before = data.defender.currentDamage;
		if (generator != null) {
			// Before 0.2 with the generator at 30% of full: 0.2 + 0.8 × 0.7 = 0.76.
			damage = before + (1f - before) * (1f - (float) (generator.getHealth() / generator.getFullHealth()));
		} else if (baseHealth > 0) {
			// Without a generator, before 0 and 300 of 1000 lost gives 0.3.
			damage = before + (1f - before) * (float) (lostHealth / baseHealth);
		}
	}

	public void addAMPBonus(CombatDefense amp) {
		// Unbuilt AMPs give nothing, and an active one is not counted twice.
		if (!built.Contains(amp) || activeAMPs.Contains(amp)) {
			return;
		}
		activeAMPs.Add(amp);
		setAMPBonus(amp, true);
	}

	public void subAMPBonus(CombatDefense amp) {
		if (activeAMPs.Remove(amp)) {
			setAMPBonus(amp, false);
		}
	}

	private void setAMPBonus(CombatDefense amp, bool add) {
		double bonus = amp.getDecimalValue();
		foreach (CombatDefense defense in defenses) {
			// AMPs do not boost each other; only built defenses in range receive the bonus.
			if (defense.getCfgId() == 5 || !built.Contains(defense) || !amp.isInRange(defense.transform.localPosition)) {
				continue;
			}
			if (add) {
				defense.addAMPBonus(bonus);
			} else {
				defense.subAMPBonus(bonus);
			}
		}
	}

	public int getEnergy() {
		return energy;
	}

	public bool isMotherAlive() {
		return motherAlive;
	}
	#endregion

	#region result
	public bool isRegularTarget(bool withDaily) {
		return data.actionEnum == ActionEnum.COMBAT_TARGET || data.actionEnum == ActionEnum.COMBAT_REVENGE
		       || (withDaily && data.actionEnum == ActionEnum.COMBAT_DAILY_TARGET);
	}

	public bool isVictory() {
		// Half damage or more is a victory.
		return damage >= 0.5f;
	}

	public float getDamage() {
		return damage;
	}

	// the loot of the damage done in this fight: the damage the target had before was paid then
	public GameResources getLoot() {
		// With 10000 metal, an earlier damage of 0.25 gives 0.2 × 10000 = 2000, and damage 0.75
		// gives 0.6 × 10000 = 6000.
		return getLoot(data.defender.currentDamage).remaining(getLoot(damage));
	}

	private GameResources getLoot(float damage) {
		// Below full damage the share is 80% of it, floored to two decimals, so 0.99 gives 0.79;
		// full damage takes everything.
		return data.defender.resources.prod(damage < 1f ? NumberUtils.floor(damage * 0.8f, 2) : 1f);
	}

	public GameResources getFinalLoot() {
		return getLoot().prod(1 + getAttackerLeague().getStealBonus());
	}

	public CfgLeague getAttackerLeague() {
		return Game.instance.getCfgLeagueFromMedals(data.attacker.medals);
	}

	public bool hasZion() {
		return data.attacker.hasZion;
	}

	public int getMedalsDif() {
		// +2 for a win, −1 for a loss, 0 for other fight types.
		return isRegularTarget(false) ? (isVictory() ? 2 : -1) : 0;
	}

	public int getShipUsed(int cfgId) {
		// cfgId must be at least 1; ids past the starting list count 0.
		return cfgId > iniQuantities.Length ? 0 : iniQuantities[cfgId - 1] - data.attacker.ships[cfgId - 1].quantity;
	}

	public int getShipLevel(int cfgId) {
		return data.attacker.ships[cfgId - 1].getTechLevel();
	}

	public bool wasMotherUsed() {
		return motherUsed;
	}

	public int getMotherXpEarned() {
		// One xp per ten shots, rounded up, so 25 shots give 3.
		return motherUsed ? Mathf.CeilToInt(motherShip.getShootsCount() / 10f) : 0;
	}

	// Sends the fight's result once (at its end, or when the app quits during it), if anything was deployed:
	// COMBAT_RESULT target;targetId;damage;loot m;d;z;gain m;d;z;medalsDif;motherLife;motherXp;abilities;seconds[;cfgId@qty@level]...
	public void save() {
		// Skipped when nothing was deployed, when already sent, or when userId is 0.
		if (!deployed || resultSent || Game.instance.userId == 0) {
			return;
		}
		resultSent = true;
		CombatLoadingData.Defender defender = data.defender;
		GameResources loot = getLoot();
		// The league bonus applies only to winning regular targets.
		GameResources gain = isRegularTarget(false) && isVictory() ? getFinalLoot() : loot;
		// 1 if the mothership was never deployed, its life if alive, 0 if destroyed.
		float motherLife = !motherUsed ? 1f : motherAlive ? motherShip.getLife() : 0f;
		// The order follows the message format; damage uses the round-trip format R, and 1000
		// cycles give 30 seconds.
		List<object> values = new List<object> {
			(int) data.actionEnum, data.actionEnum == ActionEnum.COMBAT_TRAIN_TARGET ? defender.trainZoneId : defender.userId,
			damage.ToString("R", CultureInfo.InvariantCulture), loot.metal, loot.diamond, loot.zion, gain.metal, gain.diamond,
			gain.zion, getMedalsDif(), motherLife.ToString("0.##", CultureInfo.InvariantCulture), getMotherXpEarned(),
			string.Join("@", abilitiesUsed), Mathf.RoundToInt(cycle * 0.03f)
		};
		for (int cfgId = 1; cfgId <= iniQuantities.Length; cfgId++) {
			// Each ship type used appends cfgId@used@level.
			if (getShipUsed(cfgId) > 0) {
				values.Add(cfgId + "@" + getShipUsed(cfgId) + "@" + getShipLevel(cfgId));
			}
		}
		if (motherUsed) {
			// The mothership is sent as cfgId 100 with quantity 1.
			values.Add("100@1@" + data.attacker.msLevel);
		}
		Server.send(ActionEnum.COMBAT_RESULT, values.ToArray());
	}
	#endregion
}
