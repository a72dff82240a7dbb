/*
 * Builds the thank-you screen shown after feedback is sent: a message, a check image and a button
 * stacked in a single-column grid. Pressing the button raises LeaveFeedbackTriggered, pops the
 * current page and then switches navigation to the section named by LEAVE_FEEDBACK_NEW_PAGE_TAG.
 */
using System;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Feedback
{
    public class FeedbackSendSuccesfullView : Grid
    {
        public event EventHandler LeaveFeedbackTriggered;

        public FeedbackSendSuccesfullView()
        {
            InitLayout();
            InitContent();
        }

        private void InitLayout()
        {
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // The middle star row takes all spare height, which keeps the message at the top and
            // the button at the bottom, with the image between them.
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
        }

        private void InitContent()
        {
            Margin = EvletroThickness.Thickness(16, 24, 16, 24);
            Label label = new Label
            {
                Style = Application.Current.Resources["LabelLargeStyle"] as Style,
                LineBreakMode = LineBreakMode.WordWrap,
                Text = I18n.I18n.Get("Feedback_ThankYouForTheFeedback"),
                HorizontalOptions = LayoutOptions.Center
            };
            Image image = new Image
            {
                Source = ImageHelper.GetImageSource("feedback_check", true),
                HeightRequest = 120,
                WidthRequest = 120,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 48, 0, 0)
            };

            EvletroButton leaveFeedback = new EvletroButton(I18n.I18n.Get("Feedback_LeaveFeedback"))
            {
                FillColor = (Color)Application.Current.Resources["PrimaryColor"],
                BorderColor = Color.Transparent,
                TextColor = (Color)Application.Current.Resources["PrimaryTextColor"],
                BorderRadius = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsTextToUpper = false

            };
            leaveFeedback.Clicked += (s, e) =>
            {
                // Invoke is called through a null check, so the event may have no handlers.
                LeaveFeedbackTriggered?.Invoke(this, EventArgs.Empty);
                // PopAsync is not awaited, so the section switch starts as soon as the pop is
                // requested rather than after it finishes. Event subscribers run before either
                // navigation step.
                NavigationManager.Instance.PopAsync();
                NavigationManager.Instance.SwitchToSection(LEAVE_FEEDBACK_NEW_PAGE_TAG);
            };
            Children.Add(label, 0, 0);
            Children.Add(image, 0, 1);
            Children.Add(leaveFeedback, 0, 2);
        }

        /// <summary>
        /// This field is public, static and not readonly, so other code can change the target
        /// section. The click handler reads it again on each click.
        /// </summary>
        public static string LEAVE_FEEDBACK_NEW_PAGE_TAG = AppConfig.SidebarMenuEntry.TRIPS;
    }
}
