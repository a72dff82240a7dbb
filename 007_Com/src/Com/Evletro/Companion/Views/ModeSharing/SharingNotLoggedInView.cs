/*
 * Prompts a signed-out user in sharing mode with the supplied text above a full-width login
 * button. The click is only forwarded through LoginClicked for the owner to handle.
 */
using System;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingNotLoggedInView : Grid
    {
        public static Type TEMPLATE_TYPE = typeof(SharingNotLoggedInView);

        string _text;

        /// <summary>
        /// Builds from TEMPLATE_TYPE, passing the text as the only constructor argument. A type
        /// assigned to that field needs a public constructor taking one string and must derive from
        /// this class, otherwise Activator or the cast throws.
        /// </summary>
        public static SharingNotLoggedInView CreateInstance(string text)
        {
            return (SharingNotLoggedInView)Activator.CreateInstance(TEMPLATE_TYPE, text);
        }

        public event EventHandler LoginClicked;

        public SharingNotLoggedInView(string text)
        {
            // The text must be stored before InitContent runs, because the label copies it once
            // and is not updated afterwards.
            _text = text;
            InitContent();
            InitLayout();
        }

        void InitLayout()
        {
            Margin = EvletroThickness.Thickness(16, 16, 16, 16);

            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // A single star column lets the label and the button span the full width.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
        }

        void InitContent()
        {
            var labelName = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(8, 0, 0, 0),
                Text = _text
            };
            labelName.SetAutomationProperties("SharingNotLoggedInView.Label.PleaseLogIn");

            Children.Add(labelName, 0, 0);
            Children.Add(GetLoginButton(), 0, 1);
        }

        View GetLoginButton()
        {
            var evletroButton = new EvletroButton(I18n.Get("ModeSharing_Login"))
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            evletroButton.SetAutomationProperties("SharingNotLoggedInView.Button.Login");
            // If there are no subscribers, the click does nothing.
            evletroButton.Clicked += (s, e) => LoginClicked?.Invoke(this, EventArgs.Empty);
            return evletroButton;
        }
    }


}
