// Stand-in of the Spine runtimes (Spine21 ... Spine42): attachments. Region and mesh attachments give their
// setup-pose world vertices and their texture coordinates; the other kinds are kept by name only.
using System;

#if SPINE21
namespace Spine21
#elif SPINE30
namespace Spine30
#elif SPINE34
namespace Spine34
#elif SPINE35
namespace Spine35
#elif SPINE36
namespace Spine36
#elif SPINE37
namespace Spine37
#elif SPINE38
namespace Spine
#elif SPINE40
namespace Spine40
#elif SPINE41
namespace Spine41
#elif SPINE42
namespace Spine42
#endif
{
    public class Attachment
    {
        readonly string name;

        internal Attachment(string name)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name), "name cannot be null.");
        }

        public string Name => name;
        public override string ToString() => name;

        internal virtual Attachment Copy() => (Attachment)MemberwiseClone();
    }

    // A textured quad. Vertices and uvs hold four corners in the order bottom-left, top-left,
    // top-right, bottom-right; uvs are Unity texture coordinates.
    public class RegionAttachment : Attachment
    {
#if SPINE21
        public const int X1 = 0, Y1 = 1, X2 = 2, Y2 = 3, X3 = 4, Y3 = 5, X4 = 6, Y4 = 7;
#endif
        internal float x, y, rotation, scaleX = 1, scaleY = 1, width, height;
        internal float r = 1, g = 1, b = 1, a = 1;
        internal string path;
        internal AtlasRegion region;
        float[] offset = new float[8];
        public float[] uvs = new float[8];

        internal RegionAttachment(string name) : base(name) { }

        internal override Attachment Copy()
        {
            var copy = (RegionAttachment)MemberwiseClone();
            copy.offset = (float[])offset.Clone();
            copy.uvs = (float[])uvs.Clone();
            return copy;
        }

        /// <summary>Places the corners in bone space and takes the region's texture coordinates.</summary>
        internal void Update()
        {
            float regionW = region != null ? region.width : width, regionH = region != null ? region.height : height;
            float origW = region != null ? region.originalWidth : width, origH = region != null ? region.originalHeight : height;
            float offX = region != null ? region.offsetX : 0, offY = region != null ? region.offsetY : 0;
            float sx = origW != 0 ? width / origW * scaleX : 0, sy = origH != 0 ? height / origH * scaleY : 0;
            float left = -width / 2 * scaleX + offX * sx, bottom = -height / 2 * scaleY + offY * sy;
            float right = left + regionW * sx, top = bottom + regionH * sy;
            double rad = rotation * Math.PI / 180;
            float cos = (float)Math.Cos(rad), sin = (float)Math.Sin(rad);
            SetCorner(0, left, bottom, cos, sin);
            SetCorner(2, left, top, cos, sin);
            SetCorner(4, right, top, cos, sin);
            SetCorner(6, right, bottom, cos, sin);
            if (region == null) return;
            float[] st = { 0, 1, 0, 0, 1, 0, 1, 1 };
            for (int i = 0; i < 8; i += 2) region.ImageToUV(st[i], st[i + 1], out uvs[i], out uvs[i + 1]);
        }

        void SetCorner(int i, float px, float py, float cos, float sin)
        {
            offset[i] = px * cos - py * sin + x;
            offset[i + 1] = px * sin + py * cos + y;
        }

        internal void ComputeWorld(Bone bone, float[] worldVertices, int start, int stride)
        {
            for (int i = 0; i < 8; i += 2, start += stride)
                bone.LocalToWorld(offset[i], offset[i + 1], out worldVertices[start], out worldVertices[start + 1]);
        }

#if SPINE_GE40
        /// <summary>Writes the four corners in skeleton space, from index offset, stride floats apart.</summary>
        public void ComputeWorldVertices(Slot slot, float[] worldVertices, int offset, int stride = 2)
            => ComputeWorld(slot.bone, worldVertices, offset, stride);
#elif SPINE_GE36
        /// <summary>Writes the four corners in skeleton space, from index offset, stride floats apart.</summary>
        public void ComputeWorldVertices(Bone bone, float[] worldVertices, int offset, int stride = 2)
            => ComputeWorld(bone, worldVertices, offset, stride);
#else
        /// <summary>Writes the four corners in skeleton space as eight floats.</summary>
        public void ComputeWorldVertices(Bone bone, float[] worldVertices) => ComputeWorld(bone, worldVertices, 0, 2);
#endif
    }

    // Vertices bound to one bone (x, y pairs) or weighted to several (x, y, weight per bone; bones
    // holds each vertex's bone count followed by the bone indices), with uvs and triangles.
    public class VertexAttachment : Attachment
    {
        internal int[] bones;
        public float[] vertices;
        public float[] uvs;
        public int[] triangles;
        internal float[] regionUVs;
        internal int worldVerticesLength;
        internal string path;
        internal AtlasRegion region;
        internal float r = 1, g = 1, b = 1, a = 1;
        internal int hullLength;
        internal float width, height;

        internal VertexAttachment(string name) : base(name) { }

        internal override Attachment Copy()
        {
            var copy = (VertexAttachment)MemberwiseClone();
            copy.uvs = (float[])uvs?.Clone();
            return copy;
        }

        /// <summary>Unity texture coordinates of the vertices, from their place in the region.</summary>
        internal void UpdateUVs()
        {
            if (regionUVs == null) return;
            uvs = new float[regionUVs.Length];
            for (int i = 0; i + 1 < regionUVs.Length; i += 2)
            {
                if (region == null) { uvs[i] = regionUVs[i]; uvs[i + 1] = 1 - regionUVs[i + 1]; continue; }
                region.ImageToUV(regionUVs[i], regionUVs[i + 1], out uvs[i], out uvs[i + 1]);
            }
        }

        /// <summary>Writes the vertices in skeleton space as x, y pairs (worldVerticesLength floats).</summary>
        public void ComputeWorldVertices(Slot slot, float[] worldVertices)
        {
            if (bones == null)
            {
                for (int i = 0; i + 1 < worldVerticesLength; i += 2)
                    slot.bone.LocalToWorld(vertices[i], vertices[i + 1], out worldVertices[i], out worldVertices[i + 1]);
                return;
            }
            var skeletonBones = slot.skeleton.boneList;
            int v = 0, f = 0;
            for (int w = 0; w + 1 < worldVerticesLength; w += 2)
            {
                float wx = 0, wy = 0;
                int count = bones[v++];
                for (int end = v + count; v < end; v++, f += 3)
                {
                    skeletonBones[bones[v]].LocalToWorld(vertices[f], vertices[f + 1], out float bx, out float by);
                    wx += bx * vertices[f + 2];
                    wy += by * vertices[f + 2];
                }
                worldVertices[w] = wx;
                worldVertices[w + 1] = wy;
            }
        }
    }

    public class MeshAttachment : VertexAttachment
    {
        internal MeshAttachment(string name) : base(name) { }
    }

#if SPINE21
    /// <summary>The 2.1 mesh whose vertices are weighted to several bones.</summary>
    public class SkinnedMeshAttachment : VertexAttachment
    {
        internal SkinnedMeshAttachment(string name) : base(name) { }
    }
#endif
}
