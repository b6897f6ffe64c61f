using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Reads a Live2D package: an .lpk is a zip holding a CharacterCfg (characters and their
/// costumes, each costume's model JSON in the entry its path names) and the model files; a .wpk is
/// a zip holding a PackageCfg whose file names the inner .lpk. Encrypted packages are refused.
/// </summary>
public class LpkUnpaker3
{
    public string path;
    public bool isLpkCollection;
    // Entry name (costume name) -> that costume's model JSON text.
    public Dictionary<string, string> entries = new Dictionary<string, string>();
    // Every file of the package by its name in the zip; the model JSONs name their files this way.
    public Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    // 0..1 for the running load or unpack; 1 when done, failed or idle.
    public float process = 1f;

    public LpkUnpaker3(string path)
    {
        this.path = path;
    }

    public void Load()
    {
        process = 0f;
        entries.Clear();
        files.Clear();
        isLpkCollection = false;
        try
        {
            if (!File.Exists(path))
            {
                Log("Package not found: " + path);
                return;
            }

            using (ZipReader reader = new ZipReader(path))
            {
                if (path.EndsWith(".wpk", StringComparison.OrdinalIgnoreCase))
                {
                    Dictionary<string, byte[]> outer = ReadAll(reader);
                    PackageCfg packageCfg = FindConfig(outer, json => new PackageCfg().Read(json), c => !string.IsNullOrEmpty(c.file) && outer.ContainsKey(c.file));
                    if (packageCfg == null)
                    {
                        Log("No package config in " + path);
                        return;
                    }
                    using (ZipReader inner = new ZipReader(null, reader.GetInnerZip(packageCfg.file)))
                    {
                        files = ReadAll(inner);
                    }
                }
                else
                {
                    files = ReadAll(reader);
                }
            }
            process = 0.5f;

            CharacterCfg cfg = FindConfig(files, json => new CharacterCfg().Read(json), c => c.list != null);
            if (cfg == null)
            {
                Log("No character config in " + path);
                return;
            }
            if (!string.IsNullOrEmpty(cfg.encrypt) && !string.Equals(cfg.encrypt, "false", StringComparison.OrdinalIgnoreCase))
            {
                Log("Encrypted package, can't be read: " + path);
                return;
            }

            foreach (CharacterCfg.Character character in cfg.list)
            {
                if (character?.costume == null) continue;
                foreach (CharacterCfg.Costume costume in character.costume)
                {
                    if (costume == null || string.IsNullOrEmpty(costume.path)) continue;
                    if (!files.TryGetValue(costume.path, out byte[] bytes))
                    {
                        Log("Costume file not found in package: " + costume.path);
                        continue;
                    }
                    string key = string.IsNullOrEmpty(costume.name) || entries.ContainsKey(costume.name) ? costume.path : costume.name;
                    entries[key] = ReadText(bytes);
                }
            }
            isLpkCollection = entries.Count > 1;
        }
        catch (Exception e)
        {
            Log("Package can't be read: " + path + " (" + e.Message + ")");
        }
        finally
        {
            process = 1f;
        }
    }

    /// <summary>
    /// Writes the entry's model JSON as "<entry>.model.json" and every package file it names into
    /// outDir, under their names in the package.
    /// </summary>
    public void Unpack(string entry, string outDir)
    {
        process = 0f;
        try
        {
            if (entry == null || !entries.TryGetValue(entry, out string json))
            {
                Log("No entry " + entry + " in " + path);
                return;
            }
            Directory.CreateDirectory(outDir);
            string jsonName = string.Join("_", entry.Split(Path.GetInvalidFileNameChars())) + ".model.json";
            File.WriteAllText(Path.Combine(outDir, jsonName), json, new UTF8Encoding(false));

            List<string> names = new List<string>();
            CollectFileNames(JToken.Parse(json), names);
            for (int i = 0; i < names.Count; i++)
            {
                string target = Path.GetFullPath(Path.Combine(outDir, names[i]));
                // A name that resolves outside outDir is not written.
                if (target.StartsWith(Path.GetFullPath(outDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.WriteAllBytes(target, files[names[i]]);
                }
                process = (float)(i + 1) / (names.Count + 1);
            }
        }
        catch (Exception e)
        {
            Log("Unpack failed: " + entry + " (" + e.Message + ")");
        }
        finally
        {
            process = 1f;
        }
    }

    // Every string value of the JSON that names a file of the package, once each.
    void CollectFileNames(JToken token, List<string> names)
    {
        if (token is JValue value && value.Type == JTokenType.String)
        {
            string s = (string)value;
            if (files.ContainsKey(s) && !names.Contains(s)) names.Add(s);
            return;
        }
        foreach (JToken child in token.Children())
        {
            CollectFileNames(child, names);
        }
    }

    static Dictionary<string, byte[]> ReadAll(ZipReader reader)
    {
        Dictionary<string, byte[]> result = new Dictionary<string, byte[]>();
        foreach (string name in reader.GetFileNames())
        {
            if (name.EndsWith("/")) continue;
            result[name] = reader.ReadFile(name);
        }
        return result;
    }

    // The first .json/.mlve file (in name order) that parses as T and passes the check.
    static T FindConfig<T>(Dictionary<string, byte[]> zipFiles, Func<string, T> read, Func<T, bool> isValid) where T : class
    {
        foreach (string name in zipFiles.Keys.OrderBy(k => k, StringComparer.Ordinal))
        {
            string ext = Path.GetExtension(name).ToLowerInvariant();
            if (ext != ".json" && ext != ".mlve") continue;
            try
            {
                T cfg = read(ReadText(zipFiles[name]));
                if (cfg != null && isValid(cfg)) return cfg;
            }
            catch (Exception)
            {
                // Not a config of this kind.
            }
        }
        return null;
    }

    static string ReadText(byte[] bytes)
    {
        using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
        {
            return reader.ReadToEnd();
        }
    }

    static void Log(string message)
    {
        Debug.LogWarning(message);
        if (LogMgr.Instance != null)
            LogMgr.Instance.CreateLogListUI(message);
    }
}
