/*
 * Holds string constants, each equal to its own name, so matching an action is a plain string
 * comparison.
 */
namespace Com.Evletro.Common.EvletroEventArgs
{
    /// <summary>
    /// What a view asks its page to do through EvletroEventArgs; the same names serve as
    /// parameter keys.
    /// </summary>
    public static class EvletroEventArgsAction
    {
        /// <summary>
        /// Keep each value identical to its name. Because these are compile-time constants, callers
        /// build the value into their own code, so changing one means rebuilding those callers.
        /// </summary>
        public const string CALCULATETRIPWITHOUTLINE = "CALCULATETRIPWITHOUTLINE";
        public const string CREATEREPORT = "CREATEREPORT";
        public const string HIDEPLEASEWAIT = "HIDEPLEASEWAIT";
        public const string HIGHLIGHTLAYER = "HIGHLIGHTLAYER";
        public const string LINE = "LINE";
        public const string ODV = "ODV";
        public const string OPENBOTTOMVIEW = "OPENBOTTOMVIEW";
        public const string REGISTRATEFORPAGEDISAPPEARING = "REGISTRATEFORPAGEDISAPPEARING";
        public const string SCROLLTO = "SCROLLTO";
        public const string SHIFTEARLIER = "SHIFTEARLIER";
        public const string SHIFTLATER = "SHIFTLATER";
        public const string SHOWONMAP = "SHOWONMAP";
        public const string SHOWPLEASEWAIT = "SHOWPLEASEWAIT";
        public const string SHOWTIMETABLE = "SHOWTIMETABLE";
        public const string SURROUNDINGMAP = "SURROUNDINGMAP";
    }
}
