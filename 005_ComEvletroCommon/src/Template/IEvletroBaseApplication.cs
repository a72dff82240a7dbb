namespace Com.Evletro.Common.Template
{
    /// <summary>
    /// Hooks through which each app customises the shared base application.
    /// </summary>
    public interface IEvletroBaseApplication
    {
        /// <summary>
        /// This function resets all that settings that were sevaed persistently.
        /// </summary>
        void ResetSettings();

        /// <summary>
        /// Override for own control-styles
        /// </summary>
        void SetCustomizedControls();

        /// <summary>
        /// This function returns the Instance of own Page-Objects.
        /// </summary>
        void OverridePages();
    }
}
