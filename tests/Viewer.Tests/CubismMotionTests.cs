using System.IO;
using System.Linq;
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Viewer;
using UnityEngine;
using Xunit;

namespace Viewer.Tests
{
    /// <summary>Cubism 5 viewer, motions: a dropped motion3.json plays; the blending panel plays ticked motions by weight and mode.</summary>
    public class CubismMotionTests
    {
        static CubismViewerAnimator Animator => GameObject.Find("GameObject").GetComponent<CubismViewerAnimator>();
        static float P(string id) => GameObject.Find("GameObject").GetComponent<CubismViewer>().Model.Parameters.FindById(id).Value;

        // The blending panel's row of the motion of that name (rows follow the folder's file order).
        static string Row(string motion, string child) => $"MotionEntry(Clone)/{child}[{Animator.Motion3JsonPathes.FindIndex(p => Path.GetFileName(p) == motion + ".motion3.json")}]";

        // The queued motions' names, in play order.
        static string Queue => string.Join(",", Animator.SelectedBlendingMotions.Select(e => Path.GetFileName(e.BlendingMotionEntry.Motion3JsonPath).Replace(".motion3.json", "")));

        // The model with the idle motion dropped (so idle plays on its own), the blending panel shown.
        static Play Blending()
        {
            var play = new Play(cubism: true);
            var data = Play.Data("live2d5");
            play.Run($"drop {data}/sample.model3.json", $"drop {data}/motions/idle.motion3.json", "choose Palette 4");
            return play;
        }

        // Idle's ParamAngleX is 30 t over its first second; the model shows the value blended the frame
        // before (Update copies the viewer's values in), at PlayTime less two frames.
        static float Idle => 30 * (Animator.PlayTime - 2f / 30);

        [Fact]
        public void DroppedMotionPlaysAndTickedMotionsBlendOverTheBaseByWeightAndMode()
        {
            var play = new Play(cubism: true);
            var data = Play.Data("live2d5");
            // Each drop plays the motion dropped, though both list the same folder.
            play.Run($"drop {data}/sample.model3.json", $"drop {data}/motions/idle.motion3.json", "wait 0.3");
            Assert.Equal(2, Animator.Motion3JsonPathes.Count);
            Assert.True(P("ParamAngleX") > 5);
            Assert.Equal(0, P("ParamAngleY"));
            play.Run($"drop {data}/motions/wave.motion3.json", "wait 0.3");
            Assert.True(P("ParamAngleY") > 0.1f);

            // Wave first; idle second, additive at half weight, over ParamAngleX set to 10: it adds its
            // change once, not again each frame.
            play.Run("slide ParameterEntry(Clone)/Slider[0] 10", "choose Palette 4", $"toggle {Row("wave", "IsSelected")} on",
                $"toggle {Row("idle", "IsSelected")} on", $"choose {Row("idle", "BlendMode")} 1", $"slide {Row("idle", "Weight")} 0.5",
                "click Blending/Play", "wait 0.5");
            Assert.Equal(10 + 0.5f * Idle, P("ParamAngleX"), 2);
            // Overwrite at half weight: halfway between the base and the curve.
            play.Run($"choose {Row("idle", "BlendMode")} 0", "wait 0.2");
            Assert.Equal(5 + 0.5f * Idle, P("ParamAngleX"), 2);
            // The model opened again: the blend drives the new one, over its own values.
            play.Run($"drop {data}/sample.model3.json", "wait 0.1");
            Assert.Equal(0.5f * Idle, P("ParamAngleX"), 2);
        }

        [Fact]
        public void PlaybackEndsAfterTheLongestMotionUnlessLoopedAndStopAndAllClearEndIt()
        {
            var play = Blending();
            play.Run($"toggle {Row("wave", "IsSelected")} on", $"toggle {Row("idle", "IsSelected")} on", "toggle Blending/IsLoop off", "click Blending/Play", "wait 1.5");
            Assert.True(Animator.IsPlaying);
            Assert.Contains("Play <stop>", play.Run("show Blending/Play"));
            play.Run("wait 0.6");
            Assert.False(Animator.IsPlaying);
            Assert.Contains("Play <play>", play.Run("show Blending/Play"));
            Assert.Equal(1, P("ParamAngleY"));

            play.Run("toggle Blending/IsLoop on", "click Blending/Play", "wait 2.5");
            Assert.True(Animator.IsPlaying);
            Assert.InRange(Animator.PlayTime, 0.4f, 0.6f);
            play.Run("click Blending/Play");
            Assert.False(Animator.IsPlaying);

            play.Run("click Blending/AllClear", "click Blending/Play");
            Assert.Equal("", Queue);
            Assert.DoesNotContain("[on]", play.Run("show Blending/Motions"));
            Assert.False(Animator.IsPlaying);
        }

        [Fact]
        public void NamedListsQueueTheirMotionsAndRowsKeepWeightAndModeWhenThePanelIsShownAgain()
        {
            var play = Blending();
            // Set on a motion not queued, kept when the panel is hidden and shown again.
            play.Run($"slide {Row("idle", "Weight")} 0.4", $"choose {Row("idle", "BlendMode")} 1", "choose Palette 0", "choose Palette 4");
            var rows = play.Run("show Blending/Motions");
            Assert.Contains("WeightValue \"0.40\"", rows);
            Assert.Contains("[choice 1: \"Additive\"]", rows);

            // A new list keeps the queue until Save stores it, each time.
            play.Run($"toggle {Row("idle", "IsSelected")} on", "click Lists/New", "type Lists/Name first", "click Lists/Save",
                $"toggle {Row("idle", "IsSelected")} off", $"toggle {Row("wave", "IsSelected")} on", "click Lists/New", "type Lists/Name second");
            Assert.Equal("wave", Queue);
            play.Run("click Lists/Save", "choose Lists/Selector 0");
            Assert.Equal("idle", Queue);
            play.Run("choose Lists/Selector 1");
            Assert.Equal("wave", Queue);

            // Deleting the chosen list queues the one chosen after it; showing the panel again keeps it.
            play.Run("choose Lists/Selector 0", "click Lists/Delete");
            Assert.Equal("wave", Queue);
            play.Run("choose Palette 0", "choose Palette 4");
            Assert.Equal("wave", Queue);
            Assert.Contains("Selector [choice 0: \"second\"]", play.Run("show Lists"));
        }
    }
}
