using System.IO;
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Viewer.Gems;
using Live2D_5.Cubism.Viewer.Gems.Animating;
using Live2D_5.Cubism.Viewer.MotionSync;
using Live2D_5.CubismMotionSyncPlugin.Framework;
using Player;
using UnityEngine;
using Xunit;

namespace Viewer.Tests
{
    /// <summary>The Cubism 5 viewer's gems: look, auto effects, lip sync and motion sync.</summary>
    public class CubismGemsTests
    {
        static CubismModel Model => Object.FindObjectOfType<CubismModel>();
        static float P(string id) => Model.Parameters.FindById(id).Value;
        static void Near(float expected, string id) => Assert.InRange(P(id), expected - 0.05f, expected + 0.05f);

        // A copy of the test model's folder with a loud tone "tone.wav" of that length in it.
        static string Data(float seconds = 2)
        {
            var dir = Play.Data("live2d5");
            File.WriteAllBytes(Path.Combine(dir, "tone.wav"), Play.Wav(seconds));
            return dir;
        }

        // The model is loaded while the look panel is hidden, so the panel builds its rows when shown.
        [Fact]
        public void LookFollowsTheCursorOrAnAltDragByEachRowsAxisWeightAndSign()
        {
            var play = new Play(cubism: true);
            var dir = Data();
            play.Run($"drop {dir}/sample.model3.json", "choose Palette 1", "toggle FollowCursor on", "mouse 540 720", "wait 1");
            Near(30, "ParamAngleX"); Near(30, "ParamAngleY"); Near(1, "ParamEyeBallX"); Near(30, "ParamBodyAngleX");
            play.Run("toggle FollowCursor off", "wait 1");
            Near(0, "ParamAngleX");
            play.Run("toggle AltLeftMouse on", "key LeftAlt down", "mouse 540 720 down", "wait 1");
            Near(30, "ParamAngleX");
            play.Run("mouse 540 720 up", "key LeftAlt up", "toggle FollowCursor on", "toggle Item(Clone)/LookAt[0] off",
                "toggle Item(Clone)/ParameterReverse[1] on", "type Item(Clone)/Weight[4] 10", "wait 1");
            Near(0, "ParamAngleX"); Near(-30, "ParamAngleY"); Near(10, "ParamEyeBallX");
            // A weight typed on a reversed row keeps the reverse.
            play.Run("type Item(Clone)/Weight[1] 20", "wait 1");
            Near(-20, "ParamAngleY");
            play.Run("click Look/Reset", "wait 1");
            Near(30, "ParamAngleX"); Near(30, "ParamAngleY"); Near(1, "ParamEyeBallX");
            play.Run("toggle Look/Enable off", "wait 1");
            Near(0, "ParamAngleY"); Near(0, "ParamBodyAngleX");
            // A model opened while Enable is off does not follow either, until Enable is on.
            play.Run($"drop {dir}/sample.model3.json", "wait 1");
            Near(0, "ParamAngleY");
            play.Run("toggle Look/Enable on", "wait 1");
            Near(30, "ParamAngleY");
        }

        [Fact]
        public void LookRowsCoverEveryParameterWhenTheDisplayInfoListsFewer()
        {
            var play = new Play(cubism: true);
            var dir = Data();
            var cdi = Path.Combine(dir, "sample.cdi3.json");
            File.WriteAllText(cdi, File.ReadAllText(cdi).Replace("\"ParamAngleX\"", "\"Other\""));
            var shown = play.Run("choose Palette 1", $"drop {dir}/sample.model3.json", "toggle FollowCursor on", "mouse 540 720", "wait 1", "show Look");
            Assert.Contains("ParameterName \"Angle Y\"", shown);
            Assert.Contains("ParameterName \"ParamAngleX\"", shown);
            Near(30, "ParamAngleX"); Near(30, "ParamAngleY");
        }

        // The viewer leaves a parameter that is looked at and blinks to the SDK: its value before the
        // look, plus the look's offset, times the blink, steady from frame to frame.
        [Fact]
        public void ALookedAtBlinkingParameterHoldsItsValuePlusTheLookOffset()
        {
            var play = new Play(cubism: true);
            play.Run($"drop {Data()}/sample.model3.json", "slide ParameterEntry(Clone)/Slider[2] 0.5", "choose Palette 1", "toggle FollowCursor on",
                "toggle Item(Clone)/LookAt[2] on", "mouse 540 720", "wait 1");
            Near(1.5f, "ParamEyeLOpen");
            play.Run("wait 0.5");
            Near(1.5f, "ParamEyeLOpen");
        }

        [Fact]
        public void AutoEffectsBreatheAndBlinkUntilTurnedOffAndARightClickOnTheModelTogglesTheControls()
        {
            var play = new Play(cubism: true);
            var dir = Data();
            // Blinking multiplies the eye value, so the eyes are opened first.
            play.Run($"drop {dir}/sample.model3.json", "slide ParameterEntry(Clone)/Slider[2] 1", "slide ParameterEntry(Clone)/Slider[3] 1");
            Assert.True(play.Until(() => P("ParamBreath") > 0.95f) && play.Until(() => P("ParamBreath") < 0.05f));
            Assert.True(play.Until(() => P("ParamEyeLOpen") < 0.1f));
            // Turned off mid-blink, the eyes open and stay open.
            Assert.True(play.Until(() => P("ParamEyeLOpen") > 0.2f && P("ParamEyeLOpen") < 0.9f));
            play.Run("choose Palette 2", "toggle EyeBlink off", "toggle Breath off");
            Assert.False(play.Until(() => P("ParamEyeLOpen") < 1 || P("ParamBreath") > 0, 2));

            play.Run("mouse 270 360", "key Mouse1");
            Assert.False(Session.Find("ControlUI").activeSelf);
            play.Run("mouse 20 20", "key Mouse1");
            Assert.False(Session.Find("ControlUI").activeSelf);
            play.Run("mouse 270 360", "key Mouse1");
            Assert.True(Session.Find("ControlUI").activeSelf);

            // A model without a breath parameter or an eye blink group.
            File.WriteAllText(Path.Combine(dir, "plain.model3.json"), "{\"Version\":3,\"FileReferences\":{\"Moc\":\"sample.moc3\"}}");
            play.Run($"drop {dir}/plain.model3.json");
            var effects = Object.FindObjectOfType<CubismGemAutoEffectController>();
            Assert.False(effects.EyeBlink.isOn || effects.EyeBlink.interactable || effects.Breath.isOn || effects.Breath.interactable);
        }

        [Fact]
        public void LipSyncMovesTheMouthWithTheSoundOnItsSourceByTheSlidersGain()
        {
            var play = new Play(cubism: true);
            var dir = Data(3);
            // Gain 0.5 (the slider holds a tenth) takes the tone's level 0.57 to an opening of 0.28.
            play.Run("choose Palette 3", "toggle MouthSync on", "slide LipSync/Gain 0.05", "slide LipSync/Smoothing 0.5", $"drop {dir}/sample.model3.json");
            var source = Object.FindObjectOfType<LipSyncController>().audioSource;
            MusicLoader.Instance.LoadMusic(Path.Combine(dir, "tone.wav"));
            Assert.True(play.Until(() => MusicLoader.Instance.loadedAudioClip != null));
            source.clip = MusicLoader.Instance.loadedAudioClip;
            source.Play();
            play.Run("wait 0.5");
            Near(0.28f, "ParamMouthOpenY");
            play.Run("slide LipSync/Gain 1", "wait 0.5");
            Near(1, "ParamMouthOpenY");
            source.Stop();
            play.Run("wait 0.5");
            Near(0, "ParamMouthOpenY");
        }

        [Fact]
        public void LipSyncFollowsAMicrophoneWhileAnotherPanelIsShown()
        {
            var play = new Play(cubism: true);
            var dir = Data(1);
            play.Run($"microphone {dir}/tone.wav", "choose Palette 3", "toggle MouthSync on", "slide LipSync/Gain 0.05",
                $"drop {dir}/sample.model3.json", "choose Microphone 1", "wait 0.5", "choose Palette 0", "wait 0.2");
            Near(0.28f, "ParamMouthOpenY");
            // The recording is silent after the file's end.
            play.Run("wait 1");
            Near(0, "ParamMouthOpenY");
        }

        [Fact]
        public void MotionSyncShowsForAModelWithItPlaysALoadedClipIntoTheMouthAndItsSlidersEditTheSetting()
        {
            var play = new Play(cubism: true);
            var dir = Data();
            play.Run($"drop {dir}/sample.model3.json", "choose Palette 3");
            Assert.True(Session.Find("Sync/LipSync").activeSelf);
            Assert.False(Session.Find("Sync/MotionSync").activeSelf);

            var shown = play.Run($"drop {dir}/sync.model3.json", $"call MotionSync _MotionSyncEntry.LoadAudioFile NFD_OKAY {dir}/tone.wav null", "show Sync");
            Assert.DoesNotContain("LipSync", shown);
            Assert.Contains("AudioFileName \"AudioFile:tone\"", shown);
            var entry = Object.FindObjectOfType<_MotionSyncEntry>();
            Assert.True(play.Until(() => entry.clip != null));
            Assert.Contains("<stop>", play.Run("click MotionSync/Play", "wait 0.5", "show MotionSync/Play"));
            Assert.InRange(P("ParamMouthOpenY"), 0.3f, 1);
            Assert.True(play.Until(() => !entry._AudioSource.isPlaying));
            Assert.Contains("<play>", play.Run("show MotionSync/Play"));

            // Typed values are held to the sliders' ranges (BlendRatio 0..1, SampleRate 1..120) in the setting too.
            var setting = Model.GetComponent<CubismMotionSyncController>().MotionSyncData.Settings[0];
            play.Run("slide MotionSync/Smoothing 5", "type BlendRatioInput 7", "type SampleRateInput 500", "type Emphasis/Input 5");
            Assert.Equal(new float[] { 5, 1, 120, 1 }, new[] { setting.PostProcessing.Smoothing, setting.PostProcessing.BlendRatio, setting.PostProcessing.SampleRate, setting.EmphasisLevel });
            // A fraction typed within the range is kept as typed, and so is a trailing point.
            play.Run("type BlendRatioInput 0.125");
            Assert.Equal((0.125f, 0.125f), (setting.PostProcessing.BlendRatio, Session.Find("MotionSync/BlendRatio").GetComponent<UnityEngine.UI.Slider>().value));
            play.Run("type BlendRatioInput 0.");
            Assert.Equal("0.", Session.Find("BlendRatioInput").GetComponent<UnityEngine.UI.InputField>().text);
        }
    }
}
