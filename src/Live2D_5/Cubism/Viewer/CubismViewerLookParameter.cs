using UnityEngine;

namespace Live2D_5.Cubism.Viewer.Look
{
    /// <summary>
    /// On a row of the look panel: the cdi3 id and display name of the row's parameter
    /// (CubismGemLookController:396,429-433).
    /// </summary>
    public class CubismViewerLookParameter : MonoBehaviour
    {
        public string ParameterId;

        public string ParameterName;
    }
}
