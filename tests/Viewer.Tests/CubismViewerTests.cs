/*
 * Drives the Cubism 5 viewer through the Play harness started with cubism: true. Open drops the
 * sample model from a fresh copy of the live2d5 data folder, and small helpers read parameter
 * values, part opacities, label texts and toggle states from the scene by path. A bracketed index
 * in a path such as "Slider[0]" picks the n-th row of a panel. The tests cover loading a good or
 * bad model, parameter rows, part opacity driven by blending, keeping the window size between
 * starts, saving and loading panel states while panels are hidden or shown, and the palette
 * showing a single panel.
 */
using System;
using System.IO;
using System.Linq;
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Viewer;
using Live2D_5.Cubism.Viewer.MotionBlending;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Viewer.Tests
{
    /// <summary>The Cubism 5 viewer (--cubism): opening a model, the parameter panel, part opacity,
    /// the window size and the panels' states, the palette.</summary>
    public class CubismViewerTests
    {
        /// <summary>
        /// Prefix for the parameter panel's rows. Going by these tests, row 0 is ParamAngleX, 1 is
        /// ParamAngleY, 2 is ParamEyeLOpen, 5 is ParamEyeBallY and 8 is ParamMouthOpenY.
        /// </summary>
        const string Row = "ParameterEntry(Clone)/";

        // A cubism Player with the test model dropped on it; data is the copy of its folder.
        static Play Open(out string data)
        {
            var play = new Play(cubism: true);
            data = Play.Data("live2d5");
            play.Run($"drop {data}/sample.model3.json");
            return play;
        }

        /// <summary>
        /// The viewer is looked up on every access, so after a new Play it reaches the current
        /// session's viewer.
        /// </summary>
        static CubismViewer Viewer => Session.Find("GameObject").GetComponent<CubismViewer>();
        static float Value(string id) => Viewer.Model.Parameters.FindById(id).Value;
        /// <summary>
        /// Parts are matched by GameObject name. Array.Find yields null when no part matches, so
        /// reading Opacity then throws.
        /// </summary>
        static float Part(string id) => Array.Find(Viewer.Model.Parts, p => p.name == id).Opacity;
        static string Text(string path) => Session.Find(path).GetComponent<Text>().text;
        static bool On(string path) => Session.Find(path).GetComponent<Toggle>().isOn;

        [Fact]
        public void ADroppedModelFillsThePanelsWithItsCdiNamesAndABadOneShowsADialogThatAClickRemoves()
        {
            var play = Open(out var data);
            var model = Viewer.Model;
            Assert.Equal("sample", model.name);
            // Row labels come from the model's display-info names rather than from parameter ids.
            Assert.Equal("Angle X", Text(Row + "Name[0]"));
            Assert.Equal("Mouth Open", Text(Row + "Name[8]"));
            play.Run("choose Palette 1");
            Assert.Equal("Eyeball X", Text("Item(Clone)/ParameterName[4]"));

            // Two failing drops leave a single ErrorDialog, which names the later file, and the
            // model that was already open stays loaded.
            play.Run($"drop {data}/bad.model3.json", $"drop {data}/none.model3.json");
            Assert.Single(Scene.Canvas.transform.Cast<Transform>(), t => t.name == "ErrorDialog(Clone)");
            Assert.StartsWith("none.model3.json could not be loaded.", Text("ErrorDialog(Clone)/Message"));
            Assert.Same(model, Viewer.Model);
            play.Run("click ErrorDialog(Clone)/Message");
            Assert.DoesNotContain("ErrorDialog(Clone)", play.Run("show Canvas"));
        }

        [Fact]
        public void ARowSetsItsParameterWithinItsRangeResetRestoresTheDefaultsAndTheNameShowsATooltip()
        {
            var play = Open(out _);
            play.Run("slide " + Row + "Slider[0] 12");
            Assert.Equal(12, Value("ParamAngleX"));
            play.Run("type " + Row + "Value[1] 99");
            // 99 is outside ParamAngleY's range, so the value is held at 30 and the field is
            // rewritten with two decimals as "30.00".
            Assert.Equal(30, Value("ParamAngleY"));
            Assert.Equal("30.00", Session.Find(Row + "Value[1]").GetComponent<InputField>().text);
            // Text being typed within the range is not rounded or rewritten.
            play.Run("type " + Row + "Value[2] 0.125", "type " + Row + "Value[3] 1.");
            Assert.Equal(0.125f, Value("ParamEyeLOpen"));
            Assert.Equal(("0.125", "1."), (Session.Find(Row + "Value[2]").GetComponent<InputField>().text, Session.Find(Row + "Value[3]").GetComponent<InputField>().text));

            play.Run("hover " + Row + "Name[2]");
            // The tooltip shows the display name, two spaces, then the id in parentheses. Hovering
            // over nothing removes it.
            Assert.Equal("Left Eye Open  (ParamEyeLOpen)", Text("Tooltip(Clone)/Text"));
            play.Run("hover");
            Assert.DoesNotContain("Tooltip(Clone)", play.Run("show Canvas"));

            play.Run("click ParameterReset");
            Assert.Equal(0, Value("ParamAngleX"));
            Assert.Equal(0, Value("ParamAngleY"));
            // Reset sets both the parameter values and the row sliders back to the defaults.
            Assert.Equal(0, Session.Find(Row + "Slider[1]").GetComponent<Slider>().value);
        }

        [Fact]
        public void APartOpacityCurveMovesItsPartAndResetPutsItBack()
        {
            var play = Open(out var data);
            // wave (PartArmB 1, then 0 from 0.5 s) listed after idle, which plays as dropped.
            Directory.CreateDirectory(Path.Combine(data, "motions", "sub"));
            // Moving wave into a sub folder lists it after idle, which makes it blending row 1.
            File.Move(Path.Combine(data, "motions", "wave.motion3.json"), Path.Combine(data, "motions", "sub", "wave.motion3.json"));
            play.Run($"drop {data}/motions/idle.motion3.json", "choose Palette 4", "toggle MotionEntry(Clone)/IsSelected[1] on",
                "toggle IsLoop off", "click Blending/Play", "wait 0.2");
            Assert.Equal(1, Part("PartArmB"));
            play.Run("wait 1.3");
            // PartArmB drops to 0 from 0.5 s into wave, while PartArmA, which wave leaves alone,
            // stays at 1.
            Assert.Equal(0, Part("PartArmB"));
            Assert.Equal(1, Part("PartArmA"));
            play.Run("choose Palette 0", "click ParameterReset", "wait 0.2");
            // Reset restores the part's opacity as well as the parameters.
            Assert.Equal(1, Part("PartArmB"));
            Assert.Equal(0, Value("ParamAngleY"));
        }

        [Fact]
        public void TheWindowSizeIsKeptForTheNextStartAndABrokenConfigGivesTheDefault()
        {
            var play = new Play(cubism: true);
            // A new cubism start gives a 540×720 window by default. One waited frame after
            // SetResolution is enough for the new size to be written out.
            Assert.Equal((540, 720), (Screen.width, Screen.height));
            Screen.SetResolution(800, 600, false);
            play.Run("wait 0.1");
            var config = Path.Combine(Application.persistentDataPath, "CubismViewerConfig.json");
            // The config holds only the width and height, written as compact JSON.
            Assert.Equal("{\"ScreenWidth\":800,\"ScreenHeight\":600}", File.ReadAllText(config));

            // A new session reads the saved size back on start. A config that cannot be parsed
            // falls back to 540×720.
            new Session(new StringWriter()).Start(cubism: true);
            Assert.Equal((800, 600), (Screen.width, Screen.height));
            File.WriteAllText(config, "{ broken");
            new Session(new StringWriter()).Start(cubism: true);
            Assert.Equal((540, 720), (Screen.width, Screen.height));
        }

        [Fact]
        public void SavedStatesComeBackAfterChangesEvenToPanelsNotYetShown()
        {
            var play = Open(out var data);
            var states = Path.Combine(data, "states.json");
            // LoadStates is called with NFD_OKAY, the states file path and null.
            var load = $"call GameObject CubismViewer.LoadStates NFD_OKAY {states} null";
            // Saved with Look and Blending never shown: Look builds its rows to save them, Blending saves no rows.
            play.Run($"drop {data}/motions/idle.motion3.json", "choose Palette 2", "toggle Breath off", "choose Palette 0",
                "slide " + Row + "Slider[5] 0.6", $"call GameObject CubismViewer.SaveStates NFD_OKAY {states} null", "slide " + Row + "Slider[5] 0.1");
            // The value is changed to 0.1 after the save, so a load must bring back the saved 0.6.
            Assert.Equal(0.1f, Value("ParamEyeBallY"));
            // Loaded while the parameter panel is hidden and Blending lists two motions.
            play.Run("choose Palette 2", "toggle Breath on", "choose Palette 4", "slide MotionEntry(Clone)/Weight[1] 0.4", load);
            // The load turns Breath off again and puts the eyeball value back even though the
            // parameter panel is hidden. The 0.4 weight set just before is not kept; the slider
            // reads 1.
            Assert.False(On("Effects/Breath"));
            Assert.Equal(1, Session.Find("MotionEntry(Clone)/Weight[1]").GetComponent<Slider>().value);
            Assert.Equal(0.6f, Value("ParamEyeBallY"));
            play.Run("choose Palette 0", "choose Palette 4");
            // Once the panel is shown again, Blending lists both motions.
            Assert.Equal(2, Session.Find("Blending/Motions/Content").transform.childCount);
            play.Run("choose Palette 0");
            // On being shown, the parameter panel's slider reflects the loaded value, and moving
            // it still drives the model.
            Assert.Equal(0.6f, Session.Find(Row + "Slider[5]").GetComponent<Slider>().value);
            play.Run("slide " + Row + "Slider[5] 0.3");
            Assert.Equal(0.3f, Value("ParamEyeBallY"));
            // Loaded with the look panel shown now: the rest loads.
            play.Run("choose Palette 2", "toggle Breath on", "choose Palette 1", load);
            Assert.False(On("Effects/Breath"));

            // Loaded before the parameter panel has rows: the other panels still load.
            play = new Play(cubism: true);
            // A new session where Effects is chosen before the drop, so the load runs before the
            // parameter panel has built any rows.
            play.Run("choose Palette 2", $"drop {data}/sample.model3.json", load);
            Assert.False(On("Effects/Breath"));
        }

        [Fact]
        public void StatesAreSavedAndLoadedWhicheverPanelIsShownAndHoweverItsRowsAreBuilt()
        {
            var play = Open(out var data);
            var states = Path.Combine(data, "states.json");
            var load = $"call GameObject CubismViewer.LoadStates NFD_OKAY {states} null";
            // Saved with the look panel shown.
            play.Run($"drop {data}/motions/idle.motion3.json", "slide " + Row + "Slider[8] 0.35", "choose Palette 4", "slide MotionEntry(Clone)/Weight[1] 0.45",
                "choose MotionEntry(Clone)/BlendMode[1] 1", "choose Palette 1", "toggle Item(Clone)/LookAt[3] on", $"call GameObject CubismViewer.SaveStates NFD_OKAY {states} null");
            // The model dropped again and loaded while neither the parameter nor the look panel is shown.
            play.Run("choose Palette 2", $"drop {data}/sample.model3.json", load, "choose Palette 1");
            // The mouth value and LookAt[3] both come back, even though neither the parameter
            // panel nor the look panel was shown during the load.
            Assert.Equal(0.35f, Value("ParamMouthOpenY"));
            Assert.True(On("Item(Clone)/LookAt[3]"));
            // One look row per parameter, nine in all.
            Assert.Equal(9, Session.Find("Look/Scroll View/Viewport/Content").transform.childCount);

            // A new start, loaded with the blending panel shown.
            play = new Play(cubism: true);
            // A new start with Blending shown before the drop. The saved weight of 0.45 and mode 1
            // are restored to row 1.
            play.Run("choose Palette 4", $"drop {data}/sample.model3.json", load);
            Assert.Equal(0.45f, Session.Find("MotionEntry(Clone)/Weight[1]").GetComponent<Slider>().value);
            Assert.Equal(1, Session.Find("MotionEntry(Clone)/BlendMode[1]").GetComponent<Dropdown>().value);
        }

        [Fact]
        public void PackagedStatesFindTheirMotionsBesideTheStatesFile()
        {
            var play = Open(out var data);
            // The package folder is a sibling of the data folder, so any motion found there can
            // only have come from the package.
            var package = Path.Combine(Path.GetDirectoryName(data), "package");
            Directory.CreateDirectory(package);
            play.Run($"drop {data}/motions/idle.motion3.json", "choose Palette 1", "toggle Item(Clone)/LookAt[8] on", "toggle Item(Clone)/ParameterReverse[0] on",
                $"call GameObject CubismViewer.SavePackagedStates NFD_OKAY {package}/states.json null");
            // The motions are copied to sit beside the package's states.json.
            foreach (var motion in Directory.GetFiles(Path.Combine(data, "motions"))) File.Copy(motion, Path.Combine(package, Path.GetFileName(motion)));

            play.Run("toggle Item(Clone)/LookAt[8] off", "toggle Item(Clone)/ParameterReverse[0] off", $"call GameObject CubismViewer.LoadStates NFD_OKAY {package}/states.json null");
            Assert.True(On("Item(Clone)/LookAt[8]"));
            // A reversed row is stored on the look parameter as a negative factor, here -30 for
            // ParamAngleX.
            Assert.Equal(-30, Viewer.Model.Parameters.FindById("ParamAngleX").GetComponent<Live2D_5.Cubism.Framework.LookAt.CubismLookParameter>().Factor);
            play.Run("choose Palette 4");
            var motions = Session.Find("Blending/Motions/Content").GetComponentsInChildren<CubismViewerBlendingMotionEntry>();
            Assert.Equal(2, motions.Length);
            // Both motion paths resolve into the package folder, the one that holds the states
            // file.
            Assert.All(motions, motion => Assert.Equal(package, Path.GetDirectoryName(motion.Motion3JsonPath)));
        }

        [Fact]
        public void ThePaletteShowsOnlyTheChosenPanelAndAShownAgainPanelStillWorks()
        {
            var play = Open(out _);
            string[] panels = { "Parameters", "Look", "Effects", "Sync", "Blending" };
            // The loop runs from Blending down to Parameters, so Parameters ends up chosen last
            // after being hidden.
            for (int i = panels.Length - 1; i >= 0; i--)
            {
                play.Run("choose Palette " + i);
                // Only the chosen panel is active.
                foreach (var panel in panels) Assert.Equal(panel == panels[i], Session.Find("ControlUI/" + panel).activeSelf);
            }

            // Shown again: its rows and Reset still reach the model.
            play.Run("slide " + Row + "Slider[0] 5");
            Assert.Equal(5, Value("ParamAngleX"));
            play.Run("click ParameterReset");
            Assert.Equal(0, Value("ParamAngleX"));

            // The UI hidden and shown by right clicks on the model: the palette still switches.
            play.Run("mouse 270 360", "key Mouse1", "key Mouse1", "choose Palette 1");
            Assert.True(Session.Find("ControlUI/Look").activeSelf);
            Assert.False(Session.Find("ControlUI/Parameters").activeSelf);
        }
    }
}
