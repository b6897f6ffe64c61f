// The scene, built in code because Unity scenes are not written: the objects and components the
// program's classes expect, named as the code looks them up, their serialized fields set to
// objects made for them. Each area of the program adds its part in a Scene.*.cs file.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scene
    {
        public static Camera MainCamera { get; private set; }
        public static Canvas Canvas { get; private set; }

        /// <summary>
        /// Runs every part inside Engine.BuildScene in a fixed order. Camera and canvas come first
        /// because every other part parents its widgets to Canvas. BuildManagers runs before
        /// BuildTextures, whose FindObjectOfType&lt;TextureControl&gt; needs the TextureControl
        /// made there. BuildWindows runs last because it searches the scene for AdvanceAnimMixer
        /// and ListUIUtil objects the earlier parts may have made, and reads UIMgr.Instance.
        /// </summary>
        public static void Build()
        {
            Engine.BuildScene(() =>
            {
                BuildCameraAndCanvas();
                BuildManagers();
                BuildAudio();
                BuildSpine();
                BuildTextures();
                BuildRoleShow();
                BuildLibrary();
                BuildLive2D();
                BuildWindows();
            });
        }

        /// <summary>The main camera, the event system and the canvas that every scene has.</summary>
        static void BuildCameraAndCanvas()
        {
            // The "MainCamera" tag is what Camera.main looks up. At z = -10 the camera faces the z
            // = 0 plane, and an orthographic size of 5 shows 10 world units from bottom to top.
            var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            cameraObject.transform.position = new Vector3(0, 0, -10);
            MainCamera = cameraObject.AddComponent<Camera>();
            MainCamera.orthographic = true;
            MainCamera.orthographicSize = 5;
            // Session's Click, Drag and Hover build their PointerEventData on EventSystem.current,
            // so this object has to exist.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // The RectTransform is added at creation so the canvas is a UI root from the start.
            // The GraphicRaycaster lets pointer raycasts reach the canvas's graphics.
            Canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            Canvas.gameObject.AddComponent<GraphicRaycaster>();
            Canvas.gameObject.layer = LayerMask.NameToLayer("UI");
        }

        // Each area's screens and objects (Scene.<Area>.cs).
        static partial void BuildAudio();
        /// <summary>
        /// A partial method that no Scene.*.cs file implements is removed by the compiler together
        /// with its call in Build, so an area with no file simply builds nothing.
        /// </summary>
        static partial void BuildSpine();
        static partial void BuildTextures();
        static partial void BuildRoleShow();
        static partial void BuildLibrary();
        static partial void BuildLive2D();
        static partial void BuildWindows();

        /// <summary>The managers that every screen uses, with the fields the code reads set.</summary>
        static void BuildManagers()
        {
            var spine = new GameObject("SpineCreateControl");
            var control = spine.AddComponent<SpineCreateControl>();
            // Shaders are looked up by name in this order, and the material below takes the first
            // of them.
            control.shaders = new[] { "Spine/Skeleton", "Spine/Skeleton Tint", "Spine/Straight Alpha/Skeleton Fill", "Spine/Skeleton Fill" }
                .Select(Shader.Find).ToArray();
            control.material = new Material(control.shaders[0]) { name = "Spine Material" };
            control.asVoice = spine.AddComponent<AudioSource>();

            var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
            // Three child AudioSources, one per channel, each paired below with a 0..1 volume
            // slider that starts at full volume.
            audio.BGMPlayer = Node("BGMPlayer", audio.transform, typeof(AudioSource)).GetComponent<AudioSource>();
            audio.SEPlayer = Node("SEPlayer", audio.transform, typeof(AudioSource)).GetComponent<AudioSource>();
            audio.VoicePlayer = Node("VoicePlayer", audio.transform, typeof(AudioSource)).GetComponent<AudioSource>();
            var volumes = Node("Volumes", Canvas.transform).transform;
            audio.BGM = Slider("BGM", volumes, 0, 1, 1);
            audio.BGMText = Label("BGMText", volumes);
            audio.SE = Slider("SE", volumes, 0, 1, 1);
            audio.SEText = Label("SEText", volumes);
            audio.Voice = Slider("Voice", volumes, 0, 1, 1);
            audio.VoiceText = Label("VoiceText", volumes);

            var log = new GameObject("LogMgr").AddComponent<LogMgr>();
            log.dialogue = Label("Dialogue", Canvas.transform);
            var logList = Node("LogList", Canvas.transform).transform;
            Node("Content", logList);
            // The row template is made inactive before its "Text" label is added. The label is
            // still a child, so every clone of the template carries it.
            log.logBarPrefab = Template(Node("LogBar", logList));
            Label("Text", log.logBarPrefab.transform);

            var ui = new GameObject("UIMgr").AddComponent<UIMgr>();
            ui.modelIcon = Icon("model");
            ui.skinIcon = Icon("skin");
            ui.animIcon = Icon("anim");
            ui.voiceIcon = Icon("voice");
            ui.dialogueIcon = Icon("dialogue");
            ui.idleIcon = Icon("idle");
            ui.timeIcon = Icon("time");
            ui.startIcon = Icon("start");
            ui.interactionIcon = Icon("interaction");
            ui.mixedSkinIcon = Icon("mixedSkin");
            ui.mixedAnimIcon = Icon("mixedAnim");
            // Unlike the sprites above, the cursor image is loaded as a Texture2D from the same
            // Icons folder.
            ui.interactiveMouse = Resources.Load<Texture2D>("Icons/interactiveMouse");

            var background = Node("Background", Canvas.transform, typeof(RawImage));
            // As the first sibling, the background draws before every other canvas child and so
            // sits behind them.
            background.transform.SetAsFirstSibling();
            background.GetComponent<RawImage>().texture = new Texture2D(4, 4) { name = "Default Background" };
            background.AddComponent<BackgroundComponent>();

            // These managers get no fields set here; other parts look them up or set them later.
            new GameObject("ConfigController").AddComponent<ConfigController>();
            new GameObject("ActionMgr").AddComponent<ActionMgr>();
            new GameObject("ModelManager").AddComponent<ModelManager>();
            new GameObject("TextureControl").AddComponent<TextureControl>();
            new GameObject("LAppModelProxy5").AddComponent<LAppModelProxy5>();
        }

        /// <summary>A blank placeholder icon from src/Resources/Icons, named as the icon is saved.</summary>
        public static Sprite Icon(string name) => Resources.Load<Sprite>("Icons/" + name);

        // Builders of the widgets the scene's parts are made of.
        public static GameObject Node(string name, Transform parent, params Type[] components)
        {
            // The RectTransform is passed to the constructor so the object is a UI node from the
            // start. SetParent with false keeps its local values instead of holding its world
            // position under the new parent.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.layer = LayerMask.NameToLayer("UI");
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>
        /// Adds T through the untyped builder and hands back that component.
        /// </summary>
        public static T Node<T>(string name, Transform parent) where T : Component => Node(name, parent, typeof(T)).GetComponent<T>();

        public static Text Label(string name, Transform parent, string text = "")
        {
            var label = Node<Text>(name, parent);
            label.text = text;
            return label;
        }

        public static Button Button(string name, Transform parent, string caption = null)
        {
            // A null caption adds no child at all. An empty string still adds a "Text" label,
            // which is how the list rows get a label to fill.
            var button = Node(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
            if (caption != null) Label("Text", button.transform, caption);
            return button;
        }

        public static Toggle Toggle(string name, Transform parent, string caption = null, bool on = false)
        {
            // isOn is set while no listener is attached yet, so building the toggle fires no
            // callback; callers add their listeners afterwards.
            var toggle = Node(name, parent, typeof(Toggle)).GetComponent<Toggle>();
            Node<Image>("Checkmark", toggle.transform);
            if (caption != null) Label("Label", toggle.transform, caption);
            toggle.isOn = on;
            return toggle;
        }

        public static Slider Slider(string name, Transform parent, float min = 0, float max = 1, float value = 0)
        {
            // The range is set before the value because a Slider clamps its value to its range.
            // For the Unfold slider (0 to 5), setting the value to 5 before the maximum would
            // clamp it to the default maximum of 1.
            var slider = Node<Slider>(name, parent);
            slider.minValue = min;
            slider.maxValue = max;
            slider.value = value;
            return slider;
        }

        public static InputField Input(string name, Transform parent, string text = "")
        {
            // Gets a "Text" child label and a "Placeholder" label, and the placeholder label
            // becomes the field's placeholder graphic.
            var field = Node(name, parent, typeof(Image), typeof(InputField)).GetComponent<InputField>();
            Label("Text", field.transform);
            field.placeholder = Label("Placeholder", field.transform);
            field.text = text;
            return field;
        }

        public static Dropdown Dropdown(string name, Transform parent)
        {
            var dropdown = Node(name, parent, typeof(Image), typeof(Dropdown)).GetComponent<Dropdown>();
            // The "Label" child becomes the caption that shows the chosen option.
            dropdown.captionText = Label("Label", dropdown.transform);
            return dropdown;
        }

        /// <summary>A list row template: an inactive child, as list code clones it.</summary>
        public static GameObject Template(GameObject template)
        {
            // Deactivating is the whole job: the object stays in the scene as a hidden template
            // for list code to clone.
            template.SetActive(false);
            return template;
        }
    }
}
