/*
 * Defines two serializable records written together to one UTF-8 JSON file with Newtonsoft.Json: a
 * titled list of role file paths, and RoleDataContainer, which holds that list beside a
 * RoleStageInfo. Saving assigns both parts onto the container and serializes the container itself;
 * loading deserializes a fresh container and hands back its parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class RoleListInfo
{
    public string listTitle = "";
    //list<string> -- List<filePath>
    public List<string> roleList = new List<string>();

    //歷史記錄的rolelist json
    public Dictionary<string,string> rolesDict;

}

[System.Serializable]
public class RoleDataContainer
{
    public RoleListInfo roleListInfo;
    public RoleStageInfo roleStageInfo;

    public void SaveRoleData(string filePath, RoleListInfo listInfo = null, RoleStageInfo stageInfo = null)
    {
        // Both fields are overwritten even when an argument is null, so a save with only a list
        // writes roleStageInfo as null.
        this.roleStageInfo = stageInfo;
        this.roleListInfo = listInfo;

        //容器类
        string json = JsonConvert.SerializeObject(this, Formatting.Indented);

        //检查文件路径的目录是否存在，如果不存在则创建
        if (!Directory.Exists(Path.GetDirectoryName(filePath)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);

        LogMgr.Instance.CreateLogListUI("Role data saved to file: " + filePath);
        
    }


    /// <summary>
    /// Reads into a new container rather than this one; both outputs stay null when the file is
    /// missing or the JSON deserializes to null.
    /// </summary>
    public void LoadRoleData(string filePath, out RoleStageInfo stageInfo, out RoleListInfo listInfo)
    {
        //初始化为null
        stageInfo = null;
        listInfo = null;

        if (!File.Exists(filePath))
        {
            Debug.LogError("File does not exist: " + filePath);
            return;
        }

        string json = File.ReadAllText(filePath);
        RoleDataContainer data = JsonConvert.DeserializeObject<RoleDataContainer>(json);
        if (data == null) return;
        stageInfo = data.roleStageInfo;
        listInfo = data.roleListInfo;
        LogMgr.Instance.CreateLogListUI("Role data loaded from file: " + filePath);
    }

    /// <summary>
    /// Returns null for a missing file; otherwise returns whatever deserialization gives.
    /// </summary>
    public RoleDataContainer LoadRoleData(string filePath)
    {
        if (!File.Exists(filePath))
        {
            Debug.LogError("File does not exist: " + filePath);
            return null;
        }

        string json = File.ReadAllText(filePath);
        
        RoleDataContainer data = JsonConvert.DeserializeObject<RoleDataContainer>(json);
        LogMgr.Instance.CreateLogListUI("Role data loaded from file: " + filePath);
        return data;
    }
}
