// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework.Json): the pose3.json, groups of
// parts of which one is shown at a time.
namespace Live2D_5.Cubism.Framework.Json
{
    /// <summary>
    /// A pose3.json (the model3's FileReferences.Pose): groups of parts of which one is meant to be
    /// shown, and linked parts that follow their part. CubismModel3Json.ToModel takes its part ids
    /// (the stand-in applies no pose: every part starts at opacity 1); CubismMotion3Json.
    /// ToAnimationClip takes one for the links (CubismViewerAnimator:309 passes null).
    /// </summary>
    public sealed class CubismPose3Json
    {
        /// <summary>Reads the JSON text; null if it is not a pose3.json (broken, or no Groups).</summary>
        public static CubismPose3Json LoadFrom(string pose3Json)
            => CubismModel3Json.Parse<CubismPose3Json>(pose3Json, j => j.Groups != null);

        public string Type;
        public float FadeInTime;
        public SerializablePosePart[][] Groups;

        /// <summary>A part of a group and the parts linked to it.</summary>
        public sealed class SerializablePosePart
        {
            public string Id;
            public string[] Link;
        }
    }
}
