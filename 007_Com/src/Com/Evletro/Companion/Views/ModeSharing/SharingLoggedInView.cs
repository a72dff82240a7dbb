/*
 * Shows the signed-in state for sharing mode: a caption with the supplied name, a logout button,
 * and an account button with a hint. The account button appears only when the booking config holds
 * a non-empty account administration URL. Logout is only forwarded to the owner through
 * LogoutClicked. The account button navigates by itself, pushing a WebPage for that URL. The
 * constructor must store the name before building the content, because the name label copies it
 * once; later changes to _name do not reach the label.
 */
using System;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingLoggedInView : Grid
    {
        string _name;

        public event EventHandler LogoutClicked;
        public event EventHandler AccountClicked;

        public SharingLoggedInView(string name)
        {
            _name = name;
            InitContent();
            InitLayout();
        }

        void InitLayout()
        {
            Margin = EvletroThickness.Thickness(16, 32, 16, 16);

            // There are three auto rows, for the name line, the logout button and the optional
            // account block. The columns are auto-sized for the caption and star-sized for the
            // name.
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
        }

        void InitContent()
        {
            var labelLoggedInAs = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(8, 0, 0, 0),
                Text = I18n.Get("ModeSharing_LoggedIn_As")
            };
            labelLoggedInAs.SetAutomationProperties("SharingLoggedInView.Label.LoggedInAs");

            var labelName = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(8, 0, 0, 0),
                Text = _name
            };
            labelName.SetAutomationProperties("SharingLoggedInView.Label.Name");

            Children.Add(labelLoggedInAs, 0, 0);
            Children.Add(labelName, 1, 0);
            // With Children.Add(view, left, right, top, bottom) the right and bottom bounds are
            // exclusive. So 0, 2, 1, 2 spans both columns in row 1, and 0, 2, 2, 3 does the same
            // in row 2.
            Children.Add(GetLogoutButton(), 0, 2, 1, 2);

            // The URL is checked only once, at construction, and later config changes do not add
            // or remove the button. When the button is absent, row 2 has no child and its auto
            // height collapses to zero.
            if (!string.IsNullOrEmpty(AppConfig.Instance.ModeSharingBookingConfig.BookingAccountAdministrationUrl))
            {
                Children.Add(GetAccountButton(), 0, 2, 2, 3);
            }
        }

        View GetAccountButton()
        {
            var layout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
            };

            var evletroButton = new EvletroButton(I18n.Get("ModeSharing_Account"))
            {
                Margin = EvletroThickness.Thickness(0, 16, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            evletroButton.SetAutomationProperties("SharingLoggedInView.Button.Logout");
            evletroButton.Clicked += (s, e) =>
            {
                // The URL is read again when the button is clicked, so the page opens whatever the
                // config holds at that moment.
                var url = AppConfig.Instance.ModeSharingBookingConfig.BookingAccountAdministrationUrl;
                var webPage = new WebPage();
                var bundle = new EvletroBundle();
                bundle.PutValue(Keys.CacheAddPageUrlForOfflineUse, false);
                bundle.PutValue(Keys.KEY, "ModeSharingLoginPage");
                // The same URL is stored under both language keys, so the page opens the same
                // address whether De or En applies.
                bundle.PutValue(Keys.URL_KEY, new System.Collections.Generic.Dictionary<string, string>
                {
                    {Keys.De, url},
                    {Keys.En, url},
                });
                webPage.Bundle = bundle;
                // The returned task is not awaited, so the handler returns before navigation
                // completes.
                NavigationManager.Instance.PushAsync(webPage, false);
            };

            var label = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(8),
                Text = I18n.Get("ModeSharing_Account_Hint")
            };

            layout.Children.Add(evletroButton);
            layout.Children.Add(label);

            return layout;
        }

        View GetLogoutButton()
        {
            var evletroButton = new EvletroButton(I18n.Get("ModeSharing_Logout"))
            {
                Margin = EvletroThickness.Thickness(0, 16, 0, 16),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            evletroButton.SetAutomationProperties("SharingLoggedInView.Button.Logout");
            // Raises LogoutClicked with this view as the sender. If there are no subscribers, the
            // click does nothing.
            evletroButton.Clicked += (s, e) => LogoutClicked?.Invoke(this, EventArgs.Empty);
            return evletroButton;
        }
    }
}
