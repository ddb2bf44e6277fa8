/*
 * Routes mouse and touch input on the region view to the region controller. A tap selects the
 * structure under the pointer. A hold picks a structure up for moving, and its release selects or
 * deselects. Dragging while moving moves that structure in terrain-local coordinates. setFactor
 * rescales the pan bounds from values captured in init and animates this object, pausing base
 * input handling until the animation ends.
 */
using UnityEngine;

public class TouchManager : BaseTouchManager {
    public RegionController regionController;
    /// <summary>
    /// Static, so the zoom last set through addZoom becomes the start zoom of the next init.
    /// </summary>
    private static float iniZoom = 8; // 8 = 1 zoom

    /// <summary>
    /// Captured once in init; setFactor scales from these, so repeated calls don't compound.
    /// </summary>
    private Vector2 iMinPosition;
    private Vector2 iMaxPosition;

    /// <summary>
    /// False while the setFactor animation runs; run skips base input handling until its callback.
    /// </summary>
    private bool screenAnimEnded = true;

    override protected void init() {
        base.init();
        setStartZoom(iniZoom);
        iMinPosition = new Vector2(minPosition.x, minPosition.y);
        iMaxPosition = new Vector2(maxPosition.x, maxPosition.y);
    }

    override protected void run() {
        if (screenAnimEnded) {
            base.run();
        }

    }

    void LateUpdate () {
        // Runs every frame, even while input is paused.
        Game.instance.updateSection();
    }

    override protected void checkKeyboardControls() {
        base.checkKeyboardControls();
    }

    override protected void checkTouch() {
        base.checkTouch();
        // While moving, a drag on a structure sharing the selected one's config id becomes a hold
        // so moving continues; any other drag deselects.
        if (Input.GetMouseButton(0) && regionController.movingMode && touchType == TouchEnum.PAN) {
            Transform go = getObjectClicked();
            if (go != null) {
                BaseStructure structure = go.GetComponent<BaseStructure>();
                if (structure != null && structure.getCfgId() == regionController.getStructureSelected().getCfgId()) {
                    // prevent unselected from mouse movements
                    touchType = TouchEnum.HOLD;
                }
            }
            if (touchType == TouchEnum.PAN) {
                regionController.click(null);
            }
        }
    }

    override protected void processHold(bool isStart) {
        // Hold start reads the structure from the hit object itself, release from it or a parent;
        // a release over nothing deselects.
        Transform item = getObjectClicked();
        if (item != null) {
            if (isStart) {
                BaseStructure structure = item.GetComponent<BaseStructure>();
                regionController.setMovingMode(structure, getTouchPosition());
            } else {
                BaseStructure structure = item.GetComponentInParent<BaseStructure>();
                regionController.click(structure);
            }
        } else {
            if (!isStart) {
                regionController.click(null);
            }
        }
    }

    override protected void addZoom(float zoom) {
        base.addZoom(zoom);
        // Keeps the camera size after the base zoom so the next init starts there.
        iniZoom = mainCamera.orthographicSize;
    }

    private Vector3 getTouchPosition() {
        // Converts the pointer to world space, then to the terrain's local space that
        // setMovingMode and moveObject receive.
        Vector3 mousePos = mainCamera.ScreenToWorldPoint(Input.mousePosition);
        mousePos.z = mousePos.y + 60; // adjust z because terrain is rotated
        return getTerrain().InverseTransformPoint(mousePos);
    }

    override protected void updateHold() {
        regionController.moveObject(getTouchPosition());
    }

    override protected void startPan() {
        // Panning is suppressed while moving, leaving drags to updateHold.
        if (!regionController.movingMode) {
            base.startPan();
        }
    }

    override protected void processTouch() {
        Transform go = getObjectClicked();
        if (go != null) {
            BaseStructure structure = go.GetComponentInParent<BaseStructure>();
            regionController.click(structure);
        } else {
            regionController.click(null);
        }
    }

    private Transform getObjectClicked() {
        // GUI hits take precedence over colliders.
        Transform go = this.getGUITouch();
        if (go != null) {
            return go;
        }
        return this.getColliderTouch();
    }

    /// <summary>
    /// Maps a terrain-local point at z 0 to world space and centres the view there.
    /// </summary>
    public void setPositionByTerrain(Vector2 tilePos) {
        Vector3 pos = new Vector3(tilePos.x, tilePos.y, 0f);
        Vector3 worldPos = this.getTerrain().TransformPoint(pos);
        this.setPosition(worldPos.x, worldPos.y);
    }

    private Transform getTerrain() {
        return regionController.terrainManager.getTerrain();
    }

    /// <summary>
    /// Example: initial max x 10 with factor 1.5 gives 15. The move target is the negated current
    /// position, plus the boundary point at max y when on top, half of it on the left side, nothing
    /// on the building side; onTop wins over isBuildingSide.
    /// </summary>
    public void setFactor(float factor, bool isBuildingSide, bool onTop) {
        // adjust min and max boundaries
        minPosition.x = iMinPosition.x * factor;
        maxPosition.x = iMaxPosition.x * factor;
        minPosition.y = iMinPosition.y * factor;
        maxPosition.y = iMaxPosition.y * factor;
        // animate to position
        Vector3 finalPos = -this.transform.position;
        // region is on top
        if (onTop) {
            finalPos += getPositionInBoundaries(0, maxPosition.y);
        } else if (!isBuildingSide) {
            // region is on left side
            finalPos += getPositionInBoundaries(0, maxPosition.y) / 2;
        }

        // Input stays paused until the 0.5 s move calls back.
        screenAnimEnded = false;
        AnimationManager.addMove(gameObject, 0.5f, finalPos)
        .setCallBack(() => {
            screenAnimEnded = true;
        });
    }
}
