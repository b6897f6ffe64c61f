using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Utils
{
    /// <summary>
    /// True when a UI graphic of caster (of every raycaster when caster is null) or a 3D collider on
    /// the "UI" layer is under screenPos.
    /// </summary>
    public static bool IsOnUI(GraphicRaycaster caster, Vector3 screenPos)
    {
        PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
        {
            position = screenPos
        };
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        if (caster != null)
        {
            caster.Raycast(pointerEventData, raycastResults);
        }
        else if (EventSystem.current != null)
        {
            EventSystem.current.RaycastAll(pointerEventData, raycastResults);
        }
        if (raycastResults.Count > 0)
        {
            return true;
        }
        Camera cam = Camera.main;
        if (cam != null && Physics.Raycast(cam.ScreenPointToRay(screenPos), out RaycastHit hit))
        {
            return hit.collider.gameObject.layer == LayerMask.NameToLayer("UI");
        }
        return false;
    }
}
