// Stand-in of the Unity engine (UnityEngine): Texture, Texture2D with real 8-bit pixels (row 0 at
// the bottom), PNG/JPG through the image packages, and RenderTexture as a plain pixel buffer.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public partial class Texture
    {
        internal int widthValue, heightValue;

        public int width => widthValue;
        public int height => heightValue;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        // Maps a coordinate outside 0..size-1 into it the way the wrap mode samples.
        internal int Wrap(int i, int size)
        {
            if (i >= 0 && i < size) return i;
            switch (wrapMode)
            {
                case TextureWrapMode.Clamp:
                    return i < 0 ? 0 : size - 1;
                case TextureWrapMode.Mirror:
                    int period = size * 2, m = ((i % period) + period) % period;
                    return m < size ? m : period - 1 - m;
                case TextureWrapMode.MirrorOnce:
                    int a = i < 0 ? -i - 1 : i;
                    return a < size ? a : size - 1;
                default:
                    return ((i % size) + size) % size;
            }
        }
    }

    public partial class Texture2D
    {
        internal Color32[] pixels;
        readonly bool mipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Failed to create texture because of invalid parameters.");
            format = textureFormat;
            this.mipChain = mipChain;
            SetSize(width, height);
        }

        public TextureFormat format { get; internal set; }
        /// <summary>
        /// Always true in this stub, whereas in Unity a texture imported without Read/Write enabled
        /// is not readable and its pixel calls fail.
        /// </summary>
        public bool isReadable => true;

        internal void SetSize(int w, int h)
        {
            widthValue = w;
            heightValue = h;
            pixels = new Color32[w * h];
        }

        internal Color32 Store(Color32 c)
        {
            if (format == TextureFormat.RGB24) c.a = 255;
            return c;
        }

        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0) return new Color(0, 0, 0, 0);
            return pixels[Wrap(y, height) * width + Wrap(x, width)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (pixels.Length == 0) return;
            pixels[Wrap(y, height) * width + Wrap(x, width)] = Store(color);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            if (pixels.Length == 0) return new Color(0, 0, 0, 0);
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
            float tx = fx - x0, ty = fy - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        public Color[] GetPixels()
        {
            var result = new Color[pixels.Length];
            for (int i = 0; i < pixels.Length; i++) result[i] = pixels[i];
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (!CheckLength(colors?.Length ?? 0, "SetPixels")) return;
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (!CheckLength(colors?.Length ?? 0, "SetPixels32")) return;
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
        }

        bool CheckLength(int length, string method)
        {
            if (length >= pixels.Length) return true;
            Debug.LogError($"Texture2D.{method} called with invalid number of pixels in the array");
            return false;
        }

        /// <summary>
        /// Empty in this stub: the pixel calls work on the array directly, so changes show without
        /// Apply, while Unity's Apply uploads them to the GPU and by default rebuilds the mip
        /// levels; the only mips this stub has are those GetRawTextureData computes from level 0 on
        /// each call.
        /// </summary>
        public void Apply() { }

        // Copies the rectangle of RenderTexture.active (bottom-left origin) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            // With no active RenderTexture nothing is copied in this stub, whereas Unity then
            // reads from the screen.
            if (rt == null) return;
            int sx = Mathf.RoundToInt(source.x), sy = Mathf.RoundToInt(source.y);
            int w = Mathf.RoundToInt(source.width), h = Mathf.RoundToInt(source.height);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int rx = sx + x, ry = sy + y, tx = destX + x, ty = destY + y;
                    if (rx < 0 || ry < 0 || rx >= rt.width || ry >= rt.height) continue;
                    if (tx < 0 || ty < 0 || tx >= width || ty >= height) continue;
                    pixels[ty * width + tx] = Store(rt.pixels[ry * rt.width + rx]);
                }
        }

        // The bytes of every mip level in the texture's format, level 0 first.
        public byte[] GetRawTextureData()
        {
            using var stream = new MemoryStream();
            Color32[] level = pixels;
            int w = width, h = height;
            while (true)
            {
                foreach (var c in level)
                {
                    if (format == TextureFormat.ARGB32) stream.WriteByte(c.a);
                    stream.WriteByte(c.r); stream.WriteByte(c.g); stream.WriteByte(c.b);
                    if (format == TextureFormat.RGBA32) stream.WriteByte(c.a);
                }
                if (!mipChain || (w <= 1 && h <= 1) || level.Length == 0) break;
                (level, w, h) = HalfSize(level, w, h);
            }
            return stream.ToArray();
        }

        static (Color32[], int, int) HalfSize(Color32[] src, int w, int h)
        {
            int nw = Math.Max(1, w / 2), nh = Math.Max(1, h / 2);
            var dst = new Color32[nw * nh];
            for (int y = 0; y < nh; y++)
                for (int x = 0; x < nw; x++)
                {
                    int r = 0, g = 0, b = 0, a = 0, n = 0;
                    for (int dy = 0; dy < 2; dy++)
                        for (int dx = 0; dx < 2; dx++)
                        {
                            int px = Math.Min(x * 2 + dx, w - 1), py = Math.Min(y * 2 + dy, h - 1);
                            var c = src[py * w + px];
                            r += c.r; g += c.g; b += c.b; a += c.a; n++;
                        }
                    dst[y * nw + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
                }
            return (dst, nw, nh);
        }

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)base.CloneAsset();
            copy.pixels = (Color32[])pixels.Clone();
            return copy;
        }
    }

    public static class ImageConversion
    {
        // PNG loads as RGBA32 and JPG as RGB24, resizing the texture; false (texture unchanged) on bad data.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 4) return false;
            bool png = data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            bool jpg = data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (!png && !jpg) return false;
            ImageResult image;
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image?.Data == null) return false;
            int w = image.Width, h = image.Height;
            tex.format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            tex.SetSize(w, h);
            for (int y = 0; y < h; y++)
            {
                int src = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++, src += 4)
                    tex.pixels[y * w + x] = tex.Store(new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]));
            }
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            if (w == 0 || h == 0) return Array.Empty<byte>();
            bool rgb = tex.format == TextureFormat.RGB24;
            int bpp = rgb ? 3 : 4;
            var data = new byte[w * h * bpp];
            int i = 0;
            for (int y = h - 1; y >= 0; y--)
                for (int x = 0; x < w; x++)
                {
                    var c = tex.pixels[y * w + x];
                    data[i++] = c.r; data[i++] = c.g; data[i++] = c.b;
                    if (!rgb) data[i++] = c.a;
                }
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(data, w, h, rgb ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }

    public partial class RenderTexture
    {
        internal Color32[] pixels;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            widthValue = width;
            heightValue = height;
            this.depth = depth;
            this.format = format;
            pixels = new Color32[width * height];
        }

        public static RenderTexture active { get; set; }
        public int depth { get; }
        public RenderTextureFormat format { get; }

        /// <summary>
        /// GetTemporary always makes a new texture and ReleaseTemporary does nothing in this stub,
        /// while Unity hands out and takes back pooled textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
            => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { }

        internal void Fill(Color color)
        {
            Color32 c = color;
            for (int i = 0; i < pixels.Length; i++) pixels[i] = c;
        }

        internal override Object CloneAsset()
        {
            var copy = (RenderTexture)base.CloneAsset();
            copy.pixels = (Color32[])pixels.Clone();
            return copy;
        }
    }
}
