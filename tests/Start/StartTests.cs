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
        internal static string RunHost(params string[] commands) => Run(null, commands);

        /// <summary>
        /// Runs the device stand-in as RunHost does, its clock (and the servers') starting today
        /// at the given time (hh:mm:ss, or on a given day: yyyy-MM-dd hh:mm:ss; through Debian's
        /// libfaketime): for jobs that are offered only around a departure, whatever the hour of the test.
        /// </summary>
        internal static string RunHostAt(string time, params string[] commands) => Run(time, commands);

        static string Run(string time, string[] commands)
        {
            string data = Directory.CreateTempSubdirectory("evletro-start").FullName;
            try
            {
                return Launch(data, time, commands.Prepend("back").ToArray());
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
        internal static string RunHostIn(string data, params string[] commands) => Launch(data, null, commands);

        static string Launch(string data, string time, string[] commands)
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
            if (time != null)
            {
                start.Environment["LD_PRELOAD"] = "/usr/$LIB/faketime/libfaketime.so.1";
                start.Environment["FAKETIME"] = "@" + (time.Length > 8 ? time : DateTime.Today.ToString("yyyy-MM-dd") + " " + time);
            }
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

        /// <summary>
        /// The first start asks for the opening page and shows the message of the day; the next
        /// starts open the chosen page without either. The rating question comes after the remote
        /// config's number of starts (2, each start lasting past its 5 s), again after as many
        /// starts when put off, and never again once declined.
        /// </summary>
        [Fact]
        public void StartDialogsFollowTheStarts()
        {
            string data = Directory.CreateTempSubdirectory("evletro-starts").FullName;
            string[] wait = Enumerable.Repeat("", 12).ToArray();
            try
            {
                string first = RunHostIn(data, wait.Prepend("tap Sidebar_Trips").Append("quit").ToArray());
                Assert.Contains("== OpeningPageDialog_Title ==  [dialog over DeparturePage]", first);
                Assert.Contains("[TripPage]", first);
                Assert.Matches(@"\[web page: \S+/static/motd.html\] Hinweis des Tages", first);
                Assert.DoesNotContain("AppRating_Title", first);

                string second = RunHostIn(data, wait.Append("tap AppRating_Later").Append("quit").ToArray());
                Assert.StartsWith("== Title_TripPage ==", second.Substring(second.IndexOf("==")));
                Assert.DoesNotContain("OpeningPageDialog_Title", second);
                Assert.DoesNotContain("Hinweis des Tages", second);
                Assert.Contains("== AppRating_Title ==  [dialog over TripPage]\nAppRating_Message\n  1  [AppRating_Now]\n  2  [AppRating_Never]\n  3  [AppRating_Later]", second);

                Assert.DoesNotContain("AppRating_Title", RunHostIn(data, wait.Append("quit").ToArray()));
                Assert.Contains("AppRating_Title", RunHostIn(data, wait.Append("tap AppRating_Never").Append("quit").ToArray()));
                Assert.DoesNotContain("AppRating_Title", RunHostIn(data, wait.Append("quit").ToArray()));
                string last = RunHostIn(data, wait.Append("quit").ToArray());
                Assert.DoesNotContain("AppRating_Title", last);
                Assert.DoesNotContain("[crash]", first + second + last);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
