// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework.HarmonicMotion): parameters
// that swing by themselves, e.g. breathing.
using Live2D_5.Cubism.Core;
using UnityEngine;

namespace Live2D_5.Cubism.Framework.HarmonicMotion
{
    /// <summary>Which way from the centre of its range a parameter swings (CubismGemAutoEffectController:104).</summary>
    public enum CubismHarmonicMotionDirection { Centric }

    /// <summary>
    /// Marks a parameter that swings (CubismGemAutoEffectController:101, on "ParamBreath" or
    /// "PARAM_BREATH").
    /// </summary>
    public class CubismHarmonicMotionParameter : MonoBehaviour
    {
        /// <summary>Centric: a sine around the middle of the parameter's range (CubismGemAutoEffectController:104).</summary>
        public CubismHarmonicMotionDirection Direction;
    }

    /// <summary>
    /// On the model's root object (CubismGemAutoEffectController:102). While enabled, after the
    /// frame's Update it blends a sine (period 3 s divided by the channel's timescale) into every
    /// parameter carrying a CubismHarmonicMotionParameter, by BlendMode; the "Breath" toggle switches
    /// enabled (CubismGemAutoEffectController:79). Centric: the middle of the parameter's range plus
    /// half its width times the sine. Every parameter is on channel 0 (timescale 1 when there is
    /// none); the time runs only while enabled.
    /// </summary>
    public class CubismHarmonicMotionController : MonoBehaviour
    {
        /// <summary>Override in the viewer (CubismGemAutoEffectController:105).</summary>
        public CubismParameterBlendMode BlendMode;

        /// <summary>Speed of each channel; the viewer sets one channel at 1 (CubismGemAutoEffectController:106).</summary>
        public float[] ChannelTimescales;

        private const float Period = 3f;

        private float _time;

        private void LateUpdate()
        {
            var timescale = ChannelTimescales != null && ChannelTimescales.Length > 0 ? ChannelTimescales[0] : 1f;
            _time += Time.deltaTime * timescale;
            var sine = Mathf.Sin(2f * Mathf.PI * _time / Period);
            foreach (var harmonic in GetComponentsInChildren<CubismHarmonicMotionParameter>())
            {
                var parameter = harmonic.GetComponent<CubismParameter>();
                if (parameter != null)
                {
                    var centre = (parameter.MinimumValue + parameter.MaximumValue) / 2f;
                    parameter.BlendToValue(BlendMode, centre + (parameter.MaximumValue - parameter.MinimumValue) / 2f * sine);
                }
            }
        }
    }
}
