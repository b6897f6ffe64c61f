// The program's frame: the side bars and the middle frame between them, the options panel, the
// tooltip panel, docking to the side bar, the camera's zoom, pan and reset, and the generic list.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scene
    {
        static partial void BuildWindows()
        {
            // Side bars 220 wide at the canvas's left and right edges, the middle frame between them;
            // one drag handle (SiderBarCtrl) on the inner edge of each bar.
            var left = Node<RectTransform>("LeftSider", Canvas.transform);
            left.anchorMin = Vector2.zero; left.anchorMax = Vector2.up; left.pivot = new Vector2(0, 0.5f);
            left.sizeDelta = new Vector2(220, 0);
            var right = Node<RectTransform>("RightSider", Canvas.transform);
            right.anchorMin = Vector2.right; right.anchorMax = Vector2.one; right.pivot = new Vector2(1, 0.5f);
            right.sizeDelta = new Vector2(220, 0);
            var middle = Node<RectTransform>("MidleFrame", Canvas.transform);
            middle.anchorMin = Vector2.zero; middle.anchorMax = Vector2.one;
            middle.offsetMin = new Vector2(220, 0); middle.offsetMax = new Vector2(-220, 0);
            var cursor = new Texture2D(32, 32) { name = "ResizeCursor" };
            SiderBarCtrl Handle(RectTransform bar, bool isLeft)
            {
                var handle = Node<SiderBarCtrl>("DragHandle", bar);
                handle.LeftSider = left; handle.RightSider = right; handle.MidleFrame = middle;
                if (isLeft) handle.dragHandleLeft = (RectTransform)handle.transform; else handle.dragHandleRight = (RectTransform)handle.transform;
                handle.customCursorTexture = cursor;
                return handle;
            }
            var leftHandle = Handle(left, true);
            Handle(right, false);
            foreach (var mixer in Object.FindObjectsOfType<AdvanceAnimMixer>(true))
                if (mixer.SiderBarCtrl == null) mixer.SiderBarCtrl = leftHandle;
            right.gameObject.AddComponent<FloatWindow>().sideBarTF = right;

            // The tooltip panel and the panels that FloatUtil opens (the audio and dialogue lists of
            // ListUIUtil, where the scene has them).
            var ui = UIMgr.Instance;
            ui.infoUtil = Node("InfoUtil", Canvas.transform, typeof(Image));
            var infoText = Label("Text", ui.infoUtil.transform);
            ui.infoUtil.SetActive(false);
            foreach (var list in Object.FindObjectsOfType<ListUIUtil>(true))
            {
                if (list.itemPrefab != null && ui.audioListUI == null) ui.audioListUI = list.gameObject;
                if (list.inputField != null && ui.dialogueListUI == null) ui.dialogueListUI = list.gameObject;
            }

            // The options panel: full screen, the three window sizes (one group), hide and quit; a
            // button with a tooltip shows it again.
            var options = Node<Option>("Options", Canvas.transform);
            var sizes = options.gameObject.AddComponent<ToggleGroup>();
            options.fullWindown = Toggle("FullScreen", options.transform, "Full screen");
            options.resolution1920 = Toggle("Resolution1920", options.transform, "1920 x 1080");
            options.resolution1600 = Toggle("Resolution1600", options.transform, "1600 x 900");
            options.resolution1366 = Toggle("Resolution1366", options.transform, "1366 x 768");
            options.resolution1920.group = options.resolution1600.group = options.resolution1366.group = sizes;
            Button("Hide", options.transform, "Hide").onClick.AddListener(options.Hiden);
            Button("Quit", options.transform, "Quit").onClick.AddListener(options.OnQuit);
            var show = Button("OptionsButton", Canvas.transform);
            show.onClick.AddListener(options.Shown);
            var tip = show.gameObject.AddComponent<FloatUtil>();
            tip.information = "Options";
            tip.infoText = infoText;

            // The camera: wheel zoom and drag pan, and the reset to where it starts.
            MainCamera.gameObject.AddComponent<CameraControl>();
            MainCamera.gameObject.AddComponent<CameraResetAction>();

            // The generic list (hidden until SetKey): toggle rows and slider rows, each template
            // beside its "Content"; the rows of a list are one toggle group.
            var generic = Node<ListType2>("GenericList", Canvas.transform);
            var items = Node("Items", generic.transform).transform;
            var rows = Node<ToggleGroup>("Content", items);
            var item = Node<Toggle>("Item", items);
            Node<Image>("Highlight", item.transform).gameObject.SetActive(false);
            Label("Label", item.transform);
            item.group = rows;
            generic.itemPrefab = Template(item.gameObject);
            var sliders = Node("Sliders", generic.transform).transform;
            Node("Content", sliders);
            var slider = Slider("Slider", sliders);
            Label("Label", slider.transform);
            generic.sliderPrefab = Template(slider.gameObject);
            generic.gameObject.SetActive(false);
        }
    }
}
