/*
 * Keeps a clickable UI list in step with ModelManager's controller dictionary. Start subscribes to
 * its change event, so each add clones the prefab as a row and each remove destroys the matching
 * row. Rows live under a sibling of the prefab named Content and are matched by object name, which
 * holds the full item string. A click highlights one row, stores it as the selection, and fires
 * onSelectItem, which forwards the string to ModelManager.OnSelectModel. OnSetLeadingRole then
 * uses that stored selection, so a selection has to come first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ListController : MonoBehaviour
{
    public GameObject prefab;
    /// <summary>
    /// Holds the full item strings of the rows in creation order. Start resets it to empty, so rows
    /// are tracked only once Start has run. A duplicate string gets its own row and its own entry,
    /// and a removal takes away one of each.
    /// </summary>
    public List<string> targetList;
    /// <summary>
    /// Fired with the full item string after a row is highlighted. Start adds a listener that
    /// forwards the string to ModelManager.OnSelectModel, next to any listeners set in the
    /// Inspector.
    /// </summary>
    public UnityEvent<string> onSelectItem;
    public GameObject selectedItemGo;
    public string selectedItemName;
    void Start()
    {
        targetList = new List<string>();
        // From here on, each add to or removal from ModelManager's controller dictionary arrives
        // as OnControllerDictChanged; changes made before this subscription produce no rows.
        ModelManager.Instance.onControllerDictChanged += OnControllerDictChanged;
        onSelectItem.AddListener((string id) =>
        {
            ModelManager.Instance.OnSelectModel(id);
        });
    }

    void OnControllerDictChanged(string message, bool isAdd)
    {
        if (isAdd)
        {
            CreateListItemUI(prefab, message);
        }
        else
        {
            RemoveListItemUI(message);
        }
    }

    void CreateListItemUI(GameObject prefab, string item, Action<int> callback = null, bool isCreateThumbnail = false)
    {
        // Rows go into a sibling of the template named Content, not into the template's own
        // parent. The template itself is only cloned and never moved.
        Transform parent = prefab.transform.parent.Find("Content");
        var slotObj = Instantiate(prefab, parent);
        // SetActive(true) shows the clone even when the template is inactive.
        slotObj.SetActive(true);
        // The label drops the folder and extension, so "models/hero.json" shows "hero". The object
        // name keeps the full string so that FindListItem and RemoveListItemUI can match it.
        slotObj.GetComponentInChildren<Text>().text = Path.GetFileNameWithoutExtension(item);
        slotObj.name = item;
        targetList.Add(item);
        if (isCreateThumbnail) 
        {
            CreateThumbnail ct = slotObj.GetComponent<CreateThumbnail>();
            ct.UpdataData(item, 120, 120, true);
        }
        // The lambda captures this row's object and string, so each button reports its own row.
        slotObj.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            OnSelectListItem(slotObj, item);
        });
    }

    void RemoveListItemUI(string itemName)
    {
        Transform parent = prefab.transform.parent.Find("Content");
        foreach (Transform child in parent)
        {
            // Matches on the object name, the full item string, as FindListItem does.
            if (child.name == itemName)
            {
                Destroy(child.gameObject);
                targetList.Remove(itemName);
                break;
            }
        }
    }

    void OnSelectListItem(GameObject go, string itemName)
    {
        // While either Alt key is held, the click does nothing: the highlight, the stored
        // selection and the event are all left unchanged.
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
        {
            return;
        }
        Image image = go.GetComponent<Image>(); 
        image.color = new Color32(0,255,255,100);
        // Every other tracked row is reset to white at alpha 160. Rows whose object is gone are
        // skipped, because FindListItem returns null for them.
        foreach (string target in targetList)
        {
            if (target != itemName) 
            {
                GameObject deGo = FindListItem(target);
                if (deGo != null)
                {
                    Image deImage = deGo.GetComponent<Image>();
                    deImage.color = new Color32(255, 255, 255, 160);
                }
            }
        }
        // The selection is stored for OnSetLeadingRole, which needs both the object and the
        // string.
        selectedItemGo = go;
        selectedItemName = itemName;
        onSelectItem?.Invoke(itemName);
    }

    /// <summary>
    /// Shows the LeaderIcon child only on the selected row and hides it on every other row under
    /// Content, then passes the selected string to ModelManager. Without a prior selection, an
    /// error is logged and nothing changes.
    /// </summary>
    public void OnSetLeadingRole()
    {
        if (selectedItemGo == null || prefab == null)
        {
            Debug.LogError("selectedItem or prefab is null.");
            return;
        }

        Transform contentTransform = prefab.transform.parent.Find("Content");
        if (contentTransform != null)
        {
            for (int i = 0; i < contentTransform.childCount; i++)
            {
                GameObject child = contentTransform.GetChild(i).gameObject;
                if (child != selectedItemGo) 
                {
                    Image leader = child.transform.Find("LeaderIcon").GetComponent<Image>();
                    leader?.gameObject.SetActive(false);
                }
            }
        }

        Image leadingRole = selectedItemGo.transform.Find("LeaderIcon").GetComponent<Image>();
        leadingRole?.gameObject.SetActive(true);
        ModelManager.Instance.SetLeadingRole(selectedItemName);
    }

    /// <summary>
    /// Linear scan by object name that returns the first match, so with duplicate strings only the
    /// first row is found; returns null when there is no match.
    /// </summary>
    GameObject FindListItem(string itemName)
    {
        Transform parent = prefab.transform.parent.Find("Content");
        foreach (Transform child in parent)
        {
            if (child.name == itemName)
            {
               return child.gameObject;
            }
        }
        return null;
    }
}
