/*
 * Drives one list cell that shows a file path. It highlights the cell, titles it with the file
 * name, asks a CreateThumbnail component for a preview at width by height, and hands the path to
 * ItemBase and AddListUIItem. A click on the cell's Button replays the path into the previewImg
 * cell's UpdateContent with selected set to true, so gallery cells and the preview cell share this
 * class. curMessage is the shared state: it decides whether content reloads and is what a click
 * passes on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CellCtrl : MonoBehaviour
{
    //5-6-1 ：增加預覽功能
    public CellController cellCtroller;
    public CreateThumbnail createThumbnail;
    public Text titleText;
    /// <summary>
    /// When true, CreateThumbnail receives titleText through HideTitleText; otherwise it receives
    /// null.
    /// </summary>
    public bool hidleTitle = false;
    public Outline highLightOutLine;
    public GameObject highLightGO;
    public Image bg;
    bool isDebug = false;
    public bool isPreviewImg = false;


    public int width = 350;
    public int height = 700;
    public ItemBase itemBase;
    public AddListUIItem addListUIItem;
    /// <summary>
    /// The path this cell currently shows; UpdateContent compares against it to skip reloading, and
    /// clicks send it to audio, the preview cell and onSelectedItem.
    /// </summary>
    [SerializeField] public string curMessage;
    [SerializeField] Button button;
    public CellType cellType = CellType.NONE;

    public ItemType itemType = ItemType.NONE;
    public GameObject previewImg;
    public UnityEngine.Events.UnityEvent<string> onSelectedItem; // 用于在被選擇時通知父級

    void Awake()
    {
        button = GetComponent<Button>();
        if (button != null)
        {
            // The listener reads curMessage when the click happens, not when Awake runs, so it
            // always forwards the path shown at that moment.
            button.onClick.AddListener(() =>
            {
                // Music cells treat curMessage as an audio file path and play it only when the
                // AudioManager singleton exists.
                if(cellType == CellType.MUSIC && AudioManager.Instance!=null)
                {
                    AudioManager.Instance.PlayVoiceFromFile(curMessage,0);
                }
                if (previewImg != null)
                {
                    CellCtrl previewctrl = previewImg.GetComponent<CellCtrl>();
                    if (previewctrl != null)
                    {
                        // The preview cell gets the same path marked selected; because of its own
                        // early return, a path it already shows only refreshes its highlight.
                        previewctrl.UpdateContent(curMessage, true);
                    }
                    else
                    {
                        Debug.Log("CellController or UpdateCell event is not set correctly.");
                    }
                }
                else
                {
                    Debug.Log("previewImg is not assigned.");
                }
                onSelectedItem?.Invoke(curMessage); // 被選擇時觸發
            });
        }
        // Preview cells are reset to 350 by 700 here, overriding any value set in the Inspector.
        if(isPreviewImg == true)
        {
            width = 350;
            height = 700;
        }
        // A cell with no item type is treated as a model entry: its ItemBase, taken from the same
        // object if not assigned, is marked MODEL.
        if(itemType == ItemType.NONE)
        {
            //1-6-5为model选择进行处理
            if (itemBase == null)
            {
                itemBase = GetComponent<ItemBase>();
            }
            if (itemBase != null)
            {
                itemBase.ItemInfo.ItemType = ItemType.MODEL;
            }
        }
    }

    private void OnEnable()
    {
    }

    public void UpdateContent(string message, bool selected)
    {
        if (isDebug == true)
        {
            Debug.Log("cellCtl.UpdateContent()   selected: " + selected.ToString());
        }
        if (bg != null)
        {
            // The background is reset to opaque white on every call, selected or not.
            bg.color = new Color32(255, 255, 255, 255);
        }
        if (highLightOutLine != null)
        {
            highLightOutLine.enabled = selected;
        }
        if (highLightGO != null)
        {
            highLightGO.SetActive(selected);
        }
        
        // The highlight above is applied first, so reselecting the same path still updates it;
        // only the content reload is skipped.
        if (curMessage == message) { return; }
        curMessage = message;
        if (titleText != null && message != null)
        {
            // For example, a path ending in roles/hero.png gives the title hero; the title is
            // shown even if the file turns out to be missing.
            titleText.text = Path.GetFileNameWithoutExtension(message);
            titleText.gameObject.SetActive(true);
        }
        // A missing file, including a null path for which File.Exists returns false, stops here,
        // leaving thumbnail, ItemBase and AddListUIItem untouched while curMessage already holds
        // the new path.
        if(File.Exists(message) == false)
        {
            return;
        }
        // Paths containing a double dash get no thumbnail but still update ItemBase and
        // AddListUIItem below.
        if (message.Contains("--") == false)
        {
            CreateThumbnail(message, selected);
        }
        //1-6-5为model选择进行处理
        if (itemBase != null)
        {
            if (itemBase.ItemInfo != null)
            {
                // shortInfo is replaced by a one-element list holding the path.
                itemBase.ItemInfo.shortInfo = new List<string> { message };
            }
        }
        if (addListUIItem == null)
        {
            addListUIItem = GetComponent<AddListUIItem>();
        }
        if (addListUIItem != null)
        {
            addListUIItem.message = message;
        }

    }

    private IEnumerator CreateThumbnailAfterDelay(string message, bool selected)
    {
        yield return new WaitForSeconds(1f);
        if (cellCtroller == null)
        {
            cellCtroller = this.GetComponent<CellController>();
        }
        if (createThumbnail == null)
        {
            createThumbnail = this.gameObject.GetComponent<CreateThumbnail>();
        }
        if (createThumbnail != null)
        {
            createThumbnail.UpdataData(message, width, height);
            if(hidleTitle == true)
            {
                createThumbnail.HideTitleText(titleText);
            }
            else
            {
                createThumbnail.HideTitleText(null);
            }
        }
    }

    /// <summary>
    /// Looks up the CreateThumbnail component on first use and passes it the path with this cell's
    /// width and height.
    /// </summary>
    void CreateThumbnail(string message, bool selected)
    {
        if (createThumbnail == null)
        {
            createThumbnail = this.gameObject.GetComponent<CreateThumbnail>();
        }
        if (createThumbnail != null)
        {
            createThumbnail.UpdataData(message, width, height);
            if (hidleTitle == true)
            {
                createThumbnail.HideTitleText(titleText);
            }
            else
            {
                createThumbnail.HideTitleText(null);
            }
        }
    }


}
