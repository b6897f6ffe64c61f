// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework): eye blinking.
using UnityEngine;

namespace Live2D_5.Cubism.Framework
{
    /// <summary>
    /// On the model's root object when the model3.json has an "EyeBlink" group (made by
    /// CubismModel3Json.ToModel; CubismGemAutoEffectController:124 only looks for it). After the
    /// frame's Update it blends EyeOpening into every parameter carrying a CubismEyeBlinkParameter,
    /// by BlendMode.
    /// </summary>
    public class CubismEyeBlinkController : MonoBehaviour
    {
        /// <summary>Multiply in the viewer (CubismGemAutoEffectController:133).</summary>
        public CubismParameterBlendMode BlendMode;

        /// <summary>
        /// 1 open .. 0 shut; set by CubismAutoEyeBlinkInput and by a motion's EyeBlink curve, passed
        /// by ref (CubismViewerBlendingAnimationClip:166-171).
        /// </summary>
        public float EyeOpening = 1f;

        private void LateUpdate()
        {
            CubismParameterBlendExtensions.BlendToMarked<CubismEyeBlinkParameter>(gameObject, BlendMode, EyeOpening);
        }
    }

    /// <summary>
    /// Marks a parameter (on its "Parameters/&lt;Id&gt;" object) that eye blinking drives: the ids of the
    /// model3 "EyeBlink" group. CubismViewerAnimator:432 leaves such a parameter to the blink while
    /// looking and blinking are on.
    /// </summary>
    public class CubismEyeBlinkParameter : MonoBehaviour { }

    /// <summary>
    /// Blinks by itself (CubismGemAutoEffectController:128): while enabled, moves the
    /// CubismEyeBlinkController's EyeOpening on the same object from 1 down to 0 and back every few
    /// seconds; the "EyeBlink" toggle switches enabled (CubismGemAutoEffectController:71). A blink
    /// starts 2 to 4 seconds (at random) after the last one ended, and takes 0.3 s: 0.1 s closing,
    /// 0.05 s shut, 0.15 s opening. The time runs only while enabled.
    /// </summary>
    public class CubismAutoEyeBlinkInput : MonoBehaviour
    {
        private const float Closing = 0.1f, Closed = 0.05f, Opening = 0.15f;

        private static readonly System.Random Random = new System.Random();

        /// <summary>Seconds until the next blink starts; negative while blinking (seconds into the blink, negated).</summary>
        private float _untilBlink = NextInterval();

        private static float NextInterval() => 2f + 2f * (float)Random.NextDouble();

        private void LateUpdate()
        {
            var controller = GetComponent<CubismEyeBlinkController>();
            if (controller == null)
            {
                return;
            }
            _untilBlink -= Time.deltaTime;
            var t = -_untilBlink;
            if (t < 0f)
            {
                return;
            }
            if (t < Closing)
            {
                controller.EyeOpening = 1f - t / Closing;
            }
            else if (t < Closing + Closed)
            {
                controller.EyeOpening = 0f;
            }
            else if (t < Closing + Closed + Opening)
            {
                controller.EyeOpening = (t - Closing - Closed) / Opening;
            }
            else
            {
                controller.EyeOpening = 1f;
                _untilBlink = NextInterval();
            }
        }
    }
}
