/*
 * Hosts one LAppModel5 on a Unity object and loads it either from local files (moc, textures,
 * model json, pose) or from a package of named byte arrays, then updates and draws it each frame.
 * Each load clears old textures and builds a fresh LAppModel5 bound to this proxy. On failure it
 * writes a message into version and releases the model. Update advances the model, and drawing
 * happens in Update or OnRenderObject depending on the render mode. Sounds come from disk for
 * rooted paths and from the package otherwise, and decoded clips are cached in a static
 * dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class LAppModelProxy5 : MonoSingleton<LAppModelProxy5>
{

    /// <summary>
    /// 本地模型 加载时使用
    /// </summary>
    public string mocJsonPath = "";

    /// <summary>
    /// 坐标配置文件
    /// </summary>
    public string mocFilePath = "";
    public string[] textureFiles;
    public string version = "live2d 2.1";
    public string[] motionFiles;
    public string[] expressionFiles;
    public string poseFilePath;
    public string modelHomeDir;
    bool isVisible;
    public int sceneNo = 0;
    [HeaderAttribute("model files-------")]
    //模型需要的贴图文件
    public Texture2D[] textures;
    //LAppModel 类，模型类
    public LAppModel5 model;
    public ViewerConfig config;
    private bool isTest = false;
    private Dictionary<string, byte[]> FileByteDict;
    /// <summary>
    /// Static, so cached clips are shared by all instances and survive local model reloads.
    /// </summary>
    public static Dictionary<string, AudioClip> audioClipDict = new Dictionary<string, AudioClip>();

    /// <summary>
    /// 测试地址
    /// </summary>
    private void Awake()
    {
        // With isTest false, Awake loads nothing and loading waits for one of the public load
        // methods.
        if (!isTest)
        {
            return;
        }
        mocJsonPath = @"D:\tempData\live2d2.0-test\45\dsr50.model.json";
        if (mocJsonPath == "")
            return;
        model = new LAppModel5(this);
        string filename = FileManager.getFilename(mocJsonPath);
        string dirName = FileManager.getDirName(mocJsonPath);
        Debug.Log("Load " + dirName + "  jsonPath:" + filename);
        model.LoadModelFromMocJsonFile(dirName, filename);
        LoadModel();
        SetVisible(true);
    }

    public void LoadModel()
    {
        // An empty path makes this a no-op, so any current model stays as it is.
        if (mocJsonPath == "")
            return;
        model = new LAppModel5(this);
        // GetDirectoryName drops the trailing separator, so one is appended: a json at
        // C:\m\a.model.json gives C:\m\.
        string dirName = Path.GetDirectoryName(mocJsonPath) + "\\";

        model.LoadModelFromMocJsonFile(dirName, mocJsonPath);
        SetVisible(true);
    }

    /// <summary>
    /// 服务器模型 加载时使用
    /// </summary>
    public Action onLive2dAnimLoaded;

    public void LoadModel(string json, Dictionary<string, byte[]> dict)
    {
        if (string.IsNullOrEmpty(json))
        {
            Debug.LogError("LoadModel:json:" + json + "--is not avaliable!!");
            return;
        }
        try
        {
            // The dictionary is kept for GetFileBytes, which later resolves relative sound names
            // against this package.
            FileByteDict = dict;
            // A package's file names are relative: no folder of an earlier local model before them,
            // and no clip of another package cached under the same name.
            modelHomeDir = null;
            audioClipDict.Clear();
            SetVisible(true);
            ClearTextures();
            model = new LAppModel5(this);
            model.Init2(json, dict);
        }
        catch (Exception)
        {
            version = @"live2D:load json file failed";
            ReleaseModel();
        }

        // The callback runs after success and failure alike, so listeners tell them apart through
        // GetModel or version.
        if (onLive2dAnimLoaded != null)
            onLive2dAnimLoaded();
    }
    public void CreateLive2dInstance(string mocFile, string[] textureFiles,string modelJson, string poseFile, ViewerConfig config)
    {
        if (string.IsNullOrEmpty(mocFile))
        {
            Debug.LogError("Load:1 mocFile:" + mocFile + "--is not avaliable!!");
            return;
        }
        // Any path containing moc3 is refused with a message in version, and the callback is not
        // raised.
        if (mocFile.Contains("moc3"))
        {
            version = @"live2D:L" + Path.GetFileName(mocFile) + @"can't load,Future versions are possible";
            return;
        }

        try
        {
            this.mocFilePath = mocFile;
            this.textureFiles = textureFiles;
            poseFilePath = poseFile;

            this.mocJsonPath = modelJson;
            this.config = config;

            // PlaySound later prefixes sound names with this folder, which routes them to the disk
            // branch of LoadSound2.
            modelHomeDir = Path.GetDirectoryName(mocFile) + "\\";

            SetVisible(true);
            ClearTextures();
            model = new LAppModel5(this);
            model.LoadModelFromFile(mocFile, textureFiles, modelJson, poseFile);
        }
        catch
        {
            version = @"live2D:load json file failed";
            ReleaseModel();
        }

        if (onLive2dAnimLoaded != null)
            onLive2dAnimLoaded();
    }

    void ClearTextures()
    {
        // Unity textures are engine objects that need an explicit Destroy, and the array is nulled
        // so they are not destroyed twice.
        void DestroyTextures()
        {
            if (textures != null)
            {
                foreach (Texture2D texture2D in textures)
                {
                    if (texture2D != null)
                        Destroy(texture2D);
                }
                textures = null;
            }
        }
        DestroyTextures();
    }

    private void OnRenderObject()
    {
        if (!isVisible)
            return;
        if (model == null)
            return;
        // A missing native model counts as a failed load. ReleaseModel nulls model, so this branch
        // reports the failure only once.
        if (model.GetLive2DModelUnity() == null)
        {
            version = @"live2D:load   file failed";
            ReleaseModel();
            if (onLive2dAnimLoaded != null)
                onLive2dAnimLoaded();
            return;
        }
        // Render mode 0 draws here in the render callback, while mode 1 draws in Update.
        if (model.GetLive2DModelUnity()?.getRenderMode() == 0)
            model.Draw();

        model.DrawHitArea();
    }

    /// <summary>
    /// OnRenderObject后于Update调用
    /// </summary>
    void Update()
    {
        if (!isVisible)
            return;

        if (model == null)
            return;
        model.Update();
        if (model.GetLive2DModelUnity().getRenderMode() == 1)
            model.Draw();

        if (Application.isPlaying)
        {
            // In play mode, releasing Space triggers the model's shake event.
            if (Input.GetKeyUp(KeyCode.Space))
            {
                model.ShakeEvent();
            }
        }
    }

    public LAppModel5 GetModel()
    {
        return model;
    }

    public void ReleaseModel()
    {
        // isVisible is cleared only when a model existed, and the model's own release runs before
        // the reference is dropped.
        if (model != null)
        {
            model.ReleaseModel();
            isVisible = false;
            model = null;
        }
    }

    public void SetVisible(bool isVisible)
    {
        this.isVisible = isVisible;
    }

    public bool GetVisible()
    {
        return isVisible;
    }

    /// <summary>
    /// 释放 所有音频
    /// </summary>
    public void ResetAudioSource()
    {
        // Every AudioSource component on this object is destroyed, whichever component added it.
        AudioSource[] audioSources = this.gameObject.GetComponents<AudioSource>();
        foreach (AudioSource item in audioSources)
        {
            Destroy(item);
        }
    }

    public void PlayMotion(string name)
    {
        model.StartMotion(name);
    }

    public void PlaySound(string name)
    {
        // After a package load modelHomeDir is null, so the bare name reaches the package lookup.
        // After a local load the prefixed path is rooted and read from disk.
        model.StartVoice(LoadSound2(modelHomeDir + name));
    }

    MusicLoader musicPlayer;
    public AudioClip LoadSound(string soundPath)
    {
        if (musicPlayer == null)
            musicPlayer = new MusicLoader();
        // Here the cache key is the file name without extension, while LoadSound2 keys by the full
        // path it was given.
        if (audioClipDict.ContainsKey(Path.GetFileNameWithoutExtension(soundPath)))
        {
            return audioClipDict[Path.GetFileNameWithoutExtension(soundPath)];
        }
        StartCoroutine(musicPlayer.LoadAudios(new string[] { soundPath}));
        // Returns the first loaded clip whose name is not yet cached and adds it to the shared
        // cache. If there is none, it returns null.
        if (musicPlayer.audioClipDict != null)
        {
            foreach (KeyValuePair<string, AudioClip> item in musicPlayer.audioClipDict)
            {
                if (!audioClipDict.ContainsKey(item.Key))
                {
                    audioClipDict.Add(item.Key, item.Value);
                    return item.Value;
                }
            }
        }
        return null;
    }

    public AudioClip LoadSound2(string soundPath)
    {
        byte[] bytes;
        // A path with a root, such as a drive letter, counts as a local file. Anything else is a
        // package entry name.
        if (!string.IsNullOrEmpty(Path.GetPathRoot(soundPath)))
        {
            string soundFile = Path.GetFileNameWithoutExtension(soundPath);
            // The base name is swapped for the last listed sound file that contains it. For
            // example, idle matches a listed path ending in idle.mp3.
            foreach (string item in config.currentModel.soundFiles)
            {
                if (item.Contains(soundFile))
                {
                    soundFile = item;
                }
            }

            if (!File.Exists(soundFile))
            {
                return null;
            }
            bytes = System.IO.File.ReadAllBytes(soundFile);
        }
        else
        {
            bytes = GetFileBytes(soundPath);
        }
        AudioClip clip = FileManager.LoadASoundFromByte(bytes);
        // The clip is decoded before the cache check, and an already cached clip for the same path
        // is returned instead.
        if (audioClipDict.ContainsKey(soundPath))
        {
            return audioClipDict[soundPath];
        }
        audioClipDict.Add(soundPath, clip);
        return clip;
    }

    public byte[] GetFileBytes(string fileName)
    {
        // The indexer throws KeyNotFoundException when the name is not in the package.
        return FileByteDict[fileName];
    }
}
