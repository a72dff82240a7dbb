/*
 * Builds one personal-area card for a FavouriteOdv: a name label, a separator line and a status
 * area, which it then fills with departures from a trip search that starts at a given position.
 * GetView must run first, because it creates the grids and labels that SetContent,
 * SetAccessibilityText and the accessibility-tree methods use. RequestTrips starts a TripHelper
 * search with this object as the listener. OnNewTrip collects the trips, OnTripRequestFinished
 * renders them, and OnTripError shows the no-connection message. The _isTripRequestRunning flag
 * blocks overlapping searches until one of those two callbacks clears it, and UI changes go
 * through MainThreadHelper.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Companion.Util;

namespace Com.Evletro.Companion.Efa.Views.PersonalArea
{
    public class PersonalAreaOdv : TripHelper.TripHelperListener
    {
        /// <summary>
        /// CreateInstance builds whatever type this field holds, and the field is public and
        /// writable. Any type assigned here must derive from PersonalAreaOdv and have a
        /// (FavouriteOdv, int) constructor, or the activation or the cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(PersonalAreaOdv);

        /// <summary>
        /// Each value selects one branch in SetContent. Every value except ShowOdv shows a single
        /// localized message in the label area.
        /// </summary>
        public enum EvletroOdvShowType
        {
            ShowPleaseWait = 0,
            ShowOdv = 1,
            ShowNoGps = 2,
            ShowGpsDisabled = 3,
            ShowNoOdvSelected = 4,
            ShowNoConnection = 5,
        }

        public FavouriteOdv FavouriteOdv { get; set; }

        protected Grid _wrapperLayout;
        /// <summary>
        /// Both of these grids sit in the same grid cell, row 2. SetContent makes at most one of
        /// them visible, so they never overlap on screen.
        /// </summary>
        protected Grid _departureWrapper;
        protected Grid _labelWrapper;
        Grid _placeholderGrid;
        protected Label _infoLabel;

        /// <summary>
        /// Filled by OnNewTrip and replaced with a new list on each RequestTrips call.
        /// </summary>
        List<Trip> _currentTripResults;
        bool _isTripRequestRunning;

        public static PersonalAreaOdv CreateInstance(FavouriteOdv favouriteOdv, int index)
        {
            return (PersonalAreaOdv)Activator.CreateInstance(TEMPLATE_TYPE, favouriteOdv, index);
        }

        /// <summary>
        /// Goes into every automation id, for example "PersonalAreaOdv.2.Label.Name". The
        /// constructor overwrites the -1.
        /// </summary>
        protected int _index = -1;
        public PersonalAreaOdv(FavouriteOdv favouriteOdv, int index)
        {
            FavouriteOdv = favouriteOdv;
            _index = index;
        }

        /// <summary>
        /// Each call rebuilds every view and replaces the fields that hold them, so earlier views
        /// returned by this method are no longer updated.
        /// </summary>
        public View GetView()
        {
            InitLayout();
            return _wrapperLayout;
        }

        protected virtual void InitLayout()
        {
            _wrapperLayout = new Grid()
            {
                Margin = EvletroThickness.Thickness(10, 5.0, 10, 0.0),
                BackgroundColor = Color.Transparent
            };
            _wrapperLayout.SetAutomationProperties("PersonalAreaOdv." + _index);
            // Three auto-height rows: the name, the separator, and a shared status row.
            _wrapperLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _wrapperLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _wrapperLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            var odvNameView = GetOdvNameView();
            var boxView = GetBoxViewSeparator();
            InitDepartureWrapper();
            InitLabelWrapper();
            _wrapperLayout.Children.Add(odvNameView, 0, 0);
            _wrapperLayout.Children.Add(boxView, 0, 1);
            _wrapperLayout.Children.Add(_departureWrapper, 0, 2);
            _wrapperLayout.Children.Add(_labelWrapper, 0, 2);
            // A CoordX of double.MinValue or double.MaxValue is treated as "no location set". No
            // trip search makes sense then, so the card shows the no-selection message instead of
            // the waiting message.
            if (FavouriteOdv.CoordX == double.MinValue || FavouriteOdv.CoordX == double.MaxValue)
            {
                SetContent(EvletroOdvShowType.ShowNoOdvSelected);
            }
            else
            {
                SetContent(EvletroOdvShowType.ShowPleaseWait);
            }
        }

        protected virtual Label GetOdvNameView()
        {
            string odvName = GetOdvNameText();
            var odvNameView = new Label() { Text = odvName, LineBreakMode = LineBreakMode.TailTruncation, Style = Application.Current.Resources["LabelMediumStyle"] as Style, TextColor = (Color)Application.Current.Resources["PersonalAreaPrimaryTextColor"] };
            odvNameView.SetAutomationProperties("PersonalAreaOdv." + _index + ".Label.Name");
            return odvNameView;
        }

        string GetOdvNameText()
        {
            // The same text also starts the accessibility description built in
            // SetAccessibilityText.
            return CompanionAppConfig.Instance.PersonalArea_IsFavoriteOdvUppercase ? FavouriteOdv.Label.ToUpper() : FavouriteOdv.Label;
        }

        protected BoxView GetBoxViewSeparator()
        {
            return new BoxView() { HeightRequest = 1, BackgroundColor = (Color)Application.Current.Resources["PersonalAreaPrimaryTextColor"] };
        }

        protected virtual void InitDepartureWrapper()
        {
            _departureWrapper = new Grid()
            {
                Margin = EvletroThickness.Thickness(0, 5.0, 0, 0),
                IsVisible = false,
            };
            _departureWrapper.SetAutomationProperties("PersonalAreaOdv." + _index + ".View.DepartureWrapper");
        }

        protected virtual void InitLabelWrapper()
        {
            _labelWrapper = new Grid()
            {
                Margin = EvletroThickness.Thickness(0, 5.0, 0, 0),
            };
            _labelWrapper.SetAutomationProperties("PersonalAreaOdv." + _index + ".View.LabelWrapper");
            // Opacity 0 hides the placeholder but still lets it take layout space, unlike
            // IsVisible = false. With one empty small-style label per possible departure, the
            // label area keeps roughly the height of a full departure list.
            _placeholderGrid = new Grid()
            {
                Opacity = 0,
                Margin = EvletroThickness.Thickness(0, 5.0, 0, 0),
            };
            _placeholderGrid.SetAutomationProperties("PersonalAreaOdv." + _index + ".View.LabelWrapper.View.PlaceholderView");
            // With a maximum of 3, this adds rows 0 to 2, each holding an empty label.
            for (int i = 0; i < AppConfig.Instance.PersonalArea_MaxNumberOfDeparturesPerOdv; i++)
            {
                _placeholderGrid.Children.Add(new Label() { Text = "", Style = Application.Current.Resources["LabelSmallStyle"] as Style, Opacity = 0 }, 0, i);
                _placeholderGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }
            _infoLabel = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["PersonalAreaSecondaryTextColor"],
                IsVisible = false,
            };
            _infoLabel.SetAutomationProperties("PersonalAreaOdv." + _index + ".View.LabelWrapper.InfoLabel");
            _labelWrapper.Children.Add(_placeholderGrid);
            _labelWrapper.Children.Add(_infoLabel);
        }

        /// <summary>
        /// Runs on the main thread, so trip callbacks from other threads can call it. Every branch
        /// first hides all the status elements and then reveals only one, which keeps the
        /// overlapping grids from showing together.
        /// </summary>
        public void SetContent(EvletroOdvShowType showType)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                if (showType.Equals(EvletroOdvShowType.ShowNoConnection))
                {
                    SetElementsInvisible();
                    _labelWrapper.IsVisible = true;
                    _infoLabel.Text = I18n.Get("PersonalArea_ShowNoOdv_NoConnection");
                    _infoLabel.IsVisible = true;
                    SetAccessibilityText(I18n.Get("PersonalArea_ShowNoOdv_NoConnection"));
                }
                else if (showType.Equals(EvletroOdvShowType.ShowPleaseWait))
                {
                    SetElementsInvisible();
                    _labelWrapper.IsVisible = true;
                    _infoLabel.Text = I18n.Get("PleaseWait");
                    _infoLabel.IsVisible = true;
                    SetAccessibilityText(I18n.Get("PleaseWait"));
                }
                else if (showType.Equals(EvletroOdvShowType.ShowNoGps))
                {
                    SetElementsInvisible();
                    _labelWrapper.IsVisible = true;
                    _infoLabel.Text = I18n.Get("Error_CurrentPosition");
                    _infoLabel.IsVisible = true;
                    SetAccessibilityText(I18n.Get("Error_CurrentPosition"));
                }
                else if (showType.Equals(EvletroOdvShowType.ShowGpsDisabled))
                {
                    SetElementsInvisible();
                    _labelWrapper.IsVisible = true;
                    _infoLabel.Text = I18n.Get("Error_CurrentPosition_Disabled");
                    _infoLabel.IsVisible = true;
                    SetAccessibilityText(I18n.Get("Error_CurrentPosition_Disabled"));
                }
                else if (showType.Equals(EvletroOdvShowType.ShowNoOdvSelected))
                {
                    SetElementsInvisible();
                    _labelWrapper.IsVisible = true;
                    _infoLabel.Text = I18n.Get("PersonalArea_NoOdv");
                    _infoLabel.IsVisible = true;
                    SetAccessibilityText(I18n.Get("PersonalArea_NoOdv"));
                }
                else if (showType.Equals(EvletroOdvShowType.ShowOdv))
                {
                    // The rows are built by AddTripResultsToLayout. If no trip produced a row, the
                    // card shows "no trips found" instead of an empty area.
                    if (_departureWrapper.Children.Count == 0)
                    {
                        SetElementsInvisible();
                        _labelWrapper.IsVisible = true;
                        _infoLabel.Text = I18n.Get("PersonalArea_NoTripsFound");
                        _infoLabel.IsVisible = true;
                        SetAccessibilityText(I18n.Get("PersonalArea_NoTripsFound"));
                    }
                    else
                    {
                        SetElementsInvisible();
                        _departureWrapper.IsVisible = true;
                    }
                }
            });
        }

        protected virtual void SetElementsInvisible()
        {
            _labelWrapper.IsVisible = false;
            // Resets the placeholder to fully transparent so it reserves space without being seen.
            _placeholderGrid.Opacity = 0;
            _departureWrapper.IsVisible = false;
            _infoLabel.IsVisible = false;
        }

        public void RequestTrips(Odv currentPosition)
        {
            // A second call made while a search is running is ignored. The flag is cleared only in
            // OnTripRequestFinished or OnTripError.
            if (_isTripRequestRunning)
            {
                return;
            }
            _isTripRequestRunning = true;
            // A new list instead of Clear, so a layout pass that already captured the old list
            // keeps its own results.
            _currentTripResults = new List<Trip>();
            var tripHelper = new TripHelper(this);
            // Asks for twice as many trips as can be shown, because AddTripResultsToLayout skips
            // trips without public transport. For example, a maximum of 3 requests 6.
            int amountOfCalculatedTrips = AppConfig.Instance.PersonalArea_MaxNumberOfDeparturesPerOdv * 2;
            tripHelper.RequestTrips(currentPosition, FavouriteOdv, 0, false, null, amountOfCalculatedTrips, null);
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                SetContent(EvletroOdvShowType.ShowPleaseWait);
            });
        }

        /// <summary>
        /// TripHelper callback for each trip found. Null trips are dropped.
        /// </summary>
        public void OnNewTrip(Trip trip)
        {
            if (trip == null)
            {
                return;
            }
            _currentTripResults.Add(trip);
        }

        /// <summary>
        /// Builds the departure rows before SetContent(ShowOdv) runs, so its child-count check sees
        /// the new rows. It then releases the request flag.
        /// </summary>
        public void OnTripRequestFinished(MessageContainer efaMessages)
        {
            AddTripResultsToLayout();
            SetContent(EvletroOdvShowType.ShowOdv);
            _isTripRequestRunning = false;
        }

        public void OnTripError(TripHelper.TripError tripError)
        {
            // On error the entry shows the no-connection message.
            EvletroLogger.e("Error in trip calculation in personal area favourite odv. Errorcode: " + (int)tripError.EvletroHttpStatusCode);
            SetContent(EvletroOdvShowType.ShowNoConnection);
            _isTripRequestRunning = false;
        }

        /// <summary>
        /// Builds the walking-only line. The distance is the sum of all turn-instruction distances,
        /// and the duration is arrival minus departure stamp converted by
        /// DateTimeHelper.GetMinutes. For example, instructions of 120 and 80 put "200" in
        /// "-distance-".
        /// </summary>
        View GetFootwalkDepartureWrapper(PartialTrip partialTrip)
        {
            var footwalkLabel = new Label() { Style = Application.Current.Resources["LabelSmallStyle"] as Style, TextColor = (Color)Application.Current.Resources["PersonalAreaSecondaryTextColor"] };
            footwalkLabel.SetAutomationProperties("PersonalAreaOdv." + _index + ".Label.FootwalkInformation");
            string text = I18n.Get("PersonalArea_FootwalkDeparture");
            float footwalkDistance = 0;
            if (partialTrip != null && partialTrip.TurnInstructions != null)
            {
                foreach (TurnInstruction instruction in partialTrip.TurnInstructions)
                {
                    footwalkDistance += instruction.Distance;
                }
            }
            long footwalkDuration = partialTrip.ArrivalStamp - partialTrip.DepartureStamp;
            text = text.Replace("-distance-", "" + footwalkDistance);
            text = text.Replace("-mins-", DateTimeHelper.GetMinutes(footwalkDuration).ToString());
            footwalkLabel.Text = text;
            return footwalkLabel;
        }

        /// <summary>
        /// Same distance and duration calculation as GetFootwalkDepartureWrapper, but it fills
        /// "-duration-" in the accessibility template instead of "-mins-".
        /// </summary>
        string GetAccessibilityTextForFootwalk(PartialTrip partialTrip)
        {
            string text = I18n.Get("Accessibility_Template_PersonalAreaFootwalk");
            float footwalkDistance = 0;
            if (partialTrip != null && partialTrip.TurnInstructions != null)
            {
                foreach (TurnInstruction instruction in partialTrip.TurnInstructions)
                {
                    footwalkDistance += instruction.Distance;
                }
            }
            long footwalkDuration = partialTrip.ArrivalStamp - partialTrip.DepartureStamp;
            text = text.Replace("-distance-", "" + footwalkDistance);
            text = text.Replace("-duration-", DateTimeHelper.GetMinutes(footwalkDuration).ToString());
            return text;
        }

        Grid GetStandardDepartureWrapper(Trip trip)
        {
            var wrapper = new Grid();
            // DateTime ticks are 100 ns, so ticks / 10000 gives milliseconds on the same scale as
            // the trip stamps. Dividing the difference by 60000 gives whole minutes, truncated.
            long isoNowStamp = DateTime.Now.Ticks;
            // Example: a departure 450000 ms after now gives 7 minutes. A departure in the past
            // goes negative and is clamped to 0 below.
            long departureTime = (trip.PlannedDepartureStamp - isoNowStamp / 10000) / 60000;
            if (departureTime < 0)
            {
                departureTime = 0;
            }
            // Reverses the scale conversion: milliseconds × 10000 = ticks.
            DateTime plannedArrivalTime = new DateTime(trip.PlannedArrivalStamp * 10000);
            var timeToDepartureLabel = new Label() { Style = Application.Current.Resources["LabelSmallStyle"] as Style, TextColor = (Color)Application.Current.Resources["PersonalAreaSecondaryTextColor"] };
            timeToDepartureLabel.SetAutomationProperties("PersonalAreaOdv." + _index + ".Label.TimeToDeparture");
            string text = I18n.Get("PersonalArea_TimeToDeparture");
            // Above 60 minutes only whole hours are shown, so 150 minutes gives "2". Exactly 60
            // still uses the minutes text.
            if (departureTime > 60)
            {
                text = I18n.Get("PersonalArea_TimeToDepartureLongDuration").Replace("-h-", "" + ((int)departureTime / 60));
            }
            else
            {
                text = text.Replace("-Min-", "" + departureTime);
            }
            timeToDepartureLabel.Text = text;
            var arrivalTimeLabel = new Label() { Style = Application.Current.Resources["LabelSmallStyle"] as Style, TextColor = (Color)Application.Current.Resources["PersonalAreaSecondaryTextColor"], HorizontalOptions = LayoutOptions.End };
            arrivalTimeLabel.SetAutomationProperties("PersonalAreaOdv." + _index + ".Label.ArrivalTime");
            string arrivalText = I18n.Get("PersonalArea_Arrival");
            // "H:mm" is a fixed 24-hour format, such as 9:05 or 17:30.
            arrivalText = arrivalText.Replace("-Time-", "" + plannedArrivalTime.ToString("H:mm"));
            arrivalTimeLabel.Text = arrivalText;

            // Minutes to departure go on the left, and the planned arrival is right-aligned in the
            // second column.
            wrapper.Children.Add(timeToDepartureLabel, 0, 0);
            wrapper.Children.Add(arrivalTimeLabel, 1, 0);
            return wrapper;
        }

        string GetAccessibilityTextForStandardDeparture(Trip trip)
        {
            string text = I18n.Get("Accessibility_Template_PersonalAreaDeparture");
            long isoNowStamp = DateTime.Now.Ticks;
            // Same minute calculation and clamping as GetStandardDepartureWrapper.
            long departureTime = (trip.PlannedDepartureStamp - isoNowStamp / 10000) / 60000;
            if (departureTime < 0) { departureTime = 0; }
            DateTime plannedArrivalTime = new DateTime(trip.PlannedArrivalStamp * 10000);
            string durationFormat = I18n.Get("Duration_Format");
            // The unused hour or minute placeholders are blanked and Trim removes the spaces left
            // behind. A unit name is plural only when its value is above one, so 90 minutes reads
            // as 1 plus the singular "Hour".
            if (departureTime > 60)
            {
                int departureHour = (int)departureTime / 60;
                durationFormat = durationFormat.Replace("-hvalue-", "" + departureHour)
                                     .Replace("-hh-", departureHour > 1 ? I18n.Get("Hours") : I18n.Get("Hour"))
                                      .Replace("-mvalue-", string.Empty)
                                       .Replace("-mm-", string.Empty).Trim();
            }
            else
            {
                durationFormat = durationFormat.Replace("-hvalue-", string.Empty)
                                   .Replace("-hh-", string.Empty)
                                    .Replace("-mvalue-", "" + departureTime)
                                     .Replace("-mm-", departureTime > 1 ? I18n.Get("Minutes") : I18n.Get("Minute")).Trim();
            }
            text = text.Replace("-relTime-", durationFormat);
            // "t" is the current culture's short-time pattern, unlike the fixed "H:mm" on the
            // visible label.
            text = text.Replace("-arrtime-", plannedArrivalTime.ToString("t"));
            // "-index-" stays in the text. AddTripResultsToLayout fills it with the row's 1-based
            // position.
            return text;
        }

        void AddTripResultsToLayout()
        {
            var accessibilityText = string.Empty;
            // Captures the current list before the work goes to the main thread. A RequestTrips
            // that runs in between assigns a new list, and that would otherwise change what is
            // rendered here.
            var tripResults = _currentTripResults;
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _departureWrapper.Children.Clear();
                _departureWrapper.RowDefinitions.Clear();
                // Counts only the public-transport rows that are added. It is both the grid row
                // and the cap check.
                int index = 0;
                foreach (Trip trip in tripResults)
                {
                    // Example with a maximum of 3 and results [walk, bus, bus, bus, bus]: the walk
                    // is skipped, three bus rows go in at 0 to 2, and the fourth bus stops the
                    // loop.
                    if (index == AppConfig.Instance.PersonalArea_MaxNumberOfDeparturesPerOdv)
                    {
                        break;
                    }
                    bool hasPublicTransportInCurrentTripResults = tripResults.Exists(HasTripPublicTransport);
                    if (HasTripPublicTransport(trip))
                    {
                        var departureWrapper = GetStandardDepartureWrapper(trip);
                        _departureWrapper.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        _departureWrapper.Children.Add(departureWrapper, 0, index);
                        if (index > 0)
                        {
                            accessibilityText += ". ";
                        }
                        accessibilityText += GetAccessibilityTextForStandardDeparture(trip).Replace("-index-", Convert.ToString(index + 1));
                        index++;
                    }
                    // Show footwalk Information in case there is NO public Transport at all in the result
                    else if (!hasPublicTransportInCurrentTripResults)
                    {
                        var departureWrapper = GetFootwalkDepartureWrapper(trip.PartialTrips[0]);
                        _departureWrapper.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        _departureWrapper.Children.Add(departureWrapper, 0, index);
                        accessibilityText = GetAccessibilityTextForFootwalk(trip.PartialTrips[0]);
                        break;
                    }
                }
                // With no trips at all, the previous accessibility description is left unchanged.
                if (!string.IsNullOrEmpty(accessibilityText))
                {
                    SetAccessibilityText(accessibilityText);
                }
            });
        }

        /// <summary>
        /// Returns false for a list that has not been created yet. Otherwise true as soon as any
        /// trip passes HasTripPublicTransport.
        /// </summary>
        bool IsPublicTransportInCurrentTripResults()
        {
            if (_currentTripResults == null)
            {
                return false;
            }
            foreach (Trip trip in _currentTripResults)
            {
                if (HasTripPublicTransport(trip))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A trip counts as public transport if any partial trip has a Line whose MotTypeOrCode is
        /// neither 99 nor 100. Partial trips without a line never count.
        /// </summary>
        bool HasTripPublicTransport(Trip trip)
        {
            foreach (PartialTrip partialTrip in trip.PartialTrips)
            {
                if (partialTrip.Line != null && partialTrip.Line.MotTypeOrCode != 99 && partialTrip.Line.MotTypeOrCode != 100)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the same automation id again with a description made of the card name plus the
        /// status text. Does nothing before GetView has built the layout.
        /// </summary>
        void SetAccessibilityText(string text)
        {
            if (_wrapperLayout != null)
            {
                _wrapperLayout.SetAutomationProperties("PersonalAreaOdv." + _index, GetOdvNameText() + " " + text);
            }
        }

        /// <summary>
        /// Needs GetView to have run. This method and AddToAccessibilityTree only toggle whether
        /// the whole card is exposed to the accessibility tree.
        /// </summary>
        public void RemoveFromAccessibilityTree()
        {
            MainThreadHelper.CheckedInvokeOnMainThread(() =>
            {
                _wrapperLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            });
        }

        public void AddToAccessibilityTree()
        {
            MainThreadHelper.CheckedInvokeOnMainThread(() =>
            {
                _wrapperLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            });
        }

    }
}
