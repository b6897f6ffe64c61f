/*
 * Holds one role's stage setup, covering slot, action and tap items, mix bars, mixed animation
 * lists, background and music, and reads and writes it as indented UTF-8 JSON with
 * Newtonsoft.Json. The list-keyed mix skin dictionary travels as a JSON string in
 * selectedMixSkinDict_json, which only SerializeDictionary writes. Call SerializeDictionary before
 * SaveJsonFile for the dictionary to be saved, and DeserializeDictionary after LoadJsonFile to
 * rebuild it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using System;


[System.Serializable]
public class RoleStageInfo
{
    public string roleName;
    public string roleInformation;
    public string rolePhase;
    public List<ItemInfo> slotBtnItems1;
    public List<ItemInfo> slotBtnItems2;
    public List<ItemInfo> actionListItems;

    public List<ActionInfo> actions;
    public List<MixCtrlBarInfo> mixSkinBars;
    public List<MixCtrlBarInfo> mixAnimBars;
    public List<MixCtrlBarInfo> tapAreaBars;
    public MixCtrlBarInfo defaultTapBar;
    public List<ItemInfo> tapListItems;
    public ItemInfo defaultTapItem;

    //添加mixSkinDict对Json解析的支持
    public string selectedMixSkinDict_json;
    public List<List<string>> mixedAnims;

    public string BG;
    public string BGM;


    /// <summary>
    /// Serializes every public field of this object, including the mix skin string exactly as
    /// SerializeDictionary last set it.
    /// </summary>
    public void SaveJsonFile(string filePath)
    {
        string json = JsonConvert.SerializeObject(this, Formatting.Indented);

        // 检查文件路径的目录是否存在，如果不存在则创建
        if (!Directory.Exists(Path.GetDirectoryName(filePath)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);
        Debug.Log("JSON文件已创建在：" + filePath);
    }


    #region 对MixSKin进行Json序列化与反序列化
    /// <summary>
    /// Convert the dictionary into serializable key-value pairs and then serialize them into JSON.
    /// 将字典转换为可序列化的键值对形式，然后序列化为JSON。
    /// </summary>
    public void SerializeDictionary(Dictionary<List<string>, string> selectedMixSkinDict)
    {
        // A null dictionary leaves any previously stored JSON string in place.
        if (selectedMixSkinDict == null) return;
        // A JSON object needs string keys, so the entries are written as a list of pairs, each key
        // kept as a JSON array of strings.
        var serializableDict = new List<KeyValuePair<List<string>, string>>();
        foreach (var kvp in selectedMixSkinDict)
        {
            serializableDict.Add(new KeyValuePair<List<string>, string>(kvp.Key, kvp.Value));
        }
        selectedMixSkinDict_json = JsonConvert.SerializeObject(serializableDict, Formatting.Indented);
    }

    /// <summary>
    /// Convert JSON strings into serializable key-value pairs and then into dictionaries.
    /// 将JSON字符串转换为可序列化的键值对形式，然后转换成字典。
    /// </summary>
    public Dictionary<List<string>, string> DeserializeDictionary()
    {
        if (selectedMixSkinDict_json == null) return null;
        var serializableDict = JsonConvert.DeserializeObject<List<KeyValuePair<List<string>, string>>>(selectedMixSkinDict_json);
        if (serializableDict == null) return null;
        var dict = new Dictionary<List<string>, string>();
        foreach (var kvp in serializableDict)
        {
            // Each key is a newly deserialized list and List keys compare by reference, so no pair
            // overwrites another and a lookup with an equal but different list finds nothing.
            dict[kvp.Key] = kvp.Value;
        }
        return dict;
    }

    #endregion

    /// <summary>
    /// Load the file
    /// 加载指定文件路径的JSON文件并返回RoleStageInfo对象。
    /// </summary>
    public RoleStageInfo LoadJsonFile(string filePath)
    {
        // Does not fill this instance; returns a new object, or null when the file is missing.
        if (!File.Exists(filePath))
        {
            return null;
        }
        string json = File.ReadAllText(filePath);
        return JsonConvert.DeserializeObject<RoleStageInfo>(json);
    }

}
