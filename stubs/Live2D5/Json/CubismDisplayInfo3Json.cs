// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework.Json): the cdi3.json, which
// names the model's parameters and parts for display.
namespace Live2D_5.Cubism.Framework.Json
{
    /// <summary>
    /// A cdi3.json (the model3's FileReferences.DisplayInfo). CubismViewer.CdiJson takes its ids and
    /// names, in order (CubismViewerParameterController:137-138,245-246; CubismGemLookController:418-419).
    /// </summary>
    public sealed class CubismDisplayInfo3Json
    {
        /// <summary>Reads the JSON text; null if it is not a cdi3.json (broken, or neither Parameters nor Parts).</summary>
        public static CubismDisplayInfo3Json LoadFrom(string displayInfo3Json)
            => CubismModel3Json.Parse<CubismDisplayInfo3Json>(displayInfo3Json, j => j.Parameters != null || j.Parts != null);

        public int Version;
        public SerializableParameter[] Parameters;
        public SerializablePart[] Parts;

        /// <summary>A parameter's id and display name.</summary>
        public sealed class SerializableParameter
        {
            public string Id;
            public string GroupId;
            public string Name;
        }

        /// <summary>A part's id and display name.</summary>
        public sealed class SerializablePart
        {
            public string Id;
            public string Name;
        }
    }
}
