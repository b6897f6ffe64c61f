// Stand-in of the Spine runtimes (Spine21 ... Spine42): the skeleton instance (bones in their setup-pose
// world transform, slots with their attachments, the skin).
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
    public class Skeleton
    {
        readonly SkeletonData data;
        internal readonly List<Bone> boneList = new List<Bone>();
        internal readonly List<Slot> slotList = new List<Slot>();
        Skin skin;
        internal float time;
        // Raised when the shown attachments may have changed (skin, setup pose), so renderers rebuild.
        internal event Action Changed;

#if SPINE21
        public List<Slot> Slots { get; } = new List<Slot>();
        public List<Slot> DrawOrder { get; } = new List<Slot>();
#else
        public ExposedList<Slot> Slots { get; } = new ExposedList<Slot>();
        public ExposedList<Slot> DrawOrder { get; } = new ExposedList<Slot>();
#endif

        public Skeleton(SkeletonData data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data), "data cannot be null.");
            foreach (var boneData in data.bones)
                boneList.Add(new Bone(boneData, boneData.parent == null ? null : boneList[boneData.parent.index]));
            foreach (var slotData in data.slots)
            {
                var slot = new Slot(slotData, this, boneList[slotData.boneData.index]);
                slotList.Add(slot);
                Slots.Add(slot);
                DrawOrder.Add(slot);
            }
            UpdateWorldTransform();
        }

        public SkeletonData Data => data;

#if SPINE42
        public Skin Skin { get => skin; set => SetSkin(value); }
#else
        public Skin Skin => skin;
#endif

        public Slot FindSlot(string slotName)
        {
            if (slotName == null) throw new ArgumentNullException(nameof(slotName), "slotName cannot be null.");
            foreach (var slot in slotList)
                if (slot.Data.Name == slotName) return slot;
            return null;
        }

        internal Bone FindBone(string boneName)
        {
            foreach (var bone in boneList)
                if (bone.data.name == boneName) return bone;
            return null;
        }

        /// <summary>Sets the skin by name; throws when the skeleton data has no skin of that name.</summary>
        public void SetSkin(string skinName)
        {
            var found = data.FindSkin(skinName);
            if (found == null) throw new ArgumentException("Skin not found: " + skinName, nameof(skinName));
            SetSkin(found);
        }

        // Shows the new skin's attachments where the old skin's were shown under the same name; with
        // no old skin, the new skin's attachments named by the slots' setup pose.
        public void SetSkin(Skin newSkin)
        {
            if (newSkin == skin) return;
            if (newSkin != null)
            {
                if (skin != null) newSkin.AttachAll(this, skin);
                else
                    foreach (var slot in slotList)
                    {
                        string name = slot.Data.attachmentName;
                        if (name == null) continue;
                        var attachment = newSkin.GetAttachment(slot.Data.index, name);
                        if (attachment != null) slot.attachment = attachment;
                    }
            }
            skin = newSkin;
            Changed?.Invoke();
        }

        /// <summary>The attachment of the current skin, else of the default skin.</summary>
        internal Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            if (attachmentName == null) return null;
            var attachment = skin?.GetAttachment(slotIndex, attachmentName);
            return attachment ?? data.defaultSkin?.GetAttachment(slotIndex, attachmentName);
        }

        public void SetSlotsToSetupPose()
        {
            DrawOrder.Clear();
            foreach (var slot in slotList)
            {
                DrawOrder.Add(slot);
                slot.SetToSetupPose();
            }
            Changed?.Invoke();
        }

        internal void SetToSetupPose() => SetSlotsToSetupPose();

        public void Update(float delta) => time += delta;

        /// <summary>Computes every bone's world transform from its setup pose and its parent's.</summary>
        public void UpdateWorldTransform()
        {
            foreach (var bone in boneList) bone.UpdateWorldTransform();
        }
    }

    public class Bone
    {
        internal readonly BoneData data;
        internal readonly Bone parent;
        float a = 1, b, c, d = 1, worldX, worldY;

        internal Bone(BoneData data, Bone parent)
        {
            this.data = data;
            this.parent = parent;
        }

        public float A => a;
        public float B => b;
        public float C => c;
        public float D => d;
        public float WorldX => worldX;
        public float WorldY => worldY;

        internal void UpdateWorldTransform()
        {
            const float toRad = (float)(Math.PI / 180);
            float rotX = (data.rotation + data.shearX) * toRad, rotY = (data.rotation + 90 + data.shearY) * toRad;
            float la = (float)Math.Cos(rotX) * data.scaleX, lb = (float)Math.Cos(rotY) * data.scaleY;
            float lc = (float)Math.Sin(rotX) * data.scaleX, ld = (float)Math.Sin(rotY) * data.scaleY;
            if (parent == null)
            {
                a = la; b = lb; c = lc; d = ld;
                worldX = data.x; worldY = data.y;
                return;
            }
            worldX = parent.a * data.x + parent.b * data.y + parent.worldX;
            worldY = parent.c * data.x + parent.d * data.y + parent.worldY;
            a = parent.a * la + parent.b * lc;
            b = parent.a * lb + parent.b * ld;
            c = parent.c * la + parent.d * lc;
            d = parent.c * lb + parent.d * ld;
        }

        /// <summary>A point of the bone's local space in skeleton space.</summary>
        internal void LocalToWorld(float x, float y, out float wx, out float wy)
        {
            wx = a * x + b * y + worldX;
            wy = c * x + d * y + worldY;
        }

        public override string ToString() => data.name;
    }

    public class Slot
    {
        readonly SlotData data;
        internal readonly Skeleton skeleton;
        public Bone bone;
        public Attachment attachment;

        internal Slot(SlotData data, Skeleton skeleton, Bone bone)
        {
            this.data = data;
            this.skeleton = skeleton;
            this.bone = bone;
            SetToSetupPose();
        }

        public SlotData Data => data;
        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }
        public float A { get; set; }

        internal void SetToSetupPose()
        {
            R = data.r; G = data.g; B = data.b; A = data.a;
            attachment = skeleton.GetAttachment(data.index, data.attachmentName);
        }

        public override string ToString() => data.name;
    }
}
