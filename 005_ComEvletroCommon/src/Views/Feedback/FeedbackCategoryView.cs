/*
 * Shows a tappable feedback category row: a bold heading, the chosen category and a down arrow,
 * backed by an invisible Picker that holds the same list of strings. The constructor stores the
 * list, builds the layout and then selects the first entry. Tapping the row focuses the hidden
 * picker. When the picker loses focus with a choice made, that choice becomes SelectedValue and
 * appears in the value label.
 */
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;

namespace Com.Evletro.Common.Views.Feedback
{
    public class FeedbackCategoryView : ContentView
    {
        private Picker _picker;
        private List<string> _pickerValues;
        private Label _valueLabel;
        /// <summary>
        /// Setting this also rewrites the value label, so it may only be set after Init has created
        /// that label.
        /// </summary>
        public string SelectedValue
        {
            get => _selectedValue;
            set
            {
                _selectedValue = value;
                _valueLabel.Text = _selectedValue;
            }
        }
        private string _selectedValue;
        public FeedbackCategoryView(List<string> pickerValues)
        {
            // A null or empty list returns early, leaving the view with no content and no
            // selection.
            if (pickerValues == null || pickerValues.Count == 0)
            {
                return;
            }
            _pickerValues = pickerValues;
            Init();
            // This runs after Init because the setter writes to the label that Init creates; for a
            // list of Bug and Idea it shows Bug.
            SelectedValue = _pickerValues[0];
        }

        private void Init()
        {
            InitPicker();
            var grid = new Grid
            {
                Padding = new Thickness(0,8,0,8),
                VerticalOptions = LayoutOptions.Start
            };
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // The star column gives the category text the remaining width, while the auto column
            // only holds the 20-unit arrow.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.Children.Add(GetCategoryView(), 0, 0);
            grid.Children.Add(GetArrowView(), 1, 0);
            TapGestureRecognizer tap = new TapGestureRecognizer();
            // The gesture sits on the whole grid, so a tap on the text or on the arrow focuses the
            // hidden picker.
            tap.Tapped += (s, e) =>
            {
                _picker.Focus();
            };
            grid.GestureRecognizers.Add(tap);
            Content = grid;
        }

        private View GetCategoryView()
        {
            StackLayout stackLayout = new StackLayout();
            Label heading = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = I18n.I18n.Get("Feedback_Category")
            };
            _valueLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(0, 8, 0, 0)
            };
            stackLayout.Children.Add(_picker);
            stackLayout.Children.Add(heading);
            stackLayout.Children.Add(_valueLabel);
            return stackLayout;
        }

        private View GetArrowView()
        {
            Image arrow = new Image
            {
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageHelper.GetImageSource("arrow_down", true)
            };
            return arrow;
        }

        private void InitPicker()
        {
            _picker = new Picker();
            _picker.IsVisible = false;
            _picker.Unfocused += (s,e) =>
            {
                // SelectedIndex -1 means nothing was chosen, so the previous value stays.
                // Otherwise the index maps straight into _pickerValues because that same list is
                // the ItemsSource; for Bug and Idea, index 1 gives Idea.
                if(_picker.SelectedIndex != -1)
                {
                    SelectedValue = _pickerValues[_picker.SelectedIndex];
                }
            };
            _picker.ItemsSource = _pickerValues;
        }
    }
}
