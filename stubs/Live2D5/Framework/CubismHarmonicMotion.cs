// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework.HarmonicMotion): parameters
// that swing by themselves, e.g. breathing.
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
    /// enabled (CubismGemAutoEffectController:79).
    /// </summary>
    public class CubismHarmonicMotionController : MonoBehaviour
    {
        /// <summary>Override in the viewer (CubismGemAutoEffectController:105).</summary>
        public CubismParameterBlendMode BlendMode;

        /// <summary>Speed of each channel; the viewer sets one channel at 1 (CubismGemAutoEffectController:106).</summary>
        public float[] ChannelTimescales;
    }
}
