/*
 * Lays out one notification row as a white grid. The top row shows the transport icon, line number
 * and duration, the second row shows the days, and a switch spans both rows in the right column.
 * Every value is bound by property name to the binding context, so the bound object must expose
 * IsToggleActive, IsEnabled, Opacity, Days, MotIconSource, LineNumber and Duration.
 */
using Com.Evletro.Common.Extensions;
using Xamarin.Forms;
using Com.Evletro.Common.Views;
using Xamarin.Essentials;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.Efa.Views.Notification
{
    public class NotificationView : Xamarin.Forms.Grid
	{
        private Switch _switch;

        public NotificationView()
        {
            RowSpacing = 4;
            ColumnSpacing = 0;
            // The row and column definitions must exist before InitContent places children into
            // them.
            InitLayout();
            InitContent();
        }

        private void InitLayout()
        {
            BackgroundColor = Color.White;
            Padding = new Thickness(16, 12, 16, 12);
            VerticalOptions = LayoutOptions.FillAndExpand;
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The star column takes the remaining width for the text, and the auto column sizes to
            // the switch.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }

        private void InitContent()
        {
            Children.Add(GetLlineAndTimeView(), 0, 0);
            Children.Add(GetDayView(), 0, 1);
            // Creates _switch before it is added to the grid below.
            InitSwitch();
            // Left 1, right 2, top 0 and bottom 2 place the switch in column 1 across both rows.
            Children.Add(
                _switch,
                left: 1,
                right: 2,
                top: 0,
                bottom: 2);
        }

        private void InitSwitch()
        {
            _switch = new Switch();
            _switch.SetAutomationProperties("NotificationView.Switch");
            // Two-way, so toggling the switch writes back to IsToggleActive.
            _switch.SetBinding(Switch.IsToggledProperty, "IsToggleActive", BindingMode.TwoWay);
            _switch.SetBinding(Switch.IsEnabledProperty, "IsEnabled");
            // Opacity comes from the binding context, so the view model controls how faded the
            // switch looks.
            _switch.SetBinding(Switch.OpacityProperty, "Opacity");
        }

        private View GetDayView()
        {            
            var label =  new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            label.SetAutomationProperties("NotificationView.Label.Days");
            label.SetBinding(Label.TextProperty, "Days");

            return label;
        }

        private View GetLlineAndTimeView()
        {
            // Three auto columns hold the icon, line number and duration side by side; each label
            // sits 12 units from the item before it.
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // A height of 20 with AspectFit scales the icon to the row height without distortion.
            var image = new Image
            {
                HeightRequest = 20,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            image.SetAutomationProperties("NotificationView.Image.Mot");
            image.SetBinding(Image.SourceProperty, "MotIconSource");

            var lineNumberLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(left: 12)
            };
            lineNumberLabel.SetAutomationProperties("NotificationView.Label.LineNumber");
            lineNumberLabel.SetBinding(Label.TextProperty, "LineNumber");

            var durationLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(left: 12)
            };
            durationLabel.SetAutomationProperties("NotificationView.Label.Duration");
            durationLabel.SetBinding(Label.TextProperty, "Duration");

            grid.Children.Add(image, 0, 0);
            grid.Children.Add(lineNumberLabel, 1, 0);
            grid.Children.Add(durationLabel, 2, 0);

            return grid;
        }

    }
}
