/*
 * Checks a keyboard shortcut made of an optional modifier and a key, using Unity's Input class.
 * Evaluate is true while both are held, and a field set to None counts as satisfied. EvaluateJust
 * is true on the frame the key goes down while the modifier, if any, is held.
 */
using System;
using Live2D_5.Cubism.Viewer;
using UnityEngine;

namespace Live2D_5.Cubism.Viewer
{
    /// <summary>
    /// キーボードキーに対するホットキー操作の構造体。
    /// </summary>
    [Serializable]
    public struct CubismViewerKeyboardHotkey : ICubismViewerHotkey
    {
        /// <summary>
        /// モディファイキー。
        /// </summary>
        [SerializeField]
        public KeyCode Modifier;

        /// <summary>
        /// キーコード。
        /// </summary>
        [SerializeField]
        public KeyCode Key;

        /// <summary>
        /// 入力中かどうか。
        /// </summary>
        public Boolean Evaluate()
        {
            // With both fields set to None, Evaluate returns true on every frame.
            if (Modifier != KeyCode.None && !Input.GetKey(Modifier))
            {
                return false;
            }
            if (Key != KeyCode.None && !Input.GetKey(Key))
            {
                return false;
            }
            return true;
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
            if (!Input.GetKeyDown(Key))
            {
                return false;
            }
            return true;
        }
    }
}
