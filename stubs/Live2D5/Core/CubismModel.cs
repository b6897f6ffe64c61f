// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Core): the model component.
using UnityEngine;

namespace Live2D_5.Cubism.Core
{
    /// <summary>
    /// The model, on the model's root object. Each parameter is a child object "Parameters/&lt;Id&gt;"
    /// carrying a CubismParameter, each part a child "Parts/&lt;Id&gt;" carrying a CubismPart
    /// (CubismViewerBlendingAnimationClip:108 finds them by path, LipSyncController:74-80 by name).
    /// Made by CubismModel3Json.ToModel.
    /// </summary>
    public class CubismModel : MonoBehaviour
    {
        /// <summary>
        /// The parameters in the model's order (CubismViewerAnimator:336,375,400;
        /// CubismViewerParameterController:240-264; CubismGemLookController:361,410;
        /// CubismGemAutoEffectController:93).
        /// </summary>
        public CubismParameter[] Parameters { get; internal set; }

        /// <summary>
        /// The parts in the model's order (CubismViewerAnimator:353,382,399;
        /// CubismViewerParameterController:313-318).
        /// </summary>
        public CubismPart[] Parts { get; internal set; }

        /// <summary>
        /// Path of the model3.json the model was made from; _MotionSyncController:220 reads that
        /// file again for its FileReferences.MotionSync.
        /// </summary>
        public string jsonPath;

        /// <summary>
        /// Applies the values set on the parameters and parts at once rather than at the frame's end,
        /// so a paused view follows the panels (CubismViewerParameterEntry:137,155;
        /// CubismViewerParameterController:325). Nothing is drawn and each value is held where it is
        /// set, so there is nothing to push: the values already are the model's.
        /// </summary>
        public void ForceUpdateNow()
        {
        }
    }
}
