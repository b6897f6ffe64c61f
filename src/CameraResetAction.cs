/*
 * Saves the main camera's local position, scale, rotation and orthographic size once at start-up,
 * and Perform writes them back to restore that view.
 */
using UnityEngine;

public class CameraResetAction : MonoBehaviour
{
    public Vector3 position;
    public Vector3 scale;
    public Quaternion rotation;

    public float orthographicSize;

    public static CameraResetAction Instance;

    /// <summary>
    /// Instance holds whichever copy awoke last, so a second copy in the scene replaces the first.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        var target = Camera.main.transform;
        position = target.localPosition;
        scale = target.localScale;
        rotation = target.localRotation;

        orthographicSize = Camera.main.orthographicSize;
    }
    public void Perform()
    {
        var target = Camera.main.transform;

        target.localPosition = position;
        target.localScale = scale;
        target.localRotation = rotation;

        Camera.main.orthographicSize = orthographicSize;
    }
}
