// Stand-in of the Spine runtimes (Spine21 ... Spine42), Unity side: SkeletonRenderer and SkeletonAnimation. The
// renderer builds a real mesh (vertices in the object's space, texture coordinates, triangles) from the shown
// attachments, so the MeshRenderer's bounds are the model's bounds; its materials are the atlas pages'.
using System;
using System.Collections.Generic;
using UnityEngine;

#if SPINE21
namespace Spine21
#elif SPINE30
namespace Spine30.Unity
#elif SPINE34
namespace Spine34.Unity
#elif SPINE35
namespace Spine35.Unity
#elif SPINE36
namespace Spine36.Unity
#elif SPINE37
namespace Spine37.Unity
#elif SPINE38
namespace Spine.Unity
#elif SPINE40
namespace Spine40.Unity
#elif SPINE41
namespace Spine41.Unity
#elif SPINE42
namespace Spine42.Unity
#endif
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public Skeleton skeleton;
        public bool valid;
#if SPINE_GE36
        /// <summary>Slots after which the render is split into parts (see SkeletonRenderSeparator).</summary>
        public List<Slot> separatorSlots = new List<Slot>();
#endif
        MeshFilter meshFilter;
        MeshRenderer meshRenderer;
        Mesh mesh;
        // Set by a separator that renders this skeleton in parts.
        internal Action partsUpdate;

        public Skeleton Skeleton
        {
            get
            {
                Build(false, true);
                return skeleton;
            }
        }

#if SPINE_GE36
        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;
#endif

#if SPINE21
        /// <summary>Rebuilds the skeleton (and the animation state) from skeletonDataAsset.</summary>
        public virtual void Reset() => Build(true, false);
#elif SPINE_GE38
        // Builds the skeleton (and the animation state) from skeletonDataAsset; overwrite rebuilds an
        // already valid one.
        public virtual void Initialize(bool overwrite, bool quiet = false) => Build(overwrite, quiet);
#else
        // Builds the skeleton (and the animation state) from skeletonDataAsset; overwrite rebuilds an
        // already valid one.
        public virtual void Initialize(bool overwrite) => Build(overwrite, false);
#endif

        void Awake() => Build(false, true);

        internal void Build(bool overwrite, bool quiet)
        {
            if (valid && !overwrite) return;
            if (skeleton != null) skeleton.Changed -= UpdateMesh;
            skeleton = null;
            valid = false;
            ClearState();
            if (skeletonDataAsset == null)
            {
                if (!quiet) Debug.LogError("Missing SkeletonData asset.");
                return;
            }
            var data = skeletonDataAsset.GetSkeletonData(quiet);
            if (data == null) return;
            valid = true;
            meshFilter = GetComponent<MeshFilter>();
            if (!meshFilter) meshFilter = gameObject.AddComponent<MeshFilter>();
            meshRenderer = GetComponent<MeshRenderer>();
            if (!meshRenderer) meshRenderer = gameObject.AddComponent<MeshRenderer>();
            if (mesh == null) mesh = new Mesh { name = "Skeleton Mesh" };
            skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
            OnBuilt();
            skeleton.Changed += UpdateMesh;
            UpdateMesh();
        }

        internal virtual void ClearState() { }
        internal virtual void OnBuilt() { }

        protected virtual void LateUpdate() => UpdateMesh();

        /// <summary>Rebuilds the mesh from the skeleton's shown attachments, and the parts if it is split.</summary>
        internal void UpdateMesh()
        {
            if (!valid || skeleton == null || meshFilter == null) return;
            skeleton.UpdateWorldTransform();
            var materials = new List<Material>();
            FillMesh(mesh, skeleton.DrawOrder, materials);
            meshFilter.sharedMesh = mesh;
            meshRenderer.sharedMaterials = materials.ToArray();
            partsUpdate?.Invoke();
        }

        // Puts the slots' attachments into the mesh in draw order; materials gets the distinct
        // consecutive page materials they use.
        internal static void FillMesh(Mesh target, IEnumerable<Slot> slots, List<Material> materials)
        {
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            var world = new float[8];
            foreach (var slot in slots)
            {
                int first = vertices.Count;
                AtlasRegion region;
                if (slot.attachment is RegionAttachment quad)
                {
                    quad.ComputeWorld(slot.bone, world, 0, 2);
                    for (int i = 0; i < 8; i += 2)
                    {
                        vertices.Add(new Vector3(world[i], world[i + 1], 0));
                        uvs.Add(new Vector2(quad.uvs[i], quad.uvs[i + 1]));
                    }
                    triangles.AddRange(new[] { first, first + 1, first + 2, first + 2, first + 3, first });
                    region = quad.region;
                }
                else if (slot.attachment is VertexAttachment meshAttachment && meshAttachment.triangles != null && meshAttachment.uvs != null)
                {
                    int length = meshAttachment.worldVerticesLength;
                    if (world.Length < length) world = new float[length];
                    meshAttachment.ComputeWorldVertices(slot, world);
                    for (int i = 0; i + 1 < length; i += 2)
                    {
                        vertices.Add(new Vector3(world[i], world[i + 1], 0));
                        uvs.Add(new Vector2(meshAttachment.uvs[i], meshAttachment.uvs[i + 1]));
                    }
                    foreach (int index in meshAttachment.triangles) triangles.Add(first + index);
                    region = meshAttachment.region;
                }
                else continue;
                if (region?.page?.rendererObject is Material material && (materials.Count == 0 || materials[materials.Count - 1] != material))
                    materials.Add(material);
            }
            target.triangles = new int[0];
            target.vertices = vertices.ToArray();
            target.uv = uvs.ToArray();
            target.triangles = triangles.ToArray();
            target.RecalculateBounds();
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public AnimationState state;
        public bool loop;
        public float timeScale = 1;
        string animationName;

        public AnimationState AnimationState
        {
            get
            {
                Build(false, true);
                return state;
            }
        }

        // The name of the animation on track 0. Setting a different name plays it on track 0 with the
        // current loop setting; setting null or "" clears track 0.
        public string AnimationName
        {
            get
            {
                if (!valid) return animationName;
                var entry = state.GetCurrent(0);
                return entry == null ? null : entry.Animation.Name;
            }
            set
            {
                if (!valid)
                {
                    animationName = value;
                    return;
                }
                var entry = state.GetCurrent(0);
                string current = entry == null ? null : entry.Animation.Name;
                if (string.IsNullOrEmpty(value) ? string.IsNullOrEmpty(current) : current == value && entry.Loop == loop) return;
                animationName = value;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }

#if SPINE_GE38
        public static SkeletonAnimation NewSkeletonAnimationGameObject(SkeletonDataAsset skeletonDataAsset, bool quiet = false)
#else
        public static SkeletonAnimation NewSkeletonAnimationGameObject(SkeletonDataAsset skeletonDataAsset)
#endif
        {
            var animation = new GameObject("New Spine GameObject").AddComponent<SkeletonAnimation>();
            animation.skeletonDataAsset = skeletonDataAsset;
            animation.Build(false, false);
            return animation;
        }

        internal override void ClearState() => state = null;

        internal override void OnBuilt()
        {
            state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
            if (!string.IsNullOrEmpty(animationName) && skeleton.Data.FindAnimation(animationName) != null)
                state.SetAnimation(0, animationName, loop);
        }

        /// <summary>Each frame: advances the animation state by the frame time times timeScale and applies it.</summary>
        protected virtual void Update() => Update(Time.deltaTime);

        public void Update(float deltaTime)
        {
            if (!valid) return;
            state.Update(deltaTime * timeScale);
            state.Apply(skeleton);
        }
    }
}
