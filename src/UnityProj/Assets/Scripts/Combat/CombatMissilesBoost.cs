/*
 * A timed combat boost that fades in an area marker, launches its missiles at set cycles across
 * the boost duration, then fades the marker out. The run method works off status each cycle:
 * DEPLOY grows and fades in srBoost over 30 cycles, GOING advances the timer and launches
 * missiles, and DONE fades out before destroying the object.
 */
using UnityEngine;

public class CombatMissilesBoost : CombatBoostBase {
	private const int MISSILE_COUNT = 12;
	private const float Y_DEPLOY_MARGIN = 25;
	private const float MISSILE_DAMAGE_RANGE = 0.7f;
	private const float MISSILE_SPEED = 15;

	public GameObject bulletPrefab;

	//animation
	private int unitFrequency;
	private int lastUnitCycle;

	//game logic
	private int _missileCount;
	private int missilePower;

	private Vector3[] dropPositions = new Vector3[] {
			new Vector3(-0.425f, 0.35f, 0),
			new Vector3(0.35f, -0.225f, 0),
			new Vector3(0.075f, -0.1f, 0),
			new Vector3(0.45f, 0.4f, 0),
			new Vector3(0.575f, 0.05f, 0),
			new Vector3(-0.725f, 0.1f, 0),
			new Vector3(-0.275f, 0.1f, 0),
			new Vector3(-0.0925f, -0.4625f, 0),
			new Vector3(-0.525f, -0.3f, 0),
			new Vector3(-0.295f, 0.6825f, 0),
			new Vector3(0.5775f, -0.39175f, 0),
			new Vector3(0, 0.45f, 0)
	};

	private int quantityLeft = MISSILE_COUNT;

	public CombatMissilesBoost() : base() {
	}

	public override void init(CombatBoostInfo boostInfo, Vector3 position, int cycle) {
		base.init(boostInfo, position, cycle);

		srBoost.transform.localScale = new Vector3(0, 0, 0);
		UIColor.setAlpha(srBoost, 0);

		// The launch window is the duration divided by 0.03, minus a fixed offset; with
		// quantityLeft at 12 it is split into 11 gaps, so a 330-cycle window gives unitFrequency
		// 30.
		var launchCycles = boostInfo.getDuration() / 0.03f - 55.555557f;
		unitFrequency = Mathf.RoundToInt(launchCycles / (quantityLeft - 1));

		lastUnitCycle = (int)launchCycles;

		// Integer truncation drops any remainder: a total power of 100 gives each of the 12
		// missiles 8.
		missilePower = (int)(boostInfo.getTotalPower() / (float)MISSILE_COUNT);
	}

	public override bool run(int cycle) {
		switch (status) {
			case BoostStatusEnum.DEPLOY:
				runDeploy(cycle);
				break;
			case BoostStatusEnum.GOING:
				runGoing(cycle);
				break;
			case BoostStatusEnum.DONE:
				if (!runDone(cycle)) {
					Destroy(gameObject);
					return false;
				}
				break;
		}

		return true;
	}

	private void runDeploy(int cycle) {
		int sc = getStatusCycle(cycle);
		float p = sc / 30f;

		float scale = ACTION_RADIUS * p;
		srBoost.transform.localScale = new Vector3(scale, scale, 1);

		UIColor.setAlpha(srBoost, p);

		if (sc >= 30) {
			showTimer();

			status = BoostStatusEnum.GOING;
			animIniCycle = cycle + 1;
		}
	}

	private void runGoing(int cycle) {
		float dt = getCurrentDuration(cycle);
		updateTimer(dt / boostInfo.getDuration());

		int sc = getStatusCycle(cycle);
		// Cycle 0 fires the first missile; the modulo schedule stops once one missile remains.
		if (sc % unitFrequency == 0 && quantityLeft > 1) {
			sendMissile();
			quantityLeft--;
		} else if (quantityLeft == 1 && lastUnitCycle == sc) {
			sendMissile();
			quantityLeft--;	
		}

		// GOING ends once elapsed time reaches the duration, whether or not any missiles remain.
		if (dt >= boostInfo.getDuration()) {
			updateTimer(1);

			status = BoostStatusEnum.DONE;
			animIniCycle = cycle + 1;
		}
	}

	private void sendMissile() {

		// start on a defined position
		Vector3 adjustedPosition = position + dropPositions[_missileCount] * ACTION_RADIUS;

		// launch missile
		var bullet = ObjectPool.instance.get(bulletPrefab);
		bullet.transform.SetParent(transform.parent.parent);
		// The bullet starts at the target x and y, offset in depth by Y_DEPLOY_MARGIN.
		bullet.transform.localPosition = new Vector3(adjustedPosition.x, adjustedPosition.y, -Y_DEPLOY_MARGIN);
        bullet.transform.rotation = Quaternion.identity;
		var missile = bullet.GetComponent<CombatBullet>();

		missile.launch(adjustedPosition, missilePower, MISSILE_DAMAGE_RANGE, MISSILE_SPEED);


		// Wrapping the index makes later missiles reuse the drop offsets in order.
		if (_missileCount == dropPositions.Length - 1)
			_missileCount = 0;
		else
			_missileCount++;
	}

	private bool runDone(int cycle) {
		int sc = getStatusCycle(cycle);
		hideTimer(sc);

		var p = sc / 30f;
		UIColor.setAlpha(srBoost, 1 - p);

		// False after 30 fade cycles makes run destroy the object.
		return (sc < 30);
	}
}
