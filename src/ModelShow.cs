/*
 * Runs a role-show screen for Spine models. It builds a toggle list of model files from the
 * scanned config, lets the user pick roles into a second list, and steps through the picked roles
 * by index. On each switch, the outgoing role's UI state is written to a .cfg.json beside its
 * model file: name, story, slot buttons, action list, mix bars, tap areas, background and music.
 * SpineCreateControl is then asked to load the next model. When a skeleton load succeeds, the
 * matching config is read back and the lists are rebuilt; if there is no config yet, the current
 * UI is saved as one first. Every list panel follows the same layout: the instantiated rows live
 * under a sibling of the template object named "Content".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ModelShow : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last ModelShow to wake is the one other scripts reach.
    /// </summary>
    public static ModelShow Instance;
    /// <summary>
    /// Gates the list buttons: OnShowModelList acts only while true, OnShowSelectedModels only
    /// while false, and delete clicks in CreatePickedListUI remove rows only while true.
    /// </summary>
    public bool isEdit = true;
    /// <summary>
    /// Full model paths chosen by the user, in pick order. OnItemToggleChange refuses duplicates,
    /// and index points into this list.
    /// </summary>
    public List<string> pickedRoles = new List<string>();
    /// <summary>
    /// Maps a picked model path to its row in the picked list, so renaming and shift-click removal
    /// can find that row. It is created on the first pick.
    /// </summary>
    public Dictionary<string, GameObject> roleDict;
    /// <summary>
    /// Position in pickedRoles of the role shown. -1 means none, and curRole returns null for any
    /// value outside the list.
    /// </summary>
    public int index = -1;
    public GameObject ModelView;
    public GameObject RoleShow;
    public GameObject modelItem_Prefab;

    //pickedItemTemplate是modelItem_Prefab被复制后选中的item
    public GameObject pickedItemTemplate;

    //用于区分切换角色是自动的还是手动的两个情况，可以是玩家切换角色，也可以是程序自动切换下一个角色
    private bool isSwitchRole;

    public GameObject skinPrefab;
    public GameObject animPrefab;

    //--高级动作编辑器
    public GameObject AdvanceAnimMixerGo;
    /// <summary>
    /// Panels registered through SetEditPanel; OnEditStart shows them all and OnEditFinish hides
    /// them all.
    /// </summary>
    private List<GameObject> EditPanels = new List<GameObject>();

    //---角色简介相关UI

    [Header("role info")] public InputField inputField;
    public GameObject InteractionPanel;

    public GameObject RoleInfoPanel;
    public Text RoleName;
    public Text RoleInformation;

    /// <summary>
    /// Set by HideUI. While it is true, Update calls ShowUI on every key press, and ShowUI does not
    /// clear it.
    /// </summary>
    private bool hideUI;

    /// <summary>
    /// The role config being edited. CreateRoleShowInfo writes into this instance, and
    /// LoadRoleShowInfoFromFile replaces it with the instance it reads.
    /// </summary>
    public RolePhaseInfo rolePhaseInfo;

    public GameObject SlotBtnPrefab1;
    public GameObject SlotBtnPrefab2;
    public GameObject actionListPrefab;

    public GameObject mixSkinPrefab;
    public GameObject mixAnimPrefab;

    public GameObject tapAreaPrefab;

    /// <summary>
    /// The default tap bar. Its MixCtrlBar info and equipped item are saved as defaultTapBar and
    /// defaultTapItem, and the item is re-equipped on load.
    /// </summary>
    public GameObject tapAreaDefault;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        AudioManager.Instance.PlayBGM("bgm/Field2");

        //设置测试的BG,这里设置先空着，用默认的角色展示背景
        BackgroundComponent.Instance.LoadFromFile("");


        //当扫描结束后，生成角色列表
        ConfigController.Instance.OnScanRootFininshed += PoplateModelList2;

        // A successful skeleton load reloads the role config for the model now in curControl.
        MonoSingleton<SpineCreateControl>.Instance.onSkelAnimLoaded += onSkelAnimLoaded;
    }

    private void onSkelAnimLoaded(bool success)
    {
        // A failed load leaves the current lists and rolePhaseInfo untouched.
        if (success) LoadRoleShowInfo();
    }

    public void OnClickReturn()
    {
        RoleShow.SetActive(false);
        ModelView.SetActive(true);
    }

    /// <summary>
    ///  点击Role Show按钮时，需要重新更新角色列表
    /// </summary>
    public void OnClickModelShow()
    {
        RoleShow.SetActive(true);
        ModelView.SetActive(false);
        // The model list is rebuilt from the current config every time this panel opens, and edit
        // mode is then switched on.
        PoplateModelList2();

        OnEditStart();
    }

    public void PoplateModelList2()
    {
        Debug.Log($"PoplateModelList()------ ");
        var modelConfigs = ConfigController.Instance.config.modelConfigs;
        // With no model configs, it returns before clearing, so rows from an earlier build stay.
        if (modelConfigs == null || modelConfigs.Length < 1) return;

        List<string> mocFiles = new List<string>();
        if (modelConfigs != null && modelConfigs.Length > 0)
            foreach (var config in modelConfigs)
                mocFiles.Add(config.mocFile);

        // Stops an earlier list build that is still waiting for end of frame, so two builds cannot
        // interleave rows. This stops every coroutine on this component, pending DestroyAfterDelay
        // runs included.
        StopAllCoroutines();
        StartCoroutine(CreateListUI(modelItem_Prefab, mocFiles));
    }

    /// <summary>
    ///  把modelItem_Prefab作为子物体拷贝content下面显示
    /// </summary>
    /// <param name="sorTemplate">模板物体</param>
    /// <param name="sorNames">所有的我角色名字列表</param>
    private IEnumerator CreateListUI(GameObject sorTemplate, List<string> sorNames)
    {
        var contentParent = sorTemplate.transform.parent.Find("Content");
        RemoveAllChildren(contentParent.gameObject);
        // Destroy takes effect at the end of the frame, so waiting here lets the old rows go
        // before the new ones are added.
        yield return new WaitForEndOfFrame();

        if (sorNames.Count > 0)
            foreach (var item in sorNames)
            {
                var slotObj = Instantiate(sorTemplate, contentParent);
                slotObj.SetActive(true);
                var text = slotObj.GetComponentInChildren<Text>();
                // The label drops folder and extension: "Roles/hero_a.skel" shows as "hero_a". The
                // full path is kept in shortInfo.
                text.text = Path.GetFileNameWithoutExtension(item);

                var itemBase = slotObj.GetComponent<ItemBase>();
                itemBase.ItemInfo.ItemType = ItemType.MODEL;
                itemBase.ItemInfo.shortInfo = new List<string>() { item };
                // The toggle value is ignored, so turning a row off also calls OnItemToggleChange.
                // That method adds only unseen paths, so toggling a row repeatedly adds the role
                // once.
                slotObj.GetComponent<Toggle>().onValueChanged
                    .AddListener(value => { OnItemToggleChange(slotObj, item); });
            }
    }

    /// <summary>
    /// 选择不同的角色后，加上了小图资源，都加到pickedItemTemplate下面显示
    /// </summary>
    /// <param name="sorTemplate"></param>
    /// <param name="item"></param>
    private void CreatePickedItemUI(GameObject sorTemplate, string item)
    {
        // Unlike CreateListUI, this appends one row without clearing the Content first.
        var contentParent = sorTemplate.transform.parent.Find("Content");
        var slotObj = Instantiate(sorTemplate, contentParent);
        slotObj.SetActive(true);
        var text = slotObj.GetComponentInChildren<Text>();
        text.text = Path.GetFileNameWithoutExtension(item);

        if (roleDict == null) roleDict = new Dictionary<string, GameObject>();

        // Indexer assignment, so a repeated path replaces the earlier row reference instead of
        // throwing.
        roleDict[item] = slotObj;

        // The button on the first child routes the click to OnClickAPickedItem, which either
        // selects the role or removes it.
        slotObj.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            OnClickAPickedItem(slotObj, item);
        });

        slotObj.GetComponent<CreateThumbnail>().Init(item);
    }
    
    /// <summary>
    /// Builds the picked list from a name list. A click in edit mode destroys the row and removes
    /// the name from the list that was passed in, so the caller's list shrinks too.
    /// </summary>
    private IEnumerator CreatePickedListUI(GameObject sorTemplate, List<string> sorNames)
    {
        var contentParent = sorTemplate.transform.parent.Find("Content");
        RemoveAllChildren(contentParent.gameObject);
        yield return new WaitForEndOfFrame();

        if (sorNames.Count > 0)
            foreach (var item in sorNames)
            {
                var slotObj = Instantiate(sorTemplate, contentParent);
                slotObj.SetActive(true);
                var text = slotObj.GetComponentInChildren<Text>();
                text.text = Path.GetFileNameWithoutExtension(item);

                slotObj.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
                {
                    if (isEdit)
                    {
                        Destroy(slotObj);
                        sorNames.Remove(item);
                    }
                });

                slotObj.GetComponent<CreateThumbnail>().Init(item);
            }
    }

    /// <summary>
    /// 清空子对象下面的物体
    /// </summary>
    /// <param name="parent"></param>
    public void RemoveAllChildren(GameObject parent)
    {
        // The count is read once before the loop. Destroy is deferred, so GetChild(i) keeps valid
        // indices during the loop, and deactivating each child hides it at once.
        var n = parent.transform.childCount;

        for (var i = 0; i < n; i++)
        {
            var child = parent.transform.GetChild(i);
            if (child.gameObject == parent) continue;
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }
    }

    public void OnShowModelList()
    {
        if (isEdit)
        {
            // The model list panel is the template's grandparent and flips between shown and
            // hidden. The picked list's panel is forced visible alongside it.
            var suggestList = modelItem_Prefab.transform.parent.parent.gameObject;
            suggestList.SetActive(!suggestList.activeSelf);
            pickedItemTemplate.transform.parent.gameObject.SetActive(true);
        }
    }

    public void OnShowSelectedModels()
    {
        if (!isEdit)
        {
            // Outside edit mode, only the picked list's panel toggles.
            var suggestList = pickedItemTemplate.transform.parent.gameObject;
            suggestList.SetActive(!suggestList.activeSelf);
        }
    }


    public string curRole
    {
        get
        {
            if (pickedRoles.Count <= 0)
                return null;

            // Covers the -1 start value and an index left past the end after a removal.
            if (index < 0 || index >= pickedRoles.Count)
                return null;

            return pickedRoles[index];
        }
    }

    public void NextModel()
    {
        // Wraps forward: with 3 picked roles and index 2, the next index is 0. With none picked,
        // index becomes 0 and curRole is null.
        index++;
        if (index >= pickedRoles.Count) index = 0;
        OnSwitchRole();
    }

    public void PrevModel()
    {
        index--;
        // Wraps backward: from 0 with 3 roles the index becomes 2. With none picked, it becomes
        // -1.
        if (index < 0) index = pickedRoles.Count - 1;
        OnSwitchRole();
    }

    private void OnSwitchRole()
    {
        isSwitchRole = true;
        // Saves the role being left before the next one loads. GetCfgFilePath reads
        // curControl.mocFile, which still names the outgoing model until LoadSpine replaces it,
        // even though index already points at the new role. An existing config file is kept unless
        // OverrideConfigFile forces a rewrite. Before the first role is shown there is none to save.
        if (!string.IsNullOrEmpty(MonoSingleton<SpineCreateControl>.Instance.curControl?.mocFile)) CreateRoleShowInfo();
        // Receives the path of the newly indexed role, or null when the index is out of range.
        MonoSingleton<SpineCreateControl>.Instance.LoadSpine(curRole);
    }

    public void OnOpenActionList()
    {
        var spCtrl = MonoSingleton<SpineCreateControl>.Instance.curControl;
    }

    /// <summary>
    /// After end of frame, fills the skin and anim lists with the current control's skins2 and
    /// anims2 names.
    /// </summary>
    private IEnumerator CreateActionListUI()
    {
        var contentParent = animPrefab.transform.parent.Find("Content");
        RemoveAllChildren(contentParent.gameObject);
        yield return new WaitForEndOfFrame();

        var skinNames = MonoSingleton<SpineCreateControl>.Instance.curControl.skins2;
        var animNames = MonoSingleton<SpineCreateControl>.Instance.curControl.anims2;

        CreateNameListUI(skinPrefab, skinNames);
        CreateNameListUI(animPrefab, animNames);
    }

    /// <summary>
    /// Appends one row per name without clearing first; each row's ItemBase keeps the full name in
    /// shortInfo.
    /// </summary>
    internal static void CreateNameListUI(GameObject sorTemplate, List<string> sorNames)
    {
        var contentParent = sorTemplate.transform.parent.Find("Content");

        if (sorNames.Count > 0)
            foreach (var item in sorNames)
            {
                var slotObj = Instantiate(sorTemplate, contentParent);
                slotObj.SetActive(true);
                var text = slotObj.GetComponentInChildren<Text>();
                text.text = Path.GetFileNameWithoutExtension(item);

                slotObj.GetComponent<ItemBase>().ItemInfo.shortInfo = new List<string>() { item };
            }
    }

    public void OnEditFinish()
    {
        // Leaving edit mode also closes the advanced animation mixer before it hides the
        // registered panels.
        AdvanceAnimMixerGo.SetActive(false);

        isEdit = false;
        foreach (var item in EditPanels)
        {
            item.SetActive(false);
        }
    }

    public void OnEditStart()
    {
        isEdit = true;
        foreach (var item in EditPanels)
        {
            item.SetActive(true);
        }
    }

    /// <summary>
    /// A panel registered twice is stored once, so OnEditStart and OnEditFinish toggle each panel a
    /// single time.
    /// </summary>
    public void SetEditPanel(GameObject go)
    {
        if (!EditPanels.Contains(go))
            EditPanels.Add(go);
    }

    public void OnReturnInterfacePanel()
    {
        InteractionPanel.SetActive(true);
        RoleInfoPanel.SetActive(false);
    }

    public void OnClickRoleInfoBtn()
    {
        InteractionPanel.SetActive(false);
        RoleInfoPanel.SetActive(true);
    }

    /// <summary>
    /// Two-step entry: the first call shows the field. A later call copies non-empty text into the
    /// target and hides the field; empty text leaves the field open.
    /// </summary>
    public void OnAddText(Text text)
    {
        if (!inputField.gameObject.activeSelf)
        {
            inputField.gameObject.SetActive(true);
        }
        else
        {
            if (inputField.text != "")
            {
                text.text = inputField.text;
                inputField.text = "";
                inputField.gameObject.SetActive(false);
            }
        }
    }

    public void SetRoleNameText(string text)
    {
        RoleName.text = text;
    }

    public void SetRoleInfoText(string text)
    {
        RoleInformation.text = text;
    }

    public void ModifyRoleName()
    {
        // The picked role's label takes the name once it is entered.
        UISubmitInputField.Instance.ShowDialog(input =>
        {
            SetRoleNameText(input);
            // The picked row shows only the file-name part of the entered name; an input of
            // "Alice.txt" labels the row "Alice".
            if (curRole != null && roleDict.ContainsKey(curRole))
                roleDict[curRole].GetComponentInChildren<Text>().text = Path.GetFileNameWithoutExtension(RoleName.text);
        });
    }

    public void ModifyRoleStory()
    {
        // Only the story text changes; nothing is written to disk until the next save.
        UISubmitInputField.Instance.ShowDialog(input => { SetRoleInfoText(input); });
    }

    public void HideUI()
    {
        hideUI = true;
    }

    private void Update()
    {
        // anyKeyDown is true only in the frame a key goes down, so holding a key calls ShowUI
        // once.
        if (hideUI && Input.anyKeyDown) ShowUI();
    }

    private void ShowUI()
    {
        if (InteractionPanel != null)
        {
            InteractionPanel.SetActive(true);
        }
    }


    public void TryCreateAction()
    {
        // Discards the current rolePhaseInfo and builds a fresh one whose action list comes from
        // the embedded JSON sample; each item is then logged.
        rolePhaseInfo = new RolePhaseInfo();
        rolePhaseInfo.actionListItems = new List<ItemInfo>();

        var sampleInfo = JsonUtility.FromJson<RolePhaseInfo>(@"
        {
            ""actionListItems"": [
                {
                    ""name"": ""IDLE:ANIM"",
                    ""spriteName"": ""idle"",
                    ""description"": """",
                    ""shortInfo"": [""0""],
                    ""id"": ""1000"",
                    ""infoDict"": {
                        ""IDLE_COMMAND"": [""0""],
                        ""ANIM"": [""idle""]
                    },
                    ""ItemType"": 19
                }
            ]
        }");


        rolePhaseInfo.actionListItems = sampleInfo.actionListItems;

        foreach (var item in rolePhaseInfo.actionListItems)
        {
            Debug.Log($"Item Name: {item.name}, Sprite Name: {item.spriteName}");
        }
    }

    public void DelRoleConfigFiles()
    {
        // Removes every config in the tree two levels above the model file: "A/B/hero.skel"
        // searches "A" recursively, so configs of other models under "A" go too.
        var mocFile = MonoSingleton<SpineCreateControl>.Instance.curControl.mocFile;
        if (string.IsNullOrEmpty(mocFile)) return;
        var modelDir = Path.GetDirectoryName(Path.GetDirectoryName(mocFile));

        var toDelFiles = Directory.GetFiles(modelDir, "*.cfg.json", SearchOption.AllDirectories);
        foreach (var dfile in toDelFiles)
        {
            if (File.Exists(dfile))
            {
                File.Delete(dfile);
            }
        }
    }

    public void DelConfigFile()
    {
        // Deletes only the current model's own config, at the path GetCfgFilePath gives.
        string path = GetCfgFilePath();
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    public void OverrideConfigFile()
    {
        // Forces a save even when the config file already exists.
        CreateRoleShowInfo(true);
    }

    private string GetCfgFilePath()
    {
        // Reads curControl on every call, so the path follows whichever model is loaded:
        // "A/B/hero.skel" gives "A/B/hero.cfg.json".
        string mocFile = MonoSingleton<SpineCreateControl>.Instance.curControl.mocFile;
        
        return Path.Combine(
            Path.GetDirectoryName(mocFile),
            Path.GetFileNameWithoutExtension(mocFile) + ".cfg.json");
    }

    /// <summary>
    /// 搜索含有这个事物名称的文件
    /// </summary>
    /// <param name="mocFile"></param>
    /// <returns></returns>
    public List<string> GetSamePrefixFiles(string mocFile)
    {
        // Finds sibling model files that share a prefix. For "A/B/hero_01.skel", it searches "A"
        // recursively for "*.skel", groups names by the text before the first underscore, and
        // returns the "hero" group. That group includes the given file if it exists. No match
        // gives an empty list.
        string directoryPath = Path.GetDirectoryName(Path.GetDirectoryName(mocFile));
        if (string.IsNullOrEmpty(directoryPath))
        {
            Debug.LogError("Invalid directory path.");
            return new List<string>();
        }

        string fileExtension = Path.GetExtension(mocFile);
        if (string.IsNullOrEmpty(fileExtension))
        {
            Debug.LogError("Invalid file extension.");
            return new List<string>();
        }

        string searchPattern = "*" + fileExtension;
        string[] allFiles = Directory.GetFiles(directoryPath, searchPattern, SearchOption.AllDirectories);

        List<string> groupFiles = new List<string>();
        foreach (string file in allFiles)
        {
            // This filter matters when the model extension is ".json", because "*.json" also
            // matches the .cfg.json config files.
            if (!file.EndsWith("cfg.json", StringComparison.OrdinalIgnoreCase))
            {
                groupFiles.Add(file);
            }
        }

        
        // A name with no underscore forms its own key: "hero.skel" groups under "hero".
        var groupedFiles = groupFiles.GroupBy(file => Path.GetFileNameWithoutExtension(file).Split('_')[0]);
        var targetPrefix = Path.GetFileNameWithoutExtension(mocFile).Split('_')[0];

        foreach (var group in groupedFiles)
        {
            if (group.Key == targetPrefix)
            {
                return group.ToList();
            }
        }
        
        return new List<string>();
    }

    /// <summary>
    /// RoleShow.json配置文件相关
    /// </summary>
    /// <returns></returns>
    public void CreateRoleShowInfo(bool isOverrider = false)
    {
        var cfgFilePath = GetCfgFilePath();
        // An existing config is never overwritten on a plain save, so the first saved state of a
        // model wins until OverrideConfigFile runs.
        if (File.Exists(cfgFilePath) && !isOverrider) return;

        // The instance is filled in place, so fields skipped below keep the values from the last
        // load or save.
        rolePhaseInfo.roleName = RoleName.text;
        rolePhaseInfo.roleInformation = RoleInformation.text;

        rolePhaseInfo.slotBtnItems1 = GetItemInfoFormListUI(SlotBtnPrefab1);

        rolePhaseInfo.slotBtnItems2 = GetItemInfoFormListUI(SlotBtnPrefab2);

        rolePhaseInfo.actionListItems = GetItemInfoFormListUI(actionListPrefab);

        rolePhaseInfo.mixSkinBars = GetMixItemInfoFormListUI(mixSkinPrefab);

        rolePhaseInfo.tapAreaBars = GetMixItemInfoFormListUI(tapAreaPrefab);

        rolePhaseInfo.defaultTapBar = tapAreaDefault.GetComponent<MixCtrlBar>().mixCtrlBarInfo.Serialize();

        // tapListItems is refreshed only when at least one tap bar exists; otherwise the previous
        // list is saved again.
        if (rolePhaseInfo.tapAreaBars != null && rolePhaseInfo.tapAreaBars.Count >= 1)
            rolePhaseInfo.tapListItems = GetTapItemInfoFormPartsGo(tapAreaPrefab);

        // A missing collider or a missing ItemBase yields null, and an unusable item is skipped;
        // either way, defaultTapItem keeps its earlier value.
        var defaultItem = tapAreaDefault.GetComponent<MixCtrlBar>().fitBoxColliderToMesh?.gameObject
            .GetComponent<ItemBase>()?.ItemInfo;
        if (defaultItem != null && defaultItem.CanUse())
        {
            rolePhaseInfo.defaultTapItem = defaultItem.Serialize();
        }


        // The current control's mix-skin selection is flattened by SerializeDictionary so it can
        // be written to JSON.
        rolePhaseInfo.SerializeDictionary(MonoSingleton<SpineCreateControl>.Instance.curControl.selectedMixSkinDict);
        rolePhaseInfo.mixedAnims = MonoSingleton<SpineCreateControl>.Instance.curControl.mixedAnims;

        //保存时，保存背景的路径和音乐的路径信息
        rolePhaseInfo.BG = ConfigController.Instance.config.backgroundTexturePath;
        rolePhaseInfo.BGM = ConfigController.Instance.config.bgmPath;

        // Writes to the path computed at the start, which is the model that was loaded when the
        // save began.
        rolePhaseInfo.SaveJsonFile(cfgFilePath);
    }

    private void ApplyTheDataFromThePreviousStage()
    {
        // With no config for the newly loaded model, the lists still hold the previous role's
        // setup. They are saved under the new model's path and loaded back, so a new role starts
        // with the previous role's setup.
        CreateRoleShowInfo();
        LoadRoleShowInfoFromFile(GetCfgFilePath());
    }

    public void LoadRoleShowInfo()
    {
        // Action ids are reset before every load, whether the config is found or created.
        ActionMgr.Instance.ResetIDList();
        ActionMgr.Instance.Init();

        var file = GetCfgFilePath();

        if (!File.Exists(file))
        {
            ApplyTheDataFromThePreviousStage();
            return;
        }

        //刷新动作列表的时候，先清空已选择的动作
        ActionMaker.Instance.CreateUIList(actionListPrefab, null, ItemType.EMPTY,true);

        LoadRoleShowInfoFromFile(file);
    }

    private void LoadRoleShowInfoFromFile(string file)
    {
        // LoadJsonFile is called on an instance, so one must exist even before the first load.
        if (rolePhaseInfo == null)
        {
            rolePhaseInfo = new RolePhaseInfo();
        }

        // LoadJsonFile replaces the whole instance. An empty file, or the model's other config under
        // the same name (ModelManager's ModelCfg, with no role lists), ends loading with the UI and
        // the info left as they were, so the next save still has an info to write.
        var loadedInfo = rolePhaseInfo.LoadJsonFile(file);
        if (loadedInfo?.actionListItems == null) return;
        rolePhaseInfo = loadedInfo;

        RoleName.text = rolePhaseInfo.roleName;
        RoleInformation.text = rolePhaseInfo.roleInformation;

        // Each rebuild hides the old rows at once and destroys them after a delay, so only the new
        // rows show.
        CreateListUIFormItemInfo(rolePhaseInfo.slotBtnItems1, SlotBtnPrefab1);
        CreateListUIFormItemInfo(rolePhaseInfo.slotBtnItems2, SlotBtnPrefab2);
        CreateListUIFormItemInfo(rolePhaseInfo.actionListItems, actionListPrefab);

        CreateListUIFormMixInfo(rolePhaseInfo.mixSkinBars, mixSkinPrefab, mixAnimPrefab);
        // CreateTapArea2 must run first: CreateTapItemInfo pairs its items with the mixCtrlBars
        // list built here.
        AdvanceAnimMixer.Instance.CreateTapArea2(rolePhaseInfo.tapAreaBars);

        CreateTapItemInfo(rolePhaseInfo.tapListItems, tapAreaPrefab);

        var mixBar = tapAreaDefault.GetComponent<MixCtrlBar>();

        ItemBase itemBase = null;
        ItemSlot slot = null;
        if (mixBar.fitBoxColliderToMesh != null)
        {
            mixBar.fitBoxColliderToMesh.gameObject.TryGetComponent<ItemBase>(out itemBase);
            mixBar.fitBoxColliderToMesh.gameObject.TryGetComponent<ItemSlot>(out slot);
        }
        else
        {
            Debug.LogError("fitBoxColliderToMesh is null.");
        }

        // The default item is equipped only when the collider object carries both ItemBase and
        // ItemSlot. It is deserialized first, then equipped.
        if (itemBase && slot)
        {
            rolePhaseInfo.defaultTapItem.Deserialize();

            itemBase.ItemInfo = rolePhaseInfo.defaultTapItem;
            slot.EquipItem(itemBase);
        }


        // Besides the UI, the saved skin selection and mixed animations are pushed back into the
        // current Spine control.
        MonoSingleton<SpineCreateControl>.Instance.curControl.selectedMixSkinDict =
            rolePhaseInfo.DeserializeDictionary();
        MonoSingleton<SpineCreateControl>.Instance.curControl.mixedAnims = rolePhaseInfo.mixedAnims;

//载入roleshowinfo后，除了UI界面对的数据，同时处理spineData里的数据
        ConfigController.Instance.OnSelectBackgroundPath(rolePhaseInfo.BG);
        ConfigController.Instance.OnSelectBGMPath(rolePhaseInfo.BGM);

        // Runs last, after every list and the control data have been restored.
        ActionMgr.Instance.OnAnimLoaded(true);
    }

    private void CreateTapItemInfo(List<ItemInfo> items, GameObject prefab)
    {
        // Pairs the i-th tap bar with the i-th item by position. With 3 bars and 2 items, bars 0
        // and 1 are equipped, and the loop stops at bar 2 after its ItemBase has been ensured.
        if (AdvanceAnimMixer.Instance.mixCtrlBars == null) return;
        if (items.Count < 1) return;

        var slotCtrl = prefab.GetComponent<ItemBase>();

        for (int i = 0; i < AdvanceAnimMixer.Instance.mixCtrlBars.Count; i++)
        {
            MixCtrlBar mixCtrlBar = AdvanceAnimMixer.Instance.mixCtrlBars[i];

            // 获取 ItemBase 和 ItemSlot 组件
            ItemBase itemBase = mixCtrlBar.fitBoxColliderToMesh?.gameObject.GetComponent<ItemBase>();
            if (itemBase == null)
            {
                itemBase = mixCtrlBar.fitBoxColliderToMesh?.gameObject.AddComponent<ItemBase>();
            }

            ItemSlot slot = mixCtrlBar.fitBoxColliderToMesh?.gameObject.GetComponent<ItemSlot>();

            if (i >= items.Count) break;

            items[i].Deserialize();

            itemBase.ItemInfo = items[i];
            slot.EquipItem(itemBase);
        }
    }

    private void CreateListUIFormMixInfo(List<MixCtrlBarInfo> items, GameObject skinPrefab, GameObject animPrefab)
    {
        // New bars are added to the same Content at once, while the old ones are only hidden for
        // now.
        DelayedClearContent(skinPrefab);

        if (items.Count < 1) return;

        Transform contentTransform = skinPrefab.transform.parent.Find("Content");
        if (contentTransform == null)
        {
            Debug.LogError("Content not found in prefab's parent.");
            return;
        }

        foreach (var item in items)
        {
            MixCtrlBar mixCtrlBar = new MixCtrlBar();
            // The mix type picks the template. Anim bars also go into the skin template's Content,
            // and each bar copies its info before it is shown.
            if (item.mixType == MixCtrlBarInfo.MixType.SKIN)
            {
                var prefab = Instantiate(skinPrefab, contentTransform);
                mixCtrlBar = prefab.GetComponent<MixCtrlBar>();
            }
            else if (item.mixType == MixCtrlBarInfo.MixType.ANIM)
            {
                var prefab = Instantiate(animPrefab, contentTransform);
                mixCtrlBar = prefab.GetComponent<MixCtrlBar>();
            }

            mixCtrlBar.CopyData(item);
            mixCtrlBar.gameObject.SetActive(true);
        }
    }


    private void CreateListUIFormItemInfo(List<ItemInfo> items, GameObject prefab)
    {
        // 延时清空目标函数
        DelayedClearContent(prefab);

        if (items.Count < 1) return;

        Transform contentTransform = prefab.transform.parent.Find("Content");
        if (contentTransform == null)
        {
            Debug.LogError("Content not found in prefab's parent.");
            return;
        }


        ItemSlot slot = prefab.GetComponent<ItemSlot>();
        ItemBase itemBase = prefab.GetComponent<ItemBase>();

        var template = prefab;

        foreach (var item in items)
        {
            // A LIST-type template is not cloned; every item is equipped into its own slot, one
            // after another. Other slot types get a fresh clone per item, with an ItemBase added
            // if it is missing.
            if (slot.SlotType != SlotType.LIST)
            {
                prefab = Instantiate(template, contentTransform);
                slot = prefab.GetComponent<ItemSlot>();

                itemBase = slot.GetComponent<ItemBase>();
                if (itemBase == null)
                {
                    itemBase = slot.gameObject.AddComponent<ItemBase>();
                }

                prefab.SetActive(true);
            }

            itemBase.ItemInfo = item;

            // Items restored into CONTAINER slots are retagged as COPY.
            if (slot.SlotType == SlotType.CONTAINER)
            {
                itemBase.ItemInfo.ItemType = ItemType.COPY;
            }

            // actionInfo is cleared so the equipped item carries no action state from an earlier
            // role.
            itemBase.actionInfo = null;

            slot.EquipItem(itemBase);
        }
    }


    /// <summary>
    /// Collects the item equipped on each tap bar's collider object. Children without a bar,
    /// collider, ItemBase, usable ItemInfo are logged and skipped. Result order follows child
    /// order, which CreateTapItemInfo relies on to pair items with bars by index.
    /// </summary>
    public List<ItemInfo> GetTapItemInfoFormPartsGo(GameObject prefab)
    {
        Transform contentTransform = prefab.transform.parent.Find("Content");


        var items = new List<ItemInfo>();

        // i holds the child count and j walks the children.
        for (int i = contentTransform.transform.childCount, j = 0; j < i; j++)
        {
            Transform child = contentTransform.transform.GetChild(j);
            MixCtrlBar mixCtrlBar = child.gameObject.GetComponent<MixCtrlBar>();

            if (mixCtrlBar == null)
            {
                Debug.LogWarning($"MixCtrlBar component not found on child {child.name}");
                continue;
            }

            if (mixCtrlBar.fitBoxColliderToMesh == null)
            {
                Debug.LogWarning($"fitBoxColliderToMesh is null on child {child.name}");
                continue;
            }

            ItemBase itemBase = mixCtrlBar.fitBoxColliderToMesh.gameObject.GetComponent<ItemBase>();
            if (itemBase == null)
            {
                Debug.LogWarning($"ItemBase component not found on child {child.name}");
                continue;
            }

            if (itemBase.ItemInfo == null)
            {
                Debug.LogWarning($"ItemInfo is null on child {child.name}");
                continue;
            }

            if (!itemBase.ItemInfo.CanUse())
            {
                Debug.Log($"Item {itemBase.ItemInfo.name} cannot be used.");
                continue;
            }

            items.Add(itemBase.ItemInfo.Serialize());
        }

        return items;
    }

    /// <summary>
    /// Every child must carry an ItemBase. Only items that pass CanUse are kept, as serialized
    /// copies.
    /// </summary>
    public List<ItemInfo> GetItemInfoFormListUI(GameObject prefab)
    {
        Transform contentTransform = prefab.transform.parent.Find("Content");
        var items = new List<ItemInfo>();
        for (int i = contentTransform.transform.childCount, j = 0; j < i; j++)
        {
            Transform child = contentTransform.transform.GetChild(j);
            if (child.gameObject != contentTransform)
            {
                var item = child.gameObject.GetComponent<ItemBase>().ItemInfo;
                if (item.CanUse())
                {
                    items.Add(item.Serialize());
                }
            }
        }

        return items;
    }

    /// <summary>
    /// Unlike the item lists, every bar is saved with no usability filter.
    /// </summary>
    public List<MixCtrlBarInfo> GetMixItemInfoFormListUI(GameObject prefab)
    {
        Transform contentTransform = prefab.transform.parent.Find("Content");
        var items = new List<MixCtrlBarInfo>();
        for (int i = contentTransform.transform.childCount, j = 0; j < i; j++)
        {
            Transform child = contentTransform.transform.GetChild(j);
            if (child.gameObject != contentTransform)
            {
                items.Add(child.gameObject.GetComponent<MixCtrlBar>().mixCtrlBarInfo.Serialize());
            }
        }

        return items;
    }

    public List<MixCtrlBarInfo> GetMixItemInfoFormListUI1(GameObject prefab)
    {
        // Same as GetMixItemInfoFormListUI but reads the sibling named "Content_Anim".
        Transform contentTransform = prefab.transform.parent.Find("Content_Anim");
        var items = new List<MixCtrlBarInfo>();
        for (int i = contentTransform.transform.childCount, j = 0; j < i; j++)
        {
            Transform child = contentTransform.transform.GetChild(j);
            if (child.gameObject != contentTransform)
            {
                items.Add(child.gameObject.GetComponent<MixCtrlBar>().mixCtrlBarInfo.Serialize());
            }
        }

        return items;
    }

    /** 获取当前角色的动作阶段 */
    private string GetRolePhase()
    {
        return "";
    }

    /// <summary>
    /// Rows are hidden at once so rows added in the same frame appear alone. The snapshot list
    /// means rows added after this call are not destroyed.
    /// </summary>
    public void DelayedClearContent(GameObject prefab, float delay = 0.5f)
    {
        var contentParent = prefab.transform.parent.Find("Content");

        List<Transform> objectsToDestroy = new List<Transform>();
        foreach (Transform child in contentParent)
        {
            child.gameObject.SetActive(false);
            objectsToDestroy.Add(child);
        }

        // 启动协程，延时后销毁对象
        StartCoroutine(DestroyAfterDelay(objectsToDestroy, delay));
    }

    IEnumerator DestroyAfterDelay(List<Transform> objs, float delay)
    {
        // Destruction waits for the delay (0.5 seconds by default) and then for the end of that
        // frame.
        yield return new WaitForSeconds(delay);
        yield return new WaitForEndOfFrame();
        Debug.Log(" DelayedClearContent");
        foreach (Transform child in objs)
        {
            // A row destroyed elsewhere during the wait compares equal to null in Unity and is
            // skipped.
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }
    }
    
    /// <summary>
    /// Adds the path to pickedRoles and creates its picked row only on its first pick. The returned
    /// empty action is ignored by the toggle listener.
    /// </summary>
    private UnityEngine.Events.UnityAction OnItemToggleChange(GameObject go, string itemName)
    {
        if(!pickedRoles.Contains(itemName))
        {
            pickedRoles.Add(itemName);
            CreatePickedItemUI(pickedItemTemplate, itemName);
        }
        return () => { };
    }
    private UnityEngine.Events.UnityAction OnClickAPickedItem(GameObject go, string itemName)
    {
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) //按住shift删除角色
        {
            Destroy(go);
            pickedRoles.Remove(itemName);
            roleDict.Remove(itemName);
        }
        else //其他情况是选中角色
        {
            // Selects the role by its first position in pickedRoles and switches to it, which
            // saves the outgoing role first.
            index = pickedRoles.IndexOf(itemName);
            OnSwitchRole();
        }
        return () => { };
    }
}
