// Stand-in of the Spine runtimes (Spine21 ... Spine42): the skeleton data read from a skeleton file
// (bones, slots, skins, animations).
using System;
using System.Collections.Generic;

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
    public class SkeletonData
    {
        internal readonly List<BoneData> bones = new List<BoneData>();
        internal readonly List<SlotData> slots = new List<SlotData>();
        internal readonly List<Skin> skinList = new List<Skin>();
        internal readonly List<Animation> animationList = new List<Animation>();
        internal Skin defaultSkin;
        internal string version, hash;

#if SPINE21
        /// <summary>The animations, and the names of the animations and of the skins, in file order.</summary>
        public List<Animation> animations => animationList;
        public List<string> anims = new List<string>();
        public List<string> skins2 = new List<string>();
#else
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
        public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();
#endif

        internal void AddSkin(Skin skin)
        {
            skinList.Add(skin);
#if SPINE21
            skins2.Add(skin.Name);
#else
            Skins.Add(skin);
#endif
            if (skin.Name == "default") defaultSkin = skin;
        }

        internal void AddAnimation(Animation animation)
        {
            animationList.Add(animation);
#if SPINE21
            anims.Add(animation.Name);
#else
            Animations.Add(animation);
#endif
        }

        public Skin FindSkin(string skinName)
        {
            foreach (var skin in skinList)
                if (skin.Name == skinName) return skin;
            return null;
        }

        public Animation FindAnimation(string animationName)
        {
            foreach (var animation in animationList)
                if (animation.Name == animationName) return animation;
            return null;
        }

        internal BoneData FindBone(string boneName)
        {
            foreach (var bone in bones)
                if (bone.name == boneName) return bone;
            return null;
        }

        internal SlotData FindSlot(string slotName)
        {
            foreach (var slot in slots)
                if (slot.Name == slotName) return slot;
            return null;
        }
    }

    sealed class BoneData
    {
        internal int index;
        internal string name;
        internal BoneData parent;
        internal float length, x, y, rotation, scaleX = 1, scaleY = 1, shearX, shearY;
    }

    public class SlotData
    {
#if SPINE21
        public string name;
#else
        internal string name;
#endif
        internal int index;
        internal BoneData boneData;
        internal float r = 1, g = 1, b = 1, a = 1;
        internal string attachmentName;

        public string Name => name;
        public override string ToString() => name;
    }

    /// <summary>A named set of attachments, each stored under its slot and its name in the skin.</summary>
    public class Skin
    {
        readonly string name;
        internal readonly Dictionary<(int slot, string name), Attachment> attachments = new Dictionary<(int, string), Attachment>();

        public Skin(string name)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name), "name cannot be null.");
        }

        public string Name => name;

        internal void SetAttachment(int slotIndex, string attachmentName, Attachment attachment)
        {
            if (attachment == null) throw new ArgumentNullException(nameof(attachment), "attachment cannot be null.");
            attachments[(slotIndex, attachmentName)] = attachment;
        }

        internal Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            attachments.TryGetValue((slotIndex, attachmentName), out var found);
            return found;
        }

#if SPINE_GE38
        /// <summary>Adds all attachments of the other skin, replacing those stored under the same slot and name.</summary>
        public void AddSkin(Skin skin)
        {
            if (skin == null) throw new ArgumentNullException(nameof(skin), "skin cannot be null.");
            foreach (var entry in skin.attachments) attachments[entry.Key] = entry.Value;
        }
#endif

#if SPINE42
        public void Clear() => attachments.Clear();
#endif

        // Puts this skin's attachments on the slots that show an attachment of the old skin under the same name.
        internal void AttachAll(Skeleton skeleton, Skin oldSkin)
        {
            foreach (var entry in oldSkin.attachments)
            {
                var slot = skeleton.slotList[entry.Key.slot];
                if (slot.attachment != entry.Value) continue;
                var attachment = GetAttachment(entry.Key.slot, entry.Key.name);
                if (attachment != null) slot.attachment = attachment;
            }
        }

        public override string ToString() => name;
    }

    public class Animation
    {
        readonly string name;
        readonly float duration;

        internal Animation(string name, float duration)
        {
            this.name = name;
            this.duration = duration;
        }

        public string Name => name;
        /// <summary>Seconds: the time of the last key of any of the animation's timelines.</summary>
        public float Duration => duration;
        public override string ToString() => name;
    }
}
