/*
 * Exposes screen, status bar and safe area metrics, the URI scheme, app version and OS and device
 * identifiers. Screen width and height are each given twice, with _Native and _XF suffixes, next
 * to PixelDensity and the x and y dpi.
 */
namespace Com.Evletro.Common.Util
{
    public interface IDeviceAndAppInfo
    {
        float PixelDensity { get; }
        float Xdpi { get; }
        float Ydpi { get; }
        float ScreenWidth_Native { get; }
        float ScreenHeight_Native { get; }
        float ScreenWidth_XF { get; }
        float ScreenHeight_XF { get; }
        float StatusBarHeight { get; }
        string UriScheme { get; }
        string VersionName { get; }
        string VersionCode { get; }
        string OSVersion { get; }
        string OSVersionCode { get; }
        string DeviceName { get; }
        bool HasNotch { get; }
        bool HasBottomSafeArea { get; }
        float BottomSafeAreaMargin { get; }
    }
}
