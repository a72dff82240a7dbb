/*
 * Narrows a list of disruption line view models to those with notes valid inside a window of days
 * counted from today, and builds a tappable label, with an optional underline, that shows whether
 * the filter is active. Filter changes the passed collection and its notes in place and does
 * nothing while IsActive is false. GetView creates the outer view and the underline, so SetColors
 * only updates underline visibility and accessibility text after GetView has run. Set
 * ChangeCommand before GetView, because the tap recognizer takes its value at that moment.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Com.Evletro.Companion.ViewModels.Disruption;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Efa.Views.Disruption;

namespace Com.Evletro.Companion.Efa.Views.Disruption
{
    public class DisruptionDateTimeFilter : IDisruptionFilter
    {

        /// <summary>
        /// Stays null when UnderlineColor has no value; SetColors uses that null to skip the
        /// underline and accessibility updates.
        /// </summary>
        protected BoxView _underlineBoxView;
        protected string _name;
        /// <summary>
        /// Day offsets from today at midnight, applied with AddDays. For example, 0 and 1 give a
        /// window from today's midnight to tomorrow's midnight.
        /// </summary>
        protected double _minValid;
        protected double _maxValid;
        protected ContentView _outerContentView;

        protected virtual Color SelectedColor
        {
            get
            {
                return (Color)Application.Current.Resources["SelectedElementTextColor"];
            }
        }

        protected virtual Color NormalColor
        {
            get
            {
                return (Color)Application.Current.Resources["UnselectedElementTextColor"];
            }
        }

        /// <summary>
        /// In this class it always has a value; the nullable type lets an override return null so
        /// that GetView builds no underline.
        /// </summary>
        protected virtual Color? UnderlineColor
        {
            get
            {
                return (Color)Application.Current.Resources["UnderlineColor"];
            }
        }

        public bool IsActive { get; set; }

        public Command ChangeCommand { get; set; }

        protected Label _label = new Label();


        public DisruptionDateTimeFilter(string name, double minValid, double maxValid, bool isActive)
        {
            _name = name;
            _minValid = minValid;
            _maxValid = maxValid;
            IsActive = isActive;
        }


        /// <summary>
        /// Walks the collection from the end so that RemoveAt never shifts an index that has not
        /// been visited yet.
        /// </summary>
        public void Filter(ObservableCollection<DisruptionLineViewModel> filteredDisruptionLines)
        {
            if (IsActive)
            {
                long min;
                long max;
                DateTime tempDateTime = DateTime.Today;
                tempDateTime = tempDateTime.AddDays(_minValid);
                // Ticks divided by TicksPerMillisecond gives milliseconds counted from
                // DateTime.MinValue. The validity From and Until values must use the same scale
                // for the comparisons below to hold.
                min = tempDateTime.Ticks / TimeSpan.TicksPerMillisecond;
                tempDateTime = DateTime.Today;
                tempDateTime = tempDateTime.AddDays(_maxValid);
                max = tempDateTime.Ticks / TimeSpan.TicksPerMillisecond;

                for (int i = filteredDisruptionLines.Count - 1; i >= 0; i--)
                {
                    var currLine = filteredDisruptionLines[i];
                    // Reports are cleared only when _minValid is exactly 1. A line that loses its
                    // reports this way is removed if it has no notes and is not a favourite.
                    if (currLine.ReportCount >= 1 && _minValid == 1)
                    {
                        currLine.HasReports = false;
                        currLine.Reports = null;
                        if (currLine.NoteCount == 0 && !currLine.IsFavourite)
                        {
                            filteredDisruptionLines.RemoveAt(i);
                        }
                    }

                    // Notes are also walked backwards, so Notes.RemoveAt leaves the remaining
                    // indices intact.
                    for (int j = currLine.NoteCount - 1; j >= 0; j--)
                    {
                        // A value of -1 is replaced with today's midnight in milliseconds and
                        // written back to the note, so the change remains after filtering.
                        if (currLine.Notes[j].ValidFrom == -1)
                        {
                            currLine.Notes[j].ValidFrom = DateTime.Today.Ticks / TimeSpan.TicksPerMillisecond;
                        }
                        if (currLine.Notes[j].ValidUntil == -1)
                        {
                            currLine.Notes[j].ValidUntil = DateTime.Today.Ticks / TimeSpan.TicksPerMillisecond;
                        }
                        // A note with no validity entries is kept whatever the window.
                        if (currLine.Notes[j].Validities.Count >= 1)
                        {
                            var toCheck = currLine.Notes[j].Validities;
                            var ok = false;
                            foreach (var entry in toCheck)
                            {
                                // A note stays if any entry starts or ends inside the window,
                                // or spans the whole window, bounds included.
                                if (IsInIntervall(entry.From, min, max) ||
                                    IsInIntervall(entry.Until, min, max) ||
                                    (entry.From <= min && entry.Until >= max))
                                {
                                    ok = true;
                                    break;
                                }
                            }

                            if (!ok)
                            {
                                currLine.Notes.RemoveAt(j);
                            }
                        }
                        // This check sits inside the note loop, so a line that starts with no
                        // notes is not removed here. Otherwise a line goes once it has no notes
                        // and no reports and is not a favourite.
                        if (currLine.NoteCount == 0 && currLine.ReportCount == 0 && !currLine.IsFavourite)
                        {
                            filteredDisruptionLines.RemoveAt(i);
                        }
                    }

                }
                // Converts the bounds back to ticks so the log shows the window as dates, followed
                // by the number of lines left.
                EvletroLogger.d("DisruptionFilter: " + new DateTime(min * TimeSpan.TicksPerMillisecond).ToShortDateString() + " - " +
                    new DateTime(max * TimeSpan.TicksPerMillisecond).ToShortDateString() + " NumberOfEntries=" + filteredDisruptionLines.Count);
            }
        }

        /// <summary>
        /// Both bounds count as inside: with min 100 and max 200, both 100 and 200 return true.
        /// </summary>
        private bool IsInIntervall(long toCheck, long min, long max)
        {
            if (toCheck >= min && toCheck <= max)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The label colour is always set. Underline visibility and the accessibility text change
        /// only once GetView has created the underline.
        /// </summary>
        public virtual void SetColors()
        {
            if (IsActive)
            {
                _label.TextColor = SelectedColor;
                if (_underlineBoxView != null)
                {
                    _underlineBoxView.IsVisible = true;
                    _outerContentView.SetAutomationProperties("DisruptionPage.View.DateTimeFilter_" + _name, AccessibilityString(_name));
                }

            }
            else
            {
                _label.TextColor = NormalColor;
                if (_underlineBoxView != null)
                {
                    _underlineBoxView.IsVisible = false;
                    _outerContentView.SetAutomationProperties("DisruptionPage.View.DateTimeFilter_" + _name, AccessibilityString(_name));
                }

            }
        }

        /// <summary>
        /// Each call builds a new outer view and replaces _outerContentView, but every call reuses
        /// the same _label instance.
        /// </summary>
        public virtual View GetView()
        {
            _outerContentView = new ContentView()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8,0,8,0)
            };

            Grid outerGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Row 0 holds the label and row 1 holds the underline.
            outerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            outerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            _label.Text = I18n.Get(_name);
            _label.Style = Application.Current.Resources["LabelMediumStyle"] as Style;
            _label.HorizontalOptions = LayoutOptions.Center;
            _label.VerticalOptions = LayoutOptions.Center;
            _label.FontAttributes = FontAttributes.Bold;
            _label.SetAutomationProperties("DisruptionPage.Label.DateTimeFilter_" + _name);

            var underlineColor = UnderlineColor;
            if (underlineColor != null && underlineColor.HasValue)
            {
                _underlineBoxView = new BoxView();
                _underlineBoxView.SetAutomationProperties("DisruptionDateTimeFilter.View.Underline");
                _underlineBoxView.HeightRequest = 1.5;
                _underlineBoxView.BackgroundColor = underlineColor.Value;
                outerGrid.Children.Add(_underlineBoxView, 0, 1);
            }

            // Runs after the underline and outer view exist, so the first state shown matches
            // IsActive.
            SetColors();

            TapGestureRecognizer tapRecognizer = new TapGestureRecognizer();
            // Copies the current command; assigning ChangeCommand later does not reach this
            // recognizer.
            tapRecognizer.Command = ChangeCommand;
            _outerContentView.GestureRecognizers.Add(tapRecognizer);

            outerGrid.Children.Add(_label, 0, 0);

            _outerContentView.Content = outerGrid;

            // Puts the container in the accessibility tree so it is announced with the text from
            // AccessibilityString.
            _outerContentView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _outerContentView.SetAutomationProperties("DisruptionPage.View.DateTimeFilter_" + _name, AccessibilityString(_name));

            return _outerContentView;
        }

        /// <summary>
        /// Returns the localized name followed by ", ", plus the localized selected text when
        /// active. For "current" the selected text has no trailing ", ", while other names get one,
        /// so an inactive filter reads as "Name, ".
        /// </summary>
        private string AccessibilityString(string name)
        {
            var underlineColor = UnderlineColor;
            string text = "";
            if (name == "current")
            {
                text = text + I18n.Get(name) + ", ";
                if (IsActive)
                {
                    text = text + I18n.Get("Accessibility_IsSelected");
                }
            }
            else
            {
                text = text + I18n.Get(name) + ", ";
                if (IsActive)
                {
                    text = text + I18n.Get("Accessibility_IsSelected") + ", ";
                }
            }
            return text;
        }
    }
}
