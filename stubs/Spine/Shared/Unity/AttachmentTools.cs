// Stand-in of the Spine runtimes (Spine36, Spine37, Spine42), Unity side: the attachment tools the program calls:
// SkinUtilities.Append (3.6, 3.7) and AtlasUtilities.GetRepackedSkin / ClearCache (4.2).
#if SPINE36 || SPINE37 || SPINE42
using System;
using System.Collections.Generic;
using UnityEngine;

#if SPINE36
namespace Spine36.Unity.Modules.AttachmentTools
#elif SPINE37
namespace Spine37.Unity.Modules.AttachmentTools
#elif SPINE42
namespace Spine42.Unity.AttachmentTools
#endif
{
#if SPINE36 || SPINE37
    public static class SkinUtilities
    {
        /// <summary>Adds all attachments of source to destination, replacing those under the same slot and name.</summary>
        public static void Append(this Skin destination, Skin source)
        {
            if (destination == null) throw new ArgumentNullException(nameof(destination));
            if (source == null) throw new ArgumentNullException(nameof(source));
            foreach (var entry in source.attachments) destination.attachments[entry.Key] = entry.Value;
        }
    }
#else
    public static class AtlasUtilities
    {
        // Pixels of the regions already copied, kept between calls until ClearCache.
        static readonly Dictionary<AtlasRegion, Color[]> cachedPixels = new Dictionary<AtlasRegion, Color[]>();

        // A copy of the skin whose textured attachments use one new texture holding all their regions
        // (packed in rows, padding pixels apart), with a copy of materialPropertySource carrying it.
        public static Skin GetRepackedSkin(this Skin o, string newName, Material materialPropertySource, out Material outputMaterial,
            out Texture2D outputTexture, int maxAtlasSize = 1024, int padding = 2, bool clearCache = false)
        {
            if (o == null) throw new ArgumentNullException(nameof(o), "Skin cannot be null.");
            var regions = new List<AtlasRegion>();
            foreach (var attachment in o.attachments.Values)
            {
                var region = RegionOf(attachment);
                if (region != null && !regions.Contains(region)) regions.Add(region);
            }

            // Rows left to right, a new row when the next region would pass maxAtlasSize.
            var places = new Dictionary<AtlasRegion, (int x, int y)>();
            int rowX = 0, rowY = 0, rowHeight = 0, width = 1, height = 1;
            foreach (var region in regions)
            {
                int w = region.rotate ? region.height : region.width, h = region.rotate ? region.width : region.height;
                if (rowX > 0 && rowX + w > maxAtlasSize) { rowX = 0; rowY += rowHeight + padding; rowHeight = 0; }
                places[region] = (rowX, rowY);
                rowX += w + padding;
                rowHeight = Math.Max(rowHeight, h);
                width = Math.Max(width, rowX - padding);
                height = Math.Max(height, rowY + rowHeight);
            }

            outputTexture = new Texture2D(width, height) { name = newName };
            var clear = new Color(0, 0, 0, 0);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) outputTexture.SetPixel(x, y, clear);
            var page = new AtlasPage { name = newName, width = width, height = height };
            var newRegions = new Dictionary<AtlasRegion, AtlasRegion>();
            foreach (var region in regions)
            {
                var (px, py) = places[region];
                int w = region.rotate ? region.height : region.width, h = region.rotate ? region.width : region.height;
                var pixels = RegionPixels(region, w, h);
                // Rows count from the top in atlas space and from the bottom in the texture.
                for (int j = 0; j < h; j++)
                    for (int i = 0; i < w; i++)
                        outputTexture.SetPixel(px + i, height - 1 - (py + j), pixels[j * w + i]);
                var copy = new AtlasRegion
                {
                    name = region.name, page = page, x = px, y = py, width = region.width, height = region.height,
                    offsetX = region.offsetX, offsetY = region.offsetY, originalWidth = region.originalWidth,
                    originalHeight = region.originalHeight, degrees = region.degrees, index = region.index,
                };
                copy.Finish();
                newRegions[region] = copy;
            }
            outputTexture.Apply();

            outputMaterial = materialPropertySource != null ? new Material(materialPropertySource) : new Material(Shader.Find("Spine/Skeleton"));
            outputMaterial.name = newName;
            outputMaterial.mainTexture = outputTexture;
            page.rendererObject = outputMaterial;

            var skin = new Skin(newName);
            foreach (var entry in o.attachments)
            {
                var attachment = entry.Value;
                var region = RegionOf(attachment);
                if (region != null)
                {
                    attachment = attachment.Copy();
                    if (attachment is RegionAttachment quad) { quad.region = newRegions[region]; quad.Update(); }
                    else if (attachment is VertexAttachment vertices) { vertices.region = newRegions[region]; vertices.UpdateUVs(); }
                }
                skin.attachments[entry.Key] = attachment;
            }
            if (clearCache) ClearCache();
            return skin;
        }

        public static void ClearCache() => cachedPixels.Clear();

        static AtlasRegion RegionOf(Attachment attachment) =>
            attachment is RegionAttachment quad ? quad.region : attachment is VertexAttachment vertices ? vertices.region : null;

        // The packed pixels of the region, rows from the top, as stored on its page.
        static Color[] RegionPixels(AtlasRegion region, int w, int h)
        {
            if (cachedPixels.TryGetValue(region, out var cached)) return cached;
            var pixels = new Color[w * h];
            var source = (region.page?.rendererObject as Material)?.mainTexture as Texture2D;
            if (source != null)
                for (int j = 0; j < h; j++)
                    for (int i = 0; i < w; i++)
                        pixels[j * w + i] = source.GetPixel(region.x + i, source.height - 1 - (region.y + j));
            cachedPixels[region] = pixels;
            return pixels;
        }
    }
#endif
}
#endif
