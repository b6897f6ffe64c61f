// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework.Json): the model3.json and the
// model made from it.
using System;
using Live2D_5.Cubism.Core;

namespace Live2D_5.Cubism.Framework.Json
{
    /// <summary>
    /// A model3.json. CubismViewer loads a dropped *.model3.json with it, reading the files it names
    /// through CubismViewerIo.LoadAsset, and makes the model. The .moc3 is not read: the model's
    /// parameters and parts are the ids that the JSON files name (cdi3, motion3, pose3, physics3,
    /// exp3, groups).
    /// </summary>
    public sealed class CubismModel3Json
    {
        /// <summary>Reads a file as the type asked for (string, byte[], Texture2D), as CubismViewerIo.LoadAsset(Type, string) does.</summary>
        public delegate object LoadAssetAtPathHandler(Type assetType, string absolutePath);

        /// <summary>
        /// Reads the model3.json at the path with the loader, which later reads the files it names
        /// (relative to its folder); null if it cannot be read.
        /// </summary>
        public static CubismModel3Json LoadAtPath(string assetPath, LoadAssetAtPathHandler loadAssetAtPath) => throw new NotImplementedException();

        public int Version;
        public SerializableFileReferences FileReferences;
        public SerializableGroup[] Groups;

        /// <summary>
        /// Makes the model: a new object with CubismModel (jsonPath set), CubismRenderController,
        /// children "Parameters/&lt;Id&gt;" and "Parts/&lt;Id&gt;", and, for an "EyeBlink" group,
        /// CubismEyeBlinkController with CubismEyeBlinkParameter on its ids.
        /// </summary>
        public CubismModel ToModel() => throw new NotImplementedException();

        /// <summary>The files the model3.json names, relative to its folder.</summary>
        public sealed class SerializableFileReferences
        {
            public string Moc;
            public string[] Textures;
            public string Physics;
            public string Pose;
            public string DisplayInfo;
            /// <summary>The motionsync3.json, read by _MotionSyncController:223-224.</summary>
            public string MotionSync;
        }

        /// <summary>A named group of ids, e.g. Target "Parameter", Name "EyeBlink" or "LipSync".</summary>
        public sealed class SerializableGroup
        {
            public string Target;
            public string Name;
            public string[] Ids;
        }
    }
}
