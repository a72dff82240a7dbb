/*
 * Builds the pieces of a bottom detail panel: styled key and value labels, thin separators, and
 * tappable labels that open a web link, dial a number or launch an external app. HasContent only
 * reports whether _contentLayout holds any child. The external-app label tries its main link
 * first. If that fails and a backup link exists, it offers the backup behind a confirmation alert.
 * Otherwise it shows a snackbar naming the provider looked up through _odv, so that path needs an
 * instance built with a non-null Odv. Key labels get their text from I18n, using a prefix chosen
 * by BottomViewType.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Point
{
	public class BottomBaseContentView : ContentView
    {
        /// <summary>
        /// Both fields start as empty instances, so HasContent and readers of _inputList never see
        /// null unless a constructor overwrites them.
        /// </summary>
        protected StackLayout _contentLayout = new StackLayout();
        protected List<string> _inputList = new List<string>();

        /// <summary>
        /// Set only by the Odv constructor. The app-not-found and store-error snackbars read its
        /// CoordInfoDetail.ProviderID.
        /// </summary>
        protected Odv _odv;

        // ReSharper disable once MemberCanBePrivate.Global
        protected BottomBaseContentView(Odv odv)
        {
            // A null argument leaves _odv unset rather than throwing.
            if (odv == null)
            {
                return;
            }

            _odv = odv;
        }

        public BottomBaseContentView(List<string> inputList)
        {
            // Replaces the default empty list with the caller's list; _odv stays null on this
            // path.
            _inputList = inputList;
        }

        public bool HasContent
        {
            get
            {
                // True once at least one child view is in the layout; an empty or missing layout
                // counts as no content.
                if (_contentLayout != null && _contentLayout.Children.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        protected bool IsHyperlink(string input)
        {
            if (input.StartsWith("http", System.StringComparison.OrdinalIgnoreCase) ||
                input.StartsWith("www", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a label, which can be tapped to open the hyperlink to a browser.
        /// </summary>
        /// <param name="link">Link without preceding http:// .</param>
        /// <returns>View with hyperlink.</returns>
        protected View GetHyperlinkLabel(string link)
        {
            // Hyperlinks need to start with a protocol.
            if (link.StartsWith("www", System.StringComparison.OrdinalIgnoreCase))
            {
                link = "https://" + link;
            }

            var label = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = Color.Blue,
                Text = link
            };
            label.SetAutomationProperties("BottomBaseView.Label.Link");

            var tapGesture = new TapGestureRecognizer();

            // The lambda captures the adjusted link, so the tap opens the prefixed URI. A string
            // that is not a valid absolute URI makes the Uri constructor throw at tap time, not
            // when the label is built.
            tapGesture.Tapped += (s, e) => { Device.OpenUri(new System.Uri(link)); };
            label.GestureRecognizers.Add(tapGesture);

            return label;
        }

        /// <summary>
        /// Creates a label, which can be tapped to open the hyperlink to a browser.
        /// </summary>
        /// <param name="labelName">Label to be shown.</param>
        /// <param name="link">Link without preceding http://.</param>
        /// <returns>View with hyperlink.</returns>
        protected View GetHyperlinkLabel(string labelName, string link)
        {
            // Hyperlinks need to start with a protocol.
            if (link.StartsWith("www", System.StringComparison.OrdinalIgnoreCase))
            {
                link = "https://" + link;
            }

            var label = new Label
            {
                Text = labelName
            };

            // Same link handling as the overload above, but the shown text is labelName wrapped in
            // a ClickableLabel instead of the raw link in blue.
            var clickableLabel = new ClickableLabel(label, true);
            clickableLabel.SetAutomationProperties("BottomBaseView.Label.Link");

            var tapGesture = new TapGestureRecognizer();

            tapGesture.Tapped += (s, e) => { Device.OpenUri(new System.Uri(link)); };
            clickableLabel.GestureRecognizers.Add(tapGesture);

            return clickableLabel;
        }

        /// <summary>
        /// Tapping tries to open link through the platform IOpenExternalApp service; backupLink is
        /// the second choice, for example a store page.
        /// </summary>
        protected View GetUriLabel(string labelName, string link, string backupLink = null)
        {
            var label = new Label
               {
                   Text = labelName,
                   LineBreakMode = LineBreakMode.TailTruncation,
                   VerticalOptions = LayoutOptions.Center,
                   HorizontalOptions = LayoutOptions.FillAndExpand
               };

            var clickableLabel = new ClickableLabel(label, true);

            clickableLabel.SetAutomationProperties("BottomBaseView.Label.Link");
            
            var tapGesture = new TapGestureRecognizer();

            tapGesture.Tapped += ClickableLabelOnTapped;
            void ClickableLabelOnTapped(object s, System.EventArgs e)
            {
                // The launch runs through MainThreadHelper because it touches UI (alerts,
                // snackbars).
                MainThreadHelper.InvokeOnMainThread(openDeepLink);
            }

            async void openDeepLink()
            {
                // With no main link, the backup becomes the link and is then cleared. A failed
                // launch then goes straight to the snackbar instead of offering the same link
                // again.
                if (string.IsNullOrEmpty(link))
                {
                    link = backupLink;
                    backupLink = string.Empty;
                }

                bool isLaunched = DependencyService.Get<IOpenExternalApp>().Launch(link);
                if (!isLaunched)
                {
                    if (!string.IsNullOrEmpty(backupLink))
                    {
                        // The backup is offered through a confirmation alert rather than launched
                        // directly.
                        MainThreadHelper.InvokeOnMainThread(() => { ShowAppStoreDisplayAlert(backupLink); });
                    }
                    else
                    {
                        // Needs _odv and its CoordInfoDetail to be set; text is, for example, the
                        // provider name followed by the localized not-found message.
                        var providerName =
                            ModeSharingManager.Instance.GetProvider(_odv.CoordInfoDetail.ProviderID).Name;
                        var text = providerName + " " + I18n.Get("App2App_AppNotFound");

                        NavigationManager.Instance.CurrentPage.SetSnackbar(text,
                            EvletroSnackbar.SnackbarDuration.Long);
                    }
                }
            }

            clickableLabel.GestureRecognizers.Add(tapGesture);

            return clickableLabel;
        }

        /// <summary>
        /// Shows a platform-specific prompt; only if the user confirms does it try to launch link,
        /// and a failed launch ends in a platform-specific error snackbar.
        /// </summary>
        private async void ShowAppStoreDisplayAlert(string link)
        {
            string text = "";
            // Any platform other than "Android" gets the iOS wording.
            if (Device.RuntimePlatform == "Android")
            {
                text = I18n.Get("App2App_OpenAndroidPlaystore");
            }
            else
            {
                text = I18n.Get("App2App_OpenIosPlaystore");
            }

            // DisplayAlert returns true when the "Confirm" button is chosen; "Cancel" ends the
            // method with nothing launched.
            bool ok = await Application.Current.MainPage.DisplayAlert(
                I18n.Get("Information"), text, I18n.Get("Confirm"), I18n.Get("Cancel"));

            if (ok)
            {
                bool isLaunched = DependencyService.Get<IOpenExternalApp>().Launch(link);
                if (!isLaunched)
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        text = ModeSharingManager.Instance.GetProvider(_odv.CoordInfoDetail.ProviderID).Name + " " +
                               I18n.Get("App2App_AndroidStoreError");
                    }
                    else
                    {
                        text = ModeSharingManager.Instance.GetProvider(_odv.CoordInfoDetail.ProviderID).Name + " " +
                               I18n.Get("App2App_IosStoreError");
                    }

                    NavigationManager.Instance.CurrentPage.SetSnackbar(text,
                        EvletroSnackbar.SnackbarDuration.Long);
                }
            }
        }

        protected View GetPhoneLabel(string phoneNumber)
        {
            var label = new Label { Style = Application.Current.Resources["LabelMediumStyle"] as Style };

            label.TextColor = Color.Blue;
            label.Text = phoneNumber;
            label.SetAutomationProperties("BottomBaseView.Label.PhoneNumber");

            var tapGesture = new TapGestureRecognizer();

            // Tapping hands "tel:" plus the raw number to the OS, for example "tel:12345". The
            // number is not cleaned, so characters invalid in a URI make the Uri constructor
            // throw.
            tapGesture.Tapped += (s, e) => { Device.OpenUri(new System.Uri("tel:" + phoneNumber)); };
            label.GestureRecognizers.Add(tapGesture);

            return label;
        }

        /// <summary>
        /// Builds a caption such as I18n.Get("PoiDescLabel_Name") + ": " for key "Name" with POI.
        /// Station and any other value use no prefix, so the lookup is just I18n.Get(key).
        /// </summary>
        protected View GetKeyLabel(string key, BottomViewType bottomViewType, bool isBold = true)
        {
            var uniqueI18NPart = "";
            switch (bottomViewType)
            {
                case BottomViewType.DEPARTURE:
                    uniqueI18NPart = "DepartureDescLabel_";
                    break;
                case BottomViewType.PARKOBJECT:
                    uniqueI18NPart = "ParkObjDescLabel_";
                    break;
                case BottomViewType.POI:
                    uniqueI18NPart = "PoiDescLabel_";
                    break;
                case BottomViewType.MODESHARER:
                    uniqueI18NPart = "ModeSharerDescLabel_";
                    break;
                default:
                    break;
            }

            var label = new Label { Style = Application.Current.Resources["LabelMediumStyle"] as Style };

            // The colon and space are added here, so localized key texts should not include them.
            label.Text = I18n.Get(uniqueI18NPart + key) + ": ";
            if (!isBold)
            {
                // Set explicitly in both branches so the chosen weight overrides whatever
                // LabelMediumStyle sets.
                label.SetValue(Label.FontAttributesProperty, FontAttributes.None);
            }
            else
            {
                label.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
            }

            return label;
        }

        /// <summary>
        /// Same style and weight handling as GetKeyLabel, but the text is shown as given with no
        /// lookup; the default is regular weight.
        /// </summary>
        protected View GetValueLabel(string value, bool isBold = false)
        {
            var label = new Label { Style = Application.Current.Resources["LabelMediumStyle"] as Style };

            label.Text = value;
            label.SetAutomationProperties("BottomBaseView.Label.Name");

            if (!isBold)
            {
                label.SetValue(Label.FontAttributesProperty, FontAttributes.None);
            }
            else
            {
                label.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
            }

            return label;
        }

        /// <summary>
        /// A one-unit-high gray line at 20% opacity used to divide rows.
        /// </summary>
        protected BoxView GetSeperatorView()
        {
            var boxView = new BoxView();

            boxView.HeightRequest = 1;
            boxView.Color = Color.Gray;
            boxView.Opacity = 0.2;

            return boxView;
        }

        /// <summary>
        /// Selects the I18n key prefix in GetKeyLabel; Station has no prefix of its own.
        /// </summary>
        protected enum BottomViewType
        {
            POI,
            PARKOBJECT,
            MODESHARER,
            DEPARTURE,
            Station
        }
    }
}
