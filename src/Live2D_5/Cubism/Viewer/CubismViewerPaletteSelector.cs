/*
 * Switches between a fixed set of UI panels through a Dropdown on the same object. Start hides
 * every panel, shows the first, and appends one option per panel named after its GameObject, in
 * array order, so option index and array index match. OnChangeComponent then shows only the panel
 * at the selected index. OnDestroy removes the listeners that Start added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer
{
    /// <summary>
    /// Live2D Cubism ViewerのUI選択の管理クラス。
    /// </summary>
    public class CubismViewerPaletteSelector : MonoBehaviour
    {
        [SerializeField]
        public GameObject[] ViewerComponents;
        private Dropdown _dropdown;

        /// <summary>
        /// 初期化。
        /// </summary>
        private void Start()
        {
            if (ViewerComponents == null)
            {
                return;
            }
            _dropdown = gameObject.GetComponent<Dropdown>();
            if (_dropdown == null)
            {
                return;
            }

            // ドロップダウンの変更のイベントハンドラを登録する。
            _dropdown.onValueChanged.AddListener(delegate { OnChangeComponent(); });

            // 使用可能なコンポーネントをドロップダウンのオプションに設定する。
            var choices = new List<string>();
            for (int i = 0; i < ViewerComponents.Length; i++)
            {
                ViewerComponents[i].SetActive(false);
                choices.Add(ViewerComponents[i].name);
            }
            ViewerComponents[0].SetActive(true);
            // AddOptions appends, so any options already set in the inspector would come first and
            // shift the mapping between option index and panel index.
            _dropdown.AddOptions(choices);
        }

        /// <summary>
        /// 破棄された。
        /// </summary>
        private void OnDestroy()
        {
            // Start leaves it unset when it returns early.
            if (_dropdown != null)
            {
                // RemoveAllListeners clears only listeners added from script, such as the one
                // Start added, not listeners set in the inspector.
                _dropdown.onValueChanged.RemoveAllListeners();
            }
        }

        /// <summary>
        /// ドロップダウンの値が変化した。
        /// </summary>
        private void OnChangeComponent()
        {
            for (int i = 0; i < ViewerComponents.Length; i++)
            {
                ViewerComponents[i].SetActive(false);
            }
            // Showing only the selected panel keeps exactly one panel active after each change.
            ViewerComponents[_dropdown.value].SetActive(true);
        }
    }
}
