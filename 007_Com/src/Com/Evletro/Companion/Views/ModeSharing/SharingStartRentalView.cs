/*
 * Fills its container with a localized prompt and a full-width start-rental button, stacked
 * vertically. Pressing the button asks NavigationManager to switch to the interactive map section.
 * CreateInstance and the virtual builder method let a subclass, chosen through TEMPLATE_TYPE,
 * replace this content.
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
    public class SharingStartRentalView : ContentView
    {
        /// <summary>
        /// CreateInstance builds whatever type this static field holds, so a subclass type assigned
        /// here replaces the default view.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(SharingStartRentalView);

        #region Create Instance

        public static SharingStartRentalView CreateInstance()
        {
            return (SharingStartRentalView)Activator.CreateInstance(TEMPLATE_TYPE);
        }
        #endregion

        #region Public Methods

        public SharingStartRentalView() : base()
        {
            InitLayout();
            InitContent();
        }

        private void InitLayout()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        private void InitContent()
        {
            Content = GetStartRentalView();
        }

        /// <summary>
        /// Called from the constructor; an override replaces the whole label and button stack that
        /// becomes Content.
        /// </summary>
        protected virtual View GetStartRentalView()
        {
            StackLayout stackLayout = new StackLayout();

            Label label = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Text = I18n.Get("ModeSharing_CurrentRetalView_StartRentalDescription"),
                Margin = EvletroThickness.Thickness(16, 16, 16, 16),
            };

            label.SetAutomationProperties("SharingCurrentRentalView.Label.StartRental");

            EvletroButton button = new EvletroButton(I18n.Get("ModeSharing_StartRental"), EvletroButton.ButtonShape.Rectangle)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(16, 0, 16, 0),
            };

            button.SetAutomationProperties("SharingCurrentRentalView.Button.StartRental");

            button.Clicked += (object s, EventArgs e) =>
            {
                // The button performs no rental itself; it only switches to the interactive map
                // section, passing null as the second argument.
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.INTERACTIVEMAP, null);
            };

            stackLayout.Children.Add(label);
            stackLayout.Children.Add(button);

            return stackLayout;
        }

        #endregion
    }
}
