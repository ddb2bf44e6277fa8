/*
 * Runs a mothership ability that launches a set number of drones through CombatManager, spread
 * evenly over the configured duration, moving through deploy, going and done phases that each last
 * a set span of cycles.
 */
using UnityEngine;

public class CombatMSDrones : CombatMSAbilityBase {

	private int unitFrequency;
	private int quantityLeft;
		
	public CombatMSDrones () {}
				
	public override void init (CombatMotherShip combatMothership, CfgMotherShipAbility cfgMotherShipAbility, Transform tButton, int cycle) {
		base.init (combatMothership, cfgMotherShipAbility, tButton, cycle);

		// The config value is read as the total drone count, including the last drone, which is
		// sent when the duration ends.
		quantityLeft = (int) this.cfgMotherShipAbility.getValue();

		float fTotalDuration = this.cfgMotherShipAbility.getDuration() / 0.03f;
		// Cycles between drones, spacing all but the last across the duration; e.g. duration 3 and
		// value 5 give 3/0.03 = 100, and 100/4 = 25.
		unitFrequency = Mathf.RoundToInt (fTotalDuration / (quantityLeft - 1));	
	}
		
	/// <summary>
	/// Returns false only once the done phase has finished hiding the timer.
	/// </summary>
	public override bool run (int cycle) {
		switch (status) {
		case BoostStatusEnum.DEPLOY:
			runDeploy (cycle);
			break;
		case BoostStatusEnum.GOING:
			runGoing (cycle);
			break;
		case BoostStatusEnum.DONE:
			if (!runDone (cycle)) return false;
			break;
		}
			
		return true;
	}

	private void runDeploy (int cycle) {
		int iStatusCycle = getStatusCycle (cycle);

		float fCurrentDuration = iStatusCycle / 30f;
		showTimer (fCurrentDuration);

		// Deploy lasts 30 status cycles; animIniCycle restarts the status count for the next
		// phase.
		if (iStatusCycle >= 30) {
			status = BoostStatusEnum.GOING;
			animIniCycle = cycle + 1;
		}
	}

	private void runGoing (int cycle) {
		float fTotalDuration = cfgMotherShipAbility.getDuration();
		float fCurrentDuration = getCurrentDuration (cycle);
		updateTimer (fCurrentDuration / fTotalDuration);

		int iStatusCycle = getStatusCycle (cycle);
		// The quantityLeft > 1 guard holds back one drone so the timer-end launch below brings the
		// total up to the configured value.
		if (iStatusCycle % unitFrequency == 0 && quantityLeft > 1) {
			sendDrone ();
			quantityLeft--;
		}				

		if (fCurrentDuration >= fTotalDuration) {
			sendDrone ();
			updateTimer (1);
			status = BoostStatusEnum.DONE;
			animIniCycle = cycle + 1;	
			disableButton ();
		}
	}

	private void sendDrone () {
		CombatManager.getInstance ().addMSDrone ();

	}

	private bool runDone (int cycle) {
		applicable = false;

		int iStatusCycle = getStatusCycle (cycle);
		hideTimer (iStatusCycle);
			
		// After 30 status cycles this returns false, which makes run report the ability as
		// finished.
		return iStatusCycle < 30;
	}
		
}
