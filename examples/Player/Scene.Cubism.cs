// The Cubism 5 viewer's own scene (src/Live2D_5), built instead of the main one when the Player starts
// with --cubism: the viewer ("GameObject": CubismViewer, CubismViewerAnimator) and "Canvas" with the
// error dialog and the control UI (the palette dropdown over the parameter, look, auto effect,
// lip/motion sync and motion blending panels). Row templates that the code shows sit inactive beside
// their Content; the ones it clones as they are (prefabs) are kept under the inactive "Prefabs".
using System.Collections.Generic;
using Live2D_5.Cubism.Viewer;
using Live2D_5.Cubism.Viewer.Gems;
using Live2D_5.Cubism.Viewer.Gems.Animating;
using Live2D_5.Cubism.Viewer.Look;
using Live2D_5.Cubism.Viewer.MotionBlending;
using Live2D_5.Cubism.Viewer.MotionSync;
using Live2D_5.Cubism.Viewer.Parameters;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scene
    {
        public static void BuildCubism()
        {
            Engine.BuildScene(() =>
            {
                BuildCameraAndCanvas();

                var viewer = new GameObject("GameObject").AddComponent<CubismViewer>();
                var animator = viewer.gameObject.AddComponent<CubismViewerAnimator>();
                new GameObject("MusicLoader").AddComponent<MusicLoader>();
                var prefabs = new GameObject("Prefabs").transform;
                prefabs.gameObject.SetActive(false);
                var ui = Node("ControlUI", Canvas.transform).transform;

                var dialog = Template(Node("ErrorDialog", Canvas.transform, typeof(Image)));
                dialog.AddComponent<DialogCloser>().Viewer = viewer;
                Label("Message", dialog.transform);
                viewer.ErrorDialog = dialog;

                // Parameters: a row per parameter (slider, typed value, name with its tooltip), Reset.
                var parameters = Node<CubismViewerParameterController>("Parameters", ui);
                parameters.ViewerAnimator = animator;
                Button("ParameterReset", parameters.transform, "Reset");
                var viewport = Node("Viewport", Node("Scroll View", parameters.transform).transform).transform;
                parameters.content = Node("Content", viewport).transform;
                var row = Template(Node("ParameterEntry", viewport, typeof(CubismViewerParameterEntry)));
                var tooltip = Node("Tooltip", prefabs, typeof(Image));
                Label("Text", tooltip.transform);
                Label("Name", row.transform).gameObject.AddComponent<CubismViewerParameterName>().Tooltip = tooltip;
                Slider("Slider", row.transform);
                Input("Value", row.transform);
                parameters.ViewerParameterEntryPrefab = row;

                // Look: a row per parameter (on, reverse, name, axis, weight), Reset, Enable; the look
                // target follows the cursor, or Alt + left button.
                var look = viewer.ViewerLookController = Node<CubismGemLookController>("Look", ui);
                look.ViewerObject = viewer.gameObject;
                look.EnableToggle = Toggle("Enable", look.transform, "Enable", true);
                look.ResetButton = Button("Reset", look.transform, "Reset");
                look.simpleLookAround = Toggle("SimpleLookAround", look.transform, "Look around");
                var target = Node<CubismGemLookTarget>("LookTarget", prefabs);
                target.followCursor = Toggle("FollowCursor", look.transform, "Follow cursor");
                target.alt_leftMouse = Toggle("AltLeftMouse", look.transform, "Alt + left button");
                look.LookTargetPrefab = target.gameObject;
                viewport = Node("Viewport", Node("Scroll View", look.transform).transform).transform;
                look.ItemRootObject = Node("Content", viewport);
                var item = look.ItemPrefab = Template(Node("Item", viewport, typeof(CubismViewerLookParameter)));
                item.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 30);
                Toggle("LookAt", item.transform);
                Toggle("ParameterReverse", item.transform);
                Label("ParameterName", item.transform);
                Choices("SourceAxis", item.transform, "X", "Y");
                Input("Weight", item.transform);

                // Auto effects: breath and blink; a right click on the model shows or hides the UI.
                var effects = viewer.EffectController = Node<CubismGemAutoEffectController>("Effects", ui);
                effects.ViewerObject = viewer.gameObject;
                effects.EyeBlink = Toggle("EyeBlink", effects.transform, "Eye blink");
                effects.Breath = Toggle("Breath", effects.transform, "Breath");
                effects.ControlUI = ui.gameObject;

                // Voice: lip sync from a microphone or clip, or motion sync for a model that has it; the
                // microphone list serves both. The lip sync's sound plays on the viewer, which stays
                // active while another panel is shown.
                var sync = Node<_MotionSyncController>("Sync", ui);
                var microphone = Choices("Microphone", sync.transform);
                sync.micInput = sync.gameObject.AddComponent<MotionSyncMicInput>();
                sync.micInput.Devices = microphone;
                var lip = Node<LipSyncController>("LipSync", sync.transform);
                sync.lipGo = lip.gameObject;
                lip.Viewer = viewer;
                lip.audioSource = viewer.gameObject.AddComponent<AudioSource>();
                lip.masterMixer = new AudioMixer { name = "Master" };
                lip.lipSyncDropdown = microphone;
                microphone.onValueChanged.AddListener(value => lip.MicrophoneSelectedInDropdown(microphone));
                var gain = lip.LipsyncGainSlider = Slider("Gain", lip.transform);
                gain.onValueChanged.AddListener(value => lip.LipsyncGainChanged(gain));
                var smoothing = lip.LipsyncSmoothingSlider = Slider("Smoothing", lip.transform);
                smoothing.onValueChanged.AddListener(value => lip.LipsyncSmoothingChanged(smoothing));
                lip.micoPhoto = Toggle("MouthSync", lip.transform, "Mouth sync");
                Button("Preview", lip.transform, "Preview").onClick.AddListener(lip.ToggleAudioPreview);
                var entry = sync._motionSyncEntrie = Node<_MotionSyncEntry>("MotionSync", sync.transform);
                sync.motionSyncGo = entry.gameObject;
                var e = entry.transform;
                entry.SettingName = Label("SettingName", e);
                entry.BlendRatioSlider = Slider("BlendRatio", e);
                entry.BlendRatioInputField = Input("BlendRatioInput", e);
                entry.SampleRateSlider = Slider("SampleRate", e, 1, 120);
                entry.SampleRateInputField = Input("SampleRateInput", e);
                entry.SmoothingSlider = Slider("Smoothing", e, 1, 100);
                entry.SmoothingInputField = Input("SmoothingInput", e);
                entry.EmphasisObject = Node("Emphasis", e);
                entry.EmphasisSlider = Slider("Slider", entry.EmphasisObject.transform);
                entry.EmphasisInputField = Input("Input", entry.EmphasisObject.transform);
                entry.AudioFileName = Label("AudioFileName", e);
                entry.LoadAudioButton = Button("LoadAudio", e, "Load audio");
                entry.PlayButton = Button("Play", e);
                entry.PlayButton.onClick.AddListener(entry.OnPlay);
                PlayButton(entry.PlayButton, out entry.PlayButtonImage, out entry.PlayButtonStatePlay, out entry.PlayButtonStateStop);

                // Motion blending: the motions of the dropped motion's folder, the play queue, Play, loop,
                // All clear, and the named motion lists.
                var blending = Node<CubismViewerBlendingController>("Blending", ui);
                var b = blending.transform;
                blending.MotionsContentTF = Node("Content", Node("Motions", b).transform).transform;
                blending.BlendingMotionsContentTF = Node("Content", Node("Queue", b).transform).transform;
                blending.IsLoop = Toggle("IsLoop", b, "Loop", true);
                blending.IsLoop.onValueChanged.AddListener(value => blending.OnIsLoopValueChanged());
                blending.PlayButton = Button("Play", b);
                blending.PlayButton.onClick.AddListener(blending.OnClick);
                PlayButton(blending.PlayButton, out blending.PlayButtonImage, out blending.PlayButtonStatePlay, out blending.PlayButtonStateStop);
                blending.AllClearButton = Button("AllClear", b, "All clear");
                blending.AllClearButton.onClick.AddListener(blending.AllClear);
                var lists = blending.SelectedMotionListController = Node<CubismViewerBlendingListController>("Lists", b);
                lists.BlendingController = blending;
                lists.MotionListSelector = Dropdown("Selector", lists.transform);
                lists.MotionListNameInput = Input("Name", lists.transform);
                Button("New", lists.transform, "New").onClick.AddListener(() => lists.SwitchMotionListNameInput(true));
                Button("Save", lists.transform, "Save").onClick.AddListener(lists.SaveMotionList);
                Button("Delete", lists.transform, "Delete").onClick.AddListener(lists.RemoveMotionList);
                var motion = Node<CubismViewerBlendingMotionEntry>("MotionEntry", prefabs);
                motion.IsSelected = Toggle("IsSelected", motion.transform, "");
                motion.WeightSlider = Slider("Weight", motion.transform, 0, 1, 1);
                motion.WeightValue = Label("WeightValue", motion.transform, "1.00");
                motion.BlendMode = Choices("BlendMode", motion.transform, "Overwrite", "Additive");
                blending.MotionEntry = motion.gameObject;
                var queued = Node<CubismViewerBlendingSelectedMotionEntry>("SelectedMotionEntry", prefabs);
                Label("MotionName", queued.transform);
                Label("PlayOrder", queued.transform);
                queued.Weight = Label("Weight", queued.transform);
                queued.BlendMode = Choices("BlendMode", queued.transform, "Overwrite", "Additive");
                blending.SelectedMotionEntry = queued.gameObject;

                // Made last, so that the panels have started before it hides all but the first.
                var palette = Dropdown("Palette", ui).gameObject.AddComponent<CubismViewerPaletteSelector>();
                palette.ViewerComponents = new[] { parameters.gameObject, look.gameObject, effects.gameObject, sync.gameObject, blending.gameObject };
            });
        }

        static Dropdown Choices(string name, Transform parent, params string[] options)
        {
            var dropdown = Dropdown(name, parent);
            dropdown.AddOptions(new List<string>(options));
            return dropdown;
        }

        // A play/stop button: its image shows the play sprite (src/Resources/CubismViewer) until it plays.
        static void PlayButton(Button button, out Image image, out Sprite play, out Sprite stop)
        {
            image = button.GetComponent<Image>();
            image.sprite = play = Resources.Load<Sprite>("CubismViewer/play");
            stop = Resources.Load<Sprite>("CubismViewer/stop");
        }
    }
}
