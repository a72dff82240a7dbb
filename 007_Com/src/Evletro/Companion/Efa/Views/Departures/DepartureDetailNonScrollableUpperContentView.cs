/*
 * Builds the white, padded upper panel of a departure detail view: a single tappable "show all"
 * row with a localized label and a direction arrow. Tapping the row builds a line from the
 * departure's data and pushes a stop-sequence page for that line. The constructor fills the panel
 * only when the departure and its next stops are present, and the tap handler relies on that.
 */
using System;
using Xamarin.Forms;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Template.Page;

namespace Evletro.Companion.Efa.Views.Departures
{
    internal class DepartureDetailNonScrollableUpperContentView : StackLayout
    {
        protected Departure _departure;

        /// <summary>
        /// Holds the type that CreateInstance builds, so it can name a subclass instead. That
        /// subclass needs a public constructor taking a Departure.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DepartureDetailNonScrollableUpperContentView);

        public static DepartureDetailNonScrollableUpperContentView CreateInstance(Departure departure)
        {
            return (DepartureDetailNonScrollableUpperContentView)Activator.CreateInstance(TEMPLATE_TYPE, departure);
        }


        public DepartureDetailNonScrollableUpperContentView(Departure departure)
        {
            this._departure = departure;
            // On a null departure or missing next stops the panel stays an empty StackLayout with
            // default styling. Then no tap handler exists, so OnShowAllTapped never sees a null
            // departure.
            if (this._departure == null || (this._departure.NextStops == null))
                return;

            this.InitLayout();
            // This virtual call runs inside the constructor, so a subclass override executes
            // before the subclass's own constructor body.
            this.InitContent();
        }


        protected void InitLayout()
        {
            this.BackgroundColor = Color.White;
            this.Padding = new Thickness(16, 15, 5, 16);
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.Spacing = 0;
        }


        protected virtual void InitContent()
        {
            // line stop sequence
            var showAll = new Grid();
            showAll.SetAutomationProperties("LinesStopSequencePage.View.ShowAll");

            showAll.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // The label takes all remaining width in the star column, and the arrow keeps its
            // natural size in the auto column at the row's end.
            showAll.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            showAll.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            var showAllText = new Label() { Text = I18n.Get("LineStopSequence_Show_All"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Start, Style = Application.Current.Resources["LabelMediumStyle"] as Style };
            showAllText.SetAutomationProperties("LinesStopSequencePage.Label.ReverseDirection");

            // In right-to-left layouts the arrow points left so it still faces the row's trailing
            // edge.
            var reverseDirectionImage = new Image() { Source = ImageHelper.GetImageSource(AppConfig.Instance.Layout_RTL ? "arrow_left" : "arrow_right", true), WidthRequest = 25, HeightRequest = 25, VerticalOptions = LayoutOptions.Center };
            reverseDirectionImage.SetAutomationProperties("LinesStopSequencePage.Image.ReverseDirection");

            showAll.Children.Add(showAllText, 0, 0);
            showAll.Children.Add(reverseDirectionImage, 1, 0);

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnShowAllTapped;
            showAll.GestureRecognizers.Add(tapGestureRecognizer);

            this.Children.Add(showAll);
        }


        private void OnShowAllTapped(object sender, EventArgs e)
        {
            var line = new Line();
            line.MotType = this._departure.Line.MotType;
            line.MotCode = this._departure.Line.MotCode;
            line.Number = this._departure.Line.Number;
            // The destination comes from the departure's towards text rather than from its line.
            line.DestinationText = this._departure.TowardsText;
            line.EfaLineID = this._departure.Line.EfaLineID;
            // The tag marks this temporary line, built only for navigation, as one not to save in
            // the profile.
            line.Tags.Add(Line.TAG_DONT_SAVE_IN_PROFILE);

            // The planned time is treated as milliseconds and converted to ticks for DateTime,
            // counting from 0001-01-01. For example, 1000 becomes 10,000,000 ticks, which is one
            // second.
            NavigationManager.Instance.PushAsync(new LinesStopSequencePage(line, AppConfig.Instance.Lines_GeoObject_LineReqTypeFromEfa, new DateTime(this._departure.PlannedDepartureTime* TimeSpan.TicksPerMillisecond)), false, false);
        }
    }
}
