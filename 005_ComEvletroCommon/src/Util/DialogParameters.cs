namespace Com.Evletro.Common.Util
{
    using Com.Evletro.Common.Views;

    /// <summary>
    /// Container for all parameterts needed to configure a dialog
    /// </summary>
    public class DialogParameters
    {
        /// <summary>
        /// Content of the Dialog
        /// </summary>
        public DialogView DialogView { get; set; }

        /// <summary>
        /// Specify if a dialog should be auto closed after specific period of time. False means manuall closing of the dialog is needed (with close button etc.)
        /// </summary>
        public bool AutoClose { get; set; }

        /// <summary>
        /// Specify if a dialog should be forced to be openend (also when a dialog is already opened for example), useful for command/busy dialogs
        /// </summary>
        public bool ForceUpdate { get; set; }

        /// <summary>
        /// A undestructible cannot be automatically closed under any circumstances, only manually (through a button or similar)
        /// </summary>
        public bool IsUndestructible { get; set; }

        /// <summary>
        /// Specifies if the dialog has been manually opened by user, should disable all other behaviour that receive new errorinfo, messages etc. and just custom content useful then
        /// </summary>
        public bool IsManualOpenedByUser { get; set; }

        /// <summary>
        /// Text that should be read aloud if the text to speech option is activated 
        /// if text to speech option is deactivated, this string isnt used
        /// </summary>
        public string TextToSpeech { get; set; } = string.Empty;

        /// <summary>
        /// Specifies if device should vibrate when dialog appears
        /// </summary>
        public bool EnableVibration { get; set; } = true;
    }
}
