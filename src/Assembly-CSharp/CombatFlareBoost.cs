/*
 * Drops a flare beacon at the touched spot, or onto a defense under the touch, and moves it
 * through deploy, start, going and done phases as run is called with the combat cycle. Deploy
 * drops and fades the flare in over 30 cycles. Going grows the light over 10 cycles, then animates
 * it until the boost duration ends. Done shrinks the light and fades the flare, after which run
 * destroys the object and returns false. setInapplicable cuts any phase short, and
 * getTargetTransform and getIsPosition tell callers whether the flare sits on a defense.
 */
using System;
using UnityEngine;

public class CombatFlareBoost : CombatBoostBase {
	public Sprite finalBeacon;
	private Transform tTarget;
	private Transform tLight;
	private bool isPosition = true;
	private bool applicable = true;

	/// <summary>
	/// The flare starts at z -25 so the deploy phase can bring it down to 0.
	/// </summary>
	public override void init(CombatBoostInfo boostInfo, Vector3 position, int cycle) {
		base.init(boostInfo, position, cycle);
		base.transform.localPosition = new Vector3(position.x, position.y, -25f);
		srBoost.sortingOrder = CombatController.getTerrainPositionOrder(base.transform.localPosition) + 2;

		//flare over structure if it has is target
		Transform colliderTransform = Camera.main.GetComponent<CombatTouchManager>().getColliderTouch();
		if (colliderTransform != null) {
			CombatDefense combatDefense = colliderTransform.GetComponent<CombatDefense>();
			// Only a collider whose CombatDefense has the "Defense" tag captures the flare; it is
			// then parented to the structure sprite for the generator and to the slot for any
			// other defense, placed at a fixed local offset above it.
			if (combatDefense != null && combatDefense.tag == "Defense") {
				this.tTarget = colliderTransform;
				this.position = colliderTransform.localPosition;
				this.isPosition = false;
				base.transform.SetParent(combatDefense.getCfgId() == (int)DefenseEnum.GENERATOR
					? combatDefense.srStructure.transform
					: combatDefense.tSlot);
				base.transform.localPosition = new Vector3(-0.477f, 24.238f, 0f);
				srBoost.sortingOrder = CombatController.getTerrainPositionOrder(colliderTransform.localPosition) + 2;
			}
		}

		tLight = base.transform.Find("Light");
		SpriteRenderer srLight = tLight.GetComponent<SpriteRenderer>();
		// The light draws one order above the flare so it stays visible over it.
		srLight.sortingOrder = srBoost.sortingOrder + 1;
		this.setAnimStuff(srLight);
	}

	/// <summary>
	/// Returns false only on the call where the done animation has finished and the object is
	/// destroyed.
	/// </summary>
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
				if (this.runDone(cycle)) {
					break;
				}

				Destroy(gameObject);
				return false;
		}
		return true;
	}

	private void runDeploy(int cycle) {
		int animCycle = this.getStatusCycle(cycle);
		// percent runs from 0 to 1 over 30 cycles, and later cycles push it past 1.
		float percent = animCycle/30f;

		Vector3 vecPosition = base.transform.localPosition;
		// A flare dropped on a position falls in z from -25 to 0. A flare on a defense falls in
		// local y from 24.238, its init offset, down to -0.762.
		if (isPosition) {
			vecPosition.z = -25f + 25f*percent;
		} else {
			vecPosition.y = 25f - 25f*percent - 0.762f;
		}
		base.transform.localPosition = vecPosition;

		float alphaValue = 1;
		// Alpha reaches 1 at percent 0.64, since 0.64 × 1.5625 = 1.
		if (percent <= 0.64f) {
			alphaValue = percent*1.5625f;
		}
		UIColor.setAlpha(srBoost, alphaValue);
		if (animCycle >= 30) {
			this.srBoost.sprite = this.finalBeacon;
			if (this.applicable) {
				this.status = BoostStatusEnum.START;
			} else {
				this.status = BoostStatusEnum.DONE;
				// Going straight to done, animIniCycle moves 9 cycles back so the done timeline
				// starts near the end of its 10-cycle shrink.
				this.animIniCycle = cycle - 9;
			}
		}
	}

	private void runStart(int cycle) {
		if (this.applicable) {
			this.showTimer();
			this.tLight.gameObject.SetActive(true);
			this.tLight.localScale = Vector3.zero;
			this.status = BoostStatusEnum.GOING;
			this.animIniCycle = cycle;
			this.runGoing(cycle);
		} else {
			this.status = BoostStatusEnum.DONE;
			this.animIniCycle = cycle - 9;
		}
	}

	private void runGoing(int cycle) {
		int animCycle = this.getStatusCycle(cycle);
		if (!this.applicable) {
			this.status = BoostStatusEnum.DONE;
			// This starts the done shrink from the light's current size. Going's cycle 4 means
			// light scale 0.4, and on the next cycle done sees cycle 6 and scale 1 − 0.6 = 0.4.
			// Past cycle 10 the light is full size, so done starts from 0.
			if (animCycle <= 10) {
				this.animIniCycle = cycle - 9 + animCycle;
			} else {
				this.animIniCycle = cycle + 1;
			}

			return;
		}

		float scale = 0;
		if (animCycle <= 10) {
			scale = animCycle/10f;
			this.tLight.localScale = new Vector2(scale, scale);
		} else {
			this.runAnimSprite(cycle);
		}
		float duration = this.getCurrentDuration(cycle);
		this.updateTimer(duration/this.boostInfo.getDuration());
		if (duration >= this.boostInfo.getDuration()) {
			this.updateTimer(1);
			this.status = BoostStatusEnum.DONE;
			this.animIniCycle = cycle + 1;
		}
	}

	private Boolean runDone(int cycle) {
		// Cleared on every done call, so isApplicable reports false as soon as the flare enters
		// done.
		applicable = false;
		int animCycle = this.getStatusCycle(cycle);
		this.hideTimer(animCycle);
		float alphaValue = 1;
		float scale = 1;
		// Cycles 0 to 10 shrink the light to nothing, cycles 11 to 40 fade the flare out, and any
		// later cycle ends the boost.
		if (animCycle <= 10) {
			scale = 1 - animCycle/10f;
		} else if (animCycle <= 40) {
			alphaValue = 1 - ((animCycle - 10)/30f);
			scale = 0;
		} else {
			return false;
		}

		this.tLight.localScale = new Vector2(scale, scale);
		UIColor.setAlpha(this.srBoost, alphaValue);
		return true;
	}

	public Transform getTargetTransform() {
		return this.tTarget;
	}

	public bool getIsPosition() {
		return isPosition;
	}

	public void setInapplicable() {
		this.applicable = false;
	}

	public bool isApplicable() {
		return this.applicable;
	}
}
