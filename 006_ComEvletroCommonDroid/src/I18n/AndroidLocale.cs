/*
 * Provides language services on Android. It derives a two-letter device language, pushes the app
 * culture into the thread, Java and Android resource settings, and looks up translated strings.
 * The first language read from the device configuration is cached in a static field shared by all
 * instances, so later changes on the device are ignored until ResetDeviceLanguage clears the
 * cache. Each instance loads its translations from asset XML files through LoadTranslationFiles
 * and reads them through GetString and HasString. Until a load succeeds the dictionary is empty,
 * and GetString simply returns keys unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Util;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Java.Util;

namespace Com.Evletro.Common.Droid.I18n
{
    public class AndroidLocale : ILocale
    {
        private Dictionary<string, string> _translations = new Dictionary<string, string>();
        /// <summary>
        /// The language first seen on the device, cached across all instances; null means it has
        /// not been read yet.
        /// </summary>
        private static String _realDeviceLanguage;

        public String GetDeviceLanguage()
        {
            // The first configured locale is normalised and cut to two letters, so "de_DE" becomes
            // "de-DE" and then "de". A locale string shorter than two characters makes Substring
            // throw.
            String language = AndroidX.Core.OS.ConfigurationCompat.GetLocales(Android.App.Application.Context.Resources.Configuration).Get(0).ToString().Replace("_", "-").Substring(0, 2);

            // The device value is computed on every call, but only the first result is kept and
            // returned afterwards.
            if (string.IsNullOrEmpty(_realDeviceLanguage))
            {
                _realDeviceLanguage = language;
            }
            else
            {
                language = _realDeviceLanguage;
            }

            // A language outside LanguagePool falls back to "en"; a cached "xx", for example,
            // returns "en".
            if (Com.Evletro.Common.I18n.I18n.LanguagePool.Contains(language))
            {
                return language;
            }
            return "en";
        }

        public static void ResetDeviceLanguage()
        {
            _realDeviceLanguage = null;
        }

        public void UpdateLanguage()
        {
            // This only fills the cache. The culture applied below comes from I18n.CULTURE, not
            // from the device language.
            if (string.IsNullOrEmpty(_realDeviceLanguage))
            {
                _realDeviceLanguage = AndroidX.Core.OS.ConfigurationCompat.GetLocales(Android.App.Application.Context.Resources.Configuration).Get(0).ToString().Replace("_", "-").Substring(0, 2);
            }
            Thread.CurrentThread.CurrentCulture = Com.Evletro.Common.I18n.I18n.CULTURE;
            Thread.CurrentThread.CurrentUICulture = Com.Evletro.Common.I18n.I18n.CULTURE;
            // The Java locale is built from the language alone, so a culture such as "ar-SA"
            // becomes the locale "ar" without a country.
            Java.Util.Locale locale = new Java.Util.Locale(Com.Evletro.Common.I18n.I18n.CULTURE.TwoLetterISOLanguageName);
            Java.Util.Locale.Default = locale;
            // Ticket's default culture is overwritten only for the Arabic culture name. For any
            // other culture it keeps its existing value.
            if (Com.Evletro.Common.I18n.I18n.CULTURE.Name.Equals(Com.Evletro.Common.I18n.I18n.CULTURENAME_AR))
            {
                Ticket.DEFAULT_CULTURE = Com.Evletro.Common.I18n.I18n.CULTURE.Name;
            }
            Android.Content.Res.Configuration config = Android.App.Application.Context.Resources.Configuration;
            config.Locale = locale;
            Android.App.Application.Context.Resources.UpdateConfiguration(config, null);
        }

        public String GetString(String key)
        {

            if (key == null)
            {
                return key;
            }
            String result = null;
            try
            {
                // Android-specific entries take priority: if "Android_Save" exists,
                // GetString("Save") returns that entry instead of the plain "Save".
                String prefix = "Android_";
                if (_translations.ContainsKey(prefix + key))
                {
                    key = prefix + key;
                }
                if (_translations.ContainsKey(key))
                {
                    result = _translations[key];
                }
                else
                {
                    // A missing key is returned as its own text, so callers always get a non-null
                    // string for a non-null key.
                    result = key;
                }
                // The "-EMPTYSTRING-" marker is removed, so an entry made only of the marker
                // yields empty text.
                result = result.Replace("-EMPTYSTRING-", "");
            }
            catch (System.Exception e)
            {
                EvletroLogger.e("Error while getting translations!");
                EvletroLogger.e(e);
            }
            return result;
        }

        public bool HasString(string key)
        {
            if (key == null)
            {
                return false;
            }
            bool result = false;
            try
            {
                // The "Android_" prefix is not checked here, so HasString("Save") is false when
                // only "Android_Save" exists.
                result = _translations.ContainsKey(key);
            }
            catch (System.Exception e)
            {
                EvletroLogger.e("Error while getting translations!");
                EvletroLogger.e(e);
            }
            return result;
        }

        /// <summary>
        /// Parses the language's companion file first, then its base file, into one dictionary.
        /// Arabic is only used when RTL layout is allowed, otherwise English. If the base file
        /// fails, loading restarts with "en", unless it was the English one.
        /// </summary>
        public void LoadTranslationFiles(string language)
        {
            Dictionary<String, String> translations = new Dictionary<String, String>();
            string primePath;
            string fallbackPath;
            // "ar" is excluded here so that Arabic is loaded only through the RTL check below.
            if (Com.Evletro.Common.I18n.I18n.LanguagePool.Contains(language) && !language.Equals("ar"))
            {
                primePath = language + "_companion/";
                fallbackPath = language + "/";
            }
            else if (language.Equals("ar") && AppConfig.Instance.Layout_Allow_RTL)
            {
                primePath = "ar_companion/";
                fallbackPath = "ar/";
            }
            else
            {
                primePath = "en_companion/";
                fallbackPath = "en/";
            }
            StringsXMLParser parser = new StringsXMLParser();
            // Both files are parsed into this one dictionary, starting with the companion file.
            parser.Translations = translations;
            try
            {
                // A missing companion file is tolerated: the load is retried under an "Assets/"
                // prefix, and if that also fails, only the base file is used.
                parser.ParseXML(Android.App.Application.Context.Assets.Open(primePath + "Strings.xml"));
            }
            catch (Java.IO.FileNotFoundException e)
            {
                EvletroLogger.e(e.ToString());
                try
                {
                    parser.ParseXML(Android.App.Application.Context.Assets.Open("Assets/" + primePath + "Strings.xml"));
                }
                catch (Exception e2)
                {
                    EvletroLogger.e(e2.ToString());
                }
            }

            try
            {
                // The base file must load. Any failure here, whether missing or malformed,
                // abandons this language.
                parser.ParseXML(Android.App.Application.Context.Assets.Open(fallbackPath + "Strings.xml"));
            }
            catch (Exception e)
            {
                EvletroLogger.e(e.ToString());
                if (!fallbackPath.Equals("en/"))
                {
                    // The recursive call builds a fresh dictionary for English. If the English
                    // base file itself fails, the recursion stops and the previously loaded
                    // translations stay in place.
                    LoadTranslationFiles("en");
                }
                return;
            }

            // The swap happens only after the base file has parsed, so a failed load never leaves
            // a partly filled dictionary in use.
            _translations = translations;
        }
    }
}
