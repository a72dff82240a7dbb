/*
 * Declares opening the device's location settings.
 */
namespace Com.Evletro.Common.Util
{
    public interface IOpenGPSSettings
    {
        void OpenGPSSettings();
    }
}
