// Stand-in for Xamarin.Essentials.DeviceInfo, DevicePlatform, DeviceIdiom and DeviceType: the
// stand-in device is this machine (model EVLETRO_DEVICE_MODEL, else the machine name; manufacturer
// EVLETRO_DEVICE_MANUFACTURER, else the operating system) running the platform that Xamarin.Forms'
// platform stand-in names, at OS version EVLETRO_DEVICE_OS_VERSION (default "14").
using System;
using System.Runtime.InteropServices;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Model => StandInDevice.Setting("EVLETRO_DEVICE_MODEL", Environment.MachineName);

        public static string Manufacturer => StandInDevice.Setting("EVLETRO_DEVICE_MANUFACTURER", RuntimeInformation.OSDescription);

        public static string VersionString => StandInDevice.Setting("EVLETRO_DEVICE_OS_VERSION", "14");

        /// <summary>The OS version; a single number such as "14" reads as 14.0.</summary>
        public static Version Version
        {
            get
            {
                string text = VersionString;
                if (int.TryParse(text, out int major))
                {
                    return new Version(major, 0);
                }
                return Version.TryParse(text, out Version version) ? version : new Version(0, 0);
            }
        }

        public static DevicePlatform Platform => new DevicePlatform(StandInDevice.FormsRunning ? Device.RuntimePlatform : "Unknown");

        public static DeviceIdiom Idiom => new DeviceIdiom(Device.Idiom == TargetIdiom.Unsupported ? "Unknown" : Device.Idiom.ToString());

        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public readonly struct DevicePlatform
    {
        private readonly string _name;

        public DevicePlatform(string name)
        {
            _name = name;
        }

        public override string ToString() => _name ?? string.Empty;
    }

    public readonly struct DeviceIdiom
    {
        private readonly string _name;

        public DeviceIdiom(string name)
        {
            _name = name;
        }

        public override string ToString() => _name ?? string.Empty;
    }

    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }
}
