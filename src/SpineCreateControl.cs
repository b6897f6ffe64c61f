/*
 * Loads Spine skeletons, JSON or binary, with their atlas and PNG pages from disk or from bytes,
 * and reads the Spine version to pick a per-version loader whose result becomes the current
 * controller. File loads go LoadSpine(string) or LoadSpineFromFile, then LoadSpine(bytes), then
 * the load coroutine, which sets version through IsSpineSkeletonFile, builds page textures and
 * calls SwitchSpineCtrl, then SetCtrl. Failures are reported through onSkelAnimLoadedFail, which
 * Start wires to OnFailed, so they also set isLoadFailed and raise onSkelAnimLoaded(false).
 * Thumbnail loads are serialised by a queue whose handler unsubscribes itself and starts the next
 * item. The remaining public methods pass skin, animation, shader, shadow, mixed-skin, part and
 * sound actions on to curControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json.Serialization;
using Spine42;
using System.Linq;
using Newtonsoft.Json;
using Object = UnityEngine.Object;
using System.Text;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

public class SpineCreateControl : MonoSingleton<SpineCreateControl>
{
    /// <summary>
    /// When true, OnEnable loads testPath as a normal, non-added model.
    /// </summary>
    public bool isTest = false;
    public string testPath = @"D:\tempData\spine-converter\test4\1101\1101_lv1\1101_lv1.skel";
    public float sizeScale = 1;
    public float animSpeedScal = 1;
    /// <summary>
    /// Every controller from a non-thumbnail load, each added once; OnSelectModel and DelCurModel
    /// choose the current controller from this list.
    /// </summary>
    public List<SpineControlBase> ControllerDict = new List<SpineControlBase>();
    [Header("")]
    public Action<bool> onSkelAnimLoaded;
    public Action<string> onSkelAnimLoadedFail;
    // Raised once per LoadSpineFromLoadingCfg: the loaded controller (null on failure) and success.
    public Action<SpineControlBase, bool> onSkelLoaded;
    /// <summary>
    /// Reset at the start of each load coroutine and set by OnFailed; UpdateModelState and
    /// OnLoadingCfgLoaded use it to decide success.
    /// </summary>
    private bool isLoadFailed;
    /// <summary>
    /// While true, a loaded controller is neither added to ControllerDict nor made current; the
    /// coroutine only raises onSkelAnimLoaded(false).
    /// </summary>
    public bool skelAnimLoaded_ForThumbnail = false;

    [Header("global")]
    public Material material;
    public Shader[] shaders;

    public List<string> anims2;
    public List<string> skins2;
    public List<string> slotNames;
    public string selectedAnim;
    public string selectedSkin;
    public string selectedShader;
    public List<string> animNamefilter;
    public List<string> skinNamefilter;
    public bool isCastShadows;
    /// <summary>
    /// Set to -1 by SelectShader when no shader matches.
    /// </summary>
    int shaderIndex = 0;
    public bool loopSingleAnim;

    /// <summary>
    /// The page textures of the latest load, in atlas page order and named after their pages; Init2
    /// destroys them.
    /// </summary>
    public Texture2D[] textures2;

    [Header("")]
    public float process = 0;
    public string curSkelPath;
    public bool isCreateThumbnail;
    public SpineControlBase preControl;
    public SpineControlBase curControl;
    /// <summary>
    /// Loads requested through EnterQueue while another is running, served first in, first out.
    /// </summary>
    Queue<(string modelFile, Action callback)> loadQueue = new();
    public bool isDebug = true;
    /// <summary>
    /// The controller the latest load coroutine produced, kept even when it is a thumbnail and
    /// never becomes current.
    /// </summary>
    public SpineControlBase tmpController;

    /// <summary>
    /// One loader per supported version. SwitchSpineCtrl creates each one lazily and returns the
    /// loader itself as the controller, so a non-added load reuses the same instance.
    /// </summary>
    private SpineCreateControl21 SpineCreateControl21;
    private SpineCreateControl30 SpineCreateControl30;
    private SpineCreateControl34 SpineCreateControl34;
    private SpineCreateControl35 SpineCreateControl35;
    private SpineCreateControl36 SpineCreateControl36;
    private SpineCreateControl37 SpineCreateControl37;
    private SpineCreateControl38 SpineCreateControl38;
    private SpineCreateControl40 SpineCreateControl40;
    private SpineCreateControl41 SpineCreateControl41;
    private SpineCreateControl42 SpineCreateControl42;

    public List<List<string>> mixedSkinGroups;
    public Dictionary<GameObject, string> selectedMixItemDict;

    public AudioSource asVoice;
    /// <summary>
    /// A cache shared by all instances, mapping a sound path to the first clip built for it.
    /// </summary>
    public static Dictionary<string, AudioClip> audioClipDict = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Holds the bytes for relative sound paths; LoadSound2 reads from it when the path has no
    /// root.
    /// </summary>
    public Dictionary<string, byte[]> FileByteDict;

    public string version;
    bool isLoading = false;
    /// <summary>
    /// The callback of the queued load in progress; it runs only when that load succeeds.
    /// </summary>
    Action tmpCallback;

    void Start()
    {
        // This subscription is what makes every failure message set isLoadFailed and complete the
        // queued and cfg loads by raising onSkelAnimLoaded(false).
        onSkelAnimLoadedFail += OnFailed;
    }

    void OnFailed(string message)
    {
        isLoadFailed = true;
        onSkelAnimLoaded?.Invoke(false);
    }

    void OnEnable()
    {
        if (isTest)
        {
            LoadSpine(testPath, null, null, false);
        }
    }

    /// <summary>
    /// Hides the current controller's spine transform, destroys its part objects, and destroys the
    /// shared page textures. The controller stays in ControllerDict.
    /// </summary>
    public void Init2()
    {
        void DestroyTextures()
        {
            if (textures2 != null)
            {
                foreach (var texture in textures2)
                {
                    if (texture != null)
                    {
                        Destroy(texture);
                    }
                }

                textures2 = null; // Clear the reference
            }
        }

        if (curControl != null)
        {
            var trans = curControl.GetSpineAnimTransform();
            if (trans != null)
            {
                trans.gameObject.SetActive(false);
            }

            if (curControl.partGos != null)
            {
                foreach (var part in curControl.partGos)
                {
                    Destroy(part);
                }
            }
        }


        //清除贴图
        DestroyTextures();
    }

    /// <summary>
    /// Finds the atlas beside the skeleton and reads each page PNG from the skeleton's folder, then
    /// passes all bytes to the byte overload. Any missing file fails the whole load.
    /// </summary>
    public void LoadSpine(string skelFile, string atlasFile = null, string[] pngFiles = null, bool isAdd = false)
    {
        if (!isAdd)
        {
            // This runs before the path is checked, so even a bad path hides the current model
            // when not adding.
            Init2();
        }

        if (string.IsNullOrEmpty(skelFile) || !File.Exists(skelFile))
        {
            onSkelAnimLoadedFail?.Invoke(skelFile + " is not available!");
            return;
        }

        curSkelPath = skelFile;

        //skel
        var bytes_Skel = ReadFileBytes(skelFile);

        //atlas
        var dir = Path.GetDirectoryName(skelFile);
        var fileName = Path.GetFileNameWithoutExtension(skelFile);
        // A ".bytes" skeleton has two extensions. For example, "hero.skel.bytes" becomes
        // "hero.skel" and then "hero", so "hero.atlas" is looked for.
        if (skelFile.Contains(".bytes"))
        {
            fileName = Path.GetFileNameWithoutExtension(fileName);
        }

        var assetPath = Path.Combine(dir, fileName);
        var filePath_Atlas = Path.Combine(dir, fileName + ".atlas");
        if (!File.Exists(filePath_Atlas))
        {
            // The ".atlas.txt" form is the second candidate for the same base name.
            filePath_Atlas = filePath_Atlas + ".txt";
        }

        if (!File.Exists(filePath_Atlas))
        {
            Debug.LogError("Atlas file not found: " + filePath_Atlas);
            LogMgr.Instance.CreateLogListUI("Atlas file not found: " + filePath_Atlas, Color.red);
            LogMgr.Instance.CreateLogListUI("Try deep scanning", Color.green);
            // A second try strips one more extension. For example, "hero.json.txt" first looks for
            // "hero.json.atlas(.txt)", and then for "hero.atlas(.txt)".
            fileName = Path.GetFileNameWithoutExtension(fileName);

            assetPath = Path.Combine(dir, fileName);
            filePath_Atlas = Path.Combine(dir, fileName + ".atlas");

            if (!File.Exists(filePath_Atlas))
            {
                filePath_Atlas = filePath_Atlas + ".txt";
            }

            if (!File.Exists(filePath_Atlas))
            {
                onSkelAnimLoadedFail?.Invoke("Atlas file not found: " + filePath_Atlas);
                return;
            }
        }

        var atlasText = new TextAsset(File.ReadAllText(filePath_Atlas, Encoding.UTF8));


        //读取 贴图
        var lines = atlasText.text.Replace("\r", "").Split('\n');

        List<string> pages = new(); //等贴图都准备好了再加载

        if (lines[0].Trim() != "")
        {
            lines = AddEmptyLineAtStart(lines);
        }

        // Every trimmed line ending in ".png" counts as a page name, resolved relative to the
        // skeleton's directory.
        foreach (var line in lines)
        {
            var l = line.Trim();
            if (l.EndsWith(".png"))
            {
                pages.Add(l);
            }
        }

        // The byte arrays are indexed like pages, and the coroutine relies on that to name each
        // texture.
        byte[][] bytes = new byte[pages.Count][];
        for (int i = 0; i < pages.Count; i++)
        {
            var filePath_Texture = Path.Combine(dir, pages[i]);
            if (File.Exists(filePath_Texture))
            {
                bytes[i] = ReadFileBytes(filePath_Texture);
            }
            else
            {
                onSkelAnimLoadedFail?.Invoke("Texture file not found: " + filePath_Texture);
                return;
            }
        }

        LoadSpine(bytes_Skel, atlasText.text, bytes, isAdd);
    }

    /// <summary>LoadSpine(string...) with a given atlas and textures (in page order) when not null.</summary>
    public void LoadSpineFromFile(string skelFile, string atlasFile, string[] pngFiles, bool isAdd)
    {
        if (!isAdd)
        {
            Init2();
        }

        if (string.IsNullOrEmpty(skelFile) || !File.Exists(skelFile))
        {
            onSkelAnimLoadedFail?.Invoke(skelFile + " is not available!");
            return;
        }

        // Textures follow an atlas's page order, so without an atlas the files beside the skeleton
        // are used, as LoadSpine(string...) finds them.
        if (string.IsNullOrEmpty(atlasFile))
        {
            LoadSpine(skelFile, null, null, isAdd);
            return;
        }

        if (!File.Exists(atlasFile))
        {
            onSkelAnimLoadedFail?.Invoke("Atlas file not found: " + atlasFile);
            return;
        }

        curSkelPath = skelFile;
        var bytes_Skel = ReadFileBytes(skelFile);
        var atlasText = File.ReadAllText(atlasFile, Encoding.UTF8);

        // Pages are picked as the load coroutine picks them (lines ending in ".png"), so the byte
        // arrays line up with its pages.
        List<string> pages = new();
        foreach (var line in atlasText.Replace("\r", "").Split('\n'))
        {
            var l = line.Trim();
            if (l.EndsWith(".png"))
            {
                pages.Add(l);
            }
        }

        // Without given files, pages resolve relative to the atlas's directory, not the
        // skeleton's.
        var dir = Path.GetDirectoryName(atlasFile);
        // Given PNG files are matched to pages by index. With 3 pages and 2 files, index 2 has no
        // file and the load fails, naming pages[2].
        bool hasTextures = pngFiles != null && pngFiles.Length > 0;
        byte[][] bytes = new byte[pages.Count][];
        for (int i = 0; i < pages.Count; i++)
        {
            string filePath_Texture = hasTextures
                ? (i < pngFiles.Length ? pngFiles[i] : null)
                : Path.Combine(dir, pages[i]);
            if (!string.IsNullOrEmpty(filePath_Texture) && File.Exists(filePath_Texture))
            {
                bytes[i] = ReadFileBytes(filePath_Texture);
            }
            else
            {
                onSkelAnimLoadedFail?.Invoke("Texture file not found: " + (filePath_Texture ?? pages[i]));
                return;
            }
        }

        LoadSpine(bytes_Skel, atlasText, bytes, isAdd);
    }

    /// <summary>Page sizes ("w,h"), regions and pages of an atlas text, else file; isLog: log a miss.</summary>
    public List<string> GetAtlasPages(string atlasPath, string atlasText, out List<string> regions,
        out List<string> pages, bool isLog)
    {
        var sizes = new List<string>();
        regions = new List<string>();
        pages = new List<string>();

        if (atlasText == null)
        {
            if (string.IsNullOrEmpty(atlasPath) || !File.Exists(atlasPath))
            {
                if (isLog && LogMgr.Instance != null)
                    LogMgr.Instance.CreateLogListUI("Atlas file not found: " + atlasPath, Color.red);
                return sizes;
            }

            atlasText = File.ReadAllText(atlasPath, Encoding.UTF8);
        }

        // Both layouts: a page name after a blank line or the start, "key: value" entries, region names.
        bool pageNext = true;
        bool inPage = false;
        // Carriage returns are dropped, so files with CRLF line endings parse the same as files
        // with LF.
        foreach (var line in atlasText.Replace("\r", "").Split('\n'))
        {
            var l = line.Trim();
            if (l == "")
            {
                pageNext = true;
                continue;
            }

            if (pageNext)
            {
                pages.Add(l);
                pageNext = false;
                inPage = true;
                continue;
            }

            int colon = l.IndexOf(':');
            if (colon < 0)
            {
                regions.Add(l);
                inPage = false;
                continue;
            }

            // Only "size" entries in a page header are kept. For "size: 1024, 512", the values are
            // trimmed to "1024,512"; an entry with fewer than two values is ignored.
            if (inPage && l.Substring(0, colon).Trim() == "size")
            {
                var values = l.Substring(colon + 1).Split(',');
                if (values.Length >= 2)
                {
                    sizes.Add(values[0].Trim() + "," + values[1].Trim());
                }
            }
        }

        return sizes;
    }

    /// <summary>The region names of an atlas text, else of the atlas file.</summary>
    public List<string> GetTextureSlicing(string atlasPath, string atlasText)
    {
        // Page and size results are discarded; no logging happens on a missing file.
        GetAtlasPages(atlasPath, atlasText, out var regions, out _, false);
        return regions;
    }

    byte[] ReadFileBytes(string filePath)
    {
        return File.ReadAllBytes(filePath);
    }

    string[] AddEmptyLineAtStart(string[] lines)
    {
        var tmpLines = new List<string>(lines);
        tmpLines.Insert(0, "");
        return tmpLines.ToArray();
    }

    /// <summary>
    /// When adding, every version loader is replaced with a new instance, so the controllers
    /// already in ControllerDict are not reloaded in place. Otherwise the current visuals are
    /// cleared.
    /// </summary>
    public void LoadSpine(byte[] bytes_Skel, string atlas, byte[][] pngs, bool isAdd = false)
    {
        if (isAdd)
        {
            SpineCreateControl21 = new();
            SpineCreateControl30 = new();
            SpineCreateControl34 = new();
            SpineCreateControl35 = new();
            SpineCreateControl36 = new();
            SpineCreateControl37 = new();
            SpineCreateControl38 = new();
            SpineCreateControl40 = new();
            SpineCreateControl41 = new();
            SpineCreateControl42 = new();
        }
        else
        {
            Init2();
        }

        // Stopping all coroutines cancels any load in progress, and also any pending DelayAction
        // child destruction on this component.
        StopAllCoroutines();
        StartCoroutine(LoadSpine(bytes_Skel, atlas, pngs));
    }

    /// <summary>
    /// Checks the skeleton and sets version, builds one texture per atlas page from pngs in page
    /// order, and gets a controller from SwitchSpineCtrl. Any exception from the loader becomes a
    /// failure message.
    /// </summary>
    public IEnumerator LoadSpine(byte[] bytes_Skel, string atlas, byte[][] pngs)
    {
        process = 0.1f;
        isLoadFailed = false;
        var skeletonJson = IsSpineSkeletonFile(bytes_Skel);

        if (skeletonJson == null)
        {
            onSkelAnimLoadedFail?.Invoke(" skel File is not available! ");
            yield break;
        }

        if (string.IsNullOrEmpty(atlas)) yield return null;
        var atlasText = new TextAsset(atlas);

        //读取 贴图
        var lines = atlasText.text.Replace("\r", "").Split('\n');

        List<string> pages = new(); //等贴图都准备好了再加载

        for (int i = 0; i < lines.Length - 1; i++)
        {
            string l = lines[i].Trim();

            if (l.EndsWith(".png"))
            {
                pages.Add(l);
            }
        }

        if (pngs == null) yield return null;

        // pngs needs an entry for every page index found in the atlas text.
        textures2 = new Texture2D[pages.Count];
        for (int i = 0; i < pages.Count; i++)
        {
            textures2[i] = BytesToTexture2D(pngs[i]);
            textures2[i].name = pages[i].Replace(".png", "");
        }

        tmpController = new();
        try
        {
            tmpController = SwitchSpineCtrl(bytes_Skel, atlasText, skeletonJson);
        }
        catch (Exception e)
        {
            onSkelAnimLoadedFail?.Invoke(" Load spine failed " + e);
            yield break;
        }


        // A normal load registers the controller once and makes it current. A thumbnail load only
        // signals completion when the controller reports loaded.
        if (!skelAnimLoaded_ForThumbnail)
        {
            if (tmpController != null)
            {
                if (!ControllerDict.Contains(tmpController))
                {
                    ControllerDict.Add(tmpController);
                }
            }

            SetCtrl(tmpController);
        }
        else
        {
            if (tmpController.loaded)
                onSkelAnimLoaded?.Invoke(false);
        }
    }

    /// <summary>
    /// Sets the version field as a side effect, which SwitchSpineCtrl then reads. Input that
    /// Newtonsoft parses as JSON is treated as a JSON skeleton; anything that throws is treated as
    /// binary. The asset name comes from curSkelPath, so callers set that first.
    /// </summary>
    public TextAsset IsSpineSkeletonFile(byte[] bytes_Skel)
    {
        if (bytes_Skel == null)
        {
            return null;
        }

        TextAsset textAsset = new();
        string jsonData = System.Text.Encoding.UTF8.GetString(bytes_Skel);

        try
        {
            JsonConvert.DeserializeObject(jsonData);
            textAsset = new TextAsset(jsonData);
            textAsset.name = System.IO.Path.GetFileNameWithoutExtension(curSkelPath) + ".json";
            version = GetVersion(textAsset.text, null);
        }
        catch
        {
            // For binary input the TextAsset only carries the decoded text; the version comes from
            // the raw bytes.
            textAsset = new TextAsset(jsonData);
            textAsset.name = System.IO.Path.GetFileNameWithoutExtension(curSkelPath) + ".skel";
            version = GetVersion(null, bytes_Skel);
        }


        // If no version can be read in either form, the bytes are rejected as a skeleton.
        if (version == null)
        {
            return null;
        }

        // 所有特征匹配，判断为Spine骨骼导出文件
        return textAsset;
    }

    /// <summary>True when the file exists and the byte[] check reads a Spine version from it.</summary>
    public bool IsSpineSkeletonFile(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return false;
        }

        // This check also overwrites the shared version field.
        return IsSpineSkeletonFile(ReadFileBytes(path)) != null;
    }

    /// <summary>The region names a JSON skeleton's attachments use; binary ones are not parsed.</summary>
    public List<string> GetSlotsFormSkeletonFile(byte[] bytes_Skel, string atlas)
    {
        var names = new List<string>();
        if (bytes_Skel == null)
        {
            return names;
        }

        Newtonsoft.Json.Linq.JObject root;
        try
        {
            root = Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(bytes_Skel));
        }
        catch (Exception)
        {
            return names;
        }

        // Valid JSON without a "skeleton" key, such as a plain settings file, yields an empty
        // list.
        if (root["skeleton"] == null)
        {
            return names;
        }

        // From 3.8 skins are a list of {name, attachments}; before, an object of skin name -> slots.
        var skinSlots = new List<Newtonsoft.Json.Linq.JToken>();
        if (root["skins"] is Newtonsoft.Json.Linq.JArray skinList)
        {
            foreach (var skin in skinList)
            {
                skinSlots.Add(skin["attachments"]);
            }
        }
        else if (root["skins"] is Newtonsoft.Json.Linq.JObject skinMap)
        {
            foreach (var skin in skinMap.Properties())
            {
                skinSlots.Add(skin.Value);
            }
        }

        // A region is named by the attachment's "path", else its "name", else its key.
        string[] untextured = { "boundingbox", "path", "point", "clipping" };
        foreach (var slots in skinSlots.OfType<Newtonsoft.Json.Linq.JObject>())
        {
            foreach (var slot in slots.Properties())
            {
                if (!(slot.Value is Newtonsoft.Json.Linq.JObject attachments)) continue;
                foreach (var attachment in attachments.Properties())
                {
                    var data = attachment.Value as Newtonsoft.Json.Linq.JObject;
                    if (data == null || untextured.Contains(data["type"]?.ToString())) continue;
                    var name = data["path"]?.ToString() ?? data["name"]?.ToString() ?? attachment.Name;
                    // Each name is kept once, in first-seen order across skins and slots.
                    if (!names.Contains(name))
                    {
                        names.Add(name);
                    }
                }
            }
        }

        return names;
    }

    /// <summary>
    /// Picks the loader by version prefix and loads into it with the atlas text, page textures,
    /// skeleton asset, raw bytes, shared material, shaders, and this transform. For example,
    /// "3.8.99" passes every earlier test and reaches the 3.8 branch.
    /// </summary>
    private SpineControlBase SwitchSpineCtrl(byte[] bytes_Skel, TextAsset atlasText, TextAsset skeletonJson)
    {
        if (version.StartsWith("2.1"))
        {
            if (SpineCreateControl21 == null)
            {
                SpineCreateControl21 = new();
            }

            SpineCreateControl21.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                this.transform);
            return SpineCreateControl21;
        }

        if (version.StartsWith("3.0"))
        {
            if (SpineCreateControl30 == null)
            {
                SpineCreateControl30 = new();
            }

            SpineCreateControl30.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                this.transform);
            return SpineCreateControl30;
        }

        // 3.3 skeletons are loaded by the 3.4 loader.
        if (version.StartsWith("3.4") || version.StartsWith("3.3"))
        {
            if (SpineCreateControl34 == null)
            {
                SpineCreateControl34 = new();
            }

            SpineCreateControl34.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                this.transform);
            return SpineCreateControl34;
        }

        if (version.StartsWith("3.5"))
        {
            if (SpineCreateControl35 == null)
            {
                SpineCreateControl35 = new();
            }

            SpineCreateControl35.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                this.transform);
            return SpineCreateControl35;
        }

        if (version.StartsWith("3.6"))
        {
            if (SpineCreateControl36 == null)
            {
                SpineCreateControl36 = new();
            }

            SpineCreateControl36.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                this.transform);
            return SpineCreateControl36;
        }

        if (version.StartsWith("3.7"))
        {
            if (SpineCreateControl37 == null)
            {
                SpineCreateControl37 = new();
            }

            SpineCreateControl37.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                this.transform);
            return SpineCreateControl37;
        }

        if (version.StartsWith("4.0"))
        {
            if (SpineCreateControl40 == null)
            {
                SpineCreateControl40 = new();
            }

            SpineCreateControl40.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                this.transform);
            return SpineCreateControl40;
        }

        if (version.StartsWith("4.1"))
        {
            if (SpineCreateControl41 == null)
            {
                SpineCreateControl41 = new();
            }

            SpineCreateControl41.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                this.transform);
            return SpineCreateControl41;
        }

        if (version.StartsWith("4.2"))
        {
            if (SpineCreateControl42 == null)
            {
                SpineCreateControl42 = new();
            }

            SpineCreateControl42.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                this.transform);
            return SpineCreateControl42;
        }

        if (version.StartsWith("3.8"))
        {
            if (SpineCreateControl38 == null)
            {
                SpineCreateControl38 = new();
            }

            SpineCreateControl38.LoadSpine(atlasText, textures2, skeletonJson, bytes_Skel, material, shaders,
                this.transform);
            return SpineCreateControl38;
        }

        // Versions with no matching prefix, such as 2.0 or 3.1, fail the load.
        throw new NotSupportedException("Spine " + version + " is not supported");
    }

    public void UpdateAnimState()
    {
        // These lists are shared references to the controller's own lists, not copies; curControl
        // must be set first.
        anims2 = curControl.anims2;
        skins2 = curControl.skins2;
        slotNames = curControl.slotNames;
    }

    public void SetAnimSkinNameFilter(List<string> skinFilter, List<string> animFilter)
    {
        // A null filter keeps the stored one here, but null is still passed to the controller.
        if (skinFilter != null)
        {
            skinNamefilter = skinFilter;
        }

        if (animFilter != null)
        {
            animNamefilter = animFilter;
        }

        curControl.SetAnimSkinNameFilter(skinFilter, animFilter);
    }

    public void SetShadows(bool castShadows)
    {
        isCastShadows = castShadows;
        curControl.SetShadows(castShadows);
    }

    public void SelectSkin(string name)
    {
        selectedSkin = name;
        curControl.selectedSkin = name;
        curControl.SelectSkin(name);
    }

    public void PlayAnim(string name, int trackindex)
    {
        curControl.PlayAnim(name, trackindex);
    }

    public void PlayAnim(string name)
    {
        selectedAnim = name;
        curControl.selectedAnim = name;
        curControl.PlayAnim(name);
    }

    /// <summary>
    /// Accepts either a real shader name or the display names from GetShaderNames. "Dark Circles"
    /// finds "Spine/Skeleton Tint" and the controller receives that real name. An unmatched name
    /// changes nothing.
    /// </summary>
    public void SelectShader(string name)
    {
        shaderIndex = -1;
        for (int i = 0; i < shaders.Length; i++)
        {
            if (name == "Dark Circles" && shaders[i].name == ("Spine/Skeleton Tint"))
            {
                name = "Spine/Skeleton Tint";
                shaderIndex = i;

                break;
            }
            else if (name == "White Circles" && shaders[i].name == ("Spine/Straight Alpha/Skeleton Fill"))
            {
                name = "Spine/Straight Alpha/Skeleton Fill";
                shaderIndex = i;
                break;
            }
            else if (shaders[i].name == (name))
            {
                shaderIndex = i;
                break;
            }
        }

        if (shaderIndex < 0) return;

        // The shared material takes the shader, so every model using it is affected.
        material.shader = shaders[shaderIndex];
        curControl.SelectShader(name);
    }

    /// <summary>
    /// Keeps the order of shaders, so list index i names shaders[i]; SelectShader maps the two
    /// display names back.
    /// </summary>
    public List<string> GetShaderNames()
    {
        var list = new List<string>();

        foreach (var shader in shaders)
        {
            if (shader.name == "Spine/Skeleton Tint")
            {
                list.Add("Dark Circles");
            }
            else if (shader.name == "Spine/Straight Alpha/Skeleton Fill")
            {
                list.Add("White Circles");
            }
            else
            {
                list.Add(shader.name);
            }
        }

        return list;
    }

    public void PlayAllAnims()
    {
        curControl.PlayAllAnims();
    }

    public bool IsAllAnimsFinished()
    {
        // Finished once the controller's play index has reached the animation count, as
        // PlayAllAnims advances it.
        if (curControl.curAnimIndex < curControl.anims2.Count)
        {
            return false;
        }
        else return true;
    }

    /// <summary>
    /// Keeps one selected skin per mix bar and recombines from all bars except those showing
    /// "&lt;Empty&gt;". The combine order follows the dictionary's enumeration.
    /// </summary>
    public void OnSwitchMixedSkinItem(GameObject MixCtrlBarGo, string curBarSelectedSkin)
    {
        if (selectedMixItemDict == null) selectedMixItemDict = new Dictionary<GameObject, string>();
        selectedMixItemDict[MixCtrlBarGo] = curBarSelectedSkin;
        var selecteds = new List<string>();
        foreach (var kv in selectedMixItemDict)
        {
            if (kv.Value != "<Empty>")
            {
                selecteds.Add(kv.Value);
            }
        }

        curControl.CombineSkin(selecteds);
    }

    public void OnDestroySwitchBar(GameObject MixCtrlBarGo)
    {
        // Removing a bar does not recombine; its skin stays applied until the next switch.
        if (selectedMixItemDict == null) return;
        if (selectedMixItemDict.Keys.Contains(MixCtrlBarGo))
        {
            selectedMixItemDict.Remove(MixCtrlBarGo);
        }
    }

    public void PlaySound(string name)
    {
        // The sound name is resolved in the skeleton's folder, so a rooted skeleton path makes
        // LoadSound2 read the file from disk.
        StartVoice(LoadSound2(Path.Combine(Path.GetDirectoryName(curSkelPath), name)));
    }

    void StartVoice(AudioClip acVoice)
    {
        if (!asVoice)
            asVoice = GetComponent<AudioSource>();

        if (!asVoice)
        {
            Debug.Log("Live2D : AudioSource Component is NULL !");
            return;
        }

        asVoice.clip = acVoice;
        asVoice.loop = false;
        asVoice.Play();
    }

    /// <summary>
    /// A rooted path is read from disk and returns null if the file is missing; any other path is
    /// looked up in FileByteDict.
    /// </summary>
    public AudioClip LoadSound2(string soundPath)
    {
        string rootPath = Path.GetPathRoot(soundPath);
        byte[] buffer;
        if (!string.IsNullOrEmpty(rootPath)) //绝对路径
        {
            string path = soundPath;
            if (!File.Exists(path)) return null;

            buffer = File.ReadAllBytes(path);
        }
        else
        {
            buffer = GetFileBytes(soundPath);
        }

        AudioClip ac = FileManager.LoadASoundFromByte(buffer);

        // A clip is decoded first either way, but a path seen before returns the clip cached the
        // first time.
        if (audioClipDict.ContainsKey(soundPath))
        {
            return audioClipDict[soundPath];
        }
        else
        {
            audioClipDict.Add(soundPath, ac);
        }

        return ac;
    }

    public byte[] GetFileBytes(string path)
    {
        // The dictionary indexer throws KeyNotFoundException for an unknown path.
        return FileByteDict[path];
    }

    /// <summary>
    /// Reads the version from binary bytes with SkeletonBinary, or from the JSON's skeleton.spine
    /// value. For example, {"skeleton":{"spine":"3.8.99"}} gives "3.8.99". A read error, a bad
    /// cast, or a failed parse returns null; JSON without "skeleton" also yields null.
    /// </summary>
    public string GetVersion(string json, byte[] bytes)
    {
        string versionStr = null;
        if (bytes != null)
        {
            try
            {
                using (var stream = new MemoryStream(bytes))
                {
                    versionStr = SkeletonBinary.GetVersionString(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        if (json != null)
        {
            try
            {
                var dict = Spine.Json.Deserialize(new StringReader(json)) as Dictionary<string, object>;
                if (dict == null) throw new Exception("Invalid JSON.");
                if (dict.ContainsKey("skeleton"))
                    versionStr = (string)((Dictionary<string, object>)dict["skeleton"])["spine"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        return versionStr;
    }

    public string GetVersion()
    {
        return "Spine:" + version;
    }

    /// <summary>
    /// LoadImage resizes the texture to the image's own size, so the 1920x1080 default is only a
    /// starting size.
    /// </summary>
    public static Texture2D BytesToTexture2D(byte[] bytes, int w = 1920, int h = 1080)
    {
        Texture2D texture = new Texture2D(w, h);

        texture.LoadImage(bytes);
        return texture;
    }

    /// <summary>
    /// Matches on the controller's spine GameObject; a match makes that controller current.
    /// </summary>
    public void OnSelectModel(GameObject go)
    {
        foreach (var ctrl in ControllerDict)
        {
            if (ctrl.curSpineAnimTF.gameObject == go)
            {
                SetCtrl(ctrl);
            }
        }
    }

    /// <summary>
    /// Clears and destroys the current model, then selects the most recently added remaining
    /// controller, if there is one.
    /// </summary>
    public void DelCurModel()
    {
        curControl.Init2();
        ControllerDict.Remove(curControl);
        Destroy(curControl.curSpineAnimTF.gameObject);
        if (ControllerDict.Count > 0)
        {
            SetCtrl(ControllerDict[ControllerDict.Count - 1]);
        }
    }

    /// <summary>
    /// Cleans up a thumbnail controller, which never enters ControllerDict.
    /// </summary>
    public void DelTmpController()
    {
        tmpController.Init2();
        Destroy(tmpController.curSpineAnimTF.gameObject);
    }

    void SetCtrl(SpineControlBase ctrl)
    {
        curControl = ctrl;
        UpdateAnimState();
        // Completion is raised only when the controller reports loaded; process reaches 1 in
        // either case.
        if (curControl.loaded)
            onSkelAnimLoaded?.Invoke(!skelAnimLoaded_ForThumbnail);
        process = 1;
    }

    #region Queue

    /// <summary>
    /// While a load runs, requests wait in loadQueue; otherwise isLoading is set and, with
    /// isImmediate, the load starts at once.
    /// </summary>
    public void EnterQueue(string modelFile, Action callback, bool isImmediate = true)
    {
        if (isDebug) Debug.Log("EnterQueue");
        if (isLoading)
        {
            loadQueue.Enqueue((modelFile, callback));
        }
        else
        {
            isLoading = true;
            if (isImmediate) LoadModelImmediate(modelFile, callback);
        }
    }

    /// <summary>
    /// Loads in thumbnail mode with isAdd true, so the current model is kept and fresh loaders are
    /// used. UpdateModelState is subscribed to hear completion, whether it succeeds or fails.
    /// </summary>
    public void LoadModelImmediate(string modelFile, Action _callback)
    {
        if (isDebug) Debug.Log("Loading spine immediately: " + modelFile);
        tmpCallback = _callback;
        skelAnimLoaded_ForThumbnail = true;
        onSkelAnimLoaded += UpdateModelState;
        LoadSpine(modelFile, null, null, true);
    }

    /// <summary>
    /// Runs once per queued load: it unsubscribes itself, runs the callback only when no failure
    /// was recorded, then starts the next queued item.
    /// </summary>
    void UpdateModelState(bool b)
    {
        skelAnimLoaded_ForThumbnail = false;
        onSkelAnimLoaded -= UpdateModelState;
        isLoading = false;
        if (!isLoadFailed)
            tmpCallback?.Invoke();
        ProcessNextQueueItem();
    }


    /// <summary>Loads a ModelManager task (SCREENSHOT: thumbnail mode), then raises onSkelLoaded.</summary>
    public void LoadSpineFromLoadingCfg(LoadModelCfg cfg)
    {
        // An empty cfg.modelFile falls back to the ModelCfg's model path.
        var modelFile = !string.IsNullOrEmpty(cfg.modelFile) ? cfg.modelFile : cfg.ModelCfg?.model;
        // The ModelCfg (its atlas, textures, the controller's copy) counts only when it is for this model.
        curLoadingModelFile = modelFile;
        curLoadingModelCfg = cfg.ModelCfg != null
                             && (string.IsNullOrEmpty(modelFile) || IsSameFile(cfg.ModelCfg.model, modelFile))
            ? cfg.ModelCfg
            : null;
        skelAnimLoaded_ForThumbnail = cfg.taskType == LoadModelCfg.TaskType.SCREENSHOT;
        // One completion per load: the handler removes itself, as UpdateModelState does.
        onSkelAnimLoaded -= OnLoadingCfgLoaded;
        onSkelAnimLoaded += OnLoadingCfgLoaded;

        // Byte input skips all file lookups; the atlas text and page bytes come directly from the
        // cfg, and curSkelPath changes only when a file path is given.
        if (cfg.modelBtyes != null && cfg.modelBtyes.Length > 0)
        {
            if (!string.IsNullOrEmpty(cfg.modelFile))
            {
                curSkelPath = cfg.modelFile;
            }

            LoadSpine(cfg.modelBtyes, cfg.atlasString, cfg.pngBtyes, cfg.isAdd);
            return;
        }

        // Missing atlas or texture paths fall back to the matched ModelCfg; without either,
        // LoadSpineFromFile looks beside the skeleton.
        var atlasFile = !string.IsNullOrEmpty(cfg.atlasFile) ? cfg.atlasFile : curLoadingModelCfg?.atlasPath;
        var pngFiles = cfg.pngFiles != null && cfg.pngFiles.Length > 0
            ? cfg.pngFiles
            : curLoadingModelCfg?.textures;
        LoadSpineFromFile(modelFile, atlasFile, pngFiles, cfg.isAdd);

        bool IsSameFile(string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return false;
            // Paths are compared as full paths without regard to case, so "a/b.skel" and
            // "A/B.SKEL" from the same working directory count as equal.
            return string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);
        }
    }

    string curLoadingModelFile;
    ModelCfg curLoadingModelCfg;

    void OnLoadingCfgLoaded(bool b)
    {
        // Failure is told by isLoadFailed (the flag is false for thumbnails too). A report before
        // the coroutine has set a loaded tmpController is passed over.
        bool success = !isLoadFailed;
        if (success && (tmpController == null || !tmpController.loaded)) return;

        onSkelAnimLoaded -= OnLoadingCfgLoaded;
        skelAnimLoaded_ForThumbnail = false;
        SpineControlBase ctrl = success ? tmpController : null;
        if (ctrl != null)
        {
            // The controller keeps its own copy of the matched ModelCfg, or a minimal one naming
            // only the model file.
            ctrl.modeCfg = curLoadingModelCfg != null
                ? curLoadingModelCfg.Copy()
                : new ModelCfg { model = curLoadingModelFile };
        }

        // Reports a null controller with false on failure.
        onSkelLoaded?.Invoke(ctrl, success);
    }

    void ProcessNextQueueItem()
    {
        if (isDebug) Debug.Log("ProcessNextQueueItem");
        // 检查队列中是否有待处理的项目
        if (loadQueue.Count > 0)
        {
            // An empty queue leaves isLoading false, so the next EnterQueue starts immediately.
            var nextItem = loadQueue.Dequeue();
            isLoading = true; // 设置为加载中
            LoadModelImmediate(nextItem.modelFile, nextItem.callback);
        }
    }

    #endregion

    public void ModelToParts()
    {
        curControl.ModelToParts();
    }

    public void UnfoldingSlot(Slider s)
    {
        // The slider's current value is passed to the controller as the unfold amount.
        curControl.UnfoldingSlot(s.value);
    }

    /// <summary>
    /// Children are hidden at once and destroyed after the frame ends. Collecting them first avoids
    /// destroying while iterating the transform; a later load's StopAllCoroutines cancels the
    /// destruction and leaves them hidden.
    /// </summary>
    public void DelayedClearChild()
    {
        Transform trans = curControl.curSpineAnimTF;
        List<Transform> transList = new List<Transform>();
        foreach (Transform child in trans)
        {
            child.gameObject.SetActive(false);
            transList.Add(child);
        }

        StartCoroutine(DelayAction(transList));
    }

    IEnumerator DelayAction(List<Transform> objs)
    {
        yield return new WaitForEndOfFrame();
        foreach (var child in objs)
        {
            // Unity's null check skips children that were already destroyed elsewhere during the
            // wait.
            if (child != null)
                UnityEngine.Object.Destroy(child.gameObject);
        }
    }
}
