// The role show editor's part of the scene: the role show screen (model and picked lists, role info,
// slot button bars, skin/animation bars, the default tap bar), its editor (AdvanceAnimMixer with the
// mixer, tap area maker and action maker tabs), the text prompt, and ModelShow.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scene
    {
        static partial void BuildRoleShow()
        {
            var modelView = Node("ModelView", Canvas.transform);
            // Active at start, as the editor's Awake and Start must have run before a model loads.
            var roleShow = Node("RoleShow", Canvas.transform).transform;

            // Scanned models (modelItem_Prefab's parent's parent is the list ModelShow shows and hides).
            var modelList = Node("ModelList", roleShow).transform;
            var viewport = Node("Viewport", modelList).transform;
            Node("Content", viewport);
            var modelItem = Template(Toggle("ModelItem", viewport, "").gameObject);
            modelItem.AddComponent<ItemBase>();

            // Picked roles, each with its thumbnail (child 0) as the button that switches to it.
            var pickedList = Node("PickedList", roleShow).transform;
            Node("Content", pickedList);
            var pickedItem = Template(Node("PickedItem", pickedList, typeof(CreateThumbnail)));
            Button("Thumbnail", pickedItem.transform);
            Label("Title", pickedItem.transform);

            var interaction = Node("InteractionPanel", roleShow).transform;
            var slotButtons1 = SlotBar("SlotBar1", interaction);
            var slotButtons2 = SlotBar("SlotBar2", interaction);
            var roleInfo = Node("RoleInfoPanel", roleShow);
            var roleName = Label("RoleName", roleInfo.transform);
            var roleStory = Label("RoleInformation", roleInfo.transform);
            var roleInput = Input("RoleInput", roleShow);
            roleInput.gameObject.SetActive(false);

            // Skin and animation bars share one list, as ModelShow saves and restores them together.
            var mixBars = Node("MixBars", roleShow).transform;
            Node("Content", mixBars);
            Node("Content_Anim", mixBars);
            var skinBar = MixBar("SkinBar", mixBars, MixCtrlBarInfo.MixType.SKIN);
            Button("Prev", skinBar.transform, "<");
            Button("Next", skinBar.transform, ">");
            var animBar = MixBar("AnimBar", mixBars, MixCtrlBarInfo.MixType.ANIM);
            animBar.gameObject.AddComponent<Button>();
            var tapDefault = MixBar("TapDefault", roleShow, MixCtrlBarInfo.MixType.TAP, false);

            var mixer = BuildMixer(roleShow);

            var prompt = Node("InputPrompt", Canvas.transform).AddComponent<UISubmitInputField>();
            prompt.inputField = Input("Input", prompt.transform);

            // Made after the editor, so that on a load the editor's handler (which finds the default tap
            // area) runs before ModelShow's, which restores the role's config into it.
            var show = new GameObject("ModelShow").AddComponent<ModelShow>();
            show.ModelView = modelView;
            show.RoleShow = roleShow.gameObject;
            show.modelItem_Prefab = modelItem;
            show.pickedItemTemplate = pickedItem;
            show.AdvanceAnimMixerGo = mixer.gameObject;
            show.inputField = roleInput;
            show.InteractionPanel = interaction.gameObject;
            show.RoleInfoPanel = roleInfo;
            show.RoleName = roleName;
            show.RoleInformation = roleStory;
            show.SlotBtnPrefab1 = slotButtons1;
            show.SlotBtnPrefab2 = slotButtons2;
            show.actionListPrefab = mixer.ActionMaker.GetComponent<ActionMaker>().ActionPrefab;
            show.mixSkinPrefab = skinBar.gameObject;
            show.mixAnimPrefab = animBar.gameObject;
            show.tapAreaPrefab = mixer.TapAreaPrefab;
            show.tapAreaDefault = tapDefault.gameObject;
            mixer.defaultTapAreaCtrl = tapDefault;
            mixer.skinSwitchBar_Temp = skinBar.gameObject;
            mixer.AnimMixBar_T = animBar.gameObject;
        }

        // A bar of slot buttons: the BUTTON template beside its Content, and the drop slot (shown in
        // edit mode only) that adds a button to Content for each item dropped on it.
        static GameObject SlotBar(string name, Transform parent)
        {
            var bar = Node(name, parent).transform;
            var content = Node("Content", bar).transform;
            var button = Template(Slot("SlotButton", bar, SlotType.BUTTON));
            var add = Slot("AddSlot", bar, SlotType.NORMALL);
            add.GetComponent<ItemSlot>().SlotContent = content;
            add.AddComponent<EditModCtrl>();
            return button;
        }

        // An item object as ItemSlot and ItemBase find their parts: an "Icon" image and a "Title".
        static GameObject Slot(string name, Transform parent, SlotType type, ItemType item = ItemType.NONE)
        {
            var go = Node(name, parent, typeof(Image));
            Node<Image>("Icon", go.transform);
            Label("Title", go.transform);
            go.AddComponent<ItemBase>().ItemInfo.ItemType = item;
            go.AddComponent<ItemSlot>().SlotType = type;
            return go;
        }

        // A bar (a template unless told) of the given kind, with the children MixCtrlBar looks up.
        static MixCtrlBar MixBar(string name, Transform parent, MixCtrlBarInfo.MixType type, bool template = true)
        {
            var go = Node(name, parent, typeof(Image));
            if (template) Template(go);
            Node<Image>("Icon", go.transform);
            var bar = go.AddComponent<MixCtrlBar>();
            bar.typeText = Label("Title", go.transform);
            bar.mixCtrlBarInfo.mixType = type;
            // A tap bar sizes its area; a skin or animation bar shows its current item (saved by MixConfig).
            if (type == MixCtrlBarInfo.MixType.TAP) Slider("AreaSlider", go.transform, 0.1f, 3, 1);
            else bar.itemName = Label("ItemName", go.transform);
            return bar;
        }

        // The editor: tab buttons, the skin/animation pick lists, the tap area maker and the action maker.
        static AdvanceAnimMixer BuildMixer(Transform roleShow)
        {
            var go = Node("AdvanceAnimMixer", roleShow, typeof(Image));
            var mixer = go.AddComponent<AdvanceAnimMixer>();
            mixer.bg = go.GetComponent<Image>();
            mixer.mixSkin = Button("MixSkin", go.transform, "Mix skins");
            mixer.mixAnim = Button("MixAnim", go.transform, "Mix animations");
            mixer.tap = Button("Tap", go.transform, "Tap areas");
            mixer.action = Button("Action", go.transform, "Actions");

            var panel = Node("Mixer", go.transform).transform;
            mixer.Mixer = panel.gameObject;
            mixer.groupName = Input("GroupName", panel);
            mixer.DropdownIcons = Dropdown("Icons", panel);
            mixer.skinThumbnail = Toggle("SkinThumbnail", panel, "thumbnails");
            var items = Node("Items", panel).transform;
            Node("Content", items);
            mixer.textItemPrefab = Template(Toggle("AnimItem", items, "").gameObject);
            // Child 1 takes the skin's thumbnail.
            mixer.thumbnailPrefab = Template(Node("SkinItem", items, typeof(Toggle)));
            Label("Label", mixer.thumbnailPrefab.transform);
            Node<Image>("Thumbnail", mixer.thumbnailPrefab.transform).gameObject.SetActive(false);
            var picked = Node("Picked", panel).transform;
            Node("Content", picked);
            mixer.pickedItemTemplate = Template(Toggle("PickedItem", picked, "").gameObject);
            panel.gameObject.SetActive(false);

            panel = Node("TapMaker", go.transform).transform;
            mixer.TapMaker = panel.gameObject;
            mixer.pickSlotToggle = Toggle("PickSlot", panel, "pick parts");
            mixer.displayAreaToggle = Toggle("DisplayArea", panel, "show areas");
            mixer.inputName = Input("SlotName", panel);
            mixer.tapAreaHelper = Node("Helper", panel);
            mixer.tapAreaHelper.SetActive(false);
            mixer.highlightMaterial = new Material(Shader.Find("Spine/Skeleton Fill")) { name = "Highlight" };
            var areas = Node("TapAreas", panel).transform;
            Node("Content", areas);
            var area = MixBar("TapArea", areas, MixCtrlBarInfo.MixType.TAP);
            area.gameObject.AddComponent<Toggle>();
            mixer.TapAreaPrefab = area.gameObject;
            var selected = Node("Selected", panel).transform;
            Node("Content", selected);
            mixer.selectedSlotPrefab = Template(Toggle("SelectedSlot", selected, "").gameObject);
            panel.gameObject.SetActive(false);

            mixer.ActionMaker = BuildActionMaker(go.transform).gameObject;
            return mixer;
        }

        static ActionMaker BuildActionMaker(Transform parent)
        {
            var maker = Node("ActionMaker", parent).AddComponent<ActionMaker>();
            var t = maker.transform;
            maker.Clear = Button("Clear", t, "Clear");
            maker.AddSkin = Button("AddSkin", t, "Skins");
            maker.AddAnim = Button("AddAnim", t, "Animations");
            maker.AddMixedSkin = Button("AddMixedSkin", t, "Mixed skins");
            maker.AddMixedAnim = Button("AddMixedAnim", t, "Mixed animations");
            maker.AddIcon = Button("AddIcon", t, "Icons");
            maker.idleBtn = Button("IdleBtn", t, "Idle");
            maker.timerBtn = Button("TimerBtn", t, "Timer");
            maker.startBtn = Button("StartBtn", t, "Start");
            maker.interactiveBtn = Button("InteractiveBtn", t, "Interaction");
            maker.actionBtn = Button("ActionBtn", t, "Action");
            maker.intervalSlider = Slider("IntervalSlider", t, 0, 60, 5);
            maker.intervalSlider.gameObject.SetActive(false);
            maker.intervalText = Label("IntervalText", t);

            // Items to drop into commands (dragged, never equipped themselves: LIST slots).
            var items = Node("Items", t).transform;
            Node("Content", items);
            maker.itemPrefab = Template(Slot("Item", items, SlotType.LIST));
            maker.itemPrefab.AddComponent<Draggable>();
            var icons = Node("IconList", t).transform;
            Node("Content", icons);
            maker.iconPrefab = Template(Slot("IconItem", icons, SlotType.LIST, ItemType.ICO));
            maker.iconPrefab.AddComponent<Draggable>();
            maker.iconPrefab.AddComponent<FloatUtil>();

            // Command containers, all in one list: the role's action list that ModelShow saves.
            var commands = Node("Commands", t).transform;
            Node("Content", commands);
            maker.idlePrefab = Command("Idle", commands, ItemType.IDLE_COMMAND, "10");
            maker.timerPrefab = Command("Timer", commands, ItemType.TIMER_COMMAND, "5");
            maker.timeAction = maker.timerPrefab.GetComponent<ItemBase>();
            maker.startPrefab = Command("Start", commands, ItemType.START_COMMAND);
            maker.interactivePrefab = Command("Interactive", commands, ItemType.INTERACTION_COMMAND);
            maker.actionPrefab = maker.ActionPrefab = Command("Action", commands, ItemType.NORMAL);
            return maker;
        }

        // A command container template: what is dropped on it shows as a small icon in
        // Container/IconContent, made from Container/smpleItem.
        static GameObject Command(string name, Transform parent, ItemType type, string value = null)
        {
            var go = Template(Slot(name, parent, SlotType.CONTAINER, type));
            if (value != null) go.GetComponent<ItemBase>().ItemInfo.shortInfo.Add(value);
            go.AddComponent<Draggable>();
            var container = Node("Container", go.transform).transform;
            Template(Node("smpleItem", container, typeof(Image)));
            Node("IconContent", container);
            return go;
        }
    }
}
