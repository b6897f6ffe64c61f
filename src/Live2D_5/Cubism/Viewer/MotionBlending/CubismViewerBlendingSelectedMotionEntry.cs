using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Framework;
using Live2D_5.Cubism.Framework.Json;
using Live2D_5.Cubism.Framework.MouthMovement;
using Live2D_5.Cubism.Rendering;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.MotionBlending
{
    /// <summary>
    /// One row of the play queue, made by CubismViewerBlendingController.AddSelectedMotion
    /// (CubismViewerBlendingController:270-285), with the children "MotionName" and "PlayOrder".
    /// CubismViewerAnimator.LateUpdate plays its AnimationClip with the motion entry's mode and weight
    /// (CubismViewerAnimator:211-217).
    /// </summary>
    public class CubismViewerBlendingSelectedMotionEntry : MonoBehaviour
    {
        /// <summary>The queued motion's weight as text (CubismViewerBlendingController:279,455).</summary>
        public Text Weight;

        /// <summary>The queued motion's mode (CubismViewerBlendingController:280,434).</summary>
        public Dropdown BlendMode;

        /// <summary>The motion list's row of this motion (CubismViewerAnimator:212-213; CubismViewerBlendingController:266,337,523).</summary>
        public CubismViewerBlendingMotionEntry BlendingMotionEntry { get; private set; }

        /// <summary>The motion's curves (CubismViewerAnimator:217).</summary>
        public CubismViewerBlendingAnimationClip AnimationClip { get; private set; }

        /// <summary>
        /// Sets BlendingMotionEntry and makes AnimationClip from its motion3.json: one SetCurve per
        /// curve, Target "Parameter" -> ("Parameters/" + Id, CubismParameter, "Value"),
        /// "PartOpacity" -> ("Parts/" + Id, CubismPart, "Opacity"), "Model" Opacity / EyeBlink /
        /// LipSync -> ("", CubismRenderController / CubismEyeBlinkController /
        /// CubismMouthController, the field that curve drives) (CubismViewerBlendingController:275).
        /// </summary>
        public void SetMotionEntry(CubismViewerBlendingMotionEntry motionEntry)
        {
            BlendingMotionEntry = motionEntry;
            AnimationClip = new CubismViewerBlendingAnimationClip();

            var json = CubismMotion3Json.LoadFrom(CubismViewerIo.LoadAsset<string>(motionEntry.Motion3JsonPath));
            foreach (var curve in json.Curves)
            {
                var target = curve.Target == "Parameter" ? ("Parameters/" + curve.Id, typeof(CubismParameter), "Value")
                    : curve.Target == "PartOpacity" ? ("Parts/" + curve.Id, typeof(CubismPart), "Opacity")
                    : curve.Id == "Opacity" ? ("", typeof(CubismRenderController), "Opacity")
                    : curve.Id == "EyeBlink" ? ("", typeof(CubismEyeBlinkController), "EyeOpening")
                    : curve.Id == "LipSync" ? ("", typeof(CubismMouthController), "MouthOpening")
                    : default;
                if (target.Item2 == null)
                {
                    continue;
                }
                var keys = CubismMotion3Json.ConvertCurveSegmentsToKeyframes(curve.Segments);
                AnimationClip.SetCurve(target.Item1, target.Item2, target.Item3, new AnimationCurve(keys));
            }
        }
    }
}
