// Stand-in of the Spine runtimes (Spine36 ... Spine42), Unity side: SkeletonRenderSeparator and
// SkeletonPartsRenderer. The skeleton's draw order is cut before each separator slot; each piece is drawn by a
// part object (a child with its own MeshRenderer and MeshFilter) while the skeleton's own renderer is off.
#if SPINE_GE36
using System.Collections.Generic;
using UnityEngine;

#if SPINE36
namespace Spine36.Unity.Modules
#elif SPINE37
namespace Spine37.Unity.Modules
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
    public class SkeletonRenderSeparator : MonoBehaviour
    {
        public const int DefaultSortingOrderIncrement = 5;
        SkeletonRenderer skeletonRenderer;
        public List<SkeletonPartsRenderer> partsRenderers = new List<SkeletonPartsRenderer>();

        public SkeletonRenderer SkeletonRenderer => skeletonRenderer;

        // Adds a separator to the skeleton's object with one part per separator slot plus one (when
        // addMinimumPartsRenderers) and extraPartsRenderers more, each a child object.
        public static SkeletonRenderSeparator AddToSkeletonRenderer(SkeletonRenderer skeletonRenderer, int sortingLayerID = 0,
            int extraPartsRenderers = 0, int sortingOrderIncrement = DefaultSortingOrderIncrement, int baseSortingOrder = 0,
            bool addMinimumPartsRenderers = true)
        {
            if (skeletonRenderer == null) throw new System.ArgumentNullException(nameof(skeletonRenderer));
            skeletonRenderer.Build(false, true);
            var separator = skeletonRenderer.gameObject.AddComponent<SkeletonRenderSeparator>();
            separator.skeletonRenderer = skeletonRenderer;
            int count = extraPartsRenderers + (addMinimumPartsRenderers ? skeletonRenderer.separatorSlots.Count + 1 : 0);
            for (int i = 0; i < count; i++)
                separator.partsRenderers.Add(SkeletonPartsRenderer.NewPartsRendererGameObject(
                    skeletonRenderer.transform, i.ToString(), baseSortingOrder + i * sortingOrderIncrement));
            separator.Attach();
            return separator;
        }

        void OnEnable() => Attach();

        void OnDisable() => Detach();

        void OnDestroy() => Detach();

        void Attach()
        {
            if (skeletonRenderer == null) return;
            skeletonRenderer.partsUpdate = UpdateParts;
            var main = skeletonRenderer.GetComponent<MeshRenderer>();
            if (main) main.enabled = false;
            UpdateParts();
        }

        void Detach()
        {
            if (skeletonRenderer == null || skeletonRenderer.partsUpdate != (System.Action)UpdateParts) return;
            skeletonRenderer.partsUpdate = null;
            var main = skeletonRenderer.GetComponent<MeshRenderer>();
            if (main) main.enabled = true;
        }

        /// <summary>Part k draws the slots from separator k-1 up to the one before separator k, in draw order:
        /// a separator slot starts a new part, as the callers name part i after separator i-1.</summary>
        internal void UpdateParts()
        {
            var skeleton = skeletonRenderer.skeleton;
            if (skeleton == null || partsRenderers.Count == 0) return;
            var pieces = new List<List<Slot>> { new List<Slot>() };
            foreach (var slot in skeleton.DrawOrder)
            {
                if (skeletonRenderer.separatorSlots.Contains(slot) && pieces.Count < partsRenderers.Count) pieces.Add(new List<Slot>());
                pieces[pieces.Count - 1].Add(slot);
            }
            for (int i = 0; i < partsRenderers.Count; i++)
                if (partsRenderers[i]) partsRenderers[i].Render(i < pieces.Count ? pieces[i] : new List<Slot>());
        }
    }

    public class SkeletonPartsRenderer : MonoBehaviour
    {
        MeshFilter meshFilter;
        MeshRenderer meshRenderer;
        Mesh mesh;

        public MeshRenderer MeshRenderer => meshRenderer;
        public MeshFilter MeshFilter => meshFilter;

        /// <summary>A child object of parent, at its origin, named "{name} Renderer".</summary>
        public static SkeletonPartsRenderer NewPartsRendererGameObject(Transform parent, string name, int sortingOrder = 0)
        {
            var go = new GameObject(name + " Renderer", typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(parent, false);
            var part = go.AddComponent<SkeletonPartsRenderer>();
            part.meshFilter = go.GetComponent<MeshFilter>();
            part.meshRenderer = go.GetComponent<MeshRenderer>();
            part.meshRenderer.sortingOrder = sortingOrder;
            part.mesh = new Mesh { name = go.name };
            return part;
        }

        internal void Render(List<Slot> slots)
        {
            var materials = new List<Material>();
            SkeletonRenderer.FillMesh(mesh, slots, materials);
            meshFilter.sharedMesh = mesh;
            meshRenderer.sharedMaterials = materials.ToArray();
        }
    }
}
#endif
