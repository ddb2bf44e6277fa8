/*
 * Shows one shared tooltip panel beside a UI element. It sits below the element, moves above it
 * when it would leave the bottom of the screen, and flips to the right at the left edge. open
 * stores the target's anchor points, parks the panel invisibly and sets a flag. The next OnGUI
 * then picks the pivot and matching decorations, moves the panel and makes it visible. Closing
 * through close or loss of EventSystem selection records the time, so reopening the same target
 * within half a second is refused.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour, IDeselectHandler {

    /// <summary>
    /// Set in Awake; openPowerTooltip reaches the panel through this field rather than through
    /// this.
    /// </summary>
    public static Tooltip instance = null;
    /// <summary>
    /// Mirrors the last setActive call, so other code can check whether the tooltip is showing.
    /// </summary>
    public static bool isActive = false;

    public Text title;
    public Text text;
    public RectTransform rectTransform;
    public RectTransform rtParent;
    public HorizontalLayoutGroup hlParent;
    public GameObject cornerTR;
    public GameObject cornerTL;
    public GameObject cornerBR;
    public GameObject cornerBL;
    public GameObject dashTLBR;
    public GameObject dashTRBL;

    /// <summary>
    /// Gap in unscaled units between the target and both anchor points; multiplied by this object's
    /// lossyScale.y.
    /// </summary>
    private int heightMargin = 15;

    private float closeTime = 0;
    private bool _show = false;
    private bool lineSpacingChanged = false;
    private bool fontSizeChanged = false;
    /// <summary>
    /// Instance ID of the last target opened; reset to 0 by clearPreviousInstance so the next open
    /// on that target passes isNewTooltip.
    /// </summary>
    public int previousInstanceID = 0;
    private Vector3 _topCenterPosition;
    private Vector3 _bottomCenterPosition;
    private Vector3 _hiddenPosition;
    /// <summary>
    /// Optional starting pivot from open; null means (1,1), which hangs the panel down and to the
    /// left of the anchor.
    /// </summary>
    private Vector2? _pivotOverride;

    void Awake () {
        instance = this;
        _hiddenPosition = transform.position;
    }

    /// <summary>
    /// Positioning waits for the first OnGUI after open, so setPosition reads the panel's size
    /// here, not inside open; clearing the flag first makes it run once per open.
    /// </summary>
    void OnGUI () {
        if(_show) {
            _show = false;
            setPosition();
            GetComponent<CanvasGroup>().alpha = 1;
        }
    }

    private void setPosition() {
        float x = _bottomCenterPosition.x;
        float y = _bottomCenterPosition.y;
        float z = _bottomCenterPosition.z;
        Vector2 pivot = _pivotOverride ?? Vector2.one;

        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;

        // check if tooltip inside screen
        Vector3 v3ScreenPos = Camera.main.ScreenToViewportPoint(new Vector3(x - width, y, z));
        // With pivot x of 1 the right edge sits on the anchor, so x - width is the left edge; left
        // of the viewport, pivot x becomes 0 and the panel extends right instead.
        if (v3ScreenPos.x < 0) {
            pivot.x = 0;
        }

        // When the bottom edge would fall below the screen, the anchor switches to the point above
        // the target and pivot y becomes 0 so the panel grows upward; e.g. anchor y 30, height 80
        // gives -50.
        v3ScreenPos = Camera.main.ScreenToViewportPoint(new Vector3(x, y - height, z));
        if (v3ScreenPos.y < 0) {
            y = _topCenterPosition.y;
            pivot.y = 0;
        }

        rtParent.pivot = pivot;
        // Content hugs the side the pivot is on.
        hlParent.childAlignment = pivot.x == 1 ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
        setDesign(pivot);
        rtParent.position = new Vector3(x, y, z);
    }

    /// <summary>
    /// Reopening the same target within 0.5 s of closing is refused and the stored ID cleared, so a
    /// second try opens it: closed at 10.0 s, a tap at 10.3 s is ignored, one at 10.4 s opens.
    /// </summary>
    public void open(string title, string text, Transform go, int marginX, int marginY, Vector2? pivot = null) {
        if(!isNewTooltip(go.GetInstanceID())) {
            clearPreviousInstance();
            return;
        }

        // A null or empty title hides the title row.
        bool titleNotEmpty = title != null && title != string.Empty;
        this.title.gameObject.SetActive(titleNotEmpty);
        this.title.text = title;
        this.text.text = text;
        setCenterPosition(go.GetComponent<RectTransform>(), marginX, marginY);
        _pivotOverride = pivot;
        previousInstanceID = go.GetInstanceID();
        // The panel stays at its Awake position with alpha 0 until OnGUI positions it.
        rtParent.position = _hiddenPosition;
        _show = true;
        setActive(true);
    }

    public void open(string title, string text, Transform go) {
        open(title, text, go, 0, 0, null);
    }

    /// <summary>
    /// Finds the target's bottom-centre from its pivot and scaled size, then adds margins scaled by
    /// the tooltip's own lossyScale. Example: position (200,300), pivot (0.5,0.5), size 100x40,
    /// scale 1 gives bottom 280, centre x 200; anchors at y 265 and 335. z stays 0.
    /// </summary>
    private void setCenterPosition(RectTransform rectTransform, int marginX, int marginY) {
        Vector3 v3Pos = rectTransform.position;
        Vector2 pivot = rectTransform.pivot;
        float width = rectTransform.rect.width * rectTransform.lossyScale.x;
        float height = rectTransform.rect.height * rectTransform.lossyScale.y;
        Vector3 centerPosition = Vector3.zero;
        centerPosition.x = v3Pos.x - width * pivot.x;
        centerPosition.y = v3Pos.y - height * pivot.y;
        centerPosition.x += width / 2;
        centerPosition.x += marginX * transform.lossyScale.x;
        centerPosition.y += marginY * transform.lossyScale.y;
        float verticalExtraMargin = heightMargin * transform.lossyScale.y;
        _bottomCenterPosition = new Vector3(centerPosition.x, centerPosition.y - verticalExtraMargin, centerPosition.z);
        _topCenterPosition = new Vector3(centerPosition.x, centerPosition.y + height + verticalExtraMargin, centerPosition.z);
    }

    private bool isNewTooltip(int instanceID) {
        return Time.time - closeTime > 0.5f || instanceID != previousInstanceID;
    }

    public void clearPreviousInstance() {
        previousInstanceID = 0;
    }

    /// <summary>
    /// One corner shows per unit pivot: (1,1) TR, (0,0) BL, (0,1) TL, (1,0) BR; the TLBR dash shows
    /// for (1,1) and (0,0), the other dash otherwise.
    /// </summary>
    private void setDesign(Vector2? pivot) {
        cornerTR.SetActive(pivot.Equals(Vector2.one));
        cornerBL.SetActive(pivot.Equals(Vector2.zero));
        cornerTL.SetActive(pivot.Equals(Vector2.up));
        cornerBR.SetActive(pivot.Equals(Vector2.right));

        bool leftP = pivot.Equals(Vector2.one) || pivot.Equals(Vector2.zero);
        dashTLBR.SetActive(leftP);
        dashTRBL.SetActive(!leftP);
    }

    /// <summary>
    /// Restores font size 16 and line spacing 1.2 only if a setter changed them since the last
    /// close.
    /// </summary>
    public void close() {
        setActive(false);
        if (lineSpacingChanged) {
            text.lineSpacing = 1.2f;
            lineSpacingChanged = false;
        }
        if (fontSizeChanged) {
            text.fontSize = 16;
            fontSizeChanged = false;
        }
    }

    /// <summary>
    /// Both branches set alpha to 0, leaving visibility to OnGUI. Selecting this object on open
    /// lets OnDeselect close it when selection moves; closing stores the time isNewTooltip compares
    /// against.
    /// </summary>
    private void setActive(bool active) {
        if (active) {
            EventSystem.current.SetSelectedGameObject(gameObject);
        } else {
            closeTime = Time.time;
        }
        gameObject.SetActive(active);
        GetComponent<CanvasGroup>().alpha = 0;
        isActive = active;
    }

    /// <summary>
    /// Hides the panel but leaves font size and line spacing as set until close runs.
    /// </summary>
    public void OnDeselect(BaseEventData data) {
        setActive(false);
    }

    public void setFontSize(int fontSize) {
        text.fontSize = fontSize;
        fontSizeChanged = true;
    }

    public void setLineSpacing(float lineSpacing) {
        text.lineSpacing = lineSpacing;
        lineSpacingChanged = true;
    }

    public void openPowerTooltip (Transform transform, int perSecond, int perShot, int shots) {
        // Uses a horizontal margin of 15.
        openPowerTooltip(transform, perSecond, perShot, shots, 15);
    }

    /// <summary>
    /// Opens the shared tooltip with three label and value lines, no title, vertical margin 55 and
    /// pivot (1,0), so the panel's bottom-right corner starts on the anchor. Font size 18 and
    /// spacing 1.4 are flagged, so close reverts them.
    /// </summary>
    public void openPowerTooltip (Transform transform, int perSecond, int perShot, int shots, int marginX) {
        StringBuilder textBuilder = new StringBuilder();
        textBuilder
            .Append(Language.get("power.details.perSecond")).Append(": ").Append(NumberUtils.format(perSecond)).Append("\n")
            .Append(Language.get("power.details.perShot")).Append(": ").Append(NumberUtils.format(perShot)).Append("\n")
            .Append(Language.get("power.details.shots")).Append(": ").Append(shots);
        Tooltip tooltip = Tooltip.instance;
        tooltip.open(null, textBuilder.ToString(), transform, marginX, 55, Vector2.right);
        tooltip.setFontSize(18);
        tooltip.setLineSpacing(1.4f);
    }
}
