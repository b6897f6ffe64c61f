// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework.MouthMovement): the mouth and its
// audio input.
using UnityEngine;

namespace Live2D_5.Cubism.Framework.MouthMovement
{
    /// <summary>
    /// On the model's root object (LipSyncController:60-62 finds or adds it). While enabled, after the
    /// frame's Update it blends MouthOpening into every parameter carrying a CubismMouthParameter, by
    /// BlendMode.
    /// </summary>
    public class CubismMouthController : MonoBehaviour
    {
        /// <summary>Override in the viewer (LipSyncController:67).</summary>
        public CubismParameterBlendMode BlendMode;

        /// <summary>
        /// 0 shut .. 1 open; set by CubismAudioMouthInput and by a motion's LipSync curve, passed by
        /// ref (CubismViewerBlendingAnimationClip:176-181).
        /// </summary>
        public float MouthOpening;

        private void LateUpdate()
        {
            CubismParameterBlendExtensions.BlendToMarked<CubismMouthParameter>(gameObject, BlendMode, MouthOpening);
        }
    }

    /// <summary>
    /// Marks a parameter the mouth drives (LipSyncController:74-80 adds it to the objects named
    /// ParamMouthOpenY, ParamMouthOpen or PARAM_MOUTH_OPEN_Y).
    /// </summary>
    public class CubismMouthParameter : MonoBehaviour { }

    /// <summary>
    /// Drives the CubismMouthController on the same object from the sound of AudioInput
    /// (LipSyncController:68-71): each frame the RMS of AudioInput.GetOutputData x Gain, clamped to
    /// 0..1 and smoothed toward the last value by Smoothing, becomes MouthOpening. The RMS is taken
    /// over the latest 1024 samples of channel 0; no source, or a silent one, closes the mouth.
    /// </summary>
    public class CubismAudioMouthInput : MonoBehaviour
    {
        /// <summary>The source whose output is measured (LipSyncController:69).</summary>
        public AudioSource AudioInput;

        /// <summary>Scale of the loudness (LipSyncController:70,97,110).</summary>
        public float Gain;

        /// <summary>0 = follow at once .. 1 = never move (LipSyncController:71,98,111).</summary>
        public float Smoothing;

        private readonly float[] _samples = new float[1024];

        private float _lastValue;

        private void LateUpdate()
        {
            var controller = GetComponent<CubismMouthController>();
            if (controller == null)
            {
                return;
            }
            var sum = 0f;
            if (AudioInput != null)
            {
                AudioInput.GetOutputData(_samples, 0);
                foreach (var sample in _samples)
                {
                    sum += sample * sample;
                }
            }
            var target = Mathf.Clamp01(Mathf.Sqrt(sum / _samples.Length) * Gain);
            _lastValue = Mathf.Lerp(target, _lastValue, Smoothing);
            controller.MouthOpening = _lastValue;
        }
    }
}
