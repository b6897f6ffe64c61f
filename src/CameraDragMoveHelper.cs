using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CameraDragMoveHelper : MonoBehaviour
{


    // Variables to store the drag start position and the initial camera position
    private Vector3 dragOrigin;
    private Vector3 originPosition;

    // Boolean to track if the user is currently dragging
    private bool dragging = false;

    // Reference to the main camera
    private Camera mainCamera;
    private GraphicRaycaster graphicRaycaster;
    private EventSystem eventSystem;
    void Update()
    {
        // While left Ctrl or Shift is held, dragging is not reset, so a drag resumes if the key is
        // let go with the button still down.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftShift))
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            if (GetOverUI()) { return; }
            dragging = true;
            dragOrigin = Input.mousePosition;
            // Each frame offsets from this press-time position rather than adding up deltas.
            originPosition = transform.position;

        }
        else if (Input.GetMouseButton(0) && dragging)
        {
            // Calculate the distance the mouse has moved
            Vector3 difference = Camera.main.ScreenToViewportPoint(Input.mousePosition - dragOrigin);

            // Move the camera by the difference, scaled appropriately
            transform.position = originPosition - new Vector3(difference.x * 2 * Camera.main.orthographicSize * Screen.width / Screen.height, difference.y * 2 * Camera.main.orthographicSize, 0);
        }
        else
        {
            // Stop dragging when the mouse button is released
            dragging = false;
        }

    }
    private void Start()
    {
        mainCamera = Camera.main;
        graphicRaycaster = UnityEngine.Object.FindObjectOfType<GraphicRaycaster>();
        eventSystem = UnityEngine.Object.FindObjectOfType<EventSystem>();
    }

    public bool GetOverUI()
    {
        // Only checks on the press frame and returns false otherwise.
        if (Input.GetMouseButtonDown(0))
        {
            // Cast a ray to see if we hit UI or any other collider
            PointerEventData pointerEventData = new PointerEventData(eventSystem)
            {
                position = Input.mousePosition
            };

            List<RaycastResult> raycastResults = new List<RaycastResult>();
            graphicRaycaster.Raycast(pointerEventData, raycastResults);

            if (raycastResults.Count > 0)
            {
                // UI element was hit
                return true;
            }
            else
            {
                Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out RaycastHit hit))
                {
                    GameObject hitObject = hit.collider.gameObject;
                    // 3D colliders on the "UI" layer also block a drag.
                    if (hitObject.layer == LayerMask.NameToLayer("UI"))
                        return true;
                }

                //UI element was not hit
            }
        }
        return false;
    }
}
