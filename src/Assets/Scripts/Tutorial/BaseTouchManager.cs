/*
 * Drives an orthographic 2D camera from touch, mouse and keyboard input while keeping its view
 * inside fixed world bounds. Each frame, Update calls run, which steps a touch state machine
 * (NONE, STATIONARY, PAN, ZOOM, HOLD), then applies any pan inertia, then scroll-wheel zoom, then
 * arrow and Z/X keys. All movement goes through addPosition and setPosition, which clamp using
 * viewportHalfDimension, so that half-size is recomputed after every zoom change. Subclasses
 * decide what a tap or hold does through processTouch, processHold and updateHold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/**
 * Can use keyboard to control the position and zoom of the camera
 * Touch: Can use one finger to move the camera
 * Touch: Can use two finger to move and zoom the camera
 * Mouse: Can use Mouse ScrollWheel to change the zoom of the camera
 * Touch: Can make an Stationary Touch to pick something
 */
public abstract class BaseTouchManager : MonoBehaviour {

	protected Camera mainCamera;
	//World Boundaries
	[Header("World Dimensions")]
	public Vector2 minPosition = new Vector2(-24, -18.8f);
	/// <summary>
	/// maxPosition.x also caps zoom: setZoom and setStartZoom reject any size whose half view width
	/// exceeds it.
	/// </summary>
	public Vector2 maxPosition = new Vector2(24, 18);

	//Pan
	[Header("Pan")]
	public float keyboardPanStep = 0.25f;
	/// <summary>
	/// Scales the last pan delta on release; with zero the inertia phase still runs for
	/// inertiaDuration but moves nothing.
	/// </summary>
	[Tooltip("Zero means no inertia")]
	public float inertiaPanFactor = 0.5f;
	[Tooltip("Inertia duration in seconds (can be decimal)")]
	public float inertiaDuration = 0.5f;

	//Zoom Limits
	[Header("Zoom Limits")]
	public float orthoSizeMin = 4;
	/// <summary>
	/// orthoSizeStep multiplies pinch pixel change, e.g. fingers spreading 20 px gives -20 * 0.03 =
	/// -0.6 size; orthoSizePCStep is applied per scroll event or per frame Z/X is held.
	/// </summary>
	public float orthoSizeMax = 13;
	public float orthoSizeStep = 0.03f;
	public float orthoSizePCStep = 0.5f;

	/// <summary>
	/// World offset applied on the latest pan frame, reused as the starting step of inertia.
	/// </summary>
	private Vector3 lastWorldDelta = Vector3.zero;
	protected TouchEnum touchType;

	private bool isUnderInertia;
	private Vector3 lastWorldPosition;
	private Vector3 lastScreenPosition;
	private float inertiaTime;

	private Vector2 viewportHalfDimension;
	private Vector2[] lastZoomPositions;

	/// <summary>
	/// Counts pan frames without movement; once it has passed 10, the delta is cleared so a release
	/// after pausing does not fling the camera.
	/// </summary>
	private int panHoldingIndex;

	/// <summary>
	/// Seconds a stationary touch must last before it becomes a HOLD.
	/// </summary>
	protected float holdTouchTimeDif = 1;
	private float touchTime;

	public GameObject goClouds;

	/// <summary>
	/// Camera must be fetched first, since viewport measuring and the init hook both depend on it.
	/// </summary>
	private void Start() {
		mainCamera = GetComponent<Camera>();
		SetViewportDimension();
		init();
	}

	protected virtual void init() {}

	private void Update() {
		run();
	}

	protected virtual void run() {
		checkTouch();
		updatePanInertia();
		checkMouseZoomControls();
		checkKeyboardControls();
	}

	/// <summary>
	/// Measures visible world width and height at the camera's depth; the halves shrink the clamp
	/// range in getPositionInBoundaries.
	/// </summary>
	private void SetViewportDimension() {
		Vector3 botLeft = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, -transform.position.z));
		Vector3 botRight = mainCamera.ViewportToWorldPoint(new Vector3(1, 0, -transform.position.z));
		Vector3 topRight = mainCamera.ViewportToWorldPoint(new Vector3(1, 1, -transform.position.z));

		float width = (botRight - botLeft).magnitude;
		float height = (topRight - botRight).magnitude;

		viewportHalfDimension = new Vector2(width / 2, height / 2);
	}

	/// <summary>
	/// A press that starts over UI is ignored only when no gesture is active. On release, the state
	/// decides the outcome: a tap, a pan end with inertia, or a hold end; ending a zoom triggers
	/// nothing.
	/// </summary>
	protected virtual void checkTouch() {
		if(Game.currentSection != SectionEnum.REGION) {
			return;
		}
		if(Input.GetMouseButton(0)) {
			if(touchType == TouchEnum.NONE) {
				if(getGUITouch() != null) {
					return;
				}
			}
			switch(touchType) {
				case TouchEnum.NONE:
					isUnderInertia = false;
					if(Input.touchCount >= 2) {
						startZoom();
					} else {
						startTouch();
					}
					break;
				case TouchEnum.STATIONARY:
					if(Input.touchCount >= 2) {
						startZoom();
					} else if(hasMoved(false)) {
						touchType = TouchEnum.PAN;
						startPan();
					} else {
						// Stays within 5 px for more than holdTouchTimeDif seconds, so
						// processHold(true) fires once, then updateHold runs every frame.
						touchTime += Time.deltaTime;
						if(touchTime > holdTouchTimeDif) {
							touchType = TouchEnum.HOLD;
							processHold(true);
						}
					}
					break;
				case TouchEnum.PAN:
					if(Input.touchCount >= 2) {
						// No inertia here, so the zoom is not disturbed by leftover pan movement.
						endPan(false);
						startZoom();
					} else if(hasMoved(true)) {
						updatePan();
					} else if(panHoldingIndex++ > 10) {
						lastWorldDelta = Vector3.zero;
					}
					break;
				case TouchEnum.ZOOM:
					if(Input.touchCount < 2) {
						// Dropping to one finger restarts as STATIONARY, so lifting it without
						// moving counts as a tap.
						startTouch();
					} else {
						updateZoom();
					}
					break;
				case TouchEnum.HOLD:
					updateHold();
					break;
			}
		} else if(touchType != TouchEnum.NONE) {
			if(touchType == TouchEnum.STATIONARY) {
				processTouch();
			} else if(touchType == TouchEnum.PAN) {
				endPan(true);
			} else if(touchType == TouchEnum.HOLD) {
				processHold(false);
			}
			this.touchType = TouchEnum.NONE;
		}
	}

	protected virtual void startTouch() {
		this.touchType = TouchEnum.STATIONARY;
		this.touchTime = 0;
		lastWorldPosition = getMousePointerOnWorld();
		lastScreenPosition = Input.mousePosition;
		lastWorldDelta = Vector3.zero;
	}

	private void startZoom() {
		this.touchType = TouchEnum.ZOOM;
		this.lastZoomPositions = new Vector2[] {
			Input.GetTouch(0).position,
			Input.GetTouch(1).position
		};
	}

	private void updateZoom() {
		Vector2[] positions = new Vector2[] {
			Input.GetTouch(0).position,
			Input.GetTouch(1).position
		};

		float currDistance = Vector2.Distance(positions[0], positions[1]);
		float lastDistance = Vector2.Distance(lastZoomPositions[0], lastZoomPositions[1]);
		float difZoom = currDistance - lastDistance;
		// lastZoomPositions only advances when a step is applied, so sub-pixel finger movement
		// accumulates until it reaches 1 px.
		if(Math.Abs(difZoom) < 1) {
			return;
		}
		// Spreading fingers gives positive difZoom and so a smaller orthographic size, zooming in.
		addTouchZoom(-difZoom * orthoSizeStep, positions[0], positions[1]);
		this.lastZoomPositions = positions;
	}

	protected virtual void startPan() {
		updatePan();
	}

	private void updatePan() {
		Vector3 currWorldPosition = getMousePointerOnWorld();
		// Last minus current, so the world follows the finger. The pointer is re-read after moving
		// because the camera shift changes what world point lies under it.
		lastWorldDelta = lastWorldPosition - currWorldPosition;
		addPosition(lastWorldDelta);
		lastWorldPosition = getMousePointerOnWorld();
		lastScreenPosition = Input.mousePosition;
		panHoldingIndex = 0;
	}

	private void endPan(bool withInertia) {
		isUnderInertia = withInertia && !lastWorldDelta.Equals(Vector3.zero);
		if(!isUnderInertia) {
			return;
		}
		inertiaTime = 0;
		//Pan inertia calculation
		lastWorldDelta *= inertiaPanFactor;
	}

	private void updatePanInertia() {
		if(!isUnderInertia) {
			return;
		}
		// Linear fade: with duration 0.5, after 0.25 s each frame moves half the released delta;
		// the frame reaching 1 adds zero and stops.
		float delta = inertiaTime / inertiaDuration;
		addPosition(Vector3.Lerp(lastWorldDelta, Vector3.zero, delta));
		if(delta >= 1) {
			isUnderInertia = false;
			return;
		}

		inertiaTime += Time.smoothDeltaTime;
	}

	private void checkMouseZoomControls() {
		if(Game.currentSection != SectionEnum.REGION) {
			return;
		}
		float zoom = Input.GetAxis("Mouse ScrollWheel");
		if(zoom == 0) {
			return;
		}
		// Scrolling down increases the size (zoom out).
		if(zoom < 0) {
			addMouseZoom(orthoSizePCStep);
		} else {
			addMouseZoom(-orthoSizePCStep);
		}
	}

	/// <summary>
	/// Keeps the world point under the pinch midpoint fixed by measuring it before and after the
	/// zoom and shifting by the difference.
	/// </summary>
	private void addTouchZoom(float zoom, Vector3 onePosition, Vector3 twoPosition) {
		Vector3 midPoint = getCenterTouchOnWorld(onePosition, twoPosition);
		addZoom(zoom);
		Vector3 zoomMidPoint = getCenterTouchOnWorld(onePosition, twoPosition);
		addPosition(midPoint - zoomMidPoint);
	}

	private Vector3 getCenterTouchOnWorld(Vector3 posOne, Vector3 posTwo) {
		Vector3 zoomMidPoint = Vector3.Lerp(posOne, posTwo, 0.5f);
		return mainCamera.ScreenToWorldPoint(new Vector3(zoomMidPoint.x, zoomMidPoint.y, -transform.position.z));
	}

	private void addMouseZoom(float zoom) {
		Vector3 midPoint = getMousePointerOnWorld();
		addZoom(zoom);
		Vector3 zoomMidPoint = getMousePointerOnWorld();
		addPosition(midPoint - zoomMidPoint);
	}

	private Vector3 getMousePointerOnWorld() {
		return mainCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -transform.position.z));
	}

	/// <summary>
	/// Rounding to one decimal means tiny steps can vanish, e.g. 5.0 + 0.03 rounds back to 5.0. On
	/// rejection the old size is restored because setZoom may already have applied the new one. On
	/// success, WorldCanvas-tagged objects are rescaled and the position is re-clamped for the new
	/// view size.
	/// </summary>
	protected virtual void addZoom(float zoom) {
		float lastZoom = mainCamera.orthographicSize;
		float newZoom = (float) Math.Round(lastZoom + zoom, 1);
		if(!setZoom(newZoom)) {
			mainCamera.orthographicSize = lastZoom;
		} else {
			Vector3 wcScale = getWorldCanvasScale(newZoom);
			foreach(GameObject go in GameObject.FindGameObjectsWithTag("WorldCanvas")) {
				go.transform.localScale = wcScale;
			}
			SetViewportDimension();
			setPosition(transform.position.x, transform.position.y);
			onZoomChange();
		}
	}

	private bool setZoom(float newZoom) {
		if(newZoom > orthoSizeMax || newZoom < orthoSizeMin) {
			return false;
		}
		mainCamera.orthographicSize = newZoom;
		//Calculate viewport x dimension
		Vector3 viewportLeftCorner = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, -transform.position.z));
		Vector3 viewportRightCorner = mainCamera.ViewportToWorldPoint(new Vector3(1, 0, -transform.position.z));
		float viewportWidth = (viewportRightCorner - viewportLeftCorner).magnitude;
		if(viewportWidth / 2 > maxPosition.x) {
			return false;
		}
		return true;
	}

	private void addPosition(Vector3 position) {
		float newX = transform.position.x + position.x;
		float newY = transform.position.y + position.y;
		setPosition(newX, newY);
	}

	protected void setPosition(float x, float y) {
		transform.position = getPositionInBoundaries(x, y);
	}

	/// <summary>
	/// With half width 10 and x bounds -24..24, x is kept within -14..14.
	/// </summary>
	protected Vector3 getPositionInBoundaries(float x, float y) {
		x = Mathf.Clamp(x, minPosition.x + this.viewportHalfDimension.x, maxPosition.x - this.viewportHalfDimension.x);
		y = Mathf.Clamp(y, minPosition.y + this.viewportHalfDimension.y, maxPosition.y - this.viewportHalfDimension.y);
		return new Vector3(x, y, transform.position.z);
	}

	private bool hasMoved(bool inMovingMode) {
		// Pixel thresholds: 5 to turn a stationary touch into a pan, 0.4 for later pan updates.
		float error = inMovingMode ? 0.4f : 5;
		return (Vector3.Distance(Input.mousePosition, lastScreenPosition) > error);
	}

	/// <summary>
	/// Returns the first UI raycast hit under the pointer; any exception thrown during the raycast
	/// also yields null.
	/// </summary>
	protected Transform getGUITouch() {
		EventSystem eventSystem = EventSystem.current;
		PointerEventData pointerEventData = new PointerEventData(eventSystem);
		Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		pointerEventData.position = mousePos;
		try {
			List<RaycastResult> results = new List<RaycastResult>();
			eventSystem.RaycastAll(pointerEventData, results);
			if(results.Count > 0) {
				RaycastResult result = results[0];
				return result.gameObject.transform;
			}
		} catch(Exception) {
			//Nothing
		}
		return null;
	}

	/// <summary>
	/// Only one key acts per frame, in this priority order, repeating every frame while it is held.
	/// </summary>
	protected virtual void checkKeyboardControls() {
		if(Input.GetKey(KeyCode.RightArrow)) {
			addPosition(new Vector3(keyboardPanStep, 0, 0));
		} else if(Input.GetKey(KeyCode.LeftArrow)) {
			addPosition(-new Vector3(keyboardPanStep, 0, 0));
		} else if(Input.GetKey(KeyCode.UpArrow)) {
			addPosition(new Vector3(0, keyboardPanStep, 0));
		} else if(Input.GetKey(KeyCode.DownArrow)) {
			addPosition(-new Vector3(0, keyboardPanStep, 0));
		} else if(Input.GetKey(KeyCode.Z)) {
			addZoom(orthoSizePCStep);
		} else if(Input.GetKey(KeyCode.X)) {
			addZoom(-orthoSizePCStep);
		}
	}

	/// <summary>
	/// Steps the size down by orthoSizePCStep until half the view width fits maxPosition.x. If any
	/// step was needed, orthoSizeMax is lowered to the fitted size, e.g. 13 too wide and 12.5
	/// fitting sets the max to 12.5.
	/// </summary>
	protected void setStartZoom(float zoom) {
		zoom = Mathf.Clamp(zoom, orthoSizeMin, orthoSizeMax);
		float viewportWidth = 0;
		int index = 0;
		do {
			mainCamera.orthographicSize = zoom;
			//Calculate viewport x dimension
			Vector3 viewportLeftCorner = mainCamera.ViewportToWorldPoint(new Vector3(0, 0, -transform.position.z));
			Vector3 viewportRightCorner = mainCamera.ViewportToWorldPoint(new Vector3(1, 0, -transform.position.z));
			viewportWidth = (viewportRightCorner - viewportLeftCorner).magnitude;
			zoom -= orthoSizePCStep;
			index++;
		} while(viewportWidth / 2 > maxPosition.x);
		if(index > 1) {
			orthoSizeMax = mainCamera.orthographicSize;
		}
		SetViewportDimension();
		setPosition(transform.position.x, transform.position.y);
		onZoomChange();
	}

	private void onZoomChange() {
		// Clouds are shown only at size 12 or above.
		goClouds.SetActive((mainCamera.orthographicSize >= 12));
	}

	/// <summary>
	/// Size 8 gives 0.02, size 6 gives 0.015 * 1.16 = 0.0174, and 9.9 gives about 0.021, nearly
	/// meeting the fixed value used from 10 up.
	/// </summary>
	public Vector3 getWorldCanvasScale(float newZoom) {
		if(newZoom >= 10) {
			return new Vector3(0.021f, 0.021f, 1);
		}
		float pcDif = 1 + (8 - newZoom) * 0.08f;
		float scale = newZoom * 0.0025f;
		scale *= pcDif;
		return new Vector3(scale, scale, 1);
	}

	/// <summary>
	/// Finds the 2D collider under the pointer; throws if Camera.main and mainCamera map the
	/// pointer to different points.
	/// </summary>
	public Transform getColliderTouch() {
		Vector3 pos = Input.mousePosition;
		pos.z = -Camera.main.transform.position.z;
		Vector2 mousePos = Camera.main.ScreenToWorldPoint(pos);
		Vector2 mousePos2 = getMousePointerOnWorld();
		if(mousePos != mousePos2) {
			throw new Exception("POSITIONS SHOULD BE THE SAME!");
		}
		Collider2D col = Physics2D.OverlapPoint(mousePos);
		if(col) {
			return col.transform;
		}
		return null;
	}

	/// <summary>
	/// processHold(true) fires when a hold starts and processHold(false) on its release;
	/// processTouch fires on release of a touch that never moved or held.
	/// </summary>
	protected abstract void processHold(bool isStart);
	protected abstract void updateHold();
	protected abstract void processTouch();

	protected enum TouchEnum {
		NONE, STATIONARY, PAN, ZOOM, HOLD		
	}
}
