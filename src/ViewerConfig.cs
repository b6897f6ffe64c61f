using System;
using System.IO;

/// <summary>
/// The model library's shared state: the scanned models, the current one, the open package and
/// the background and BGM paths.
/// </summary>
[Serializable]
public class ViewerConfig
{
    public string rootFolder;
    public Live2DModelConfig[] modelConfigs = new Live2DModelConfig[0];
    public Live2DModelConfig currentModel = new Live2DModelConfig();
    public string backgroundTexturePath;
    public string bgmPath;

    [NonSerialized]
    public LpkUnpaker3 lpkLoader2;

    /// <summary>
    /// Opens the current model's .lpk or .wpk package and reads its entries.
    /// </summary>
    public void OpenLpkOrWpk()
    {
        lpkLoader2 = new LpkUnpaker3(currentModel.mocFile);
        lpkLoader2.Load();
    }

    /// <summary>
    /// Progress of the open package's current work, 0..1; 1 when there is none or it failed.
    /// </summary>
    public float GetLpkLoderProces()
    {
        return lpkLoader2 == null ? 1f : lpkLoader2.process;
    }

    public void UnpackSubPackger(string entry, string outDir)
    {
        if (lpkLoader2 == null)
        {
            UnityEngine.Debug.LogWarning("No package is open.");
            return;
        }
        lpkLoader2.Unpack(entry, outDir);
    }

    public string[] ScanAllowedFile(string dir, string[] patterns, string[] renames, SearchOption option)
    {
        return FileHelper.ScanAllowedFile(dir, patterns, renames, option);
    }
}
