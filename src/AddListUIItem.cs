using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adds the file of its cell (message, set by CellCtrl) to the action maker's list, as an item made
/// from itemPrefab, when addButton is clicked.
/// </summary>
public class AddListUIItem : MonoBehaviour
{
    public string message;
    public GameObject itemPrefab;
    public ItemType itemType = ItemType.VOICE;
    public Button addButton;

    void Start()
    {
        if (addButton != null)
        {
            addButton.onClick.AddListener(AddToList);
        }
    }

    public void AddToList()
    {
        if (string.IsNullOrEmpty(message) || itemPrefab == null || ActionMaker.Instance == null)
        {
            return;
        }
        ActionMaker.Instance.CreateUIList(itemPrefab, new List<string> { message }, itemType);
    }
}
