// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Core): a model parameter and the lookup by id.
using System;
using UnityEngine;

namespace Live2D_5.Cubism.Core
{
    /// <summary>
    /// A parameter of the model, on the child object "Parameters/&lt;Id&gt;", whose name is the id
    /// (CubismViewerParameterController:259 and CubismGemLookController:449 match cdi3 ids against
    /// name). No JSON holds the range or default, and the .moc3 is not read: ids containing "Angle"
    /// range over -30..30, all others over 0..1; the default is 0.
    /// </summary>
    public class CubismParameter : MonoBehaviour
    {
        /// <summary>The id, which is the object's name (CubismGemLookController:367-377; CubismViewerParameterController:114,145).</summary>
        public string Id => name;

        /// <summary>The current value (CubismViewerAnimator:346,380; CubismViewerParameterEntry:92,201).</summary>
        public float Value;

        /// <summary>Lowest value (CubismViewerParameterEntry:100).</summary>
        public float MinimumValue { get; internal set; }

        /// <summary>Highest value (CubismViewerParameterEntry:99; CubismGemLookController:372,380,386).</summary>
        public float MaximumValue { get; internal set; }

        /// <summary>Value that Reset restores (CubismViewerParameterEntry:201-205).</summary>
        public float DefaultValue { get; internal set; }
    }

    /// <summary>Lookups over the model's parameters.</summary>
    public static class CubismParameterExtensions
    {
        /// <summary>
        /// The parameter of that id, or null (CubismGemAutoEffectController:93-96 tries
        /// "ParamBreath", then "PARAM_BREATH").
        /// </summary>
        public static CubismParameter FindById(this CubismParameter[] self, string id) => Array.Find(self, p => p != null && p.Id == id);
    }
}
