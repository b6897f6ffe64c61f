/*
 * Shows or hides ControlUI on each right-button press while the pointer is over this object's
 * collider.
 */
using Live2D_5.Cubism.Core;
using UnityEngine;

namespace Live2D_5.Cubism.Viewer.Gems.Animating
{
    public class RightClickModel :MonoBehaviour
    {
        public GameObject ControlUI;

        void OnMouseOver()
        {
            if (Input.GetMouseButtonDown(1))
            {
                if(!ControlUI.activeSelf)
                {
                    ControlUI.SetActive(true);
                }else
                {
                    ControlUI.SetActive(false);
                }
               
            }
        }
    }
}
