// Stand-in of the Unity engine (UnityEngine): the members of Sprite, Material, Shader, Mesh and
// TextAsset, holding what the code sets and reads back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public partial class Sprite
    {
        Sprite() { }

        // pivot is normalised (0..1 of the rect); Sprite.pivot reads it back in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
    }

    public partial class Shader
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        Shader() { }

        // Every name is found: the same Shader object per name.
        public static Shader Find(string name)
        {
            // Any non-null name yields a Shader here, unlike Unity, which gives null for a name
            // that matches no shader.
            if (name == null) return null;
            if (!found.TryGetValue(name, out var shader) || shader == null) found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public partial class Material
    {
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            // Only the name, shader, main texture and colour are copied, whereas Unity's copy
            // constructor takes every property of the source material.
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
            color = source.color;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public partial class Mesh
    {
        Vector3[] verticesValue = new Vector3[0];
        Vector2[][] uvChannels = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Mesh() { }

        public Bounds bounds { get; set; }

        // Arrays are copied in and out, as Unity does.
        public Vector3[] vertices
        {
            get => (Vector3[])verticesValue.Clone();
            set
            {
                value ??= new Vector3[0];
                int needed = 0;
                foreach (var tris in subMeshes) foreach (var i in tris) needed = Math.Max(needed, i + 1);
                // No vertex-count limit is checked here, whereas Unity refuses more than 65535
                // vertices on a mesh with the default 16-bit index format.
                if (value.Length < needed)
                {
                    Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                    return;
                }
                verticesValue = (Vector3[])value.Clone();
            }
        }

        public Vector2[] uv { get => (Vector2[])uvChannels[0].Clone(); set => SetUVs(0, value); }

        // All sub-meshes' triangles one after another; assigning makes one sub-mesh and recalculates bounds.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var tris in subMeshes) all.AddRange(tris);
                return all.ToArray();
            }
            set
            {
                if (!CheckTriangles(value)) return;
                subMeshes = new List<int[]> { (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (!CheckTriangles(triangles)) return;
            subMeshes[submesh] = (int[])triangles.Clone();
            RecalculateBounds();
        }

        public void SetUVs(int channel, List<Vector2> uvs) => SetUVs(channel, uvs?.ToArray());

        void SetUVs(int channel, Vector2[] uvs)
        {
            uvs ??= new Vector2[0];
            if (uvs.Length != 0 && uvs.Length != verticesValue.Length)
            {
                Debug.LogError("Mesh.uv is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return;
            }
            uvChannels[channel] = (Vector2[])uvs.Clone();
        }

        bool CheckTriangles(int[] tris)
        {
            if (tris == null || tris.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (var i in tris)
                if (i < 0 || i >= verticesValue.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            return true;
        }

        public void RecalculateBounds()
        {
            if (verticesValue.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(verticesValue[0], Vector3.zero);
            foreach (var v in verticesValue) b.Encapsulate(v);
            bounds = b;
        }

        internal override Object CloneAsset()
        {
            var copy = (Mesh)base.CloneAsset();
            copy.uvChannels = Array.ConvertAll(uvChannels, c => (Vector2[])c.Clone());
            copy.subMeshes = subMeshes.ConvertAll(t => (int[])t.Clone());
            return copy;
        }
    }

    public partial class TextAsset
    {
        string textValue;
        byte[] bytesValue;

        public TextAsset() : this("") { }
        public TextAsset(string text) { textValue = text ?? ""; }

        // An asset read from a file's bytes (Resources); its text is those bytes decoded as UTF-8 (or by their BOM).
        internal static TextAsset FromBytes(byte[] bytes) => new TextAsset { textValue = null, bytesValue = bytes ?? new byte[0] };

        public string text
        {
            get
            {
                if (textValue != null) return textValue;
                using var reader = new StreamReader(new MemoryStream(bytesValue), Encoding.UTF8, true);
                return textValue = reader.ReadToEnd();
            }
        }

        public byte[] bytes => (byte[])(bytesValue ??= Encoding.UTF8.GetBytes(textValue)).Clone();

        public override string ToString() => text;
    }
}
