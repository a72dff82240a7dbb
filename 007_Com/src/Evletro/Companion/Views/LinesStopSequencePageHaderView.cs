/*
 * Builds a page header as a vertical stack with no spacing: a line row holding an icon and a
 * description label, and below it a "show on map" row that starts hidden. The icon and label are
 * created empty and exposed as properties for the caller to fill, and the map row is exposed so a
 * caller can make it visible. Both rows come from virtual factory methods. A tap on the map row
 * goes through ShowMapButtonClicked to the OnShowMapButtonClicked event. CreateInstance builds
 * whatever type TEMPLATE_TYPE names.
 */
using System;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;


namespace Evletro.Companion.Views
{
	public class LinesStopSequencePageHaderView : StackLayout
	{
        public View ShowOnMapView { get; set; }
        public Image LineIcon { get; set; }
        public Label LineDescription { get; set; }

        /// <summary>
        /// This field is public and writable, so assigning a derived type makes CreateInstance
        /// return that subclass. That type needs a public parameterless constructor and must derive
        /// from this class, or the cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(LinesStopSequencePageHaderView);

        public event EventHandler OnShowMapButtonClicked;

		public static LinesStopSequencePageHaderView CreateInstance()
		{
			return (LinesStopSequencePageHaderView)Activator.CreateInstance(TEMPLATE_TYPE);
		}

		public LinesStopSequencePageHaderView()
		{
			// Init calls the virtual factory methods from the base constructor, so a subclass
			// override runs before the subclass's own constructor body and cannot use fields set
			// there.
			Init();
            Spacing = 0;
		}

		private void Init()
		{
			BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
            Children.Add(GetLineDescriptionView());

            // The row is kept in ShowOnMapView so callers can toggle its visibility later.
            ShowOnMapView = GetShowOnMapView();
            Children.Add(ShowOnMapView);
        }

        protected virtual View GetLineDescriptionView()
        {
            Grid lineDetailsContainerGrid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            // The fixed 50-unit row and first column hold the icon, and the star column gives the
            // description all remaining width.
            lineDetailsContainerGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            lineDetailsContainerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            lineDetailsContainerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // No Source is set here; callers assign it through LineIcon. An override that skips
            // these assignments leaves LineIcon and LineDescription null.
            LineIcon = new Image
            {
                HeightRequest = 32,
                WidthRequest = 32,
                Margin = 5
            };
            LineIcon.SetAutomationProperties("LinesStopSequencePage.Image.Line");

            Grid iconGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The icon sits in its own centred 40x40 grid inside the 50x50 cell.
            iconGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            iconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            iconGrid.Children.Add(LineIcon);

            LineDescription = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            LineDescription.SetAutomationProperties("LinesStopSequencePage.Label.LineDescription");

            lineDetailsContainerGrid.Children.Add(iconGrid, 0, 0);
            lineDetailsContainerGrid.Children.Add(LineDescription, 1, 0);


            return lineDetailsContainerGrid;
        }

        protected virtual View GetShowOnMapView()
        {
            var showOnMapContainerGrid = new Grid
            {
                Padding = new Thickness(16, 12, 8, 12),
                IsVisible = false,
                BackgroundColor = Color.White
            };
            showOnMapContainerGrid.SetAutomationProperties("ShowOnMapView");
            showOnMapContainerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            showOnMapContainerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            showOnMapContainerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var mapImage = new Image
            {
                Source = ImageHelper.GetImageSource("map", true),
                WidthRequest = 25,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.Center
            };
            mapImage.SetAutomationProperties("ShowOnMapView.Image.ShowOnMap");

            var label = new Label
            {
                Text = I18n.Get("ActionSheetEntry_ShownOnMap"),
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start
            };
            label.SetAutomationProperties("ShowOnMapView.Label.ShowOnMap");

            showOnMapContainerGrid.Children.Add(mapImage, 0, 0);
            showOnMapContainerGrid.Children.Add(label, 1, 0);

            // Add click functionality
            showOnMapContainerGrid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((sender) =>
                {
                    ShowMapButtonClicked();
                })
            });

            return showOnMapContainerGrid;
        }

        protected void ShowMapButtonClicked()
        {
            // Handlers receive null rather than EventArgs.Empty, so they must not dereference the
            // args. Being protected lets subclasses raise the event from views of their own.
            OnShowMapButtonClicked?.Invoke(this, null);
        }
    }
}
