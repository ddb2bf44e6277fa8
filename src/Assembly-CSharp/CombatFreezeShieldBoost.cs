/*
 * Drives a freeze-shield boost through a per-cycle state machine. DEPLOY grows the sprite and
 * fades it in over 30 cycles. START shows the timer and hands off to GOING, which advances the
 * timer and fades the sprite out during its first 30 cycles. DONE hides the timer over 30 cycles
 * and then destroys the object. run returns false only on the cycle it destroys the object, and
 * isApplicable turns false as soon as DONE begins.
 */
using System;
using UnityEngine;

public class CombatFreezeShieldBoost : CombatBoostBase {
	private bool applicable = true;

	public override void init(CombatBoostInfo boostInfo, Vector3 position, int cycle) {
		base.init(boostInfo, position, cycle);
		// Start invisible at zero scale so that DEPLOY grows the sprite from nothing.
		this.srBoost.transform.localScale = new Vector2(0, 0);
		UIColor.setAlpha(this.srBoost, 0);
		this.setAnimStuff(srBoost);
	}

	public override bool run(int cycle) {
		switch (status) {
			case BoostStatusEnum.DEPLOY:
				this.runDeploy(cycle);
				break;
			case BoostStatusEnum.START:
				this.runStart(cycle);
				break;
			case BoostStatusEnum.GOING:
				this.runGoing(cycle);
				break;
			case BoostStatusEnum.DONE:
				// True means the hide animation is still playing; false falls through to destroy
				// the object.
				if (this.runDone(cycle)) {
					break;
				}

				Destroy(base.gameObject);
				return false;
		}
		return true;
	}

	private void runDeploy(int cycle) {
		int animCycle = this.getStatusCycle(cycle);

		// Example: at animCycle 15, percent is 0.5, so scale is half of ACTION_RADIUS and alpha is
		// 0.5.
		float percent = animCycle/30f;
		float scale = this.ACTION_RADIUS*percent;
		this.srBoost.transform.localScale = new Vector3(scale, scale, 1);
		UIColor.setAlpha(this.srBoost, percent);
		if (animCycle >= 30) {
			this.status = BoostStatusEnum.START;
		}
	}

	private void runStart(int cycle) {
		this.showTimer();
		this.status = BoostStatusEnum.GOING;
		this.animIniCycle = cycle;
		// Running GOING on the same cycle updates the timer immediately instead of one cycle late.
		this.runGoing(cycle);
	}

	private void runGoing(int cycle) {
		float duration = this.getCurrentDuration(cycle);
		this.updateTimer(duration/this.boostInfo.getDuration());
		int animCycle = this.getStatusCycle(cycle);
		if (animCycle < 30) {
			this.runAnimSprite(cycle);
			float percent = animCycle/30f;
			UIColor.setAlpha(this.srBoost, 1 - percent);
		}

		if (duration >= this.boostInfo.getDuration()) {
			this.updateTimer(1);
			this.status = BoostStatusEnum.DONE;
			// Rebase the animation on the next cycle, when DONE first runs.
			this.animIniCycle = cycle + 1;
		}
	}

	private Boolean runDone(int cycle) {
		// Cleared on the first DONE cycle, so isApplicable reports false while the timer is still
		// hiding.
		applicable = false;
		int animCycle = this.getStatusCycle(cycle);
		this.hideTimer(animCycle);

		return animCycle < 30;
	}

	public bool isApplicable() {
		return this.applicable;
	}
}
