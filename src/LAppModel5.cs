using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using live2d;
using live2d.framework;

/// <summary>A Live2D Cubism 2 model for LAppModelProxy5: settings, moc, textures, motions, pose, eye blink.</summary>
public class LAppModel5
{
    // Motion groups the model plays by itself, and the priorities of motions.
    private const string MOTION_GROUP_IDLE = "idle";
    private const string MOTION_GROUP_SHAKE = "shake";
    private const int PRIORITY_IDLE = 1;
    private const int PRIORITY_FORCE = 3;

    private LAppModelProxy5 proxy;
    private Live2DModelUnity live2DModel;
    private ModelSettingJson modelSetting;
    // Relative file names are read from this folder, or from fileDict for a package's model.
    private string homeDir;
    private Dictionary<string, byte[]> fileDict;

    private Dictionary<string, List<Live2DMotion>> motionGroups = new Dictionary<string, List<Live2DMotion>>();
    // Loaded motions by file name as the settings write it (separators as '/').
    private Dictionary<string, Live2DMotion> motionFiles = new Dictionary<string, Live2DMotion>();
    private L2DMotionManager mainMotionManager = new L2DMotionManager();
    private L2DEyeBlink eyeBlink;
    private L2DPose pose;
    private L2DModelMatrix modelMatrix;
    private System.Random rand = new System.Random();

    public LAppModel5(LAppModelProxy5 proxy)
    {
        this.proxy = proxy;
        Live2D.init();
    }

    /// <summary>Loads the model that a settings file names; file may be a full path or relative to dir.</summary>
    public void LoadModelFromMocJsonFile(string dir, string file)
    {
        string path = LocalPath(file);
        if (!Path.IsPathRooted(path) && !string.IsNullOrEmpty(dir))
        {
            path = Path.Combine(LocalPath(dir), path);
        }
        homeDir = Path.GetDirectoryName(Path.GetFullPath(path));
        fileDict = null;
        modelSetting = new ModelSettingJson(File.ReadAllText(path, Encoding.UTF8));
        Load(ReadFile(modelSetting.GetModelFile()), SettingTextures(), modelSetting.GetPoseFile());
    }

    /// <summary>Loads a package's model: json is its settings, files the package's files by name.</summary>
    public void Init2(string json, Dictionary<string, byte[]> files)
    {
        homeDir = null;
        fileDict = files;
        modelSetting = new ModelSettingJson(json);
        Load(ReadFile(modelSetting.GetModelFile()), SettingTextures(), modelSetting.GetPoseFile());
    }

    /// <summary>Loads a model from its files; modelJson (motions, layout) and pose may be null or missing.</summary>
    public void LoadModelFromFile(string moc, string[] textures, string modelJson, string pose)
    {
        fileDict = null;
        modelSetting = null;
        string mocPath = Path.GetFullPath(LocalPath(moc));
        homeDir = Path.GetDirectoryName(mocPath);
        if (!string.IsNullOrEmpty(modelJson) && File.Exists(LocalPath(modelJson)))
        {
            // The settings' relative paths start at the settings file's folder.
            homeDir = Path.GetDirectoryName(Path.GetFullPath(LocalPath(modelJson)));
            modelSetting = new ModelSettingJson(File.ReadAllText(LocalPath(modelJson), Encoding.UTF8));
        }

        Texture2D[] loaded;
        if (textures != null && textures.Length > 0)
        {
            loaded = new Texture2D[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                loaded[i] = LoadTexture(textures[i]);
            }
        }
        else
        {
            loaded = modelSetting != null ? SettingTextures() : new Texture2D[0];
        }
        string poseFile = !string.IsNullOrEmpty(pose) ? Path.GetFullPath(LocalPath(pose)) : modelSetting?.GetPoseFile();
        Load(ReadFile(mocPath), loaded, poseFile);
    }

    private void Load(byte[] moc, Texture2D[] textures, string poseFile)
    {
        live2DModel = Live2DModelUnity.loadModel(moc);
        for (int i = 0; i < textures.Length; i++)
        {
            live2DModel.setTexture(i, textures[i]);
        }
        // The proxy destroys these when it loads the next model.
        proxy.textures = textures;

        float width = live2DModel.getCanvasWidth();
        float height = live2DModel.getCanvasHeight();
        modelMatrix = new L2DModelMatrix(width, height);
        // The longer canvas side becomes 2 units, centred on the proxy's origin.
        if (width > height)
        {
            modelMatrix.setWidth(2f);
        }
        else
        {
            modelMatrix.setHeight(2f);
        }
        modelMatrix.setCenterPosition(0f, 0f);

        if (modelSetting != null)
        {
            Dictionary<string, float> layout = new Dictionary<string, float>();
            if (modelSetting.GetLayout(layout))
            {
                modelMatrix.setupLayout(layout);
            }
            for (int i = 0; i < modelSetting.GetInitParamNum(); i++)
            {
                live2DModel.setParamFloat(modelSetting.GetInitParamID(i), modelSetting.GetInitParamValue(i));
            }
            for (int i = 0; i < modelSetting.GetInitPartsVisibleNum(); i++)
            {
                live2DModel.setPartsOpacity(modelSetting.GetInitPartsVisibleID(i), modelSetting.GetInitPartsVisibleValue(i));
            }
            LoadMotions();
        }
        // The initial values are the base that each Update starts from.
        live2DModel.saveParam();

        pose = string.IsNullOrEmpty(poseFile) ? null : L2DPose.load(ReadFile(poseFile));
        eyeBlink = new L2DEyeBlink();
    }

    // A motion that cannot be read is left out with a warning; the model still loads.
    private void LoadMotions()
    {
        string[] groups = modelSetting.GetMotionGroupNames();
        if (groups == null)
        {
            return;
        }
        foreach (string group in groups)
        {
            List<Live2DMotion> list = new List<Live2DMotion>();
            for (int i = 0; i < modelSetting.GetMotionNum_InGroupX(group); i++)
            {
                string file = modelSetting.GetMotionFile(group, i);
                if (string.IsNullOrEmpty(file))
                {
                    continue;
                }
                try
                {
                    Live2DMotion motion = Live2DMotion.loadMotion(ReadFile(file));
                    int fadeIn = modelSetting.GetMotionFadeIn(group, i);
                    int fadeOut = modelSetting.GetMotionFadeOut(group, i);
                    if (fadeIn >= 0)
                    {
                        motion.setFadeIn(fadeIn);
                    }
                    if (fadeOut >= 0)
                    {
                        motion.setFadeOut(fadeOut);
                    }
                    list.Add(motion);
                    motionFiles[Key(file)] = motion;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("live2d: motion " + file + " not loaded: " + e.Message);
                }
            }
            motionGroups[group] = list;
        }
    }

    private Texture2D[] SettingTextures()
    {
        int n = modelSetting.GetTextureNum();
        Texture2D[] textures = new Texture2D[n];
        for (int i = 0; i < n; i++)
        {
            textures[i] = LoadTexture(modelSetting.GetTextureFile(i));
        }
        return textures;
    }

    private Texture2D LoadTexture(string file)
    {
        // 2x2 is a placeholder; LoadImage resizes the texture to the image.
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(ReadFile(file)))
        {
            Debug.LogWarning("live2d: texture " + file + " could not be decoded");
        }
        texture.name = Path.GetFileNameWithoutExtension(LocalPath(file));
        return texture;
    }

    // Reads a file that the settings name: from the package's files, else from disk (full path, or
    // relative to the settings' folder).
    private byte[] ReadFile(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new FileNotFoundException("live2d: the model names no file here");
        }
        if (fileDict != null)
        {
            byte[] bytes;
            if (fileDict.TryGetValue(name, out bytes))
            {
                return bytes;
            }
            foreach (KeyValuePair<string, byte[]> item in fileDict)
            {
                if (Key(item.Key) == Key(name))
                {
                    return item.Value;
                }
            }
            throw new FileNotFoundException("live2d: the package has no file " + name);
        }
        string path = LocalPath(name);
        if (!Path.IsPathRooted(path) && homeDir != null)
        {
            path = Path.Combine(homeDir, path);
        }
        return File.ReadAllBytes(path);
    }

    // The same file name whatever the separators, without a leading "./".
    private static string Key(string name)
    {
        string key = name.Replace('\\', '/');
        while (key.StartsWith("./"))
        {
            key = key.Substring(2);
        }
        return key;
    }

    // Paths are written with Windows separators by the proxy and in some settings files.
    private static string LocalPath(string path)
    {
        return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
    }

    public Live2DModelUnity GetLive2DModelUnity()
    {
        return live2DModel;
    }

    /// <summary>One frame: the idle group when nothing plays, the motions, eye blink, then the pose.</summary>
    public void Update()
    {
        if (live2DModel == null)
        {
            return;
        }
        if (mainMotionManager.isFinished())
        {
            StartRandomMotion(MOTION_GROUP_IDLE, PRIORITY_IDLE);
        }

        // Each frame starts from the values saved last frame, so motion weights do not add up.
        live2DModel.loadParam();
        mainMotionManager.updateParam(live2DModel);
        eyeBlink.updateParam(live2DModel);
        live2DModel.saveParam();

        if (pose != null)
        {
            pose.updateParam(live2DModel);
        }
        live2DModel.update();
    }

    /// <summary>Places the model (canvas through the model matrix, then the proxy's transform) and draws it.</summary>
    public void Draw()
    {
        if (live2DModel == null)
        {
            return;
        }
        float[] m16 = modelMatrix.getArray();
        Matrix4x4 modelM = Matrix4x4.identity;
        // Matrix4x4's single index is column-major, as getArray is.
        for (int i = 0; i < 16; i++)
        {
            modelM[i] = m16[i];
        }
        live2DModel.setMatrix(proxy.transform.localToWorldMatrix * modelM);
        live2DModel.draw();
    }

    /// <summary>Hit areas are not outlined: the core stand-in has no drawing data to measure.</summary>
    public void DrawHitArea()
    {
    }

    public void ShakeEvent()
    {
        StartRandomMotion(MOTION_GROUP_SHAKE, PRIORITY_FORCE);
    }

    /// <summary>Plays a motion by its file name (as the settings write it, or a path) or by group name.</summary>
    public void StartMotion(string name)
    {
        if (live2DModel == null || string.IsNullOrEmpty(name))
        {
            return;
        }
        Live2DMotion motion;
        if (!motionFiles.TryGetValue(Key(name), out motion))
        {
            if (motionGroups.ContainsKey(name))
            {
                StartRandomMotion(name, PRIORITY_FORCE);
                return;
            }
            // A full path to a motion the settings list.
            foreach (KeyValuePair<string, Live2DMotion> item in motionFiles)
            {
                if (Key(name).EndsWith("/" + item.Key))
                {
                    motion = item.Value;
                }
            }
        }
        if (motion == null)
        {
            try
            {
                motion = Live2DMotion.loadMotion(ReadFile(name));
                motionFiles[Key(name)] = motion;
            }
            catch (Exception e)
            {
                Debug.LogWarning("live2d: motion " + name + " not loaded: " + e.Message);
                return;
            }
        }
        mainMotionManager.startMotionPrio(motion, PRIORITY_FORCE);
    }

    private void StartRandomMotion(string group, int priority)
    {
        List<Live2DMotion> list;
        if (!motionGroups.TryGetValue(group, out list) || list.Count == 0)
        {
            return;
        }
        mainMotionManager.startMotionPrio(list[rand.Next(list.Count)], priority);
    }

    /// <summary>Plays the voice on the proxy's AudioSource, adding one when it has none.</summary>
    public void StartVoice(AudioClip clip)
    {
        if (clip == null)
        {
            return;
        }
        AudioSource source = proxy.GetComponent<AudioSource>();
        if (source == null)
        {
            source = proxy.gameObject.AddComponent<AudioSource>();
        }
        source.clip = clip;
        source.Play();
    }

    public void ReleaseModel()
    {
        if (live2DModel != null)
        {
            live2DModel.releaseModel();
            live2DModel = null;
        }
        modelSetting = null;
        motionGroups.Clear();
        motionFiles.Clear();
        pose = null;
    }
}
