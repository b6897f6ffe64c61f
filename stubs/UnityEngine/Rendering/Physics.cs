// Stand-in of the Unity engine (UnityEngine): 2D box colliders with ray hit tests against them,
// 3D raycasts (there are no 3D colliders: nothing is hit), and layer names from the project's
// TagManager.asset.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;

        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
        public virtual Bounds bounds => default;

        // Distance along the ray to where it enters the shape (0 when it starts inside), or null.
        internal virtual float? Hit(Vector2 origin, Vector2 direction, float distance) => null;
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Vector2 size { get => m_Size; set => m_Size = value; }

        // The world box around the collider's rectangle placed by the transform.
        public override Bounds bounds
        {
            get
            {
                var m = transform.localToWorldMatrix;
                Vector2 lo = offset - size * 0.5f, hi = offset + size * 0.5f;
                var b = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
                b.Encapsulate(m.MultiplyPoint3x4(new Vector3(hi.x, lo.y)));
                b.Encapsulate(m.MultiplyPoint3x4(new Vector3(lo.x, hi.y)));
                b.Encapsulate(m.MultiplyPoint3x4(hi));
                var c = b.center; c.z = transform.position.z; b.center = c;
                var e = b.extents; e.z = 0f; b.extents = e;
                return b;
            }
        }

        // The ray is taken into the box's own plane (the transform's x/y) and clipped against the rectangle.
        internal override float? Hit(Vector2 origin, Vector2 direction, float distance)
        {
            var m = transform.localToWorldMatrix;
            float a = m.m00, b = m.m01, c = m.m10, d = m.m11, det = a * d - b * c;
            if (Mathf.Approximately(det, 0f)) return null;
            Vector2 Local(Vector2 v) => new Vector2((d * v.x - b * v.y) / det, (a * v.y - c * v.x) / det);
            Vector2 o = Local(origin - new Vector2(m.m03, m.m13)), dir = Local(direction);
            Vector2 lo = offset - size * 0.5f, hi = offset + size * 0.5f;
            float tMin = 0f, tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                if (Mathf.Approximately(dir[axis], 0f))
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis]) return null;
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / dir[axis], t2 = (hi[axis] - o[axis]) / dir[axis];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return null;
            }
            // dir is the world direction (unit length) seen in local units, so tMin is a world distance.
            return tMin <= distance ? tMin : (float?)null;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => Raycast(origin, direction, distance, DefaultRaycastLayers);

        // The nearest enabled collider of an active object on a layer of the mask; a zero direction tests the origin point.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var dir = direction.normalized;
            var best = new RaycastHit2D();
            foreach (var collider in Engine.AllComponents(false).OfType<Collider2D>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                var t = collider.Hit(origin, dir, distance);
                if (t == null || (best.collider != null && t.Value >= best.distance)) continue;
                best = new RaycastHit2D { collider = collider, distance = t.Value, point = origin + dir * t.Value };
            }
            return best;
        }
    }

    public class Collider : Component { }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        // The program has no 3D colliders, so a ray hits nothing.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            return false;
        }
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        static string[] names;

        // The 32 layer names of ProjectSettings/TagManager.asset beside the program, else Unity's built-in ones.
        static string[] Names()
        {
            if (names != null) return names;
            var list = new string[32];
            for (int i = 0; i < 32; i++) list[i] = "";
            var path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset");
            if (File.Exists(path))
            {
                bool inLayers = false;
                int index = 0;
                foreach (var raw in File.ReadAllLines(path))
                {
                    var line = raw.Trim();
                    if (!inLayers) { inLayers = line == "layers:"; continue; }
                    if (!line.StartsWith("-") || index >= 32) break;
                    list[index++] = line.Substring(1).Trim().Trim('\'', '"');
                }
            }
            else
            {
                list[0] = "Default"; list[1] = "TransparentFX"; list[2] = "Ignore Raycast"; list[4] = "Water"; list[5] = "UI";
            }
            return names = list;
        }

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names(), layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names()[layer] : "";
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames ?? new string[0])
            {
                int layer = NameToLayer(n);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
