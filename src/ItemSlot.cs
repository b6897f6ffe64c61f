/*
 * Implements a UI slot that accepts dragged ItemBase components and, depending on its SlotType,
 * clones itself, copies the dropped item, or merges the item into a container. OnDrop passes the
 * dragged ItemBase to EquipItem, which branches on SlotType: NORMALL adds a new BUTTON entry under
 * SlotContent, TAPAREA and BUTTON copy the data into their own ItemBase, and CONTAINER first
 * checks the item through CanEquip and CanCombineItem. That check records the dropped type and
 * shortInfo strings in EquipedItem's infoDict, and then child icons are spawned and action setup
 * runs. EquipedItem is state shared by all branches, so Start creates it before any drop. Clicks
 * either use the item or delete the slot, and the isDragging flag from OnDrag stops the click that
 * follows a drag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;
using Rect = UnityEngine.Rect;


public class ItemSlot : MonoBehaviour, IDropHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IDragHandler
{
    public Image icon;
    public Image typeIcon;
    public ItemBase EquipedItem;
    private SlotType _SlotType;

    public SlotType SlotType;
    public Transform SlotContent;
    public bool isEquipedable = true;
    /// <summary>
    /// Set by OnDrag and cleared by the next OnPointerClick, which it swallows; if a drag ends
    /// without a click, the next real click is the one ignored.
    /// </summary>
    private bool isDragging = false;

    private void Awake()
    {
        Initialization();
    }
    /// <summary>
    /// icon is the Image on the "Icon" child, or this object's own Image when that child or its
    /// Image is missing; CreateSubIcon calls this again before writing a sprite.
    /// </summary>
    private void Initialization()
    {
        typeIcon = transform.Find("Icon")?.GetComponent<Image>();
        icon = transform.Find("Icon")?.GetComponent<Image>();
        if (icon == null)
        {
            icon = GetComponent<Image>();
        }
    }
    public void ChangeType(SlotType slotType)
    {
        SlotType = slotType;
    }

    /// <summary>
    /// Reuses an ItemBase already on the object before adding a new one, so EquipedItem is non-null
    /// before the CONTAINER path, IsIcoItem and ActivatePassiveItems dereference it.
    /// </summary>
    void Start()
    {
        if (EquipedItem == null)
        {
            EquipedItem = GetComponent<ItemBase>();
        }
        if (EquipedItem == null)
        {
            EquipedItem = gameObject.AddComponent<ItemBase>();
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        Debug.Log("ItemSlot.OnDrop--------:");
        // pointerDrag is the object being dragged; an empty drag or a dragged object with no
        // ItemBase leaves the slot unchanged.
        if (eventData.pointerDrag == null)
        {
            return;
        }
        ItemBase dropedItemBase = eventData.pointerDrag.GetComponent<ItemBase>();
        if (dropedItemBase != null)
        {
            EquipItem(dropedItemBase);
        }
    }

    public void EquipItem(ItemBase dropedItemBase)
    {
        // A slot with isEquipedable off rejects drops of every type, including the COPY shortcut
        // in CanEquip, because this check runs first.
        if (!isEquipedable)
        {
            return;
        }
        Debug.Log("EquipItem--------------");

        if (SlotType == SlotType.NORMALL)
        {
            if (dropedItemBase.ItemInfo.ItemType == ItemType.ICO)
            {
                return;
            }
            // Clones this slot object with all its components into SlotContent; the clone, not
            // this slot, holds the new entry, and ICO items never create one.
            GameObject slot = GameObject.Instantiate(gameObject, SlotContent);
            ItemBase itemBase = slot.GetComponent<ItemBase>();
            if (itemBase == null)
            {
                itemBase = slot.AddComponent<ItemBase>();
            }
            // 复制 图标 和 文本
            itemBase.CopyData(dropedItemBase);
            ItemSlot itemSlot = slot.GetComponent<ItemSlot>();
            if (itemSlot != null)
            {
                // The clone becomes a BUTTON slot, so a later drop on it copies data in place
                // instead of cloning again.
                itemSlot.SlotType = SlotType.BUTTON;
                itemSlot.EquipedItem = itemBase;
            }
            // 删除元素拖动组建，使其不可拖动了
            EditModCtrl EditModCtrl = slot.GetComponent<EditModCtrl>();
            if (EditModCtrl != null)
            {
                Destroy(EditModCtrl);
            }
            // 强制 列表重新布局
            var contain = SlotContent.parent.GetComponent<RectTransform>();
            if (contain != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(contain);
            }
        }
        else if (SlotType == SlotType.TAPAREA)
        {
            ItemBase ItemBase = GetComponent<ItemBase>();
            // COMBINE items are referenced, not copied: EquipedItem then points at the dragged
            // object's own ItemBase, and this slot's ItemBase keeps its old data.
            if (dropedItemBase.ItemInfo.ItemType == ItemType.COMBINE)
            {
                EquipedItem = dropedItemBase;
                return;
            }
            if (!ItemBase)
            {
                ItemBase = gameObject.AddComponent<ItemBase>();
            }
            EquipedItem = ItemBase;
            ItemBase.CopyData(dropedItemBase);
        }
        else if (SlotType == SlotType.BUTTON)
        {
            // An ICO drop only swaps the sprite (see IsIcoItem) and the slot keeps its current
            // item.
            if (IsIcoItem(dropedItemBase)) { return; }
            if (dropedItemBase.ItemInfo.ItemType == ItemType.COMBINE)
            {
                EquipedItem = dropedItemBase;
                return;
            }
            ItemBase ItemBase = GetComponent<ItemBase>();
            if (!ItemBase)
            {
                ItemBase = gameObject.AddComponent<ItemBase>();
            }
            EquipedItem = ItemBase;
            ItemBase.CopyData(dropedItemBase);
        }
        else if (SlotType == SlotType.CONTAINER)
        {
            if (IsIcoItem(dropedItemBase)) { return; }
            // When CanEquip returns true it has already changed state: for COPY it replaced
            // EquipedItem, otherwise it merged the dropped type and shortInfo into EquipedItem's
            // infoDict.
            if (!CanEquip(dropedItemBase)) { return; }
            Debug.Log(string.Format("SlotType == SlotType.CONTAINER dropedItemBase....shortinfo:  {0}", dropedItemBase.ItemInfo.shortInfo?.Count));
            Debug.Log(string.Format("SlotType == SlotType.CONTAINER EquipedItem....infodic:  {0}", EquipedItem?.ItemInfo?.infoDict?.Keys.Count));
            // For COPY, EquipedItem is now the dropped item itself, and each type entry in its
            // infoDict becomes a sub-icon through CreateSubIcon.
            if (dropedItemBase.ItemInfo.ItemType == ItemType.COPY)
            {
                foreach (var item in dropedItemBase.ItemInfo.infoDict)
                {
                    Debug.Log(" //子物品Icon对象 1");
                    CreateSubIcon(item);
                }
            }
            else if (!dropedItemBase.ItemInfo.IsUniqueItemType(dropedItemBase.ItemInfo.ItemType.ToString()))
            {
                if (dropedItemBase.ItemInfo.ItemType == ItemType.EMPTY)
                {
                    return;
                }
                Debug.Log(" //子物品Icon对象 2");

                // Non-unique, non-empty types get one icon cloned from the "Container/smpleItem"
                // template into "Container/IconContent"; unique types get no extra icon here.
                GameObject original = transform.Find("Container/smpleItem").gameObject;
                Transform parent = transform.Find("Container/IconContent");
                GameObject slot = Instantiate(original, parent);
                // The clone takes its active state from the template, so it is turned on
                // explicitly.
                slot.SetActive(true);
                ItemBase itemBase = slot.GetComponent<ItemBase>();
                if (!itemBase)
                {
                    // When the template has no ItemBase, the new icon gets one.
                    itemBase = slot.AddComponent<ItemBase>();
                }
                itemBase.CopyData(dropedItemBase.ItemInfo);
            }

            // 初始配 ACTIONINFO.json、actdir
            EquipedItem.CreateActionInfo();

            // 激活被动物品
            ActivatePassiveItems();
        }

    }
    /// <summary>
    /// Builds an ItemInfo from one infoDict entry, parsing the key as an ItemType name; Enum.Parse
    /// throws on a key that is not one. Unique types restyle this slot's own icon, EMPTY is
    /// skipped, and any other type gets a child icon from the template.
    /// </summary>
    private void CreateSubIcon(KeyValuePair<string, List<string>> item)
    {
        var singleInfo = new ItemInfo
        {
            ItemType = (ItemType)Enum.Parse(typeof(ItemType), item.Key),
            shortInfo = item.Value
        };
        if (singleInfo.IsUniqueItemType(singleInfo.ItemType.ToString()))
        {
            Initialization();
            if (icon != null)
            {
                // The container's own sprite takes priority; the sprite chosen by singleInfo is
                // used only when EquipedItem has none.
                if (EquipedItem.ItemInfo.sprite == null)
                {
                    singleInfo.SetIconSprite(icon);
                }
                else
                {
                    icon.sprite = EquipedItem.ItemInfo.sprite;
                }

                Debug.Log(String.Format("(singleInfo.IsUniqueItemType () gameObject:{0}", this.gameObject));
            }

            return;
        }
        if (singleInfo.ItemType == ItemType.EMPTY)
        {
            return;
        }

        GameObject original = transform.Find("Container/smpleItem").gameObject;
        Transform parent = transform.Find("Container/IconContent");
        GameObject slot = Instantiate(original, parent);
        slot.SetActive(true);

        ItemBase itemBase = slot.GetComponent<ItemBase>();
        if (!itemBase)
        {
            itemBase = slot.AddComponent<ItemBase>();
        }
        itemBase.CopyData(singleInfo);
    }

    //增加激活被动物品
    private void ActivatePassiveItems()
    {
        // 如果没有指令类型 就直接退出
        if (EquipedItem.ItemInfo.infoDict.Count < 2)
        {
            // With fewer than two type entries in infoDict, nothing is activated.
            return;
        }
        // actionInfo is expected to be filled by CreateActionInfo, which runs just before this;
        // without it there is nothing to activate.
        if (EquipedItem.actionInfo == null)
        {
            return;
        }
        // Traced cases: interval exactly -1 removes Draggable and sets the appearance animation;
        // interval 0 or above removes Draggable and adds a timed animation; -2 or below changes
        // nothing.
        if (EquipedItem.actionInfo.interval > -2)
        {
            Draggable Draggable = GetComponent<Draggable>();
            if (Draggable != null)
            {
                Destroy(Draggable);
            }
        }
        if (EquipedItem.actionInfo.interval == -1)
        {
            ActionMgr.Instance.SetAppearnceAnim(EquipedItem.actionInfo.actionID);
        }
        if (EquipedItem.actionInfo.interval > -1)
        {
            ActionMgr.Instance.AddTimedAnim(EquipedItem.actionInfo.actionID);
        }
    }
    /// <summary>
    /// Returns true only for ICO items. As a side effect it puts the dropped sprite on the icon
    /// Image and on EquipedItem's ItemInfo, so callers return without equipping.
    /// </summary>
    private bool IsIcoItem(ItemBase dropedItemBase)
    {
        if (dropedItemBase.ItemInfo.ItemType == ItemType.ICO)
        {
            if (icon != null)
            {
                icon.sprite = dropedItemBase.ItemInfo.sprite;
            }
            Debug.Log(String.Format("IsIcoItem () gameObject:{0}", this.gameObject));

            EquipedItem.ItemInfo.sprite = dropedItemBase.ItemInfo.sprite;
            return true;
        }
        return false;
    }

    /// <summary>
    /// COPY items bypass the isEquipedable check and every merge rule: the dropped item replaces
    /// EquipedItem outright. All other types are decided by CanCombineItem.
    /// </summary>
    public bool CanEquip(ItemBase dropedItemBase)
    {
        // 特殊类型 ，直接返回
        if (dropedItemBase.ItemInfo.ItemType == ItemType.COPY)
        {
            EquipedItem = dropedItemBase;
            return true;
        }

        if (!isEquipedable)
        {
            return false;
        }

        if (dropedItemBase.ItemInfo.ItemType == ItemType.COPY)
        {
            return true;
        }

        // 丢弃元素类型有效性检测
        if (CanCombineItem(dropedItemBase) == false)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns whether the dropped item may join the container and, if so, records it in
    /// EquipedItem's infoDict as type name to shortInfo strings. An empty container or an EMPTY
    /// placeholder simply becomes a copy of the dropped item.
    /// </summary>
    public bool CanCombineItem(ItemBase dropedItemBase)
    {

        // 检测或设置丢弃元素是否有效
        try
        {
            // A null dropedItemBase throws on this access, and the exception is turned into a
            // plain rejection.
            if (dropedItemBase.ItemInfo == null)
            {
                Debug.LogError("Dropped item base or its ItemInfo is null.");
                return false;
            }
        }
        catch (Exception)
        {

            return false;
        }
        if (dropedItemBase.ItemInfo.ItemType == ItemType.EMPTY) { return false; }
        // 容器项未装载物品时
        if (EquipedItem == null)
        {
            // With no item yet, the first accepted drop becomes the container's item as a copy,
            // with no further type rules checked.
            EquipedItem = GetComponent<ItemBase>();
            if (EquipedItem == null)
            {
                EquipedItem = gameObject.AddComponent<ItemBase>();
            }
            EquipedItem?.CopyData(dropedItemBase.ItemInfo);

            return true;
        }

        // 容器项已装载空物品时 
        if (EquipedItem.ItemInfo.ItemType == ItemType.EMPTY)
        {
            EquipedItem?.CopyData(dropedItemBase.ItemInfo);
            return true;
        }

        // 容器项已装载物品时 (without infoDict it holds its own item alone, wrapped as CreateActionInfo does)
        if (EquipedItem.ItemInfo.infoDict == null)
        {
            // A loaded item without infoDict is wrapped as its own entry; for example, type X with
            // shortInfo ["a"] becomes {"X": ["a"]} before the dropped item is merged in.
            EquipedItem.ItemInfo.infoDict = new Dictionary<string, List<string>>
            {
                { EquipedItem.ItemInfo.ItemType.ToString(), EquipedItem.ItemInfo.shortInfo ?? new List<string>() }
            };
        }
        var EquipedItemInfoDic = EquipedItem.ItemInfo.infoDict ?? new Dictionary<string, List<string>>();
        EquipedItem.ItemInfo.infoDict = EquipedItemInfoDic;

        // 获取丢弃物品类型
        string dropedItemType = dropedItemBase.ItemInfo.ItemType.ToString();
        // 获丢弃塾品ItemInfo信息
        ItemInfo dropedItemInfo = dropedItemBase.ItemInfo;

        // 检查唯一类型

        if (dropedItemBase.ItemInfo.IsUniqueItemType(dropedItemType))
        {
            // A unique type is accepted only when neither it nor any of the six command types from
            // GetCommandTypes is already a key.
            if (EquipedItemInfoDic.ContainsKey(dropedItemType))
            {
                return false;
            }
            else
            {
                List<string> CommandTypes = GetCommandTypes();
                foreach (var item in CommandTypes)
                {
                    if (EquipedItemInfoDic.ContainsKey(item))
                    {
                        return false;
                    }
                }
            }

        }

        //判断同类型 -- (背包类型已有 AnimSkin 而丢弃如入的其他 AnimSkin)
        if (dropedItemInfo.IsAnimOrSkin(dropedItemType))
        {
            // Only one anim/skin type may be present: a dropped member of GetSkinOrAnimTypes is
            // rejected if a different member is already a key, and the same type passes.
            List<string> skinType = dropedItemInfo.GetSkinOrAnimTypes();
            foreach (var item in skinType)
            {
                if (EquipedItemInfoDic.ContainsKey(item))
                {
                    if (dropedItemType != item)
                    {
                        return false;
                    }
                }
            }

        }

        // 检查物品列表是否已经包含该类型的第一级
        if (!EquipedItemInfoDic.ContainsKey(dropedItemType))
        {
            EquipedItemInfoDic[dropedItemType] = new List<string>();
        }

        // 检查物品列表是否已经包含当前物品
        if (dropedItemBase.ItemInfo.shortInfo != null)
        {
            // Each string is appended unless it is already present. For example, {"T": ["a"]} plus
            // a T drop with ["b", "a"] adds "b" and then returns false on "a", and "b" stays in
            // the list.
            foreach (var item in dropedItemBase.ItemInfo.shortInfo)
            {

                if (!EquipedItemInfoDic[dropedItemType].Contains(item))
                {
                    EquipedItemInfoDic[dropedItemType].Add(item);
                }
                else
                {
                    return false;
                }
            }
        }


        // A null shortInfo passes after only the empty type key has been added.
        return true;
    }
    /// <summary>
    /// Builds a new list on each call with the six ItemType names that count as commands in the
    /// unique-type check.
    /// </summary>
    private List<string> GetCommandTypes()
    {
        return new List<string>
                {
                    ItemType.IDLE_COMMAND.ToString(),
                    ItemType.TIMER_COMMAND.ToString(),
                    ItemType.START_COMMAND.ToString(),
                    ItemType.END_COMMAND.ToString(),
                    ItemType.INTERACTION_COMMAND.ToString(),
                    ItemType.PASSIVE.ToString()
                };
    }

    // 已经含有 指令类型
    private bool IsContainPassiveType()
    {
        // 如果为空类型
        if (EquipedItem.actionInfo == null)
        {
            return false;
        }
        // 如果为被动或呼吸灯 类型
        if (EquipedItem.actionInfo.interval > -3)
        {
            // Any interval above -3 counts, so -2 returns true here, while ActivatePassiveItems
            // ignores -2.
            return true;
        }

        return false;
    }

    // 鼠标左右按键事件
    public void OnPointerClick(PointerEventData eventData)
    {
        if (isDragging)
        {
            isDragging = false;
            Debug.Log("Ignoring up event because the object is being dragged.");
            return;
        }

        // The left and right checks are separate ifs; each click matches at most one button.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // 容器物品触发 ， 选择按钮触发，ACTIONINFO
            if (EquipedItem != null)
            {
                // Passes the slot's type along, so the same item can respond differently in a
                // container, a button or a tap area.
                EquipedItem.UseItem(SlotType);
            }
        }
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // 鼠标右键删除当前item (in edit mode only)
            if (ModelShow.Instance && ModelShow.Instance.isEdit && (SlotType == SlotType.BUTTON || SlotType == SlotType.CONTAINER || SlotType == SlotType.NORMALL))
            {
                // Deletion needs edit mode and one of three slot types, so TAPAREA slots cannot be
                // removed this way; the action dictionary is updated before the object is
                // destroyed.
                ActionMgr.Instance.UpdataActionDict(EquipedItem.actionInfo, true);
                Destroy(this.gameObject);
            }
        }
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (SlotType == SlotType.TAPAREA)
        {
            // Hovering a TAPAREA shows the interactive cursor with its hotspot at (8, 8) and
            // restores the default on exit, unless ActionMgr has resetMouse set.
            if (!ActionMgr.Instance.resetMouse)
            {
                Cursor.SetCursor(UIMgr.Instance.interactiveMouse, new Vector2(8, 8), CursorMode.Auto); // 设置自定义鼠标样式              
            }
        }

    }
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (SlotType == SlotType.TAPAREA)
        {
            if (!ActionMgr.Instance.resetMouse)
            {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto); // 恢复默认鼠标样式           
            }
        }
    }
    public void OnDrag(PointerEventData eventData)
    {
        isDragging = true; // 设置正在拖动的标志
    }
    private void OnDestroy()
    {

    }
}
