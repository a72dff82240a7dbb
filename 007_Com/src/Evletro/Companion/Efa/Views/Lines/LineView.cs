/*
 * Row template for one line entry. It is a two-row, two-column grid: the icon spans both rows on
 * the left, and the line number and destination stack on the right. All three are filled by
 * bindings to IconSource, LineNumber and LineDestination on the BindingContext. CreateInstance
 * builds through TEMPLATE_TYPE, so a subclass type assigned there is used for every instance it
 * creates. The constructor calls the virtual InitLayout, which a subclass can override to change
 * the layout.
 */
using System;
using Xamarin.Forms;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Extensions;

namespace Evletro.Companion.Efa.Views.Lines
{
	internal class LineView : Grid
	{
		/// <summary>
		/// Public and mutable; CreateInstance casts its result to LineView, so any type assigned
		/// here must derive from LineView and have a public parameterless constructor.
		/// </summary>
		public static Type TEMPLATE_TYPE = typeof(LineView);

		public static LineView CreateInstance ()
		{
			return (LineView)Activator.CreateInstance (TEMPLATE_TYPE);
		}

		public LineView ()
		{
			InitLayout ();
		}
		//Content
		protected virtual void InitLayout() {
			this.HorizontalOptions=LayoutOptions.FillAndExpand;
			this.BackgroundColor = Xamarin.Forms.Color.White;
			this.Padding = new Thickness(12);
			// The as cast leaves Style null if the resource under this key is not a Style.
			this.Style = Xamarin.Forms.Application.Current.Resources["Xamarin.Forms.Grid"] as Xamarin.Forms.Style;
			// layout
			this.RowDefinitions.Add (new RowDefinition{
				Height = GridLength.Star
			});
			this.RowDefinitions.Add (new RowDefinition {
				Height = GridLength.Star
			});
			this.ColumnDefinitions.Add (new ColumnDefinition {
				Width = GridLength.Auto
			});
			this.ColumnDefinitions.Add (new ColumnDefinition {
				Width = GridLength.Star
			});

			this.SetAutomationProperties("LineView");

			// icon
			Image ico = new Image{
				HeightRequest = 24,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Margin = EvletroThickness.Thickness (0, 0, 10, 0)
			};
			ico.SetAutomationProperties("LineView.Image.LineImage");
			// Spanning both rows lets the 24-unit icon sit centred beside the number and
			// destination, which occupy column 1 in rows 0 and 1.
			ico.SetValue(Grid.RowSpanProperty, 2);
			ico.SetBinding (Image.SourceProperty, "IconSource");
			Children.Add (ico, 0, 0);
			// number
			Label number = new Label {
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style,
				Margin = EvletroThickness.Thickness (0, 0, 4, 0)
                , LineBreakMode = LineBreakMode.WordWrap
			};
			number.SetAutomationProperties("LineView.Label.LineNumber");
			number.SetBinding (Label.TextProperty, "LineNumber");
			Children.Add (number, 1, 0);
			// destination
			Label destination = new Label {
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start
				, LineBreakMode = LineBreakMode.WordWrap
				, Margin = EvletroThickness.Thickness(0, 0, 4, 0)
				, Style = Xamarin.Forms.Application.Current.Resources["LabelSmallStyle"] as Xamarin.Forms.Style
			};
			destination.SetAutomationProperties("LineView.Label.Destination");
			destination.SetBinding (Label.TextProperty, "LineDestination");
			Children.Add (destination, 1, 1);
		}
	}
}
