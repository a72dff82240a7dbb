/*
 * Log viewer page whose toolbar button emails the app's log file plus any registered extra files.
 * The view model is bound at construction, and on UWP the navigation bar is hidden.
 */
using System.IO;
using Com.Evletro.Companion.ViewModels.Log;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Storage;
using System.Collections.Generic;
using Com.Evletro.Common.I18n;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Common.Template.Page
{
    [XamlFilePath("Template/Page/LogPage.xaml")]
    public partial class LogPage : EvletroContentPage
    {
        /// <summary>
        /// Static and shared by every LogPage; paths added here are attached after the main log
        /// file in each mail, and the set drops duplicate paths.
        /// </summary>
        public static HashSet<string> AdditionalLogFiles = new HashSet<string>();

        LogPageViewModel _viewModel = new LogPageViewModel();

        public LogPage()
        {
            InitializeComponent();
            BindingContext = _viewModel;

            if (Device.RuntimePlatform == Device.UWP)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }

        /// <summary>
        /// Updates the toolbar.
        /// </summary>
        protected override void UpdateToolbar()
        {
            ToolbarItem searchButton = new ToolbarItem
            {
                Icon = (FileImageSource)ImageHelper.GetIconPath("toolbar_send"),
                Text = "Send Log",
                Command = new Command(SendMail)
            };

            ToolbarItems.Add(searchButton);
        }

        public void SendMail()
        {

            IFile ioService = DependencyService.Get<IFile>();
            // The storage type is set before resolving the path, so GetAbsoluteFilePath is asked
            // for the external location of the logger's folder and file name.
            ioService.FileStorageType = FileStorageType.External;
            string filelocation = ioService.GetAbsoluteFilePath(EvletroLogger.logFileFolder, EvletroLogger.logFileName);

            List<string> files = new List<string>() { filelocation };
            if (AdditionalLogFiles.Count > 0)
            {
                files.AddRange(AdditionalLogFiles);
            }

            // The subject joins "Log File " with the localized app_name string.
            DependencyService.Get<IIntentUtil>().SendEmail(null, "Log File " + Com.Evletro.Common.I18n.I18n.Get("app_name"), null, files);

        }
    }
}
