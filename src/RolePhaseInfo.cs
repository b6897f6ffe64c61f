/*
 * Holds one role phase's editor state (item and action lists, control bar settings, mixed skins
 * and animations, background and music) and moves it to and from an indented UTF-8 JSON file with
 * Newtonsoft.Json. The mixed skin dictionary is keyed by lists, so SerializeDictionary must fill
 * selectedMixSkinDict_json before SaveJsonFile, and DeserializeDictionary rebuilds the dictionary
 * after LoadJsonFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

[Serializable] // 标记为可序列化，确保能够被序列化为JSON
public class RolePhaseInfo
{
    public string roleName;
    public string roleInformation;
    public string rolePhase;      // 新的角色阶段字段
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

    /// <summary>
    /// Holds the mixed skin dictionary as a JSON list of Key/Value pairs, because its list keys
    /// cannot become JSON property names.
    /// </summary>
    public string selectedMixSkinDict_json;
    public List<List<string>> mixedAnims;
    public string BG;
    public string BGM;

    public void SaveJsonFile(string filePath)
    {
        string jsonData = JsonConvert.SerializeObject(this, Formatting.Indented);

        // 确保目标目录存在
        if (!Directory.Exists(Path.GetDirectoryName(filePath)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        // 写入文件
        File.WriteAllText(filePath, jsonData, Encoding.UTF8);

        Debug.Log("JSON文件已创建在：" + filePath);
    }

    public void SerializeDictionary(Dictionary<List<string>, string> selectedMixSkinDict)
    {
        // A null dictionary leaves the previous string as it was, so stale data can still be
        // saved.
        if (selectedMixSkinDict == null) return;

        // Copying into a pair list lets each list key be written as a JSON array next to its skin
        // name.
        var list = new List<KeyValuePair<List<string>, string>>();
        foreach (var kvp in selectedMixSkinDict)
        {
            list.Add(new KeyValuePair<List<string>, string>(kvp.Key, kvp.Value));
        }

        selectedMixSkinDict_json = JsonConvert.SerializeObject(list, Formatting.Indented);
    }

    public Dictionary<List<string>, string> DeserializeDictionary()
    {
        // A null string gives null rather than an empty dictionary.
        if (selectedMixSkinDict_json == null) return null;

        var list = JsonConvert.DeserializeObject<List<KeyValuePair<List<string>, string>>>(selectedMixSkinDict_json);
        if (list == null) return null;

        var dict = new Dictionary<List<string>, string>();
        foreach (var kvp in list)
        {
            // Each key is a newly read list, and list keys compare by reference, so every saved
            // pair becomes its own entry even when two hold the same names.
            dict[kvp.Key] = kvp.Value;
        }

        return dict;
    }

    // 从Json文件中读取数据
    public RolePhaseInfo LoadJsonFile(string filePath)
    {
        // Returns a new object and leaves this one unchanged; a missing file gives null.
        if (!File.Exists(filePath))
        {
            return null;
        }

        string jsonData = File.ReadAllText(filePath);
        return JsonConvert.DeserializeObject<RolePhaseInfo>(jsonData);
    }
}
