/*
 * Plain holder for a part's opacity in the viewer, with a second float, LastOpacity.
 */
using UnityEngine;

namespace Live2D_5.Cubism.Viewer.Part
{
    /// <summary>
    /// CubismViewerの内部で使用されるPart。
    /// </summary>
    public class CubismViewerPart : MonoBehaviour
    {

        // Opacity値
        public float Opacity;

        public float LastOpacity;
    }
}
