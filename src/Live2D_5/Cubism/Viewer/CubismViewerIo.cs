/*
 * Static helpers for reading files and persisting settings. LoadAsset reads a file synchronously
 * as bytes, as text or as a decoded Texture2D, chosen by the requested type, and the generic form
 * casts the result with as. LoadConfig and SaveConfig keep one JSON file per settings type, named
 * after the type, in Unity's persistent data folder; in the editor neither of them touches that
 * file.
 */
using System;
using System.IO;
using UnityEngine;

namespace Live2D_5.Cubism.Viewer
{
    /// <summary>
    /// ファイルの読み込みと設定の保存を行う。
    /// </summary>
    public static class CubismViewerIo
    {
        /// <summary>
        /// ファイル名を取得する。
        /// </summary>
        public static String GetFileName(String path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// フォルダ名を取得する。
        /// </summary>
        public static String GetDirectoryName(String path)
        {
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// ファイルを読み込む。ファイルの読込みはパスを指定して読み込む。
        /// </summary>
        public static T LoadAsset<T>(String absolutePath)
            where T : class
        {
            // Because of the as cast, a T other than byte[], String or Texture2D never yields a
            // null result: the non-generic overload throws NotSupportedException first.
            return LoadAsset(typeof(T), absolutePath) as T;
        }

        /// <summary>
        /// ファイルを読み込む。ファイルの読込みはパスを指定して読み込む。
        /// </summary>
        public static object LoadAsset(Type assetType, String absolutePath)
        {
            if (assetType == typeof(byte[]))
            {
                return File.ReadAllBytes(absolutePath);
            }
            else if (assetType == typeof(String))
            {
                return File.ReadAllText(absolutePath);
            }
            else if (assetType == typeof(Texture2D))
            {
                // The 1x1 size is only a starting size; LoadImage resizes the texture to the
                // decoded image's dimensions.
                var texture = new Texture2D(1, 1);
                texture.LoadImage(File.ReadAllBytes(absolutePath));
                return texture;
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// JSONファイルから設定を読み込む。
        /// </summary>
        public static T LoadConfig<T>()
            where T : class, new()
        {
            // In the editor a fresh default instance is returned, so saved settings are never read
            // there.
            if (Application.isEditor)
            {
                return new T();
            }
            try
            {
                var dir = Application.persistentDataPath;
                var name = typeof(T).Name;
                // For CubismViewerConfig, for example, the file is CubismViewerConfig.json under
                // the persistent data path.
                var path = Path.Combine(dir, name + ".json");
                return JsonUtility.FromJson<T>(File.ReadAllText(path));
            }
            catch
            {
                // Any failure, such as a missing file or malformed JSON, falls back to a new
                // instance with its field initializers applied, for example ScreenWidth 540.
                return new T();
            }
        }

        /// <summary>
        /// 設定をJSONファイルにして保存する。
        /// </summary>
        public static void SaveConfig<T>(T config)
            where T : class
        {
            if (Application.isEditor)
            {
                return;
            }
            var json = JsonUtility.ToJson(config);
            // An empty JSON result writes nothing and leaves any earlier file as it is.
            if (String.IsNullOrEmpty(json))
            {
                return;
            }
            var dir = Application.persistentDataPath;
            var name = typeof(T).Name;
            var path = Path.Combine(dir, name + ".json");
            // WriteAllText replaces the whole file on each save.
            File.WriteAllText(path, json);
        }
    }
}
