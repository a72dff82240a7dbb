// Stand-in for the app's servers: starts StandInServer on 127.0.0.1 and the port given on the
// command line (dotnet run --project stubs/Servers -- <port> [network.json]) until Enter or Ctrl+C.
using System;
using System.Threading;

namespace Evletro.Stubs.Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: Servers <port> [network.json]");
                return 2;
            }
            using (var server = new StandInServer(port, args.Length > 1 ? args[1] : null).Start())
            {
                Console.WriteLine("Stand-in servers on " + server.BaseUrl + " (efa/, bod/, profile/, login/, sharing/, ticketing/, community/, push/, maps/, config/, static/)");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                if (!Console.IsInputRedirected)
                    new Thread(() => { Console.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();
                stop.Wait();
            }
            return 0;
        }
    }
}
