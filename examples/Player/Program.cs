// The start: builds the scene (with --cubism first, the Cubism 5 viewer's own), then plays the typed
// input commands (from standard input or from the file named on the command line) into it at 30
// frames a second of game time.
using System;
using System.IO;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Session.PutStubsOnPath();
            // "--cubism" or "cubism" first: the Cubism 5 viewer, a program of its own with its own scene.
            bool cubism = args.Length > 0 && args[0] is "--cubism" or "cubism";
            if (cubism) args = args[1..];
            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            var session = new Session(Console.Out) { RealTime = true };
            session.Start(cubism);
            string line;
            while ((line = input.ReadLine()) != null)
                if (!session.Execute(line)) break;
            return 0;
        }
    }
}
