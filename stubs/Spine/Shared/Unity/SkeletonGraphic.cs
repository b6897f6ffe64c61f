// Stand-in of the Spine runtimes (Spine42), Unity side: SkeletonGraphic, the skeleton as a UI graphic. It holds
// its settings and builds its skeleton (with initialSkinName) and animation state; nothing is drawn.
#if SPINE42
using UnityEngine;

namespace Spine42.Unity
{
    public class SkeletonGraphic : UnityEngine.UI.Graphic
    {
        public enum LayoutMode { None = 0, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public LayoutMode layoutScaleMode = LayoutMode.None;
        Skeleton skeleton;
        AnimationState state;

        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }
        public AnimationState AnimationState { get { Initialize(false); return state; } }
        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

        public void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite) return;
            skeleton = null;
            state = null;
            if (skeletonDataAsset == null) return;
            var data = skeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && data.FindSkin(initialSkinName) != null) skeleton.SetSkin(initialSkinName);
            state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
        }

        void Start() => Initialize(false);

        void Update()
        {
            if (state == null) return;
            state.Update(Time.deltaTime);
            state.Apply(skeleton);
        }
    }
}
#endif
