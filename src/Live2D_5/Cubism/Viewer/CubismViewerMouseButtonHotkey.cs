/*
 * Checks a mouse-button shortcut with an optional modifier key, using Unity's Input class; a None
 * modifier counts as held. Button is Unity's mouse button index: 0 left, 1 right, 2 middle.
 * Evaluate tests whether the button is held, and EvaluateJust tests the frame it goes down.
 */
using System;
using Live2D_5.Cubism.Viewer;
using UnityEngine;

namespace Live2D_5.Cubism.Viewer
{
    /// <summary>
    /// マウスボタンキーに対するホットキー操作の構造体。
    /// </summary>
    [Serializable]
    public struct CubismViewerMouseButtonHotkey : ICubismViewerHotkey
    {
        /// <summary>
        /// モディファイキー。
        /// </summary>
        [SerializeField]
        public KeyCode Modifier;

        /// <summary>
        /// マウスボタン。
        /// </summary>
        [SerializeField]
        public Int32 Button;

        /// <summary>
        /// 入力中かどうか。
        /// </summary>
        public Boolean Evaluate()
        {
            if (Modifier != KeyCode.None && !Input.GetKey(Modifier))
            {
                return false;
            }
            return Input.GetMouseButton(Button);
        }

        /// <summary>
        /// 入力時かどうか。
        /// </summary>
        public Boolean EvaluateJust()
        {
            if (Modifier != KeyCode.None && !Input.GetKey(Modifier))
            {
                return false;
            }
            return Input.GetMouseButtonDown(Button);
        }
    }
}
