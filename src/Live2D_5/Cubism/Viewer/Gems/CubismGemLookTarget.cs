/*
 * Supplies the look target position from the mouse, mapping the viewport range 0 to 1 onto -1 to
 * 1. It returns the origin unless follow-cursor is on, or Alt and the left button are held with
 * their toggle on. It also returns the origin whenever the cursor's x is 466 pixels or less.
 */
using Live2D_5.Cubism.Framework.LookAt;
using UnityEngine;
using UnityEngine.UI;

namespace Live2D_5.Cubism.Viewer.Gems
{
    /// <summary>視線目標</summary>
    public class CubismGemLookTarget : MonoBehaviour , ICubismLookTarget
    {
        bool _isMouseButtonDownInUI;
        public Toggle followCursor;
        public Toggle alt_leftMouse;
        public Vector3 GetPosition()
        {
            bool KeyPressed = Input.GetKey(KeyCode.LeftAlt) & Input.GetMouseButton(0);
            if (!(alt_leftMouse.isOn && KeyPressed) && !followCursor.isOn) return Vector3.zero;
            if (Input.mousePosition.x <= 466f)
                _isMouseButtonDownInUI = true;
            else
                _isMouseButtonDownInUI = false;
            if (_isMouseButtonDownInUI) return Vector3.zero;

            var screenPos = Input.mousePosition;

            var viewPortPos = Camera.main.ScreenToViewportPoint(screenPos);

            // Example: the screen centre gives viewport x and y of 0.5, hence target 0, 0.
            return viewPortPos * 2.0f - Vector3.one;
        }

        public bool IsActive()
        {
            return true;
        }
    }
}
