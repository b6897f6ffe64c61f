// Stand-in of the Unity engine (UnityEngine): the legacy Animation component, AnimationClip,
// AnimationCurve, Keyframe, WrapMode and Animator, as the Cubism 5 viewer (src/Live2D_5) uses them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// How a clip goes on past its end. CubismViewerAnimator:312 sets Loop: the clip starts again.
    /// </summary>
    public enum WrapMode { Default = 0, Loop = 2 }

    /// <summary>
    /// One key of a curve: a value at a time, with the slopes that Evaluate uses on each side.
    /// CubismViewerBlendingAnimationClip:209 reads the last key's time; CubismMotion3Json turns
    /// the motion3 segments into keys.
    /// </summary>
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    /// <summary>A curve of keys (CubismViewerBlendingAnimationClip:36,159-209).</summary>
    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        /// <summary>
        /// The keys by time; CubismViewerBlendingAnimationClip:207-209 reads the last one's time.
        /// </summary>
        public Keyframe[] keys { get; set; }

        /// <summary>
        /// The value at a time (CubismViewerBlendingAnimationClip:159-202): Hermite between the two
        /// keys around it, with the left key's out-tangent and the right key's in-tangent (a linear
        /// segment has both equal to its slope); before the first key the first value, after the
        /// last key the last value. A stepped segment (the left key's out-tangent or the right
        /// key's in-tangent infinite) holds the left key's value.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                Keyframe a = keys[i], b = keys[i + 1];
                if (time >= b.time) continue;
                if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
                float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                    + (3 * s2 - 2 * s3) * b.value + (s3 - s2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }

    /// <summary>
    /// Curves that drive component fields, one per path, type and property. Made by
    /// CubismMotion3Json.ToAnimationClip and played by Animation (CubismViewerAnimator:307-315).
    /// </summary>
    public class AnimationClip : Object
    {
        /// <summary>Set for clips played by the legacy Animation component (CubismViewerAnimator:313).</summary>
        public bool legacy { get; set; }

        /// <summary>Loop (CubismViewerAnimator:312) makes Animation start the clip again past its end.</summary>
        public WrapMode wrapMode { get; set; }

        /// <summary>
        /// Adds a curve for the field or property of the component of the given type on the object
        /// at relativePath under the animated object ("" = that object itself), e.g.
        /// ("Parameters/ParamAngleX", typeof(CubismParameter), "Value").
        /// </summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
            => curves.Add((relativePath, type, propertyName, curve));

        internal readonly List<(string path, Type type, string property, AnimationCurve curve)> curves = new List<(string, Type, string, AnimationCurve)>();

        // The time of the last key of all curves.
        internal float Length => curves.Select(c => c.curve.keys.Length > 0 ? c.curve.keys[c.curve.keys.Length - 1].time : 0f).DefaultIfEmpty(0f).Max();
    }

    /// <summary>
    /// The legacy animation player (CubismViewerAnimator:302-315): plays one clip by name and, each
    /// frame, writes every curve's value at the clip time onto its component's field or property,
    /// starting again past the end when the clip's wrapMode is Loop.
    /// </summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        AnimationClip playing;
        float time;

        /// <summary>Keeps the clip under a name (CubismViewerAnimator:314).</summary>
        public void AddClip(AnimationClip clip, string newName) => clips[newName] = clip;

        /// <summary>
        /// Starts the named clip from its start in place of the one playing (CubismViewerAnimator:315);
        /// false if there is no clip of that name.
        /// </summary>
        public bool Play(string animation)
        {
            if (!clips.TryGetValue(animation, out var clip)) return false;
            playing = clip;
            time = 0f;
            return true;
        }

        // The engine's animation phase, after every Update and before every LateUpdate: each
        // playing clip's curves at its time onto the components, then its time moves on. A clip
        // that does not loop stops at its end, leaving its last values.
        internal static void ApplyAll()
        {
            foreach (var animation in Engine.AllComponents(false).OfType<Animation>())
            {
                var clip = animation.playing;
                if (clip == null || !animation.enabled) continue;
                float length = clip.Length, t = animation.time;
                if (clip.wrapMode == WrapMode.Loop) t = length > 0f ? t % length : 0f;
                else if (t >= length) { t = length; animation.playing = null; }
                foreach (var (path, type, property, curve) in clip.curves)
                {
                    var target = path == "" ? animation.transform : animation.transform.Find(path);
                    var component = target == null ? null : target.GetComponent(type);
                    if (component == null) continue;
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    var value = curve.Evaluate(t);
                    var prop = type.GetProperty(property, flags);
                    if (prop != null && prop.CanWrite) prop.SetValue(component, value);
                    else type.GetField(property, flags)?.SetValue(component, value);
                }
                animation.time += Time.deltaTime;
            }
        }
    }

    /// <summary>The animator component; the viewer only adds it to a model (CubismViewerAnimator:269-273).</summary>
    public class Animator : Behaviour { }
}
