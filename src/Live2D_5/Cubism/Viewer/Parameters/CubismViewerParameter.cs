/*
 * Viewer-side value for one model parameter, written by a parameter row's slider and text field,
 * with a second float, LastValue.
 */
using UnityEngine;

namespace Live2D_5.Cubism.Viewer.Parameters
{
    /// <summary>
    /// CubismViewerの内部で使用されるパラメータ。
    /// </summary>
    public class CubismViewerParameter : MonoBehaviour
    {

        // 参照値
        public float Value;

        public float LastValue;
    }
}
