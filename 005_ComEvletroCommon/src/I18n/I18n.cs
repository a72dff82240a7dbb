/*
 * Holds the current language and culture as static state and answers text lookups. Get looks first
 * in the overrides for LANGUAGE, then in the platform ILocale, which is fetched lazily from
 * DependencyService, and returns the key itself when no ILocale is available. SetLanguage reduces
 * any input to a pooled language, picks the matching culture and has the locale load that
 * language's files. SetDynamicOverride fills the per-language table that both Get and Has consult
 * first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.I18n
{
    /// <summary>
    /// Translated texts and the current language. The texts come from the platform's ILocale;
    /// a key with no text comes back as the key itself. Texts sent by the remote config
    /// (SetDynamicOverride) win over the bundled ones.
    /// </summary>
    public static class I18n
    {
        #region Keys
        /// <summary>
        /// Each value equals its name, so the key that is looked up is also the text shown when no
        /// translation exists.
        /// </summary>
        public const string Accessibility_ResultList = "Accessibility_ResultList";
        public const string Error_OriginAndDestinationAndViaIdentical = "Error_OriginAndDestinationAndViaIdentical";
        public const string Error_OriginAndDestinationIdentical = "Error_OriginAndDestinationIdentical";
        public const string Favor = "Favor";
        public const string Information = "Information";
        public const string Ok = "Ok";
        public const string Refresh = "Refresh";
        public const string Ticket_NotAvailable_Information = "Ticket_NotAvailable_Information";
        public const string Title_TripResultPage = "Title_TripResultPage";
        public const string Toolbar_ContinueJourney = "Toolbar_ContinueJourney";
        public const string Toolbar_Favorite_Trip = "Toolbar_Favorite_Trip";
        public const string Toolbar_FirstTrip = "Toolbar_FirstTrip";
        public const string Toolbar_LastTrip = "Toolbar_LastTrip";
        public const string Toolbar_NewTrip = "Toolbar_NewTrip";
        public const string Toolbar_Settings = "Toolbar_Settings";
        public const string Toolbar_Unfavorite_Trip = "Toolbar_Unfavorite_Trip";
        public const string TripResultPage_DeletedFavourite = "TripResultPage_DeletedFavourite";
        public const string TripResultPage_OnlyFootWalkInTripResult_EalierClicked = "TripResultPage_OnlyFootWalkInTripResult_EalierClicked";
        public const string TripResultPage_OnlyFootWalkInTripResult_LaterClicked = "TripResultPage_OnlyFootWalkInTripResult_LaterClicked";
        public const string TripResultPage_SetAsFavourite = "TripResultPage_SetAsFavourite";
        #endregion

        /// <summary>
        /// Only de and ar get their own culture; every other language maps to en-GB.
        /// </summary>
        public const string CULTURENAME_DE = "de-DE";
        public const string CULTURENAME_EN = "en-GB";
        public const string CULTURENAME_AR = "ar-SA";

        /// <summary>
        /// The languages the app ships texts for.
        /// </summary>
        public static readonly List<string> LanguagePool = new List<string> { "de", "en", "ar" };

        /// <summary>
        /// Language, then key, then text. Filled only by SetDynamicOverride and consulted only for
        /// the current LANGUAGE.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> _dynamicOverrides = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Cached once found. A null result is not kept, so each later access asks
        /// DependencyService again.
        /// </summary>
        private static ILocale _locale;

        /// <summary>
        /// German until SetLanguage runs.
        /// </summary>
        public static string LANGUAGE { get; private set; } = "de";

        public static CultureInfo CULTURE { get; private set; } = new CultureInfo(CULTURENAME_DE);

        private static ILocale Locale
        {
            get
            {
                if (_locale == null)
                {
                    try
                    {
                        _locale = DependencyService.Get<ILocale>();
                    }
                    catch (InvalidOperationException)
                    {
                        // Forms is not started yet (no platform services): there are no texts,
                        // so keys are returned as they are until it is.
                    }
                }
                return _locale;
            }
        }

        /// <summary>
        /// A language outside the pool falls back to English.
        /// </summary>
        public static void SetLanguage(string language)
        {
            // Matching is exact and case-sensitive, so "fr", "DE" or "de-DE" all become "en".
            if (language == null || !LanguagePool.Contains(language))
            {
                language = "en";
            }
            LANGUAGE = language;
            // For example "ar" gives ar-SA, and "en" falls through to en-GB.
            CULTURE = new CultureInfo(language.Equals("de") ? CULTURENAME_DE : language.Equals("ar") ? CULTURENAME_AR : CULTURENAME_EN);
            // Without a locale only LANGUAGE and CULTURE change; no translation files are loaded.
            if (Locale != null)
            {
                Locale.LoadTranslationFiles(language);
                Locale.UpdateLanguage();
            }
        }

        public static void SetSystemLanguage()
        {
            // A missing locale or a null device language ends in English.
            SetLanguage(Locale?.GetDeviceLanguage());
        }

        public static void SetDynamicOverride(string language, string key, string value)
        {
            if (language == null || key == null)
            {
                return;
            }
            // The inner table for a language is created on its first override.
            if (!_dynamicOverrides.TryGetValue(language, out Dictionary<string, string> texts))
            {
                texts = new Dictionary<string, string>();
                _dynamicOverrides.Add(language, texts);
            }
            // A later call with the same key replaces the text. A null value is stored too, and
            // Get then returns null for that key.
            texts[key] = value;
        }

        /// <summary>
        /// The text of the key in the current language, with each placeholder of replacements
        /// (e.g. "-stop-") replaced by its value.
        /// </summary>
        public static string Get(string key, Dictionary<string, string> replacements = null)
        {
            if (key == null)
            {
                return null;
            }
            string text;
            // Overrides for other languages stay unused until SetLanguage switches to them.
            if (!(_dynamicOverrides.TryGetValue(LANGUAGE, out Dictionary<string, string> texts) && texts.TryGetValue(key, out text)))
            {
                text = Locale == null ? key : Locale.GetString(key);
            }
            if (replacements != null && text != null)
            {
                foreach (KeyValuePair<string, string> replacement in replacements)
                {
                    // Each placeholder is replaced everywhere it occurs, in dictionary order, e.g.
                    // "Stop -stop-" with {"-stop-": "Central"} gives "Stop Central". A null value
                    // removes the placeholder.
                    text = text.Replace(replacement.Key, replacement.Value ?? "");
                }
            }
            return text;
        }

        public static bool Has(string key)
        {
            if (key == null)
            {
                return false;
            }
            if (_dynamicOverrides.TryGetValue(LANGUAGE, out Dictionary<string, string> texts) && texts.ContainsKey(key))
            {
                return true;
            }
            // Also true for an override whose value is null.
            return Locale != null && Locale.HasString(key);
        }

        /// <summary>
        /// Arabic shows Arabic-Indic digits; every other language keeps the text.
        /// </summary>
        public static string TranslateNumbers(string text)
        {
            if (text == null || !LANGUAGE.Equals("ar"))
            {
                return text;
            }
            StringBuilder result = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // Shifts '0' to '9' by offset onto U+0660 to U+0669, e.g. '5' becomes U+0665;
                // every other character is kept as it is.
                result.Append(c >= '0' && c <= '9' ? (char)('\u0660' + (c - '0')) : c);
            }
            return result.ToString();
        }
    }
}
