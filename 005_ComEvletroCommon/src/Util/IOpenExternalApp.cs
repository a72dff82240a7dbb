using System.Collections.Generic;
using System.Threading.Tasks;

namespace Com.Evletro.Common.Util
{
    /// <summary>
    /// Launches or detects other apps on the device.
    /// </summary>
    public interface IOpenExternalApp
    {
        /// <summary>
        /// Starts an external app
        /// </summary>
        /// <param name="intentAction">Intent action (for Android applications)</param>
        /// <param name="packageName">Package name (for Android applications)</param>
        /// <param name="addParameter">Aditional parameters. Dictionary with respectively parameter name/value pairs</param>
        /// <param name="classname">Additional classname (required for some Android devices)</param>
        /// <returns>true if an App for the specified parameters could be started</returns>
        Task<bool> Launch(string intentAction = null, string packageName = null, Dictionary<string, string> addParameter = null, string classname = null);

        /// <summary>
        /// Starts an external app via uri schemata
        /// </summary>
        /// <param name="uri">URI String via URI Schemata</param>
        /// <returns>true if an App for the specified parameter could be started</returns>
        bool Launch(string uri);

        /// <summary>
        /// Needs to be called to check, if there was an error when at Launch()
        /// with the XF OpenBrowserAsync Command (which is used to launch the uri)
        /// </summary>
        /// <returns>true if an error has been detected, returns false otherwise</returns>
        bool Error();

        /// <summary>
        /// Checks whether the external app is installed or not
        /// </summary>
        /// <param name="intentAction"></param>
        /// <param name="packageName"></param>
        /// <returns></returns>
        Task<bool> CheckExternalAppIsInstalled(string intentAction = null, string packageName = null);
    }
}
