/*
 * Writes JSON text to disk and turns a JSON config string into a typed config object. SaveFile
 * creates the target folder first, then writes UTF-8 text and logs the save. ParseJson reads the
 * "type" property to choose between a scene config and a model config, and reports that choice
 * through its ref argument.
 */
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public static class FileUtil
{
    public static void SaveFile( string json, string path, bool isOverride)
    {


        string folderPath = Path.GetDirectoryName(path);

        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

   
        // When the file already exists and isOverride is false, nothing is written and no log line
        // is made.
        if (File.Exists(path) && !isOverride)
        {
            
            return;

        }
      
 
        File.WriteAllText(path, json, System.Text.Encoding.UTF8);
        if (LogMgr.Instance != null)
            LogMgr.Instance.CreateLogListUI("Role data saved to file: " + path);

    }

    public static object ParseJson(string jsonString, ref string cfgType)
    {
        // 将 JSON 解析为 JObject
        JObject jObject = JsonConvert.DeserializeObject<JObject>(jsonString);

        // 获取 "type" 属性的值
        string type = jObject["type"]?.ToString();

        // 根据 "type" 属性的值，反序列化为相应的类型
        switch (type)
        {
            case "scene":
                cfgType = "scene";
                return jObject.ToObject<SceneCfg>();

            case "Spine":
                cfgType = "Spine";
                return jObject.ToObject<ModelCfg>();

            // A missing "type" property gives a null type, which also ends here, and cfgType keeps
            // the value it came in with.
            default:
                throw new ArgumentException("Unknown type: " + type);
        }
    }

}
