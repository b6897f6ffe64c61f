// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Rendering): the model's render settings.
using UnityEngine;

namespace Live2D_5.Cubism.Rendering
{
    /// <summary>
    /// On the model's root object (made by CubismModel3Json.ToModel). Nothing is drawn: it holds the
    /// model's opacity, which a motion's Model "Opacity" curve drives
    /// (CubismViewerBlendingAnimationClip:116-118,151-161).
    /// </summary>
    public class CubismRenderController : MonoBehaviour
    {
        /// <summary>Opacity of the whole model 0..1; a field, as it is passed by ref (CubismViewerBlendingAnimationClip:158).</summary>
        public float Opacity = 1f;
    }
}
