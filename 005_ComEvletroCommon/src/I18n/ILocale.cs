
namespace Com.Evletro.Common.I18n
{
    /// <summary>
    /// Generischer Zugriff auf die internationalisierten Strings.
    /// </summary>
    public interface ILocale
    {
        /// <summary>
        /// Retrieves a string from the current translation file.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="key">String Key.</param>
        string GetString(string key);
        bool HasString(string key);
        /// <summary>
        /// Loads the strings for the given language. GetString and HasString then answer from it.
        /// </summary>
        void LoadTranslationFiles(string language);
        string GetDeviceLanguage();
        void UpdateLanguage();
    }
}
