/*
 * Base for filters chosen from a list of key and display-text pairs. GetView prepends an ALL entry
 * and builds a hidden Picker beside a label showing the current choice. It also restores the saved
 * key from the profile setting named by AppSettingKey and lets a tap on the row open the picker.
 * When the user changes the selection, the shown text is mapped back to its key, which is saved
 * under AppSettingKey before ChangeCommand runs with this filter; the selection made inside
 * GetView only records the key. Subclasses set AppSettingKey and apply the selected key in Filter.
 */
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Efa.Views.Disruption;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.ViewModels.Disruption;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Disruption
{
    public abstract class DisruptionPickerFilter : IDisruptionFilter
    {
        /// <summary>
        /// Must be set by the subclass before GetView, because it names the stored setting and
        /// appears in automation ids.
        /// </summary>
        protected string AppSettingKey { get; set; }
        protected const string KEY_ALL = "ALL";
        /// <summary>
        /// True only between GetView assigning SelectedIndex and the SelectedIndexChanged event
        /// that assignment raises, which resets it.
        /// </summary>
        private bool _isInitialising = false;
        /// <summary>
        /// Holds the key, not the display text, of the current entry; it stays null until the first
        /// SelectedIndexChanged.
        /// </summary>
        protected string _selectedElement;
        public Command ChangeCommand { get; set; }
        private List<KeyValuePair<string, string>> Elements { get; set; }
        private Picker _picker;
        private string _titleKey;
        private bool _reactOnIndexChanged = true;
        private ClickableLabel _selectedItemValue;

        public DisruptionPickerFilter(List<KeyValuePair<string, string>> elements, string titleKey)
        {
            Elements = elements;
            _titleKey = titleKey;
        }

        /// <summary>
        /// Shows an alert and focuses the picker once the alert is dismissed; GetView must already
        /// have created _picker.
        /// </summary>
        public void ForcePickerFocus()
        {
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                var clearTask = Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Disruption_SetFilterAlert_Text"), I18n.Get("Confirm"));
                await clearTask;
                _picker.Focus();
            });
        }

        public abstract void Filter(System.Collections.ObjectModel.ObservableCollection<DisruptionLineViewModel> filteredDisruptionLines);

        public View GetView()
        {
            // Inserts ALL only when the first key differs, so repeated GetView calls do not stack
            // entries; the list passed to the constructor is changed in place.
            AddAllEntryToElements();

            // The picker stays invisible; the label placed in the same cell shows the choice, and
            // a tap on the row opens the picker.
            _picker = new Picker { IsVisible = false };
            _picker.SetAutomationProperties("DisruptionPage.Picker." + AppSettingKey);
            _picker.Unfocused += PickerUnfocused;
            _picker.SelectedIndexChanged += Picker_SelectedIndexChanged;

            _selectedItemValue = new ClickableLabel(new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
                HorizontalOptions = LayoutOptions.Start
            }, false)
            {
                Margin = EvletroThickness.Thickness(4, 0, 0, 0),
            };

            // With no entries, only the invisible picker is returned, so nothing is shown and no
            // tap handler is attached.
            if (Elements == null || Elements.Count == 0)
            {
                return _picker;
            }

            foreach (var element in Elements)
            {
                _picker.Items.Add(element.Value);
            }

            // A saved key that matches no entry leaves SelectedIndex at its default, leaves the
            // label empty and raises no change event.
            if (ProfileManager.Instance.HasAppSetting(AppSettingKey))
            {
                string providerId = ProfileManager.Instance.GetAppSetting(AppSettingKey).ToString();
                if (providerId != null)
                {
                    for (int i = 0; i < Elements.Count; i++)
                    {
                        // With entries ALL, A and B, a saved key for B matches at i = 2, because
                        // ALL sits at index 0.
                        if (Elements[i].Key == providerId)
                        {
                            // Set just before SelectedIndex so that the event it raises records
                            // the key without saving it or running ChangeCommand.
                            _isInitialising = true;
                            _picker.SelectedIndex = i;
                            _selectedItemValue.Label.Text = Elements[i].Value;
                        }
                    }
                }
            }
            else
            {
                // Without a saved setting, index 0 is selected, which is the ALL entry inserted
                // above.
                _isInitialising = true;
                _picker.SelectedIndex = 0;
                _selectedItemValue.Label.Text = Elements[0].Value;
            }

            Grid wrapperMOT = new Grid();
            wrapperMOT.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            wrapperMOT.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Label label = new Label
            {
                Text = I18n.Get(_titleKey),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["ToolbarElementColor"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            label.SetAutomationProperties("DisruptionPage.Label." + AppSettingKey);

            wrapperMOT.Children.Add(label, 0, 0);

            // The picker and the label share column 1; the picker is invisible, so only the label
            // shows.
            wrapperMOT.Children.Add(_picker, 1, 0);

            wrapperMOT.Children.Add(_selectedItemValue, 1, 0);

            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            // Focusing the hidden picker opens its selection list; the focus call is sent to the
            // main thread.
            tapGesture.Tapped += (s, e) =>
            {
                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.REPORTS_FILTERDIALOG);
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    _picker.Focus();
                });
            };

            wrapperMOT.GestureRecognizers.Add(tapGesture);

            return wrapperMOT;
        }

        /// <summary>
        /// The label changes only when the picker closes, although _selectedElement is already
        /// updated when the index changes.
        /// </summary>
        protected virtual void PickerUnfocused(object sender, FocusEventArgs e)
        {
            if (_picker.SelectedIndex < 0) return;
            _selectedItemValue.Label.Text = Elements.FirstOrDefault(x => x.Value == _picker.Items[_picker.SelectedIndex]).Value;
        }

        private void AddAllEntryToElements()
        {
            if (Elements == null || Elements.Count == 0)
            {
                return;
            }

            if (Elements[0].Key != KEY_ALL)
            {
                Elements.Insert(0, new KeyValuePair<string, string>(KEY_ALL, I18n.Get("DisruptionPickerFilter_All")));
            }
        }

        private void Picker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Maps the shown text back to its key; if two entries share one text, the first
            // entry's key is used.
            _selectedElement = Elements.FirstOrDefault(x => x.Value == _picker.Items[_picker.SelectedIndex]).Key;
            // After this block, _reactOnIndexChanged is the opposite of the value _isInitialising
            // had on entry.
            if (_isInitialising)
            {
                _reactOnIndexChanged = false;
                _isInitialising = false;
            }
            else
            {
                _reactOnIndexChanged = true;
            }

            if (_reactOnIndexChanged)
            {
                // Stores the key so the next GetView restores it, then runs ChangeCommand with
                // this filter as its parameter; the command must be assigned by this point.
                ProfileManager.Instance.AddAppSetting(AppSettingKey, _selectedElement);
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    ChangeCommand.Execute(this);
                });
            }
        }
    }
}
