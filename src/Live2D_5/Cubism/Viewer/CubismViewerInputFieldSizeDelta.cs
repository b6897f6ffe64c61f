/*
 * When enabled, zeroes the RectTransform sizeDelta of the child named "InputField Input Caret" if
 * that child exists, and does nothing otherwise.
 */
using UnityEngine;

namespace Live2D_5.Cubism.Viewer
{
    /// <summary>
    /// UGUI-InputFieldの入力カーソルオブジェクトのRectTransformのsizeDeltaを0,0に初期化するコンポーネント。
    /// </summary>
    public class CubismViewerInputFieldSizeDelta : MonoBehaviour
    {
        private void OnEnable()
        {
            if (transform.Find("InputField Input Caret") != null)
            {
                transform.Find("InputField Input Caret").gameObject.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            }
        }
    }
}
