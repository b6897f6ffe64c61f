using System.IO;
using Player;
using Xunit;

// The engine is one per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Viewer.Tests
{
    /// <summary>A fresh Player scene, driven by input lines as a user types them.</summary>
    public class Play
    {
        readonly StringWriter output = new StringWriter();
        public Session Session { get; }

        public Play()
        {
            Session = new Session(output);
            Session.Start();
        }

        /// <summary>Plays the lines; returns what the Player printed for them.</summary>
        public string Run(params string[] lines)
        {
            var start = output.GetStringBuilder().Length;
            foreach (var line in lines) Session.Execute(line);
            return output.ToString().Substring(start);
        }
    }
}
