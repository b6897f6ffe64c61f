/*
 * Makes one side panel draggable, letting the user resize it or collapse it by moving the edge of
 * the middle frame. Start chooses the side from whichever single drag handle is assigned. OnDrag
 * moves MidleFrame's left or right offset and makes that side panel follow. Below 200 units the
 * panel snaps shut: the frame edge goes to 0 and the panel moves 220 units outward. OnPointerDown
 * reopens a collapsed panel to 220 wide, and cursor changes are undone on exit, end of drag and
 * disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class SiderBarCtrl : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IPointerDownHandler, IEndDragHandler
{
    public RectTransform LeftSider;
    public RectTransform RightSider;
    public RectTransform MidleFrame;
    public RectTransform dragHandleLeft;
    public RectTransform dragHandleRight;
    public Texture2D customCursorTexture; // 自定义鼠标样式

    /// <summary>
    /// 0 means neither mode, so drag and press do nothing; 1 is the right side.
    /// </summary>
    private int isLeftOrRight = 0; // -1 为左边
    void Start()
    {
        if (dragHandleRight != null && dragHandleLeft == null)
        {
            isLeftOrRight = 1;
            return;
        }
        if (dragHandleRight == null && dragHandleLeft != null)
        {
            isLeftOrRight = -1;
            return;
        }
        // Setting both handles or neither leaves the value at 0.
        Debug.LogError("拖动手柄设置错误：必须设置一个拖动手柄，且不能同时设置左右拖动手柄。");
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        // The hotspot is given in texture pixels, so the custom cursor's active point is at (32,
        // 32).
        Vector2 hotspot = new Vector2(32, 32);
        Cursor.SetCursor(customCursorTexture, hotspot, CursorMode.Auto);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 delta = eventData.delta;

        if (isLeftOrRight == -1)
        {
            MidleFrame.offsetMin += new Vector2(delta.x, 0);
            // The left edge stays between 0 and Screen.width + offsetMax.x - 600, which keeps 600
            // units between the edges; with width 1920 and offsetMax.x -220, the edge can reach at
            // most 1100.
            MidleFrame.offsetMin = new Vector2(Mathf.Clamp(MidleFrame.offsetMin.x, 0, Screen.width + MidleFrame.offsetMax.x - 600), MidleFrame.offsetMin.y);
            LeftSider.offsetMax = MidleFrame.offsetMin;
            // An edge below 200, for example 150, snaps the panel shut: the frame starts at 0 and
            // the panel is moved to -220.
            if (MidleFrame.offsetMin.x < 200)
            {
                MidleFrame.offsetMin = new Vector2(0, MidleFrame.offsetMin.y);
                LeftSider.anchoredPosition = new Vector2(-220, LeftSider.anchoredPosition.y);
            }
        }
        else if (isLeftOrRight == 1)
        {
            MidleFrame.offsetMax += new Vector2(delta.x, 0);
            // Mirrors the left case with negative offsets: offsetMax.x stays between -Screen.width
            // + offsetMin.x + 600 and 0, and above -200 it snaps shut.
            MidleFrame.offsetMax = new Vector2(Mathf.Clamp(MidleFrame.offsetMax.x, -Screen.width + MidleFrame.offsetMin.x + 600, 0), MidleFrame.offsetMax.y);
            RightSider.offsetMin = MidleFrame.offsetMax;
            if (MidleFrame.offsetMax.x > -200)
            {
                MidleFrame.offsetMax = new Vector2(0, MidleFrame.offsetMax.y);
                RightSider.anchoredPosition = new Vector2(220, RightSider.anchoredPosition.y);
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (isLeftOrRight == -1)
        {
            // An edge above 50 counts as open and the press is ignored; below 50 the panel reopens
            // to 220. An edge of exactly 50 matches neither branch.
            if (MidleFrame.offsetMin.x > 50)
            {
                return;
            }
            else if (MidleFrame.offsetMin.x < 50)
            {
                MidleFrame.offsetMin = new Vector2(220, MidleFrame.offsetMin.y);
                LeftSider.anchoredPosition = new Vector2(0, LeftSider.anchoredPosition.y);
                LeftSider.offsetMax = MidleFrame.offsetMin;
                return;
            }
        }
        else if (isLeftOrRight == 1)
        {
            if (MidleFrame.offsetMax.x < -50)
            {
                return;
            }
            if (MidleFrame.offsetMax.x > -50)
            {
                MidleFrame.offsetMax = new Vector2(-220, MidleFrame.offsetMax.y);
                RightSider.anchoredPosition = new Vector2(0, RightSider.anchoredPosition.y);
                RightSider.offsetMin = MidleFrame.offsetMax;
                return;
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {

        // Repeats the collapse snap from OnDrag so a drag that ends below 200 always closes.
        if (isLeftOrRight == -1)
        {
            if (MidleFrame.offsetMin.x < 200)
            {
                MidleFrame.offsetMin = new Vector2(0, MidleFrame.offsetMin.y);
                LeftSider.anchoredPosition = new Vector2(-220, LeftSider.anchoredPosition.y);
            }
        }
        else if (isLeftOrRight == 1)
        {
            if (MidleFrame.offsetMax.x > -200)
            {
                MidleFrame.offsetMax = new Vector2(0, MidleFrame.offsetMax.y);
                RightSider.anchoredPosition = new Vector2(220, RightSider.anchoredPosition.y);
            }
        }
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
    void OnDisable()
    {
        // 在对象被禁用时恢复默认鼠标样式
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        // 在对象被禁用时栏 位置恢复默认
        if (dragHandleLeft != null)
        {
            // Handles go back to x = 0 so that they start from their base position when the object
            // is enabled again.
            dragHandleLeft.anchoredPosition = new Vector2(0, dragHandleLeft.anchoredPosition.y);
        }
        if (dragHandleRight != null)
        {
            dragHandleRight.anchoredPosition = new Vector2(0, dragHandleRight.anchoredPosition.y);
        }
    }

    /// <summary>
    /// Sets the left panel to the same state a drag collapse produces: the middle frame reaches the
    /// left screen edge and the panel moves to -220.
    /// </summary>
    public void ExpendLeftSiderBar()
    {
        MidleFrame.offsetMin = new Vector2(0, MidleFrame.offsetMin.y);
        LeftSider.anchoredPosition = new Vector2(-220, LeftSider.anchoredPosition.y);
    }
    public void ExpendRightSiderBar()
    {
        MidleFrame.offsetMax = new Vector2(0, MidleFrame.offsetMax.y);
        RightSider.anchoredPosition = new Vector2(220, RightSider.anchoredPosition.y);
    }


    /// <summary>
    /// Opens both panels to 220 units and sets each panel's inner edge to the frame's offset, so
    /// the two sides match what OnPointerDown produces.
    /// </summary>
    public void ResetSiderBar()
    {
        MidleFrame.offsetMin = new Vector2(220, MidleFrame.offsetMin.y);
        LeftSider.anchoredPosition = new Vector2(0, LeftSider.anchoredPosition.y);
        LeftSider.offsetMax = MidleFrame.offsetMin;
        MidleFrame.offsetMax = new Vector2(-220, MidleFrame.offsetMax.y);
        RightSider.anchoredPosition = new Vector2(0, RightSider.anchoredPosition.y);
        RightSider.offsetMin = MidleFrame.offsetMax;
    }
}
