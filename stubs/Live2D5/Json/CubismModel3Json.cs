// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework.Json): the model3.json and the
// model made from it. The .moc3 is not read (only checked that it can be loaded): the model's
// parameters and parts are the ids that the JSON files name, with this stand-in's plain rule for what
// no JSON holds: ids containing "Angle" (any case) range over -30..30, all others over 0..1; every
// default is 0 and every part's opacity 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Rendering;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Live2D_5.Cubism.Framework.Json
{
    /// <summary>
    /// A model3.json. CubismViewer loads a dropped *.model3.json with it, reading the files it names
    /// through CubismViewerIo.LoadAsset, and makes the model. The .moc3 is not read: the model's
    /// parameters are the ids of the cdi3 first, in its order, then those that the groups, physics3,
    /// exp3 files and motion3 files name; the parts those of the cdi3, then of the pose3 and the
    /// motion3 files.
    /// </summary>
    public sealed class CubismModel3Json
    {
        /// <summary>Reads a file as the type asked for (string, byte[], Texture2D), as CubismViewerIo.LoadAsset(Type, string) does.</summary>
        public delegate object LoadAssetAtPathHandler(Type assetType, string absolutePath);

        /// <summary>
        /// Reads the model3.json at the path with the loader, which later reads the files it names
        /// (relative to its folder). Never null: a file that cannot be read throws the loader's
        /// exception (e.g. FileNotFoundException), a text that is not a model3.json (broken JSON, no
        /// FileReferences.Moc) throws InvalidDataException naming the file.
        /// </summary>
        public static CubismModel3Json LoadAtPath(string assetPath, LoadAssetAtPathHandler loadAssetAtPath)
        {
            var json = Parse<CubismModel3Json>((string)loadAssetAtPath(typeof(string), assetPath), j => j.FileReferences != null && !String.IsNullOrEmpty(j.FileReferences.Moc));
            if (json == null)
            {
                throw new InvalidDataException(assetPath + " is not a valid model3.json");
            }
            json.assetPath = assetPath;
            json.loadAssetAtPath = loadAssetAtPath;
            return json;
        }

        /// <summary>
        /// The object of the JSON text, or null when the text is empty, not JSON, not of that shape
        /// or fails isValid (the LoadFrom of each JSON type).
        /// </summary>
        internal static T Parse<T>(string text, Func<T, bool> isValid) where T : class
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            try
            {
                var json = JsonConvert.DeserializeObject<T>(text);
                return json != null && isValid(json) ? json : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private string assetPath;
        private LoadAssetAtPathHandler loadAssetAtPath;

        public int Version;
        public SerializableFileReferences FileReferences;
        public SerializableGroup[] Groups;

        /// <summary>
        /// Makes the model: a new object named after the model (the file name without
        /// ".model3.json") with CubismModel (jsonPath set), CubismRenderController, children
        /// "Parameters/&lt;Id&gt;" and "Parts/&lt;Id&gt;", and, for an "EyeBlink" group,
        /// CubismEyeBlinkController with CubismEyeBlinkParameter on its ids. Every named file is read
        /// before any object is made; one that is missing or broken throws as LoadAtPath does.
        /// </summary>
        public CubismModel ToModel()
        {
            var refs = FileReferences;
            if (loadAssetAtPath(typeof(byte[]), FullPath(refs.Moc)) == null)
            {
                throw new FileNotFoundException("The model's moc3 cannot be read", FullPath(refs.Moc));
            }

            var parameterIds = new List<string>();
            var partIds = new List<string>();
            if (!String.IsNullOrEmpty(refs.DisplayInfo))
            {
                var cdi = Read(refs.DisplayInfo, "cdi3.json", CubismDisplayInfo3Json.LoadFrom);
                AddIds(parameterIds, cdi.Parameters?.Select(p => p.Id));
                AddIds(partIds, cdi.Parts?.Select(p => p.Id));
            }
            foreach (var group in Groups ?? new SerializableGroup[0])
            {
                AddIds(group.Target == "Part" ? partIds : parameterIds, group.Ids);
            }
            if (!String.IsNullOrEmpty(refs.Pose))
            {
                var pose = Read(refs.Pose, "pose3.json", CubismPose3Json.LoadFrom);
                foreach (var part in pose.Groups.SelectMany(g => g ?? new CubismPose3Json.SerializablePosePart[0]))
                {
                    AddIds(partIds, new[] { part.Id });
                    AddIds(partIds, part.Link);
                }
            }
            if (!String.IsNullOrEmpty(refs.Physics))
            {
                var physics = Read(refs.Physics, "physics3.json", t => Parse<JObject>(t, j => j["PhysicsSettings"] is JArray));
                AddIds(parameterIds, physics.SelectTokens("PhysicsSettings[*].Input[*].Source.Id").Select(t => (string)t));
                AddIds(parameterIds, physics.SelectTokens("PhysicsSettings[*].Output[*].Destination.Id").Select(t => (string)t));
            }
            foreach (var expression in refs.Expressions ?? new SerializableExpression[0])
            {
                var exp = Read(expression.File, "exp3.json", t => Parse<JObject>(t, j => j["Parameters"] is JArray));
                AddIds(parameterIds, exp.SelectTokens("Parameters[*].Id").Select(t => (string)t));
            }
            foreach (var motion in (refs.Motions ?? new Dictionary<string, SerializableMotion[]>()).Values.SelectMany(m => m ?? new SerializableMotion[0]))
            {
                var curves = Read(motion.File, "motion3.json", CubismMotion3Json.LoadFrom).Curves;
                AddIds(parameterIds, curves.Where(c => c.Target == "Parameter").Select(c => c.Id));
                AddIds(partIds, curves.Where(c => c.Target == "PartOpacity").Select(c => c.Id));
            }

            var name = Path.GetFileName(assetPath);
            var root = new GameObject(name.EndsWith(".model3.json") ? name.Substring(0, name.Length - ".model3.json".Length) : name);
            var model = root.AddComponent<CubismModel>();
            model.jsonPath = assetPath;
            root.AddComponent<CubismParameterStore>();
            root.AddComponent<CubismRenderController>();
            model.Parameters = MakeChildren<CubismParameter>(root, "Parameters", parameterIds);
            foreach (var parameter in model.Parameters)
            {
                var isAngle = parameter.Id.IndexOf("Angle", StringComparison.OrdinalIgnoreCase) >= 0;
                parameter.MinimumValue = isAngle ? -30f : 0f;
                parameter.MaximumValue = isAngle ? 30f : 1f;
                parameter.DefaultValue = parameter.Value = 0f;
            }
            model.Parts = MakeChildren<CubismPart>(root, "Parts", partIds);
            foreach (var part in model.Parts)
            {
                part.Opacity = 1f;
            }

            var eyeBlink = (Groups ?? new SerializableGroup[0]).FirstOrDefault(g => g.Name == "EyeBlink" && g.Target != "Part");
            if (eyeBlink != null)
            {
                root.AddComponent<CubismEyeBlinkController>();
                foreach (var id in eyeBlink.Ids ?? new string[0])
                {
                    model.Parameters.FindById(id)?.gameObject.AddComponent<CubismEyeBlinkParameter>();
                }
            }
            return model;
        }

        /// <summary>The absolute path of a file the model3.json names.</summary>
        private string FullPath(string relativePath) => Path.Combine(Path.GetDirectoryName(assetPath), relativePath);

        /// <summary>Reads and parses a named file; throws InvalidDataException when it is not that kind of file.</summary>
        private T Read<T>(string relativePath, string kind, Func<string, T> loadFrom) where T : class
        {
            var path = FullPath(relativePath);
            return loadFrom((string)loadAssetAtPath(typeof(string), path)) ?? throw new InvalidDataException(path + " is not a valid " + kind);
        }

        /// <summary>Adds the ids not yet listed, in their order.</summary>
        private static void AddIds(List<string> list, IEnumerable<string> ids)
        {
            foreach (var id in ids ?? new string[0])
            {
                if (!String.IsNullOrEmpty(id) && !list.Contains(id))
                {
                    list.Add(id);
                }
            }
        }

        /// <summary>A child object of the root named folder, with one child per id carrying T.</summary>
        private static T[] MakeChildren<T>(GameObject root, string folder, List<string> ids) where T : Component
        {
            var parent = new GameObject(folder);
            parent.transform.SetParent(root.transform, false);
            return ids.Select(id =>
            {
                var child = new GameObject(id);
                child.transform.SetParent(parent.transform, false);
                return child.AddComponent<T>();
            }).ToArray();
        }

        /// <summary>The files the model3.json names, relative to its folder.</summary>
        public sealed class SerializableFileReferences
        {
            public string Moc;
            public string[] Textures;
            public string Physics;
            public string Pose;
            public string DisplayInfo;
            /// <summary>The motionsync3.json, read by _MotionSyncController:223-224.</summary>
            public string MotionSync;
            public SerializableExpression[] Expressions;
            /// <summary>The motion3.json files by motion group name.</summary>
            public Dictionary<string, SerializableMotion[]> Motions;
        }

        /// <summary>A named group of ids, e.g. Target "Parameter", Name "EyeBlink" or "LipSync".</summary>
        public sealed class SerializableGroup
        {
            public string Target;
            public string Name;
            public string[] Ids;
        }

        /// <summary>An exp3.json the model names.</summary>
        public sealed class SerializableExpression
        {
            public string Name;
            public string File;
        }

        /// <summary>A motion3.json of a motion group.</summary>
        public sealed class SerializableMotion
        {
            public string File;
        }
    }
}
