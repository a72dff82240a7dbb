using System;
using System.Diagnostics;
using System.IO;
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
        /// Runs the device stand-in with a fresh data folder on the given commands; returns what
        /// the screen showed.
        /// </summary>
        internal static string RunHost(params string[] commands) => Run(null, commands);

        /// <summary>
        /// Runs the device stand-in as RunHost does, its clock (and the servers') starting today
        /// at the given time (hh:mm:ss, through Debian's libfaketime): for jobs that are offered
        /// only around a departure, whatever the hour of the test.
        /// </summary>
        internal static string RunHostAt(string time, params string[] commands) => Run(time, commands);

        static string Run(string time, string[] commands)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            string data = Directory.CreateTempSubdirectory("evletro-start").FullName;
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            start.Environment["EVLETRO_DATA_DIR"] = data;
            start.Environment.Remove("EVLETRO_SERVER");
            if (time != null)
            {
                start.Environment["LD_PRELOAD"] = "/usr/$LIB/faketime/libfaketime.so.1";
                start.Environment["FAKETIME"] = "@" + DateTime.Today.ToString("yyyy-MM-dd") + " " + time;
            }
            try
            {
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
            finally
            {
                Directory.Delete(data, true);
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
