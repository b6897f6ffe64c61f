/*
 * Shows a floating panel beside the mouse pointer. Start picks a shared panel from the UIMgr
 * singleton by FloatUtilType, so all FloatUtils of one type move and toggle the same object. For
 * INFO, pointer entry fills the panel's Text with information, sizes the panel to that text and
 * places it, and pointer exit hides it. The other types ignore the pointer and are shown through
 * OpenUtilPanel. Disabling the component hides the panel for any type, and both display paths use
 * AdjustPanelPosition to keep the panel on screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Threading.Tasks;

public enum FloatUtilType
{
    INFO
   , AUDIOBAR
   , DIALOGUEBAR
}

public class FloatUtil : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler // 实现接口
{
    public GameObject floatPanel;
    public string information;
    public Text infoText; // 你的预制体上的文本组件
    /// <summary>
    /// Gap from cursor to panel in screen pixels; its x and y also widen the jump when the panel
    /// flips to the other side of the cursor.
    /// </summary>
    public Vector3 offset1 = new Vector3(16, 16, 0);
    public Vector2 padding = new Vector2(5, 5);
    public FloatUtilType FloatUtilType = FloatUtilType.INFO;

    void Start()
    {
        switch (FloatUtilType)
        {
            case FloatUtilType.INFO:
                floatPanel = UIMgr.Instance.infoUtil;
                break;
            case FloatUtilType.AUDIOBAR:

                floatPanel = UIMgr.Instance.audioListUI;

                break;

            case FloatUtilType.DIALOGUEBAR:

                floatPanel = UIMgr.Instance.dialogueListUI;

                break;
        }
    }
    /// <summary>
    /// Keeps the panel's current size, unlike the INFO path, which resizes it to the text first.
    /// </summary>
    public void OpenUtilPanel()
    {
        Vector3 panelPosition = Input.mousePosition + offset1;
        floatPanel.SetActive(true);
        RectTransform panelRect = floatPanel.GetComponent<RectTransform>();

        AdjustPanelPosition(panelRect, ref panelPosition);

        floatPanel.transform.position = panelPosition;

    }

    // IPointerEnterHandler 接口的实现
    public async void OnPointerEnter(PointerEventData eventData)
    {
        if (FloatUtilType != FloatUtilType.INFO)
            return;
        if (floatPanel == null)
        {
            Debug.LogError("Info panel is not assigned.");
            return;
        }

        if (infoText == null)
        {
            infoText = floatPanel.transform.GetComponentInChildren<Text>();
            if (infoText == null)
            {
                Debug.LogError("Info panel does not contain a Text component.");
                return;
            }
        }

        infoText.text = information; // 设置信息文本

        await ShowInfoPanel();
    }

    private async Task ShowInfoPanel()
    {
        Vector3 panelPosition = Input.mousePosition + offset1;

        float panelWidth = infoText.preferredWidth + padding.x * 2;
        float panelHeight = infoText.preferredHeight + padding.y * 2;

        RectTransform panelRect = floatPanel.GetComponent<RectTransform>();

        // Wider text is held to 150 with the height grown to keep the same area: preferred 290×20
        // plus padding 5 gives 300×30, which becomes 150×60.
        if (panelWidth > 150)
        {
            panelHeight = panelWidth * panelHeight / 150f;
            panelWidth = 150;
        }
        panelRect.sizeDelta = new Vector2(panelWidth, panelHeight);

        floatPanel.SetActive(true);


        // The position is read before this 100 ms wait but applied only after it.
        await Task.Delay(100);


        panelRect = floatPanel.GetComponent<RectTransform>();

        AdjustPanelPosition(panelRect, ref panelPosition);

        floatPanel.transform.position = panelPosition;
    }

    private void AdjustPanelPosition(RectTransform panelRect, ref Vector3 panelPosition)
    {
        // Crossing the right edge moves the panel left of the cursor by its width plus offset1.x,
        // then keeps x 20 from either side: mouse 1850 on a 1920 screen gives 1866, plus width 150
        // overflows, so x = 1866 − 166 = 1700. y works the same way at the top edge.
        if (panelPosition.x + panelRect.sizeDelta.x > Screen.width)
        {
            panelPosition.x -= panelRect.sizeDelta.x + offset1.x;
            panelPosition.x = Mathf.Clamp(panelPosition.x, 20f, Screen.width - 20);
        }

        if (panelPosition.y + panelRect.sizeDelta.y > Screen.height)
        {
            panelPosition.y -= panelRect.sizeDelta.y + offset1.y;
            panelPosition.y = Mathf.Clamp(panelPosition.y, 20f, Screen.height - 20);

        }
    }


    // IPointerExitHandler 接口的实现
    public void OnPointerExit(PointerEventData eventData)
    {
        if (FloatUtilType != FloatUtilType.INFO)
            return;
        if (floatPanel != null)
        {
            floatPanel.SetActive(false); // 隐藏面板
        }
    }

    private void OnDisable()
    {
        if (floatPanel != null)
        {
            floatPanel.SetActive(false);
        }
    }
}
