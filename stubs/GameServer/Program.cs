// Game-server stand-in, run alone: dotnet run --project stubs/GameServer -- [--port N] [--state FILE] [--operator FILE]
using System;
using System.Threading;

namespace GameServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 0;
            string stateFile = null, operatorFile = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--state")
                    stateFile = args[i + 1];
                else if (args[i] == "--operator")
                    operatorFile = args[i + 1];
            }
            port = Server.Start(port, stateFile, operatorFile);
            Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/infinity/json/ (Ctrl+C to stop)");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Server.Stop();
            stop.Wait();
            Server.Stop();
        }
    }
}
