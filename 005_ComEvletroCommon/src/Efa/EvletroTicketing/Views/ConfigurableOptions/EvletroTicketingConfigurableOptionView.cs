/*
 * Shows one configurable ticketing option as a Xamarin.Forms grid row whose visible text is a
 * tappable label. When the option has more than one distinct child value, a hidden Picker holds
 * those values, and tapping the label focuses it. Choosing a value gathers every child option with
 * that value and raises OnConfigurableOptionsFound. Callers may set a preselection with
 * SetSelectedConfigurableOption and then call IsAttached, which triggers the initial selection and
 * event. GetLabelView supplies a separate title label, and the IsEnabled override adds or removes
 * the tap handling.
 */
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.ConfigurableOptions
{
    public class EvletroTicketingConfigurableOptionView : Grid
    {
        private EvletroTicketingConfigurableOption _configurableOption;
        /// <summary>
        /// InitViews reads index 0 whenever the count is not above one, so an empty list throws
        /// there.
        /// </summary>
        private List<EvletroTicketingConfigurableOption> _childConfigurableOptions;

        private Label _label;
        private Picker _picker;
        private ClickableLabel _clickableLabel;
        /// <summary>
        /// Only IsAttached reads this, so it must be set before that call to have any effect.
        /// </summary>
        private EvletroTicketingConfigurableOption _preselectedConfigurableOption;

        public EvletroTicketingConfigurableOptionView(EvletroTicketingConfigurableOption configurableOption, List<EvletroTicketingConfigurableOption> childConfigurableOptions)
        {
            _configurableOption = configurableOption;
            _childConfigurableOptions = childConfigurableOptions;

            InitViews();
        }

        private void InitViews()
        {
            HeightRequest = -1;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            Margin = EvletroThickness.Thickness(0, 0, 0, 4);

            Label visibleLabel = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };

            _clickableLabel = new ClickableLabel(visibleLabel, false)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(10, 5, 0, 5),
                IsEnabled = IsEnabled
            };

            Children.Add(_clickableLabel);

            _clickableLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _clickableLabel.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _configurableOption.Key + ".Label.Value", visibleLabel.Text);

            // The picker exists only with two or more children; otherwise _picker stays null,
            // which IsAttached and the IsEnabled setter test for.
            if (_childConfigurableOptions.Count > 1)
            {
                RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

                _picker = new Picker()
                {
                    IsVisible = false,
                    VerticalOptions = LayoutOptions.Center
                };

                Children.Add(_picker);
                _picker.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                _picker.SetAutomationProperties("picker", _picker.Title);

                // the items of the picker are the different configurable option values
                List<string> values = new List<string>();
                // Duplicate values collapse, so children valued A, B, A give items A, B, and
                // picker indexes refer to this list rather than to _childConfigurableOptions.
                foreach (EvletroTicketingConfigurableOption childOption in _childConfigurableOptions)
                {
                    if (!values.Contains(childOption.Value))
                    {
                        values.Add(childOption.Value);
                    }
                }
                _picker.ItemsSource = values;

                _picker.SelectedIndexChanged += (object sender, EventArgs e) =>
                {
                    // fill the name of the selected configurable option value
                    List<EvletroTicketingConfigurableOption> options = FindConfigurableOptionsByValue(values[_picker.SelectedIndex]);
                    // Every match shares the selected value, so the first one's Value is that
                    // value.
                    visibleLabel.Text = options[0].Value;
                    OnConfigurableOptionsFound?.Invoke(this, options);
                };

                // the picker isn't visible, but we'll use the visible label's TapGestureRecognizer for opening the picker's dropdown
                if (IsEnabled)
                {
                    // The recognizer is attached only if the view is enabled at construction; the
                    // IsEnabled setter attaches later ones.
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += PickerLayout_Tapped;
                    _clickableLabel.GestureRecognizers.Add(tapGestureRecognizer);
                }
            }
            else
            {
                // With a single child there is nothing to choose, so its value is shown on a
                // disabled label.
                var co = _childConfigurableOptions[0];

                _clickableLabel.Label.Text = co.Value;
                _clickableLabel.IsEnabled = false;
            }
        }

        /// <summary>
        /// Scans the children in order and returns all whose Value equals the given string; for a
        /// value taken from the picker items the result has at least one entry.
        /// </summary>
        private List<EvletroTicketingConfigurableOption> FindConfigurableOptionsByValue(string value)
        {
            List<EvletroTicketingConfigurableOption> options = new List<EvletroTicketingConfigurableOption>();
            foreach (EvletroTicketingConfigurableOption childConfigurableOption in _childConfigurableOptions)
            {
                if (childConfigurableOption.Value.Equals(value))
                {
                    options.Add(childConfigurableOption);
                }
            }
            return options;
        }

        public event EventHandler<List<EvletroTicketingConfigurableOption>> OnConfigurableOptionsFound;

        private void PickerLayout_Tapped(object sender, EventArgs e)
        {
            // The focus call is dispatched to the main thread.
            MainThreadHelper.InvokeOnMainThread(new Action(() =>
            {
                // as the other visible "label" under the current view is just a fake, the picker needs to explicitly get the focus first in order to forward it to the picker
                _picker.Focus();
            }));
        }

        /// <summary>
        /// Without a picker this raises the event once with the first child. With a picker and no
        /// selection yet, it sets SelectedIndex, which fires SelectedIndexChanged and thereby the
        /// event; if something is already selected, nothing is raised.
        /// </summary>
        public void IsAttached()
        {
            if (_picker == null)
            {
                OnConfigurableOptionsFound?.Invoke(this, new List<EvletroTicketingConfigurableOption>() { _childConfigurableOptions[0] });
            }
            else
            {
                if (_picker.SelectedIndex == -1)
                {
                    if (_preselectedConfigurableOption != null)
                    {
                        int preselectedIndex = _picker.Items.IndexOf(_preselectedConfigurableOption.Value);
                        // Items A, B, C with a preselected value C give index 2 and select it;
                        // index 0, or -1 when the value is absent, falls through to selecting
                        // index 0.
                        if (preselectedIndex > 0)
                        {
                            _picker.SelectedIndex = preselectedIndex;
                            return;
                        }
                    }
                    _picker.SelectedIndex = 0;
                }

            }
        }

        public View GetLabelView()
        {
            // The title label is created once and reused; the accessibility settings below are
            // reapplied on every call.
            if (this._label == null)
            {
                _label = new Label()
                {

                    Text = _configurableOption.Label + ":",
                    Margin = EvletroThickness.Thickness(10, 0, 5, 0),
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                    VerticalOptions = LayoutOptions.Center
                };
            }
            _label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _label.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _configurableOption.Key + ".Label.Title", _label.Text);

            return _label;
        }

        public new bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                base.IsEnabled = value;

                // Setting true with a picker adds a new recognizer each time. Setting false, or
                // any value without a picker, disables the label and removes all its recognizers.
                if (value == true && _picker != null)
                {
                    _clickableLabel.IsEnabled = true;

                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += PickerLayout_Tapped;
                    _clickableLabel.GestureRecognizers.Add(tapGestureRecognizer);
                }
                else
                {
                    _clickableLabel.IsEnabled = false;
                    _clickableLabel.GestureRecognizers.Clear();
                }
            }
        }

        /// <summary>
        /// Only stores the option; selection happens in IsAttached while the picker has no
        /// selection.
        /// </summary>
        public void SetSelectedConfigurableOption(EvletroTicketingConfigurableOption option)
        {
            _preselectedConfigurableOption = option;
        }
    }
}
