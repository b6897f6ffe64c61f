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
    }
}
