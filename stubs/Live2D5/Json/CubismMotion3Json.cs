// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework.Json): the motion3.json and the
// clip made from it.
using System;
using System.Collections.Generic;
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Framework.MouthMovement;
using Live2D_5.Cubism.Rendering;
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
        /// <summary>Reads the JSON text (CubismViewerAnimator:307); null if it is not a motion3.json (broken, or no Curves).</summary>
        public static CubismMotion3Json LoadFrom(string motion3Json)
            => CubismModel3Json.Parse<CubismMotion3Json>(motion3Json, j => j.Curves != null);

        public int Version;
        public SerializableMeta Meta;
        public SerializableCurve[] Curves;

        /// <summary>
        /// Makes a clip with one AnimationClip.SetCurve per curve: Target "Parameter" ->
        /// ("Parameters/" + Id, CubismParameter, "Value"), "PartOpacity" -> ("Parts/" + Id,
        /// CubismPart, "Opacity"), "Model" Opacity / EyeBlink / LipSync -> ("",
        /// CubismRenderController "Opacity" / CubismEyeBlinkController "EyeOpening" /
        /// CubismMouthController "MouthOpening"). Model curves of other ids are left out.
        /// CubismViewerAnimator:309 passes false, false, false and no pose: the flags and the pose
        /// change nothing in this stand-in.
        /// </summary>
        public AnimationClip ToAnimationClip(bool option1, bool option2, bool option3, CubismPose3Json poseJson)
        {
            var clip = new AnimationClip();
            foreach (var curve in Curves)
            {
                var animationCurve = new AnimationCurve(ConvertCurveSegmentsToKeyframes(curve.Segments));
                if (curve.Target == "Parameter")
                {
                    clip.SetCurve("Parameters/" + curve.Id, typeof(CubismParameter), "Value", animationCurve);
                }
                else if (curve.Target == "PartOpacity")
                {
                    clip.SetCurve("Parts/" + curve.Id, typeof(CubismPart), "Opacity", animationCurve);
                }
                else if (curve.Target == "Model" && curve.Id == "Opacity")
                {
                    clip.SetCurve("", typeof(CubismRenderController), "Opacity", animationCurve);
                }
                else if (curve.Target == "Model" && curve.Id == "EyeBlink")
                {
                    clip.SetCurve("", typeof(CubismEyeBlinkController), "EyeOpening", animationCurve);
                }
                else if (curve.Target == "Model" && curve.Id == "LipSync")
                {
                    clip.SetCurve("", typeof(CubismMouthController), "MouthOpening", animationCurve);
                }
            }
            return clip;
        }

        /// <summary>
        /// The keys of a curve's Segments: the first point (time, value), then segments of type
        /// 0 linear (time, value), 1 bezier (three points), 2 stepped and 3 inverse stepped (time,
        /// value), each ending at its last point. Linear: both keys' tangents are the slope. Bezier:
        /// the tangents point at the control points (exact for the usual beziers whose control points
        /// sit at a third and two thirds of the segment's time). Stepped: the left key's outTangent is
        /// infinite, so the curve holds the left value up to the right key. Inverse stepped: the same
        /// hold, but only for the smallest float step after the left key, then a flat run at the right
        /// value, so the curve takes the right value at once.
        /// </summary>
        public static Keyframe[] ConvertCurveSegmentsToKeyframes(float[] segments)
        {
            var keys = new List<Keyframe> { new Keyframe(segments[0], segments[1]) };
            for (var i = 2; i < segments.Length;)
            {
                var left = keys[keys.Count - 1];
                var type = (int)segments[i];
                if (type == 1)
                {
                    left.outTangent = Slope(left.time, left.value, segments[i + 1], segments[i + 2]);
                    keys[keys.Count - 1] = left;
                    keys.Add(new Keyframe(segments[i + 5], segments[i + 6], Slope(segments[i + 3], segments[i + 4], segments[i + 5], segments[i + 6]), 0f));
                    i += 7;
                    continue;
                }
                var time = segments[i + 1];
                var value = segments[i + 2];
                i += 3;
                if (type == 0)
                {
                    left.outTangent = Slope(left.time, left.value, time, value);
                    keys[keys.Count - 1] = left;
                    keys.Add(new Keyframe(time, value, left.outTangent, 0f));
                    continue;
                }
                left.outTangent = float.PositiveInfinity;
                keys[keys.Count - 1] = left;
                var afterLeft = MathF.BitIncrement(left.time);
                if (type == 3 && afterLeft < time)
                {
                    keys.Add(new Keyframe(afterLeft, value));
                }
                keys.Add(new Keyframe(time, value));
            }
            return keys.ToArray();
        }

        /// <summary>Slope from one point to another; 0 when they share a time.</summary>
        private static float Slope(float time0, float value0, float time1, float value1)
            => time1 > time0 ? (value1 - value0) / (time1 - time0) : 0f;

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
