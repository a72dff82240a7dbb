/*
 * Shows a one-line summary of changed profile settings, with any lines excluded from trip
 * calculation placed first, and hides itself when there is nothing to show. The constructor makes
 * the view its own BindingContext, builds the label inside Init, then calls
 * UpdateTextAndVisibility. GetChangedSettingsText builds the text, and it is also where
 * ExcludedLines can first be filled from GlobalDataManager. Tapping anywhere on the view raises
 * OnClick.
 */
using Com.Evletro.Common;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text;
using Xamarin.Forms;
using Com.Evletro.Common.Efa.Views;
using EvletroEventArgs = Com.Evletro.Common.EvletroEventArgs;

namespace Com.Evletro.Companion.Views
{
    public class ChangedSettingsView : Grid
    {
        public event EventHandler OnClick;

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(ChangedSettingsView), Color.Black, BindingMode.OneWay);
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set
            {
                SetValue(TextColorProperty, value);
                OnPropertyChanged("TextColor");
            }
        }

        public static readonly BindableProperty IgnoreEfaSettingsProperty =
            BindableProperty.Create("IgnoreEfaSettings", typeof(bool), typeof(ChangedSettingsView), false, BindingMode.OneWay);
        /// <summary>
        /// When true, this flag is passed to ProfileManager when the list is fetched, and the
        /// "without" entry for excluded lines is kept out of the text.
        /// </summary>
        public bool IgnoreEfaSettings
        {
            get { return (bool)GetValue(IgnoreEfaSettingsProperty); }
            set
            {
                SetValue(IgnoreEfaSettingsProperty, value);
                OnPropertyChanged("IgnoreEfaSettings");
            }
        }

        private ClickableLabel _changedSettingsLabel;

        // exclude line for calculate trip "without specific line" option
        private List<Line> _excludedLines;
        /// <summary>
        /// Null and empty both produce no "without" entry. While this is null,
        /// GetChangedSettingsText fills it from the global CALCULATETRIPWITHOUTLINE value.
        /// </summary>
        public List<Line> ExcludedLines
        {
            get => _excludedLines;
            set => _excludedLines = value;
        }

        private bool _showClickableIndicator;
        /// <summary>
        /// Forwards to the wrapped label once it exists. Init reads the backing field, which is
        /// false until it is set.
        /// </summary>
        public bool ShowClickableIndicator
        {
            get => _showClickableIndicator;
            set
            {
                _showClickableIndicator = value;

                if (_changedSettingsLabel != null)
                {
                    _changedSettingsLabel.ShowIndicatorLabel = value;
                }
            }
        }

        public ChangedSettingsView()
        {
            // Pointing the binding context at the view itself lets the label's
            // Binding("TextColor") resolve to this view's TextColor property.
            BindingContext = this;
            TextColor = (Color)Application.Current.Resources["PrimaryTextColor"];
            Init();
        }

        private void Init()
        {
            Padding = new Thickness(0, 6, 0, 0);
            BackgroundColor = Color.Transparent;

            // The view stays hidden until UpdateTextAndVisibility produces non-empty text.
            IsVisible = false;

            // set on click event
            TapGestureRecognizer tGR = new TapGestureRecognizer();
            // The event is raised with this view as sender. With no subscriber, a tap does
            // nothing.
            tGR.Tapped += (sender, e) => {
                if (OnClick != null)
                {
                    OnClick(this, e);
                }
            };
            GestureRecognizers.Add(tGR);

            StackLayout sl = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Label l = InitSettingsLabel();

            _changedSettingsLabel = new ClickableLabel(l)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ShowIndicatorLabel = ShowClickableIndicator
            };
            l.SetBinding(Label.TextColorProperty, new Binding("TextColor", BindingMode.Default));
            // This keeps the stack's height equal to the label's height plus the view's vertical
            // padding. With the 6 top and 0 bottom set above, a 40-high label gives 46.
            _changedSettingsLabel.SizeChanged += (sender, e) =>
            {
                sl.HeightRequest = _changedSettingsLabel.Height + Padding.Bottom + Padding.Top;
            };

            sl.Children.Add(_changedSettingsLabel);

            Children.Add(sl);

            // The visible text uses the long title here. The accessibility description that
            // follows is computed separately, also with the long title.
            UpdateTextAndVisibility();

            SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            this.SetAutomationProperties("ChangedSettingsView", GetChangedSettingsText(true, false), I18n.Get("Accessibility_TapToGoToPreferencesChangeHint"));
        }

        /// <summary>
        /// Subclasses can supply a different label. Init binds its TextColor afterwards, so a
        /// colour set here is replaced by the view's TextColor.
        /// </summary>
        protected virtual Label InitSettingsLabel()
        {
            Label l = new Label();

            l.VerticalOptions = LayoutOptions.Center;
            l.LineBreakMode = LineBreakMode.WordWrap;
            l.Style = Application.Current.Resources["LabelMediumStyle"] as Style;
            l.HorizontalOptions = LayoutOptions.FillAndExpand;
            return l;
        }

        public string GetChangedSettingsText(bool addLabel = true, bool useShortTitle = true)
        {
            StringBuilder sb = new StringBuilder("");
            List<string> changedSettings = ProfileManager.Instance.GetChangedSettingsAsList(IgnoreEfaSettings);

            // keep last selectedLine when calculating trip without line, reset on resetFilter (settings back to default)
            if (GlobalDataManager.Instance.HasGlobalValue(EvletroEventArgs.EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE) && ExcludedLines == null)
            {
                ExcludedLines = new List<Line>();
                ExcludedLines.Add((Line)GlobalDataManager.Instance.GetGlobalValue(EvletroEventArgs.EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE));
            }

            // Create value for no line from excludedLines
            if (ExcludedLines != null && ExcludedLines.Count > 0)
            {
                string l = I18n.Get("Without_UpperCase") + " ";
                for ( int i = 0; i < ExcludedLines.Count; i++)
                {
                    var line = ExcludedLines[i];
                    // The name is used only when it already contains the number. Name "Bus 12"
                    // with Number "12" gives "Bus 12", while Name "Express" with Number "12" gives
                    // "12".
                    var name = !string.IsNullOrEmpty(line.Name) && !string.IsNullOrEmpty(line.Number) && line.Name.Contains(line.Number) ? line.Name : line.Number;

                    if ( i > 0 )
                    {
                        l += ", ";
                    }
                    // When Number is empty, Name is used as is, even if it is empty too.
                    l += string.IsNullOrEmpty(line.Number) ? line.Name : name; 
                }
                // The excluded-line text is built even when IgnoreEfaSettings is true, but it is
                // only inserted at the front of the list when the flag is false.
                if ( !IgnoreEfaSettings ) 
                {
                    changedSettings.Insert(0, l);
                }
            }

            if (changedSettings.Count > 0)
            {
                // At most two entries are listed and the rest are counted. For ["A","B","C","D"]
                // with the short title, the text is the short label, then "A, B, + 2" and the
                // "more" text.
                int count = 2;

                if (addLabel)
                {
                    if (useShortTitle)
                    {
                        sb.Append(I18n.Get("ChangedSettings_LabelShort"));
                        sb.Append(" ");
                    }
                    else
                    {
                        sb.Append(I18n.Get("ChangedSettings_Label"));
                        sb.Append(" ");
                    }
                }
                for (int i = 0; i < count; i++)
                {
                    if (i >= changedSettings.Count)
                    {
                        break;
                    }
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(changedSettings[i]);
                }
                if (changedSettings.Count > count)
                {
                    sb.Append(", + " + (changedSettings.Count - count) + " " + I18n.Get("ChangedSettings_More"));
                }
            }
            // The builder is empty only when no entries were appended. In that case the default
            // text, with the optional title, is shown when AppConfig asks for settings info on
            // pages, which keeps the view visible.
            if (string.IsNullOrEmpty(sb.ToString()) && AppConfig.Instance.Settings_ShowSettingsInfoOnPages)
            {
                if (addLabel)
                {
                    if (useShortTitle)
                    {
                        sb.Append(I18n.Get("ChangedSettings_LabelShort"));
                        sb.Append(" ");
                    }
                    else
                    {
                        sb.Append(I18n.Get("ChangedSettings_Label"));
                        sb.Append(" ");
                    }
                }
                sb.Append(I18n.Get("SettingsInfo_DefaultText"));
            }
            return sb.ToString();
        }

        public void UpdateTextAndVisibility(bool useShortTitle = false)
        {
            // Label text and visibility change through MainThreadHelper.InvokeOnMainThread. A
            // non-empty result shows the view, while an empty one clears the label and hides it.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                string settingsText = GetChangedSettingsText(true, useShortTitle);
                if (settingsText.Length > 0)
                {
                    _changedSettingsLabel.Label.Text = settingsText.ToString();
                    IsVisible = true;
                }
                else
                {
                    _changedSettingsLabel.Label.Text = null;
                    IsVisible = false;
                }
            });

            // The accessibility description always uses the long title, whatever useShortTitle is,
            // and is recomputed here by calling GetChangedSettingsText a second time.
            this.SetAutomationProperties("ChangedSettingsView", GetChangedSettingsText(true, false), I18n.Get("Accessibility_TapToGoToPreferencesChangeHint"));
        }

        public void UpdateExcludedLine(List<Line> excludedLines)
        {
            // Passing null lets the next text build seed the list again from the global value, if
            // one is set.
            ExcludedLines = excludedLines;
            UpdateTextAndVisibility();
        }
    }
}
