// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.CubismMotionSyncPlugin.Framework): motion sync on
// a model. The CRI analysis is native and not here: the mouth follows the loudness of the sound that
// the CubismMotionSyncCriProcessor reads (see CubismMotionSyncProcessor.cs).
using Live2D_5.Cubism.Core;
using Live2D_5.CubismMotionSyncPlugin.Framework.Processor.CRI;
using UnityEngine;

namespace Live2D_5.CubismMotionSyncPlugin.Framework
{
    /// <summary>
    /// On the model's root object (_MotionSyncController:199). While enabled, after the frame's
    /// Update it sets the mouth parameters that MotionSyncData's first setting names from the level
    /// its processor (CubismMotionSyncCriProcessor on the same object) gives: the first parameter goes
    /// from its Min to its Max with the level, the others with the level x BlendRatio. Without data
    /// or processor it does nothing.
    /// </summary>
    public class CubismMotionSyncController : MonoBehaviour
    {
        /// <summary>The settings read from the motionsync3.json (_MotionSyncEntry:189-264).</summary>
        public CubismMotionSyncData MotionSyncData;

        private void LateUpdate()
        {
            var processor = GetComponent<CubismMotionSyncCriProcessor>();
            var model = GetComponent<CubismModel>();
            if (MotionSyncData == null || MotionSyncData.Settings == null || MotionSyncData.Settings.Length == 0 || processor == null || model == null)
            {
                return;
            }
            var setting = MotionSyncData.Settings[0];
            var level = processor.Analyse(setting.PostProcessing, Time.deltaTime);
            var mouths = setting.CubismParameters ?? new CubismMotionSyncData.SerializableCubismParameter[0];
            for (var i = 0; i < mouths.Length; ++i)
            {
                var parameter = model.Parameters.FindById(mouths[i].Id);
                if (parameter != null)
                {
                    var share = i == 0 ? 1f : Mathf.Clamp01(setting.PostProcessing.BlendRatio);
                    parameter.Value = Mathf.Lerp(mouths[i].Min, mouths[i].Max, level * share);
                }
            }
        }
    }
}
