using System.Collections.Generic;
using UnityEngine;

// The mothership in battle: a ship scaled by its level, with its XP power bonus, that its abilities change
// (Rage adds the ability's value to its power while going, Invisibility hides it from the defenses).
public class CombatMotherShip : CombatShip {
	private bool invisible;

	public override void init(CombatShipInfo shipInfo, Vector3 posTarget) {
		base.init(shipInfo, posTarget);
		CombatMotherShipInfo info = (CombatMotherShipInfo) shipInfo;
		transform.localScale = info.getScale();
		if (info.getPowerBonus() > 0) {
			addMotherBonus(info.getPowerBonus());
		}
	}

	public override void run(int cycle, List<CombatBoostBase> boosts, List<CombatMSAbilityBase> msAbilities, bool recalcTarget) {
		invisible = false;
		foreach (CombatMSAbilityBase ability in msAbilities) {
			BoostStatusEnum status = ability.getStatusEnum();
			if (ability is CombatMSRage) {
				if (!ability.isApplicable()) {
					continue;
				}
				if (status == BoostStatusEnum.START) {
					addMotherBonus(ability.getCfgMotherShipAbility().getValue());
				} else if (status == BoostStatusEnum.DONE) {
					subMotherBonus(ability.getCfgMotherShipAbility().getValue());
				}
			} else if (ability is CombatMSInvisibility) {
				invisible |= status == BoostStatusEnum.START || status == BoostStatusEnum.GOING;
			}
		}
		base.run(cycle, boosts, msAbilities, recalcTarget);
	}

	public override bool isPossibleTarget() {
		return !invisible && base.isPossibleTarget();
	}

	protected override float getKillExplosionScale() {
		return 3f;
	}
}
