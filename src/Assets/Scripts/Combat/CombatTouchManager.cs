/*
 * Controls the combat camera and touch input. init starts an intro zoom from size 16 to 12 that
 * ends 1.4 s later in real time, and touches are ignored until it ends. After that, taps and holds
 * are turned into positions in the ships' local space and passed to CombatController. moveToDeploy
 * pans the camera and blocks input again until the pan finishes.
 */
using UnityEngine;
using UnityEngine.Events;

public class CombatTouchManager : BaseTouchManager {
	private float iniZoom = 16;
	private float endZoom = 12;
	private float iniYPos = 8.5f;
	private float endYPos = 8.73f;
	private float endAnim;
	private bool screenAnimEnded = true;
	public bool iniAnimEnded;

	protected override void init() {
		base.init();
		this.holdTouchTimeDif = 0.35f;
		setStartZoom(iniZoom);
		this.endAnim = Time.realtimeSinceStartup + 1.4f;
		this.screenAnimEnded = false;
	}

	protected override void run() {
		if (this.screenAnimEnded) {
			base.run();
		} else {
			this.checkZoomAnim();
		}
	}

	protected override void processHold(bool isStart) {
		if (!isStart) {
			CombatController.instance.setHoldDeployment(null);
			return;
		}
		this.updateHold();
	}

	protected override void updateHold() {
		Vector3 pos = this.mainCamera.ScreenToWorldPoint(Input.mousePosition);
		// Sets z from y with the same offset processTouch uses, then converts the point into
		// tShips local space.
		pos.z = pos.y + (60 - 6.2f);
		pos = CombatController.instance.tShips.InverseTransformPoint(pos);
		CombatController.instance.setHoldDeployment(pos);
	}

	protected override void processTouch() {
		var posMouse = Input.mousePosition;
		var posWorld = this.mainCamera.ScreenToWorldPoint(posMouse);
		posWorld.z = posWorld.y + (60 - 6.2f);
		posWorld = CombatController.instance.tShips.InverseTransformPoint(posWorld);
		CombatController.instance.onClick(posWorld, posWorld);
	}

	/// <summary>
	/// Nothing happens in the first 0.4 s. In the last second, diff falls from 1 to 0, e.g. diff
	/// 0.5 gives zoom 14 and y ≈ 8.615. At the end the zoom and position snap to their final
	/// values.
	/// </summary>
	private void checkZoomAnim() {
		if (iniAnimEnded) {
			return;
		}
		if (Time.realtimeSinceStartup > this.endAnim) {
			addZoom(endZoom - this.mainCamera.orthographicSize);
			setPosition(0, this.endYPos);
			this.screenAnimEnded = true;
			this.iniAnimEnded = true;
		} else {
			var diff = this.endAnim - Time.realtimeSinceStartup;
			if (diff > 1) {
				return;
			}
			var zoomValue = (diff * (iniZoom - endZoom) + endZoom) - this.mainCamera.orthographicSize;

			addZoom(zoomValue);
			setPosition(0, this.endYPos - ((endYPos - iniYPos) * diff));
		}
	}

	public void moveToDeploy(UnityAction call) {
		// Before the intro ends the callback runs at once. Afterwards the camera pans to (0, -10)
		// over 0.5 s, with input blocked until the callback runs.
		if (iniAnimEnded == false) {
			call.Invoke();
			return;
		}
		screenAnimEnded = false;
		var posShip = new Vector3(0, -10) - transform.position;
		var moveTObj = AnimationManager.addMove(gameObject, 0.5f, posShip);
		moveTObj.setCallBack(() => {
			this.screenAnimEnded = true;
			call.Invoke();
		});
	}
}
