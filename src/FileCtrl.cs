/*
 * Keeps the viewer's file trees in step with the viewer config. When the config changes as a
 * whole, the scanned model files are listed. Picking one either shows that model's motions and
 * sounds or, for a package, opens it in a coroutine and then lists its entries or its first
 * entry's motions. Each motion node stores its motion, sound and text paths as a small JSON
 * dictionary, which CreateStateDictionary writes and FromDictionary reads. The shared node
 * callback uses these values to set icons when nodes are shown and to pass them to
 * ConfigController when a node is picked.
 */
using B83.Win32;
using Newtonsoft.Json;
using Spine;
using SpringGUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FileCtrl : MonoSingleton<FileCtrl>
{
    /// <summary>
    /// Replaced by each config change event and read later by the tree callbacks, so a callback
    /// always sees the latest config rather than the one in use when its tree was built.
    /// </summary>
    public ViewerConfig config;

    public UITree modelTree;
    public UITree modelInPackageTree;
    public UITree relatedFileTree;
    public Sprite live2dIcon;
    public Sprite spineIcon;
    public Sprite spineJsonIcon;
    public Sprite lpkIcon;
    object modelList;
    public Toggle isShowModelTree;
    /// <summary>
    /// Holds the running loop over all characters so that starting it again can stop the earlier
    /// run first.
    /// </summary>
    Coroutine playAllCharactersRoutine;
    void Start()
    {
        AddListener();
        Init();
    }

    void OnEnable()
    {
        AddListener();
    }

    /// <summary>
    /// Removing the listener while disabled keeps a hidden object from rebuilding its trees on
    /// config changes.
    /// </summary>
    void OnDisable()
    {
        CancelListener();
    }

    public void Init()
    {
        modelTree.gameObject.SetActive(false);
        modelInPackageTree.gameObject.SetActive(false);
        relatedFileTree.gameObject.SetActive(false);
    }

    public void AddListener()
    {
        // The null-conditional call means nothing is registered if ConfigController does not exist
        // yet.
        ConfigController.Instance?.onConfigChanged.AddListener(EventHandler);
    }

    public void CancelListener()
    {
        ConfigController.Instance?.onConfigChanged.RemoveListener(EventHandler);
    }

    /// <summary>
    /// Every change type updates the stored config, but only a full change hides the trees and
    /// rebuilds the model list.
    /// </summary>
    void EventHandler(ViewerConfig newConfig, Live2DViewerConfigChangeType changeType)
    {
        config = newConfig;
        if (changeType == Live2DViewerConfigChangeType.ALL)
        {
            Init();
            ShownFiletree(isShowModelTree);
        }
    }

    /// <summary>
    /// The model tree's visibility follows the toggle, and it is filled only when the toggle is on.
    /// An exception while filling is logged instead of thrown, so the config event that called this
    /// is not broken.
    /// </summary>
    public void ShownFiletree(Toggle t)
    {
        bool toggleIsOn = t.isOn;
        if (t.isOn)
        {
            modelTree.gameObject.SetActive(true);
        }
        else
        {
            modelTree.gameObject.SetActive(false);
        }

        try
        {
            if (toggleIsOn)
            {
                PopulateScanedFile(modelTree);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    /// <summary>
    /// Adds one entry per model config, in config order, using each config's moc file path. The
    /// selection branch reads the node state as an integer and passes it to OnSelectModel_i, which
    /// the all-characters loop also calls with a model config index.
    /// </summary>
    public void PopulateScanedFile(UITree UITree)
    {
        UITree.SetKey(KeyCode.E, KeyCode.R);
        // The unpack button is shown again only after a package has been opened by the loading
        // coroutine.
        unpackLpkBtn.SetActive(false);
        Live2DModelConfig[] modelConfigs = config.modelConfigs;

        List<string> list = new List<string>();
        if ((modelConfigs != null) && (modelConfigs.Length > 0))
        {
            foreach (Live2DModelConfig modelConfig in modelConfigs)
            {
                list.Add(modelConfig.mocFile);
            }
        }

        UITree.PopulateList(list,
            delegate (UITreeNode treeNode, bool toggleSetting_ToggleIsOn)
            {
                // The true branch only decorates a node, setting its icon and shortening its
                // label. The false branch acts on a picked node.
                if (toggleSetting_ToggleIsOn)
                {
                    string fileName = Path.GetFileName(treeNode.text.text);

                    // The first matching test wins. For example, "hero.skel.bytes" gets the Spine
                    // icon, "hero.json" the Spine JSON icon and "pack.wpk" the package icon. A
                    // name that matches none keeps its default sprite, but the image is still
                    // turned on.
                    if (fileName.Contains(".moc") || fileName.Contains(".moc3"))
                    {
                        treeNode.togImg.sprite = live2dIcon;
                    }
                    else if (fileName.Contains(".skel") || fileName.Contains(".skel.bytes"))
                    {
                        treeNode.togImg.sprite = spineIcon;
                    }
                    else if (fileName.Contains(".json"))
                    {
                        treeNode.togImg.sprite = spineJsonIcon;
                    }
                    else if (fileName.Contains(".lpk") || fileName.Contains(".wpk"))
                    {
                        treeNode.togImg.sprite = lpkIcon;
                    }
                    treeNode.togImg.gameObject.SetActive(true);

                    // Only the last extension is removed, so "dir/hero.skel.bytes" is shown as
                    // "dir/hero.skel". The icon is picked before this step because it needs the
                    // full extension.
                    string txt = treeNode.text.text;
                    string nameWithoutExtension = Path.GetFileNameWithoutExtension(txt);
                    txt = Path.Combine(Path.GetDirectoryName(txt), nameWithoutExtension);
                    treeNode.text.text = txt;
                }
                else
                {
                    string state = treeNode.treeData.state;
                    // A true result means the picked model belongs to a package. StopAllCoroutines
                    // then cancels any package load, unpack or all-characters run on this object
                    // before the package load starts.
                    bool isBelong_LpkCollection = ConfigController.Instance.OnSelectModel_i(int.Parse(state));
                    if (isBelong_LpkCollection)
                    {
                        StopAllCoroutines();
                        StartCoroutine(__OpenLpk_LoadModel(ConfigController.Instance.config, UITree));
                    }
                    else
                    {
                        string txt = File.Exists(config.currentModel.modelJsonFile) ? File.ReadAllText(config.currentModel.modelJsonFile) : null;
                        PopulateRelatedFile(relatedFileTree, txt);
                    }
                }
            }, config.rootFolder);
    }

    /// <summary>
    /// Visible only while a package is open, and hidden again each time the scanned list is
    /// rebuilt.
    /// </summary>
    public GameObject unpackLpkBtn;

    /// <summary>
    /// Waits one frame, starts opening the package and then copies the loader's progress into the
    /// tree's progress bar each frame until it reaches 1. After that it lists the package's entries
    /// for a collection, or selects the first entry key and shows its motions for a single package.
    /// </summary>
    public IEnumerator __OpenLpk_LoadModel(ViewerConfig config, UITree uITree)
    {
        yield return null;

        unpackLpkBtn.SetActive(true);

        config.OpenLpkOrWpk();
        // Kept in a field because the collection tree callback and the unpack button read the
        // entries later, after this coroutine has ended.
        lpkLoader2 = config.lpkLoader2;

        while (config.GetLpkLoderProces() < 1f)
        {
            uITree.process.value = config.GetLpkLoderProces();
            yield return null;
        }

        modelInPackageTree.gameObject.SetActive(lpkLoader2.isLpkCollection);
        if (lpkLoader2.isLpkCollection)
        {
            PopulateLpkCollectionEntry(modelInPackageTree.GetComponent<UITree>());
        }
        else
        {
            // An entry set with no keys makes this indexing throw, which ends the coroutine.
            string firstEntryKey = lpkLoader2.entries.Keys.ToArray()[0];
            ConfigController.Instance.OnSelectModel2(firstEntryKey);
            PopulateSubPackageFiles(relatedFileTree, lpkLoader2.entries[firstEntryKey]);
        }
    }

    /// <summary>
    /// Stays null until a package has been opened, so the unpack handler and the collection tree
    /// depend on that load having run.
    /// </summary>
    public LpkUnpaker3 lpkLoader2;

    /// <summary>
    /// The entry names are captured by the callback, so the integer in a node's state maps back to
    /// its entry name. That entry's value is passed as model settings JSON to build the motion
    /// list.
    /// </summary>
    public void PopulateLpkCollectionEntry(UITree UITree)
    {
        UITree.SetKey(KeyCode.G, KeyCode.B);
        List<string> strings = new List<string>();
        foreach (KeyValuePair<string, string> item in lpkLoader2.entries)
        {
            strings.Add(item.Key);
        }

        UITree.PopulateList(strings,
            delegate (UITreeNode treeNode, bool toggleSetting_ToggleIsOn)
            {
                if (!toggleSetting_ToggleIsOn)
                {
                    int index = int.Parse(treeNode.treeData.state);
                    string entryName = strings[index];
                    ConfigController.Instance.OnSelectModel2(entryName);

                    PopulateSubPackageFiles(relatedFileTree, lpkLoader2.entries[entryName]);
                }
            }, "");
    }

    /// <summary>
    /// Builds a root with one child per motion group and one leaf per motion. A group with no
    /// motions is dropped. Unlike the loose-file version, nothing is compared with the model's
    /// loaded files, so no leftover groups appear.
    /// </summary>
    public void PopulateSubPackageFiles(UITree UITree, string json)
    {
        UITree.gameObject.SetActive(true);
        ModelSettingJson modelSetting = new ModelSettingJson(json);
        if (modelSetting == null)
        {
            return;
        }


        UITreeData MotionsG = new UITreeData("json", new List<UITreeData>());

        string[] motionGroupNames = modelSetting.GetMotionGroupNames();
        if ((motionGroupNames != null) && (motionGroupNames.Length > 0))
        {
            foreach (string MotionGroup in motionGroupNames)
            {
                UITreeData MotionG = new UITreeData("MotionG_" + MotionGroup, new List<UITreeData>());

                int motionNum_InGroupX = modelSetting.GetMotionNum_InGroupX(MotionGroup);
                for (int k = 0; k < motionNum_InGroupX; k++)
                {
                    string motionFile = modelSetting.GetMotionFile(MotionGroup, k);
                    string soundFile = modelSetting.GetMotionSound(MotionGroup, k);
                    string text = modelSetting.GetMotionText(MotionGroup, k);
                    // A name falls back to the next choice only when a path is null, because
                    // GetFileNameWithoutExtension returns null only for null input. For example,
                    // with no motion and the sound "voice/a.wav", the node is named "a".
                    string nodeName = Path.GetFileNameWithoutExtension(motionFile) ?? (Path.GetFileNameWithoutExtension(soundFile) ?? Path.GetFileNameWithoutExtension(text));
                    string state = CreateStateDictionary(motionFile, soundFile, text);
                    MotionG.AddChild(new UITreeData(nodeName, state));
                }
                if (MotionG.ChildNodes.Count > 0)
                {
                    MotionsG.AddChild(MotionG);
                }
            }
        }

        UITree.Inject(MotionsG, 1, relatedFileNodeCallback());
    }

    /// <summary>
    /// Lists the motions named in the model's settings file and then adds two groups for loaded
    /// motion and sound files that the settings file does not reference.
    /// </summary>
    public void PopulateRelatedFile(UITree UITree, string json)
    {
        // Substring match that returns the first hit. Searching ["m/idle_01.mtn", "m/idle.mtn"]
        // for "idle" returns 0. A null name returns -1.
        int FindIndexInFileArray(string[] files, string curFileName)
        {
            if (curFileName == null)
            {
                return -1;
            }
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i].Contains(curFileName))
                {
                    return i;
                }
            }
            return -1;
        }

        // With no current model the tree is left as it was and is not shown.
        if (config.currentModel.name == null)
        {
            return;
        }

        UITree.gameObject.SetActive(true);

        // Works on copies because matched slots are overwritten below. Replacing elements of the
        // new arrays leaves the config's arrays unchanged.
        string[] loadedMotions = new string[0];
        string[] loadedSounds = new string[0];

        if (config.currentModel.motionFiles != null)
        {
            loadedMotions = new string[config.currentModel.motionFiles.Length];
        }
        if (config.currentModel.soundFiles != null)
        {
            loadedSounds = new string[config.currentModel.soundFiles.Length];
        }

        if (config.currentModel.motionFiles != null)
        {
            Array.Copy(config.currentModel.motionFiles, loadedMotions, loadedMotions.Length);
        }
        if (config.currentModel.soundFiles != null)
        {
            Array.Copy(config.currentModel.soundFiles, loadedSounds, loadedSounds.Length);
        }

        UITreeData MotionsG = new UITreeData("MotionGroups", new List<UITreeData>());

        string modelJsonFile = config.currentModel.modelJsonFile;
        if (File.Exists(modelJsonFile))
        {
            ModelSettingJson modelSetting = new ModelSettingJson(File.ReadAllText(modelJsonFile, Encoding.UTF8));

            string[] motionGroupNames = modelSetting.GetMotionGroupNames();
            if ((motionGroupNames != null) && (motionGroupNames.Length > 0))
            {
                foreach (string MotionGroup in motionGroupNames)
                {
                    UITreeData MotionG = new UITreeData("motion_" + MotionGroup, new List<UITreeData>());

                    int motionNum_InGroupX = modelSetting.GetMotionNum_InGroupX(MotionGroup);
                    for (int k = 0; k < motionNum_InGroupX; k++)
                    {
                        string motionFile = modelSetting.GetMotionFile(MotionGroup, k);
                        string soundFile = modelSetting.GetMotionSound(MotionGroup, k);
                        string text = modelSetting.GetMotionText(MotionGroup, k);



                        // A matched slot becomes "inJson", which no later search will find. So a
                        // motion listed twice in the settings claims two different loaded files if
                        // both contain its name.
                        int fileIndex = FindIndexInFileArray(loadedMotions, Path.GetFileNameWithoutExtension(motionFile));
                        int soundIndex = FindIndexInFileArray(loadedSounds, Path.GetFileNameWithoutExtension(soundFile));
                        if (fileIndex >= 0)
                        {
                            loadedMotions[fileIndex] = "inJson";
                        }
                        if (soundIndex >= 0)
                        {
                            loadedSounds[soundIndex] = "inJson";
                        }
                        string state = CreateStateDictionary(motionFile, soundFile, text);
                        string nodeName = Path.GetFileNameWithoutExtension(motionFile) ?? (Path.GetFileNameWithoutExtension(soundFile) ?? Path.GetFileNameWithoutExtension(text));
                        MotionG.AddChild(new UITreeData(nodeName, state));
                    }
                    if (MotionG.ChildNodes.Count > 0)
                    {
                        MotionsG.AddChild(MotionG);
                    }
                }
            }
        }

        // Loaded motions left unmatched become leaf nodes whose state has only a motion path.
        // Empty and null slots are skipped.
        UITreeData notInJson = new UITreeData("--otherMotion", new List<UITreeData>());
        for (int i = 0; i < loadedMotions.Length; i++)
        {
            if (!string.IsNullOrEmpty(loadedMotions[i]) && loadedMotions[i] != "inJson")
            {
                string state = CreateStateDictionary(loadedMotions[i], null, null);
                UITreeData notInJsonChildi = new UITreeData(Path.GetFileNameWithoutExtension(loadedMotions[i]), state);
                notInJson.AddChild(notInJsonChildi);
            }
        }
        if (notInJson.ChildNodes.Count > 0)
        {
            MotionsG.AddChild(notInJson);
        }

        // Same as the motion leftovers, but the state carries only a sound path.
        UITreeData SoundG_NotInJson = new UITreeData("--otherSound", new List<UITreeData>());
        for (int j = 0; j < loadedSounds.Length; j++)
        {
            if (!string.IsNullOrEmpty(loadedSounds[j]) && loadedSounds[j] != "inJson")
            {
                string state = CreateStateDictionary(null, loadedSounds[j], null);
                UITreeData notInSoundJsonChildj = new UITreeData(Path.GetFileNameWithoutExtension(loadedSounds[j]), state);
                SoundG_NotInJson.AddChild(notInSoundJsonChildj);
            }
        }
        if (SoundG_NotInJson.ChildNodes.Count > 0)
        {
            MotionsG.AddChild(SoundG_NotInJson);
        }

        UITree.Inject(MotionsG, 1, relatedFileNodeCallback());
    }
    /// <summary>
    /// Shared by both motion trees. When a node is shown it gets an animation, sound or text icon
    /// from its stored paths. When it is picked it sends all three values to ConfigController.
    /// </summary>
    private Action<UITreeNode, bool> relatedFileNodeCallback()
    {
        return delegate (UITreeNode treeNode, bool toggleSetting_ToggleIsOn)
        {
            if (toggleSetting_ToggleIsOn)
            {
                string state = treeNode.treeData.state;
                // A state of "{}" holds no paths, so the node is left unchanged.
                if (state == "{}") return;
                string motionFile = FromDictionary(state, "motionFile");
                string soundFile = FromDictionary(state, "soundFile");
                string text = FromDictionary(state, "text");
                if (string.IsNullOrEmpty(motionFile))
                {
                    if (config.currentModel.motionFiles != null && !config.currentModel.motionFiles.Contains(Path.GetFileNameWithoutExtension(motionFile)))
                    {
                        treeNode.togImg.gameObject.SetActive(true);
                        treeNode.togImg.sprite = treeNode.missIcon;
                    }
                }
                else
                {
                    treeNode.togImg.gameObject.SetActive(true);
                    treeNode.togImg.sprite = treeNode.animIcon;
                }
                if (soundFile != null && config.currentModel.soundFiles != null && !config.currentModel.soundFiles.Contains(Path.GetFileNameWithoutExtension(soundFile)))
                {
                    treeNode.icon1.gameObject.SetActive(true);
                    treeNode.icon1.sprite = treeNode.soundIcon;
                }
                if (text != null)
                {
                    treeNode.icon2.gameObject.SetActive(true);
                    treeNode.icon2.sprite = treeNode.textIcon;
                }
            }
            else
            {
                string state = treeNode.treeData.state;
                if (state == "{}") return;
                string motionFile = FromDictionary(state, "motionFile");
                string wavFile = FromDictionary(state, "soundFile");
                string text = FromDictionary(state, "text");
                // Motion, sound and text are always sent in this order. A value missing from the
                // state is sent as null.
                ConfigController.Instance.OnSelectMotion(motionFile);
                ConfigController.Instance.OnSelectSound(wavFile);
                ConfigController.Instance.OnSelectText(text);
            }

        };
    }

    /// <summary>
    /// Unpacks the open package's first entry key. This throws if no package has been opened.
    /// </summary>
    public void __OnUnpackLpk()
    {
        StopAllCoroutines();
        StartCoroutine(__UnpackPackger(config, lpkLoader2.entries.Keys.ToArray()[0]));
    }

    /// <summary>
    /// Unpacks into a folder next to the model file with the same name. For example,
    /// "C:/m/pack.lpk" goes to "C:/m/pack". It waits until progress reaches 1 before opening that
    /// folder in Explorer.
    /// </summary>
    public IEnumerator __UnpackPackger(ViewerConfig config, string entry)
    {
        yield return null;
        string outputFolder = Path.GetDirectoryName(config.currentModel.mocFile);
        outputFolder = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(config.currentModel.mocFile) ?? "");
        config.UnpackSubPackger(entry, outputFolder);

        while (config.GetLpkLoderProces() < 1f)
        {
            yield return null;
        }

        // The quotes keep a folder path that contains spaces together as one argument.
        Process.Start("explorer.exe", "\"" + outputFolder + "\"");
    }

    /// <summary>
    /// Always writes all three keys, and Json.NET writes missing values as JSON null. For example:
    /// {"motionFile":"a.mtn","soundFile":null,"text":null}.
    /// </summary>
    private string CreateStateDictionary(string motionFile, string soundFile, string text)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("motionFile", motionFile);
        dictionary.Add("soundFile", soundFile);
        dictionary.Add("text", text);
        return JsonConvert.SerializeObject(dictionary);
    }

    /// <summary>
    /// Returns null when the state cannot be parsed, when the key is missing or when the stored
    /// value is JSON null. Callers therefore check for null rather than catching errors.
    /// </summary>
    private string FromDictionary(string state, string key)
    {
        Dictionary<string, string> dictionary = null;
        try
        {
            dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(state);
        }
        catch
        {
            return null;
        }
        if (dictionary.TryGetValue(key, out string value))
        {
            return value;
        }
        return null;
    }

    /// <summary>
    /// Only one run is kept: starting again stops the earlier run before the new one begins.
    /// </summary>
    public void OnLoopAllCharacters()
    {
        if (playAllCharactersRoutine != null)
        {
            StopCoroutine(playAllCharactersRoutine);
        }
        playAllCharactersRoutine = StartCoroutine(PlayAllCharacterAnims());
    }

    IEnumerator PlayAllCharacterAnims()
    {
        if (config.modelConfigs == null || config.modelConfigs.Length < 1)
        {
            yield break;
        }

        bool failed = false;
        // A single handler stays subscribed for the whole run. It only sets a flag, which is
        // cleared again for each model.
        Action<string> onFailed = _ => failed = true;
        SpineCreateControl.Instance.onSkelAnimLoadedFail += onFailed;
        for (int i = 0; i < config.modelConfigs.Length; i++)
        {
            // Only Spine models load through SpineCreateControl: the wait below would never end
            // for a Live2D model or a package.
            string file = config.modelConfigs[i].mocFile;
            // "hero.skel.bytes" and "hero.json" pass this test, while "hero.moc3" and "pack.lpk"
            // are skipped.
            if (!file.Contains(".skel") && !file.EndsWith(".json")) continue;
            // Progress is reset before selecting the model, so a 1 left over from the previous
            // model cannot end the wait straight away.
            SpineCreateControl.Instance.process = 0;
            failed = false;
            ConfigController.Instance.OnSelectModel_i(i);

            // Each model must finish loading before its animations play, and all must finish
            // before the next model is selected. A failed load never brings progress to 1, so it
            // ends the wait and the model is skipped.
            while (SpineCreateControl.Instance.process < 1f && !failed)
            {
                yield return null;
            }
            if (failed) continue;

            // Every animation of the loaded model is played, and the loop moves on only when all
            // of them report finished.
            SpineCreateControl.Instance.PlayAllAnims();

            while (!SpineCreateControl.Instance.IsAllAnimsFinished())
            {
                yield return null;
            }

        }
        // The handler is removed only when the loop runs to the end.
        SpineCreateControl.Instance.onSkelAnimLoadedFail -= onFailed;

    }
}
