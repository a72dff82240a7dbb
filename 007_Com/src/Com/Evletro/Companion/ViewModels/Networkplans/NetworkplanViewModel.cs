/*
 * Wraps one NetworkPlan as a list row and reads its texts, download state and thumbnail from the
 * plan and NetworkplanManager.Instance on every access instead of storing them. A tap runs
 * OpenAsync, which downloads through the manager only while IsDownloaded is false, raises the
 * as-of bindings, and then reports either a failure message or an ITEM_SELECTED command carrying
 * the plan. Delete asks the manager to remove the plan and raises the same bindings. Every result
 * leaves through ViewModelListener, and nothing is sent while it is null.
 */
using System;
using System.Threading;
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Config;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Storage;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.Networkplans
{
    /// <summary>
    /// One network plan in the list. A tap downloads the plan when there is no current copy and
    /// then reports it as selected, so the page can open the stored file; delete removes the
    /// stored copy.
    /// </summary>
    public class NetworkplanViewModel : ViewModel
    {
        /// <summary>
        /// Backs ActivityIndicatorVisible: set by the callback that OpenAsync hands to the manager
        /// and cleared when the download call returns; OpenAsync ignores taps while it is true.
        /// </summary>
        private bool _isDownloading;

        public NetworkplanViewModel(NetworkPlan networkPlan)
        {
            NetworkPlan = networkPlan;
            // Command does not wait for OpenAsync, so a second tap can arrive while a download
            // runs; only the _isDownloading check keeps them apart.
            ViewClickCommand = new Command(async () => await OpenAsync());
            DeleteCommand = new Command(() =>
            {
                NetworkplanManager.Instance.DeleteNetworkPlan(NetworkPlan);
                // IsDownloaded and both as-of properties are computed, so they must be raised by
                // name after the manager changes the plan.
                OnPropertyChanged(nameof(AsOfText));
                OnPropertyChanged(nameof(AsOfTextVisible));
                SendMessage(EvletroCommandAction.SHOW_SNACKBAR, I18n.Get("Networkplan_Deleted"));
            });
        }

        public NetworkPlan NetworkPlan { get; private set; }

        public ICommand ViewClickCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        private NetworkPlan.NetworkPlanI18n Texts
        {
            // Uses the entry for the current I18n.LANGUAGE when the plan has one, otherwise
            // DefaultI18n; the callers guard the result with ?.
            get { return NetworkPlan.I18n != null && NetworkPlan.I18n.ContainsKey(I18n.LANGUAGE) ? NetworkPlan.I18n[I18n.LANGUAGE] : NetworkPlan.DefaultI18n; }
        }

        public string LabelText
        {
            // With no texts or no label, the plan key is shown instead.
            get { return Texts?.Label ?? NetworkPlan.Key; }
        }

        public string DescriptionText
        {
            get { return Texts?.Description ?? ""; }
        }

        public bool IsDescriptionLabelVisible
        {
            get { return !string.IsNullOrEmpty(DescriptionText); }
        }

        public bool IsDownloaded
        {
            // A plan counts as downloaded only with a positive stamp and no update required, so a
            // stale copy shows no as-of text and is fetched again on tap.
            get { return NetworkPlan.LastDownloadStamp > 0 && !NetworkplanManager.Instance.RequiresUpdate(NetworkPlan); }
        }

        public string AsOfText
        {
            // Yields the localized as-of text, a space and the date of LastDownloadStamp; empty
            // when the plan is not counted as downloaded.
            get { return IsDownloaded ? I18n.Get("Networkplan_AsOf") + " " + DateTimeHelper.GetDateString(NetworkPlan.LastDownloadStamp) : ""; }
        }

        public bool AsOfTextVisible
        {
            get { return IsDownloaded; }
        }

        public bool ActivityIndicatorVisible
        {
            get { return _isDownloading; }
            private set
            {
                _isDownloading = value;
                OnPropertyChanged(nameof(ActivityIndicatorVisible));
            }
        }

        /// <summary>
        /// The thumbnail stored beside the plan, if it was downloaded.
        /// </summary>
        public ImageSource ThumbnailImageSource
        {
            get
            {
                // The file service is looked up on each read; a missing service or a missing
                // '<key>_thumb.png' in 'networkplans' returns null, so no image is shown.
                IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
                string name = NetworkPlan.Key + "_thumb.png";
                if (file == null || !file.FileExists("networkplans", name))
                {
                    return null;
                }
                // The stream factory runs only when the image source loads, so the file is opened
                // then and not here.
                return ImageSource.FromStream(() => file.OpenFileForRead("networkplans", name));
            }
        }

        public string AccessibilityText
        {
            get { return LabelText + ", " + DescriptionText; }
        }

        private async System.Threading.Tasks.Task OpenAsync()
        {
            if (_isDownloading)
            {
                return;
            }
            if (!IsDownloaded)
            {
                // Status 200 means success; -2 selects the no-connection text and any other value
                // the generic failure text.
                int status = await NetworkplanManager.Instance.DownloadNetworkPlan(NetworkPlan,
                    (s, e) => ActivityIndicatorVisible = true, null, CancellationToken.None);
                // The indicator is cleared and the as-of bindings raised whatever the status, so
                // the spinner does not stay on after a failure.
                ActivityIndicatorVisible = false;
                OnPropertyChanged(nameof(AsOfText));
                OnPropertyChanged(nameof(AsOfTextVisible));
                if (status != 200)
                {
                    SendMessage(EvletroCommandAction.SHOW_MESSAGE, I18n.Get(status == -2 ? "Error_NoConnectionToServer_Description" : "Networkplan_DownloadFailed"));
                    return;
                }
            }

            // Reached when the plan was already current or the download returned 200.
            if (ViewModelListener != null)
            {
                var command = new EvletroCommand(EvletroCommandAction.ITEM_SELECTED);
                command.SetParameter(EvletroCommandParameter.NETWORKPLAN, NetworkPlan);
                ViewModelListener.OnCommandTriggered(this, command);
            }
        }

        /// <summary>
        /// The text travels as the MESSAGE parameter; without a listener it is dropped.
        /// </summary>
        private void SendMessage(EvletroCommandAction action, string message)
        {
            if (ViewModelListener != null)
            {
                var command = new EvletroCommand(action);
                command.SetParameter(EvletroCommandParameter.MESSAGE, message);
                ViewModelListener.OnCommandTriggered(this, command);
            }
        }
    }
}
