// Stand-in for Xamarin.Essentials.AppInfo: the app is the assembly of the running
// Xamarin.Forms Application (else the entry assembly); its title or name and its version.
using System;
using System.Reflection;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        private static Assembly AppAssembly => Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string Name => AppAssembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? AppAssembly.GetName().Name;

        public static Version Version => AppAssembly.GetName().Version;

        /// <summary>The informational version without a "+build" suffix, else the assembly version.</summary>
        internal static string VersionString
        {
            get
            {
                string informational = AppAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (string.IsNullOrEmpty(informational))
                {
                    return Version.ToString();
                }
                int plus = informational.IndexOf('+');
                return plus < 0 ? informational : informational.Substring(0, plus);
            }
        }
    }
}
