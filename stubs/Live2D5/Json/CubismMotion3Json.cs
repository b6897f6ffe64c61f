// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework.Json): the motion3.json and the
// clip made from it.
using UnityEngine;

namespace Live2D_5.Cubism.Framework.Json
{
    /// <summary>
    /// A motion3.json: curves of parameters, part opacities and the model's Opacity, EyeBlink and
    /// LipSync over time (CubismViewerAnimator:307-309; the viewer's selected motion entries make
    /// their CubismViewerBlendingAnimationClip from the same curves).
    /// </summary>
    public sealed class CubismMotion3Json
    {
        /// <summary>Reads the JSON text (CubismViewerAnimator:307); null if it is not a motion3.json.</summary>
        public static CubismMotion3Json LoadFrom(string motion3Json) => throw new System.NotImplementedException();

        public int Version;
        public SerializableMeta Meta;
        public SerializableCurve[] Curves;

        /// <summary>
        /// Makes a clip with one AnimationClip.SetCurve per curve: Target "Parameter" ->
        /// ("Parameters/" + Id, CubismParameter, "Value"), "PartOpacity" -> ("Parts/" + Id,
        /// CubismPart, "Opacity"), "Model" Opacity / EyeBlink / LipSync -> ("",
        /// CubismRenderController "Opacity" / CubismEyeBlinkController "EyeOpening" /
        /// CubismMouthController "MouthOpening"); pose3 groups, when given, hold their parts
        /// (CubismViewerAnimator:309 passes false, false, false, null: the three flags change
        /// nothing in this stand-in).
        /// </summary>
        public AnimationClip ToAnimationClip(bool option1, bool option2, bool option3, CubismPose3Json poseJson) => throw new System.NotImplementedException();

        /// <summary>
        /// The keys of a curve's Segments: the first point (time, value), then segments of type
        /// 0 linear (time, value), 1 bezier (three points), 2 stepped and 3 inverse stepped (time,
        /// value), each ending at its last point.
        /// </summary>
        public static Keyframe[] ConvertCurveSegmentsToKeyframes(float[] segments) => throw new System.NotImplementedException();

        /// <summary>Length in seconds, frame rate, and whether the motion loops.</summary>
        public sealed class SerializableMeta
        {
            public float Duration;
            public float Fps;
            public bool Loop;
        }

        /// <summary>One curve: Target "Model", "Parameter" or "PartOpacity", the Id, and the segments.</summary>
        public sealed class SerializableCurve
        {
            public string Target;
            public string Id;
            public float[] Segments;
        }
    }
}
