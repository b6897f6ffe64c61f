/*
 * Keeps the scan and rename pattern lists for a model scanner, set from preset toggles or added by
 * hand, and pushes both arrays to ConfigController.Instance. Each change replaces the arrays
 * rather than editing them, then starts coroutines that clear the old rows and, after the frame
 * ends, add one row per entry under each template's Content object. It also loads textures from a
 * Resources folder as sprites.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 文件后缀
/// Live2D：<path><b>/**/<file name="*.moc, *.moc.bytes, *.moc3, *.moc3.bytes" /></b>，匹配所有子目录下的任意文件名
/// Spine：<path><b>/**/<file name="" /></b>，匹配目录下多个指定扩展名的文件名
/// LPK：<path><b>/**/<file name="" /></b>，匹配目录下指定文件名和指定扩展名
/// </summary>
public class FileScannerCtrl : MonoBehaviour
{
    public static FileScannerCtrl Instance;

    public Toggle live2dToggle;
    public Toggle spineToggle;
    public Toggle lpkToggle;
    public Toggle prefabToggle;

    public GameObject scanStrTemplate, renameStrTemplate;
    public InputField scanStr, renameStr;

    private string[] allowedStrings = new string[] { }, renameStrings = new string[] { };

    public string AssetsPath;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        OnValueChanged();
    }
    /// <summary>
    /// Later toggles win, because each preset replaces allowedStrings: with Spine and prefab both
    /// on, the prefab patterns are used. With none on, the previous patterns stay while the renames
    /// are emptied.
    /// </summary>
    public void OnValueChanged()
    {
        renameStrings = new string[0]; 
        if (live2dToggle.isOn)
        {
            allowedStrings = new string[] { "*.moc", "*.moc.bytes", "*.moc3", "*.moc3.bytes" };
        }
        if (spineToggle.isOn)
        {
            allowedStrings = new string[] { "*.skel", "*.skel.bytes", "*.json" };
        }
        if (lpkToggle.isOn)
        {
            allowedStrings = new string[] { "*.lpk", "*.wpk" };
        }
        if (prefabToggle.isOn)
        {
            allowedStrings = new string[] { "*.atlas.prefab", "*.prefab" };
            renameStrings = new string[] { "*.atlas", "*.skel" };
        }

        ConfigController.Instance.allowedStrings = allowedStrings;
        ConfigController.Instance.renameStrings = renameStrings;

        // Stops earlier redraws so an old coroutine cannot add rows after the new clear.
        StopAllCoroutines();
        StartCoroutine(ShownScanStringList(allowedStrings.ToList()));
        StartCoroutine(ShownRenameStringList(renameStrings.ToList()));
    }

    /// <summary>
    /// Unlike OnValueChanged, this does not stop pending redraws first.
    /// </summary>
    public void ClearList()
    {
        allowedStrings = new string[0];
        renameStrings = new string[0];
        ConfigController.Instance.allowedStrings = allowedStrings;
        ConfigController.Instance.renameStrings = renameStrings;

        StartCoroutine(ShownScanStringList(allowedStrings.ToList()));
        StartCoroutine(ShownRenameStringList(renameStrings.ToList()));
    }

    /// <summary>
    /// After the Live2D preset (4 patterns, 0 renames), one add gives 5 patterns and 5 renames: 4
    /// null padding entries, then the typed rename.
    /// </summary>
    public void AddToList()
    {
        allowedStrings = allowedStrings.Concat(new string[] { scanStr.text }).ToArray();
        // A preset leaves fewer renames than patterns: empty renames fill the gap first.
        renameStrings = renameStrings.Concat(new string[allowedStrings.Length - 1 - renameStrings.Length]).Concat(new string[] { renameStr.text }).ToArray();

        ConfigController.Instance.allowedStrings = allowedStrings;
        ConfigController.Instance.renameStrings = renameStrings;

        StartCoroutine(ShownScanStringList(allowedStrings.ToList()));
        StartCoroutine(ShownRenameStringList(renameStrings.ToList()));
    }

    private IEnumerator ShownScanStringList(List<string> fileNames)
    {
        Transform parent = scanStrTemplate.transform.parent.Find("Content");
        RemoveAllChildren(parent.gameObject);
        yield return new WaitForEndOfFrame();

        if (fileNames.Count > 0)
        {
            foreach (var item in fileNames)
            {
                GameObject go = Instantiate(scanStrTemplate, parent);
                go.SetActive(true);
                go.GetComponent<Text>().text = item;
            }
        }
    }

    private IEnumerator ShownRenameStringList(List<string> fileNames)
    {
        Transform parent = renameStrTemplate.transform.parent.Find("Content");
        RemoveAllChildren(parent.gameObject);
        yield return new WaitForEndOfFrame();

        if (fileNames.Count > 0)
        {
            foreach (var item in fileNames)
            {
                GameObject go = Instantiate(renameStrTemplate, parent);
                go.SetActive(true);
                go.GetComponent<Text>().text = item;
            }
        }
    }

    /// <summary>
    /// Destroys only objects that carry a Toggle, searching inactive ones too; rows without a
    /// Toggle stay.
    /// </summary>
    public Toggle[] RemoveAllChildren(GameObject parent)
    {
        Toggle[] toggles = parent.GetComponentsInChildren<Toggle>(true);
        foreach (Toggle toggle in toggles)
        {
            // 如果不是父物体
            if (toggle.gameObject != parent)
            {
                toggle.onValueChanged.RemoveAllListeners();
                toggle.gameObject.SetActive(false);
                Destroy(toggle.gameObject);
            }
        }

        return toggles;
    }

    public string folderName = "Icons";
    public string folderName1 = "Icons/cloth";
    public string folderName2 = "Icons/icon2";

    /// <summary>
    /// Filled by LoadIconsFromResources; nothing here clears it.
    /// </summary>
    public List<Sprite> iconSprites = new List<Sprite>();

    /// <summary>
    /// Turns every Texture2D in the Resources folder into a sprite that covers the whole texture,
    /// with a centred pivot, named after the texture.
    /// </summary>
    private void LoadIconsFromResources(string folderName)
    {
        // 读取文件夹中所有的Texture2D图片
        Object[] textures = Resources.LoadAll(folderName, typeof(Texture2D));
        foreach (Texture2D texture in textures)
        {
            if (texture != null)
            {
                // 将图片转换为Sprite
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.name = texture.name; // 设置Sprite名称为图片名
                iconSprites.Add(sprite);
                Debug.Log("Loaded sprite: " + sprite.name);
            }
        }
    }
    /// <summary>
    /// Loads only folderName. Returns null instead of the list once more than one sprite is loaded;
    /// otherwise it loads again and returns the list.
    /// </summary>
    public List<Sprite> LoadIconsFromResources()
    {
        if (iconSprites.Count > 1)
        {
            return null;
        }
        LoadIconsFromResources(folderName);
        return iconSprites;
    }
}
