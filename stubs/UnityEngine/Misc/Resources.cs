// Stand-in of the Unity engine (UnityEngine): Resources, read from the Resources folder next to the
// program (the project's src/Resources, copied there by the build): PNG/JPG as Texture2D or Sprite,
// WAV/MP3/OGG as AudioClip, other files as TextAsset; null when absent, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] images = { ".png", ".jpg", ".jpeg" }, sounds = { ".wav", ".mp3", ".ogg" };
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            var dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, Path.GetFileName(path) + ".*")
                .Select(f => FromFile(f, type)).FirstOrDefault(o => o != null);
        }

        public static Object[] LoadAll(string path, Type type)
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => FromFile(f, type)).Where(o => o != null).ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        /// <summary>
        /// This unloads nothing, unlike Unity, which frees assets that nothing references any more.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);

        static Object FromFile(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(file);
            Object asset = null;
            // Any image file gives a Sprite when a Sprite is asked for, whereas Unity returns a
            // Sprite only for a texture imported as a sprite.
            if (images.Contains(ext) && (type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)))
            {
                var texture = new Texture2D(2, 2);
                if (!texture.LoadImage(File.ReadAllBytes(file))) return null;
                texture.name = name;
                asset = type == typeof(Sprite) ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : texture;
            }
            else if (sounds.Contains(ext) && type.IsAssignableFrom(typeof(AudioClip)))
                asset = AudioClipDecoder.Decode(File.ReadAllBytes(file), name);
            else if (!images.Contains(ext) && !sounds.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset)))
                asset = TextAsset.FromBytes(File.ReadAllBytes(file));
            if (asset != null) asset.name = name;
            return asset;
        }
    }
}
