namespace Com.Evletro.Companion
{
    /// <summary>
    /// Text keys of the companion app that are passed to I18n.Get by name.
    /// </summary>
    public static class I18nKeysCompanion
    {
        public const string Accessibility_Role_Button = "Accessibility_Role_Button";

        public const string Planned_Time = "Planned_Time";

        public const string MobileCommunity_Occupancy = "MobileCommunity_Occupancy";

        public const string MobileCommunity_Occupancy_Update = "MobileCommunity_Occupancy_Update";

        public const string MobileCommunity_Occupancy_Update_Not_Possible = "MobileCommunity_Occupancy_Update_Not_Possible";
    }
}
