// The start: builds the scene, then plays the typed input commands (from standard input or from
// the file named on the command line) into it at 30 frames a second of game time.
using System;
using System.IO;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Session.PutStubsOnPath();
            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            var session = new Session(Console.Out) { RealTime = true };
            session.Start();
            string line;
            while ((line = input.ReadLine()) != null)
                if (!session.Execute(line)) break;
            return 0;
        }
    }
}
