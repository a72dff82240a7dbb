using System;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Booking {
	/// <summary>
	/// url and behaviour configuration iPal booking servers 
	/// </summary>
	public class BookingConfig {

		private string _bookingBaseUrl;
		private string _bookingAccountAdministrationUrl;
		private string _booking_Profile_BaseUrl;

		/// <summary>
		/// Both switches default to false, so booking and personalisation stay off until set.
		/// </summary>
		public bool Booking_EnableOnlineBooking; 
		public bool Booking_EnablePersonalisation;

		/// <summary>
		/// Failover getter. Returns a test reference instead of '_bookingBaseUrl' if the 
		/// 'Keys.Debug_BookingOnDemandUseRemoteTestUrls' Global Key is set.
		/// </summary>
		public string BookingBaseUrl {
			get {
				// The debug key must be present and its value must be true to select the remote
				// test URLs.
				if (GlobalDataManager.Instance.HasGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)
					&& Convert.ToBoolean(GlobalDataManager.Instance.GetGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls))) {
					// Throws InvalidCastException if the remote value is not a string; the
					// configured field is the fallback.
					return (string) GlobalDataManager.Instance.GetGlobalValue(
						Keys.RemoteConfig.BookingBaseUrl,
						_bookingBaseUrl
					);
				}
				return _bookingBaseUrl;
			}
			set {
				// While the debug key is set, the getter can return a different address from the
				// one stored here.
				_bookingBaseUrl = value;
			}
		}

		/// <summary>
		/// Failover getter. Returns a test reference instead of '_bookingAccountAdministrationUrl' 
		/// if the 'Keys.Debug_BookingOnDemandUseRemoteTestUrls' Global Key is set.
		/// </summary>
		public string BookingAccountAdministrationUrl {
			get {
				// Same debug-key rule as BookingBaseUrl.
				if (GlobalDataManager.Instance.HasGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)
					&& Convert.ToBoolean(GlobalDataManager.Instance.GetGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls))) {
					return (string) GlobalDataManager.Instance.GetGlobalValue(
						Keys.RemoteConfig.BookingAccountAdministrationUrl, 
						_bookingAccountAdministrationUrl
					);
				}
				return _bookingAccountAdministrationUrl;
			}
			set {
				_bookingAccountAdministrationUrl = value;
			}
		}

		public BookingLoginConfig LoginConfig { get; set; }

		/// <summary>
		/// Failover getter. Returns a test reference instead of '_booking_Profile_BaseUrl' 
		/// if the 'Keys.Debug_BookingOnDemandUseRemoteTestUrls' Global Key is set.
		/// </summary>
		public string Booking_Profile_BaseUrl {
			get {
				if (GlobalDataManager.Instance.HasGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls)
					&& Convert.ToBoolean(GlobalDataManager.Instance.GetGlobalValue(Keys.Debug_BookingOnDemandUseRemoteTestUrls))) {
					return (string) GlobalDataManager.Instance.GetGlobalValue(
						Keys.RemoteConfig.BookingProfileBaseUrl, 
						_booking_Profile_BaseUrl
					);
				}
				return _booking_Profile_BaseUrl;
			}
			set {
				_booking_Profile_BaseUrl = value;
			}
		}

		public String Booking_Profile_PersonalData_Resource = "Identity/OData/Profile";
	}
}
