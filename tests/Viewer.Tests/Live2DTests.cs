/*
 * Tests of Live2D Cubism 2 loading, driven through the Play harness by calling ConfigController
 * methods by name. SelectModel scans a folder as the library root and then selects a model by its
 * position among the scanned configs. Package builds an .lpk zip from the test data folder, and
 * SelectPackage opens that zip and loads a costume from it by name. Model, Param and Voice then
 * read the result from the LAppModelProxy5 singleton, and the tests check parameters, part
 * opacities, textures, version messages and the voice clip.
 */
using System;
using System.IO;
using System.IO.Compression;
using live2d;
using UnityEngine;
using Xunit;

namespace Viewer.Tests
{
    /// <summary>Live2D Cubism 2 models: loaded through the model library, played from its related-files tree.</summary>
    public class Live2DTests
    {
        /// <summary>
        /// The index into modelConfigs is appended to this prefix, so a selection is only
        /// meaningful after the scan that filled that array.
        /// </summary>
        const string Select = "call ConfigController ConfigController.OnSelectModel_i ";

        // Scans the folder as the library's root and selects the model file that ends so.
        static void SelectModel(Play play, string folder, string end)
        {
            play.Run($"call ConfigController ConfigController.OnSelectRootFolder NFD_OKAY \"{folder}\" null");
            // The model is found by its file suffix, so a folder must hold only one model that
            // ends with the given suffix for the right one to be picked.
            int i = Array.FindIndex(ConfigController.Instance.config.modelConfigs, m => m.mocFile.EndsWith(end));
            play.Run(Select + i);
        }

        // The test model as a package "<name>.lpk" in a folder of its own (returned), with its one
        // costume in the entry a1.bin; wav replaces its voice.
        static string Package(string name, byte[] wav = null)
        {
            var data = Play.Data("live2d");
            // One list entry holds one costume, whose name is the package name and whose path is
            // a1.bin, so OnSelectModel2 with that name finds the entry.
            File.WriteAllText(Path.Combine(data, "config.mlve"), "{\"list\":[{\"costume\":[{\"name\":\"" + name + "\",\"path\":\"a1.bin\"}]}]}");
            // Renaming the settings JSON to a1.bin makes the costume entry point at the model
            // settings; this has to happen before the folder is zipped.
            File.Move(Path.Combine(data, "sample.model.json"), Path.Combine(data, "a1.bin"));
            if (wav != null) File.WriteAllBytes(Path.Combine(data, "sounds", "tap_00.wav"), wav);
            var folder = Path.Combine(Path.GetDirectoryName(data), "packages");
            Directory.CreateDirectory(folder);
            // The packages folder sits beside the data folder, not inside it, so the zip never
            // contains itself.
            ZipFile.CreateFromDirectory(data, Path.Combine(folder, name + ".lpk"));
            return folder;
        }

        // Selects the package in its folder, opens it as the model tree does, then loads the costume.
        static void SelectPackage(Play play, string folder, string name)
        {
            SelectModel(play, folder, ".lpk");
            // Opening reads the package's costume list, which has to be done before OnSelectModel2
            // can look a costume up by name.
            ConfigController.Instance.config.OpenLpkOrWpk();
            play.Run("call ConfigController ConfigController.OnSelectModel2 " + name);
        }

        /// <summary>
        /// This is null while no model is loaded, and Param would then throw, so the tests assert
        /// Model first.
        /// </summary>
        static Live2DModelUnity Model => LAppModelProxy5.Instance.GetModel()?.GetLive2DModelUnity();
        static float Param(string id) => Model.getParamFloat(id);
        static AudioSource Voice => LAppModelProxy5.Instance.GetComponent<AudioSource>();

        // The idle motion moves the head: the value changes from frame to frame.
        static void AssertIdleRuns(Play play)
        {
            // Three samples taken 0.1 s apart must all differ, which shows the idle keeps moving
            // rather than changing just once.
            float before = Param("PARAM_ANGLE_X");
            play.Run("wait 0.1");
            float after = Param("PARAM_ANGLE_X");
            play.Run("wait 0.1");
            Assert.NotEqual(before, after);
            Assert.NotEqual(after, Param("PARAM_ANGLE_X"));
        }

        [Fact]
        public void SelectingAMocLoadsItWithItsTexturesAndRunsItsIdleMotion()
        {
            var play = new Play();
            SelectModel(play, Play.Data("live2d"), ".moc");
            Assert.NotNull(Model);
            Assert.True(LAppModelProxy5.Instance.GetVisible());
            var texture = Assert.Single(LAppModelProxy5.Instance.textures);
            Assert.Equal("texture_00", texture.name);
            Assert.Equal(64, texture.width);
            AssertIdleRuns(play);
        }

        [Fact]
        public void SelectingAPackageEntryLoadsItFromThePackage()
        {
            var play = new Play();
            SelectPackage(play, Package("girl"), "girl");
            Assert.NotNull(Model);
            Assert.Equal("texture_00", Assert.Single(LAppModelProxy5.Instance.textures).name);
            AssertIdleRuns(play);
        }

        [Fact]
        public void AMotionAndAVoiceFromTheTreeReachTheirValuesAndPlay()
        {
            var play = new Play();
            SelectModel(play, Play.Data("live2d"), ".moc");
            play.Run("call ConfigController ConfigController.OnSelectMotion motions/tap_00.mtn",
                "call ConfigController ConfigController.OnSelectSound sounds/tap_00.wav", "wait 0.5");
            // After 0.5 s the tap motion holds angle X at 30 and the mouth at 1; both are compared
            // to two decimals.
            Assert.Equal(30f, Param("PARAM_ANGLE_X"), 2);
            Assert.Equal(1f, Param("PARAM_MOUTH_OPEN_Y"), 2);
            // The motion shows arm B in its pose group.
            Assert.Equal(1f, Model.getPartsOpacity("PARTS_01_ARM_B"));
            Assert.Equal(0f, Model.getPartsOpacity("PARTS_01_ARM_A"));
            Assert.True(Voice.isPlaying);
            // A 0.97 s clip shows that the test data's tap_00.wav itself was loaded.
            Assert.Equal(0.97f, Voice.clip.length, 2);
        }

        [Fact]
        public void AMoc3FileGetsTheCantLoadMessage()
        {
            var play = new Play();
            var folder = Play.Data("live2d");
            File.WriteAllText(Path.Combine(folder, "hiyori.moc3"), "moc3");
            SelectModel(play, folder, ".moc3");
            // A .moc3 file is not loaded; the refusal is reported only through the version string.
            Assert.Equal("live2D:Lhiyori.moc3can't load,Future versions are possible", LAppModelProxy5.Instance.version);
            Assert.Null(LAppModelProxy5.Instance.GetModel());
        }

        [Fact]
        public void AMocWhoseTextureIsMissingFailsAndIsReleased()
        {
            var play = new Play();
            var folder = Play.Data("live2d");
            int loaded = 0;
            LAppModelProxy5.Instance.onLive2dAnimLoaded = () => loaded++;
            // Without its texture the model load fails, yet the loaded callback still fires
            // exactly once.
            File.Delete(Path.Combine(folder, "sample.1024", "texture_00.png"));
            SelectModel(play, folder, ".moc");
            Assert.Equal("live2D:load json file failed", LAppModelProxy5.Instance.version);
            Assert.Null(LAppModelProxy5.Instance.GetModel());
            Assert.False(LAppModelProxy5.Instance.GetVisible());
            Assert.Equal(1, loaded);
        }

        [Fact]
        public void APlayedMotionHoldsUntilItEndsThenTheIdleResumes()
        {
            var play = new Play();
            SelectModel(play, Play.Data("live2d"), ".moc");
            play.Run("call ConfigController ConfigController.OnSelectMotion motions/tap_00.mtn", "wait 0.5");
            Assert.Equal(30f, Param("PARAM_ANGLE_X"), 2);
            // At 0.8 s the motion still holds 30; after 1.8 s the angle lies within ±10, back on
            // the idle sway.
            play.Run("wait 0.3");
            Assert.Equal(30f, Param("PARAM_ANGLE_X"), 2);
            play.Run("wait 1");
            Assert.True(Math.Abs(Param("PARAM_ANGLE_X")) <= 10f, "back on the idle sway");
            AssertIdleRuns(play);
        }

        [Fact]
        public void AMotionFileTheSettingsDoNotListPlaysFromItsPath()
        {
            var play = new Play();
            var folder = Play.Data("live2d");
            var extra = Path.Combine(folder, "motions", "extra.mtn");
            // At 30 fps, 0.3 s reaches frame 9; the keys rise 0, 5, 10, 15 and then stay at 20
            // from frame 4 on, so 20 is expected.
            File.WriteAllText(extra, "$fps=30\nPARAM_ANGLE_Y=0,5,10,15,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20,20\n");
            SelectModel(play, folder, ".moc");
            // The full quoted path is passed rather than a settings-relative one, because the
            // settings list no such motion.
            play.Run($"call ConfigController ConfigController.OnSelectMotion \"{extra}\"", "wait 0.3");
            Assert.Equal(20f, Param("PARAM_ANGLE_Y"), 2);
        }

        [Fact]
        public void APackagesVoicePlaysAfterALocalModel()
        {
            var play = new Play();
            SelectModel(play, Play.Data("live2d"), ".moc");
            // The relative sound path must resolve inside the package, even though a local model
            // was loaded first.
            SelectPackage(play, Package("girl"), "girl");
            play.Run("call ConfigController ConfigController.OnSelectSound sounds/tap_00.wav");
            Assert.True(Voice.isPlaying);
        }

        [Fact]
        public void EachPackagePlaysItsOwnVoiceOfTheSameName()
        {
            var play = new Play();
            SelectPackage(play, Package("girl"), "girl");
            play.Run("call ConfigController ConfigController.OnSelectSound sounds/tap_00.wav");
            // The boy package's voice is replaced, so a 2 s clip length shows that its own
            // tap_00.wav played and not the girl's file of the same name.
            SelectPackage(play, Package("boy", Play.Wav(2)), "boy");
            play.Run("call ConfigController ConfigController.OnSelectSound sounds/tap_00.wav");
            Assert.Equal(2f, Voice.clip.length, 2);
        }
    }
}
