/*
 * Loads Spine models one request at a time and tracks loaded models by key for selection, deletion
 * and scene export. LoadModel_EnterQueue starts a load, or queues it while isLoading is set.
 * LoadModelImmediate subscribes UpdateModelState to OnLoadingFininshed. When a load reports back
 * through OnLoaded, the finish event runs the caller's callback and starts the next queued request
 * half a second later. Loaded controllers go into CtrlDict under "<counter>/<model file name>",
 * curControl is the selected one, and screenshot loads (TemporarilyUsed) stay out of the
 * dictionary.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Spine.Unity;
using System.Collections.Generic;
using System.Linq;
using Spine;

public class ModelManager : MonoBehaviour
{
    public static ModelManager Instance;
    /// <summary>
    /// Raised with a CtrlDict key plus true when that key is added, or false when it is removed.
    /// </summary>
    public Action<string, bool> onControllerDictChanged;

    public SpineControlBase curControl;
    public SpineControlBase tmpController;
    public ModelCfg modelCfg;

    /// <summary>
    /// Raised with true for a kept model and false for a screenshot load. UpdateModelState runs the
    /// queued callback only on true.
    /// </summary>
    public Action<bool> OnLoadingFininshed;
    public Action OnLoadingStart;

    public Dictionary<string, SpineControlBase> CtrlDict = new Dictionary<string, SpineControlBase>();


    int controllerID = 0;
    public bool TemporarilyUsed;

    public float process;
    public bool isTest = true;
    private string LeadingRoleID;
    /// <summary>
    /// LoadModelCfg and LoadLeadingRoleModelCfg replace this dictionary instead of merging into it.
    /// It is keyed by model path, so a repeated path keeps the last config.
    /// </summary>
    public Dictionary<string, ModelCfg> LoadingTaskDict;
    public bool stopLoading;
    public Queue<(LoadModelCfg, Action)> loadQueue = new Queue<(LoadModelCfg, Action)>();
    private bool isDebug = true;
     public bool isLoading = false; // 标记是否正在加载模型
    /// <summary>
    /// Holds model files whose load failed. LoadModel_EnterQueue(string, ...) skips these, so that
    /// overload never retries a failed file.
    /// </summary>
    public List<string> LoadingFaileds;
    /// <summary>
    /// Holds the callback of the load in progress; each new immediate load overwrites it.
    /// </summary>
    private Action tmpCallback;
    public string curModel;
    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// A project-level config from ConfigFileMgr takes precedence. Otherwise the modelCfg field is
    /// reused rather than copied: its model is set to the new file and its atlas and texture paths
    /// are cleared, so this.modelCfg changes too.
    /// </summary>
    public void LoadModel(LoadModelCfg loadingCfg)
    {

        // When modelFile is null, curModel keeps its previous value, and OnFailed records curModel
        // as the failed file.
        if (loadingCfg.modelFile != null)
        {
            curModel = loadingCfg.modelFile;
        }
       // 先获取工程配置中的模型配置
        ModelCfg  projConfigModelCfg = ConfigFileMgr.Instance.OnLoadModelStart();
        // The current model is released before the new load starts, unless the model is added.
        if (!loadingCfg.isAdd) ControllerMgr(curControl,false);
        if (projConfigModelCfg !=null)
            loadingCfg.ModelCfg = projConfigModelCfg;
        else
        {
            loadingCfg.ModelCfg = modelCfg;
            loadingCfg.ModelCfg.model = loadingCfg.modelFile;
            loadingCfg.ModelCfg.atlasPath = null;
            loadingCfg.ModelCfg.textures = null;
        }

        // Screenshot tasks set TemporarilyUsed, which later keeps the result out of CtrlDict and
        // out of selection.
        TemporarilyUsed = loadingCfg.taskType == global::LoadModelCfg.TaskType.SCREENSHOT;

        switch (loadingCfg.modelType)
        {
            case global::LoadModelCfg.ModelType.SPINE:
                // OnLoaded is assigned, replacing any other handlers, and removes itself when it
                // runs.
                SpineCreateControl.Instance.onSkelLoaded = OnLoaded;
                SpineCreateControl.Instance.LoadSpineFromLoadingCfg(loadingCfg);
                break;
            case global::LoadModelCfg.ModelType.LIVE2D:
                break;
            case global::LoadModelCfg.ModelType.DRAGONBONES:
                break;
            default: break;
        }
    }

    // 模型加载完成回调

    public void OnLoaded(SpineControlBase tmpController, bool success)
    {
        SpineCreateControl.Instance.onSkelLoaded -= OnLoaded;
        isLoading = false;
        if (!success) { OnFailed(null); return; }

        this.tmpController = tmpController;
        if (!TemporarilyUsed)
        {
            if (tmpController != null)
              ControllerMgr(tmpController,true);
            SetCurCtroller(tmpController);
        }
        else if (tmpController.loaded)
        {
            OnLoadingFininshed?.Invoke(false); 
        }           

    }
    /// <summary>
    /// Records curModel in LoadingFaileds once. It then calls UpdateModelState directly, unless a
    /// handler with that name is already in onSkelAnimLoaded's invocation list, so the queue
    /// continues after a failure.
    /// </summary>
    public void OnFailed(string message)
    {
        if (LoadingFaileds == null) LoadingFaileds = new List<string> ();
        if (!LoadingFaileds.Contains(curModel))
            LoadingFaileds.Add ( curModel ); 
        if (loadQueue != null)
        {
            var delegates = ((Delegate)SpineCreateControl.Instance.onSkelAnimLoaded).GetInvocationList().OfType<Delegate>();

            // 判断是否都不名为 "UpdateModelState"
            bool allDelegatesNotNamedUpdateModelState = delegates.All(d => d.Method.Name != "UpdateModelState");
            // Passing false means the stored callback is skipped. UpdateModelState still
            // unsubscribes itself from OnLoadingFininshed and schedules the next queued request.
            if (allDelegatesNotNamedUpdateModelState) UpdateModelState(false);
        }
       
    }


    /// <summary>
    /// controller管理器
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="isAdd"></param>
    public void ControllerMgr(SpineControlBase controller, bool isAdd)
    {
        if (isAdd)
        {
            // The counter only rises, so keys stay unique even when the same model is loaded
            // again.
            string key = controllerID.ToString() + "/" + Path.GetFileNameWithoutExtension(controller.modeCfg.model);
            CtrlDict[key] = controller;
            controllerID++;
            onControllerDictChanged?.Invoke(key, true);
        }
        else
        {
            if (CtrlDict.Values.Contains(controller))
            {
                controller.ReleaseModel();
               
                var key = GetKeyFromValue(CtrlDict, controller);
                if (key != null)
                {
                    CtrlDict.Remove(key);
                    onControllerDictChanged?.Invoke(key, false);
                }
            }

            if (CtrlDict.Values.Count > 0)
            {
                SpineControlBase tmpCtrl = null; 
                // The loop leaves tmpCtrl holding the final value enumerated, and that value
                // becomes the new selection.
                foreach (var item in CtrlDict.Values)
                {
                    tmpCtrl = item;
                }
                SetCurCtroller(tmpCtrl);
                SpineCreateControl.Instance.OnSelectModel(tmpCtrl.animTF.gameObject);
            }


            // Searches linearly and returns the first key whose value is the same controller, or
            // null if there is none.
            string GetKeyFromValue(Dictionary<string, SpineControlBase> dictionary, SpineControlBase value)
            {
                foreach (var pair in dictionary)
                {
                    if (pair.Value == value)
                        return pair.Key;
                }
                return null;
            }
        }

    


    }

    /// <summary>
    /// 通过键#选择模型
    /// </summary>
    /// <param name="controllerId"></param>
    public void OnSelectModel(string controllerId)
    {
        if (CtrlDict.Keys.Contains(controllerId))
        {
            if (curControl != null)
                curControl.DeHightlight();

            SetCurCtroller(CtrlDict[controllerId]);
            SpineCreateControl.Instance.OnSelectModel(curControl.animTF.gameObject);
            if (curControl != null)
                curControl.Hightlight();
        }
    }

    /// <summary>
    /// 通过 游戏物体的碰撞体 选中
    /// </summary>
    /// <param name="go"></param>
    public void OnSelectModel(GameObject go, Shader shader)
    {
        foreach (var item in CtrlDict.Values)
        {
            if (item.animTF == null)
                item.GetSpineAnimTransform();

            if (item.animTF != null && item.animTF.gameObject == go)
            {
                if (curControl != null)
                    curControl.DeHightlight();

                SetCurCtroller(item);
                SpineCreateControl.Instance.OnSelectModel(go);

                if (curControl != null)
                    curControl.Hightlight(shader);
            }
        }
    }
    /// <summary>
    /// Un-highlights each controller whose object is go, and then curControl as well, even when
    /// curControl's object is not go.
    /// </summary>
    public void DeSelectModel(GameObject go)
    {

        foreach (var item in CtrlDict.Values)
        {
            if (item.animTF.gameObject == go)
            {
                item.DeHightlight();

            }


        }
        curControl.DeHightlight();

    }
    public void DelCurModel()
    {
        ControllerMgr(curControl, false);

    }

    private void DelController(SpineControlBase controller)
    {
        controller.ReleaseModel();
        ControllerMgr(curControl, false);
    }
    /// <summary>
    /// Releases the controller from the most recent successful load and destroys its object;
    /// tmpController still refers to it afterwards.
    /// </summary>
    public void DelTmpController()
    {
        tmpController.ReleaseModel();
        Destroy(tmpController.animTF.gameObject);
    }
    /// <summary>
    /// Raises the finish event only when the controller is loaded; process is set to 1 in either
    /// case.
    /// </summary>
    public void SetCurCtroller(SpineControlBase ctrl)
    {
        curControl = ctrl;
        if (curControl.loaded)
        {
            OnLoadingFininshed?.Invoke(!TemporarilyUsed);
            
        }
        process = 1;
    }

    public void SetLeadingRole(string controllerId)
    {
        LeadingRoleID = controllerId;
    }
    /// <summary>
    /// Returns null when no leading role is set or its key is no longer in CtrlDict. Otherwise each
    /// controller first runs SaveAnim_RotationScalePos, and its config is then deep-copied, so
    /// later edits to the live configs leave the returned scene unchanged. leaderPath receives the
    /// leading model's path.
    /// </summary>
    public SceneCfg CreateLeadingRoleModelCfg(ref string leaderPath)
    {
        if (string.IsNullOrEmpty(LeadingRoleID))
            return null;
        if (!CtrlDict.ContainsKey(LeadingRoleID))
        {
            Debug.LogError("LeadingRoleID not found in CtrlDict.");
            return null;
        }

        SpineControlBase leadingRoleCtrl = CtrlDict[LeadingRoleID];

        SceneCfg scene = new SceneCfg();
        scene.type = "scene";
        leaderPath = leadingRoleCtrl.modeCfg.model;
        scene.Models = new List<ModelCfg>();
        // 创建modelCfg列表
        foreach (var modelItem in CtrlDict.Values)
        {
            modelItem.SaveAnim_RotationScalePos();
            ModelCfg modelCfg = modelItem.modeCfg.Copy();

            scene.Models.Add(modelCfg);
        }

        return scene;
    }
    /// <summary>
    /// Replaces LoadingTaskDict with a single entry keyed by the model path.
    /// </summary>
    public void LoadModelCfg(ModelCfg modelCfg)
    {
        LoadingTaskDict =new Dictionary<string, ModelCfg>();
        LoadingTaskDict[modelCfg.model] = modelCfg;
    }
    /// <summary>
    /// Sets stopLoading and replaces LoadingTaskDict with one entry per scene model; models that
    /// share a path keep the last config.
    /// </summary>
    public void LoadLeadingRoleModelCfg(SceneCfg scene)
    {
        stopLoading = true;
        LoadingTaskDict = new Dictionary<string, ModelCfg>();
        foreach (var modelCfg in scene.Models)
        {
            LoadingTaskDict[modelCfg.model] = modelCfg;
        }
    }

    /// <summary>
    /// Rebuilds the queue without the requests for that file, keeping the rest in order; a load
    /// that is already running is not affected.
    /// </summary>
    public void CancelQueueItem(string modelFile)
    {
        if (loadQueue == null || loadQueue.Count() < 1) return;
       loadQueue = new Queue<(LoadModelCfg, Action)>(loadQueue.Where(item => item.Item1.modelFile != modelFile));
        if (isDebug) Debug.Log("CanceledQueueItem：loadQueue.count： " + loadQueue.Count);


    }

    /// <summary>
    /// Compares by reference, so only that exact request object is dropped.
    /// </summary>
    public void CancelQueueItem(LoadModelCfg loadingCfg)
    {
        loadQueue = new Queue<(LoadModelCfg, Action)>(loadQueue.Where(item => item.Item1 != loadingCfg));

        if (isDebug) Debug.Log("CanceledQueueItem：loadQueue.count： " + loadQueue.Count);
    }
    /// <summary>
    /// Builds a Spine request, and isTemporarilyUsed makes it a screenshot task. Files in
    /// LoadingFaileds are ignored without calling callback.
    /// </summary>
    public void LoadModel_EnterQueue(string modelFile, Action callback, bool isAdd = false, bool isTemporarilyUsed = false, bool isImmediate = false)
    {
        LoadModelCfg loadingCfg = new LoadModelCfg()
        {
            modelFile = modelFile,
            taskType = isTemporarilyUsed ? global::LoadModelCfg.TaskType.SCREENSHOT : global::LoadModelCfg.TaskType.LOAD,
            modelType = global::LoadModelCfg.ModelType.SPINE,
            isAdd = isAdd
        };
        if (LoadingFaileds != null && LoadingFaileds.Contains(loadingCfg.modelFile)) return;
        LoadModel_EnterQueue(loadingCfg, callback, isImmediate);

    }
    // 将spine模型加载任务放入队列


    public void LoadModel_EnterQueue(LoadModelCfg loadingCfg, Action callback, bool isImmediate = false)
    {
        if (isDebug)
            Debug.Log("EnterQueue：loadQueue.count： " + loadQueue.Count + " " + loadingCfg.modelFile);
        // isImmediate discards the waiting requests but does not stop a running load, so while
        // isLoading is set the new request still waits behind it.
        if (isImmediate)
        {
            loadQueue.Clear();
        }
        if (isLoading)
        {
            loadQueue.Enqueue((loadingCfg, callback));

        }
        else
        {
            LoadModelImmediate(loadingCfg, callback);
        }
    }






    // 立即加载模型
    public void LoadModelImmediate(LoadModelCfg loadingCfg, Action _callback)
    {
        if (isDebug)
            Debug.Log("Loading spine immediately: " + loadingCfg.modelFile);

        isLoading = true;
        tmpCallback = _callback;
        // 在模型加载完成后调用
        OnLoadingFininshed += UpdateModelState;
        LoadModel(loadingCfg);
    }
    /// <summary>
    /// Runs ProcessNextQueueItem after waitTime seconds of scaled game time.
    /// </summary>
    IEnumerator ProcessNextQueueItemAfter(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        ProcessNextQueueItem();
    } 
    /// <summary>
    /// Unsubscribes itself, clears isLoading, and runs the stored callback only when b is true. It
    /// then schedules the next request 0.5 seconds later.
    /// </summary>
    private void UpdateModelState(bool b)
    {
        OnLoadingFininshed -= UpdateModelState;
        isLoading = false;
        if (b && tmpCallback != null)
            tmpCallback();
        StartCoroutine(ProcessNextQueueItemAfter(0.5f));

    }

    // 处理下一个队列项
    private void ProcessNextQueueItem()
    {
        // A load started during the delay is still running: its own finish comes back here.
        if (isLoading) return;
        if (isDebug) Debug.Log("ProcessNextQueueItem");
        if (loadQueue.Count > 0)
        {
            // Requests leave in the order they arrived, and LoadModelImmediate sets isLoading
            // again.
            var (queueLoadingCfg, callback) = loadQueue.Dequeue();
            isLoading = true;


            LoadModelImmediate(queueLoadingCfg, callback);
        }
    }

}
