/*
 * Builds the editor's scrolling UI lists. Menu buttons fill a list with skin, animation,
 * mixed-skin, mixed-animation or icon entries from the current Spine controller, and signal
 * buttons add one copy of a signal prefab. Each entry is a clone of a prefab placed under a
 * sibling named "Content"; if that is missing it is rebuilt from "Content-Backup". CopyItem and
 * both list builders make sure the clone has ItemBase and ItemSlot, activate it, and then call
 * EquipItem. Start wires every listener, and the slider writes the timer interval into
 * timeAction's item info.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ActionMaker : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so any later ActionMaker overwrites it, and code that reads it before
    /// Awake runs sees null.
    /// </summary>
    public static ActionMaker Instance;
    public Button Clear; //清空列表
    public Button AddSkin; //增加皮肤 Add Skins
    public Button AddAnim; //增加动作 Add Actions
    public Button AddMixedSkin; //增加混合皮肤
    public Button AddMixedAnim; //增加混合动作
    public Button AddIcon; //增加标识
    [Header("timer")]
    public Slider intervalSlider; //创建定时器显示滑动条
    public Text intervalText; //定时器间隔text
    public ItemBase timeAction; //定时器脚本
    [Header("prefab")]
    public GameObject ActionPrefab; //动作预制体
    public GameObject idlePrefab; //idle信号预制体
    public GameObject timerPrefab; //Timer信号预制体
    public GameObject startPrefab; //Start信号预制体
    public GameObject interactivePrefab; //Interactive信号预制体
    public GameObject actionPrefab; //Action信号预制体
    public GameObject itemPrefab; //皮肤或动作预制体
    public GameObject iconPrefab; //标识预制体
    public Button idleBtn;
    public Button timerBtn;
    public Button startBtn;
    public Button interactiveBtn;
    public Button actionBtn;


    private void Awake()
    {
        Instance = this;
        // Unity keeps this object across scene loads, which also keeps the listeners that Start
        // attached.
        DontDestroyOnLoad(gameObject);
    }
    // Start is called before the first frame update
    void Start()
    {
        // 为滑动条的值改变设置监听器
        intervalSlider.onValueChanged.AddListener(delegate (float v)
        {
            // 当滑动条的值改变时调用此函数
            intervalText.text = "interval time:" + string.Format("{0}s", v);
            // The value replaces shortInfo with a new one-element list. For example, a slider
            // value of 2.5 gives ["2.5"] and the label "interval time:2.5s".
            timeAction.ItemInfo.shortInfo = new() { v.ToString() };
        });
        #region 菜单按钮动作绑定
        // idlePrefab is passed only so CreateUIList can find its Content container; with clear set
        // to true the null name list is never read. ActionMgr is re-initialised after the children
        // are scheduled for destruction.
        Clear.onClick.AddListener(() =>
        {
            //清空列表
            CreateUIList(idlePrefab, null, ItemType.EMPTY, true);
            ActionMgr.Instance.Init();
        });
        AddSkin.onClick.AddListener(() =>
        {
            //增加皮肤
            if (SpineCreateControl.Instance.curControl == null)
            {
                // With no controller loaded, the click does nothing and the panel stays as it was.
                return;
            }
            // skins 为模型皮肤名的list, 可通过创建Text 并关联到这个list，显示皮肤名
            itemPrefab.transform.parent.Find("Content").parent.gameObject.SetActive(true);
            CreateUIList(itemPrefab, SpineCreateControl.Instance.curControl.skins2, ItemType.SKIN);
        });
        AddAnim.onClick.AddListener(() =>
        {
            //增加动作
            if (SpineCreateControl.Instance.curControl == null)
            {
                return;
            }
            itemPrefab.transform.parent.Find("Content").parent.gameObject.SetActive(true);
            //anims 为模型动作名的list。使用方法同skins
            CreateUIList(itemPrefab, SpineCreateControl.Instance.curControl.anims2, ItemType.ANIM);
        });
        AddMixedSkin.onClick.AddListener(() =>
        {
            //增加混合皮肤
            if (SpineCreateControl.Instance.curControl == null)
            {
                return;
            }
            itemPrefab.transform.parent.Find("Content").parent.gameObject.SetActive(true);
            // A null dictionary leaves the panel shown but adds no entries.
            if (SpineCreateControl.Instance.curControl.selectedMixSkinDict != null)
            {
                // Each key of selectedMixSkinDict is itself a list of skin names, so the keys form
                // the List<List<string>> that CreateUIList2 expects.
                CreateUIList2(itemPrefab, SpineCreateControl.Instance.curControl.selectedMixSkinDict.Keys.ToList(), ItemType.MIXSKIN);
            }
        });
        AddMixedAnim.onClick.AddListener(() =>
        {
            //增加混合动作
            if (SpineCreateControl.Instance.curControl == null)
            {
                return;
            }
            itemPrefab.transform.parent.Find("Content").parent.gameObject.SetActive(true);
            if (SpineCreateControl.Instance.curControl.mixedAnims != null)
            {
                CreateUIList2(itemPrefab, SpineCreateControl.Instance.curControl.mixedAnims.ToList(), ItemType.MIXANIM);
            }
        });
        AddIcon.onClick.AddListener(() =>
        {
            // This list does not check for a loaded controller or compare names, so every click
            // appends the whole icon set again.
            var parent = iconPrefab.transform.parent.Find("Content");
            parent.parent.gameObject.SetActive(true);
            var icons = FileScannerCtrl.Instance.LoadIconsFromResources();
            if (icons is null || icons.Count < 1) return;
            foreach (Sprite icon in icons)
            {
                //增加标识
                var itemIcon = Instantiate(iconPrefab, parent);
                itemIcon.SetActive(true);
                var item = itemIcon.GetComponent<ItemBase>();
                item.ItemInfo.sprite = icon;
                item.ItemInfo.ItemType = ItemType.ICO;
                // The icon prefab must carry a FloatUtil, because GetComponent returns null
                // otherwise and this line throws.
                itemIcon.GetComponent<FloatUtil>().information = icon.name;

            }
        });
        #endregion
        #region 信号按钮动作绑定
        idleBtn.onClick.AddListener(() =>
        {
            //idle信号
            CopyItem(idlePrefab);
        });
        // The button works in two steps. The first click only shows the slider, and the next
        // click, while the slider is visible, creates the timer signal and hides the slider, so
        // the interval is picked before the signal exists.
        timerBtn.onClick.AddListener(() =>
        {
            //Timer信号
            if (intervalSlider.gameObject.activeSelf)
            {
                CopyItem(timerPrefab);
                //创建Timer信号后隐藏滑动条
                intervalSlider.gameObject.SetActive(false);
            }
            else
            {
                intervalSlider.gameObject.SetActive(true);
            }
        });
        startBtn.onClick.AddListener(() =>
        {
            //Start信号
            CopyItem(startPrefab);
        });
        interactiveBtn.onClick.AddListener(() =>
        {
            //Interactive信号
            CopyItem(interactivePrefab);
        });
        actionBtn.onClick.AddListener(() =>
        {
            //action信号
            CopyItem(actionPrefab);
        });
        #endregion
    }

    public void OnClickAddSkin()
    {

    }
    /// <summary>
    /// 添加默认的信号
    /// </summary>
    /// <param name="b"></param>
    public void AddTheInitialCommand(bool b = true)
    {
        // Adds one of each of the five signals, in this order, through CopyItem.
        CopyItem(idlePrefab);
        CopyItem(timerPrefab);
        CopyItem(startPrefab);
        CopyItem(interactivePrefab);
        CopyItem(actionPrefab);
    }

    #region 路径关联
    /// <summary>
    /// 路径关联
    /// </summary>
    /// <param name="prefab"></param>
    public void CopyItem(GameObject prefab)
    {
        // 查找名为 "Content" 的子对象
        var parent = prefab.transform.parent.Find("Content");

        // 如果没有找到，可以进行进一步操作（如报错、创建新对象等）
        if (parent == null)
        {
            // The fallback container is searched for under the same parent as the prefab.
            parent = prefab.transform.parent.Find("Content-Backup");

            if (parent == null)
            {
                Debug.LogError("Content or Content-Backup not found.");
                return;
            }

            // 如果找到 "Content-Backup"，将其复制一份，并将新的复制出来的对象命名为 "Content"
            parent = Instantiate(parent.gameObject, parent.parent).transform;
            parent.gameObject.SetActive(true);
            parent.name = "Content";
        }

        // The clone inherits the prefab's active state. ItemBase and ItemSlot are added only when
        // the prefab lacks them, and the object is activated before EquipItem runs.
        GameObject obj = Instantiate(prefab, parent);
        var item = obj.GetComponent<ItemBase>();
        if (item == null)
        {
            item = obj.AddComponent<ItemBase>();
        }
        ItemSlot itemSlot = obj.GetComponent<ItemSlot>();
        if (itemSlot == null)
        {
            itemSlot = obj.AddComponent<ItemSlot>();
        }

        obj.SetActive(true);
        itemSlot.EquipItem(item);
    }
    /// <summary>
    /// 清空列表或添加多个
    /// </summary>
    /// <param name="itemNames"></param>
    /// <param name="clear"></param>
    public void CreateUIList(GameObject prefab, List<string> itemNames, ItemType typeName, bool clear = false)
    {
        // 获取父对象下的所有子对象名称
        List<string> GetUIItemNames(Transform parent)
        {
            List<string> names = new();
            for (int i = 0; i < parent.childCount; i++)
            {
                names.Add(parent.GetChild(i).name);
            }
            return names;
        }
        // 查找名为 "Content" 的子对象
        var parent = prefab.transform.parent.Find("Content");

        // 如果没有找到，可以进行进一步操作（如报错、创建新对象等）
        if (parent == null)
        {
            parent = prefab.transform.parent.Find("Content-Backup");

            if (parent == null)
            {
                Debug.LogError("Content or Content-Backup not found.");
                return;
            }

            // 如果找到 "Content-Backup"，将其复制一份，并将新的复制出来的对象命名为 "Content"
            parent = Instantiate(parent.gameObject, parent.parent).transform;
            parent.gameObject.SetActive(true);
            parent.name = "Content";
        }

        // All children are scheduled for destruction and the method returns without adding
        // entries. Unity performs Destroy at the end of the frame, so the children still count
        // until then.
        if (clear)
        {
            foreach (Transform child in parent)
            {
                Destroy(child.gameObject);
            }
            return;
        }

        // When clear is false, itemNames must not be null; an empty list adds nothing.
        if (itemNames.Count < 1) return;

        // The existing names are read once, before the loop. Because this list is not updated as
        // entries are added, a name repeated inside itemNames (["walk","walk"]) produces two
        // entries named "walk_ANIM".
        List<string> uiItemNames = GetUIItemNames(parent);

        foreach (string name in itemNames)
        {
            // 创建一个新的列表项
            var itemName = name + "_" + typeName.ToString();
            // 检查是否已经存在 (entries are named as below, without folder and extension)
            if (!uiItemNames.Contains(Path.GetFileNameWithoutExtension(itemName)))
            {
                GameObject obj = Instantiate(prefab, parent);

                var item = obj.GetComponent<ItemBase>();
                if (item == null)
                {
                    item = obj.AddComponent<ItemBase>();
                }
                // A fresh ItemInfo replaces whatever the prefab carried and keeps the raw name,
                // including any folder part, as its single shortInfo entry.
                item.ItemInfo = new ItemInfo { ItemType = typeName, shortInfo = new List<string> { name } };
                ItemSlot itemSlot = obj.GetComponent<ItemSlot>();

                if (itemSlot == null)
                {
                    itemSlot = obj.AddComponent<ItemSlot>();
                }

                obj.SetActive(true);
                obj.name = Path.GetFileNameWithoutExtension(itemName);
                // Takes the first Text found under the new entry, so the prefab needs one.
                obj.GetComponentInChildren<Text>().text = Path.GetFileNameWithoutExtension(name);
                itemSlot.EquipItem(item);

            }



        }

    }
    //创建混合动作
    public void CreateUIList2(GameObject prefab, List<List<string>> itemNames, ItemType typeName, bool clear = false)
    {
        // 获取父对象下的所有子对象名称
        List<string> GetUIItemNames(Transform parent)
        {
            List<string> names = new();
            for (int i = 0; i < parent.childCount; i++)
            {
                names.Add(parent.GetChild(i).name);
            }
            return names;
        }
        // 查找名为 "Content" 的子对象
        var parent = prefab.transform.parent.Find("Content");

        // 如果没有找到，可以进行进一步操作（如报错、创建新对象等）
        if (parent == null)
        {
            parent = prefab.transform.parent.Find("Content-Backup");

            if (parent == null)
            {
                Debug.LogError("Content or Content-Backup not found.");
                return;
            }

            // 如果找到 "Content-Backup"，将其复制一份，并将新的复制出来的对象命名为 "Content"
            parent = Instantiate(parent.gameObject, parent.parent).transform;
            parent.gameObject.SetActive(true);
            parent.name = "Content";
        }

        if (clear)
        {
            foreach (Transform child in parent)
            {
                Destroy(child.gameObject);
            }
            return;
        }

        if (itemNames.Count < 1) return;

        List<string> uiItemNames = GetUIItemNames(parent);

        foreach (List<string> lstnames in itemNames)
        {
            // Empty inner lists are skipped, so they never create an unnamed entry.
            if (lstnames.Count < 1) continue;
            var showName = "";
            foreach (string lstname in lstnames)
            {
                // The names are joined with a trailing space. For example, ["idle","walk"] gives
                // the label "idle walk " and the object name "idle walk _MIXANIM", compared
                // exactly with no path trimming.
                showName += lstname + " ";
            }
            // 创建一个新的列表项
            var itemName = showName + "_" + typeName.ToString();
            // 检查是否已经存在
            if (!uiItemNames.Contains(itemName))
            {
                GameObject obj = Instantiate(prefab, parent);

                var item = obj.GetComponent<ItemBase>();
                if (item == null)
                {
                    item = obj.AddComponent<ItemBase>();
                }
                // shortInfo points to the same list object as the source collection, so a later
                // change to either list is seen by both.
                item.ItemInfo = new ItemInfo { ItemType = typeName, shortInfo = lstnames };
                ItemSlot itemSlot = obj.GetComponent<ItemSlot>();

                if (itemSlot == null)
                {
                    itemSlot = obj.AddComponent<ItemSlot>();
                }

                obj.SetActive(true);
                obj.name = itemName;
                obj.GetComponentInChildren<Text>().text = showName;
                itemSlot.EquipItem(item);

            }
        }

    }
    #endregion

    /// <summary>
    /// 创建条目字典
    /// </summary>
    /// <param name="typeName"></param>
    /// <param name="itemName"></param>
    /// <returns></returns>
    private string CreateStateDictionary(string typeName, string itemName)
    {
        // Wraps one pair as a single-entry JSON object. For example, ("ANIM","run") gives
        // {"ANIM":"run"}.
        Dictionary<string, string> stateDict = new Dictionary<string, string>();
        stateDict.Add(typeName, itemName);

        return JsonConvert.SerializeObject(stateDict);
    }
    private static void FromDictionary(string stateJson, out string typeName, out string itemName)
    {
        // Reads back the format written by CreateStateDictionary. A JSON null or an empty object
        // leaves both outputs as empty strings.
        Dictionary<string, string> stateDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(stateJson);
        typeName = "";
        itemName = "";
        if (stateDict != null && stateDict.Count > 0)
        {
            foreach (var item in stateDict.Keys)
            {
                // Only the first key is taken, so for a multi-entry object, any entries after the
                // first are ignored.
                typeName = item;
                break;
            }
            if (typeName != null)
            {
                itemName = stateDict[typeName];
            }
        }
    }

}
