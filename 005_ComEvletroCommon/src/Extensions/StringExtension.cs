namespace Com.Evletro.Common.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// The translated text of the key.
        /// </summary>
        public static string I18n(this string key)
        {
            return global::Com.Evletro.Common.I18n.I18n.Get(key);
        }
    }
}
