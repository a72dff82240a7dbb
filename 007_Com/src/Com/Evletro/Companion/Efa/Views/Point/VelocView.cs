/*
 * Builds a bound layout for one VelocView entry: an icon on the left, a description line, a
 * realtime line whose text, color and visibility come from bindings, and an optional last-update
 * line. AppConfig.Instance.Veloc_ShowLastUpdate is read during InitLayout and decides both the
 * third star row and the label that fills it. The setting is read only then, so views already
 * built keep their layout. CreateInstance goes through TEMPLATE_TYPE, and InitLayout is virtual,
 * so a subclass can change the layout.
 */
using System;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Point
{
    public class VelocView : Grid
    {

        /// <summary>
        /// Any type put here must derive from VelocView and have a public parameterless
        /// constructor, or CreateInstance fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(VelocView);

        public static VelocView CreateInstance()
        {
            return (VelocView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public VelocView()
        {
            InitLayout();
        }
        
        protected virtual void InitLayout()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand;
			BackgroundColor = Color.Transparent;
            
			Padding = new Thickness(12);
			Style = Application.Current.Resources["Xamarin.Forms.Grid"] as Style;
			// Star rows split the height equally, in halves with two rows or thirds when the
			// last-update row is added.
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            if (AppConfig.Instance.Veloc_ShowLastUpdate)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            }

			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			this.SetAutomationProperties("VelocView");

			var image = new Image
			{
				HeightRequest = 24,
				WidthRequest = 24,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Margin = EvletroThickness.Thickness(0, 0, 10, 0),
			};
			image.SetAutomationProperties("VelocView.Image.PointImage");
			image.SetBinding(Image.SourceProperty, "IconSource");
			
			// Placed in column 0 with a row span of three, so the icon sits beside the text rows.
			Children.Add(image, 0, 1, 0, 3);

			var pointName = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                LineBreakMode = LineBreakMode.WordWrap
            };
			// This label binds to Description, unlike the NameText path used by OdvView.
			pointName.SetBinding(Label.TextProperty, "Description");
			pointName.SetAutomationProperties("VelocView.Label.PointName");
			Children.Add(pointName, 1, 0);

			var realtimeText = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
			realtimeText.SetBinding(Label.TextProperty, "RealtimeText");
			// The color is bound as well as the text, so the bound item sets how the realtime line
			// looks.
			realtimeText.SetBinding(Label.TextColorProperty, "RealtimeColor");
			realtimeText.SetBinding(IsVisibleProperty, "IsRealtimeVisible");
			realtimeText.SetAutomationProperties("VelocView.Label.PlaceName");
			Children.Add(realtimeText, 1, 1);

            if (AppConfig.Instance.Veloc_ShowLastUpdate)
            {
                var lastUpdateText = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                    Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                lastUpdateText.SetBinding(Label.TextProperty, "LastUpdateText");
                lastUpdateText.SetBinding(IsVisibleProperty, "IsLastUpdateTextVisible");
                lastUpdateText.SetAutomationProperties("VelocView.Label.PointName");
                // Goes into row 2, which exists only because the same setting added a third row
                // definition above.
                Children.Add(lastUpdateText, 1, 2);
            }
        }
    }
}
