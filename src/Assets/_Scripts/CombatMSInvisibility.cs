/*
 * Runs the invisibility ability as a per-cycle phase machine driven by run: a 30-cycle deploy
 * fade, a blinking active phase lasting the configured duration, then a 30-cycle fade back. While
 * deploying, the ship sprite fades to 12% opacity and the shadow to none, and the ability object
 * replaces the thruster; the done phase reverses this. init must run first, since it finds the
 * children under AxisAdjustment.
 */
using UnityEngine;

public class CombatMSInvisibility : CombatMSAbilityBase {
		
	private SpriteRenderer srShip;
	private SpriteRenderer srShadow;
	private GameObject goThruster;
	private GameObject goAbility;
		
	/// <summary>
	/// Shadow opacity read once in init, so both fades scale from it rather than from 1.
	/// </summary>
	private float shadowAlpha;
		
	public CombatMSInvisibility () {}
				
	public override void init (CombatMotherShip combatMothership, CfgMotherShipAbility cfgMotherShipAbility, Transform tButton, int cycle) {
		base.init (combatMothership, cfgMotherShipAbility, tButton, cycle);
		setAnimStuff ();

		Transform axisAdjustment = this.combatMothership.transform.Find ("AxisAdjustment");

		goAbility = axisAdjustment.Find (this.cfgMotherShipAbility.getCode ()).gameObject;
		goThruster = axisAdjustment.Find ("Thruster").gameObject;
		srShip = axisAdjustment.Find ("Ship").GetComponent<SpriteRenderer> ();
		srShadow = axisAdjustment.Find ("Shadow").GetComponent<SpriteRenderer> ();
		shadowAlpha = srShadow.color.a;
	}
		
	public override bool run (int cycle) {		
		updateAnimRotation ();

		switch (status) {
		case BoostStatusEnum.DEPLOY: 
			runDeploy (cycle);
			break;
		case BoostStatusEnum.START:
			// START switches to GOING and runs it in the same call, so no cycle is spent in START.
			status = BoostStatusEnum.GOING;
			runGoing (cycle);
			break;
		case BoostStatusEnum.GOING:
			runGoing (cycle);
			break;
		case BoostStatusEnum.DONE:
			if (!runDone (cycle)) {
				goAbility.SetActive (false);
				goThruster.SetActive (true);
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
			goThruster.SetActive (false);
		}
				
		// Progress 0 to 1 over 30 cycles; at cycle 15 it is 0.5, giving ship alpha 0.12 + 0.5 *
		// 0.88 = 0.56 and half the starting shadow alpha.
		float fCurrentDuration = iStatusCycle / 30f;

		UIColor.setAlpha (srAnim, fCurrentDuration);
		UIColor.setAlpha (srShip, 0.12f + (1 - fCurrentDuration) * 0.88f);
		UIColor.setAlpha (srShadow, shadowAlpha * (1 - fCurrentDuration));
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
				
		// Takes the distance of the fractional part from 0.5, so the sprite blinks between alpha
		// 1.0 and 0.6 once per whole unit of duration; 2.25 gives 0.25 and alpha 0.8.
		float fBlink = fCurrentDuration - Mathf.Floor (fCurrentDuration);
		if (fBlink <= 0.5f) {
			fBlink = 0.5f - fBlink;
		} else {
			fBlink = fBlink - 0.5f;
		}

		UIColor.setAlpha (srAnim, 0.6f + fBlink * 2 * 0.4f);
				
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
		UIColor.setAlpha (srShip, 0.12f + fCDown * 0.88f);
		UIColor.setAlpha (srShadow, shadowAlpha * fCDown);
				
		// False once 30 cycles have passed, with the ship back at full alpha, which makes run hide
		// the ability and restore the thruster.
		return iStatusCycle < 30;
	}
	
}
