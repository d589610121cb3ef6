// Stand-in for the Unity player: the short example that does the engine player's part. It starts the
// game-server stand-in (unless GAME_SERVER names one), registers the three scenes, loads CompanyScene,
// steps frames and reads the typed commands (wait, click, hold, touch, type, tap, key, drag, screen, push, quit) from
// standard input or a file; at the end it lets the requests in flight be answered before the server stand-in stops.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            Session.Start();
            string line;
            while (!UnityEngine.EngineHost.QuitRequested && (line = input.ReadLine()) != null)
            {
                if (!Session.Execute(line, Console.Out))
                    break;
            }
            Session.Stop();
            return 0;
        }
    }
}
