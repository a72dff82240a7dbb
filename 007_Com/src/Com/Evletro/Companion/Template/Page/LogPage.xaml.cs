using Com.Evletro.Common.Page;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Storage;
using System.Linq;
using Com.Evletro.Companion.ViewModels.Log;

namespace Com.Evletro.Companion.Template.Page
{
    /// <summary>
    /// This Content Page shows a debug log.
    /// </summary>
    public partial class LogPage : EvletroContentPage
    {
        /// <summary>
        /// The view model
        /// </summary>
        private LogPageViewModel _viewModel = new LogPageViewModel();

        /// <summary>
        /// Initializes a new instance of the <see cref="LogPage"/> class.
        /// </summary>
        public LogPage()
        {
            InitializeComponent();

            // Set after InitializeComponent so the Picker and Label bindings resolve against this
            // view model.
            BindingContext = _viewModel;

            if (Device.RuntimePlatform == Device.UWP)
            {
                Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            }
        }

        /// <summary>
        /// Updates the toolbar.
        /// </summary>
        protected override void UpdateToolbar()
        {
            ToolbarItem sendMailToolBarItem = new ToolbarItem
            {
                Icon = ImageHelper.GetIconPath("toolbar_send"),
                Text = "Send Log",
                Command = new Xamarin.Forms.Command((s) => SendMail())
            };

            ToolbarItems.Add(sendMailToolBarItem);
        }

        /// <summary>
        /// The Container for additional Log files which should be added to the log mail.
        /// </summary>
        public static HashSet<string> AdditionalLogFiles = new HashSet<string>();

        /// <summary>
        /// Sends the mail.
        /// </summary>
        public void SendMail()
        {
            IFile fileUtil = DependencyService.Get<IFile>();
            // Set before resolving the path, so the log file path is taken from FILES storage.
            fileUtil.FileStorageType = FileStorageType.External;
            string filepath = fileUtil.GetAbsoluteFilePath(EvletroLogger.logFileFolder, EvletroLogger.logFileName);

            // The current log file is always the first attachment. A path added twice to the
            // shared static AdditionalLogFiles set is attached only once.
            List<string> attachments = new List<string>() { filepath };
            if (AdditionalLogFiles.Count > 0)
            {
                attachments.AddRange(AdditionalLogFiles.ToList());
            }

            IIntentUtil intentUtil = DependencyService.Get<IIntentUtil>();
            // No recipient or body is given, and the subject is "Log File " followed by the
            // localized app_name.
            intentUtil.SendEmail(null, "Log File " + I18n.Get("app_name"), null, attachments);
        }
    }
}
