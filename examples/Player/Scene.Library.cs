// The model library's part of the scene: the model, package-entry and related-file trees
// (FileCtrl), the scan patterns (FileScannerCtrl), the file organizer (FileOrganizer) and the
// window's drop target (FileDragAndDrop).
using SpringGUI;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scene
    {
        /// <summary>
        /// Each panel is a node under Canvas with its controller component added, and the
        /// controller's fields are then pointed at controls made by the helper methods, so the
        /// controller reads and drives those controls by reference.
        /// </summary>
        static partial void BuildLibrary()
        {
            var library = Node("Library", Canvas.transform);
            library.AddComponent<FileDragAndDrop>();
            var files = library.AddComponent<FileCtrl>();
            // Each icon is a separate Blank placeholder, named for the kind of file it marks.
            files.live2dIcon = Blank("live2d");
            files.spineIcon = Blank("spine");
            files.spineJsonIcon = Blank("spineJson");
            files.lpkIcon = Blank("lpk");
            files.isShowModelTree = Toggle("ShowModelTree", library.transform, "Model tree", true);
            // The listener drops the bool it receives and passes the toggle itself to
            // ShownFiletree.
            files.isShowModelTree.onValueChanged.AddListener(_ => files.ShownFiletree(files.isShowModelTree));
            var unpack = Button("UnpackLpk", library.transform, "Unpack");
            unpack.onClick.AddListener(files.__OnUnpackLpk);
            // The field holds the button's GameObject, not the Button, so FileCtrl can show or
            // hide it.
            files.unpackLpkBtn = unpack.gameObject;
            // Hidden until a package opens (FileCtrl shows it).
            unpack.gameObject.SetActive(false);
            Button("PlayAll", library.transform, "Play all").onClick.AddListener(files.OnLoopAllCharacters);
            files.modelTree = Tree("ModelTree", library.transform);
            files.modelTree.process = Slider("Process", files.modelTree.transform);
            files.modelInPackageTree = Tree("PackageTree", library.transform);
            files.relatedFileTree = Tree("RelatedFileTree", library.transform);
            // This is the related-file tree's row template, so these four icons go only on that
            // tree's rows; the model and package trees get none.
            var row = files.relatedFileTree.template;
            row.missIcon = Blank("miss");
            row.animIcon = Blank("anim");
            row.soundIcon = Blank("sound");
            row.textIcon = Blank("text");

            var scanner = Node("Scanner", Canvas.transform).AddComponent<FileScannerCtrl>();
            // In a ToggleGroup, turning one preset on turns the others off; allowSwitchOff also
            // lets the user turn the last one off, leaving no preset chosen.
            var presets = scanner.gameObject.AddComponent<ToggleGroup>();
            presets.allowSwitchOff = true;
            scanner.live2dToggle = Toggle("Live2D", scanner.transform, "Live2D");
            scanner.spineToggle = Toggle("Spine", scanner.transform, "Spine");
            scanner.lpkToggle = Toggle("LPK", scanner.transform, "LPK");
            scanner.prefabToggle = Toggle("Prefab", scanner.transform, "Prefab");
            // When a preset switch turns one toggle off and another on, both fire their listener,
            // so OnValueChanged can run twice for one click.
            foreach (var preset in new[] { scanner.live2dToggle, scanner.spineToggle, scanner.lpkToggle, scanner.prefabToggle })
            {
                preset.group = presets;
                preset.onValueChanged.AddListener(_ => scanner.OnValueChanged());
            }
            // The argument order selects the (Transform, string) overload of ListItem, not the
            // (string, Transform) one that makes action-maker rows.
            scanner.scanStrTemplate = ListItem(Node("ScanList", scanner.transform).transform, "ScanStr");
            scanner.renameStrTemplate = ListItem(Node("RenameList", scanner.transform).transform, "RenameStr");
            scanner.scanStr = Input("ScanInput", scanner.transform);
            scanner.renameStr = Input("RenameInput", scanner.transform);
            Button("Add", scanner.transform, "Add").onClick.AddListener(scanner.AddToList);
            Button("Clear", scanner.transform, "Clear").onClick.AddListener(scanner.ClearList);

            var organizer = Node("Organizer", Canvas.transform).AddComponent<FileOrganizer>();
            var o = organizer.transform;
            organizer.scanStrPrefab = ListItem(Node("ScanList", o).transform, "ScanStr");
            organizer.splitStrPrefab = ListItem(Node("SplitList", o).transform, "SplitStr");
            organizer.scanStr = Input("ScanInput", o);
            organizer.renameStr = Input("RenameInput", o);
            organizer.allowedStrInput = Input("AllowedInput", o);
            organizer.outputPathInput = Input("OutputInput", o);
            organizer.splitStrInput = Input("SplitInput", o);
            organizer.splitIndexInput = Input("SplitIndexInput", o);
            organizer.topDirToggle = Toggle("TopDir", o, "Top folder only");
            // The group is added with the Levels node and fetched back with GetComponent, because
            // Node returns the GameObject. allowSwitchOff keeps its default of false, so one sort
            // level always stays chosen.
            var levels = Node("Levels", o, typeof(ToggleGroup)).transform;
            organizer.fileToggle = Toggle("File", levels, "By file name", true);
            organizer.movPrimaryDirToggle = Toggle("PrimaryDir", levels, "By first folder");
            organizer.movSecondDirToggle = Toggle("SecondDir", levels, "By second folder");
            foreach (var level in new[] { organizer.fileToggle, organizer.movPrimaryDirToggle, organizer.movSecondDirToggle })
                level.group = levels.GetComponent<ToggleGroup>();
            organizer.previewToggle = Toggle("Preview", o, "Preview", true);
            organizer.UITree = Tree("ScanTree", o);
            organizer.resultUITree = Tree("ResultTree", o);
            organizer.scanPathText = Label("ScanPath", o);
            organizer.outPathText = Label("OutPath", o);
            Button("Done", o, "Done").onClick.AddListener(organizer.OnDone);
            Button("Clear", o, "Clear").onClick.AddListener(organizer.ClearList);
        }

        /// <summary>A tree view with its inactive row template, the row's parts its children.</summary>
        static UITree Tree(string name, Transform parent)
        {
            // The row is built as a child of the tree itself, and its parts are wired into the
            // UITreeNode fields before it becomes a template.
            var tree = Node<UITree>(name, parent);
            var row = Node<UITreeNode>("Row", tree.transform);
            row.togImg = Node<Image>("TogImg", row.transform);
            row.text = Label("Text", row.transform);
            row.icon1 = Node<Image>("Icon1", row.transform);
            row.icon2 = Node<Image>("Icon2", row.transform);
            tree.template = row;
            // Template runs only after every part exists. Its return value is not needed, because
            // tree.template already holds the row's UITreeNode.
            Template(row.gameObject);
            return tree;
        }

        /// <summary>A list's "Content" and, beside it, its inactive item template (a Text and a Toggle).</summary>
        static GameObject ListItem(Transform list, string name)
        {
            // Content is made before the template, so each list has both an empty Content and,
            // beside it, its template.
            Node("Content", list);
            return Template(Node(name, list, typeof(Text), typeof(Toggle)));
        }

        /// <summary>A blank placeholder sprite for art the scene does not have.</summary>
        static Sprite Blank(string name)
        {
            // Each call makes its own 4x4 texture; the rect (0, 0, 4, 4) covers all of it, and the
            // pivot (0.5, 0.5) is its centre.
            var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
