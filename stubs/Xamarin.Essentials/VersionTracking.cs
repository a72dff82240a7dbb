// Stand-in for Xamarin.Essentials.VersionTracking: the versions the app has run as are kept, one a
// line, in versions.txt in the stand-in device's data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        private static string HistoryFile => Path.Combine(StandInDevice.DataFolder, "versions.txt");

        public static string CurrentVersion => AppInfo.VersionString;

        /// <summary>Adds the current version to the stored history when it is not there yet.</summary>
        public static void Track()
        {
            List<string> versions = File.Exists(HistoryFile) ? File.ReadAllLines(HistoryFile).ToList() : new List<string>();
            if (!versions.Contains(CurrentVersion))
            {
                versions.Add(CurrentVersion);
                File.WriteAllLines(HistoryFile, versions);
            }
        }
    }
}
