using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// The app starts as the README's start command starts it: the device stand-in launches the
    /// launcher activity with the server stand-in on a free loopback port.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Runs the device stand-in with a fresh data folder on the given commands, after the
        /// first start's opening-page question is cancelled (the departures page stays); returns
        /// what the screen showed.
        /// </summary>
        internal static string RunHost(params string[] commands)
        {
            string data = Directory.CreateTempSubdirectory("evletro-start").FullName;
            try
            {
                return RunHostIn(data, commands.Prepend("back").ToArray());
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        /// <summary>
        /// Runs the device stand-in keeping the app's data in the given folder (one start of the
        /// app per call) on the given commands; returns what the screen showed.
        /// </summary>
        internal static string RunHostIn(string data, params string[] commands)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            start.Environment["EVLETRO_DATA_DIR"] = data;
            start.Environment.Remove("EVLETRO_SERVER");
            using (var host = Process.Start(start))
            {
                var output = host.StandardOutput.ReadToEndAsync();
                foreach (var command in commands)
                    host.StandardInput.WriteLine(command);
                host.StandardInput.Close();
                Assert.True(host.WaitForExit(120000), "the app did not end");
                return output.Result;
            }
        }

        [Fact]
        public void FirstStartOpensTheDeparturesPage()
        {
            string screen = RunHost("quit");

            Assert.Contains("DeparturePage]", screen);
            Assert.DoesNotContain("[crash]", screen);
        }
    }
}
