/*
 * Pans and zooms an orthographic camera on the same GameObject with the mouse. Each frame the
 * scroll wheel changes orthographicSize, clamped to 0.1–100. A left-button drag that is not over
 * UI moves the camera. The UI test goes through the GraphicRaycaster of the GameObject named
 * "Canvas".
 */
using UnityEngine;
using UnityEngine.UI; 
public class CameraControl : MonoBehaviour
{
    private Camera cam;
    private bool ondrag;
    private Vector3 worldBeginDragPos;
    private Vector3 camBeginDragPos;
    private GraphicRaycaster caster;

    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();
        // Needs a GameObject named exactly "Canvas" that has a GraphicRaycaster.
        caster = GameObject.Find("Canvas").GetComponent<GraphicRaycaster>();
    }

    // Update is called once per frame
    void Update()
    {
        float scrollDelta = Input.GetAxis("Mouse ScrollWheel");
        // Scrolling forward gives a positive delta, which shrinks the size and zooms in.
        cam.orthographicSize -= scrollDelta;
        cam.orthographicSize = Mathf.Clamp(cam.orthographicSize, 0.1f, 100f);

        if(!Utils.IsOnUI(caster, Input.mousePosition))
        {
            if (Input.GetMouseButtonDown(0))
            {
                ondrag = true;
                worldBeginDragPos = cam.ScreenToWorldPoint(Input.mousePosition);
                camBeginDragPos = transform.position;
            }
            else
            if (Input.GetMouseButtonUp(0))
            {

                ondrag = false;
            }
            if (Input.GetMouseButton(0) && ondrag)
            {
                // Compares the world point now under the cursor with the point grabbed at press.
                // Moving the camera by the difference brings the grabbed point back under the
                // cursor.
                Vector3 change = cam.ScreenToWorldPoint(Input.mousePosition) - worldBeginDragPos;
                transform.position = transform.position - change;
            }
        }
    }
}
