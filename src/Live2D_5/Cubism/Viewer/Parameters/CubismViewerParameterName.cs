/*
 * Shows a hover tooltip for a parameter name label. On pointer enter it asks the parent's
 * ICubismViewerTooltipName for the name and id, instantiates the Tooltip prefab under the object
 * named "Canvas" and sizes it to its text. Update keeps the tooltip offset by 5 on x and y from
 * the mouse until pointer exit destroys it. A null or empty name gets no tooltip.
 */
using Live2D_5.Cubism.Viewer.Parameters;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Live2D_5.Cubism.Viewer.Parameters
{
    public class CubismViewerParameterName : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        public GameObject Tooltip;

        [SerializeField]
        public int PreferredWidth = 70;

        private GameObject _tooltip;
        private Text _parameterNameText;
        private ICubismViewerTooltipName _entry;
        private bool _isNullOrEmpty;
        readonly Vector3 _localScale = new Vector3(1, 1, 1);

        const float TooltipSizeX = 20.0f;
        const float TooltipSizeY = 30.0f;
        const float TooltipPositionBounds = 5.0f;

        private void Update()
        {
            if (_tooltip != null)
            {
                var position = _tooltip.transform.position;
                position.x = Input.mousePosition.x + TooltipPositionBounds;
                position.y = Input.mousePosition.y + TooltipPositionBounds;
                position.z = Input.mousePosition.z;
                _tooltip.transform.position = position;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_parameterNameText == null)
            {
                _parameterNameText = GetComponent<Text>();
            }

            if (_entry == null)
            {
                // The label must sit directly under the row object that implements the interface;
                // the lookup is cached once it finds one.
                _entry = transform.parent.GetComponent<ICubismViewerTooltipName>();
            }

            if (Tooltip == null || _parameterNameText == null || _entry == null || string.IsNullOrEmpty(_entry.GetName()))
            {
                return;
            }

            // Tooltip生成
            _tooltip = Instantiate(Tooltip, GameObject.Find("Canvas").transform);

            // Shows "name  (id)", so a name Angle X with id X gives "Angle X  (X)".
            _tooltip.GetComponentInChildren<Text>().text = _isNullOrEmpty ? _entry.GetId() : _entry.GetName() + "  (" + _entry.GetId() + ")";

            // Tooltipの座標とサイズを設定
            var tooltipRectTransform = _tooltip.GetComponent<RectTransform>();
            var sizeDelta = tooltipRectTransform.sizeDelta;
            // Width is the text's preferred width plus 20 and height is fixed at 30, so text 110
            // wide gives a 130 by 30 box.
            sizeDelta.x = _tooltip.GetComponentInChildren<Text>().preferredWidth + TooltipSizeX;
            sizeDelta.y = TooltipSizeY;
            tooltipRectTransform.sizeDelta = sizeDelta;
            tooltipRectTransform.localScale = _localScale;

            var position = _tooltip.transform.position;
            position.x = Input.mousePosition.x + TooltipPositionBounds;
            position.y = Input.mousePosition.y + TooltipPositionBounds;
            position.z = Input.mousePosition.z;
            _tooltip.transform.position = position;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_tooltip != null)
            {
                // The field still refers to the destroyed object, which Unity's == null treats as
                // null, so Update stops moving it.
                DestroyImmediate(_tooltip);
            }
        }
    }
}
