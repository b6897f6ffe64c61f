// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.CubismMotionSyncPlugin.Framework): the settings of
// a motionsync3.json.
namespace Live2D_5.CubismMotionSyncPlugin.Framework
{
    /// <summary>
    /// The settings of a motionsync3.json (the model3's FileReferences.MotionSync). The viewer's
    /// sliders edit Settings[0] (_MotionSyncEntry:189-264).
    /// </summary>
    public sealed class CubismMotionSyncData
    {
        /// <summary>Reads the JSON text; null if it is not a motionsync3.json.</summary>
        public static CubismMotionSyncData LoadFrom(string motionSync3Json) => throw new System.NotImplementedException();

        public SerializableSetting[] Settings;

        /// <summary>One setting: the mouth parameters it drives and how.</summary>
        public sealed class SerializableSetting
        {
            /// <summary>How much the loudest sounds are stressed, 0..1 (_MotionSyncEntry:242,254,264).</summary>
            public float EmphasisLevel;

            public SerializablePostProcessing PostProcessing;
        }

        /// <summary>What is done to the analysed values before they reach the parameters.</summary>
        public sealed class SerializablePostProcessing
        {
            /// <summary>Share of the new value against the parameter's own, 0..1 (_MotionSyncEntry:189,199,259).</summary>
            public float BlendRatio;

            /// <summary>Frames averaged (_MotionSyncEntry:227,235,263).</summary>
            public int Smoothing;

            /// <summary>Analyses per second (_MotionSyncEntry:208,218,262).</summary>
            public float SampleRate;
        }
    }
}
