/*
 * Lays out a two-row, three-column header. The avatar spans both rows in the left auto-width
 * column, destination sits over arrival in the star column, and the remaining time spans both rows
 * on the right. The labels bind by name through the inherited BindingContext. The avatar tap is
 * not bound; it is re-raised as this view's own event with the view as sender, so the page that
 * hosts the header handles it.
 */
using System;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Navigation.ViewModels;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Com.Evletro.Common.Navigation.Views
{
	/// <summary>
	/// Header of the navigation: the avatar (tapping it raises AvatarImageClicked), the
	/// destination, the arrival time and the time left, bound to a
	/// NavigationTripOverviewViewModel.
	/// </summary>
	public class NavigationTripOverview : Grid
	{
		public event EventHandler AvatarImageClicked;

		/// <summary>
		/// A plain factory: the caller still has to set the binding context before any text shows.
		/// </summary>
		public static NavigationTripOverview CreateInstance()
		{
			return new NavigationTripOverview();
		}

		public NavigationTripOverview()
		{
			Padding = new Thickness(10, 5);
			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var avatar = new Image
			{
				Source = ImageHelper.GetImageSource("navigation_avatar_clickable", true),
				HeightRequest = 40,
				WidthRequest = 40,
				VerticalOptions = LayoutOptions.Center
			}.SetAutomationProperties("NavigationTripOverview.Image.Avatar", I18n.I18n.Get("Accessibility_Navigation_Avatar"));
			var tap = new TapGestureRecognizer();
			// With no subscriber the tap does nothing; the sender is the header view, not the
			// image.
			tap.Tapped += (sender, e) => AvatarImageClicked?.Invoke(this, EventArgs.Empty);
			avatar.GestureRecognizers.Add(tap);
			// Left 0, right 1, top 0, bottom 2 (right and bottom exclusive), so the avatar spans
			// both rows.
			Children.Add(avatar, 0, 1, 0, 2);

			var destination = new Label { FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation }
				.SetAutomationProperties("NavigationTripOverview.Label.Destination");
			destination.SetBinding(Label.TextProperty, nameof(NavigationTripOverviewViewModel.DestinationText));
			// The destination truncates at its tail rather than wrapping, so a long name cannot
			// push the arrival line out of its row.
			Children.Add(destination, 1, 0);

			var arrival = new Label().SetAutomationProperties("NavigationTripOverview.Label.Arrival");
			arrival.SetBinding(Label.TextProperty, nameof(NavigationTripOverviewViewModel.ArrivalText));
			Children.Add(arrival, 1, 1);

			var remaining = new Label { VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End }
				.SetAutomationProperties("NavigationTripOverview.Label.RemainingTime");
			remaining.SetBinding(Label.TextProperty, nameof(NavigationTripOverviewViewModel.RemainingTimeText));
			// Columns 2 to 3 and rows 0 to 2, so the remaining time is centred vertically beside
			// both text rows and aligned to the right edge.
			Children.Add(remaining, 2, 3, 0, 2);
		}
	}
}
