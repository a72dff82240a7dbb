/*
 * Builds a three-column strip: fixed 40-unit columns for the previous and next arrows around a
 * star column holding the instruction text. Every child binds by property name against the
 * inherited BindingContext, so nothing shows until a NavigationMapInstructionViewModel, or an
 * object with the same property names, is set as context. Tapping an arrow runs the bound command,
 * and each arrow's opacity follows its own bound opacity property.
 */
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Navigation.ViewModels;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Com.Evletro.Common.Navigation.Views
{
	/// <summary>
	/// The instruction shown on the map, with arrows to page through the turn instructions of a
	/// walk, bound to a NavigationMapInstructionViewModel.
	/// </summary>
	public class NavigationMapInstructionView : Grid
	{
		public NavigationMapInstructionView()
		{
			BackgroundColor = Color.White;
			Padding = new Thickness(5);
			ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });

			// Column 0, row 0. The arrow builder binds both the command and the opacity, so the
			// model alone decides whether stepping back looks available and what a tap does.
			Children.Add(Arrow("arrow_left", nameof(NavigationMapInstructionViewModel.PreviousClickCommand),
				nameof(NavigationMapInstructionViewModel.PreviousOpacity), "NavigationMapInstructionView.Image.Previous"), 0, 0);

			var text = new Label { VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center }
				.SetAutomationProperties("NavigationMapInstructionView.Label.Instruction");
			text.SetBinding(Label.TextProperty, nameof(NavigationMapInstructionViewModel.MapInstructionText));
			Children.Add(text, 1, 0);

			Children.Add(Arrow("arrow_right", nameof(NavigationMapInstructionViewModel.NextClickCommand),
				nameof(NavigationMapInstructionViewModel.NextOpacity), "NavigationMapInstructionView.Image.Next"), 2, 0);
		}

		/// <summary>
		/// Builds one tappable 24 by 24 arrow. The command and opacity bindings are path strings
		/// resolved against the inherited context, so a wrong path gives no compile error; the
		/// callers pass nameof values to keep them in step with the model.
		/// </summary>
		private static View Arrow(string icon, string commandPath, string opacityPath, string automationId)
		{
			var image = new Image
			{
				Source = ImageHelper.GetImageSource(icon),
				HeightRequest = 24,
				WidthRequest = 24,
				VerticalOptions = LayoutOptions.Center
			}.SetAutomationProperties(automationId);
			// Opacity comes from the model rather than IsEnabled, so the arrow stays tappable and
			// the bound command decides what a tap does at either end of the list.
			image.SetBinding(OpacityProperty, opacityPath);
			var tap = new TapGestureRecognizer();
			tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
			image.GestureRecognizers.Add(tap);
			return image;
		}
	}
}
