using System;
using System.IO;
using UnityEngine;
using Player;
using Xunit;

// The engine is one per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Viewer.Tests
{
    /// <summary>A fresh Player scene (the Cubism 5 viewer's when cubism), driven by input lines as a user types them.</summary>
    public class Play
    {
        readonly StringWriter output = new StringWriter();
        public Session Session { get; }

        public Play(bool cubism = false)
        {
            // Each test's program keeps its settings in a folder of its own.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "viewer-tests", Guid.NewGuid().ToString("N"), "persistent");
            Session = new Session(output);
            Session.Start(cubism);
        }

        /// <summary>A fresh copy of the test data folder Data/NAME (NAME "" for all of it), in a
        /// new temporary folder that the test may change; returns the copy's path.</summary>
        public static string Data(string name)
        {
            var source = Path.Combine(AppContext.BaseDirectory, "Data", name);
            var target = Path.Combine(Path.GetTempPath(), "viewer-tests", Guid.NewGuid().ToString("N"), Path.GetFileName(source.TrimEnd('/')));
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return target;
        }

        /// <summary>A mono 16-bit 8 kHz WAV file's bytes: a loud 440 Hz tone of the given length.</summary>
        public static byte[] Wav(float seconds)
        {
            int rate = 8000, n = (int)(rate * seconds);
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write("RIFF"u8); w.Write(36 + n * 2); w.Write("WAVEfmt "u8); w.Write(16);
            w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data"u8); w.Write(n * 2);
            for (int i = 0; i < n; i++) w.Write((short)(0.8 * short.MaxValue * Math.Sin(2 * Math.PI * 440 * i / rate)));
            return stream.ToArray();
        }

        /// <summary>Runs frames until the condition holds, giving work the program runs in the
        /// background the real time it takes; false when it did not hold within the time.</summary>
        public bool Until(Func<bool> condition, float seconds = 10)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                Engine.Frame(Session.FrameTime);
                System.Threading.Thread.Sleep(5);
            }
            return true;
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
