/*
 * Requests deletion of a profile with a GET call and raises its own finished and failed events,
 * which the manager turns into callbacks. The channel comes from the caller rather than from
 * configuration. Any response body counts as success; only the error path reports
 * CannotDeleteProfile.
 */
using System;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Util;
using System.IO;

namespace Evletro.Companion.CloudMessaging.Http
{
	public class DeleteProfileRequest : HttpGetRequest 
	{
		public event EventHandler OnRequestFinished;
		public event EventHandler<ServiceErrorArgs> OnRequestFailed;

		public bool DeletedProfile;

		string _notificationProfileID;

		string _channel;

		public DeleteProfileRequest(string profileID, string channel)
		{
			this._notificationProfileID = profileID;
			this._channel = channel;
		}

		protected override string GenerateUrl()
		{
			string url = CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl;
			// Always needs to end with /
			if (!url.EndsWith("/"))
			{
				url += "/";
			}

			if (CompanionAppConfig.Instance.Companion_Notification_Profile_InternalVersion == 2)
			{
				url = url + "Service/" + this._channel + "/Delete/" + this._notificationProfileID;
			}
			else
			{
				// Version 1 passes the id as a query parameter, so the "?" check below adds
				// nothing and only "&" is appended: "B/Notification/C/Delete?id=P&" plus the
				// session string. Version 2 yields "B/Service/C/Delete/P?&" plus it.
				url = url + "Notification/" + this._channel + "/Delete?id=" + this._notificationProfileID;
			}

			if (!url.Contains("?"))
			{
				url += "?";
			}
			if (!url.EndsWith("&"))
			{
				url += "&";
			}
			url += GlobalDataManager.Instance.SessionAppIdAndCounter;

			return url;
		}

		public void Start()
		{
			// Abort if it's still active
			if (this.IsActive)
			{
				Abort();
			}

			this.IsNoCache = true;
			this.Request();
		}


		protected override void HandleResponse()
		{
			var reader = new StreamReader(InputStream);
			var result = reader.ReadToEnd();
			EvletroLogger.i("DeleteProfileRequest Response:" + result);

			reader.Dispose();

			// Set without looking at the body, which is only logged.
			DeletedProfile = true;
			RequestFinished();
		}

        protected override void HandleError()
        {
            base.HandleError();
            // The base handler runs first, then subscribers receive CannotDeleteProfile.
            this.RequestFailed(ServiceErrors.CannotDeleteProfile);
        }

		protected void RequestFinished()
		{
			if (OnRequestFinished != null)
			{
				OnRequestFinished(this, new EventArgs());
			}
		}

		protected void RequestFailed(ServiceErrors error)
		{
			if (OnRequestFailed != null)
			{
				OnRequestFailed(this, new ServiceErrorArgs(error));
			}
		}
	}
}
