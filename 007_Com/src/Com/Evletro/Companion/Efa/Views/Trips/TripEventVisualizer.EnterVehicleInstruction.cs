/*
 * Builds the Xamarin.Forms views for two trip-event kinds in the partial TripEventVisualizer:
 * boarding a vehicle and starting a drive. Each builder creates a one-column outer grid, puts a
 * highlightable name, platform and line block plus indicator views into a wrapper stack, then
 * appends optional rows such as booking, occupancy and extender while a counter tracks the next
 * row index. They read the shared _tripEvent, _tripEventType, highlight and style fields and the
 * AppConfig singleton. The boarding builder also fills an accessibility template and uses the
 * helpers below to decide report, ticket and booking-on-demand visibility.
 */
using System;
using Xamarin.Forms;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Companion.Efa.Views.Trips {
    /// <summary>
    /// Base class for visualizing TripEvents.
    /// </summary>
    public partial class TripEventVisualizer {

        /// <summary>
        /// View for Enter vehicle.
        /// </summary>
        /// <returns>Enter vehicle instruction view.</returns>
        protected virtual View GetEnterVehicleInstructionView() {
            // The margin comes from the same spacer fields as the driving view, so boarding and
            // driving entries line up in the trip list.
            Grid grid = new Grid() {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = Common.Views.EvletroThickness.Thickness(this._spacerInstructionViewLeft, this._ExitEnterVehicleThicknessTop, this._spacerInstructionViewRight, this._spacerInsructionViewSmall)
            };

            // Holds the index of the next free grid row; each optional view below takes that row,
            // adds an auto-height row definition and then increments the counter.
            int rowTripStep = 0;

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.SetAutomationProperties("ContentView.View.EnterVehicleInstruction", null, null);

            // The tap recognizer sits on the whole outer grid, so a tap anywhere in the entry,
            // including booking and extender rows, is handled for this trip event.
            AddTapGestureRecognizerToView(grid, this._tripEvent);

            // Collects everything except the extender rows: the highlighted block first, then
            // day-change, note, report, time-hint and ticket views in that order.
            StackLayout wrapperWithoutExtenderView = new StackLayout() { Spacing = 0 };
            wrapperWithoutExtenderView.SetAutomationProperties("ContentView.View.EnterVehicleInstruction.View.WrapperWithoutExtenderView", null, null);

            // LayoutOptions.Start makes this stack only as wide as its content, so the highlight
            // background covers the text rather than the full row.
            StackLayout wrapperLayoutForHighlighting = new StackLayout() { Spacing = 0, HorizontalOptions = LayoutOptions.Start };
            wrapperLayoutForHighlighting.SetAutomationProperties("ContentView.View.EnterVehicleInstruction.View.WrapperLayoutForHighlighting", null, null);

            wrapperWithoutExtenderView.Children.Add(wrapperLayoutForHighlighting);

            if(IsHighlighted()) { //highlight coloring...
                wrapperLayoutForHighlighting.BackgroundColor = _highlightParameters.HighlightColor;
            }

            // Two columns and two rows: the star column holds the name in row 0 and the platform
            // in row 1, while the auto column holds the occupancy icon when one is shown.
            Grid nameTimeGrid = new Grid();
            nameTimeGrid.RowSpacing = 0;
            nameTimeGrid.ColumnSpacing = 0;
            nameTimeGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            nameTimeGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            nameTimeGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            nameTimeGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            Label nameLabel = GetLocationNameLabel();

            nameTimeGrid.Children.Add(nameLabel, 0, 0);

            // PartialTripIndex must be a valid index into the trip's PartialTrips; the resulting
            // partial trip supplies the occupancy value and is passed to the on-demand booking
            // check.
            Common.Efa.Basic.PartialTrip pt = _tripEvent.Trip.PartialTrips[_tripEvent.PartialTripIndex];

            // An EFAOccupancy of -1 counts as no value, so neither the icon nor the occupancy text
            // in the accessibility string is produced for it.
            if(Common.Util.AppConfig.Instance.TripDetails_ShowEfaOccuopancyView && pt.EFAOccupancy != -1) {
                Image imgEfaOcc = new Image() { Source = Common.Efa.Content.OccupancyHelper.Instance.GetEFAOccupancyIconName(pt.EFAOccupancy), HeightRequest = 30, WidthRequest = 30, VerticalOptions = LayoutOptions.Center };
                imgEfaOcc.SetAutomationProperties("TripEventVisualizer.EfaHeaderOccImage");
                // The arguments are left, right, top and bottom with right and bottom exclusive:
                // column 1 to 2 and row 0 to 2 place the icon in column 1 spanning both rows,
                // beside the name and the platform.
                nameTimeGrid.Children.Add(imgEfaOcc, 1, 2, 0, 2);
            }

            // Null and empty platform strings both skip the label, leaving row 1 of the grid
            // empty.
            if(_tripEvent.Location.PlatformString != null && !_tripEvent.Location.PlatformString.Equals("")) {
                Label platformLabel = GetPlatformLabel();

                platformLabel.SetAutomationProperties("ContentView.Label.Platform", this._tripEvent.Location.PlatformString);

                nameTimeGrid.Children.Add(platformLabel, 0, 1);
            }

            wrapperLayoutForHighlighting.Children.Add(nameTimeGrid);

            // A wrap layout lets line name, operator link and direction sit on one line and flow
            // to the next when the width runs out; the 5-unit top padding separates them from the
            // name block.
            WrapLayout additionalInfoStackLayout = new WrapLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 5, 0, 0), VerticalSpacing = 0 };
            additionalInfoStackLayout.SetAutomationProperties("ContentView.View.EnterVehicleInstruction.View.WrapperWithoutExtenderView.View.LineAndDirection", null, null);

            if(_tripEvent.Line.Name != null && _tripEvent.Line.Name != "") {
                Label lb = new Label() { Text = this._tripEvent.Line.Name, Style = this._labelSmallStyleForTripDetails, TextColor = (Color)(Application.Current.Resources["TripDetailLineNameTextColor"]), FontAttributes = FontAttributes.Bold };
				additionalInfoStackLayout.Children.Add(lb);
			}

            // All three conditions must hold: a non-empty Net, an operator registered for the line
            // and a non-empty operator name; the same test is repeated for the accessibility text
            // so spoken and visible content match.
            if(!string.IsNullOrEmpty(_tripEvent.Line.Net) && Common.Util.NetOperatorManager.Instance.HasLineNetOperator(_tripEvent.Line) && !string.IsNullOrEmpty(_tripEvent.Line.NetOperatorName)) {
                FormattedString fs = new FormattedString();
                fs.Spans.Add(new Span { Text = " - ", Style = this._labelSmallStyleForTripDetails, TextColor = (Color)(Application.Current.Resources["TripDetailLineNameTextColor"]) });
                // The operator name is drawn blue and underlined to mark it as tappable, while the
                // leading dash span keeps the line-name color.
                fs.Spans.Add(new Span { Text = _tripEvent.Line.NetOperatorName, Style = this._labelSmallStyleForTripDetails, TextColor = Color.Blue, TextDecorations = TextDecorations.Underline});

                Label lbOperator = new Label() { FormattedText = fs, VerticalOptions = LayoutOptions.Center, Style = this._labelSmallStyleForTripDetails };

                TapGestureRecognizer tgrLbOperator = new TapGestureRecognizer();
                // The lambda reads _tripEvent when the tap happens, not when the view is built,
                // and new Uri throws UriFormatException if the operator URL is not a valid
                // absolute URI.
                tgrLbOperator.Tapped += (s, e) => {
                    Device.OpenUri(new Uri(Common.Util.NetOperatorManager.Instance.GetLineNetOperator(_tripEvent.Line).Url));
                }; 
                lbOperator.GestureRecognizers.Add(tgrLbOperator);

                additionalInfoStackLayout.Children.Add(lbOperator);
                
            }

            if(_tripEvent.TowardsText != null && _tripEvent.TowardsText != "") {
                Label lb = new Label() { Text = Common.I18n.I18n.Get("TripDetail_Direction") + " " + this._tripEvent.TowardsText, Style = this._labelSmallStyleForTripDetails, TextColor = (Color)(Application.Current.Resources["TripDetailSecondaryTextColor"]) };
                additionalInfoStackLayout.Children.Add(lb);
            }

            // Adding the wrap layout only when it has children avoids an empty block that would
            // still take its 5-unit top padding.
            if(additionalInfoStackLayout.Children.Count > 0) {
                wrapperLayoutForHighlighting.Children.Add(additionalInfoStackLayout);
            }

            //accessibility properties
            wrapperLayoutForHighlighting.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true); //https://bugzilla.xamarin.com/show_bug.cgi?id=32427

            // The localized template holds the placeholders -location-, -platform-, -line-,
            // -direction-, -operator- and -occupancy-; string.Replace swaps every occurrence, and
            // each placeholder without data is replaced by an empty string so no raw marker is
            // read aloud.
            string automationString = Common.I18n.I18n.Get("Accessibility_Template_TripDetails_PartialTripStart");
            // The location text is taken from the label already built, so the spoken name equals
            // the shown one; a null label text makes Replace remove the placeholder.
            automationString = automationString.Replace("-location-", nameLabel.Text);
            if(_tripEvent.Location.PlatformString != null && _tripEvent.Location.PlatformString != "") {
                automationString = automationString.Replace("-platform-", _tripEvent.Location.PlatformString);
            }
            else {
                automationString = automationString.Replace("-platform-", "");
            }

            if(this._tripEvent.Line.Name != null && this._tripEvent.Line.Name != "") {
                automationString = automationString.Replace("-line-", _tripEvent.Line.Name);
            }
            else {
                automationString = automationString.Replace("-line-", "");
            }

            if(this._tripEvent.TowardsText != null && this._tripEvent.TowardsText != "") {
                // The direction is spoken with the same localized prefix as the visible direction
                // label, for example prefix plus space plus TowardsText.
                automationString = automationString.Replace("-direction-", Common.I18n.I18n.Get("TripDetail_Direction") + " " + this._tripEvent.TowardsText);
            }

            else {
                automationString = automationString.Replace("-direction-", "");
            }

            if(!string.IsNullOrEmpty(_tripEvent.Line.Net) && Common.Util.NetOperatorManager.Instance.HasLineNetOperator(_tripEvent.Line) && !string.IsNullOrEmpty(_tripEvent.Line.NetOperatorName)) {
                automationString = automationString.Replace("-operator-", _tripEvent.Line.NetOperatorName);
            }
 
            else {
                automationString = automationString.Replace("-operator-", "");
            }

            if(Common.Util.AppConfig.Instance.TripDetails_ShowEfaOccuopancyView && pt.EFAOccupancy != -1) {
                automationString = automationString.Replace("-occupancy-", Common.Efa.Content.OccupancyHelper.Instance.GetEFAOccupancyText(pt.EFAOccupancy));
            }
            else {
                automationString = automationString.Replace("-occupancy-", "");
            }

            // The whole highlighted block carries this combined text, so a screen reader announces
            // location, platform, line, direction, operator and occupancy as one item.
            wrapperLayoutForHighlighting.SetAutomationProperties("TripEvent.wrapperLayoutForHighlighting", automationString, null);

            if(this.IsDayChange()) {
                wrapperWithoutExtenderView.Children.Add(this.GetDayChangeView());
            }

            if(_tripEvent.Notes != null && _tripEvent.Notes.Count > 0) {
                wrapperWithoutExtenderView.Children.Add(this.GetNoteIndicatorView());
            }

            // Uses the filtered check below, so a report indicator appears only if at least one
            // report is not about occupancy while occupancy display is enabled.
            if(ShowReportIndicatorView()) {
                wrapperWithoutExtenderView.Children.Add(this.GetReportIndicatorView());
            }

            // A fresh helper is created per call from the current event and event type; the three
            // hint checks below decide which time hints are stacked under the indicators.
            TripEventTimeHelper teth = TripEventTimeHelper.CreateInstance(_tripEvent, _tripEventType);

            if(teth.ShowPlannedTimeHint()) {
                wrapperWithoutExtenderView.Children.Add(teth.GetPlannedTimeHint());
            }

            if(teth.ShowOnTimeHint()) {
                wrapperWithoutExtenderView.Children.Add(teth.GetOnTimeHint());
            }

            if(teth.ShowRealTimeStatusHint()) {
                wrapperWithoutExtenderView.Children.Add(teth.GetRealTimeStatusHint());
            }


            // A null result means no ticket information applies, and nothing is added.
            View ticketView = GetEnterVehicleTicketInfoView();
            if(ticketView != null) {
                wrapperWithoutExtenderView.Children.Add(ticketView);
            }

            // The wrapper always takes the first row, so rowTripStep is 1 before any optional row
            // is considered.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(wrapperWithoutExtenderView, 0, rowTripStep);
            rowTripStep++;

            // The booking row needs both booking data on the event and the
            // TripDetails_ShowBookingButton switch; either one missing skips it.
            if(this._tripEvent.BookingInfo != null && Common.Util.AppConfig.Instance.TripDetails_ShowBookingButton) {
                View bookingView = GetBookingView(this._tripEvent.BookingInfo);
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(bookingView, 0, rowTripStep);
                rowTripStep++;
            }

            // The null check on BookingOnDemandConfig must come before the other terms, because
            // the visibility check dereferences that config without checking it; passing pt
            // enables the frozen-timestamp rule.
            if(_showBookingOnDemandButton && 
                Common.Util.AppConfig.Instance.BookingOnDemandConfig != null &&  
                Common.Util.AppConfig.Instance.BookingOnDemandConfig.Booking_EnableOnlineBooking &&
                 ShouldBookingnOnDemandButtonBeVisible(_tripEvent, pt)) { //on demand

                View bookingView = GetBookingOnDemandView(_tripEvent);
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(bookingView, 0, rowTripStep);
                rowTripStep++;
            }
            
            if(ShouldMCOccupancyViewBeShown()) {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(GetMCOccupancyView(), 0, rowTripStep);
                rowTripStep++;
            }

            // On iOS the wrapper gets its own automation name from CreateAutomationNameText before
            // the extender row is appended as the last row.
            if(HasChildEvents()) {
                if("iOS" == Device.RuntimePlatform) {               
                    wrapperWithoutExtenderView.SetAutomationProperties(null, CreateAutomationNameText(), null);                   
                }
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(GetExtenderView(), 0, rowTripStep);
                rowTripStep++;
            }

            return grid;
        }

        /// <summary>
        /// Returns false when there are no reports or the list is null. When occupancy display is
        /// off, any report shows the indicator; when it is on, the indicator is hidden only if
        /// every report is of type OCCUPANCY, for example two occupancy reports give false while
        /// one occupancy report plus any other type gives true.
        /// </summary>
        private bool ShowReportIndicatorView() {
            if(this._tripEvent.Reports != null && this._tripEvent.Reports.Count > 0) {
                if(!Common.Util.AppConfig.Instance.MobileCommunity_ShowOccupancyInTripDetails) {
                    return true;
                }

                bool onlyOccupancyReports = true;
                // The loop stops at the first report that is not an occupancy report, since one
                // such report is enough to show the indicator.
                foreach(Common.Efa.MobileCommunity.Basic.Report r in this._tripEvent.Reports) {
                    if(!r.Type.Equals(Common.Efa.MobileCommunity.Basic.ReportType.OCCUPANCY)) {
                        onlyOccupancyReports = false;
                        break;
                    }
                }

                if(onlyOccupancyReports) {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// With fare display off this always returns null. With it on, a non-empty ticket list
        /// yields the partial-trip ticket view, otherwise an event not covered by a ticket yields a
        /// notice label, and a covered event without tickets yields null.
        /// </summary>
        protected virtual View GetEnterVehicleTicketInfoView() {
            if(Common.Util.AppConfig.Instance.TripDetails_ShowPartialTripFareInformation && _tripEvent.Tickets != null && _tripEvent.Tickets.Count > 0) {
                return this.GetPartialTripTicketView();
            }
            else if(Common.Util.AppConfig.Instance.TripDetails_ShowPartialTripFareInformation && !_tripEvent.IsCoveredByTicket) {
                Label tl = new Label() { Text = Common.I18n.I18n.Get("TripDetail_Not_Covered_With_PartialTrip_Ticket"), Style = this._labelSmallStyleForTripDetails, TextColor = (Color)(Application.Current.Resources["TripDetailSecondaryTextColor"]), Margin = Common.Views.EvletroThickness.Thickness(0, 10, 0, 0) };
                tl.SetAutomationProperties("ContentView.View.PartialTripTicket.Label.NotCoveredByTicket");
                return tl;
            }
            return null;
        }



        /// <summary>
        /// Requires BookingOnDemandConfig to be non-null. In booking-link mode a frozen timestamp
        /// on the partial trip takes precedence over the booking link; otherwise the configured
        /// line-bookable function decides.
        /// </summary>
        protected bool ShouldBookingnOnDemandButtonBeVisible(Common.Efa.Basic.TripEvent tripEvent, Common.Efa.Basic.PartialTrip currentPt = null) {
            if(Common.Util.AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_UseBookingLink) {
                // The frozen-timestamp rule applies only when the partial trip is given and its
                // generic attributes contain that key; otherwise the booking link is checked.
                if(currentPt != null && currentPt.GenericAttributes != null && currentPt.GenericAttributes.ContainsKey("KEY_BOOKING_FROZEN_TIMESTAMP")) {
                    // ParseExact with the invariant culture expects month/day/year and 24-hour
                    // time, and throws FormatException for any other shape of stored value.
                    DateTime frozenTimeStamp = DateTime.ParseExact(currentPt.GenericAttributes["KEY_BOOKING_FROZEN_TIMESTAMP"], "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    // The timestamp is compared against local DateTime.Now, so the stored value is
                    // treated as local time.
                    TimeSpan ts = DateTime.Now.Subtract(frozenTimeStamp);

                    // The button stays visible for under one minute after freezing: frozen at
                    // 10:00:00, now 10:00:45 gives 0.75 minutes and true; now 10:01:30 gives 1.5
                    // and false. A timestamp in the future gives a negative span and also true.
                    return ts.TotalMinutes < 1;
                }
                else {
                    if(tripEvent.BookingInfo == null) {
                        return false;
                    }
                    return !string.IsNullOrEmpty(tripEvent.BookingInfo.BookingLink);
                }
               
            }
            else {
                // Delegates the decision to the function held in the config, passing the event's
                // line.
                return Common.Util.AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_IsLineBookable_Function(tripEvent.Line);
            }
        }

        /// <summary>
        /// A one-argument call binds to this overload, because C# prefers a candidate that needs no
        /// default for an optional parameter; it applies the booking-link and line-bookable rules
        /// without the frozen-timestamp check.
        /// </summary>
        protected bool ShouldBookingnOnDemandButtonBeVisible(Common.Efa.Basic.TripEvent tripEvent) {
            if(Common.Util.AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_UseBookingLink) {
                if(tripEvent.BookingInfo == null) {
                    return false;
                }
                return !string.IsNullOrEmpty(tripEvent.BookingInfo.BookingLink);
            }
            else {
                return Common.Util.AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_IsLineBookable_Function(tripEvent.Line);
            }
        }

        /// <summary>
        /// View for enter driving.
        /// </summary>
        /// <returns>Enter driving view</returns>
        protected virtual View GetEnterDrivingInstructionView() {
            // Uses the same outer grid, margins, tap handling, highlight wrapper and automation
            // ids as the boarding view, but stacks name and platform directly, has no occupancy
            // icon, operator link or accessibility template, and puts time hints in grid rows.
            Grid grid = new Grid() {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = Common.Views.EvletroThickness.Thickness(this._spacerInstructionViewLeft, this._ExitEnterVehicleThicknessTop, this._spacerInstructionViewRight, this._spacerInsructionViewSmall)
            };

            int rowTripStep = 0;

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.SetAutomationProperties("ContentView.View.EnterVehicleInstruction", null, null);

            AddTapGestureRecognizerToView(grid, this._tripEvent);

            StackLayout wrapperWithoutExtenderView = new StackLayout() { Spacing = 0 };
            wrapperWithoutExtenderView.SetAutomationProperties("ContentView.View.EnterVehicleInstruction.View.WrapperWithoutExtenderView", null, null);

            StackLayout wrapperLayoutForHighlighting = new StackLayout() { Spacing = 0, HorizontalOptions = LayoutOptions.Start };
            wrapperLayoutForHighlighting.SetAutomationProperties("ContentView.View.EnterVehicleInstruction.View.WrapperLayoutForHighlighting", null, null);

            wrapperWithoutExtenderView.Children.Add(wrapperLayoutForHighlighting);

            if(IsHighlighted()) { //highlight coloring...
                wrapperLayoutForHighlighting.BackgroundColor = _highlightParameters.HighlightColor;
            }

            // Name and platform are added straight to the highlight stack, one under the other,
            // instead of a two-column grid.
            Label nameLabel = GetLocationNameLabel();

            wrapperLayoutForHighlighting.Children.Add(nameLabel);

            if(_tripEvent.Location.PlatformString != null && !_tripEvent.Location.PlatformString.Equals("")) {
                Label platformLabel = GetPlatformLabel();

                //accessibility properties
                platformLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true); //https://bugzilla.xamarin.com/show_bug.cgi?id=32427
                platformLabel.SetAutomationProperties("ContentView.Label.Platform", this._tripEvent.Location.PlatformString);


                wrapperLayoutForHighlighting.Children.Add(platformLabel);
            }

            WrapLayout additionalInfoStackLayout = new WrapLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 5, 0, 0), VerticalSpacing = 0 };
            additionalInfoStackLayout.SetAutomationProperties("ContentView.View.EnterVehicleInstruction.View.WrapperWithoutExtenderView.View.LineAndDirection", null, null);

            // The line number is preferred and the name is the fallback, so an empty Number with
            // Name present still shows a line label.
            string line = !string.IsNullOrEmpty(_tripEvent.Line.Number) ? _tripEvent.Line.Number : _tripEvent.Line.Name;

            if(!string.IsNullOrEmpty(line)) {
                Label lb = new Label() { Text = line, Style = this._labelSmallStyleForTripDetails, TextColor = (Color)(Application.Current.Resources["TripDetailLineNameTextColor"]), FontAttributes = FontAttributes.Bold };
                lb.SetAutomationProperties("ContentView.View.EnterVehicleInstruction.View.WrapperWithoutExtenderView.View.LineAndDirection.Label.LineName");
                additionalInfoStackLayout.Children.Add(lb);

                // A positive duration is appended after a space to the same label text; zero or
                // negative durations leave only the line text.
                if(_tripEvent.Duration > 0) {
                    lb.Text = lb.Text + " " + Common.Util.Helpers.DateTimeHelper.GetDurationStringFromDuration(_tripEvent.Duration);
                }
            }

            if(_tripEvent.TowardsText != null && _tripEvent.TowardsText != "") {
                Label lb = new Label() { Text = Common.I18n.I18n.Get("TripDetail_Direction") + " " + this._tripEvent.TowardsText, Style = this._labelSmallStyleForTripDetails, TextColor = (Color)(Application.Current.Resources["TripDetailSecondaryTextColor"]) };
                lb.SetAutomationProperties("ContentView.View.EnterVehicleInstruction.View.WrapperWithoutExtenderView.View.LineAndDirection.Label.Direction");
                additionalInfoStackLayout.Children.Add(lb);
            }

            if(additionalInfoStackLayout.Children.Count > 0) {
                wrapperLayoutForHighlighting.Children.Add(additionalInfoStackLayout);
            }

            if(this.IsDayChange()) {
                wrapperWithoutExtenderView.Children.Add(this.GetDayChangeView());
            }

            TripEventTimeHelper teth = TripEventTimeHelper.CreateInstance(_tripEvent, _tripEventType);

            // Unlike the boarding view, time hints are placed as grid rows before the wrapper, so
            // they appear above the location block.
            if(teth.ShowPlannedTimeHint()) {
                View hint = teth.GetPlannedTimeHint();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(hint, 0, rowTripStep);
                rowTripStep++;
            }

            if(teth.ShowOnTimeHint()) {
                View hint = teth.GetOnTimeHint();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(hint, 0, rowTripStep);
                rowTripStep++;
            }

            if(teth.ShowRealTimeStatusHint()) {
                View hint = teth.GetRealTimeStatusHint();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(hint, 0, rowTripStep);
                rowTripStep++;
            }

            if(_tripEvent.Notes != null && _tripEvent.Notes.Count > 0) {
                wrapperWithoutExtenderView.Children.Add(this.GetNoteIndicatorView());
            }

            // Any report shows the indicator here, including occupancy-only lists, since the
            // filtered check used by the boarding view is not applied.
            if(_tripEvent.Reports != null && _tripEvent.Reports.Count > 0) {
                wrapperWithoutExtenderView.Children.Add(this.GetReportIndicatorView());
            }

            // The wrapper takes the row after any time hints, so its index is 0 to 3 depending on
            // how many hints were added.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(wrapperWithoutExtenderView, 0, rowTripStep);
            rowTripStep++;

            // Vehicle, parking, booking, occupancy and extender rows follow the wrapper in this
            // fixed order, each only when its data or check is present.
            if(this._tripEvent.VehicleInfo != null) {
                View vehicleInfoView = GetVehicleInfoView(this._tripEvent.VehicleInfo);
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(vehicleInfoView, 0, rowTripStep);
                rowTripStep++;
            }

            if(this._tripEvent.ParkingInfo != null) {
                View parkingView = GetParkingInfoView(this._tripEvent.ParkingInfo);
                TapGestureRecognizer tgr = new TapGestureRecognizer();
                tgr.Tapped += (s, e) => {
                    return;
                };
                
                parkingView.GestureRecognizers.Add(tgr);
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(parkingView, 0, rowTripStep);
                rowTripStep++;
            }

            // Booking here depends only on booking data being present; the
            // TripDetails_ShowBookingButton switch used by the boarding view is not consulted.
            if(this._tripEvent.BookingInfo != null) {
                View bookingView = GetBookingView(this._tripEvent.BookingInfo);
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(bookingView, 0, rowTripStep);
                rowTripStep++;
            }

            if(ShouldMCOccupancyViewBeShown()) {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(GetMCOccupancyView(), 0, rowTripStep);
                rowTripStep++;
            }

            // As in the boarding view, iOS gets a combined automation name on the wrapper, and the
            // extender row is always the last row.
            if(HasChildEvents()) {
                if("iOS" == Device.RuntimePlatform) {
                    wrapperWithoutExtenderView.SetAutomationProperties(null, CreateAutomationNameText(), null);                    
                }
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(GetExtenderView(), 0, rowTripStep);
                rowTripStep++;
            }

            return grid;
        }

    }
}
