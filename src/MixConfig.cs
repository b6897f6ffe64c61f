/*
 * Keeps a mix setup and saves it to and loads it from a JSON file using Newtonsoft.Json. Live
 * MixCtrlBar objects are JsonIgnored, so SaveJsonFile first flattens each one into a
 * MixCtrlBarStruct and then writes the whole object. LoadJsonFile restores only the serialized
 * fields; switchItems and curSwitchItem keep their current values.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;

/// <summary>
/// 存储混装中已选择项的信息结构
/// </summary>
/// <param name="mixState">混装状态</param>
/// <param name="pickedList">已选择项名称集合</param>
/// <param name="typeIcon_i">类别图标编号</param>
/// <param name="itemName">项目名称</param>
/// <param name="typeText">类别名称</param>
public struct MixCtrlBarStruct
{
    public int mixState;
    public List<string> pickedList;
    public int typeIcon_i;
    public string itemName;
    public string typeText;
}
/// <summary>
/// 混装配置信息类
/// </summary>
public class MixConfig
{
    /// <summary>
    /// Scene objects are kept out of the JSON; only their flattened structs are saved.
    /// </summary>
    [JsonIgnore]
    public MixCtrlBar curSwitchItem;
    [JsonIgnore]
    public List<MixCtrlBar> switchItems = new List<MixCtrlBar>();
    public List<MixCtrlBarStruct> MixCtrlBarStructs = new List<MixCtrlBarStruct>();
    public List<string> itemList;
    public List<string> pickedList;

    public int mixState = 0;

    public MixConfig()
    {
    }

    /// <summary>
    /// Copies references, so both configs share the same lists. MixCtrlBarStructs is not copied and
    /// starts as a new empty list.
    /// </summary>
    public MixConfig(MixConfig mixConfig)
    {
        switchItems = mixConfig.switchItems;
        curSwitchItem = mixConfig.curSwitchItem;
        itemList = mixConfig.itemList;
        pickedList = mixConfig.pickedList;

        mixState = mixConfig.mixState;
    }

    public void SaveJsonFile(string filePath)
    {
        // The file holds the bars there are now (not those of an earlier save or load as well).
        MixCtrlBarStructs.Clear();
        foreach (var item in switchItems)
        {
            MixCtrlBarStruct mixCtrlBarStruct = default;
            // Every saved bar gets the config's own mixState, not a value of its own.
            mixCtrlBarStruct.mixState = mixState;
            // A bar made by OnCreateSkinSwitcher/OnCreateAnimMixer has no mixConfig: its group is its info's.
            mixCtrlBarStruct.pickedList = item.mixConfig?.pickedList ?? item.mixCtrlBarInfo.mixedGroup;
            mixCtrlBarStruct.typeIcon_i = item.typeIcon_i;
            // Saves the text currently shown by the bar's UI labels.
            mixCtrlBarStruct.itemName = item.itemName.text;
            mixCtrlBarStruct.typeText = item.typeText.text;
            MixCtrlBarStructs.Add(mixCtrlBarStruct);
        }
        string json = JsonConvert.SerializeObject(this,Formatting.Indented);
        // Creates the missing folder, since File.WriteAllText throws when the directory does not
        // exist.
        if (!Directory.Exists(Path.GetDirectoryName(filePath)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }
        File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);
        Debug.Log("JSON文件已创建在：" + filePath);
    }

    public void LoadJsonFile(string filePath)
    {
        // A missing file leaves every field as it was and raises no error.
        if(!File.Exists(filePath))
        {
            return;
        }
        string json = File.ReadAllText(filePath);
        MixConfig mixConfig = JsonConvert.DeserializeObject<MixConfig>(json);
        itemList = mixConfig.itemList;
        pickedList = mixConfig.pickedList;
        mixState = mixConfig.mixState;
        // Replaces the list reference with the loaded one and does not merge.
        MixCtrlBarStructs = mixConfig.MixCtrlBarStructs;
    }
}
