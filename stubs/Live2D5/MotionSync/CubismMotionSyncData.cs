// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.CubismMotionSyncPlugin.Framework): the settings of
// a motionsync3.json. The native sound analysis is not here (see CubismMotionSyncProcessor.cs): only
// the fields that the plain stand-in uses are read.
using Live2D_5.Cubism.Framework.Json;

namespace Live2D_5.CubismMotionSyncPlugin.Framework
{
    /// <summary>
    /// The settings of a motionsync3.json (the model3's FileReferences.MotionSync). The viewer's
    /// sliders edit Settings[0] (_MotionSyncEntry:189-264), which is the setting the controller uses.
    /// </summary>
    public sealed class CubismMotionSyncData
    {
        /// <summary>Reads the JSON text; null if it is not a motionsync3.json (broken, or no setting with PostProcessing).</summary>
        public static CubismMotionSyncData LoadFrom(string motionSync3Json)
            => CubismModel3Json.Parse<CubismMotionSyncData>(motionSync3Json, j => j.Settings != null && j.Settings.Length > 0 && System.Array.TrueForAll(j.Settings, s => s != null && s.PostProcessing != null));

        public SerializableSetting[] Settings;

        /// <summary>One setting: the mouth parameters it drives and how.</summary>
        public sealed class SerializableSetting
        {
            /// <summary>
            /// How much the loudness counts against the analysis, 0..1 (_MotionSyncEntry:242,254,264).
            /// Not in the file (0); the stand-in's analysis is the loudness itself, so it only holds it.
            /// </summary>
            public float EmphasisLevel;

            /// <summary>The mouth parameters the setting drives, each between its Min and Max.</summary>
            public SerializableCubismParameter[] CubismParameters;

            public SerializablePostProcessing PostProcessing;
        }

        /// <summary>A mouth parameter of a setting.</summary>
        public sealed class SerializableCubismParameter
        {
            public string Id;
            public float Min;
            public float Max;
        }

        /// <summary>What is done to the analysed values before they reach the parameters.</summary>
        public sealed class SerializablePostProcessing
        {
            /// <summary>
            /// 0..1: at 0 only the setting's first mouth parameter follows the sound, at 1 all of them
            /// follow it alike (_MotionSyncEntry:189,199,259).
            /// </summary>
            public float BlendRatio;

            /// <summary>0..100: the level is an exponential average over about this many analyses (_MotionSyncEntry:227,235,263).</summary>
            public int Smoothing;

            /// <summary>Analyses per second; 0 or less = every frame (_MotionSyncEntry:208,218,262).</summary>
            public float SampleRate;
        }
    }
}
