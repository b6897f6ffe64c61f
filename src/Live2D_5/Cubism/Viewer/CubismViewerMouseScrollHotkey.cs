/*
 * Reports mouse wheel scrolling, gated by an optional modifier key. Evaluate is true on any frame
 * whose scroll delta is non-zero on either axis, so horizontal scrolling counts too.
 */
using System;
using UnityEngine;

namespace Live2D_5.Cubism.Viewer
{
    /// <summary>
    /// マウスホイールの上下スクロールに対するホットキー操作の構造体。
    /// </summary>
    [Serializable]
    public struct CubismViewerMouseScrollHotkey : ICubismViewerHotkey
    {
        /// <summary>
        /// モディファイキー。
        /// </summary>
        [SerializeField]
        public KeyCode Modifier;

        /// <summary>
        /// 入力中かどうか。
        /// </summary>
        public Boolean Evaluate()
        {
            if (Modifier != KeyCode.None && !Input.GetKey(Modifier))
            {
                return false;
            }
            return (Input.mouseScrollDelta != Vector2.zero);
        }

        /// <summary>
        /// 入力時かどうか。
        /// </summary>
        public Boolean EvaluateJust()
        {
            // Scrolling has no held state, so the single-frame check serves for both methods.
            return Evaluate();
        }
    }
}
