/*
 * Describes one model load request: the file, the model kind, whether it is a plain load or a
 * screenshot task, and whether it adds to the models already shown. It also has fields for raw
 * bytes and atlas text, and a ModelCfg that ModelManager.LoadModel fills in.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
[System.Serializable]
public class LoadModelCfg
{
 
    public enum ModelType
    {
        SPINE,
        LIVE2D,
        DRAGONBONES,
    }
    public enum TaskType
    {
        LOAD,
        SCREENSHOT,
    }
    public ModelCfg ModelCfg;
     public ModelType modelType;
     public TaskType taskType;
     public bool isAdd;
    [Header("filePath")]
    public string modelFile;
    public string atlasFile;
    public string[] pngFiles;
    [Header("Bytes")]
    public byte[] modelBtyes;
    public string atlasString;
    public byte[][] pngBtyes;
  
    public void NewLoadModelCfg(string modelFile,  ModelType type, TaskType taskType, bool isAdd  )
    {
        this.modelFile = modelFile;
        this.modelType = type;
        this.taskType = taskType;
         this.isAdd = isAdd;
    }

   


}
