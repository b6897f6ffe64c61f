using System.IO;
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
        }
    }
}
