using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class ViewerConfigChangedEvent : UnityEvent<ViewerConfig, Live2DViewerConfigChangeType> { }

/// <summary>
/// Owns the model library's config: scans a root folder into model configs, selects and loads a
/// model (Spine, Live2D, or a package entry), plays its motions, voices and captions, and applies
/// the background and BGM. Every change is raised through onConfigChanged.
/// </summary>
public class ConfigController : MonoSingleton<ConfigController>
{
    public ViewerConfig config = new ViewerConfig();
    public ViewerConfigChangedEvent onConfigChanged = new ViewerConfigChangedEvent();
    public Action OnScanRootFininshed;

    // Wildcard patterns of the next scan, and rename patterns paired with them by index.
    public string[] allowedStrings = new string[0];
    public string[] renameStrings = new string[0];

    // Used when no patterns were set: the Live2D, Spine and package presets of FileScannerCtrl.
    static readonly string[] defaultPatterns =
    {
        "*.moc", "*.moc.bytes", "*.moc3", "*.moc3.bytes",
        "*.skel", "*.skel.bytes", "*.json",
        "*.lpk", "*.wpk",
    };
    static readonly string[] motionExtensions = { ".mtn", ".motion3.json" };
    static readonly string[] soundExtensions = { ".mp3", ".wav", ".ogg" };

    enum ModelKind { None, Live2D, Spine, Package }

    /// <summary>
    /// The folder dialog's handler: scans path with the patterns into config.modelConfigs, one per
    /// model file, in ordinal path order.
    /// </summary>
    public void OnSelectRootFolder(nfd.NfdResult r, string path, string[] paths)
    {
        if (r != nfd.NfdResult.NFD_OKAY)
        {
            return;
        }
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
        {
            Log("Folder not found: " + path);
            return;
        }

        bool useDefaults = allowedStrings == null || allowedStrings.Length == 0;
        string[] patterns = useDefaults ? defaultPatterns : allowedStrings;
        string[] renames = useDefaults ? null : renameStrings;
        // The role configs that ModelShow writes beside each model ("<model>.cfg.json") are no models.
        string[] files = FileHelper.ScanAllowedFile(path, patterns, renames, SearchOption.AllDirectories)
            .Where(f => !f.EndsWith("cfg.json", StringComparison.OrdinalIgnoreCase)).Distinct().OrderBy(f => f, StringComparer.Ordinal).ToArray();

        Dictionary<string, string[]> folderFiles = new Dictionary<string, string[]>();
        config.rootFolder = path;
        config.modelConfigs = files.Select(f => CreateModelConfig(f, folderFiles)).ToArray();

        OnScanRootFininshed?.Invoke();
        onConfigChanged.Invoke(config, Live2DViewerConfigChangeType.ALL);
    }

    /// <summary>
    /// Makes modelConfigs[i] current and loads it; returns true for a package, which is not loaded
    /// here (the caller opens it).
    /// </summary>
    public bool OnSelectModel_i(int i)
    {
        if (config.modelConfigs == null || i < 0 || i >= config.modelConfigs.Length)
        {
            return false;
        }
        Live2DModelConfig model = config.modelConfigs[i];
        config.currentModel = model;

        bool isPackage = false;
        switch (GetModelKind(model.mocFile))
        {
            case ModelKind.Spine:
                if (MonoSingleton<LAppModelProxy5>.HasInstance())
                    LAppModelProxy5.Instance.ReleaseModel();
                SpineCreateControl.Instance.LoadSpine(model.mocFile);
                break;
            case ModelKind.Live2D:
                if (MonoSingleton<SpineCreateControl>.HasInstance())
                    SpineCreateControl.Instance.Init2();
                LAppModelProxy5.Instance.CreateLive2dInstance(model.mocFile, model.textureFiles, model.modelJsonFile, model.poseFile, config);
                break;
            case ModelKind.Package:
                isPackage = true;
                break;
        }

        onConfigChanged.Invoke(config, Live2DViewerConfigChangeType.MODEL);
        return isPackage;
    }

    /// <summary>
    /// Loads that entry of the open package with the package's files.
    /// </summary>
    public void OnSelectModel2(string entry)
    {
        LpkUnpaker3 loader = config.lpkLoader2;
        if (loader == null || entry == null || !loader.entries.TryGetValue(entry, out string json))
        {
            Log("No package entry: " + entry);
            return;
        }
        if (MonoSingleton<SpineCreateControl>.HasInstance())
            SpineCreateControl.Instance.Init2();
        LAppModelProxy5.Instance.LoadModel(json, loader.files);
        onConfigChanged.Invoke(config, Live2DViewerConfigChangeType.MODEL);
    }

    public void OnSelectMotion(string file)
    {
        if (string.IsNullOrEmpty(file) || !IsLive2DShown())
        {
            return;
        }
        LAppModelProxy5.Instance.PlayMotion(file);
    }

    public void OnSelectSound(string file)
    {
        if (string.IsNullOrEmpty(file))
        {
            return;
        }
        if (IsLive2DShown())
        {
            LAppModelProxy5.Instance.PlaySound(file);
        }
        else if (AudioManager.Instance != null)
        {
            string dir = Path.GetDirectoryName(config.currentModel.mocFile ?? "");
            string path = Path.IsPathRooted(file) || string.IsNullOrEmpty(dir) ? file : Path.Combine(dir, file);
            // Priority 2: a voice the user picked, as a normal action's voice.
            AudioManager.Instance.PlayVoiceFromFile(path, 2);
        }
    }

    public void OnSelectText(string text)
    {
        if (!string.IsNullOrEmpty(text) && LogMgr.Instance != null)
        {
            LogMgr.Instance.ShowDialogue(text);
        }
    }

    /// <summary>
    /// A dropped folder is scanned as the root; a dropped model file is added to the list (if new)
    /// and selected as a click on its tree row selects it.
    /// </summary>
    public void OnDragFile(string path)
    {
        if (Directory.Exists(path))
        {
            OnSelectRootFolder(nfd.NfdResult.NFD_OKAY, path, new[] { path });
            return;
        }
        if (!File.Exists(path) || GetModelKind(path) == ModelKind.None)
        {
            Log("Not a model file or folder: " + path);
            return;
        }

        Live2DModelConfig[] models = config.modelConfigs ?? new Live2DModelConfig[0];
        int index = Array.FindIndex(models, m => m.mocFile == path);
        if (index < 0)
        {
            config.modelConfigs = models.Concat(new[] { CreateModelConfig(path, new Dictionary<string, string[]>()) }).ToArray();
            index = config.modelConfigs.Length - 1;
            onConfigChanged.Invoke(config, Live2DViewerConfigChangeType.ALL);
        }
        // The model's row in the model tree takes it as a click does, which also opens a package or
        // lists the related files; with no such row (the tree hidden) the model is only loaded.
        SpringGUI.UITreeNode row = FileCtrl.Instance.modelTree.GetComponentsInChildren<SpringGUI.UITreeNode>()
            .FirstOrDefault(n => n.treeData?.state == index.ToString());
        if (row != null) row.OnPointerClick(null);
        else OnSelectModel_i(index);
    }

    public void OnSelectBackgroundPath(string path)
    {
        config.backgroundTexturePath = path;
        // "" shows the default background.
        BackgroundComponent.Instance.LoadFromFile(path ?? "");
        onConfigChanged.Invoke(config, Live2DViewerConfigChangeType.BACKGROUND);
    }

    public void OnSelectBGMPath(string path)
    {
        config.bgmPath = path;
        if (AudioManager.Instance != null)
        {
            // A null path plays the default BGM.
            AudioManager.Instance.PlayBGMMFromFile(string.IsNullOrEmpty(path) ? null : path);
        }
        onConfigChanged.Invoke(config, Live2DViewerConfigChangeType.BGM);
    }

    bool IsLive2DShown()
    {
        ModelKind kind = GetModelKind(config.currentModel?.mocFile);
        return (kind == ModelKind.Live2D || kind == ModelKind.Package)
            && MonoSingleton<LAppModelProxy5>.HasInstance() && LAppModelProxy5.Instance.GetModel() != null;
    }

    static ModelKind GetModelKind(string file)
    {
        if (string.IsNullOrEmpty(file)) return ModelKind.None;
        string f = file.ToLowerInvariant();
        if (f.EndsWith(".bytes")) f = f.Substring(0, f.Length - ".bytes".Length);
        if (f.EndsWith(".moc") || f.EndsWith(".moc3")) return ModelKind.Live2D;
        if (f.EndsWith(".skel") || f.EndsWith(".json")) return ModelKind.Spine;
        if (f.EndsWith(".lpk") || f.EndsWith(".wpk")) return ModelKind.Package;
        return ModelKind.None;
    }

    /// <summary>
    /// The config of one scanned model file; folderFiles caches each folder's files (all levels)
    /// for the models that share it.
    /// </summary>
    static Live2DModelConfig CreateModelConfig(string file, Dictionary<string, string[]> folderFiles)
    {
        string name = Path.GetFileName(file);
        if (name.EndsWith(".bytes", StringComparison.OrdinalIgnoreCase)) name = Path.GetFileNameWithoutExtension(name);
        Live2DModelConfig model = new Live2DModelConfig
        {
            name = Path.GetFileNameWithoutExtension(name),
            mocFile = file,
        };

        ModelKind kind = GetModelKind(file);
        if (kind == ModelKind.Package) return model;

        string folder = Path.GetDirectoryName(file);
        if (!folderFiles.TryGetValue(folder, out string[] under))
        {
            under = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            folderFiles[folder] = under;
        }
        model.soundFiles = under.Where(f => HasExtension(f, soundExtensions)).ToArray();
        if (kind != ModelKind.Live2D) return model;

        model.motionFiles = under.Where(f => HasExtension(f, motionExtensions)).ToArray();
        model.modelJsonFile = FindModelJson(file);
        JObject json = ReadJson(model.modelJsonFile);
        string jsonDir = Path.GetDirectoryName(model.modelJsonFile ?? file);
        JToken textures = json?["textures"] ?? json?["FileReferences"]?["Textures"];
        model.textureFiles = textures is JArray array
            ? array.Select(t => Path.Combine(jsonDir, (string)t)).ToArray()
            : under.Where(f => HasExtension(f, new[] { ".png" })).ToArray();
        string pose = (string)(json?["pose"] ?? json?["FileReferences"]?["Pose"]);
        if (!string.IsNullOrEmpty(pose))
            model.poseFile = Path.Combine(jsonDir, pose);
        else if (File.Exists(Path.Combine(folder, "pose.json")))
            model.poseFile = Path.Combine(folder, "pose.json");
        return model;
    }

    /// <summary>
    /// The settings JSON beside a moc: "<name>.model.json" / "<name>.model3.json", else the first
    /// JSON in the folder whose model (or FileReferences.Moc) names this moc file.
    /// </summary>
    static string FindModelJson(string mocFile)
    {
        string folder = Path.GetDirectoryName(mocFile);
        string mocName = Path.GetFileName(mocFile);
        string stem = mocName;
        if (stem.EndsWith(".bytes", StringComparison.OrdinalIgnoreCase)) stem = Path.GetFileNameWithoutExtension(stem);
        stem = Path.GetFileNameWithoutExtension(stem);
        foreach (string candidate in new[] { stem + ".model.json", stem + ".model3.json" })
        {
            string path = Path.Combine(folder, candidate);
            if (File.Exists(path)) return path;
        }
        foreach (string path in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
        {
            JObject json = ReadJson(path);
            string moc = (string)(json?["model"] ?? json?["FileReferences"]?["Moc"]);
            if (moc != null && Path.GetFileName(moc.Replace('\\', '/')) == mocName) return path;
        }
        return null;
    }

    static JObject ReadJson(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
        try
        {
            return JToken.Parse(File.ReadAllText(path)) as JObject;
        }
        catch (Exception)
        {
            return null;
        }
    }

    static bool HasExtension(string file, string[] extensions)
    {
        return extensions.Any(e => file.EndsWith(e, StringComparison.OrdinalIgnoreCase));
    }

    static void Log(string message)
    {
        Debug.LogWarning(message);
        if (LogMgr.Instance != null)
            LogMgr.Instance.CreateLogListUI(message);
    }
}
