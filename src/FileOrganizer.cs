/*
 * Scans a chosen folder for files matching wildcard patterns, then moves them into folders named
 * after parts of their file or folder names, cut at separators the user sets. OnSelectRootFolder
 * starts a background scan that fills modelList and scanDir and sets process to 1 on success. Then
 * the OnScanCompelted callback fills the source tree and picks a default output path; with the
 * preview toggle on, it runs OrganizeFiles in preview mode, which only lists the target paths in
 * resultUITree. OnDone runs the same grouping for real, creating folders and moving the files in
 * modelList. Input fields fill the pattern and separator lists, and the toggles set dirLevel,
 * which picks the grouping mode.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using SpringGUI;
using System.Linq;
using System;

public class FileOrganizer : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the last FileOrganizer that woke.
    /// </summary>
    public static FileOrganizer Instance;

    public GameObject scanStrPrefab, splitStrPrefab;
    public InputField scanStr, renameStr;
    public Toggle topDirToggle;
    public Toggle fileToggle, movPrimaryDirToggle, movSecondDirToggle;
    public Toggle previewToggle;

    /// <summary>
    /// Wildcard patterns passed to the scan; Start puts "*.*" in it, and each finished edit of
    /// allowedStrInput adds one more entry.
    /// </summary>
    List<string> allowedStrings = new List<string>();
    List<string> renameStrings = new List<string>();
    /// <summary>
    /// Separators used to cut names into group keys, applied in order by GetPrefix; Start puts "_"
    /// in it.
    /// </summary>
    List<string> splitStrings = new List<string>();
    /// <summary>
    /// Grouping mode for OrganizeFiles: 0 groups by file name, 1 by the first folder level, 2 by
    /// the second folder level. It stays 0 until one of the three toggles is switched on, because
    /// the listeners react only to changes and not to a toggle's starting state.
    /// </summary>
    private int dirLevel;

    [Header(" ")]
    public InputField allowedStrInput;
    public InputField outputPathInput;
    public InputField splitStrInput;
    public InputField splitIndexInput;

    public UITree UITree, resultUITree;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Seeds both lists with a default entry and its UI row, so a scan works before any input.
    /// OnValueChanged must run only once, here, because each call adds another set of toggle
    /// listeners.
    /// </summary>
    void Start()
    {
        // Each finished edit appends a new pattern even if it repeats an earlier one, so
        // duplicates are scanned twice; the scan lists each file once.
        allowedStrInput?.onEndEdit.AddListener(OnAllowedStrEndEdit);
        splitStrInput?.onEndEdit.AddListener(OnSplitStrEndEdit);
        outputPathInput?.onEndEdit.AddListener(OnOutputPathEndEdit);
        // OrganizeFiles reads the start segment from this field; 0 makes the key the text before
        // the first separator.
        splitIndexInput.text = "0";

        CopyItem(scanStrPrefab, "*.*");
        allowedStrings.Add("*.*");

        CopyItem(splitStrPrefab, "_");
        splitStrings.Add("_");

        OnValueChanged();
    }

    /// <summary>
    /// Adds the text exactly as given, an empty string included, both as a row and as a pattern.
    /// </summary>
    private void OnAllowedStrEndEdit(string input)
    {
        CopyItem(scanStrPrefab, input);
        allowedStrings.Add(input);
    }

    /// <summary>
    /// An empty separator is kept in the list, but GetPrefix skips it.
    /// </summary>
    private void OnSplitStrEndEdit(string input)
    {
        CopyItem(splitStrPrefab, input);
        splitStrings.Add(input);
    }

    /// <summary>
    /// Overrides the output folder; the scan callback keeps this value because it sets a default
    /// only when outPath is empty.
    /// </summary>
    private void OnOutputPathEndEdit(string input)
    {
        outPath = input;
        outPathText.text = "output path::\n    "+ outPath;
    }

    /// <summary>
    /// Adds a visible copy of the hidden template, labelled with the item, under the "Content"
    /// object that is a sibling of the template. It returns without adding a row when no such
    /// object exists; callers still add the item to their list.
    /// </summary>
    public void CopyItem(GameObject prefab, string item)
    {
        Transform content = prefab.transform.parent.Find("Content");
        if (content == null)
        {
            return;
        }

        //实例化一个物体
        var go = Instantiate(prefab, content);
        go.SetActive(true);
        go.GetComponentInChildren<Text>().text = item;
    }

    /// <summary>
    /// The lambdas write dirLevel only when a toggle turns on, so turning one off leaves the last
    /// value in place.
    /// </summary>
    public void OnValueChanged()
    {
        fileToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn)
            {
                dirLevel = 0;
            }
        });

        movPrimaryDirToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn)
            {
                dirLevel = 1;
            }
        });

        movSecondDirToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if (isOn)
            {
                dirLevel = 2;
            }
        });
    }

    /// <summary>
    /// Replaces both lists with empty ones and removes every row under each Content object; no
    /// default "*.*" or "_" is restored. With no separators left, GetPrefix returns "" for every
    /// name, so OrganizeFiles puts all files under one key.
    /// </summary>
    public void ClearList()
    {
        allowedStrings = new List<string>();
        splitStrings = new List<string>();

        Transform content = scanStrPrefab.transform.parent.Find("Content");
        if (content != null)
        {
            RemoveAllChildren(content.gameObject);
        }
        content = splitStrPrefab.transform.parent.Find("Content");
        if (content != null)
        {
            RemoveAllChildren(content.gameObject);
        }
    }

    /// <summary>
    /// Rebuilds the pattern rows: removes the objects that carry a Toggle, waits for the end of the
    /// frame so the destroyed rows are gone, then adds one row per string, setting the Text on the
    /// row's root object.
    /// </summary>
    private IEnumerator ShownScanStringList(List<string> fileNames)
    {
        Transform parent = scanStrPrefab.transform.parent.Find("Content");
        RemoveAllChildren0(parent.gameObject);
        yield return new WaitForEndOfFrame();

        if (fileNames.Count > 0)
        {
            foreach (var item in fileNames)
            {
                GameObject go = Instantiate(scanStrPrefab, parent);
                go.SetActive(true);
                go.GetComponent<Text>().text = item;
            }
        }
    }

    /// <summary>
    /// Same rebuild as ShownScanStringList, for the separator rows.
    /// </summary>
    private IEnumerator ShownRenameStringList(List<string> fileNames)
    {
        Transform parent = splitStrPrefab.transform.parent.Find("Content");
        RemoveAllChildren0(parent.gameObject);
        yield return new WaitForEndOfFrame();

        if (fileNames.Count > 0)
        {
            foreach (var item in fileNames)
            {
                GameObject go = Instantiate(splitStrPrefab, parent);
                go.SetActive(true);
                go.GetComponent<Text>().text = item;
            }
        }
    }

    /// <summary>
    /// Counts the children once and destroys each one by index. This works because Destroy takes
    /// effect at the end of the frame, so the hierarchy and the indexes stay the same during the
    /// loop. Each row is also deactivated so it vanishes at once.
    /// </summary>
    public void RemoveAllChildren(GameObject parent)
    {
        // 获取父物体的子物体数量
        var childrenCount = parent.transform.childCount;

        // 遍历所有的子物体，并销毁
        for (var i = 0; i < childrenCount; i++)
        {
            var child = parent.transform.GetChild(i);
            if (child.gameObject != parent)
            {
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Unlike RemoveAllChildren, this removes only objects that carry a Toggle, searching the whole
    /// subtree including inactive objects. Listeners are removed first so a destroyed toggle can no
    /// longer call back. Returns every toggle found, destroyed ones included.
    /// </summary>
    public Toggle[] RemoveAllChildren0(GameObject parent)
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

    /// <summary>
    /// Fills the given tree with the path list under root, passing a node callback that ignores
    /// toggle changes.
    /// </summary>
    public void PopulateUIList(UITree UITree, List<string> files, string root)
    {
        System.Action<UITreeNode, bool> nodeCallback()
        {
            return IgnoreNode;
        }

        void IgnoreNode(UITreeNode treeNode, bool toggleSetting_ToggleIsOn)
        {
        }
        UITree.PopulateList(files, nodeCallback(), root);
    }

    /// <summary>
    /// Runs OrganizeFiles with preview off, so the files in modelList are really moved; a
    /// non-numeric split index stops before anything moves.
    /// </summary>
    public void OnDone()
    {
        if (!int.TryParse(splitIndexInput.text, out int startIndex))
        {
            Debug.Log("Invalid splitIndexInput value.");
            return;
        }
        OrganizeFiles(dirLevel, splitStrings.ToArray(), startIndex, false);
    }

    /// <summary>
    /// dirLevel:
    /// 0:same level
    /// 1:move primary
    /// 2:move second
    /// </summary>
    /// <param name="dirLevel"></param>
    /// <param name="splitStr">115166_02 ==> 02为子目录</param>
    /// <param name="startIndex">从第几个split开始，默认为0， 115166(123_666)为1</param>
    /// <param name="preview"></param>
    /// <exception cref="ArgumentException"></exception>
    public void OrganizeFiles(int dirLevel, string[] splitStr, int startIndex, bool preview = true)
    {
        // Works on the file list of the last finished scan, which holds full paths under scanDir.
        var files = modelList;
        IEnumerable<IGrouping<string, string>> groupedFiles;
        switch (dirLevel)
        {
            // 把同一级别的同名目录合并 需要在同一目录下
            // 一般用于对同模组一级目录消除冗余
            // 可能同父目录下的目录扁平化
            case 0:
                // The key is segment startIndex of the name without its extension:
                // "115166_02_a.moc" with ["_"] and startIndex 0 gives "115166".
                groupedFiles = files.GroupBy(file => GetPrefix(Path.GetFileNameWithoutExtension(file), splitStr, startIndex));
                break;
            // 把*_*下的 *.ext 按第一种层级重新分配
            // 一般用于模组分类 主要是针对任务模组 如果是日常那么需要两层
            // 需要拜访在同一目录下
            case 1:
                // The path relative to scanDir starts with a separator, so element [0] is empty
                // and [1] is the first folder name. A file directly under scanDir has none and
                // goes into the output folder itself.
                groupedFiles = files.GroupBy(file => GetPrefix(Path.GetDirectoryName(file).Replace(scanDir, "").Split('\\').ElementAtOrDefault(1) ?? "", splitStr, startIndex));
                break;
            // 把*_*_*下的 *.ext 按第二种层级重新分配
            // 一般用于二分类 针对整合包的模组 日常还有四层
            // 需要拜访在同一目录下
            case 2:
                // Element [2] is the second folder level; a file less than two folders deep has
                // none and goes into the output folder itself.
                groupedFiles = files.GroupBy(file => GetPrefix(Path.GetDirectoryName(file).Replace(scanDir, "").Split('\\').ElementAtOrDefault(2) ?? "", splitStr, startIndex));
                break;
            default:
                throw new ArgumentException("Invalid dirLevel value.");
        }

        // Caps the preview. After 51 paths previewIndex is below 0, so each later file loop adds
        // its first path and then breaks, while the outer loop goes on.
        int previewIndex = 50;

        List<string> outProcess = new List<string>();

        foreach (var group in groupedFiles)
        {

            string prefix0 = group.Key;
            // Group folder under outPath; an empty key gives outPath itself, since Path.Combine
            // with "" returns the first path.
            string dirPath = Path.Combine(outPath, prefix0);

            // Levels 1 and 2 keep the folder structure below the grouping level; level 0 drops all
            // folders and adds a second folder level made from the name.
            if (dirLevel > 0)
            {
                foreach (var file in group)
                {
                    string newFilePath;
                    if (dirLevel == 2)
                    {
                        // 删除第二级子目录名称
                        var replaced = file.Replace(scanDir, "");
                        // Replace leaves a leading separator when scanDir has no trailing one;
                        // removing it stops Path.Combine from treating the rest as rooted and
                        // returning it alone.
                        if (replaced.StartsWith("\\"))
                        {
                            replaced = replaced.Substring(1);
                        }
                        var dirName0 = replaced.Split('\\')[0];
                        // Drops the first folder, so "A\B\f.moc" goes to outPath\<group>\B\f.moc; a
                        // file directly under scanDir has no folder to drop.
                        replaced = dirName0 == replaced ? replaced : replaced.Substring(dirName0.Length + 1);
                        newFilePath = Path.Combine(dirPath, replaced);
                    }
                    else
                    {
                        // Level 1 keeps the whole relative path: scanDir\A_1\x\f.moc with key "A"
                        // goes to outPath\A\A_1\x\f.moc.
                        var replaced = file.Replace(scanDir, "");
                        if (replaced.StartsWith("\\"))
                        {
                            replaced = replaced.Substring(1);
                        }
                        newFilePath = Path.Combine(dirPath, replaced);
                    }

                    // In preview, no folder is created and no file is moved: every path through
                    // this block ends in continue or break.
                    if (preview)
                    {
                        previewIndex--;
                        outProcess.Add(newFilePath);
                        if (previewIndex >= 0)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Creates the whole target folder chain first, because File.Move does not
                    // create missing folders; File.Move also fails if a file already exists at the
                    // target.
                    Directory.CreateDirectory(Path.GetDirectoryName(newFilePath));
                    File.Move(file, newFilePath);
                }
            }
            else
            {
                // Level 0 forms a second folder from the next segment. For example "115166_02_a"
                // goes into "115166\115166_02_a" split at "_", into "115166\115166_02" split at "_"
                // twice.
                var groupFile0 = group.GroupBy(file => GetPrefix(Path.GetFileNameWithoutExtension(file), splitStr, startIndex + 1));
                foreach (var fileGroup in groupFile0)
                {
                    var prefix1 = fileGroup.Key;
                    // The subfolder name joins both keys with "_" whatever the separator is: with
                    // separator "-", the name "a-b-c" goes to a\a_b-c.
                    var newdirPath = Path.Combine(dirPath, prefix0 + "_" + prefix1);
                    // A name that starts with the separator gives an empty first key, so the
                    // subfolder takes only the second key and gets no leading "_".
                    if(prefix0 == "")
                    {
                        newdirPath = Path.Combine(dirPath, prefix1);
                    }
                    foreach (var file in fileGroup)
                    {
                        // Only the file name is kept, so files with the same name from different
                        // source folders get the same target path.
                        string fileName = Path.GetFileName(file);
                        string newFilePath = Path.Combine(newdirPath, fileName);
                        if (preview)
                        {
                            previewIndex--;
                            outProcess.Add(newFilePath);
                            if (previewIndex >= 0)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(newFilePath));

                        File.Move(file, newFilePath);
                    }
                }
            }

        }

        // The preview list is shown with outPath as its root; after a real run nothing is redrawn.
        if (preview)
        {
            PopulateUIList(resultUITree, outProcess, outPath);
        }

    }

    /// <summary>
    /// 传入字符串Array，可以设定分割符
    /// </summary>
    /// <param name="dirLevel"></param>
    /// <param name="splitStr"></param>
    /// <param name="preview"></param>
    /// <exception cref="ArgumentException"></exception>
    public void OrganizeFiles0(int dirLevel, string[] splitStr, bool preview = true)
    {
        var files = modelList;
        IEnumerable<IGrouping<string, string>> groupedFiles;
        switch (dirLevel)
        {
            // 把同一级别的同名目录合并 需要在同一目录下
            // 一般用于对同模组一级目录消除冗余
            // 可能同父目录下的目录扁平化
            case 0:
                // Here the key is the text before the first match of any separator, because
                // string.Split applies all separators at once: "a-b_c" with ["_","-"] gives "a".
                groupedFiles = files.GroupBy(file => GetPrefix(Path.GetFileNameWithoutExtension(file), splitStr));
                break;
            // 把*_*下的 *.ext 按第一种层级重新分配
            // 一般用于模组分类 主要是针对任务模组 如果是日常那么需要两层
            // 需要拜访在同一目录下
            case 1:
                groupedFiles = files.GroupBy(file => GetPrefix(Path.GetDirectoryName(file).Replace(scanDir, "").Split('\\').ElementAtOrDefault(1) ?? "", splitStr));
                break;
            // 把*_*_*下的 *.ext 按第二种层级重新分配
            // 一般用于二分类 针对整合包的模组 日常还有四层
            // 需要拜访在同一目录下
            case 2:
                groupedFiles = files.GroupBy(file => GetPrefix(Path.GetDirectoryName(file).Replace(scanDir, "").Split('\\').ElementAtOrDefault(2) ?? "", splitStr));
                break;
            default:
                throw new ArgumentException("Invalid dirLevel value.");
        }

        // Same cap as in OrganizeFiles but starting from 20, so 21 paths come before each later
        // loop adds one.
        int previewIndex = 20;

        List<string> outProcess = new List<string>();

        foreach (var group in groupedFiles)
        {

            string prefix0 = group.Key;
            string dirPath = Path.Combine(outPath, prefix0);

            if (dirLevel > 0)
            {
                foreach (var file in group)
                {
                    string newFilePath;
                    if (dirLevel == 2)
                    {
                        // 删除第二级子目录名称
                        var replaced = file.Replace(scanDir, "");
                        if (replaced.StartsWith("\\"))
                        {
                            replaced = replaced.Substring(1);
                        }
                        var dirName0 = replaced.Split('\\')[0];
                        replaced = dirName0 == replaced ? replaced : replaced.Substring(dirName0.Length + 1);
                        newFilePath = Path.Combine(dirPath, replaced);
                    }
                    else
                    {
                        var replaced = file.Replace(scanDir, "");
                        if (replaced.StartsWith("\\"))
                        {
                            replaced = replaced.Substring(1);
                        }
                        newFilePath = Path.Combine(dirPath, replaced);
                    }

                    if (preview)
                    {
                        previewIndex--;
                        outProcess.Add(newFilePath);
                        if (previewIndex >= 0)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(newFilePath));
                    File.Move(file, newFilePath);
                }
            }
            else
            {
                // The second key is only the second part: "a_b_c" with ["_"] gives "b", and a name
                // with no separator gives "".
                var groupFile0 = group.GroupBy(file => GetLevel(Path.GetFileNameWithoutExtension(file), splitStr));
                foreach (var fileGroup in groupFile0)
                {
                    var prefix1 = fileGroup.Key;
                    var newdirPath = Path.Combine(dirPath, prefix0 + "_" + prefix1);
                    if (prefix0 == "")
                    {
                        // An empty first key comes from a name that starts with a separator;
                        // "_b_c" goes to outPath\_b, the first separator followed by the second
                        // key.
                        newdirPath = Path.Combine(dirPath, splitStr[0]+prefix1);
                    }
                    foreach (var file in fileGroup)
                    {
                        string fileName = Path.GetFileName(file);
                        string newFilePath = Path.Combine(newdirPath, fileName);
                        if (preview)
                        {
                            previewIndex--;
                            outProcess.Add(newFilePath);
                            if (previewIndex >= 0)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(newFilePath));

                        File.Move(file, newFilePath);
                    }
                }
            }

        }

        if (preview)
        {
            PopulateUIList(resultUITree, outProcess, outPath);
        }

    }

    /// <summary>
    /// Splits step by step, with the nth separator applied once to the rest; the text after the
    /// last separator is the last segment. Returns segment i, or "" when there are fewer segments.
    /// For example "a_b_c" with ["_"] gives "a" and "b_c": i=1 gives "b_c", i=2 gives "".
    /// </summary>
    private string GetPrefix(string fileName, string[] splitStr, int i)
    {
        if (splitStr == null || splitStr.Length == 0)
        {
            return "";
        }
        List<string> results = new List<string>();
        string input = fileName;

        foreach (string str in splitStr)
        {
            if (!string.IsNullOrEmpty(str))
            {
                // An empty remainder means the name ran out before this separator, so every later
                // segment is empty.
                if (input == "")
                {
                    return "";
                }
                // Only the first occurrence is cut, and a repeated separator in the list cuts the
                // next one: ["_","_"] on "115166_02_a" gives "115166" and "02", leaving "a" as the
                // remainder.
                int index = input.IndexOf(str);
                if (index != -1)
                {
                    string remaining = input.Substring(index + str.Length);
                    results.Add(input.Substring(0, index));
                    input = remaining;
                }
                else
                {
                    results.Add(input);
                    input = "";
                }
                if (i < results.Count)
                {
                    return results[i];
                }
            }
        }
        // After all separators, the remainder is segment number results.Count; any index past it
        // gives "".
        return i == results.Count ? input : "";
    }

    /// <summary>
    /// Returns the text before the first match of any separator, or the whole input when none
    /// occurs.
    /// </summary>
    private string GetPrefix(string input, string[] splitStr)
    {
        return input.Split(splitStr, StringSplitOptions.None).First();
    }

    private string GetLevel(string fileName, string[] splitStr)
    {
        string[] parts = fileName.Split(splitStr, StringSplitOptions.None);
        if (parts.Length <= 1)
        {
            return "";
        }
        return parts[1];
    }

    /// <summary>
    /// Fixed "_" grouping into scanDir itself. A name without "_" has no second part and goes into
    /// a folder named after the name plus "_".
    /// </summary>
    public void OrganizeFiles0()
    {
        // Moves files at once with no preview, into folders under scanDir: "a_b_c.png" goes to
        // scanDir\a\a_b\a_b_c.png. Each folder is created before its files move.
        var files = modelList;

        // Group files by prefix using LINQ
        var groupedFiles = files.GroupBy(file => Path.GetFileNameWithoutExtension(file).Split('_')[0]);

        foreach (var group in groupedFiles)
        {
            string prefix0 = group.Key;
            string dirPath = Path.Combine(scanDir, prefix0);
            Directory.CreateDirectory(dirPath);

            var groupFile0 = group.GroupBy(file => Path.GetFileNameWithoutExtension(file).Split('_').ElementAtOrDefault(1) ?? "");
            foreach (var fileGroup in groupFile0)
            {
                string prefix1 = fileGroup.Key;
                string newdirPath = Path.Combine(dirPath, prefix0 + "_" + prefix1);

                Directory.CreateDirectory(newdirPath);
                foreach (var file in fileGroup)
                {
                    string fileName = Path.GetFileName(file);
                    string newFilePath = Path.Combine(newdirPath, fileName);
                    File.Move(file, newFilePath);
                }
            }
        }
    }

    /// <summary>
    /// Cleared at the start of a scan and set at its successful end; levels 1 and 2 cut it out of
    /// each path, so it must match how the scanned paths begin.
    /// </summary>
    public string scanDir;
    [Header("scan")]
    public Action OnScanCompelted;
    /// <summary>
    /// Scan progress: 0.1 at start, rising in steps, and 1 on success; ScanRootFolderAsync reads it
    /// after the task to tell success from failure.
    /// </summary>
    public float process = 1f;
    public string outPath;

    public Text scanPathText, outPathText;

    /// <summary>
    /// Full paths found by the last scan, with duplicates removed; every organize method reads it.
    /// </summary>
    public List<string> modelList;
    /// <summary>
    /// Shows the path for any dialog result, but scans only when the result is NFD_OKAY. The
    /// callback is built once and reads dirLevel, the lists and the toggles when it runs, not when
    /// it is built.
    /// </summary>
    public void OnSelectRootFolder(nfd.NfdResult r, string path, string[] paths)
    {
        scanPathText.text = "scan path:\n    " + path;

        if (OnScanCompelted == null)
        {
            OnScanCompelted = () =>
            {
                PopulateUIList(UITree, modelList, scanDir);

                // A path entered earlier is kept; only an empty one gets the default, so scanning
                // root gives root\--out.
                if (outPath == "")
                {
                    outPath = Path.Combine(scanDir, "--out");
                }
                outPathText.text = "output path::\n    " + outPath;


                // With preview on, the grouping is worked out right after the scan and shown
                // without moving files, since OrganizeFiles defaults preview to true.
                if (previewToggle.isOn)
                {
                    if (!int.TryParse(splitIndexInput.text, out int startIndex))
                    {
                        Debug.Log("Invalid splitIndexInput value.");
                        return;
                    }
                    OrganizeFiles(dirLevel, splitStrings.ToArray(), startIndex);
                }
            };
        }

        // Started once the callback is set: a scan that ends before its await is reached goes on
        // at once and calls the callback from inside this call.
        if (r == nfd.NfdResult.NFD_OKAY)
        {
            ScanRootFolderAsync(path);
        }
    }

    /// <summary>
    /// Runs the scan on a worker thread, then checks the result and calls the callback. It is
    /// started without being awaited, so the caller returns while the scan runs. Exceptions are
    /// logged inside the task, which leaves process below 1.
    /// </summary>
    private async Task ScanRootFolderAsync(string path)
    {
        await Task.Run(() =>
        {
            try
            {
                ScanFileAndShowProces(path, allowedStrings.ToArray(), renameStrings.ToArray(), topDirToggle.isOn);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        });

        // The scan has ended here: progress short of 1 means it failed (a missing folder or an
        // error), and waiting for it would never end.
        if (process < 1)
        {
            LogMgr.Instance.CreateLogListUI("Scan failed: " + path);
            return;
        }

        if (OnScanCompelted != null)
        {
            OnScanCompelted();
        }
    }

    /// <summary>
    /// Called only after the folder is found to exist, so a missing folder keeps the previous
    /// results.
    /// </summary>
    private void InitData()
    {
        modelList.Clear();
        scanDir = ""; 
    }

    /// <summary>
    /// Files directly in rootDir are always scanned. With topDir false, each subfolder is scanned
    /// with all its descendants and adds 0.9/(n+1) progress: 3 subfolders add 0.225 each, reaching
    /// 0.775 before the final 1.
    /// </summary>
    public void ScanFileAndShowProces(string rootDir, string[] allowedStrings, string[] renameStrings, bool topDir = false)
    {
        process = 0.1f;
        // Returns with process at 0.1, which ScanRootFolderAsync reports as a failed scan.
        if (!Directory.Exists(rootDir))
            return;

        InitData();
        // 扫描文件夹及其子文件夹中的按字符串匹配的文件
        string[] foundFiles = ScanAllowedFile(rootDir, allowedStrings, renameStrings, SearchOption.TopDirectoryOnly);
        if (!topDir)
        {
            var dirs = Directory.GetDirectories(rootDir);
            float progressStep = 0.9f / (dirs.Length + 1);
            foreach (var item in dirs)
            {
                var folderFiles = ScanAllowedFile(item, allowedStrings, renameStrings, SearchOption.AllDirectories);
                process += progressStep;
                foundFiles = foundFiles.Concat(folderFiles).ToArray();
            }
        }

        // A file that more than one pattern matches (such as "*.*" and "*.png") is listed once.
        modelList = foundFiles.Distinct().ToList();

        scanDir = rootDir;
        process = 1;
    }

    /// <summary>
    /// Hands the scan to FileHelper with the given search depth.
    /// </summary>
    public string[] ScanAllowedFile(string rootDir, string[] allowedStrings, string[] renameStrings, SearchOption opt = SearchOption.AllDirectories)
    {
        return FileHelper.ScanAllowedFile(rootDir, allowedStrings, renameStrings, opt);
    }
}
