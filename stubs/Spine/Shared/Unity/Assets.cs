// Stand-in of the Spine runtimes (Spine21 ... Spine42), Unity side: the atlas asset (one material per atlas page,
// carrying the page's texture) and the skeleton data asset (skeleton JSON read against the atlases).
using System;
using System.Collections.Generic;
using System.IO;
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
#if SPINE_GE37
    public abstract class AtlasAssetBase : UnityEngine.Object
    {
        public abstract Material PrimaryMaterial { get; }
        public abstract Atlas GetAtlas();
    }

    public class SpineAtlasAsset : AtlasAssetBase
#else
    public class AtlasAsset : UnityEngine.Object
#endif
    {
        public TextAsset atlasFile;
        public Material[] materials = new Material[0];
        Atlas atlas;

#if SPINE_GE37
        /// <summary>An atlas asset whose page materials are copies of the given material with the pages' textures.</summary>
        public static SpineAtlasAsset CreateRuntimeInstance(TextAsset atlasText, Texture2D[] textures, Material materialPropertySource, bool initialize)
        {
            var asset = new SpineAtlasAsset();
            asset.Load(atlasText, textures, () => new Material(materialPropertySource));
            return asset;
        }
#elif SPINE36
        /// <summary>An atlas asset whose page materials are copies of the given material with the pages' textures.</summary>
        public static AtlasAsset CreateRuntimeInstance(TextAsset atlasText, Texture2D[] textures, Material materialPropertySource, bool initialize)
        {
            var asset = new AtlasAsset();
            asset.Load(atlasText, textures, () => new Material(materialPropertySource));
            return asset;
        }
#else
        /// <summary>An atlas asset whose page materials use the given shader and carry the pages' textures.</summary>
        public static AtlasAsset CreateRuntimeInstance(TextAsset atlasText, Texture2D[] textures, Shader shader, bool initialize)
        {
            var asset = new AtlasAsset();
            asset.Load(atlasText, textures, () => new Material(shader));
            return asset;
        }
#endif

        // Reads the pages and regions; each page's texture is the one named as the page file without its
        // extension (else the texture at the page's position).
        void Load(TextAsset atlasText, Texture2D[] textures, Func<Material> newMaterial)
        {
            if (atlasText == null) throw new ArgumentNullException(nameof(atlasText), "The atlas text is missing.");
            atlasFile = atlasText;
            name = atlasText.name;
            atlas = new Atlas(new StringReader(atlasText.text ?? ""));
            var made = new List<Material>();
            for (int i = 0; i < atlas.pages.Count; i++)
            {
                var page = atlas.pages[i];
                string textureName = Path.GetFileNameWithoutExtension(page.name);
                Texture2D texture = null;
                if (textures != null)
                {
                    foreach (var t in textures)
                        if (t != null && t.name == textureName) { texture = t; break; }
                    if (texture == null && i < textures.Length) texture = textures[i];
                }
                if (texture == null)
                    Debug.LogError("Material with texture name '" + textureName + "' not found for atlas asset: " + name);
                var material = newMaterial();
                material.name = textureName;
                material.mainTexture = texture;
                page.rendererObject = material;
                made.Add(material);
            }
            materials = made.ToArray();
        }

#if SPINE_GE37
        public override Material PrimaryMaterial => materials.Length > 0 ? materials[0] : null;
        public override Atlas GetAtlas() => atlas;
#else
        public Material PrimaryMaterial => materials.Length > 0 ? materials[0] : null;
        public Atlas GetAtlas() => atlas;
#endif
    }

    public class SkeletonDataAsset : UnityEngine.Object
    {
        // The bytes of the skeleton file being loaded, handed in beside the TextAsset: a binary skeleton
        // (a TextAsset named *.skel*) is read from these bytes.
        public static byte[] pachedBytes;

#if SPINE_GE37
        public AtlasAssetBase[] atlasAssets = new AtlasAssetBase[0];
#else
        public AtlasAsset[] atlasAssets = new AtlasAsset[0];
#endif
        public TextAsset skeletonJSON;
        public float scale = 0.01f;
        SkeletonData skeletonData;
        AnimationStateData stateData;

#if SPINE_GE37
        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, AtlasAssetBase atlasAsset, bool initialize, float scale = 0.01f)
            => CreateRuntimeInstance(skeletonDataFile, new[] { atlasAsset }, initialize, scale);

        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, AtlasAssetBase[] atlasAssets, bool initialize, float scale = 0.01f)
#else
        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, AtlasAsset atlasAsset, bool initialize, float scale = 0.01f)
            => CreateRuntimeInstance(skeletonDataFile, new[] { atlasAsset }, initialize, scale);

        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, AtlasAsset[] atlasAssets, bool initialize, float scale = 0.01f)
#endif
        {
            var asset = new SkeletonDataAsset { skeletonJSON = skeletonDataFile, atlasAssets = atlasAssets, scale = scale };
            if (skeletonDataFile != null) asset.name = skeletonDataFile.name;
            if (initialize) asset.GetSkeletonData(true);
            return asset;
        }

        // Reads the skeleton file once and keeps the result. A missing file or an unreadable skeleton
        // throws (binary skeletons: only their version header is read, see SkeletonBinary).
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData != null) return skeletonData;
            if (skeletonJSON == null) throw new InvalidOperationException("Skeleton JSON file not set for SkeletonData asset: " + name);
            var atlases = new List<Atlas>();
            if (atlasAssets != null)
                foreach (var atlasAsset in atlasAssets)
                    if (atlasAsset != null) atlases.Add(atlasAsset.GetAtlas());
            string text = skeletonJSON.text ?? "";
            bool binary = (skeletonJSON.name ?? "").ToLowerInvariant().Contains(".skel") || !text.TrimStart().StartsWith("{", StringComparison.Ordinal);
            try
            {
                skeletonData = binary
                    ? SkeletonBinary.ReadSkeletonData(pachedBytes ?? skeletonJSON.bytes)
                    : new SkeletonJson(atlases, scale).ReadSkeletonData(new StringReader(text));
            }
            catch (Exception e) when (!(e is NotSupportedException))
            {
                throw new InvalidDataException("Error reading skeleton file for SkeletonData asset: " + name + "\n" + e.Message, e);
            }
            stateData = new AnimationStateData(skeletonData);
            return skeletonData;
        }

        internal AnimationStateData GetAnimationStateData()
        {
            GetSkeletonData(false);
            return stateData;
        }
    }
}
