/*
 * Moves a child window between a sidebar and the active object named Canvas on each call, shifting
 * it sideways when it leaves the sidebar so it stays within the screen width.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class FloatWindow : MonoBehaviour{
    
    public Transform sideBarTF;
    
    public Vector3 offset1 = new Vector3(16f, 16f, 0);




    public void FloatWindowOrToSidebar(Transform chidWindow)
    {   
        if (sideBarTF == null) { return; }
        if(chidWindow.parent == sideBarTF)
        {
            
            chidWindow.parent = GameObject.Find("Canvas").transform;
            AdjustPositionToScreen(chidWindow);
         
        }else
        {
            
            chidWindow.parent = sideBarTF;
        }
    }
    private void AdjustPositionToScreen(Transform chidWindow)
    {
        // Example: screen 1920 wide, x 1800, width 200, offset 16: 1800 + 200 + 16 > 1920, so x
        // becomes 1800 - 216 = 1584; the second check tests 1584 - 216 = 1368 and leaves it.
        RectTransform childRt = chidWindow.GetComponent<RectTransform>();
        // 将子窗口位置调整到屏幕范围内
        if (chidWindow.position.x + childRt.sizeDelta.x + offset1.x > Screen.width) 
            chidWindow.position = new Vector2(chidWindow.position.x - childRt.sizeDelta.x - offset1.x, chidWindow.position.y);

        if (chidWindow.position.x - childRt.sizeDelta.x - offset1.x < 0)
            chidWindow.position = new Vector2(chidWindow.position.x + childRt.sizeDelta.x + offset1.x, chidWindow.position.y);

    }


}
