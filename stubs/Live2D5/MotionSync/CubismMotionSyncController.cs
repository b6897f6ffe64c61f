// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.CubismMotionSyncPlugin.Framework): motion sync on
// a model.
using UnityEngine;

namespace Live2D_5.CubismMotionSyncPlugin.Framework
{
    /// <summary>
    /// On the model's root object (_MotionSyncController:199). While enabled, after the frame's
    /// Update it moves the mouth parameters that MotionSyncData's settings name from the values its
    /// processor (CubismMotionSyncCriProcessor on the same object) gives, by the PostProcessing
    /// settings.
    /// </summary>
    public class CubismMotionSyncController : MonoBehaviour
    {
        /// <summary>The settings read from the motionsync3.json (_MotionSyncEntry:189-264).</summary>
        public CubismMotionSyncData MotionSyncData;
    }
}
