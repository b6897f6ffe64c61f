/*
 * Shows an item's title and icon and turns its ItemInfo into an ActionInfo registered with
 * ActionMgr under actionID. Initialization fills missing references, Init draws the item, and
 * CreateActionInfo builds the action either from one list through MakeSingleAnimInfo or by merging
 * one ActionInfo per infoDict entry. UseItem handles clicks: models and skins go to the Spine
 * control, while an interaction action is armed by a button press and started by a later tap-area
 * press with the same actionID. UsePassiveItem hands the action to ActionMgr as an appearance or
 * timed animation, chosen by its interval.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Resources;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;



[Serializable]
public class ItemBase : MonoBehaviour{




    public Image icon;
    public Text title;
    public ItemInfo ItemInfo;
    public ActionInfo actionInfo;
    public Image smpleItemPrefab;

    /// <summary>
    /// Key of the action in ActionMgr; CreateActionInfo writes it into ItemInfo.id, where CopyData
    /// and restored items read it back.
    /// </summary>
    public string actionID;

    void Awake()
    {
        // Runs on creation, so references are filled even when CopyData calls Init before Start.
        Initialization();

    }



    /// <summary>
    /// Fills only missing references: icon from a child named Icon, else this object's own Image;
    /// title from a child named Title; a blank ItemInfo if none. Calling it again changes nothing
    /// already set.
    /// </summary>
    private void Initialization()
    {
        if (icon == null) 
        {
            icon = transform.Find("Icon")?.GetComponent<Image>();
        }
        if (icon == null)
        {
            icon = GetComponent<Image>();
        }
        if (ItemInfo == null)
        {
            ItemInfo = new ItemInfo();
        }

        if (title == null)
        {
            title = transform.Find("Title")?.GetComponent<Text>();
        }
    }



    public void CopyData(ItemInfo info)
    {


        // Assigns the given object itself, so both holders share one ItemInfo; nothing is redrawn
        // until Init runs.
        ItemInfo= info;
    }


    public void CopyData(ItemBase ItemBase)
    {


        // Shares the source's ItemInfo and ActionInfo objects and takes its id as actionID, so
        // both items point at one ActionMgr entry; an empty id keeps this item's own actionID.
        ItemInfo = ItemBase.ItemInfo;
        actionInfo = ItemBase.actionInfo;
        if (!string.IsNullOrEmpty(ItemInfo.id))
        {
            actionID = ItemInfo.id;
        }

        Init();
    }

    // Start is called once at the beginning
    void Start() {

        // Init also runs here, so an item set up by CopyData is drawn a second time with the same
        // data.
        Init();
    }


    public void Init()

    {
        Initialization();
        Debug.Log("InitData" + ItemInfo.name);
        // A missing or empty name keeps whatever text the Title already shows.
        if (title && !string.IsNullOrEmpty(ItemInfo.name))
        {
            
            title.text = ItemInfo.name;
        }

        if (icon == null)
            return;
        // ICO items show their own stored sprite; every other type gets its type's icon and tint
        // from SetIconSprite.
        if (ItemInfo.ItemType == ItemType.ICO)
        {
            icon.sprite = ItemInfo.sprite;
        }
        else
        {
        icon.gameObject.SetActive(true);
            ItemInfo.SetIconSprite(icon);
            ItemSlot itemSlot =GetComponent<ItemSlot>();
            // Button slots are drawn white, replacing the tint SetIconSprite just set.
            if (itemSlot && itemSlot.SlotType == SlotType.BUTTON)
            {
                icon.color = Color.white;
            }
            // Stores the chosen icon so Serialize saves its name and UseItem can use its texture
            // as the cursor.
            ItemInfo.sprite = icon.sprite;


        }
    }




    /// <summary>
    /// Reads a JSON object of strings and returns the key the dictionary enumerates first with its
    /// value; for {"ANIM":"run"} that is "ANIM" and "run". Empty or null JSON leaves both outputs
    /// as empty strings.
    /// </summary>
    static void FromDictionary(string stateJson, out string typeName, out string itemName)
    {
        // 将 JSON 字符串反序列化为 Dictionary
        Dictionary<string, string> stateDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(stateJson);

        typeName = ""; // 初始值可设置为空或默认值
        itemName = "";     // 同上

        if (stateDict != null && stateDict.Count > 0)
        {
            // 假设字典中只有一个条目，直接访问第一个项
            foreach (var key in stateDict.Keys)
            {
                typeName = key;
                break; // 仅取第一个
            }

            // 检查 key 是否存在并进行赋值
            if (typeName != null)
            {
                itemName =  stateDict[typeName];
            }

        }

   
    }

    public void UseItem(SlotType slotType = SlotType.NORMALL)
    {
        // Empty items only play a sound.
        if ( ItemInfo.ItemType == ItemType.EMPTY)
        {
            AudioManager.Instance.PlaySE("se/a 9");
            return;
        };
        if (ItemInfo.ItemType == ItemType.MODEL)
        {
            // No model path (shortInfo null or empty): nothing to load.
            if ((ItemInfo.shortInfo?.Count ?? 0) <1)
                return;
            ModelShow.Instance.CreateRoleShowInfo(false);
            MonoSingleton<SpineCreateControl>.Instance.LoadSpine(ItemInfo.shortInfo[0]);
            return;
        }
        if (ItemInfo.ItemType == ItemType.SKIN)
        {
            if ((ItemInfo.shortInfo?.Count ?? 0) < 1)
                return;
            MonoSingleton<SpineCreateControl>.Instance.SelectSkin(ItemInfo.shortInfo[0]);
            return;
        }

        // The action is rebuilt when none is held, when ActionMgr no longer knows actionID, or
        // when its type is empty. CreateActionInfo can leave actionInfo null for a lone command
        // item, which the null-conditional checks below tolerate.
        if (actionInfo==null|| !ActionMgr.Instance.IsExistsInTheDict(actionID) || actionInfo?.type == "" ) { CreateActionInfo(); }

        // Interval -2 is what MakeSingleAnimInfo gives INTERACTION_COMMAND. A button press does
        // not start such an action: the cursor becomes the item's sprite with hotspot (8, 8), and
        // the action becomes ActionMgr's current interaction, marked interactive.
        if (slotType == SlotType.BUTTON && actionInfo?.interval == -2) {
            Cursor.SetCursor(ItemInfo.sprite.texture, new Vector2(8, 8), CursorMode.ForceSoftware);
            ActionMgr.Instance.resetMouse= true;

            actionInfo.canInteractive = true;
            ActionMgr.Instance.curInteration = actionInfo;

            Debug.Log("if (slotType == SlotType.BUTTON && actionInfo?.interval == -2))");
            return;
        }

        else if (slotType == SlotType.TAPAREA)
        {

            // On an interaction item a tap starts the action only when ActionMgr's current
            // interaction has this actionID and is still interactive; any other tap does nothing.
            if (ItemInfo.infoDict.ContainsKey(ItemType.INTERACTION_COMMAND.ToString()))
            {
                if (ActionMgr.Instance.curInteration != null && ActionMgr.Instance.curInteration.actionID == actionID &&
                    ActionMgr.Instance.curInteration.canInteractive)
                {
                    Debug.Log("if (actionInfo.canInteractive))");

                    ActionMgr.Instance.StartAction(actionID);
                }
                return;
            }
        }



        // Every other case starts the action directly.
        ActionMgr.Instance.StartAction(actionID);

    }



    public void UsePassiveItem()
    {
        if(actionInfo == null) 
        {
            CreateActionInfo();
            // A lone command builds no action: there is nothing to start.
            if (actionInfo == null) return;
        }

        Debug.Log("  CreateAnimInfo();   " + actionInfo.type);
        // Interval -1 (START_COMMAND) becomes an appearance animation and any interval of zero or
        // more becomes a timed one; -2 (interaction) matches neither branch, so nothing is sent.
        if (actionInfo.interval == -1)
        {
            ActionMgr.Instance.SetAppearnceAnim(actionInfo.actionID);
        }

        if (actionInfo.interval > -1)
        {
            ActionMgr.Instance.AddTimedAnim(actionInfo.actionID);
        }
        return;
    }









    /// <summary>
    /// Fills actionInfo from one item's type and list. It returns false only when the current Spine
    /// control rejects the list for a skin or animation type; types without a case keep just prior
    /// 2.
    /// </summary>
    private bool MakeSingleAnimInfo(ItemInfo itemInfo, ActionInfo actionInfo)

    {
        List<string> shortInfos = new List<string>();
        // With entries in infoDict the list is the last one enumerated, the only one on the
        // single-entry path; the temporary items CreateActionInfo builds have no infoDict and use
        // shortInfo.
        if (itemInfo.infoDict?.Count > 0)
        {
            foreach (var item in itemInfo.infoDict)
            {
                shortInfos = item.Value;
            }
        }
        else
        {
            shortInfos = itemInfo.shortInfo;
        }
 

        actionInfo.prior = 2;  //默认优先级为2
        switch (itemInfo.ItemType)
        {
            case ItemType.SKIN:
            case ItemType.ANIM:
                //当都不能被执行时，取消这个执行
                if (!MonoSingleton<SpineCreateControl>.Instance.curControl.IsEffective(shortInfos, itemInfo.ItemType.ToString()))
                {
                    return false;
                }
                actionInfo.type = itemInfo.ItemType.ToString();
                actionInfo.nameList = shortInfos;
                break;

            case ItemType.MIXSKIN:
                // Mixed skins and animations are checked as plain SKIN or ANIM names but keep
                // their own MIX type.
                if (!MonoSingleton<SpineCreateControl>.Instance.curControl.IsEffective(shortInfos, ItemType.SKIN.ToString()))
                {
                    return false;
                }
                actionInfo.type = itemInfo.ItemType.ToString();
                actionInfo.nameList = shortInfos;

                break;

            case ItemType.MIXANIM:
                if (!MonoSingleton<SpineCreateControl>.Instance.curControl.IsEffective(shortInfos, ItemType.ANIM.ToString()))
                {
                    return false;
                }
                actionInfo.type = itemInfo.ItemType.ToString();
                actionInfo.nameList = shortInfos;
                break;

            case ItemType.BGM:
                actionInfo.type = itemInfo.ItemType.ToString();
                actionInfo.bgms = shortInfos;
                break;
            case ItemType.SE:
                actionInfo.type = itemInfo.ItemType.ToString();
                actionInfo.ses = shortInfos;
                break;
            case ItemType.VOICE:
                actionInfo.type = itemInfo.ItemType.ToString();
                actionInfo.voices = shortInfos;
                break;
            case ItemType.DIALOGUE:
                actionInfo.type = itemInfo.ItemType.ToString();
                actionInfo.dialogues = shortInfos;
                break;
            case ItemType.IDLE_COMMAND:

                actionInfo.type = itemInfo.ItemType.ToString();


                float fvalue;
                // Example: list ["5"] gives interval 5; text that does not parse leaves the
                // interval ActionInfo already had.
                if (float.TryParse(shortInfos[0], out fvalue))
                { actionInfo.interval = fvalue; }
                actionInfo.prior = 0;
                break;
            case ItemType.TIMER_COMMAND:

                actionInfo.type = itemInfo.ItemType.ToString();

                float tvalue;
                if (float.TryParse(shortInfos[0], out tvalue))
                { actionInfo.interval = tvalue; }
                actionInfo.prior = 1;
                break;
            case ItemType.START_COMMAND:

                actionInfo.type = itemInfo.ItemType.ToString();
                // The fixed intervals -1 here and -2 for interactions are the markers UseItem and
                // UsePassiveItem test.
                actionInfo.interval = -1;
                actionInfo.prior = 3;
                break;
            case ItemType.INTERACTION_COMMAND:

                actionInfo.type = itemInfo.ItemType.ToString();
                actionInfo.interval = -2;
                break;


        }
        return true;
    }


    public void CreateActionInfo()
    {
        // An actionID already set is kept; otherwise a saved id or a fresh one from ActionMgr is
        // used.
        if (string.IsNullOrEmpty(actionID))
        {
            // A restored item keeps its saved id, which its restored slot buttons and tap areas use.
            actionID = string.IsNullOrEmpty(ItemInfo.id) ? ActionMgr.Instance.GenerateUniqueID() : ItemInfo.id;
        }

        // 初始化 itemInfo.infoDict
        if (ItemInfo.infoDict == null)
        {
            // Seeds infoDict with one entry keyed by the item's own type name, so a plain item
            // takes the single-entry path below.
            ItemInfo.infoDict = new Dictionary<string, List<string>>
        {
            { ItemInfo.ItemType.ToString(), ItemInfo.shortInfo ?? new List<string>() }
        };
            
        }
        // A command or passive item with at most one entry builds nothing and leaves actionInfo as
        // it was.
        if (ItemInfo.infoDict.Count < 2 && ItemInfo.IsUniqueItemType())
        {
            Debug.Log("Skipping unique item type.");
            return;
        }

        ActionInfo data = new ActionInfo();

        // One entry goes straight through MakeSingleAnimInfo; COPY items and items with several
        // entries merge one ActionInfo per entry.
        if (ItemInfo.infoDict.Count < 2&& ItemInfo.ItemType !=ItemType.COPY)
        {
            data=MakeSingleAnimInfo(ItemInfo); 
        }
        else
        {
            foreach (var entry in ItemInfo.infoDict)
            {
                ItemInfo info = new ItemInfo 
                { 
                    ItemType = (ItemType)Enum.Parse(typeof(ItemType), entry.Key),
                    shortInfo = entry.Value
                };

                // NORMAL entries add no action; the title they set is replaced by the type name at
                // the end unless the method returns first.
                if (info.ItemType == ItemType.NORMAL)
                {
                    if (title != null)
                    {
                        title.text = actionID;
                    }
                }
                else
                {
                    var tempActionInfo = MakeSingleAnimInfo(info);
                    // A rejected entry ends the build and destroys this item.
                    if (tempActionInfo == null)
                    {
                        Debug.LogError("Failed to create single anim info.");
                        Destroy(gameObject);
                        return;
                    }
                    data.Combine(tempActionInfo);
                    // Example: an entry with two names appends "_2" and one with a single name
                    // appends "_1", which the Replace below strips.
                    data.type = data.type + "_" + entry.Value.Count;
                }
            }

        }


        // Null here means the single entry was rejected; the id is removed from ActionMgr and the
        // item destroyed.
        if (data == null)
        {
            Debug.LogError("Failed to create action info.");
            ActionMgr.Instance.DelActionDictItem(actionID);
            Destroy(gameObject); // 组合窗口创建失败
            return; 
        }

        data.type = data.type.Replace("_1","");
        data.actionID = actionID;
        // Priority comes from the whole dict and overrides what MakeSingleAnimInfo set, so an item
        // holding both IDLE_COMMAND and TIMER_COMMAND gets 0.
        data.prior = GetPriorityFromInfoDict(ItemInfo.infoDict);
        actionInfo = data;
        // Storing the id lets copies and saved items reach the same ActionMgr entry; the type
        // string becomes the displayed name.
        ItemInfo.id = actionID;
        ItemInfo.name = data.type;
        if (!title)
        {
            title = transform.Find("Title")?.GetComponent<Text>();
        }
        if (title)
        {
            title.text = ItemInfo.name;
        }


        // Hands the finished action to ActionMgr under actionID.
        ActionMgr.Instance.UpdataActionDict(data);
    }




    /// <summary>
    /// Returns the filled ActionInfo, or null when the two-argument overload rejects the item.
    /// </summary>
    private ActionInfo MakeSingleAnimInfo(ItemInfo itemInfo)
    {
        ActionInfo actionInfo = new ActionInfo();
        if (MakeSingleAnimInfo(itemInfo, actionInfo))
        {
            return actionInfo;

        }
        else return null;
    }



    /// <summary>
    /// Keys are tested in a fixed order, so IDLE_COMMAND wins over TIMER_COMMAND, which wins over
    /// START_COMMAND; a dict with none of them gives 2.
    /// </summary>
    private int GetPriorityFromInfoDict(Dictionary<string, List<string>> infoDict)
    {
        if (infoDict.ContainsKey(ItemType.IDLE_COMMAND.ToString()))
        {
            return 0; // 优先级最高
        }
        else if (infoDict.ContainsKey(ItemType.TIMER_COMMAND.ToString()))
        {
            return 1; // 次高优先级
        }
        else if (infoDict.ContainsKey(ItemType.START_COMMAND.ToString()))
        {
            return 3; // 最低优先级
        }
        return 2;
    }
}
