/*
 * Holds a model's configuration and moves it to and from JSON, using Vector3Converter for Vector3
 * fields. The configuration covers file paths, textures, layout, hit areas, motions, display
 * options and nested supporting models. A config is stored next to its model file as "<model
 * name>.cfg.json", and that location is found only when model is an absolute path. Write turns
 * paths inside that folder into relative ones before saving, and GenerateAbsolutePath turns them
 * back after loading; both recurse through supportingModels. Copy makes a deep copy through a JSON
 * round trip.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;

    [System.Serializable]
public class ModelCfg
{

    /// <summary>
    /// Returns a new instance parsed from the text and leaves this instance untouched.
    /// </summary>
    public ModelCfg Read(string json)
    {
        return JsonConvert.DeserializeObject<ModelCfg>(json, new Vector3Converter());
    }

    /// <summary>
    /// Because the copy is made by serializing and then deserializing, nested lists, dictionaries
    /// and supportingModels are new objects too. Fields marked JsonIgnore, such as
    /// options.scale_factor, are not carried over and come back with their default of 1.0.
    /// </summary>
    public ModelCfg Copy()
    {
        string jsonString = JsonConvert.SerializeObject(this, Formatting.Indented, new Vector3Converter());
        return JsonConvert.DeserializeObject<ModelCfg>(jsonString, new Vector3Converter());
    }



    /// <summary>
    /// Saves nothing without a model path. When no path is given, it is derived from model, and a
    /// relative model gives no path, so the method returns without writing.
    /// </summary>
    public void Write(string path = null, bool isOverride = false)
    {
        if (string.IsNullOrEmpty(model))
            return;

        if (path == null)
            path = GetCfgFilePath();

        if (path == null) return;


        // Paths under the config file's folder become relative, as GenerateAbsolutePath reads them
        // back; this mutates this instance, so after the call a model in that folder no longer holds
        // an absolute path.
        ToRelativePath(path);

        string folderPath = Path.GetDirectoryName(path);

        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        // ToRelativePath has already run at this point, so when an existing file blocks the write,
        // the instance still keeps its relative paths.
        if (File.Exists(path) && !isOverride)
        { 
            return;

        }


        // The text is built after the relative conversion, so the saved file holds paths relative
        // to its own folder.
        string jsonString = JsonConvert.SerializeObject(this, Formatting.Indented, new Vector3Converter());
        File.WriteAllText(path, jsonString, System.Text.Encoding.UTF8);
        if (LogMgr.Instance != null)
            LogMgr.Instance.CreateLogListUI("Role data saved to file: " + path);
    }


    /// <summary>
    /// Loads the config stored next to the model and returns null when no such file exists. When
    /// model is empty or relative, path is null, File.Exists(null) is false, and null is returned.
    /// Paths come back as stored until GenerateAbsolutePath is called.
    /// </summary>
    public ModelCfg Read()
    {

        string path = GetCfgFilePath();
        if (!File.Exists(path)) return null;
        string jsonString = File.ReadAllText(path);
        return JsonConvert.DeserializeObject<ModelCfg>(jsonString, new Vector3Converter());
    }

    /// <summary>
    /// For example, model "C:\Roles\hero.skel" gives "C:\Roles\hero.cfg.json". Only the last
    /// extension is dropped, so "hero.skel.bytes" gives "hero.skel.cfg.json".
    /// </summary>
    private string  GetCfgFilePath()
    {
         string mdlPath = model;
        if (string.IsNullOrEmpty(mdlPath))
            return null;
        if (Path.IsPathRooted(mdlPath))
        {
            return Path.Combine(Path.GetDirectoryName(mdlPath), Path.GetFileNameWithoutExtension(mdlPath) + ".cfg.json");

        }
        return null;
     }

    /// <summary>
    /// Joins each non-empty relative path with the config file's folder and leaves rooted paths as
    /// they are. Sub-configs receive the same cfgJsonPath, so their relative paths resolve against
    /// the parent's folder.
    /// </summary>
    public void GenerateAbsolutePath(string cfgJsonPath)
    {
        if (string.IsNullOrEmpty(cfgJsonPath)) return;
        string folder = Path.GetDirectoryName(cfgJsonPath);

        // 绝对路径化 model
        if (!string.IsNullOrEmpty(model) && !Path.IsPathRooted(model))
        {
            // For example, with cfgJsonPath "D:\a\hero.cfg.json" and model "hero.skel", model
            // becomes "D:\a\hero.skel".
            model = Path.Combine(folder, model);
        }

        // 绝对路径化 atlasPath
        if (!string.IsNullOrEmpty(atlasPath) && !Path.IsPathRooted(atlasPath))
        {
            atlasPath = Path.Combine(folder, atlasPath);
        }

        // 绝对路径化 textures 数组
        if (textures != null)
        {
            for (int i = 0; i < textures.Length; i++)
            {
                if (!string.IsNullOrEmpty(textures[i]) && !Path.IsPathRooted(textures[i]))
                {
                    textures[i] = Path.Combine(folder, textures[i]);
                }
            }
        }

        if (supportingModels == null) return;
        foreach (ModelCfg subModel in supportingModels)
        {
            subModel.GenerateAbsolutePath(cfgJsonPath);
        }
    }

    /// <summary>
    /// Removes the folder prefix from every path that starts with it, comparing without regard to
    /// case. Paths outside the folder stay absolute.
    /// </summary>
    public void ToRelativePath(string cfgJsonPath)
    {
        if (string.IsNullOrEmpty(cfgJsonPath)) return;
        string folder = Path.GetDirectoryName(cfgJsonPath);

        // 相对路径化 model
        if (!string.IsNullOrEmpty(model) && model.StartsWith(folder, System.StringComparison.OrdinalIgnoreCase))
        {
            // For example, folder "D:\a" and model "D:\a\sub\hero.skel" give "sub\hero.skel"; the
            // +1 skips the separator after the folder.
            model = model.Substring(folder.Length + 1);
        }

        // 相对路径化 atlasPath
        if (!string.IsNullOrEmpty(atlasPath) && atlasPath.StartsWith(folder, System.StringComparison.OrdinalIgnoreCase))
        {
            atlasPath = atlasPath.Substring(folder.Length + 1);
        }

        // 相对路径化 textures 数组
        if (textures != null)
        {
            for (int i = 0; i < textures.Length; i++)
            {
                if (!string.IsNullOrEmpty(textures[i]) && textures[i].StartsWith(folder, System.StringComparison.OrdinalIgnoreCase))
                {
                    textures[i] = textures[i].Substring(folder.Length + 1);
                }
            }
        }

        if (supportingModels == null) return;
        foreach (ModelCfg subModel in supportingModels)
        {
            subModel.ToRelativePath(cfgJsonPath);
        }
    }


    /// <summary>
    /// Produces the same text that Write saves, but leaves the paths unchanged instead of making
    /// them relative.
    /// </summary>
    public string SerializeModelCfg()
    {
       
        return JsonConvert.SerializeObject(this, Formatting.Indented, new Vector3Converter());
        
    }

    /// <summary>
    /// Reads a fixed path. Unlike the other readers, it passes no Vector3Converter.
    /// </summary>
    public ModelCfg ReaderExample()
    {
        // 从文件中读取 JSON 字符串
        string jsonString = File.ReadAllText("path/to/your/json/file.json");

        return JsonConvert.DeserializeObject<ModelCfg>(jsonString);
    }

    /// <summary>
    /// Builds a filled-in sample config with options, hit areas and two motion groups. It
    /// serializes the sample the same way Write does, writes it to a fixed relative path and logs
    /// the text. scale_factor is set here but is JsonIgnore, so it does not appear in the output.
    /// </summary>
    public void WriterExample()
    {
        // 创建一个自定义的对象
        ModelCfg myObj = new ModelCfg
        {
            // 设置对象的属性
            name = "DS-50",
            model = "DSR-50_costume2_live2d_model.moc",
            physics = "DSR-50_costume2_live2d_physics.json",
            pose = "DSR-50_costume2_live2d_pose.json",

            options = new Options
            {
                scale_factor = 0.14f,
                edge_padding = false,
                shader = "Skeleton-Straight-Alpha",
            },

            hit_areas = new List<HitArea>
             {
                    new HitArea
                    {
                        name = "head",
                        id = "D_REF.FACE",
                        width = 10,
                        height = 12
                    },
                    new HitArea
                    {
                        name = "body",
                        id = "D_REF.BODY"
                    }
            },

            motions = new Dictionary<string, List<Motion>>
            {
                {
                    "idle", new List<Motion>
                    {
                        new Motion
                        {
                            file = "motions/DSR-50_costume2_live2d_login.mtn",
                            sound = "sounds/DSR-50_HELLO_JP.mp3",
                            text = "请温柔点呢~",
                            fade_in = 2000,
                            fade_out = 2000
                        },
                        new Motion
                        {
                            file = "motions/DSR-50_costume2_live2d_daiji_idle_01.mtn",
                            sound = "sounds/DSR-50_DIALOGUE1_JP.mp3",
                            // 其他属性默认为空或者某个特定值
                            fade_in = 2000,
                            fade_out = 2000
                        },
                    }
                },
                {
                    "tap_head", new List<Motion>
                    {
                        new Motion
                        {
                            file = "motions/DSR-50_costume2_live2d_touch_3.mtn",
                            sound = "sounds/DSR-50_FEED_JP.mp3",
                            fade_out = 0,
                            // 其他属性默认为空或者某个特定值
                        },
                    }
                },
            },
        };

        // 将对象序列化为 JSON 字符串
        string jsonString = JsonConvert.SerializeObject(myObj, Formatting.Indented, new Vector3Converter());
        // 将 JSON 字符串保存到文件中
        File.WriteAllText("path/to/your/output/file.json", jsonString);
        Debug.Log(jsonString);
    }


    /// <summary>
    /// Fields left unset, such as width and height in the "body" sample, take their default values
    /// of null or 0.
    /// </summary>
    [System.Serializable]
    public class HitArea
    {
        public string name;
        public string id;
        public int width;
        public int height;
    }

    /// <summary>
    /// Stored in the motions dictionary in lists grouped under keys such as "idle" or "tap_head".
    /// Unset fields serialize as null or 0.
    /// </summary>
    [System.Serializable]
    public class Motion
    {
        public string file;
        public string sound;
        public string text;
        public int fade_in;
        public int fade_out;
    }

    /// <summary>
    /// Display settings saved with the model. Unless they are overwritten, StraightAlpha and
    /// loopSingleAnim start true, speedScale starts at 1 and scale at (0,0,0). scale_factor is
    /// never written to or read from JSON.
    /// </summary>
    [System.Serializable]
    public class Options
    {
        public bool StraightAlpha = true;
        [Header("Options")]
        public bool edge_padding;
        public string shader;

        public string defaultSkin;
        public string defaultAnim;

        public float speedScale = 1;
        public int rotation;
        public int layer;
        public List<string> animNamefilter;
        public List<string> skinNamefilter;
        public bool loopSingleAnim = true;

        [JsonIgnore]
        public float scale_factor = 1.0f;
        /// <summary>
        /// When serialized with Vector3Converter, these appear as objects with x, y and z.
        /// </summary>
        public Vector3 scale = new Vector3(0, 0, 0);
        public Vector3 position = new Vector3(0f, 0f, 0f);

        
    }
    /// <summary>
    /// FileUtil.ParseJson maps "Spine" to this class and throws on any value other than "scene" or
    /// "Spine".
    /// </summary>
    public string type = "Spine"; // DragonBones,Live2D,Spine
    public string name;
    public string model;
    public string atlasPath;
    public string[] textures;
    public string physics;
    public string pose;
    public Layout layout;
    public List<HitArea> hit_areas;
    public Dictionary<string, List<Motion>> motions;
    public Options options = new Options();
    public List<ModelCfg> supportingModels;
    [System.Serializable]
    public class Layout
    {
        public float x;
        public float y;
        public float center_x;
        public float center_y;
        public float height;
    }
}
