/*
 * Drives the role show editor through typed Player lines and checks the results in three places:
 * the scene, the Spine animation state, and the model's .cfg.json beside the skeleton. Shared
 * helpers build the common setups, so each test adds only the steps it checks: a shown role,
 * commands filled with dialogue, mixer bars, and a tap area on the cape. Each test starts from its
 * own Play on a fresh copy of the test data. Tests about saving start a second Play to read the
 * config back, as a new program run would.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Viewer.Tests
{
    /// <summary>The role show editor (area 3): its jobs through the Player's scene, then its rules.</summary>
    public class RoleShowTests
    {
        // A fresh Play with the role show open and a copy of the 3.8 hero shown; model = its skeleton.
        static Play ShowRole(out string model)
        {
            // Play.Data copies the whole 3.8 folder to a new temporary folder, so any
            // hero.cfg.json a test writes lands beside this copy and not beside the shared test
            // data.
            model = Path.Combine(Play.Data("spine/3.8"), "hero.json");
            var play = new Play();
            // The role show is opened before the load, and the short wait runs frames so the
            // loaded model is in the scene before the caller looks at it.
            play.Run("call ModelShow ModelShow.OnClickModelShow", $"call SpineCreateControl SpineCreateControl.LoadSpine \"{model}\"", "wait 0.2");
            return play;
        }

        static GameObject Find(string path) => Session.Find(path);
        static string Text(string path) => Find(path).GetComponent<Text>().text;
        /// <summary>
        /// A list's rows sit under its Content child, so childCount and enumeration on this
        /// transform see only the rows.
        /// </summary>
        static Transform Content(string path) => Find(path + "/Content").transform;
        /// <summary>
        /// Dialogue items write their text to this caption; tests reset it to "-" with
        /// LogMgr.ShowDialogue when they need to see only what ran after that point.
        /// </summary>
        static string Caption => Text("Canvas/Dialogue");
        /// <summary>
        /// ChangeExtension on hero.json gives hero.cfg.json in the same folder; the file is read
        /// fresh on each call, so asserts see what was last written.
        /// </summary>
        static JObject Cfg(string model) => JObject.Parse(File.ReadAllText(Path.ChangeExtension(model, ".cfg.json")));
        /// <summary>
        /// World-space height of the shown model's mesh; the skins differ in height, so this value
        /// tells which one is applied.
        /// </summary>
        static float Height => SpineCreateControl.Instance.curControl.curSpineAnimTF.GetComponent<MeshRenderer>().bounds.size.y;

        /// <summary>
        /// The cast to the 3.8 controller only works while the shown model is the 3.8 hero that
        /// ShowRole loads; any other controller type makes it throw.
        /// </summary>
        static Spine.AnimationState State => ((SpineCreateControl38)SpineCreateControl.Instance.curControl).spineAnimation.state;

        // The named command made, then a dialogue item typed for each text and dropped into it.
        static void Command(Play play, string button, string container, params string[] texts)
        {
            // Clicking the maker's button adds a command row named container(Clone) to Commands,
            // which the drags below use as their target.
            play.Run($"click ActionMaker/{button}");
            // Typing into DialogueInput adds a row named TEXT_DIALOGUE, and dragging that row onto
            // the command puts the dialogue into it, one item per text, in order.
            foreach (var text in texts) play.Run($"type DialogueList/DialogueInput {text}", $"drag DialogueList/Content/{text}_DIALOGUE Commands/Content/{container}(Clone)");
        }

        // Mixed groups made in the mixer: a skin bar of both skins set to "alt", an animation bar of both animations.
        static void MixBars(Play play)
        {
            // The same toggle line is sent twice and turns on both skin rows, as the later item
            // name "default alt _MIXSKIN" shows. Clicking Next once then leaves the new bar on
            // alt.
            play.Run("click AdvanceAnimMixer/MixSkin", "wait 0.1", "toggle Mixer/Items/Content/SkinItem(Clone) on",
                "toggle Mixer/Items/Content/SkinItem(Clone) on", "type Mixer/GroupName Outfit", "call AdvanceAnimMixer AdvanceAnimMixer.OnClickCreate",
                "wait 0.1", "click MixBars/Content/SkinBar(Clone)/Next", "click AdvanceAnimMixer/MixAnim", "wait 0.1");
            // The animation rows are switched on directly on their Toggle components, all of them,
            // so the group holds idle and walk in list order.
            foreach (Transform row in Content("Mixer/Items")) row.GetComponent<Toggle>().isOn = true;
            play.Run("type Mixer/GroupName Dance", "call AdvanceAnimMixer AdvanceAnimMixer.OnClickCreate", "wait 0.1", "click AdvanceAnimMixer/Action");
        }

        // The cape picked (the parts unfolded so that the pointer is over it alone) and made a tap
        // area (returned); or deselected by a second click before picking ends (none returned).
        static GameObject TapArea(Play play, bool deselect = false)
        {
            // With PickSlot on, a click on the model picks the slot under the pointer into the
            // Selected list.
            play.Run("click AdvanceAnimMixer/Tap", "toggle TapMaker/PickSlot on");
            SpineCreateControl.Instance.curControl.UnfoldingSlot(2);
            play.Run("wait 0.1");
            var at = Camera.main.WorldToScreenPoint(Find("hero.json/cape").GetComponent<BoxCollider2D>().bounds.center);
            // InvariantCulture keeps a dot as the decimal separator, so the mouse line reads the
            // same under any system culture.
            play.Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", at.x, at.y), "key Mouse0");
            Assert.Equal("cape", Text("Selected/Content/SelectedSlot(Clone)/Label"));
            // A second click on the same slot, made while picking is still on, takes it back out
            // of the Selected list.
            if (deselect) play.Run("key Mouse0");
            // Turning picking off makes tap areas from what is still selected; after a deselect
            // nothing is left to make one from.
            play.Run("toggle TapMaker/PickSlot off", "wait 0.1");
            return deselect ? null : Find("hero.json/cape");
        }

        /// <summary>
        /// Writes a half-second tone into its own fresh 3.8 copy and returns the path; callers pass
        /// the folder to the voice list, so each call gives a new voice folder.
        /// </summary>
        static string Wav(string name)
        {
            var path = Path.Combine(Play.Data("spine/3.8"), name + ".wav");
            File.WriteAllBytes(path, Play.Wav(0.5f));
            return path;
        }

        [Fact]
        public void PickedRolesShowThumbnailsAndSwitchingLoadsEachWithItsConfig()
        {
            var play = new Play();
            // Both folders hold a hero.json, so the two roles differ only by folder; mocFile, the
            // full path, tells them apart below.
            string hero = Play.Data("spine/3.8"), knight = Play.Data("spine/4.0");
            play.Run("call ModelShow ModelShow.OnClickModelShow");
            // NFD_OKAY followed by the path plays the folder dialog's result; each folder lists
            // one model row, and toggling it adds that role to the picked list.
            foreach (var root in new[] { hero, knight })
                play.Run($"call ConfigController ConfigController.OnSelectRootFolder NFD_OKAY \"{root}\" null", "wait 0.1",
                    "toggle ModelList/Viewport/Content/ModelItem(Clone) on", "wait 0.2");
            var picked = Content("PickedList");
            Assert.Equal(2, picked.childCount);
            foreach (Transform row in picked) Assert.NotNull(row.GetChild(0).GetComponent<Image>().sprite);

            // The first switch, with no role shown before it.
            play.Run("click PickedList/Content/PickedItem(Clone)/Thumbnail", "wait 0.2", "call ModelShow ModelShow.SetRoleNameText Hero", "call ModelShow ModelShow.OverrideConfigFile");
            Assert.Equal(Path.Combine(hero, "hero.json"), SpineCreateControl.Instance.curControl.mocFile);
            // NextModel shows the second picked role, which gets its own name and its own config
            // in the knight folder.
            play.Run("call ModelShow ModelShow.NextModel", "wait 0.2", "call ModelShow ModelShow.SetRoleNameText Knight", "call ModelShow ModelShow.OverrideConfigFile");
            Assert.Equal(Path.Combine(knight, "hero.json"), SpineCreateControl.Instance.curControl.mocFile);
            // Going back and forward again reads each role's name from its own config, so Hero and
            // Knight come back after each switch.
            play.Run("call ModelShow ModelShow.PrevModel", "wait 0.2");
            Assert.Equal("Hero", Text("RoleInfoPanel/RoleName"));
            play.Run("call ModelShow ModelShow.NextModel", "wait 0.2");
            Assert.Equal("Knight", Text("RoleInfoPanel/RoleName"));
        }

        [Fact]
        public void A21RolesThumbnailIsMadeWhileAnotherRoleIsShownAndOpensNothing()
        {
            var play = ShowRole(out var model);
            var old = Play.Data("spine/2.1");
            // The 2.1 role is picked while the hero from ShowRole is still shown.
            play.Run($"call ConfigController ConfigController.OnSelectRootFolder NFD_OKAY \"{old}\" null", "wait 0.1",
                "toggle ModelList/Viewport/Content/ModelItem(Clone) on", "wait 0.2");
            Assert.NotNull(Content("PickedList").GetChild(0).GetChild(0).GetComponent<Image>().sprite);
            // Making its thumbnail writes no config into the 2.1 copy, and the hero stays the
            // loaded model.
            Assert.False(File.Exists(Path.Combine(old, "hero.cfg.json")));
            Assert.Equal(model, SpineCreateControl.Instance.curControl.mocFile);
        }

        [Fact]
        public void NameAndStoryComeFromThePromptAndAreSavedAndEditModeHidesTheEditPanels()
        {
            var play = new Play();
            var dir = Play.Data("spine/3.8");
            play.Run("call ModelShow ModelShow.OnClickModelShow", $"call ConfigController ConfigController.OnSelectRootFolder NFD_OKAY \"{dir}\" null",
                "wait 0.1", "toggle ModelList/Viewport/Content/ModelItem(Clone) on", "wait 0.2", "click PickedList/Content/PickedItem(Clone)/Thumbnail", "wait 0.2");
            // ModifyRoleName opens the prompt and sets isInputFiledOcuppy; both are undone once
            // the prompts have been answered.
            play.Run("call ModelShow ModelShow.ModifyRoleName");
            Assert.True(Find("InputPrompt").activeSelf);
            Assert.True(GameManager.Game_Input.isInputFiledOcuppy);
            // Each typed line answers the open prompt: the first gives the name, then
            // ModifyRoleStory opens a second prompt whose text becomes the role information.
            play.Run("type InputPrompt/Input \"Sir Hero\"", "call ModelShow ModelShow.ModifyRoleStory", "type InputPrompt/Input \"Of the north.\"");
            Assert.False(Find("InputPrompt").activeSelf);
            Assert.False(GameManager.Game_Input.isInputFiledOcuppy);
            Assert.Equal("Of the north.", Text("RoleInfoPanel/RoleInformation"));
            // The picked role is labelled with the name entered, not the one before it.
            Assert.Equal("Sir Hero", Text("PickedList/Content/PickedItem(Clone)/Title"));

            // The edits reach disk only through OverrideConfigFile, which writes the config that
            // Cfg then reads beside hero.json.
            play.Run("call ModelShow ModelShow.OverrideConfigFile");
            var cfg = Cfg(Path.Combine(dir, "hero.json"));
            Assert.Equal("Sir Hero", (string)cfg["roleName"]);
            Assert.Equal("Of the north.", (string)cfg["roleInformation"]);

            // Ending edit mode hides the mixer and the slot bar's add button; starting it again
            // shows the add button.
            play.Run("call ModelShow ModelShow.OnEditFinish");
            Assert.False(Find("RoleShow/AdvanceAnimMixer").activeSelf);
            Assert.False(Find("SlotBar1/AddSlot").activeSelf);
            play.Run("call ModelShow ModelShow.OnEditStart");
            Assert.True(Find("SlotBar1/AddSlot").activeSelf);
        }

        [Fact]
        public void ItemsDroppedIntoACommandMakeOneActionThatAClickRuns()
        {
            var play = ShowRole(out _);
            var voices = Path.GetDirectoryName(Wav("hello"));
            // AddSkin and AddAnim list a row per skin and per animation of the hero. The voice
            // list reads the given folder's .wav files, one row per file, named without its
            // extension.
            play.Run("click ActionMaker/AddSkin", "click ActionMaker/AddAnim", $"call VoiceList ListUIUtil.OnValueChanged \"{voices}\"");
            Assert.Equal(new[] { "default_SKIN", "alt_SKIN", "idle_ANIM", "walk_ANIM" }, Content("ActionMaker/Items").Cast<Transform>().Select(t => t.name));
            Assert.Equal("hello", Content("VoiceList").GetChild(0).name);
            play.Run("click ActionMaker/AddIcon");
            // The icon list holds 12 icons; the play icon is not among them, so no icon's
            // information reads play.
            Assert.Equal(12, Content("ActionMaker/IconList").childCount);
            Assert.DoesNotContain(Content("ActionMaker/IconList").Cast<Transform>(), t => t.GetComponent<FloatUtil>().information == "play");

            // The command starts with one dialogue item, then an animation and a voice are dropped
            // on it. Its title joins the kinds in the order they went in.
            Command(play, "ActionBtn", "Action", "Hello");
            play.Run("drag Items/Content/walk_ANIM Commands/Content/Action(Clone)", "drag VoiceList/Content/hello Commands/Content/Action(Clone)");
            var action = Find("Commands/Content/Action(Clone)").transform;
            Assert.Equal("DIALOGUEANIMVOICE", Text("Commands/Content/Action(Clone)/Title"));
            // One small icon per dropped item, each with its kind's icon; the command's own icon unchanged.
            var icons = action.Find("Container/IconContent").Cast<Transform>().Skip(1).Select(t => t.GetComponent<Image>().sprite?.name);
            Assert.Equal(new[] { "dialogue", "anim", "voice" }, icons);
            Assert.Null(action.Find("Icon").GetComponent<Image>().sprite);
            // Dropped items join the command's own item rather than adding ItemBase components of
            // their own, so one remains.
            Assert.Single(action.GetComponents<ItemBase>());

            // One click runs all three parts: walk on track 0, the caption, and the voice. Until
            // gives the clip real time to start playing.
            play.Run("click Commands/Content/Action(Clone)");
            Assert.Equal("walk", State.GetCurrent(0).Animation.Name);
            Assert.Equal("Hello", Caption);
            Assert.True(play.Until(() => AudioManager.Instance.VoicePlayer.isPlaying));
        }

        [Fact]
        public void TheSameVoiceFileIsListedOnce()
        {
            var play = ShowRole(out _);
            var voices = Path.GetDirectoryName(Wav("hello"));
            // The same folder is read twice; the second pass finds hello.wav already listed and
            // adds no row.
            for (int i = 0; i < 2; i++) play.Run($"call VoiceList ListUIUtil.OnValueChanged \"{voices}\"");
            Assert.Equal(1, Content("VoiceList").childCount);
        }

        [Fact]
        public void StartActionRunsWhenTheRoleLoadsTimerAndIdleActionsAfterTheirIntervals()
        {
            var play = ShowRole(out var model);
            // The start command holds Welcome. The timer's slider is set to 7, the same 7 seconds
            // the test waits for Tick. The idle command holds Sleepy.
            Command(play, "StartBtn", "Start", "Welcome");
            play.Run("click ActionMaker/TimerBtn", "slide ActionMaker/IntervalSlider 7");
            Command(play, "TimerBtn", "Timer", "Tick");
            Command(play, "IdleBtn", "Idle", "Sleepy");
            // Saving, then loading the same model again, runs the start action, so Welcome shows
            // right after the load.
            play.Run("call ModelShow ModelShow.OverrideConfigFile", $"call SpineCreateControl SpineCreateControl.LoadSpine \"{model}\"", "wait 0.1");
            Assert.Equal("Welcome", Caption);
            play.Run("wait 7");
            Assert.Equal("Tick", Caption);
            // Idle 10 s after the load (no input since), then 10 s after a key again.
            play.Run("call LogMgr LogMgr.ShowDialogue -", "wait 3.3");
            Assert.Equal("Sleepy", Caption);
            // The key at about 10.4 s restarts the idle count. After 3.6 s more, near 14 s, the
            // timer's second 7 s tick has run.
            play.Run("key Space", "call LogMgr LogMgr.ShowDialogue -", "wait 3.6");
            Assert.Equal("Tick", Caption);
            // By about 19.6 s neither action has fired: the next tick is due at 21 s and idle at
            // about 20.4 s. The one-second wait then passes the idle point but not the tick.
            play.Run("call LogMgr LogMgr.ShowDialogue -", "wait 5.6");
            Assert.Equal("-", Caption);
            play.Run("wait 1");
            Assert.Equal("Sleepy", Caption);
        }

        [Fact]
        public void SkinBarSwitchesTheCombinedSkinAndAnAnimationBarPlaysItsGroup()
        {
            var play = ShowRole(out _);
            // Height with the default skin, taken before any bar changes it.
            var setup = Height;
            MixBars(play);
            Assert.Equal("alt", Text("MixBars/Content/SkinBar(Clone)/ItemName"));
            // The new skin bar is on alt, which makes the mesh more than 0.1 taller.
            Assert.True(Height > setup + 0.1f);
            // Next moves the bar on from alt, and the height returns to its first value to three
            // decimals.
            play.Run("click MixBars/Content/SkinBar(Clone)/Next");
            Assert.Equal(setup, Height, 3);
            // The animation bar's group plays each animation on its own track, in the group's
            // order.
            Assert.Equal(new[] { "idle", "walk" }, new[] { 0, 1 }.Select(i => State.GetCurrent(i).Animation.Name));

            play.Run("click ActionMaker/AddMixedSkin", "click ActionMaker/AddMixedAnim");
            // Mixed groups enter the item list under their members' names joined with spaces,
            // followed by a kind suffix.
            Assert.Equal(new[] { "default alt _MIXSKIN", "idle walk _MIXANIM" }, Content("ActionMaker/Items").Cast<Transform>().Select(t => t.name));

            // A group's "<Empty>" empties its track, which the first bar's walk held.
            play.Run("click AdvanceAnimMixer/MixAnim", "wait 0.1", "toggle Mixer/Items/Content/AnimItem(Clone)[1] on", "call AdvanceAnimMixer AdvanceAnimMixer.OnAddEmptyPlaceholder",
                "wait 0.1", "type Mixer/GroupName Still", "call AdvanceAnimMixer AdvanceAnimMixer.OnClickCreate", "wait 0.1");
            // The group made of walk, the second row, and an <Empty> placeholder puts walk on
            // track 0. Track 1 held walk from the first bar and now gets the runtime's empty
            // animation, named <empty>.
            Assert.Equal(new[] { "walk", "<empty>" }, new[] { 0, 1 }.Select(i => State.GetCurrent(i).Animation.Name));
        }

        [Fact]
        public void ReturningAPickedAnimationLeavesTheModelsAnimationListAlone()
        {
            var play = ShowRole(out _);
            play.Run("click AdvanceAnimMixer/MixAnim", "wait 0.1", "toggle Mixer/Items/Content/AnimItem(Clone) on",
                "call AdvanceAnimMixer AdvanceAnimMixer.OnAddEmptyPlaceholder", "wait 0.1", "toggle Mixer/Picked/Content/PickedItem(Clone) on", "wait 0.1");
            // Toggling the picked row on sends it back out of the picked list; the model's anims2
            // still holds both animations in order.
            Assert.Equal(new[] { "idle", "walk" }, SpineCreateControl.Instance.anims2);
        }

        [Fact]
        public void AnArmedInteractionRunsWhenItsTapAreaIsTapped()
        {
            var play = ShowRole(out _);
            Command(play, "InteractiveBtn", "Interactive", "Ouch");
            // Dropping the command on the add button makes a slot button for it under
            // SlotBar1/Content.
            play.Run("drag Commands/Content/Interactive(Clone) SlotBar1/AddSlot");
            var part = TapArea(play);
            // The picked cape becomes a TAPAREA slot, and its tap area row is titled with the slot
            // name.
            Assert.Equal(SlotType.TAPAREA, part.GetComponent<ItemSlot>().SlotType);
            Assert.Equal("cape", Text("TapAreas/Content/TapArea(Clone)/Title"));
            var size = part.GetComponent<BoxCollider2D>().size;
            // The area slider scales the collider size: at 2, both sides double.
            play.Run("slide TapAreas/Content/TapArea(Clone)/AreaSlider 2");
            Assert.Equal(size * 2, part.GetComponent<BoxCollider2D>().size);

            // The interaction is dropped on the cape, but a tap made without pressing its slot
            // button first leaves the caption empty.
            play.Run("click AdvanceAnimMixer/Action", "drag Commands/Content/Interactive(Clone) hero.json/cape", "click hero.json/cape");
            Assert.Equal("", Caption);
            // Pressing the slot button sets resetMouse. The next tap on the cape runs Ouch and
            // clears both curInteration and resetMouse.
            play.Run("click SlotBar1/Content/AddSlot(Clone)");
            Assert.True(ActionMgr.Instance.resetMouse);
            play.Run("click hero.json/cape");
            Assert.Equal("Ouch", Caption);
            Assert.Null(ActionMgr.Instance.curInteration);
            Assert.False(ActionMgr.Instance.resetMouse);
        }

        [Fact]
        public void APartDeselectedWhilePickingLeavesTheListAndIsNoTapArea()
        {
            var play = ShowRole(out _);
            TapArea(play, deselect: true);
            // After the deselect, neither the Selected list nor the tap area list has a row.
            Assert.Equal(0, Content("TapMaker/Selected").childCount);
            Assert.Equal(0, Content("TapMaker/TapAreas").childCount);
        }

        [Fact]
        public void RoleConfigIsWrittenReadBackOnTheNextLoadsAndDeleted()
        {
            var play = ShowRole(out var model);
            play.Run("call ModelShow ModelShow.SetRoleNameText Hero");
            Command(play, "InteractiveBtn", "Interactive", "Ouch");
            play.Run("drag Commands/Content/Interactive(Clone) SlotBar1/AddSlot");
            MixBars(play);
            TapArea(play);
            // Every setting made above is written by this one OverrideConfigFile call.
            play.Run("click AdvanceAnimMixer/Action", "drag Commands/Content/Interactive(Clone) hero.json/cape", "call ModelShow ModelShow.OverrideConfigFile");
            var keys = new[] { "roleName", "roleInformation", "slotBtnItems1", "slotBtnItems2", "actionListItems", "mixSkinBars", "tapAreaBars",
                "defaultTapBar", "tapListItems", "defaultTapItem", "selectedMixSkinDict_json", "mixedAnims", "BG", "BGM" };
            // All fourteen keys are present, BG and BGM included, although this test sets neither;
            // the key is the failure message.
            Assert.All(keys, key => Assert.True(Cfg(model).ContainsKey(key), key));

            // The next program run, then a load of the same role again in it: all of it back, once.
            play = new Play();
            // Two loads in the same program run: the second load of the same role must not add a
            // second slot button, skin bar or mixed animation.
            for (int run = 0; run < 2; run++)
            {
                // Each pass resets the caption, opens the role show, loads, waits a second and
                // saves again, so the config read below is the one written after that load.
                play.Run("call LogMgr LogMgr.ShowDialogue -", "call ModelShow ModelShow.OnClickModelShow", $"call SpineCreateControl SpineCreateControl.LoadSpine \"{model}\"", "wait 1", "call ModelShow ModelShow.OverrideConfigFile");
                Assert.Equal("Hero", Text("RoleInfoPanel/RoleName"));
                // Only active children are counted, so exactly one slot button is shown in
                // SlotBar1.
                Assert.Equal(1, Content("InteractionPanel/SlotBar1").Cast<Transform>().Count(t => t.gameObject.activeSelf));
                Assert.Equal("alt", Text("MixBars/Content/SkinBar(Clone)/ItemName"));
                Assert.Equal("cape", Text("TapAreas/Content/TapArea(Clone)/Title"));
                var cfg = Cfg(model);
                // selectedMixSkinDict_json holds a JSON array inside a string; its single entry's
                // Value is the skin picked on the bar.
                Assert.Equal("alt", (string)JArray.Parse((string)cfg["selectedMixSkinDict_json"]).Single()["Value"]);
                Assert.Single(cfg["mixedAnims"]);
                // The restored slot button arms the restored interaction, so a tap on the cape
                // shows Ouch again.
                play.Run("click SlotBar1/Content/SlotButton(Clone)", "click hero.json/cape");
                Assert.Equal("Ouch", Caption);
            }

            play.Run("call ModelShow ModelShow.DelConfigFile");
            Assert.False(File.Exists(Path.ChangeExtension(model, ".cfg.json")));
        }

        [Fact]
        public void MixConfigFileRecreatesTheBarsItHolds()
        {
            var play = new Play();
            var dir = Play.Data("spine/3.8");
            // OnSelectModel_i 0 loads the first model of the chosen folder.
            play.Run($"call ConfigController ConfigController.OnSelectRootFolder NFD_OKAY \"{dir}\" null", "call ConfigController ConfigController.OnSelectModel_i 0", "wait 0.2");
            // A skin group is made and OnCreateJsonFile is called before any file is chosen;
            // opening the skin mixer again then leaves RoleShow/MixBars empty.
            play.Run("click AdvanceAnimMixer/MixSkin", "wait 0.1", "toggle Mixer/Items/Content/SkinItem(Clone) on", "type Mixer/GroupName Outfit",
                "call AdvanceAnimMixer AdvanceAnimMixer.OnClickCreate", "call AdvanceAnimMixer AdvanceAnimMixer.OnCreateJsonFile", "click AdvanceAnimMixer/MixSkin", "wait 0.1");
            Assert.Equal(0, Content("RoleShow/MixBars").childCount);

            var file = Path.Combine(dir, "hero.mixConfig");
            // Choosing hero.mixConfig and saving writes MixCtrlBarStructs; the skin bar then shows
            // again, titled Outfit, with only default in its pickedList.
            play.Run($"call AdvanceAnimMixer AdvanceAnimMixer.OnSelectJsonFilePath NFD_OKAY \"{file}\" null", "wait 0.1", "call AdvanceAnimMixer AdvanceAnimMixer.OnCreateJsonFile");
            Assert.Equal("Outfit", Text("MixBars/Content/SkinBar(Clone)/Title"));
            var bar = JObject.Parse(File.ReadAllText(file))["MixCtrlBarStructs"].Single();
            Assert.Equal(new[] { "default" }, bar["pickedList"].Values<string>());

            // An animation bar saved, the mixer opened again and the file loaded: the bar shows once.
            play.Run("click AdvanceAnimMixer/MixAnim", "wait 0.1", "toggle Mixer/Items/Content/AnimItem(Clone) on", "type Mixer/GroupName Dance",
                "call AdvanceAnimMixer AdvanceAnimMixer.OnClickCreate", "call AdvanceAnimMixer AdvanceAnimMixer.OnCreateJsonFile", "click AdvanceAnimMixer/MixAnim",
                $"call AdvanceAnimMixer AdvanceAnimMixer.OnSelectJsonFilePath NFD_OKAY \"{file}\" null", "wait 0.1");
            // Exactly one row remains under MixBars, the animation bar, with no second copy from
            // the file load.
            Assert.Equal(new[] { "AnimBar(Clone)" }, Content("RoleShow/MixBars").Cast<Transform>().Select(t => t.name));
        }

        [Fact]
        public void RightClickDeletesItemsInEditModeOnly()
        {
            var play = ShowRole(out _);
            // The right click comes after edit mode has ended and the skin mixer is open; the
            // command stays.
            play.Run("click ActionMaker/ActionBtn", "call ModelShow ModelShow.OnEditFinish", "call AdvanceAnimMixer AdvanceAnimMixer.OnMixSkin",
                "click Commands/Content/Action(Clone) right", "wait 0.1");
            Assert.Equal(1, Content("ActionMaker/Commands").childCount);
            // Back in edit mode, the same right click removes the command once a frame has run.
            play.Run("call ModelShow ModelShow.OnEditStart", "click Commands/Content/Action(Clone) right", "wait 0.1");
            Assert.Equal(0, Content("ActionMaker/Commands").childCount);
        }

        [Theory]
        [InlineData("")]
        [InlineData("{\"model\":\"hero.json\"}")]
        public void AConfigFileHoldingNoRoleLeavesTheRoleAsItWasAndTheLoadGoesOn(string text)
        {
            // The theory passes an empty config, then one that names the model but holds no role
            // fields.
            var model = Path.Combine(Play.Data("spine/3.8"), "hero.json");
            File.WriteAllText(Path.ChangeExtension(model, ".cfg.json"), text);
            var play = new Play();
            play.Run("call ModelShow ModelShow.SetRoleNameText Hero");
            // The load goes through ModelManager's queue, and Until waits until isLoading clears.
            ModelManager.Instance.LoadModel_EnterQueue(model, null, false);
            Assert.True(play.Until(() => !ModelManager.Instance.isLoading));
            // Saving after the load still writes the name set before it, so the config without
            // role fields did not reset the role.
            play.Run("call ModelShow ModelShow.OverrideConfigFile");
            Assert.Equal("Hero", (string)Cfg(model)["roleName"]);
        }

        [Fact]
        public void ARestoredSlotButtonKeepsItsActionWhenNewActionsAreMade()
        {
            var play = ShowRole(out var model);
            // A first action deleted, so that the kept one has the second id.
            Command(play, "ActionBtn", "Action", "A");
            play.Run("click Commands/Content/Action(Clone) right", "wait 0.1");
            Command(play, "ActionBtn", "Action", "B");
            // B goes onto a slot button and everything is saved; B holds the second id, since A
            // was made first.
            play.Run("drag Commands/Content/Action(Clone) SlotBar1/AddSlot", "call ModelShow ModelShow.OverrideConfigFile");

            play = new Play();
            // A new run loads the saved role; the interactive command made next must not take the
            // restored button's id.
            play.Run($"call SpineCreateControl SpineCreateControl.LoadSpine \"{model}\"", "wait 0.2");
            Command(play, "InteractiveBtn", "Interactive", "C");
            // The restored button still runs B, and the new command runs its own C.
            play.Run("click SlotBar1/Content/SlotButton(Clone)");
            Assert.Equal("B", Caption);
            play.Run("click Commands/Content/Interactive(Clone)");
            Assert.Equal("C", Caption);
        }

        [Fact]
        public void SampleActionListReadsAsAnIdleAnimationItem()
        {
            var play = new Play();
            // TryCreateAction reads the sample action list into rolePhaseInfo.actionListItems,
            // which holds exactly one item.
            play.Run("call ModelShow ModelShow.TryCreateAction");
            var item = ModelShow.Instance.rolePhaseInfo.actionListItems.Single();
            // Saved as 19, the number the sample gives an idle command.
            Assert.Equal(ItemType.IDLE_COMMAND, item.ItemType);
            // The name and the id come straight from the sample's entry.
            Assert.Equal(("IDLE:ANIM", "1000"), (item.name, item.id));
        }
    }
}
