// Stand-in of the Spine runtimes (Spine21 ... Spine42): ExposedList and the texture atlas (pages and regions).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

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
    /// <summary>A growable list whose backing array is public, as the runtime's lists are.</summary>
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items;
        int count;

        public ExposedList() { Items = new T[4]; }
        public ExposedList(int capacity) { Items = new T[Math.Max(capacity, 1)]; }

        public int Count => count;

        public T this[int index]
        {
            get { if ((uint)index >= (uint)count) throw new ArgumentOutOfRangeException(nameof(index)); return Items[index]; }
            set { if ((uint)index >= (uint)count) throw new ArgumentOutOfRangeException(nameof(index)); Items[index] = value; }
        }

        public void Add(T item)
        {
            if (count == Items.Length) Array.Resize(ref Items, count * 2);
            Items[count++] = item;
        }

        public void Clear()
        {
            Array.Clear(Items, 0, count);
            count = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < count; i++) yield return Items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A texture atlas read from the atlas text, in the old (3.x) or the 4.x layout.</summary>
    public class Atlas
    {
        public readonly List<AtlasPage> pages = new List<AtlasPage>();
        public readonly List<AtlasRegion> regions = new List<AtlasRegion>();

        public Atlas(TextReader reader)
        {
            AtlasPage page = null;
            AtlasRegion region = null;
            bool newPage = true;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) { newPage = true; page = null; region = null; continue; }
                int colon = line.IndexOf(':');
                if (newPage)
                {
                    page = new AtlasPage { name = line };
                    pages.Add(page);
                    newPage = false;
                    continue;
                }
                if (colon < 0)
                {
                    if (page == null) continue;
                    region = new AtlasRegion { name = line, page = page };
                    regions.Add(region);
                    continue;
                }
                string key = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (region == null) ReadPageValue(page, key, value);
                else ReadRegionValue(region, key, value);
            }
            foreach (var r in regions) r.Finish();
        }

        static int[] Numbers(string value)
        {
            var parts = value.Split(',');
            var result = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result[i]);
            return result;
        }

        static void ReadPageValue(AtlasPage page, string key, string value)
        {
            switch (key)
            {
                case "size":
                    var size = Numbers(value);
                    page.width = size[0];
                    page.height = size.Length > 1 ? size[1] : 0;
                    break;
                case "format": page.format = value; break;
                case "filter": page.filter = value; break;
                case "repeat": page.repeat = value; break;
                case "pma": page.pma = value == "true"; break;
            }
        }

        static void ReadRegionValue(AtlasRegion region, string key, string value)
        {
            var n = key == "rotate" || key == "name" ? null : Numbers(value);
            switch (key)
            {
                case "xy": region.x = n[0]; region.y = n[1]; break;
                case "size": region.width = n[0]; region.height = n[1]; break;
                case "bounds": region.x = n[0]; region.y = n[1]; region.width = n[2]; region.height = n[3]; break;
                case "orig": region.originalWidth = n[0]; region.originalHeight = n[1]; break;
                case "offset": region.offsetX = n[0]; region.offsetY = n[1]; break;
                case "offsets":
                    region.offsetX = n[0]; region.offsetY = n[1];
                    region.originalWidth = n[2]; region.originalHeight = n[3];
                    break;
                case "index": region.index = n[0]; break;
                case "rotate":
                    if (value == "true") region.degrees = 90;
                    else if (value == "false") region.degrees = 0;
                    else int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out region.degrees);
                    break;
            }
        }

        public AtlasRegion FindRegion(string name)
        {
            foreach (var r in regions)
                if (r.name == name) return r;
            return null;
        }
    }

    public class AtlasPage
    {
        public string name;
        public int width, height;
        public string format = "RGBA8888";
        public string filter = "Nearest,Nearest";
        public string repeat = "none";
        public bool pma;
        /// <summary>The page's material, set by the atlas asset.</summary>
        public object rendererObject;
    }

    // A region of a page. x, y, u, v count from the page's top-left corner as in the atlas text;
    // width and height are the region's size before packing rotation.
    public class AtlasRegion
    {
        public string name;
        public AtlasPage page;
        public int x, y, width, height;
        public int offsetX, offsetY, originalWidth, originalHeight;
        public int degrees;
        public int index = -1;
        public float u, v, u2, v2;

        public bool rotate => degrees == 90;

        internal void Finish()
        {
            if (originalWidth == 0) originalWidth = width;
            if (originalHeight == 0) originalHeight = height;
            float pw = page.width > 0 ? page.width : 1, ph = page.height > 0 ? page.height : 1;
            int packedWidth = rotate ? height : width, packedHeight = rotate ? width : height;
            u = x / pw;
            v = y / ph;
            u2 = (x + packedWidth) / pw;
            v2 = (y + packedHeight) / ph;
        }

        // The point (s, t) of the region's image (s right, t down, 0..1) as a Unity texture
        // coordinate (v up from the page's bottom).
        internal void ImageToUV(float s, float t, out float uvU, out float uvV)
        {
            float pageU, pageV;
            if (rotate)
            {
                // Packed turned 90 degrees counter-clockwise: the image's top edge runs up the left side.
                pageU = u + t * (u2 - u);
                pageV = v2 - s * (v2 - v);
            }
            else
            {
                pageU = u + s * (u2 - u);
                pageV = v + t * (v2 - v);
            }
            uvU = pageU;
            uvV = 1 - pageV;
        }
    }
}
