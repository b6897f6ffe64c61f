using System;
using UnityEngine;

namespace Live2D_5.Cubism.Viewer
{
    /// <summary>
    /// ビューアの設定項目。
    /// </summary>
    [Serializable]
    public class CubismViewerConfig
    {
        /// <summary>
        /// 最後にファイルダイアログで開いたファイルパス。
        /// </summary>
        [NonSerialized]
        public String LastFileDialogPath;

        /// <summary>
        /// ビューアウィンドウの横解像度。
        /// </summary>
        [SerializeField]
        public Int32 ScreenWidth = 540;

        /// <summary>
        /// ビューアのウィンドウの縦解像度。
        /// </summary>
        [SerializeField]
        public Int32 ScreenHeight = 720;
    }
}
