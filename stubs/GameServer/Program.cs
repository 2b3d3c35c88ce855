// The stand-in for the game's HTTP server: the command line that runs it.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            string dataFile = "server-data/data.json";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataFile = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("usage: GameServer [--port N] [--data FILE]");
                    return 2;
                }
            }

            Server server = new Server(dataFile);
            Console.WriteLine("GameServer listening on " + server.Start(port));
            // Runs until killed; stdin is not read, so a background start with & keeps running.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
