// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Core): a model part.
using UnityEngine;

namespace Live2D_5.Cubism.Core
{
    /// <summary>
    /// A part of the model, on the child object "Parts/&lt;Id&gt;" (id = name). Nothing is drawn: the
    /// opacity is held, set by PartOpacity curves and Reset.
    /// </summary>
    public class CubismPart : MonoBehaviour
    {
        /// <summary>
        /// Opacity 0..1, 1 when the model is made (CubismViewerAnimator:360,385,414;
        /// CubismViewerParameterController:318).
        /// </summary>
        public float Opacity;
    }
}
