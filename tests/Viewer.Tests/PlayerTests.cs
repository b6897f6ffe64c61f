/*
 * Smoke tests of the Player scene. Each test builds a fresh Play and drives it with typed lines.
 * The tests check the named scene objects, that frames ran, that quit ends the session, and that a
 * second SpineCreateControl gives way to the first.
 */
using UnityEngine;
using Xunit;

namespace Viewer.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void SceneComesUpRunsFramesAndQuits()
        {
            var play = new Play();
            var shown = play.Run("wait 1", "show");
            Assert.Contains("Main Camera", shown);
            Assert.Contains("Canvas", shown);
            Assert.True(Time.frameCount >= 31);
            Assert.False(play.Session.Execute("quit"));
        }

        [Fact]
        public void SingletonKeepsOneCopy()
        {
            var play = new Play();
            var first = SpineCreateControl.Instance;
            Assert.Equal("SpineCreateControl", first.name);
            var second = new GameObject("Second").AddComponent<SpineCreateControl>();
            Assert.True(second.gameObject, "destroyed only at the end of the frame");
            play.Run("wait 0.1");
            Assert.False(second.gameObject);
            // Instance still returns the scene's own copy, so the added one was removed and did
            // not replace it.
            Assert.Same(first, SpineCreateControl.Instance);
        }
    }
}
