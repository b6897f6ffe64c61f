// Stand-in of the Unity engine (UnityEngine): MeshFilter, Renderer / MeshRenderer / LineRenderer
// (values held, instance copies of meshes and materials as Unity makes them, world bounds), Gizmos
// (no drawing) and the render-pipeline settings.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        Mesh instance;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        // The first read copies the shared mesh into this filter's own instance (or makes an empty one).
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Mesh = instance = new Mesh();
                else if (!ReferenceEquals(m_Mesh, instance))
                {
                    instance = (Mesh)m_Mesh.CloneAsset();
                    instance.name = m_Mesh.name + " Instance";
                    m_Mesh = instance;
                }
                return m_Mesh;
            }
            set => m_Mesh = instance = value;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials;
        [SerializeField] ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] int m_SortingOrder;
        readonly HashSet<Material> instances = new HashSet<Material>();

        // A component's own switch: no script messages.
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public ShadowCastingMode shadowCastingMode { get => m_CastShadows; set => m_CastShadows = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        public Material sharedMaterial
        {
            get => m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }
        public Material[] sharedMaterials
        {
            get => m_Materials == null ? new Material[0] : (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // Reading material(s) replaces each shared material with this renderer's own copy, once.
        public Material material
        {
            get => m_Materials != null && m_Materials.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get
            {
                if (m_Materials == null) return new Material[0];
                for (int i = 0; i < m_Materials.Length; i++) Own(i);
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }

        Material Own(int i)
        {
            var m = m_Materials[i];
            if (m == null || instances.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            instances.Add(copy);
            return m_Materials[i] = copy;
        }

        // World-space box around the MeshFilter's mesh bounds (its 8 corners through the transform).
        public Bounds bounds
        {
            get
            {
                if (gameObject == null) return default;
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                // A renderer without a MeshFilter mesh, such as a LineRenderer, gets a zero-size
                // box at its position in this stub, unlike Unity, where a LineRenderer's bounds
                // enclose its line points.
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var local = mesh.bounds;
                var m = transform.localToWorldMatrix;
                Vector3 lo = local.min, hi = local.max;
                var world = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    world.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z)));
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        [SerializeField] float m_StartWidth = 1f, m_EndWidth = 1f;
        [SerializeField] Color m_StartColor = Color.white, m_EndColor = Color.white;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_UseWorldSpace = true;

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        // Sets the first positionCount positions; positionCount stays.
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }
        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        public Color endColor { get => m_EndColor; set => m_EndColor = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }
    }

    // Nothing is drawn.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class QualitySettings
    {
        public static RenderPipelineAsset renderPipeline { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public class RenderPipelineAsset : Object { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    // Named by a `using` only.
    public enum GraphicsFormat { None = 0 }
}
