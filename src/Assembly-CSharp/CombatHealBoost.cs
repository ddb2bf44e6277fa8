/*
 * Runs a healing boost as a per-cycle state machine. DEPLOY grows the sprite and fades it in over
 * 30 cycles. GOING advances the timer and raises a burst flag every BURST_CYCLE_GAP cycles. DONE
 * fades out the sprite and timer over 30 cycles and then destroys the object. Callers poll
 * isInBurst each cycle and apply getPowerPerBurst when it is true. The sprite animation runs every
 * cycle, whatever the state.
 */
using System;
using UnityEngine;

public class CombatHealBoost : CombatBoostBase {
	private const int BURST_CYCLE_GAP = 8;
	private bool _inBurst;
	private float _powerPerBurst;
	private int nextBurstCycle;

	public override void init(CombatBoostInfo boostInfo, Vector3 position, int cycle) {
		base.init(boostInfo, position, cycle);
		this.srBoost.transform.localScale = new Vector2(0, 0);
		UIColor.setAlpha(this.srBoost, 0);
		this.upAnim = false;
		this.setAnimStuff(srBoost);
		this._inBurst = false;
		// Each burst carries eight cycles' worth of power; for example, 2.5 per cycle gives 20 per
		// burst.
		this._powerPerBurst = this.boostInfo.getPowerPerCycle()*BURST_CYCLE_GAP;
	}

	public override bool run(int cycle) {
		this.runAnimSprite(cycle);
		switch (status) {
			case BoostStatusEnum.DEPLOY:
				this.runDeploy(cycle);
				break;
			case BoostStatusEnum.GOING:
				this.runGoing(cycle);
				break;
			case BoostStatusEnum.DONE:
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

		float percent = animCycle/30f;
		float scale = this.ACTION_RADIUS*percent;
		this.srBoost.transform.localScale = new Vector3(scale, scale, 1);
		UIColor.setAlpha(this.srBoost, percent);
		if (animCycle >= 30) {
			this.showTimer();
			this.status = BoostStatusEnum.GOING;
			// GOING's animation cycle counts from the next cycle.
			this.animIniCycle = cycle + 1;
			this._inBurst = true;
			// The first burst falls 8 cycles after deploy finishes.
			this.nextBurstCycle = cycle + BURST_CYCLE_GAP;
		}
	}

	private void runGoing(int cycle) {
		float duration = this.getCurrentDuration(cycle);
		this.updateTimer(duration/this.boostInfo.getDuration());
		// True only on the exact scheduled cycle, so the flag lasts a single cycle.
		this._inBurst = cycle == this.nextBurstCycle;
		if (this._inBurst) {
			// Schedules the next burst one gap later.
			this.nextBurstCycle += BURST_CYCLE_GAP;
		}
		if (duration >= this.boostInfo.getDuration()) {
			this.updateTimer(1);
			this.status = BoostStatusEnum.DONE;
			this.animIniCycle = cycle + 1;
		}
	}

	private Boolean runDone(int cycle) {
		int animCycle = this.getStatusCycle(cycle);
		this.hideTimer(animCycle);
		float percent = animCycle/30f;
		UIColor.setAlpha(this.srBoost, 1 - percent);

		// Stays alive until the fade reaches 30 cycles.
		return animCycle < 30;
	}

	public bool isInBurst() {
		return this._inBurst;
	}

	public float getPowerPerBurst() {
		return this._powerPerBurst;
	}
}
