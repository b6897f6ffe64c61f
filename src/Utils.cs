using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Utils
{
    /// <summary>
    /// True when a UI graphic of caster is under screenPos.
    /// </summary>
    public static bool IsOnUI(GraphicRaycaster caster, Vector3 screenPos)
    {
        PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
        {
            position = screenPos
        };
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        caster.Raycast(pointerEventData, raycastResults);
        return raycastResults.Count > 0;
    }
}
