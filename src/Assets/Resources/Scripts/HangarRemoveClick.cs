/*
 * Sends a pointer press and release on a UI element to a hangar controller's delete handlers, so
 * the controller learns which entry was pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HangarRemoveClick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    public HangarController hangarController;
    public bool onConstructionList;
    public int index;

    public void OnPointerDown(PointerEventData eventData) {
        hangarController.onDeleteDown(index, onConstructionList);
    }
    
    /// <summary>
    /// Release sends only whether the pointer was dragging, because the entry is already given on
    /// press.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData) {
        hangarController.onDeleteUp(eventData.dragging);
    }
}
