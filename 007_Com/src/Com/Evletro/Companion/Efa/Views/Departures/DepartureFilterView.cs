/*
 * Builds the departure filter area as one of two layouts, chosen once in the constructor from app
 * configuration and two whitelist dictionaries read from GlobalDataManager. When a line or
 * platform filter is enabled and either whitelist has entries, it shows text labels for the
 * selected lines and platforms. Otherwise it shows a single image and binds a tap command. All
 * shown values come from bindings such as "FilterImageSource", "SelectedLinesFilter",
 * "SelectedPlatformsFilter" and "ViewClickCommand", so the BindingContext must expose those
 * properties.
 */
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Departures
{
    public class DepartureFilterView : ContentView
    {
        /// <summary>
        /// CreateInstance builds whatever type this public static field holds, so assigning a
        /// derived type here makes the factory return that subclass. The cast throws if the type
        /// does not derive from DepartureFilterView, and Activator needs a public parameterless
        /// constructor.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DepartureFilterView);
        public static DepartureFilterView CreateInstance()
        {
            return (DepartureFilterView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        private Dictionary<string, string> _departureLineNumberWhiteList;
        private Dictionary<string, string> _departurePlatformWhiteList;

        public DepartureFilterView()
        {
            // These hard casts throw unless each stored global is a Dictionary<string, string> or
            // null.
            _departureLineNumberWhiteList = (Dictionary<string, string>)GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListLines);
            _departurePlatformWhiteList = (Dictionary<string, string>)GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListPlatforms);

            // Either filter flag combined with either non-empty whitelist selects the label
            // layout. For example, with only the line filter enabled, an empty lines dictionary
            // and two platform entries, the condition is true.
            if ((AppConfig.Instance.Departures_EnableLineFilter || AppConfig.Instance.Departures_EnablePlatformFilter) && ((_departureLineNumberWhiteList != null && _departureLineNumberWhiteList.Count > 0) || (_departurePlatformWhiteList != null && _departurePlatformWhiteList.Count > 0)))
            {
                InitLineFilterContent();
            }
            else
            {
                // Only the image layout gets this tap recognizer; the label layout attaches none
                // here.
                var gestureRecognizerTapClickable = new TapGestureRecognizer();
                gestureRecognizerTapClickable.SetBinding(TapGestureRecognizer.CommandProperty, "ViewClickCommand");
                GestureRecognizers.Add(gestureRecognizerTapClickable);

                this.SetAutomationProperties("DepartureResultPage.View.DepartureFilter");
                InitContent();
            }
        }

        /// <summary>
        /// Virtual and called from the constructor, so an override runs before the derived class's
        /// own constructor body has run.
        /// </summary>
        protected virtual void InitContent()
        {
            Image image = new Image
            {
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = EvletroThickness.Thickness(0, 8, 0, 8),
                VerticalOptions = LayoutOptions.Start
            };
            image.SetBinding(Image.SourceProperty, "FilterImageSource");

            StackLayout contentLayout = new StackLayout();

            contentLayout.Children.Add(image);


            Content = contentLayout;

            // Exposes the whole content as one accessible element named by the bound
            // "AccessibilityName".
            Content.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            Content.SetAccessibilityNameBinding("AccessibilityName");
        }

        protected virtual void InitLineFilterContent()
        {
            // Used only to size the labels: each label's width is the screen width minus 135, so a
            // 375-wide screen gives 240, and longer text is tail-truncated.
            IDeviceAndAppInfo device = DependencyService.Get<IDeviceAndAppInfo>(DependencyFetchTarget.NewInstance);

            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.Center
            };

            // Title
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // A 5-unit top margin applies when both whitelist keys exist, which leaves room for
            // two rows; otherwise the margin is 2.
            if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListLines) && GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListPlatforms))
            {
                grid.Margin = EvletroThickness.Thickness(0, 5, 0, 0);
            }
            else
            {
                grid.Margin = EvletroThickness.Thickness(0, 2, 0, 0);
            }

            var labelDepartureFilterLines = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["SecondaryTextColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = EvletroThickness.Thickness(12, 0, 0, 0),
                WidthRequest = device.ScreenWidth_XF - 135
            };

            var labelDepartureFilterPlatforms = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["SecondaryTextColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(12, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                WidthRequest = device.ScreenWidth_XF - 135
            };

            if (AppConfig.Instance.Departures_EnableLineFilter && GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListLines))
            {
                labelDepartureFilterLines.SetBinding(Label.TextProperty, "SelectedLinesFilter");
                grid.Children.Add(labelDepartureFilterLines, 0, 0);
            }
            if (AppConfig.Instance.Departures_EnablePlatformFilter && GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListPlatforms))
            {
                labelDepartureFilterPlatforms.SetBinding(Label.TextProperty, "SelectedPlatformsFilter");
                // The row depends only on whether the lines key exists, not on whether the lines
                // label was added. With both keys present, lines go in row 0 and platforms in row
                // 1.
                grid.Children.Add(labelDepartureFilterPlatforms, 0, GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListLines) ? 1 : 0);
            }

            Content = grid;

            Content.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            Content.SetAccessibilityNameBinding("AccessibilityName");
        }
    }
}
