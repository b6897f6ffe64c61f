/*
 * Drives a Unity panel that gathers a Spine skeleton, its atlas and its page textures, then moves
 * them into one output folder. The steps run in order: OnSubmitModelPath sets model;
 * OnSubmitAtlasPath fills pages, sizes and a fresh textures list; OnSubmitTexturePath collects one
 * texture per page and loads the full set; UpdataFileArchving previews the moves, or performs them
 * when called from OnClickFileArchiving. File-dialog callbacks and input fields feed the same
 * steps. MatchAtlasFile and OnMatchTexture search folders or a JSON bundle for candidates. They
 * compare atlas regions with the skeleton's slots and image dimensions with page sizes, and list
 * the candidates as buttons.
 */
using nfd;

using System;
using System.Collections;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.UI;


public class LoadModel : MonoBehaviour
{
    public InputField modelPathInput;
    public InputField atlasPathInput;
    public InputField texturePathInput;
    public InputField outputInput;

    public GameObject atlasPanel;
    public GameObject texturePanel;
    public GameObject archivingPanel;
    public GameObject atlasListPreb;



    [Header("---")]
    public Text modelAvaliable;
    public Text atlasAvalible;
    public Text atlasMatch;
    public Text texturesMatch;
    public Text requiredTexture;
    public Text selectedTextures;
    public Text archivingfiles;


    public string model;
    public string atlasPath;
    public List<string> textures;

    /// <summary>
    /// Substring that marks atlas text: FindFeature looks for it in a file's first 100 bytes, and
    /// JSONSpliter looks for it inside JSON string values.
    /// </summary>
    private string atlasFeature = "format: RGBA8888";
    /// <summary>
    /// Matches a "spine" key followed by a version made of digits and dots; IsSpineJsonFile tests
    /// it only against the model's first 100 characters.
    /// </summary>
    private string spinePattern = @"""spine"": ""([0-9.]+)";

    /// <summary>
    /// Page names and their sizes from GetAtlasPages. The texture step needs exactly pages.Count
    /// textures, and sizes holds strings that FilterFilesBySizes compares with "width,height" built
    /// from image dimensions.
    /// </summary>
    private List<string> pages;
    private List<string> sizes;
    /// <summary>
    /// Slot names with directory and extension stripped. They are built on first need in
    /// OnSelectedAtlasFileCallBack and reused until OnSubmitModelPath or MatchAtlasFile resets
    /// them.
    /// </summary>
    private List<string> slots;
    /// <summary>
    /// Atlas texts by name from a JSON split. The dictionary is empty when candidates come from a
    /// directory scan, so lookups then give null text.
    /// </summary>
    private Dictionary<string, string> altaFileDict;

    private void Start()
    {
        // The null-conditional skips inputs not assigned in the inspector. onEndEdit fires when
        // the user finishes editing, so typed paths take the same route as dialog picks.
        modelPathInput?.onEndEdit.AddListener((input) => OnSubmitModelPath(input));
        atlasPathInput?.onEndEdit.AddListener((input) => OnSubmitAtlasPath(input));
        texturePathInput?.onEndEdit.AddListener((input) => OnSubmitTexturePath(input));
        outputInput?.onEndEdit.AddListener((input) => OnSubmitOutputPath(input));

    }

    /// <summary>
    /// Each dialog callback acts only on NFD_OKAY, so a cancelled or failed dialog leaves state
    /// untouched; otherwise the chosen path is shown in the field and submitted.
    /// </summary>
    public void OnSelectedMoelFile(NfdResult r, string path, string[] paths)
    {
        if (r == NfdResult.NFD_OKAY)
        {
            modelPathInput.text = path;
            OnSubmitModelPath(path);
        }
    }
    public void OnSelectedAtlasFile(NfdResult r, string path, string[] paths)
    {
        if (r == NfdResult.NFD_OKAY)
        {
            atlasPathInput.text = path;
            OnSubmitAtlasPath(path);
        }
    }
    public void OnSelectedTextureFile(NfdResult r, string path, string[] paths)
    {
        if (r == NfdResult.NFD_OKAY)
        {
            texturePathInput.text = path;
            OnSubmitTexturePath(path);
        }
    }
    public void OnSelectedOutPath(NfdResult r, string path, string[] paths)
    {
        if (r == NfdResult.NFD_OKAY)
        {
            outputInput.text = path;
            OnSubmitOutputPath(path);
        }
    }

    public void OnSubmitModelPath(string path)
    {
        // Hides all panels, clears every status text except modelAvaliable, and resets slots so
        // the next atlas match reads them from this model.
        PanelSwitch();
        TextSwitch(false, false, false, false, false, false);
        slots = new List<string>();

        if (SpineCreateControl.Instance.IsSpineSkeletonFile(path))
        {
            SpineCreateControl.Instance.LoadSpineFromFile(path, null, null, true);
            modelAvaliable.text = "available!";
            modelAvaliable.color = Color.blue;
            // model is set only here, so after a rejected path it keeps its previous value while
            // all panels stay hidden.
            model = path;

            PanelSwitch(true);
        }
        else
        {
            modelAvaliable.text = "Unavailable!";
            modelAvaliable.color = Color.red;
        }
    }
    public void OnSubmitAtlasPath(string path, string  text=null)
    {
        PanelSwitch(true);
        // atlasMatch is kept, so a "MATCH!" set just before this call survives; the other status
        // texts are cleared.
        TextSwitch(false, true, false, false, false, false);
        // Non-null text means the atlas came from a JSON split, so the file check is skipped.
        // Otherwise the feature must appear in the file's first 100 bytes.
        if (text != null || FindFeature(path, atlasFeature))
        {
            PanelSwitch(true, true);

            atlasPathInput.text = path;
            atlasAvalible.text = "available!";
            atlasAvalible.color = Color.blue;
            atlasPath = path;
            sizes = SpineCreateControl.Instance.GetAtlasPages(path, text, out _, out pages, true);


            // With pages [a.png, b.png] and sizes ["512,512"] the text reads "required
            // Texture:\r\n    a.png    512,512\r\n    b.png". A page without a size gets no line
            // break.
            string requiredText = "required Texture:\r\n";
            for (int i = 0; i < pages.Count; i++)
            {
                requiredText += $"    {pages[i]}";  
                if (i < sizes.Count)
                {
                    requiredText += $"    {sizes[i]}\r\n";
                }
            }

            requiredTexture.text = requiredText;
            selectedTextures.text = "selected Textures:\r\n";
            // A new empty list here is what OnSubmitTexturePath counts picks against, so that
            // method requires this step to have run first.
            textures=new List<string>();
        }
        else
        {
            atlasAvalible.text = "Unavailable!";
            atlasAvalible.color = Color.red;
        }
    }
    public void OnSubmitTexturePath(string path)
    {
        PanelSwitch(true, true);

        // Once a full set is collected, the next pick starts over. Example with 2 pages: A, then B
        // loads the skeleton with both and shows the archive panel; a third pick C clears the list
        // and leaves only C.
        if (textures.Count >= pages.Count)
        {
            TextSwitch(true, true, true, false, false, false);
            selectedTextures.text = "selected Textures:\r\n";
            textures = new List<string>();
        }
        textures.Add(path);
        selectedTextures.text += $"    {path}\r\n";

        if (textures.Count==pages.Count)
        {
            SpineCreateControl.Instance.LoadSpineFromFile(model, atlasPath, textures.ToArray(), true);
            // The output field's text is passed even when empty, in which case FileArchiving
            // derives a default folder.
            UpdataFileArchving(outputInput.text);
            PanelSwitch(true, true, true);
        }

    }
    public void OnSubmitOutputPath(string outpath)
    {
        UpdataFileArchving(outpath);
    }
    public void OnMatchAtlas(NfdResult r, string path, string[] paths)
    {
        if (r == NfdResult.NFD_OKAY)
        {
            MatchAtlasFile(path);
        }
    }
    public void OnMatchAtlasFromFile(NfdResult r, string path, string[] paths)
    {
        if (r == NfdResult.NFD_OKAY)
        {
            MatchAtlasFile(path,false);
        }
    }
    public void OnMatchTexture(NfdResult r, string path, string[] paths)
    {
        PanelSwitch(true, true);
        // The availability, match and required-texture texts stay; the other status texts are
        // cleared.
        TextSwitch(true, true, true, false, false, false);

        if (r == NfdResult.NFD_OKAY)
        {
            texturesMatch.gameObject.SetActive(false);

            // The result mixes "-----Size" header lines with file paths; a header line clicked is
            // no texture and is passed over.
            string[] foundFiles = FileHelper.ScanAllowedFile(path, new string[] { "*.png" }, null, SearchOption.AllDirectories);
            var foundFile = FilterFilesBySizes(foundFiles.ToList(),sizes);

            CreateListItemUI(atlasListPreb, foundFile.ToList(), null, (go, item) =>
            {
                if (!item.StartsWith("-----Size ")) OnSubmitTexturePath(item);
            });

            texturesMatch.gameObject.SetActive(true);

            // The filtered list holds one header per size, so a count no larger than sizes.Count
            // means no file matched. Example: 2 sizes and one matching file give 3 entries and
            // "matching textures".
            if (foundFile.Count()<=sizes.Count)
            {
                texturesMatch.text = "Unmatch";
            }
            else
            {
                texturesMatch.text = "matching textures";
            }

        }

    }
    public void OnClickFileArchiving()
    {
        // Only with isSave true are files moved; the preview text is then left as it was.
        UpdataFileArchving(outputInput.text,true);
    }

    

    private void MatchAtlasFile(string path,bool isDir=true)
    {
        PanelSwitch(true);
        TextSwitch(false, false, false, false, false, false);
        // Each match run starts from an empty dictionary, slots and sizes, so results of a
        // previous run do not carry over.
        altaFileDict=new Dictionary<string, string>();
        slots = new List<string>();
        sizes = new List<string>();
        var fileNames = new List<string>();

        if(isDir)
        {
             // Directory mode searches recursively for .atlas and .atlas.txt files and has no
             // in-memory texts.
             fileNames = FileHelper.ScanAllowedFile(path, new string[] { "*.atlas", "*.atlas.txt" }, null, SearchOption.AllDirectories).ToList();
        }
        else
        {
            var splitter = new JSONSpliter();
            fileNames = splitter.SplitJSON(path, atlasFeature);

            // Takes over the splitter's own dictionary, so the names listed below can be looked up
            // for their text.
            altaFileDict = splitter.jsonPartDict;
        }

        // At most 30 candidates get buttons, and each button reruns the match for its item. The
        // loop below tries all names in order and stops at the first match.
        CreateListItemUI(atlasListPreb, fileNames.ToList(), null, (go, item) =>
        {
            OnSelectedAtlasFileCallBack(go, item);
        }, 30);

        foreach (var item in fileNames)
        {
            if (OnSelectedAtlasFileCallBack(null, item))
            {
                return;
            }
        }

        // Reached only when no candidate passed CheckRegions.
        atlasMatch.text = "Unmatch";
    }

    /// <summary>
    /// 选中图集后进行匹配
    /// </summary>
    /// <param name="go"></param>
    /// <param name="itemName"></param>
    /// <returns></returns>
    private bool OnSelectedAtlasFileCallBack(GameObject go, string itemName)
    {
        // Slots are read once per run, on the first candidate, and reused for every later one. The
        // item name is passed only when the model looks like Spine JSON.
        if (slots == null || slots.Count < 1)
        {
            if (IsSpineJsonFile(model, spinePattern))
            {
                slots = SpineCreateControl.Instance.GetSlotsFormSkeletonFile(File.ReadAllBytes(model),itemName);

            }
            else
            {
                slots = SpineCreateControl.Instance.GetSlotsFormSkeletonFile(File.ReadAllBytes(model), null);
            }
            for (int i = 0; i < slots.Count; i++)
            {
                // GetFileNameWithoutExtension also drops directories, so "body/arm.png" becomes
                // "arm". This matches how CheckRegions normalizes region names.
                slots[i] = Path.GetFileNameWithoutExtension(slots[i]);

            }
        }


        string altsText = null;
        if (altaFileDict.Count>0 && altaFileDict.ContainsKey(itemName)) 
        {
            altsText = altaFileDict[itemName];
        }

        // For directory candidates altsText is null.
        var regions = SpineCreateControl.Instance.GetTextureSlicing(itemName, altsText);


        if (CheckRegions(regions, slots))
        {
            string newAtlasPath = itemName;
            if (altsText !=null)
            {
                 // Path.Combine makes "out-" a folder next to the model, so the text lands in
                 // "<model dir>/out-/<item>.atlas.txt". That gives OnSubmitAtlasPath a real file
                 // path.
                 string filePath=Path.Combine(Path.GetDirectoryName(model), "out-", itemName + ".atlas.txt");
                  FileHelper.SaveFile(filePath,altsText);
                newAtlasPath =filePath;
            }



            atlasMatch.text = "MATCH!";
            // Passing altsText skips the file feature check in OnSubmitAtlasPath, and "MATCH!"
            // survives because that method keeps atlasMatch.
            OnSubmitAtlasPath(newAtlasPath,altsText);

            Debug.Log("match successful.");
            
            // True ends the loop in MatchAtlasFile.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Groups files under a header per size, in the order of sizes. Matched files are removed from
    /// foundFiles, so each file is listed at most once and the caller's list is changed. Example:
    /// sizes ["1024,1024", "512,512"] and files a (1024x1024), b (512x512), c (256x256) give
    /// [-----Size 1024,1024, a, -----Size 512,512, b]; c is left out.
    /// </summary>
    public List<string> FilterFilesBySizes(List<string> foundFiles, List<string> sizes)
    {
        List<string> filteredFiles = new List<string>();
        // Decodes the whole image to read its size. An unreadable file gives null, which never
        // equals a size string.
        string GetFileSize(string filePath)
        {
            Texture2D texture = LoadTexture(filePath);
            if (texture != null)
            {
                // Only the size is wanted: the texture is let go at once.
                string size = string.Format("{0},{1}", texture.width, texture.height);
                Destroy(texture);
                return size;
            }
            else
            {
                if (texture != null)
                {
                    Destroy(texture);
                }
                return null;
            }
        }
        foreach (var item in sizes)
        {
            filteredFiles.Add($"-----Size {item}");

            // Iterates a copy because removing from foundFiles while enumerating it would throw.
            var remainingFiles = new List<string>(foundFiles);
            foreach (var file in remainingFiles)
            {
                if (GetFileSize(file) == item)
                {
                    filteredFiles.Add(file);
                    foundFiles.Remove(file);
                }
            }
        }
        return filteredFiles;
    }

    private bool IsSpineJsonFile(string filePath, string pattern)
    {
        // Reads at most 100 characters, so the "spine" key must sit near the start of the file;
        // errors are logged and give false. FileNotFoundException derives from IOException, so its
        // catch has to come first.
        try
        {
            using (StreamReader reader = new StreamReader(filePath))
            {
                // Read the first 100 characters of the content
                char[] buffer = new char[100];
                int length = reader.Read(buffer, 0, 100);

          
                    if (Regex.Match(new string(buffer, 0, length), pattern).Success)
                    {
                        return true;
                    }
                
            }
        }
        catch (FileNotFoundException)
        {
            Debug.LogError("eorr");
        }
        catch (IOException e)
        {
            Debug.LogError("  I/O  eorr: " + e.Message);
        }
        catch (RegexMatchTimeoutException)
        {
            Debug.LogError("Regex Match eorr。");
        }

        return false;
    }

    /// <summary>
    /// The Texture2D(2, 2) size is a placeholder that LoadImage replaces with the image's own size.
    /// Returns null for a missing file or for data LoadImage cannot decode, and the caller owns a
    /// returned texture and must destroy it.
    /// </summary>
    private Texture2D LoadTexture(string filePath)
    {
        // Load the image file
        if (File.Exists(filePath))
        {
            byte[] fileData = File.ReadAllBytes(filePath);

            // Create a Texture2D object
            Texture2D texture = new Texture2D(2, 2);

            // Load the image data into the Texture2D object
            if (texture.LoadImage(fileData))
            {
                return texture;
            }
        }

        return null;
    }

    /// <summary>
    /// 在文件中寻找特征字符串
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="feature"></param>
    /// <returns></returns>
    public bool FindFeature(string filePath, string feature)
    {
        try
        {

            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    // Only the first 100 bytes, or the whole file if it is shorter, are decoded as
                    // UTF-8; a character cut at that boundary becomes a replacement character.
                    int readSize = Math.Min(100, (int)fileStream.Length);

                    byte[] data = reader.ReadBytes(readSize);

                    string content = System.Text.Encoding.UTF8.GetString(data);


                    if (content.Contains(feature))
                    {
                        return true;
                    }
                }
            }
        }
        catch (Exception)
        {
            // Any failure to open or read counts as the feature not being found.
            return false;
        }
        return false;
    }


    /// <summary>
    /// 检查所有区域是否和Slots对应
    /// </summary>
    /// <param name="regionNames"></param>
    /// <param name="slots"></param>
    /// <returns></returns>
    public bool CheckRegions(List<string> regionNames, List<string> slots)
    {

        // Rejects sets whose sizes differ too much before comparing names. Example: 10 regions and
        // 12 slots give 10/12 ≈ 0.83, enough to go on, while 6 against 10 gives 0.6 and fails.
        int min = Math.Min(regionNames.Count, slots.Count);
        int max = Math.Max(regionNames.Count, slots.Count);
        if ((float)min / max < 0.7)
        {
            return false;
        }

        for (int i = 0; i < regionNames.Count; i++)
        {

            // Stripping extensions changes the caller's list in place.
            regionNames[i] = Path.GetFileNameWithoutExtension(regionNames[i]);

        }

        int match = 0;
        // Half the region count, truncated, so 7 regions give 3. The loop returns as soon as that
        // many slots are found among the regions.
        int threshold = (int)(regionNames.Count * 0.5);
        foreach (var slot in slots)
        {

            if (regionNames.Contains(slot))
            {
                match++;
            }
            if (match >= threshold)
            {
                return true;
            }
           
        }

        return false;
    }
    /// <summary>
    /// 更新文件架构
    /// </summary>
    /// <param name="outpath"></param>
    /// <param name="isSave"></param>
    private void UpdataFileArchving(string outpath,bool isSave=false)
    {
        string newModelPath;
        string newAtlasPath;
        string[] newTexturePaths;
       // Reads the shared model, atlasPath and textures fields, so textures must already exist
       // from OnSubmitAtlasPath.
       FileArchiving(outpath, model, atlasPath, textures.ToArray(), out newModelPath, out newAtlasPath, out newTexturePaths, isSave);

        // Paths are computed either way, but the preview is written only when nothing is moved.
        if (!isSave)
        {
            archivingfiles.text = ($"----new path----\r\n");
            archivingfiles.text += ($"{newModelPath}\r\n");
            archivingfiles.text += ($"{newAtlasPath}\r\n");
            archivingfiles.text += ($"\r\n");
            foreach (var item in newTexturePaths)
            {
                archivingfiles.text += ($"{item}\r\n");
            }
        }
    }
    /// <summary>
    /// 文件归档到目的路径中
    /// </summary>
    /// <param name="outpath">归档路径</param>
    /// <param name="model">骨骼路径</param>
    /// <param name="atlasPath">图集路径</param>
    /// <param name="textures">贴图路径</param>
    /// <param name="isSave">是否保存到本地</param>
    public void FileArchiving(string outpath,string model,string atlasPath,string[] textures,out string newModelPath,out string newAtlasPath,out string[] newTexturePaths,bool isSave=false)
    {

        string modelName = Path.GetFileNameWithoutExtension(model);
        if (string.IsNullOrEmpty(outpath))
        {
            // With no output path the default is two levels up from the model:
            // "assets/hero/hero.json" gives "assets/out/hero".
            outpath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(model)), "out", modelName);
        }

        newModelPath = Path.Combine(outpath, $"{modelName}{Path.GetExtension(model)}");
        // The atlas is renamed after the model whatever its source name. Textures go into a
        // further subfolder named after the model, e.g. "assets/out/hero/hero/page1.png".
        newAtlasPath = Path.Combine(outpath, modelName + ".atlas.txt");
        newTexturePaths = new string[textures.Length];

        for (int i = 0; i < textures.Length; i++)
        {

            newTexturePaths[i] = Path.Combine(outpath, modelName, Path.GetFileName(textures[i]));
        }


       

        if(isSave)
        {
            // Moves happen only when isSave is true, and MoveFile skips each one whose source file
            // is missing.
            MoveFile(model, newModelPath);

            MoveFile(atlasPath, newAtlasPath);



            MoveFiles(textures, newTexturePaths);
        }
    
    }
    /// <summary>
    /// 移动单个文件
    /// </summary>
    /// <param name="sourcePath"></param>
    /// <param name="targetPath"></param>
    private void MoveFile(string sourcePath, string targetPath)
    {
        if (File.Exists(sourcePath))
        {
            string directory = Path.GetDirectoryName(targetPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // File.Move throws when the target exists, so an existing file there is deleted first
            // and thus replaced.
            if (File.Exists(targetPath))
            {
                File.Delete(targetPath);
            }

            File.Move(sourcePath, targetPath);
            Console.WriteLine("Moved file from " + sourcePath + " to " + targetPath);
        }
    }
    /// <summary>
    /// 移动文件夹下的文件
    /// </summary>
    /// <param name="sourcePath"></param>
    /// <param name="targetPath"></param>
    private void MoveFiles(string[] sourcePaths, string[] targetPaths)
    {
        // targetPaths is indexed alongside sourcePaths, so it must be at least as long.
        for (int i = 0; i < sourcePaths.Length; i++)
        {
            MoveFile(sourcePaths[i], targetPaths[i]);
        }
    }

    /// <summary>
    /// Called with no arguments it hides all three panels; each step shows the panels up to its
    /// own.
    /// </summary>
    private void PanelSwitch(bool atlas = false, bool texture = false, bool archiving = false)
    {
        atlasPanel.SetActive(atlas);
        texturePanel.SetActive(texture);
        archivingPanel.SetActive(archiving);
    }

    /// <summary>
    /// false clears a text, while true leaves it as it is rather than setting anything.
    /// </summary>
    private void TextSwitch(bool atlasAvalibleShow = true, bool atlasMatchS = true, bool requiredTextureS = true, bool texturesMatchS = true, bool selectedTexturesS = true, bool archivingfilesS = true)
    {
        if (!atlasAvalibleShow)
        {
            atlasAvalible.text = "";
        }
        if (!atlasMatchS)
        {
            atlasMatch.text = "";
        }

        if (!requiredTextureS)
        {
            requiredTexture.text = "";
        }
        if (!texturesMatchS)
        {
            texturesMatch.text = "";
        }
        if (!selectedTexturesS)
        {
            selectedTextures.text = "";
        }

        if (!archivingfilesS)
        {
            archivingfiles.text = "";
        }
    }


    private void CreateListItemUI(GameObject prefab, List<string> items, List<string> targetList, System.Action<GameObject, string> callback = null, int maxItem = 1000, bool isCreateThumbnail = false)
    {

        // The Content container sits under the prefab's parent, so without a parent nothing is
        // built. The parent and, if hidden, its own parent are activated so the list shows.
        var parent = prefab.transform.parent;

        if (parent != null)
        {
            parent.gameObject.SetActive(true);
        }
        else
        {
            return;
        }
        if (parent.parent != null && !parent.parent.gameObject.activeInHierarchy)
        {
            parent.parent.gameObject.SetActive(true);
        }


        // Old items are hidden now and destroyed later; the new ones made below are not in that
        // snapshot, so they survive.
        DelayedClearChild(prefab);

        for (int i = 0; i < items.Count && i < maxItem; i++)
        {
            CreateListItemUI(prefab, items[i], targetList, callback, isCreateThumbnail);
        }
    }

    private void CreateListItemUI(GameObject prefab, string item, List<string> targetList, System.Action<GameObject, string> callback = null, bool isCreateThumbnail = false)
    {
        // Content is a sibling of the prefab under the same parent.
        Transform parent = prefab.transform.parent.Find("Content");

        GameObject slotObj = Instantiate(prefab, parent);
        slotObj.SetActive(true);
        // The button shows the bare file name, while the object name keeps the full item.
        slotObj.GetComponentInChildren<Text>().text = Path.GetFileNameWithoutExtension(item);
        slotObj.name = item;

        if (targetList != null)
        {
            targetList.Add(item);
        }



        if (isCreateThumbnail)
        {
            slotObj.GetComponent<CreateThumbnail>().UpdataData(item, 120, 120, true);
        }


        // The click passes the full item string, not the shown label.
        slotObj.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            callback(slotObj, item);
        });

    }

    private void RemoveListItemUI(string itemName, GameObject prefab)
    {
        foreach (Transform item in prefab.transform.parent.Find("Content"))
        {
            // Compares against the shown label, so when two items share a file name only the first
            // one found is removed.
            if (item.GetComponentInChildren<Text>().text == Path.GetFileNameWithoutExtension(itemName))
            {
                Destroy(item.gameObject);
                return;
            }
        }
    }
    public void DelayedClearChild(GameObject prefab)
    {

        Transform parent = prefab.transform.parent.Find("Content");
        List<Transform> transforms = new List<Transform>();
        foreach (Transform item in parent)
        {
            // Hiding first makes the old entries vanish at once, while destruction waits for the
            // coroutine.
            item.gameObject.SetActive(false);
            transforms.Add(item);
        }
        StartCoroutine(removeObjects(transforms, 2000));
    }

    IEnumerator removeObjects(List<Transform> objs, float delay)
    {
        // Destruction happens after the end of the current frame, and the null check skips entries
        // already destroyed elsewhere.
        yield return new WaitForEndOfFrame();
        foreach (var obj in objs)
        {
            if (obj != null)
            {
                Destroy(obj.gameObject);

            }
        }
    }
}
