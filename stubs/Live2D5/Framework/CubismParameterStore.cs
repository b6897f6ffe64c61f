// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework): the values the parameters hold
// before the controllers act.
using System.Collections;
using System.Linq;
using Live2D_5.Cubism.Core;
using UnityEngine;

namespace Live2D_5.Cubism.Framework
{
    /// <summary>
    /// On the model's root object, made by CubismModel3Json.ToModel before the controllers, so its
    /// LateUpdate comes first. The controllers (look, eye blink, breath, mouth) blend into what a
    /// parameter holds; one that nothing sets again each frame (CubismViewerAnimator:432 leaves a
    /// looked-at, blinking parameter to them) would build on their result of the frame before. So
    /// before they act, a parameter still holding what they left goes back to what it held before they
    /// acted; one set since keeps the new value.
    /// </summary>
    internal class CubismParameterStore : MonoBehaviour
    {
        private float[] _before, _left;

        private void LateUpdate()
        {
            var parameters = GetComponent<CubismModel>().Parameters;
            for (var i = 0; _left != null && i < parameters.Length; ++i)
            {
                if (parameters[i].Value == _left[i])
                {
                    parameters[i].Value = _before[i];
                }
            }
            _before = parameters.Select(p => p.Value).ToArray();
        }

        /// <summary>What the controllers left, once they all have acted.</summary>
        private IEnumerator Start()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                _left = GetComponent<CubismModel>().Parameters.Select(p => p.Value).ToArray();
            }
        }
    }
}
