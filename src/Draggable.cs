/*
 * Drags a copy of this UI element while the original stays put. OnBeginDrag clones the object
 * under the canvas as a centred ghost, OnDrag keeps the ghost under the pointer, and OnEndDrag
 * destroys it. The ghost ignores raycasts, so objects beneath the pointer can receive the drop.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    private RectTransform rectTransform;
    public Canvas canvas;
    private GameObject dragIcon;

    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        // Overwrites any inspector value with the nearest parent Canvas; the ghost is parented to
        // it.
        canvas = GetComponentInParent<Canvas>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragIcon = Instantiate(gameObject, canvas.transform);
        dragIcon.transform.position = eventData.position;
        dragIcon.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        RectTransform rect = dragIcon.GetComponent<RectTransform>();
        // Centred pivot and anchors make anchoredPosition measure from the canvas centre, the
        // origin of the local point OnDrag assigns.
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        // Without this the ghost under the pointer would take the raycast and targets beneath
        // would get no OnDrop.
        dragIcon.AddComponent<CanvasGroup>().blocksRaycasts = false;  //使图标不被Raycast
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, eventData.position, eventData.pressEventCamera, out localPoint);
        dragIcon.GetComponent<RectTransform>().anchoredPosition = localPoint;
        RectTransform rect = dragIcon.GetComponent<RectTransform>();
        // A ghost narrower than 10 units is resized to 30 by 30; wider ones keep the cloned size.
        if (rect.sizeDelta.x < 10) {
            rect.sizeDelta = new Vector2(30, 30);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Destroy(dragIcon);
    }

    public void OnDrop(PointerEventData eventData)
    {
        UnityEngine.Debug.Log("draggable OnDrop");
    }


}
