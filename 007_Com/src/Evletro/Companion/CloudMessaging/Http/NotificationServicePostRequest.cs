/*
 * Base for notification-service POST calls: subclasses supply the URL and body, and report the
 * outcome through OnRequestFinished or OnRequestFailed, which are raised via RequestFinished and
 * RequestFailed. Start aborts an active request, sets IsNoCache and issues a new one. Any
 * HandleError ends as a ServerProblem failure.
 */
using Com.Evletro.Common.Http;
using System;

namespace Evletro.Companion.CloudMessaging.Http
{
	public abstract class NotificationServicePostRequest : HttpPostRequest
	{

		public event EventHandler OnRequestFinished;
		public event EventHandler<ServiceErrorArgs> OnRequestFailed;

		public NotificationServicePostRequest()
		{
			// Every subclass inherits a MaxRetries of 1.
			MaxRetries = 1;
		}

		protected void RequestFinished()
		{
			OnRequestFinished?.Invoke(this, new EventArgs());
		}

		protected void RequestFailed(ServiceErrors error)
		{
			OnRequestFailed?.Invoke(this, new ServiceErrorArgs(error));
		}

		protected override void HandleError()
		{
			base.HandleError();

			RequestFailed(ServiceErrors.ServerProblem);
		}

		public virtual void Start()
		{
			if(IsActive)
			{
				Abort();
			}

			IsNoCache = true;

			Request();
		}
	}

	public class ServiceErrorArgs : EventArgs
	{
		public ServiceErrors Error { get; }

		public ServiceErrorArgs(ServiceErrors error)
		{
			Error = error;
		}
	}
}
