/*
 * Tracks the device position and turns fixes into an origin, then asks for one trip from that
 * origin to the destination (or to the first via point) and hands the chosen trip on to the
 * listener. Location events flow from EvletroLocationManager through three handlers: a raw fix is
 * resolved to an address only after enough movement, and the resolved address becomes Origin.
 * RequestTrip then queries TripHelper, whose callbacks either pick the trip with the earliest
 * realtime arrival or show a snackbar error. StartLocationTracking must run before any origin
 * exists, and Pause stops tracking without Resume restarting it.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Efa.Http;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evletro.Companion.Controller.Page
{
    public class NavigationStartPageController : PageController, TripHelper.TripHelperListener
    {
        /// <summary>
        /// Reference fix for the movement threshold; it changes only when a fix triggers address
        /// resolution, so slow drift adds up until it passes the threshold.
        /// </summary>
        private EvletroPosition _lastResolvedPosition;
        public Odv Destination { get; set; }
        public Odv Origin { get; set; }

        public List<ViaPoint> ViaPoints { get; set; }
        /// <summary>
        /// Builds a new list on every get, taking the Point of each via point in order; null when
        /// ViaPoints is null.
        /// </summary>
        public List<Odv> ViaOdvs { get
            {
                if (ViaPoints == null)
                {
                    return null;
                }

                List<Odv> viaOdvs = new List<Odv>();
                foreach (ViaPoint viaPoint in ViaPoints)
                {
                    viaOdvs.Add(viaPoint.Point);
                }
                return viaOdvs;
            } }

        private EvletroLocationManager _locationManager;
        private TripHelper _tripHelper;

        public NavigationStartPageController(Odv destination, EvletroLocationManager locationManager)
        {
            this.Destination = destination;
            this._locationManager = locationManager;
            // This controller is the TripHelper listener, so OnNewTrip, OnTripError and
            // OnTripRequestFinished receive its results.
            this._tripHelper = new TripHelper(this, null)
            {
                DoNotShowTripsBeforeCalcTime = true
            };
        }

        /// <summary>
        /// True means a location-disabled alert may be shown; it is cleared while an alert is open
        /// so repeated errors don't stack dialogs, and set again once the alert is dismissed.
        /// </summary>
        private bool _isGpsDisabledHandlingInProgress = true;
        private void HandleGPSDisabled(LocationErrorType locationErrorType)
        {
            if (!_isGpsDisabledHandlingInProgress)
            {
                return;
            }

            _isGpsDisabledHandlingInProgress = false;

            // Android gets a two-button alert that can jump to settings; other platforms get a
            // single OK alert with the system-disabled message, whatever the error type.
            if (Device.RuntimePlatform == Device.Android)
            {
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    bool answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get(locationErrorType == LocationErrorType.LocationDisabledInApp ? "Error_CurrentPosition_AppPermission" : "Error_CurrentPosition_Disabled"), I18n.Get("SwitchToGPSSettings"), I18n.Get("SwitchToGPSSettingsConfirm"));
                    if (answer)
                    {
                        // Accepting opens the app permission settings when the app lacks
                        // permission, otherwise the system location settings.
                        if (locationErrorType == LocationErrorType.LocationDisabledInApp)
                        {
                            DependencyService.Get<IPermissionManager>().OpenPermissionSettings();
                        }
                        else
                        {
                            DependencyService.Get<IOpenGPSSettings>().OpenGPSSettings();
                        }
                    }
                    _isGpsDisabledHandlingInProgress = true;
                });
            }
            else
            {
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Error_CurrentPosition_Disabled"), I18n.Get("Ok"));
                    _isGpsDisabledHandlingInProgress = true;
                });
            }
        }

        public void StartLocationTracking()
        {
            // Cleared so the first fix after starting is always resolved to an address.
            _lastResolvedPosition = null;
            // Removing before adding keeps each handler subscribed once, even if this method runs
            // twice without a stop in between.
            _locationManager.OnPositionError -= LocationManager_OnPositionError;
            _locationManager.OnPositionAquired -= LocationManager_OnPositionAquired;
            _locationManager.OnPositionResolved -= LocationManager_OnPositionResolved;
            _locationManager.OnPositionError += LocationManager_OnPositionError;
            _locationManager.OnPositionAquired += LocationManager_OnPositionAquired;
            _locationManager.OnPositionResolved += LocationManager_OnPositionResolved;
            _locationManager.StartLocationTracking(EvletroDesiredAccuracy.FINE);
        }

        public void StopLocationTracking()
        {
            _locationManager.OnPositionError -= LocationManager_OnPositionError;
            _locationManager.OnPositionAquired -= LocationManager_OnPositionAquired;
            _locationManager.OnPositionResolved -= LocationManager_OnPositionResolved;
            _locationManager.StopLocationTracking();
        }

        /// <summary>
        /// Every resolved address replaces Origin and notifies the listener; unlike the error
        /// handler, ControllerListener is not checked for null here.
        /// </summary>
        private void LocationManager_OnPositionResolved(object sender, Odv e)
        {
            Origin = e;
            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.NAVIGATION_START_ORIGIN_UPDATED);
            ControllerListener.OnCommandTriggered(this, cmd);
        }

        private void LocationManager_OnPositionError(object sender, LocationManagerArgs args)
        {
            // After an error the handlers are detached, so no further fixes reach this controller
            // until StartLocationTracking runs again; the manager itself is not stopped here.
            _locationManager.OnPositionError -= LocationManager_OnPositionError;
            _locationManager.OnPositionAquired -= LocationManager_OnPositionAquired;
            _locationManager.OnPositionResolved -= LocationManager_OnPositionResolved;

            EvletroLogger.w("Position error: " + args.ToString());
            if (ControllerListener != null)
            {
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.NAVIGATION_ON_POSITION_ERROR);
                ControllerListener.OnCommandTriggered(this, cmd);
            }

            // Only the two location-disabled cases lead to a user alert; other errors are logged
            // and reported as a command.
            if (args.LocationErrorType == LocationErrorType.LocationDisabledInApp || args.LocationErrorType == LocationErrorType.LocationDisabledInSystem)
            {
                HandleGPSDisabled(args.LocationErrorType);
            }
        }

        private void LocationManager_OnPositionAquired(object sender, EvletroPosition e)
        {
            // Resolves only when the new fix is farther than 15.0 from the last resolved one, by
            // GetDistanceTo; e.g. fixes 10 away are skipped, one 20 away is resolved and becomes
            // the new reference.
            if (_lastResolvedPosition != null)
            {
                if (_lastResolvedPosition.GetDistanceTo(e) > 15.0)
                {
                    _locationManager.ResolvePositionToAddress(e);
                    _lastResolvedPosition = e;
                }
            }
            else
            {
                _locationManager.ResolvePositionToAddress(e);
                _lastResolvedPosition = e;
            }
        }

        public void OnNewTrip(Trip trip)
        {
        }

        public void OnTripError(TripHelper.TripError tripError)
        {
            ShowTripRequestError(tripError);
        }

        public void OnTripRequestFinished(MessageContainer efaMessages)
        {
            // The wait dialog is hidden before the result is handled, whether or not trips came
            // back.
            HidePleaseWait();

            // Picks the trip with the smallest RealtimeArrivalStamp; with arrivals 10:20, 10:05,
            // 10:12 the second trip wins, and on a tie the earlier one in the list stays.
            if (_tripHelper.Trips.Count > 0)
            {
                Trip trip = _tripHelper.Trips[0];
                for (int i = 1; i < _tripHelper.Trips.Count; i++)
                {
                    if (_tripHelper.Trips[i].RealtimeArrivalStamp < trip.RealtimeArrivalStamp)
                    {
                        trip = _tripHelper.Trips[i];
                    }
                }

                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.NAVIGATION_RESTART_WITH_NEW_TRIP);

                cmd.SetParameter(EvletroCommandParameter.TRIP, trip);

                ControllerListener?.OnCommandTriggered(this, cmd);
            }
            else
            {
                // An empty result is reported through a fresh TripError, whose status code is
                // mapped like any other error below.
                ShowTripRequestError(new TripHelper.TripError());
            }
        }

        private void ShowTripRequestError(TripHelper.TripError error)
        {
            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_SNACKBAR);
            string title;
            string message;
            // Maps the HTTP status class to a localized title and message; HTTP 4xx and
            // DATE_IN_PAST share one text, and anything unmatched falls back to the generic
            // no-trips text.
            if (error.EvletroHttpStatusCode == EvletroHttpStatusCode.NO_CONNECTION_TO_SERVER)
            {
                title = I18n.Get("Error_NoConnectionToServer_Header");
                message = I18n.Get("Error_NoConnectionToServer_Description");
            }
            else if (error.EvletroHttpStatusCode == EvletroHttpStatusCode.HTTP_4xx || error.EvletroHttpStatusCode == EvletroHttpStatusCode.DATE_IN_PAST)
            {
                title = I18n.Get("Error_Http4xx_Header");
                message = I18n.Get("Error_Http4xx_Description");
            }
            else if (error.EvletroHttpStatusCode == EvletroHttpStatusCode.HTTP_5xx)
            {
                title = I18n.Get("Error_Http5xx_Header");
                message = I18n.Get("Error_Http5xx_Description");
            }
            else if (error.EvletroHttpStatusCode == EvletroHttpStatusCode.NO_CONTENT)
            {
                title = I18n.Get("Error_NoTrips_Header");
                message = I18n.Get("Error_InvalidDate_Description");
            }
            else
            {
                title = I18n.Get("Error_NoTrips_Header");
                message = I18n.Get("Error_NoTrips_Description");
            }

            cmd.SetParameter(EvletroCommandParameter.TITLE, title);
            cmd.SetParameter(EvletroCommandParameter.MESSAGE, message);

            ControllerListener.OnCommandTriggered(this, cmd);
            HidePleaseWait();
        }

        public void RequestTrip()
        {
            // Does nothing unless both an origin and a destination are known.
            if (Origin != null && Destination != null)
            {
                // Cancelling the wait dialog aborts the pending trip request.
                ShowPleaseWait(I18n.Get("Navigation_DeterminingTrip"), (obj) =>
                {
                    _tripHelper.Abort();
                });

                Dictionary<string, string> requestProperties = new Dictionary<string, string>
                {
                    { "noAlt", "1" }
                };

                // define sort order
                var sortMethods = new List<string> { "realDesc" };

                // request the trips ...
                if (ViaPoints?.Count > 0)
                {
                    // With via points only the leg to the first via point is requested; later via
                    // points and the destination are not part of this request.
                    _tripHelper.RequestTrips(Origin, ViaPoints[0].Point, DateTimeHelper.Now(), false, null, 1, null, null, requestProperties, sortMethods, false);
                }
                else
                {
                    _tripHelper.RequestTrips(Origin, Destination, DateTimeHelper.Now(), false, null, 1, null, null, requestProperties, sortMethods, false);
                }
            }
        }

        override
        public void Pause()
        {
            // Resume does not restart tracking, so StartLocationTracking must be called again
            // after a pause.
            StopLocationTracking();
        }

        override
        public void Resume()
        {
        }

        override
        public void TearDown()
        {
        }
    }
}
