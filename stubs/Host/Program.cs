// Stand-in for the Android device with the app installed: `dotnet run --project stubs/Host`. Unless
// EVLETRO_SERVER already points the app at servers, it starts the server stand-in (stubs/Servers) on a
// free loopback port and sets EVLETRO_SERVER to it; then it launches the app (Phone), shows the screen
// whenever it changes and reads commands from the keyboard: tap N (or tap and words of the text), type N text, hold N, drag N M, back, menu, app, quit.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Evletro.Stubs.Servers;

namespace Evletro.Stubs.Host
{
    public static class Program
    {
        public const string ServerSetting = "EVLETRO_SERVER";

        public static int Main(string[] args)
        {
            StandInServer server = null;
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(ServerSetting)))
            {
                server = new StandInServer { Log = TextWriter.Null }.Start();
                Environment.SetEnvironmentVariable(ServerSetting, server.BaseUrl.TrimEnd('/'));
                Console.WriteLine("[servers] " + server.BaseUrl);
            }
            try
            {
                var phone = new Phone();
                phone.Launch();
                Run(phone);
                phone.Quit();
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("[crash] " + e);
                return 1;
            }
            finally
            {
                server?.Dispose();
            }
        }

        /// <summary>Shows the screen when it changes and runs each command the keyboard sends.</summary>
        static void Run(Phone phone)
        {
            var input = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    input.Add(line);
                input.CompleteAdding();
            }) { IsBackground = true }.Start();

            string shown = null;
            while (true)
            {
                phone.Pump(Console.IsInputRedirected ? 500 : 100);
                foreach (var news in phone.News())
                    Console.WriteLine(news);
                if (phone.Activity == null && !phone.HasWidgets)
                {
                    Console.WriteLine("(the app has closed)");
                    return;
                }
                string screen;
                try
                {
                    screen = phone.AtHome ? phone.HomeScreen() : phone.Screen.Render();
                }
                catch (Exception e)
                {
                    screen = "[crash] " + e + Environment.NewLine;
                }
                if (screen != shown)
                    Console.Write(Environment.NewLine + (shown = screen));
                if (!input.TryTake(out var command, 200))
                {
                    if (input.IsCompleted)
                        return;
                    continue;
                }
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + command);
                try
                {
                    if (!phone.Execute(command))
                        return;
                }
                catch (Exception e)
                {
                    Console.WriteLine("[crash] " + e);
                }
                shown = null;
            }
        }
    }
}
