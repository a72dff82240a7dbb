// Stand-in for the device behind Xamarin.Essentials (no published code): where the stand-in device
// keeps its files, how it reports what it does (speech, vibration, opened pages) and how it reaches
// the Xamarin.Forms main thread of the platform stand-in.
using System;
using System.IO;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    internal static class StandInDevice
    {
        /// <summary>
        /// The device's data folder: EVLETRO_DATA_DIR, else "evletro" under the user's local
        /// application data (or the temp folder when there is none).
        /// </summary>
        public static string DataFolder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("EVLETRO_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    dir = Path.Combine(string.IsNullOrEmpty(root) ? Path.GetTempPath() : root, "evletro");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>What the device shows, says or does outside the app, as one line on the console.</summary>
        public static void Report(string what, string text)
        {
            Console.WriteLine("[" + what + "] " + text);
        }

        /// <summary>True once a platform stand-in has installed Xamarin.Forms' platform services.</summary>
        public static bool FormsRunning
        {
            get
            {
                try
                {
                    return Device.PlatformServices != null;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }
        }
    }
}
