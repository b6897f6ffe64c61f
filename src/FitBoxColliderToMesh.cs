/*
 * Keeps a BoxCollider2D matched to the object's mesh. Start and LateUpdate both call Fit, which
 * takes local bounds from the MeshFilter's shared mesh or, failing that, from the MeshRenderer's
 * world bounds mapped back into local space. Fit then sets the collider's offset and scaled size,
 * and DrawBox outlines the collider on a LineRenderer when one is attached.
 */
using UnityEngine;

/// <summary>Fits a BoxCollider2D to the mesh bounds times scaleFactor; draws it with the LineRenderer.</summary>
[RequireComponent(typeof(BoxCollider2D))]
public class FitBoxColliderToMesh : MonoBehaviour
{
    public bool showBoxBounds = true;
    public float width = 0.05f;
    public float scaleFactor = 1;

    private Color lineColor = Color.green;
    private BoxCollider2D boxCollider;

    /// <summary>
    /// Colour and width take effect at the next DrawBox; nothing is redrawn here.
    /// </summary>
    public void Init(Color color, float width)
    {
        lineColor = color;
        this.width = width;
    }

    void Start()
    {
        Fit();
    }

    // After the frame's animation has rebuilt the mesh.
    void LateUpdate()
    {
        Fit();
    }

    void Fit()
    {
        if (boxCollider == null) boxCollider = GetComponent<BoxCollider2D>();
        // With no collider or no bounds source, the collider and the line keep their last values.
        if (boxCollider == null || !GetLocalMeshBounds(out Bounds local)) return;

        boxCollider.offset = new Vector2(local.center.x, local.center.y);
        // Only the size is scaled; the offset stays at the mesh centre and depth is dropped. For
        // example, bounds of 2x4 with scaleFactor 1.5 give a 3x6 box around the same centre.
        boxCollider.size = new Vector2(local.size.x, local.size.y) * scaleFactor;
        DrawBox();
    }

    // In the object's own space: the MeshFilter's mesh bounds, else the renderer's world bounds.
    bool GetLocalMeshBounds(out Bounds local)
    {
        var meshFilter = GetComponent<MeshFilter>();
        if (meshFilter != null && meshFilter.sharedMesh != null)
        {
            local = meshFilter.sharedMesh.bounds;
            return true;
        }

        var meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            Bounds world = meshRenderer.bounds;
            // The box starts at the mapped min corner and grows to include the mapped max, so min
            // stays below max even when the transform flips an axis.
            local = new Bounds(transform.InverseTransformPoint(world.min), Vector3.zero);
            local.Encapsulate(transform.InverseTransformPoint(world.max));
            return true;
        }

        local = default;
        return false;
    }

    void DrawBox()
    {
        var line = GetComponent<LineRenderer>();
        if (line == null) return;
        if (!showBoxBounds)
        {
            // Hiding clears the points rather than disabling the renderer.
            line.positionCount = 0;
            return;
        }

        Vector2 c = boxCollider.offset;
        Vector2 half = boxCollider.size * 0.5f;
        line.useWorldSpace = true;
        // With loop set, the line closes its fourth side, so four corners suffice.
        line.loop = true;
        line.startWidth = line.endWidth = width;
        line.startColor = line.endColor = lineColor;
        line.positionCount = 4;
        // The corners run bottom-left, top-left, top-right, bottom-right in local space, then are
        // mapped to world space because useWorldSpace is set.
        line.SetPosition(0, transform.TransformPoint(new Vector3(c.x - half.x, c.y - half.y)));
        line.SetPosition(1, transform.TransformPoint(new Vector3(c.x - half.x, c.y + half.y)));
        line.SetPosition(2, transform.TransformPoint(new Vector3(c.x + half.x, c.y + half.y)));
        line.SetPosition(3, transform.TransformPoint(new Vector3(c.x + half.x, c.y - half.y)));
    }
}
