/*
 * Runs the rage ability as a per-cycle phase machine driven by run: a 30-cycle fade-in of the
 * animation sprite, a blinking active phase lasting the configured duration, and a 30-cycle
 * fade-out, after which run returns false. init must run first so the ability object under
 * AxisAdjustment is found.
 */
using UnityEngine;

public class CombatMSRage : CombatMSAbilityBase {

	private GameObject goAbility;
		
	public CombatMSRage () {}
				
	public override void init (CombatMotherShip combatMothership, CfgMotherShipAbility cfgMotherShipAbility, Transform tButton, int cycle) {
		base.init (combatMothership, cfgMotherShipAbility, tButton, cycle);
		setAnimStuff ();
		
		goAbility = this.combatMothership.transform.Find ("AxisAdjustment/" + this.cfgMotherShipAbility.getCode ()).gameObject;
	}
		
	public override bool run (int cycle) {		
		updateAnimRotation ();

		switch (status) {
		case BoostStatusEnum.DEPLOY: 
			runDeploy (cycle);
			break;
		case BoostStatusEnum.START:
			status = BoostStatusEnum.GOING;
			runGoing (cycle);
			break;
		case BoostStatusEnum.GOING:
			runGoing (cycle);
			break;
		case BoostStatusEnum.DONE:
			if (!runDone (cycle)) {
				goAbility.SetActive (false);
				combatMothership.transform.Find ("AxisAdjustment/" + cfgMotherShipAbility.getCode ()).gameObject.SetActive (false);
				return false;
			}
			break;
		}
			
		return true;
	}
		
	private void runDeploy (int cycle) {
		int iStatusCycle = getStatusCycle (cycle);

		if (iStatusCycle == 0) {
			goAbility.SetActive (true);
		}
		
		// At cycle 0 the ability object is shown at alpha 0; by cycle 30 it is fully opaque and
		// the phase moves to START.
		float fCurrentDuration = iStatusCycle / 30f;

		UIColor.setAlpha (srAnim, fCurrentDuration);
		showTimer (fCurrentDuration);

		if (iStatusCycle >= 30) {
			status = BoostStatusEnum.START;
			animIniCycle = cycle + 1;
		}
	}
		
	private void runGoing (int cycle) {
		float fTotalDuration = cfgMotherShipAbility.getDuration();
		float fCurrentDuration = getCurrentDuration (cycle);
		updateTimer (fCurrentDuration / fTotalDuration);
				
		// Alpha swings between 0.6 and 1.0 once per whole unit of elapsed duration; an elapsed
		// time of 1.5 gives fBlink 0 and alpha 0.6.
		float fBlink = fCurrentDuration - Mathf.Floor (fCurrentDuration);
		if (fBlink <= 0.5f) {
			fBlink = 0.5f - fBlink;
		} else {
			fBlink = fBlink - 0.5f;
		}

		UIColor.setAlpha (srAnim, 0.6f + fBlink * 2 * 0.4f);
				
		// On reaching the configured duration the timer is pinned full and the button disabled
		// before the fade-out begins.
		if (fCurrentDuration >= fTotalDuration) {
			updateTimer (1);
			status = BoostStatusEnum.DONE;
			animIniCycle = cycle + 1;
			disableButton ();
		}
	}
		
	private bool runDone (int cycle) {
		applicable = false;

		int iStatusCycle = getStatusCycle (cycle);
		hideTimer (iStatusCycle);
				
		float fCDown = iStatusCycle / 30f;
				
		UIColor.setAlpha (srAnim, 1 - fCDown);
				
		// False once 30 cycles have passed, after which run deactivates the ability object.
		return iStatusCycle < 30;
	}

}
