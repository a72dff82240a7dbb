/*
 * Wraps one location provider and turns its raw callbacks into events for the app. It applies the
 * locationConsent app setting and any fake location from the profile, and keeps the last good
 * position in static state shared by all instances. GetLocationOnce starts a one-shot request,
 * optionally guarded by a timeout timer, and the provider's acquired or error callback or the
 * timer ends it by clearing IsRunning. Good positions pass through SetLastDeterminedPosition,
 * which also derives speed. As an HTTP listener it also resolves a position to a stop through a
 * StopFinderRequest and reports the result through OnPositionResolved or OnPositionError.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Efa.Http.Point;

namespace Com.Evletro.Common.Util.Location
{
	public class EvletroLocationManager : IDisposable, IHttpListener
	{
		/// <summary>
		/// Backing store shared by all instances; it is read through LastDeterminedPosition, which
		/// prefers a profile fake location when one is set.
		/// </summary>
		private static EvletroPosition _lastDeterminedPositionStatic;
		private Guid _guid;
		private IEvletroLocationProvider _provider;
		/// <summary>
		/// Token of the currently armed timeout timer; cancelling it stops the pending timeout
		/// error, and both provider callbacks and Dispose cancel it.
		/// </summary>
		private CancellationTokenSource _timeoutTimerToken;

		private EvletroPosition _lastPosition;

		public EvletroPosition LastPosition => _lastPosition;

		/// <summary>
		/// A fake location from an initialized ProfileManager overrides the stored value, so
		/// readers such as HasPositionNotOlderThanSeconds and SetLastDeterminedPosition see the
		/// fake one.
		/// </summary>
		public static EvletroPosition LastDeterminedPosition {
			get {
				if (ProfileManager.IsInitialized && ProfileManager.Instance.GetFakeLocation() != null) {
					return ProfileManager.Instance.GetFakeLocation();
				}
				return _lastDeterminedPositionStatic;
			}
			private set => _lastDeterminedPositionStatic = value;
		}
		/// <summary>
		/// Written only by SetLastDeterminedPosition; see there for how it is derived.
		/// </summary>
		public static double LastDeterminedSpeed { get; set; }
		public bool IsRunning { get; private set; }

		public event EventHandler<LocationManagerArgs> OnPositionError;
		public event EventHandler<EvletroPosition> OnPositionAquired;
		public event EventHandler<Odv> OnPositionResolved;
		public event EventHandler<EvletroPosition> OnPositionUpdate;

		public EvletroLocationManager (IEvletroLocationProvider provider)
		{
			_guid = Guid.NewGuid();
			_provider = provider;
			_provider.OnPositionAquired += Provider_OnPositionAquired;
			_provider.OnPositionError += Provider_OnPositionError;
		}

		public void Cancel()
		{
			_provider.Cancel();
			IsRunning = false;
		}

		/// <summary>
		/// Any PositionError other than the three listed maps to Ok, including OK itself.
		/// </summary>
		private LocationErrorType GetErrorType(EvletroPosition position)
		{
			switch (position.PositionError)
			{
				case EvletroPositionError.LOCATION_DISABLED_SYSTEM:
					return LocationErrorType.LocationDisabledInSystem;
				case EvletroPositionError.LOCATION_DISABLED_APP:
					return LocationErrorType.LocationDisabledInApp;
				case EvletroPositionError.LOCATION_PROBLEM:
					return LocationErrorType.ProviderError;

				default:
					return LocationErrorType.Ok;
			}
		}

		private void Provider_OnPositionError (object sender, EvletroPosition position)
		{
			if (_timeoutTimerToken != null) {
				_timeoutTimerToken.Cancel();
			}
			IsRunning = false;

			if (OnPositionError != null) {
				var args = new LocationManagerArgs(GetErrorType(position));
				args.Position = position;
				OnPositionError(this, args);
			}
		}

		/// <summary>
		/// Only positions whose PositionError is OK are stored and forwarded as acquired; the rest
		/// go to OnPositionError with the mapped error type, so subscribers never receive a failed
		/// position as acquired.
		/// </summary>
		protected virtual void Provider_OnPositionAquired (object sender, EvletroPosition position)
		{
			if (_timeoutTimerToken != null) {
				_timeoutTimerToken.Cancel();
			}
			IsRunning = false;

			if (position.PositionError == EvletroPositionError.OK) {
				SetLastDeterminedPosition(position);
				InvokePositionAquired(position);
			} else {
				if (OnPositionError != null) {
					var args = new LocationManagerArgs(GetErrorType(position));
					args.Position = position;
					OnPositionError(this, args);
				}
			}
		}

		public void GetLocationOnce(EvletroDesiredAccuracy accuracy, TimeSpan? timeout = null)
		{
			// While a request is in progress, further calls return silently and raise no event.
			if (IsRunning) {
				return;
			}
			else if (ProfileManager.IsInitialized && ProfileManager.Instance.HasAppSetting("locationConsent") && !"1".Equals(ProfileManager.Instance.GetAppSetting("locationConsent", null))) {
				// Reached when the locationConsent setting exists but is not "1"; a missing
				// setting lets the request proceed. The error carries a placeholder position
				// marked LOCATION_DISABLED_APP.
				if (OnPositionError != null) {
					var dummyPosition = new EvletroPosition() { PositionError = EvletroPositionError.LOCATION_DISABLED_APP };
					var args = new LocationManagerArgs(LocationErrorType.LocationDisabledInApp);
					args.Position = dummyPosition;
					OnPositionError(this, args);
				}
				return;
			}

			IsRunning = true;

			// With a fake location the provider is never asked: the fake gets a fresh timestamp,
			// is announced as acquired, and IsRunning is reset at once, without going through
			// SetLastDeterminedPosition.
			if (ProfileManager.IsInitialized && ProfileManager.Instance.GetFakeLocation() != null) {
				LastDeterminedPosition = ProfileManager.Instance.GetFakeLocation();
				LastDeterminedPosition.TimeStamp = DateTimeHelper.Now();
				InvokePositionAquired(LastDeterminedPosition);
				IsRunning = false;
				return;
			}

			// The timer is armed before the provider call, so a provider that never answers still
			// ends in a Timeout error.
			if (timeout != null) { StartTimeoutTimer((TimeSpan)timeout); }
			_provider.GetLocationOnce(accuracy);
		}

		public virtual void InvokePositionAquired(EvletroPosition position)
		{
			OnPositionAquired?.Invoke(this, position);
		}

		/// <summary>
		/// Unlike GetLocationOnce, the fake-location check comes before the consent check, and
		/// neither IsRunning nor the timeout timer is used.
		/// </summary>
		public virtual void StartLocationTracking(EvletroDesiredAccuracy accuracy)
		{
			if (ProfileManager.IsInitialized && ProfileManager.Instance.GetFakeLocation() != null) {
				LastDeterminedPosition = ProfileManager.Instance.GetFakeLocation();
				InvokePositionAquired(ProfileManager.Instance.GetFakeLocation());
				return;
			}
			if (ProfileManager.IsInitialized && ProfileManager.Instance.HasAppSetting("locationConsent") && !"1".Equals(ProfileManager.Instance.GetAppSetting("locationConsent", null))) {
				if (OnPositionError != null) {
					var dummyPosition = new EvletroPosition() { PositionError = EvletroPositionError.LOCATION_DISABLED_APP };
					var args = new LocationManagerArgs(LocationErrorType.LocationDisabledInApp);
					args.Position = dummyPosition;
					OnPositionError(this, args);
				}
				return;
			}

			_provider.StartLocationTracking(accuracy);
		}

		public virtual void StopLocationTracking()
		{
			_provider.StopLocationTracking();			
		}

		private void StartTimeoutTimer(TimeSpan timeout)
		{
			// Cancelling the previous token first means only the newest timer can fire.
			if (_timeoutTimerToken != null) {
				_timeoutTimerToken.Cancel();
			}
			_timeoutTimerToken = new CancellationTokenSource();

			Task.Run(async () => {
				try {
					// Cancelling the token makes Task.Delay throw, and the empty catch swallows
					// that, so a cancelled timer raises nothing.
					await Task.Delay(timeout, _timeoutTimerToken.Token);

					// Timer not yet cancelled and delay finished -> calling error callback
					this.Cancel();
					// Timeout errors carry no Position, unlike errors that come from the provider.
					if (OnPositionError != null) {
						var args = new LocationManagerArgs(LocationErrorType.Timeout);
						OnPositionError(this, args);
					}
				}
				catch (Exception) {
				}
			});
		}

		/// <summary>
		/// Speed is distance from GetDistanceTo divided by the time difference in milliseconds,
		/// times 3600. For example, 100 apart and 10000 ms later gives 0.01 * 3600 = 36. A first
		/// position or a non-positive time difference leaves the previous speed unchanged.
		/// </summary>
		protected void SetLastDeterminedPosition(EvletroPosition position)
		{
			if (LastDeterminedPosition != null) {
				double distance = LastDeterminedPosition.GetDistanceTo(position);
				long timediff = position.TimeStamp - LastDeterminedPosition.TimeStamp;
				if (timediff > 0) {
					// timediff is in milliseconds
					LastDeterminedSpeed = (distance / timediff) * 3600;
				}
			}
			LastDeterminedPosition = position;
			_lastPosition = position;
		}

		/// <summary>
		/// TimeStamp is compared in milliseconds: with seconds = 30 the position must be newer than
		/// Now() minus 30000. Returns false when no position is stored.
		/// </summary>
		public static bool HasPositionNotOlderThanSeconds(int seconds)
		{
			if (LastDeterminedPosition != null && LastDeterminedPosition.TimeStamp > (DateTimeHelper.Now() - (seconds * 1000))) {
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Cancelling the timer keeps a pending timeout from firing after disposal; the loops then
		/// remove every subscriber of the two events before unhooking from the provider and
		/// disposing it.
		/// </summary>
		public void Dispose()
		{
			this.IsRunning = false;

			if (_timeoutTimerToken != null) {
				_timeoutTimerToken.Cancel();
			}

			if (this.OnPositionAquired != null) {
				//This trick is to clear the invocation list as stack so that the set event handler will be removed
				Delegate[] delegates = this.OnPositionAquired.GetInvocationList();
				for (int i = 0; i < delegates.Length; i++) {
					this.OnPositionAquired -= (EventHandler<EvletroPosition>)delegates[i];
				}
			}
			if (this.OnPositionError != null) {
				//This trick is to clear the invocation list as stack so that the set event handler will be removed
				Delegate[] delegates = this.OnPositionError.GetInvocationList();
				for (int i = 0; i < delegates.Length; i++) {
					this.OnPositionError -= (EventHandler<LocationManagerArgs>)delegates[i];
				}
			}

			_provider.OnPositionError -= Provider_OnPositionError;
			_provider.OnPositionAquired -= Provider_OnPositionAquired;
			_provider.Dispose();
		}

		/// <summary>
		/// Starts an asynchronous stop-finder lookup with this instance as listener; the outcome
		/// arrives in OnResponseReceived or OnAborted.
		/// </summary>
		public void ResolvePositionToAddress(EvletroPosition pos)
		{
		    var request = new StopFinderRequest(pos.Longitude, pos.Latitude, EvletroPosition.MapType_WGS84, true, this);
		    request.Start();
		}

        /// <summary>
        /// An aborted lookup reports OdvResolvingError together with the request's HTTP status.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
			if (OnPositionError != null) {
				var args = new LocationManagerArgs(LocationErrorType.OdvResolvingError);
				args.EvletroHttpStatus = request.EvletroHttpStatusCode;
				OnPositionError(this, args);
			}
		}

        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
        }

        public void OnResponseReceived(HttpRequest request)
        {
            // Success needs exactly one match with valid coordinates; zero matches, several
            // matches or a match without valid coordinates all end as OdvResolvingError. The tag
            // is added to the match before the coordinate check.
            if (request is StopFinderRequest) {
				StopFinderRequest sfReq = (StopFinderRequest)request;
				if (sfReq.PossibleMatches != null && sfReq.PossibleMatches.Count == 1) {
					var odv = sfReq.PossibleMatches[0];
					odv.AddTag("TAG_CURRENTPOSITION");
					if (odv.HasValidCoordinates()) {
						if (OnPositionResolved != null) {
							OnPositionResolved(this, odv);
						}
						return;
					}
				}
				// invalid result
				if (OnPositionError != null) {
					var args = new LocationManagerArgs(LocationErrorType.OdvResolvingError);
					args.EvletroHttpStatus = sfReq.EvletroHttpStatusCode;
					OnPositionError(this, args);
				}
			}
        }

		public LocationErrorType CheckLocationServiceStatus()
		{
			return _provider.IsLocationEnabled();
		}

		/// <summary>
		/// Clearing the stored value here is hidden by the getter while a fake location is active.
		/// </summary>
		public static void ResetLastDeterminedPosition()
		{
			EvletroLocationManager.LastDeterminedPosition = null;
		}
	}
}
