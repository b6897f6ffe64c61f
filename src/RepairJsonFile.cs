/*
 * Parses Spine-style skeleton JSON with Newtonsoft into a dictionary whose nested values are
 * JObject or JArray. ExtractJsonSlots only reads slot names. Recover_scsp_json acts only when
 * skeleton.spine contains ".scsp". It rebuilds the vertices of weighted mesh attachments from
 * their bones and weights, turns empty attachment names in slot timelines into null, and fills in
 * missing rotate angles and translate or scale components. It then renames the spine marker and
 * re-serializes the result into the caller's string. When asked, it saves that text through
 * SaveRepairedFile.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;

public class RepairJsonFile
{
    /// <summary>
    /// Returns the name of each entry in the top-level slots array that has one, in order. Returns
    /// null when there is no skeleton key, and an empty list when slots is missing or is not an
    /// array.
    /// </summary>
    public static List<string> ExtractJsonSlots(string jsonString)
    {
        var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);

        if (!data.ContainsKey("skeleton"))
        {
            return null;
        }

        var slotNames = new List<string>();
        if (data.ContainsKey("slots"))
        {
            var slots = data["slots"] as JArray;
            if (slots != null)
            {
                foreach (JObject slot in slots)
                {
                    if (slot.ContainsKey("name"))
                    {
                        slotNames.Add(slot["name"].ToString());
                    }
                }
            }
        }
        return slotNames;
    }

    /// <summary>
    /// Returns null, leaving jsonString untouched, unless skeleton.spine contains ".scsp".
    /// Otherwise jsonString is replaced by the repaired, indented JSON, which is also wrapped in
    /// the returned TextAsset. outpath is used only when isAutoRepairSpine2_1scsp is true.
    /// </summary>
    public static TextAsset Recover_scsp_json(ref string jsonString, string outpath, bool isAutoRepairSpine2_1scsp = false)
    {

        var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);
        if (!data.ContainsKey("skeleton"))
        {
            return null;
        }
        // If skeleton is present but is not an object, every repair is skipped, yet the JSON is
        // still re-serialized and returned.
        var skeleton = data["skeleton"] as JObject;
        if (skeleton != null)
        {
            // The skeleton is copied into a dictionary so that spine can be edited, then converted
            // back and stored in data at the end.
            var skeletonData = skeleton.ToObject<Dictionary<string, object>>();
            if (!skeletonData.ContainsKey("spine"))
            {
                return null;
            }
            if (!skeletonData["spine"].ToString().Contains(".scsp"))
            {
                return null;
            }
            if (data.ContainsKey("skins"))
            {
                // Walks skins, then each skin, then each slot, then each attachment. Only
                // attachment objects that have both bones and weights get their vertices rebuilt,
                // and any existing vertices value is overwritten.
                var skins = data["skins"] as JObject;
                if (skins != null)
                {
                    foreach (var skin in skins)
                    {
                        var skinValue = skin.Value as JObject;
                        if (skinValue != null)
                        {
                            foreach (var skinData in skinValue)
                            {
                                var attachment = skinData.Value as JObject;
                                if (attachment != null)
                                {
                                    foreach (var attachmentData in attachment)
                                    {
                                        var weightedMesh = attachmentData.Value as JObject;
                                        if (weightedMesh != null && weightedMesh.ContainsKey("bones") && weightedMesh.ContainsKey("weights"))
                                        {
                                            var bones = weightedMesh["bones"].ToObject<List<int>>();
                                            var weights = weightedMesh["weights"].ToObject<List<float>>();
                                            var vertices = new List<float>();
                                            // A scale of 1 leaves the weight values unchanged
                                            // while the list is rearranged.
                                            RepairVerticesFromBonesAndWeightsData(bones, weights, 1, out vertices);
                                            weightedMesh["vertices"] = JToken.FromObject(vertices);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (data.ContainsKey("animations"))
            {
                var animations = data["animations"] as JObject;
                if (animations != null)
                {
                    foreach (var anim in animations)
                    {
                        var animValue = anim.Value as JObject;
                        if (animValue != null)
                        {
                            if (animValue.ContainsKey("slots"))
                            {
                                var slotsAnimation = animValue["slots"] as JObject;
                                if (slotsAnimation != null)
                                {
                                    foreach (var slot in slotsAnimation)
                                    {
                                        var slotValue = slot.Value as JObject;
                                        if (slotValue != null && slotValue.ContainsKey("attachment"))
                                        {
                                            var slotAttachment = slotValue["attachment"] as JArray;
                                            if (slotAttachment != null) 
                                            { 
                                                foreach (var attachment in slotAttachment)
                                                {
                                                    var attachmentValue = attachment as JObject;
                                                    if (attachmentValue != null)
                                                    {
                                                        // An empty name becomes JSON null. A missing name
                                                        // stays missing, since the null-conditional yields
                                                        // null, not an empty string.
                                                        string name = attachmentValue["name"]?.ToString();
                                                        if (name == "")
                                                        {
                                                            attachmentValue["name"] = null;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (animValue.ContainsKey("bones"))
                            {
                                var bones = animValue["bones"] as JObject;
                                if (bones != null) 
                                {
                                    foreach (var bone in bones)
                                    {
                                        var boneValue = bone.Value as JObject;
                                        if (boneValue != null)
                                        {
                                            if (boneValue.ContainsKey("rotate"))
                                            {
                                                // Each rotate keyframe object without an angle gets
                                                // angle 0; frames that already have one are left as
                                                // they are.
                                                var bonesRotate = boneValue["rotate"] as JArray;
                                                if (bonesRotate != null)
                                                {
                                                    foreach (var rotationToken in bonesRotate)
                                                    {
                                                        var rotation = rotationToken as JObject;
                                                        if (rotation != null && !rotation.ContainsKey("angle"))
                                                        {
                                                            rotation["angle"] = 0;
                                                        }
                                                    }
                                                }
                                            }

                                            if (boneValue.ContainsKey("translate") || boneValue.ContainsKey("scale")) 
                                            {
                                                // A missing x or y is filled with the value that
                                                // leaves the bone as it is: 0 to translate, 1 to scale.
                                                foreach (var key in new string[] { "translate", "scale" })
                                                {
                                                    if (boneValue.ContainsKey(key))
                                                    {
                                                        var boneTKS = boneValue[key] as JArray;
                                                        if (boneTKS != null) 
                                                        {
                                                            foreach (var translateToken in boneTKS)
                                                            {
                                                                var translate = translateToken as JObject;
                                                                if (translate != null)
                                                                {
                                                                    if (!translate.ContainsKey("x"))
                                                                    {
                                                                        translate["x"] = key == "scale" ? 1f : 0f;
                                                                    }
                                                                    if (!translate.ContainsKey("y"))
                                                                    {
                                                                        translate["y"] = key == "scale" ? 1f : 0f;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Every ".scsp" in the spine text becomes ".repair", so "hero.scsp" becomes
            // "hero.repair". After this the check above no longer matches, so running the repair
            // again on its own output returns null.
            skeletonData["spine"] = skeletonData["spine"].ToString().Replace(".scsp", ".repair");
            var skeletonJObject = JObject.FromObject(skeletonData);
            data["skeleton"] = skeletonJObject;
        }
        // The result is written back through the ref parameter whether or not it is saved.
        jsonString = JsonConvert.SerializeObject(data, Formatting.Indented);
        if (isAutoRepairSpine2_1scsp)
        {
            SaveRepairedFile(jsonString, outpath);
        }
        return new TextAsset(jsonString);
    }

    /// <summary>
    /// Saves into a folder named after the file, beside outpath, creating that folder when needed;
    /// "out/hero.json" goes to "out/hero/hero.json". An existing file at that path is never
    /// overwritten, and in that case nothing is logged. Text is written as UTF-8 without a
    /// byte-order mark.
    /// </summary>
    static void SaveRepairedFile(string jsonString, string outpath)
    {
        if (jsonString != null)
        {
            string folderName = Path.GetFileNameWithoutExtension(outpath);
            string filePath = Path.Combine(Path.GetDirectoryName(outpath), folderName, Path.GetFileName(outpath));
            string directory = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            if (!File.Exists(filePath))
            {
                byte[] jsonBytes = new System.Text.UTF8Encoding(false).GetBytes(jsonString);
                File.WriteAllBytes(filePath, jsonBytes);
                // The log entry is skipped when no LogMgr instance exists.
                if (LogMgr.Instance != null)
                {
                    LogMgr.Instance.CreateLogListUI("repaired  data saved to file: " + filePath);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds a flat vertex list from two streams. bones holds, for each vertex, a count followed
    /// by that many bone indices, and weights holds three values per bone reference. Each vertex is
    /// output as its count, then for each bone the index, the first two values divided by scale,
    /// and the third value unchanged. With bones [2, 0, 3], weights [a, b, c, d, e, f] and scale 1,
    /// the result is [2, 0, a, b, c, 3, d, e, f].
    /// </summary>
    public static void RepairVerticesFromBonesAndWeightsData(List<int> bones, List<float> weights, float scale, out List<float> vertices)
    {
        vertices = new List<float>();
        int i = 0, v = 0;
        // i walks bones and v walks weights independently, and the loop ends only when bones is
        // used up. A count larger than the indices that remain, or fewer than three weights per
        // reference, makes the indexing throw.
        while (i < bones.Count)
        {
            int boneCount = bones[i++];
            vertices.Add(boneCount);
            for (int b = 0; b < boneCount; b++)
            {
                vertices.Add(bones[i++]);
                vertices.Add(weights[v++] / scale);
                vertices.Add(weights[v++] / scale);
                vertices.Add(weights[v++]);
            }
        }
    }
}
