/*
 * Handles a pointer click on its object by asking the assigned viewer to remove its error dialog,
 * and ignores the click when no viewer is assigned. Receiving clicks needs an EventSystem and a
 * raycaster in the scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Live2D_5.Cubism.Viewer
{
    /// <summary>
    /// クリックしたら、対象のエラーダイアログをモデルビューアから削除するコンポーネント。
    /// </summary>
    public class DialogCloser : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        public CubismViewer Viewer;

        /// <summary>
        /// 項目をクリックした。
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (this.Viewer != null)
            {
                this.Viewer.RemoveErrorDialog();
            }
        }
    }
}
