using System;
using System.IO;
using UnityEngine;

/// <summary>Finds the saved config of the model that ModelManager is loading.</summary>
public class ConfigFileMgr : MonoSingleton<ConfigFileMgr>
{
    /// <summary>The ModelCfg saved as &lt;model&gt;.cfg.json beside ModelManager's model, or null.</summary>
    public ModelCfg OnLoadModelStart()
    {
        string model = ModelManager.Instance != null ? ModelManager.Instance.curModel : null;
        if (string.IsNullOrEmpty(model) || !Path.IsPathRooted(model)) return null;

        ModelCfg saved;
        try
        {
            saved = new ModelCfg { model = model }.Read();
        }
        catch (Exception e)
        {
            Debug.LogWarning("Model config not read: " + e.Message);
            return null;
        }

        // A file without a model path holds no ModelCfg. Write made the paths relative.
        if (saved == null || string.IsNullOrEmpty(saved.model)) return null;

        saved.GenerateAbsolutePath(Path.Combine(Path.GetDirectoryName(model),
            Path.GetFileNameWithoutExtension(model) + ".cfg.json"));
        return saved;
    }
}
