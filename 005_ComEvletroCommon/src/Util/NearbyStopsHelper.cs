/*
 * Finds up to five nearby stops and reports them through two events. A caller either passes a
 * known location, which goes straight into a coordinate request, or passes nothing, in which case
 * the helper first gets a device position from the location manager, resolves it to a location
 * object and then runs the same request. The request's listener callbacks collect stop-type
 * results into a shared list and raise the finished event once the response is complete, or map
 * failures to a NearbyStopsError. AbortDetermineNearbyStops sets a flag that makes later callbacks
 * of the current run return silently.
 */
using System;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Coord;
using System.Collections.Generic;
using Com.Evletro.Common.Util.Location.Providers;

namespace Com.Evletro.Common.Util
{
    public class NearbyStopsHelper : IHttpListener
    {
        /// <summary>
        /// Created on the first position lookup and reused afterwards; its event subscriptions are
        /// added and removed per lookup step.
        /// </summary>
        private EvletroLocationManager _lm;
        private CoordRequest _coordRequest;
        /// <summary>
        /// Filled by OnContentUpdate during a request; cleared when a new search starts or the
        /// request fails.
        /// </summary>
        private List<Odv> _nearbyStops = new List<Odv>();
        /// <summary>
        /// Set by AbortDetermineNearbyStops and reset by DetermineNearbyStops; while true, the HTTP
        /// callbacks ignore whatever the aborted request still delivers.
        /// </summary>
        private bool _isAborted;
        

        #region Events
        /// <summary>
        /// The handler receives the helper's own list instance, not a copy, so its contents are
        /// cleared by the next DetermineNearbyStops call or by a failed request.
        /// </summary>
        public event EventHandler<List<Odv>> DetermineNearbyStopsFinished;
        public event EventHandler<NearbyStopsError> DetermineNearbyStopsFailed;
        #endregion

        #region Enums
        public enum NearbyStopsError
        {
            Undefined,
            OdvResolving,
            GPSDisabled,
            NoNetwork,
            ServerError
        }
        #endregion

        #region methods
        public void DetermineNearbyStops(Odv odv = null)
        {
            // Reset first so callbacks of the request started below are not suppressed by an
            // earlier abort.
            _isAborted = false;
            _nearbyStops.Clear();

            if (odv != null)
            {
                //direct
                if (_coordRequest != null)
                {
                    // The previous coordinate request is aborted before a new one starts, so its
                    // late results cannot mix into the new list.
                    _coordRequest.Abort();
                    _coordRequest = null;
                }

                // The helper itself is the listener, so results arrive in OnContentUpdate,
                // OnResponseReceived and OnAborted below.
                _coordRequest = new CoordRequest(odv, 1000, this);
                _coordRequest.AddFilter("STOP");
                _coordRequest.MaxObjectNum = 5;
                _coordRequest.Start();
            }
            else
            {
                //resolve position
                GetLocationAndResolveToPosition();
            }

        }

        private void GetLocationAndResolveToPosition()
        {
            if (_lm == null)
            {
               _lm = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
            }

            // A position at most ten seconds old is reused and only resolved to an address,
            // skipping the GPS step; otherwise a fresh fix is requested and then resolved in
            // LocationManager_OnPositionAquired.
            if (EvletroLocationManager.HasPositionNotOlderThanSeconds(10))
            {
                _lm.OnPositionResolved += ResolveCurrentPostion_OnPositionResolved;
                _lm.OnPositionError += LocationManager_OnPositionError;
                _lm.ResolvePositionToAddress(EvletroLocationManager.LastDeterminedPosition);
            }
            else
            {
                _lm.OnPositionAquired += LocationManager_OnPositionAquired;
                _lm.OnPositionError += LocationManager_OnPositionError;
                // When a lookup is already running, none is started; the handlers just attached
                // wait for that lookup's events.
                if (!_lm.IsRunning)
                {
                    _lm.GetLocationOnce(EvletroDesiredAccuracy.FINE, TimeSpan.FromSeconds(30));
                }

            }
        }

        private void ResolveCurrentPostion_OnPositionResolved(object sender, Odv odv)
        {
            // Handlers are detached before continuing so a later resolution by the shared manager
            // does not start another search.
            _lm.OnPositionResolved -= ResolveCurrentPostion_OnPositionResolved;
            _lm.OnPositionError -= LocationManager_OnPositionError;
            DetermineNearbyStops(odv);
        }

        public void RemoveLocationListeners()
        {
            if (_lm != null)
            {
                _lm.OnPositionAquired -= LocationManager_OnPositionAquired;
                _lm.OnPositionResolved -= ResolveCurrentPostion_OnPositionResolved;
                _lm.OnPositionError -= LocationManager_OnPositionError;
            }
        }

        private void LocationManager_OnPositionError(object sender, LocationManagerArgs args)
        {
            // Detaches every handler so a failed lookup leaves no subscription behind; the checks
            // below run in order, so a missing network wins over any location error type.
            RemoveLocationListeners();
            if (EvletroHttpStatus.NoNetworkAvailable.Equals(args.EvletroHttpStatus))
            {
                this.DetermineNearbyStopsFailed?.Invoke(this, NearbyStopsError.NoNetwork);
            }
            else if (LocationErrorType.LocationDisabledInApp == args.LocationErrorType ||
                LocationErrorType.LocationDisabledInSystem == args.LocationErrorType)
            {
                this.DetermineNearbyStopsFailed?.Invoke(this, NearbyStopsError.GPSDisabled);
            }
            else if (LocationErrorType.OdvResolvingError == args.LocationErrorType)
            {
                this.DetermineNearbyStopsFailed?.Invoke(this, NearbyStopsError.OdvResolving);
            }
            else
            {
                this.DetermineNearbyStopsFailed?.Invoke(this, NearbyStopsError.Undefined);
            }
        }

        private void LocationManager_OnPositionAquired(object sender, EvletroPosition pos)
        {
            // Swaps the acquire handler for the resolve handler; the error handler is removed and
            // added again so it stays attached for the resolve step.
            _lm.OnPositionAquired -= LocationManager_OnPositionAquired;
            _lm.OnPositionError -= LocationManager_OnPositionError;
            _lm.OnPositionResolved += ResolveCurrentPostion_OnPositionResolved;
            _lm.OnPositionError += LocationManager_OnPositionError;
            _lm.ResolvePositionToAddress(pos);
        }

        public void AbortDetermineNearbyStops()
        {
            // Setting the flag before aborting means a callback the abort itself triggers, such as
            // OnAborted, returns without raising DetermineNearbyStopsFailed.
            _isAborted = true;
            if (_coordRequest != null)
            {
                _coordRequest.Abort();
            }
            if (_lm != null)
            {
                _lm.Cancel();
            }
            RemoveLocationListeners();
        }
        #endregion

        #region IHttpListener
        /// <summary>
        /// Called when server request did not succeed
        /// </summary>
        /// <param name="request"></param>
        public void OnAborted(HttpRequest request)
        {
            if (_isAborted)
            {
                return;
            }
            // A failed request discards partial results; any status other than a missing network
            // is reported as ServerError.
            _nearbyStops.Clear();
            if (EvletroHttpStatus.NoNetworkAvailable.Equals(request.EvletroHttpStatusCode))
            {
                this.DetermineNearbyStopsFailed?.Invoke(this, NearbyStopsError.NoNetwork);
            }
            else
            {
                this.DetermineNearbyStopsFailed?.Invoke(this, NearbyStopsError.ServerError);
            }
        }

        /// <summary>
        /// Called repeatedly. New items that were sent back from backend server are parsed object list
        /// </summary>
        /// <param name="request"></param>
        /// <param name="newParsedObject"></param>
        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
            if (_isAborted)
            {
                return;
            }
            if (newParsedObject is Odv)
            {
                Odv odv = (Odv)newParsedObject;
                // Only these three types are kept; other objects the request returns are dropped.
                if (odv.Type.Equals("any_stop") || odv.Type.Equals("stop") || odv.Type.Equals("bus_point"))
                {
                    this._nearbyStops.Add((Odv)newParsedObject);
                }
            }
        }

        /// <summary>
        /// Called when server request finished and all items are finished (onContentUpdate )
        /// </summary>
        /// <param name="request"></param>
        public void OnResponseReceived(HttpRequest request)
        {
            if (_isAborted)
            {
                return;
            }
            // Raised even when no stop matched, in which case handlers get an empty list.
            DetermineNearbyStopsFinished?.Invoke(this, this._nearbyStops);
        }
        #endregion
    }
}
