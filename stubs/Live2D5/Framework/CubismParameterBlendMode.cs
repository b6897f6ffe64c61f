// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework): how a value is blended into a
// parameter.
using Live2D_5.Cubism.Core;
using UnityEngine;

namespace Live2D_5.Cubism.Framework
{
    /// <summary>
    /// How a controller's value meets the parameter's: replace it, add to it, or scale it
    /// (CubismGemLookController:308, CubismGemAutoEffectController:105,133, LipSyncController:67).
    /// </summary>
    public enum CubismParameterBlendMode { Override, Additive, Multiply }

    /// <summary>Blending of values into parameters.</summary>
    public static class CubismParameterBlendExtensions
    {
        /// <summary>
        /// Sets the parameter's Value to value (Override), Value + value (Additive) or Value x value
        /// (Multiply) (CubismViewerAnimator:435).
        /// </summary>
        public static void BlendToValue(this CubismParameter parameter, CubismParameterBlendMode mode, float value)
        {
            if (mode == CubismParameterBlendMode.Additive)
            {
                parameter.Value += value;
            }
            else if (mode == CubismParameterBlendMode.Multiply)
            {
                parameter.Value *= value;
            }
            else
            {
                parameter.Value = value;
            }
        }

        /// <summary>Blends the value into the parameter on each object under root that carries the marker T.</summary>
        internal static void BlendToMarked<T>(GameObject root, CubismParameterBlendMode mode, float value) where T : Component
        {
            foreach (var marker in root.GetComponentsInChildren<T>())
            {
                var parameter = marker.GetComponent<CubismParameter>();
                if (parameter != null)
                {
                    parameter.BlendToValue(mode, value);
                }
            }
        }
    }
}
