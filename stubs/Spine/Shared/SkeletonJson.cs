// Stand-in of the Spine runtimes (Spine21 ... Spine42): reading a JSON skeleton (bones, slots, skins with their
// attachments, animation durations) and the header of a binary skeleton.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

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
    /// <summary>Reads skeleton JSON of any of the runtime versions; region paths are looked up in the atlases.</summary>
    sealed class SkeletonJson
    {
        readonly IList<Atlas> atlases;
        readonly float scale;
        readonly List<(MeshAttachment mesh, string skin, int slot, string parent)> linkedMeshes = new List<(MeshAttachment, string, int, string)>();

        public SkeletonJson(IList<Atlas> atlases, float scale)
        {
            this.atlases = atlases ?? new Atlas[0];
            this.scale = scale;
        }

        public SkeletonData ReadSkeletonData(TextReader reader)
        {
            var root = Json.Deserialize(reader) as Dictionary<string, object>;
            if (root == null) throw new InvalidDataException("Invalid skeleton JSON: the root is not an object.");
            var data = new SkeletonData();

            if (root.TryGetValue("skeleton", out var header) && header is Dictionary<string, object> skeletonMap)
            {
                data.hash = GetString(skeletonMap, "hash", null);
                data.version = GetString(skeletonMap, "spine", null);
            }

            foreach (Dictionary<string, object> boneMap in GetList(root, "bones"))
            {
                var bone = new BoneData { index = data.bones.Count, name = GetString(boneMap, "name", null) };
                string parentName = GetString(boneMap, "parent", null);
                if (parentName != null)
                {
                    bone.parent = data.FindBone(parentName);
                    if (bone.parent == null) throw new InvalidDataException("Parent bone not found: " + parentName);
                }
                bone.length = GetFloat(boneMap, "length", 0) * scale;
                bone.x = GetFloat(boneMap, "x", 0) * scale;
                bone.y = GetFloat(boneMap, "y", 0) * scale;
                bone.rotation = GetFloat(boneMap, "rotation", 0);
                bone.scaleX = GetFloat(boneMap, "scaleX", 1);
                bone.scaleY = GetFloat(boneMap, "scaleY", 1);
                bone.shearX = GetFloat(boneMap, "shearX", 0);
                bone.shearY = GetFloat(boneMap, "shearY", 0);
                data.bones.Add(bone);
            }

            foreach (Dictionary<string, object> slotMap in GetList(root, "slots"))
            {
                string boneName = GetString(slotMap, "bone", null);
                var boneData = data.FindBone(boneName);
                if (boneData == null) throw new InvalidDataException("Slot bone not found: " + boneName);
                var slot = new SlotData
                {
                    index = data.slots.Count,
                    name = GetString(slotMap, "name", null),
                    boneData = boneData,
                    attachmentName = GetString(slotMap, "attachment", null),
                };
                ReadColor(slotMap, out slot.r, out slot.g, out slot.b, out slot.a);
                data.slots.Add(slot);
            }

            // 2.1 to 3.7: {"skinName": {slot: {attachment: {...}}}}; 3.8 and later: [{"name": ..., "attachments": {...}}].
            if (root.TryGetValue("skins", out var skins))
            {
                if (skins is Dictionary<string, object> skinsByName)
                    foreach (var entry in skinsByName) ReadSkin(data, entry.Key, entry.Value as Dictionary<string, object>);
                else if (skins is List<object> skinList)
                    foreach (Dictionary<string, object> skinMap in skinList)
                        ReadSkin(data, GetString(skinMap, "name", null), skinMap.TryGetValue("attachments", out var a) ? a as Dictionary<string, object> : null);
            }

            foreach (var (mesh, skinName, slotIndex, parentName) in linkedMeshes)
            {
                var skin = skinName == null ? data.defaultSkin : data.FindSkin(skinName);
                if (skin == null) throw new InvalidDataException("Skin not found: " + skinName);
                if (!(skin.GetAttachment(slotIndex, parentName) is VertexAttachment parent))
                    throw new InvalidDataException("Parent mesh not found: " + parentName);
                mesh.bones = parent.bones;
                mesh.vertices = parent.vertices;
                mesh.worldVerticesLength = parent.worldVerticesLength;
                mesh.regionUVs = parent.regionUVs;
                mesh.triangles = parent.triangles;
                mesh.hullLength = parent.hullLength;
                mesh.UpdateUVs();
            }
            linkedMeshes.Clear();

            if (root.TryGetValue("animations", out var animations) && animations is Dictionary<string, object> animationMaps)
                foreach (var entry in animationMaps)
                    data.AddAnimation(new Animation(entry.Key, LastKeyTime(entry.Value)));

            return data;
        }

        void ReadSkin(SkeletonData data, string skinName, Dictionary<string, object> slots)
        {
            var skin = new Skin(skinName);
            if (slots != null)
                foreach (var slotEntry in slots)
                {
                    var slot = data.FindSlot(slotEntry.Key);
                    if (slot == null) throw new InvalidDataException("Slot not found: " + slotEntry.Key);
                    if (!(slotEntry.Value is Dictionary<string, object> attachments)) continue;
                    foreach (var entry in attachments)
                    {
                        var attachment = ReadAttachment(entry.Value as Dictionary<string, object>, skin, slot.index, entry.Key);
                        if (attachment != null) skin.SetAttachment(slot.index, entry.Key, attachment);
                    }
                }
            data.AddSkin(skin);
        }

        Attachment ReadAttachment(Dictionary<string, object> map, Skin skin, int slotIndex, string placeholder)
        {
            if (map == null) return null;
            string name = GetString(map, "name", placeholder);
            string path = GetString(map, "path", name);
            if (map.TryGetValue("sequence", out var sequence) && sequence is Dictionary<string, object> sequenceMap)
                path += ((int)GetFloat(sequenceMap, "start", 1)).ToString(CultureInfo.InvariantCulture)
                    .PadLeft((int)GetFloat(sequenceMap, "digits", 0), '0');
            switch (GetString(map, "type", "region"))
            {
                case "region":
                {
                    var region = new RegionAttachment(name) { path = path, region = FindRegion(path, name) };
                    region.x = GetFloat(map, "x", 0) * scale;
                    region.y = GetFloat(map, "y", 0) * scale;
                    region.scaleX = GetFloat(map, "scaleX", 1);
                    region.scaleY = GetFloat(map, "scaleY", 1);
                    region.rotation = GetFloat(map, "rotation", 0);
                    region.width = GetFloat(map, "width", 32) * scale;
                    region.height = GetFloat(map, "height", 32) * scale;
                    ReadColor(map, out region.r, out region.g, out region.b, out region.a);
                    region.Update();
                    return region;
                }
                case "mesh":
                case "skinnedmesh":
                case "weightedmesh":
                case "linkedmesh":
                case "weightedlinkedmesh":
                {
                    string type = GetString(map, "type", null);
#if SPINE21
                    VertexAttachment mesh = type == "skinnedmesh" ? new SkinnedMeshAttachment(name) : (VertexAttachment)new MeshAttachment(name);
#else
                    var mesh = new MeshAttachment(name);
#endif
                    mesh.path = path;
                    mesh.region = FindRegion(path, name);
                    ReadColor(map, out mesh.r, out mesh.g, out mesh.b, out mesh.a);
                    mesh.width = GetFloat(map, "width", 0) * scale;
                    mesh.height = GetFloat(map, "height", 0) * scale;
                    if (type.EndsWith("linkedmesh", StringComparison.Ordinal))
                    {
                        linkedMeshes.Add(((MeshAttachment)mesh, GetString(map, "skin", null), slotIndex, GetString(map, "parent", null)));
                        return mesh;
                    }
                    mesh.regionUVs = GetFloats(map, "uvs");
                    mesh.triangles = GetInts(map, "triangles");
                    ReadVertices(map, mesh, mesh.regionUVs.Length);
                    mesh.hullLength = (int)GetFloat(map, "hull", 0) * 2;
                    mesh.UpdateUVs();
                    return mesh;
                }
                default:
                    // Bounding boxes, paths, points, clipping: not drawn, kept by name.
                    return new Attachment(name);
            }
        }

        void ReadVertices(Dictionary<string, object> map, VertexAttachment attachment, int worldLength)
        {
            float[] raw = GetFloats(map, "vertices");
            attachment.worldVerticesLength = worldLength;
            if (raw.Length == worldLength)
            {
                for (int i = 0; i < raw.Length; i++) raw[i] *= scale;
                attachment.vertices = raw;
                return;
            }
            var bones = new List<int>();
            var weights = new List<float>();
            for (int i = 0; i < raw.Length;)
            {
                int count = (int)raw[i++];
                bones.Add(count);
                for (int end = i + count * 4; i < end; i += 4)
                {
                    bones.Add((int)raw[i]);
                    weights.Add(raw[i + 1] * scale);
                    weights.Add(raw[i + 2] * scale);
                    weights.Add(raw[i + 3]);
                }
            }
            attachment.bones = bones.ToArray();
            attachment.vertices = weights.ToArray();
        }

        AtlasRegion FindRegion(string path, string attachmentName)
        {
            AtlasRegion region = null;
            foreach (var atlas in atlases)
                if (atlas != null && (region = atlas.FindRegion(path)) != null) break;
            if (region == null) throw new InvalidDataException("Region not found in atlas: " + path + " (attachment: " + attachmentName + ")");
            return region;
        }

        // The largest key time of all timelines (bones, slots, deform/ffd, events, draw order, constraints...).
        static float LastKeyTime(object node)
        {
            float last = 0;
            if (node is Dictionary<string, object> map)
            {
                if (map.TryGetValue("time", out var t) && (t is double || t is float || t is int))
                    last = Convert.ToSingle(t, CultureInfo.InvariantCulture);
                foreach (var value in map.Values) last = Math.Max(last, LastKeyTime(value));
            }
            else if (node is List<object> list)
                foreach (var value in list) last = Math.Max(last, LastKeyTime(value));
            return last;
        }

        static void ReadColor(Dictionary<string, object> map, out float r, out float g, out float b, out float a)
        {
            r = g = b = a = 1;
            string hex = GetString(map, "color", null);
            if (hex == null || hex.Length < 6) return;
            r = Channel(hex, 0); g = Channel(hex, 1); b = Channel(hex, 2);
            if (hex.Length >= 8) a = Channel(hex, 3);
        }

        static float Channel(string hex, int i) =>
            int.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) / 255f;

        static List<object> GetList(Dictionary<string, object> map, string key) =>
            map.TryGetValue(key, out var v) && v is List<object> list ? list : new List<object>();

        static string GetString(Dictionary<string, object> map, string key, string fallback) =>
            map.TryGetValue(key, out var v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : fallback;

        static float GetFloat(Dictionary<string, object> map, string key, float fallback) =>
            map.TryGetValue(key, out var v) && v != null && !(v is string) && !(v is bool) ? Convert.ToSingle(v, CultureInfo.InvariantCulture) : fallback;

        static float[] GetFloats(Dictionary<string, object> map, string key)
        {
            var list = GetList(map, key);
            var values = new float[list.Count];
            for (int i = 0; i < values.Length; i++) values[i] = Convert.ToSingle(list[i], CultureInfo.InvariantCulture);
            return values;
        }

        static int[] GetInts(Dictionary<string, object> map, string key)
        {
            var list = GetList(map, key);
            var values = new int[list.Count];
            for (int i = 0; i < values.Length; i++) values[i] = Convert.ToInt32(list[i], CultureInfo.InvariantCulture);
            return values;
        }
    }

    /// <summary>Binary skeleton data (.skel): its header (hash and version) is read; the rest is not.</summary>
    public class SkeletonBinary
    {
        static readonly Regex VersionPattern = new Regex(@"^\d+\.\d+[\w.\-]*$", RegexOptions.CultureInvariant);

        // The editor version written in the header: 4.x files start with an 8-byte hash, older
        // ones with the hash as a string; both layouts are tried.
        public static string GetVersionString(Stream file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            var bytes = new MemoryStream();
            file.CopyTo(bytes);
            var data = bytes.ToArray();
            int pos = 8;
            string version = ReadString(data, ref pos);
            if (version != null && VersionPattern.IsMatch(version)) return version;
            pos = 0;
            ReadString(data, ref pos);
            version = ReadString(data, ref pos);
            if (version != null && VersionPattern.IsMatch(version)) return version;
            throw new ArgumentException("Stream does not contain valid binary Skeleton Data.", nameof(file));
        }

        internal static SkeletonData ReadSkeletonData(byte[] data)
        {
            string version;
            try { version = GetVersionString(new MemoryStream(data ?? new byte[0])); }
            catch (ArgumentException) { version = "unknown"; }
            throw new NotSupportedException("Binary skeleton data (.skel, version " + version +
                ") is only read up to its version header by this stand-in of the Spine runtime; export the skeleton as JSON.");
        }

        // A string: a varint length (0 = null, 1 = empty, n = n - 1 UTF-8 bytes follow).
        static string ReadString(byte[] data, ref int pos)
        {
            int length = 0;
            for (int shift = 0; shift < 35; shift += 7)
            {
                if (pos >= data.Length) return null;
                byte b = data[pos++];
                length |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0) break;
            }
            if (length == 0) return null;
            length--;
            if (length < 0 || pos + length > data.Length) return null;
            string text = Encoding.UTF8.GetString(data, pos, length);
            pos += length;
            return text;
        }
    }
}
