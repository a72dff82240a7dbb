using Xamarin.Essentials;

namespace Com.Evletro.Companion.Util
{
    /// <summary>
    /// Shortcut identifier strings.
    /// </summary>
    public static class ShortcutIdentifier 
    {
        /// <summary>
        /// The "Shortcut_Departures" constant.
        /// </summary>
        public const string Departures = "Shortcut_Departures";

        /// <summary>
        /// The "Shortcut_BuyTicket" constant that is used for defining the BuyTicket-Shortcut.
        /// </summary>
        public const string BuyTicket = "Shortcut_BuyTicket";

        /// <summary>
        /// The "Shortcut_PersonalArea" constant that is used for defining the PersonalArea-Shortcut.
        /// </summary>
        public const string PersonalArea = "Shortcut_PersonalArea";

        /// <summary>
        /// The "MDVCMPNShortcutHelperDefault.ZENBETECBringMeHomeTile.Work" constant that is used for defining the PersonalAreaWork-Shortcut.
        /// </summary>
        public const string PersonalAreaWork = "MDVCMPNShortcutHelperDefault.ZENBETECBringMeHomeTile.Work";

        /// <summary>
        /// The "MDVCMPNShortcutHelperDefault.ZENBETECBringMeHomeTile.Home" constant that is used for defining the PersonalAreaHome-Shortcut.
        /// </summary>
        public const string PersonalAreaHome = "MDVCMPNShortcutHelperDefault.ZENBETECBringMeHomeTile.Home";
    }
}
