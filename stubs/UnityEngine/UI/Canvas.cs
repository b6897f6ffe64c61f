// Stand-in of the Unity engine (UnityEngine, UnityEngine.UI): Canvas, CanvasGroup, GraphicRaycaster and
// LayoutRebuilder. Plain: no layout pass and no graphic raycasts.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private bool m_BlocksRaycasts = true;

        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }
}

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
        // Nothing is drawn, so no graphic is hit: the list is left as it is.
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }

    public static class LayoutRebuilder
    {
        // No layout pass: sizes and positions stay as set.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
