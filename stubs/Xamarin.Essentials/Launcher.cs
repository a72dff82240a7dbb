// Stand-in for Xamarin.Essentials.Launcher and Browser: the stand-in device has no other apps and
// no browser, so it reports the address it was asked to open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            StandInDevice.Report("launcher", new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            StandInDevice.Report("browser", new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }
}
