/*
 * Wraps each notification-profile operation in a request object and turns that request's finished
 * and failed events into the caller's success and failure callbacks. Every public method follows
 * the same order: build the request, attach two anonymous handlers, store it in _currentRequest,
 * then call Start, so events raised once Start runs already reach the handlers. Success handlers
 * read the profile back from the request. For line operations they apply the local change (enable,
 * add or remove a subscription) only after the server has answered. The only shared state is
 * _currentRequest, which each call overwrites, so AbortCurrentRequest reaches only the most
 * recently started request.
 */
using System;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Http;
using System.Xml.Serialization;
using Evletro.Companion.CloudMessaging.Model;
using Com.Evletro.Companion.Util;
using Evletro.Companion.CloudMessaging.Http;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace Evletro.Companion.CloudMessaging
{
	/// <summary>
	/// Uses the Http.Requests to be able to send stuff to the CompanionNotification service
	/// </summary>
	public class CompanionNotificationServiceManager
	{
		/// <summary>
		/// Holds only the request started last. Every method below replaces it, and a request it
		/// replaces keeps running, out of reach of AbortCurrentRequest.
		/// </summary>
		private HttpRequest _currentRequest;

		public CompanionNotificationServiceManager()
		{
		}

        /// <summary>
        /// Reports the profile returned by the server through onSuccess. The failure callback gets
        /// no error code, unlike AddFiltersToLine or ChangeNotificationStatus.
        /// </summary>
        public void CheckIfProfileExists(CompanionNotificationProfile profile, Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {

            EventHandler requestFinished = delegate (Object sender, EventArgs e)
            {
                // The sender is the request that raised the event, so the cast matches the type
                // built below; attaching this handler to another request type would throw
                // InvalidCastException.
                var request = (ProfileQueryRequest)sender;
                onSuccess(request.NotificationProfileFromServer);
            };

            EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
            {
                onFailure();
            };

            var queryRequest = new ProfileQueryRequest(profile);
            queryRequest.OnRequestFinished += requestFinished;
            queryRequest.OnRequestFailed += requestFailed;
            _currentRequest = queryRequest;

            queryRequest.Start();

        }

        /// <summary>
        /// Passes on the profile held by the request after it finishes; nothing is changed locally
        /// here.
        /// </summary>
        public void RegisterUser(CompanionNotificationProfile profile, Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {

            EventHandler requestFinished = delegate (Object sender, EventArgs e)
            {
                var request = (RegisterUserRequest)sender;
                onSuccess(request.NotificationProfile);
            };

            EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
            {
                onFailure();
            };

            var registerUserRequest = new RegisterUserRequest(profile);
            registerUserRequest.OnRequestFinished += requestFinished;
            registerUserRequest.OnRequestFailed += requestFailed;
            _currentRequest = registerUserRequest;



            registerUserRequest.Start();
        }

        /// <summary>
        /// Sends the line's complete set of time filters, including lineSub's when excludeNewLine
        /// is false, and on success marks lineSub enabled and appends it to the profile. The
        /// request keeps the very profile and subscription objects passed in, so these changes land
        /// on the caller's objects.
        /// </summary>
        public void AddFiltersToLine(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, bool excludeNewLine, Action<CompanionNotificationProfile> onSuccess, Action<ServiceErrors> onFailure)
        {

            EventHandler requestFinished = delegate (Object sender, EventArgs e)
            {
				var request = (AddFiltersToSubscriptionRequest)sender;
				request.LineSubscription.IsLineEnabled = true;
				request.NotificationProfile.AddSubscriptionLine(request.LineSubscription);
				onSuccess(request.NotificationProfile);
            };

			EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
			{
				onFailure(e.Error);
			};

            var addFilterRequest = new AddFiltersToSubscriptionRequest(profile, lineSub, excludeNewLine);
            addFilterRequest.OnRequestFinished += requestFinished;
            addFilterRequest.OnRequestFailed += requestFailed;
            _currentRequest = addFilterRequest;



            addFilterRequest.Start();
        }

        /// <summary>
        /// Reuses AddFiltersToSubscriptionRequest; with excludeNewLine set to true the posted
        /// filter set leaves lineSub out, so the server is sent only the line's other time filters.
        /// On success lineSub is marked disabled and removed from the profile.
        /// </summary>
        public void RemoveFilterFromSubscription(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, bool excludeNewLine, Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {

            EventHandler requestFinished = delegate (Object sender, EventArgs e)
            {
				var request = (AddFiltersToSubscriptionRequest)sender;
				request.LineSubscription.IsLineEnabled = false;
				// List removal matches through NotificationLineSubscription.Equals, so the first
				// entry with the same LineId and an equal TimeFilter is removed, even if it is a
				// different object than lineSub.
				request.NotificationProfile.RemoveSubscriptionLine(request.LineSubscription);
				onSuccess(request.NotificationProfile);
            };

            EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
            {
                onFailure();
            };

            var addFilterRequest = new AddFiltersToSubscriptionRequest(profile, lineSub, excludeNewLine);
            addFilterRequest.OnRequestFinished += requestFinished;
            addFilterRequest.OnRequestFailed += requestFailed;
            _currentRequest = addFilterRequest;



            addFilterRequest.Start();
        }

        /// <summary>
        /// Adds lineSub to the profile only after the server accepts the subscription, so a failed
        /// call leaves the local profile as it was.
        /// </summary>
        public void SubscribeToALine(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {

            EventHandler requestFinished = delegate (Object sender, EventArgs e)
            {
                var request = (SubscribeLineRequest)sender;
                request.LineSubscription.IsLineEnabled = true;
                request.NotificationProfile.AddSubscriptionLine(request.LineSubscription);
				onSuccess(request.NotificationProfile);
            };

            EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
            {
                onFailure();
            };

            var subscribeRequest = new SubscribeLineRequest(profile, lineSub);
            subscribeRequest.OnRequestFinished += requestFinished;
            subscribeRequest.OnRequestFailed += requestFailed;
            _currentRequest = subscribeRequest;



            subscribeRequest.Start();
        }

        public void EnableSubscriptionLine(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {
            EventHandler requestFinished = delegate (Object sender, EventArgs e)
            {
                var request = (SubscribeLineRequest)sender;
                //change state for all line-subscriptions with the same line-id
                foreach (var lSub in request.NotificationProfile.SubscriptionLines)
                {
                    // Matches on LineId alone, unlike Equals, which also compares TimeFilter; two
                    // entries for the same line with different time ranges, say 600 to 900 and
                    // 1700 to 1900, both become enabled.
                    if (lSub.LineId.Equals(lineSub.LineId))
                    {
                        lSub.IsLineEnabled = true;
                    }
                }
                
                //subscribtion is already in the profile...
                onSuccess(request.NotificationProfile);
            };

            EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
            {
                onFailure();
            };

            var subscribeRequest = new SubscribeLineRequest(profile, lineSub);
            subscribeRequest.OnRequestFinished += requestFinished;
            subscribeRequest.OnRequestFailed += requestFailed;
            _currentRequest = subscribeRequest;

            subscribeRequest.Start();
        }

        /// <summary>
        /// The request itself sets IsPushNotificationActive when the server answers "true", so this
        /// handler only hands the profile on; any other answer reaches onFailure as
        /// CannotEnableNotification or CannotDisableNotification.
        /// </summary>
        public void ChangeNotificationStatus(CompanionNotificationProfile profile, bool enableNotification, Action<CompanionNotificationProfile> onSuccess, Action<ServiceErrors> onFailure)
        {

            EventHandler requestFinished = delegate (Object sender, EventArgs e)
            {
                var request = (ChangeNotificationStatusRequest)sender;
                onSuccess(request.NotificationProfile);
            };

            EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
            {
                onFailure(e.Error);
            };

            var changeStatusRequest = new ChangeNotificationStatusRequest(profile, enableNotification);
            changeStatusRequest.OnRequestFinished += requestFinished;
            changeStatusRequest.OnRequestFailed += requestFailed;
            _currentRequest = changeStatusRequest;



            changeStatusRequest.Start();
        }

        /// <summary>
        /// For the legacy profile, we don't have a good way of exactly knowing if it already exists.
        /// In that case, we cannot turn it off by using RegisterUser. So we use a SendRequest we normally use to change the status of the notification.
        /// Which also does not work if the notification does not exist.
        /// </summary>
        public void DisableLegacyNotification(string profileID, Action onSuccess, Action<ServiceErrors> onFailure)
        {
			EventHandler requestFinished = delegate (Object sender, EventArgs e)
			{
				onSuccess();
			};

			EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
			{
                onFailure(e.Error);
			};

			// Needs only the profile id; the request posts to the legacy channel from
			// configuration instead of the regular one.
			var disableLegacyNotificationRequest = new DisableLegacyNotificationRequest(profileID);
			disableLegacyNotificationRequest.OnRequestFinished += requestFinished;
			disableLegacyNotificationRequest.OnRequestFailed += requestFailed;
			_currentRequest = disableLegacyNotificationRequest;

			disableLegacyNotificationRequest.Start();         
        }

        /// <summary>
        /// On success removes the first profile entry equal to lineSub, meaning same LineId and
        /// equal TimeFilter.
        /// </summary>
        public void RemoveLineSubscription(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {

            EventHandler requestFinished = delegate (Object sender, EventArgs e)
            {
                var request = (RemoveLineSubscriptionRequest)sender;
                request.NotificationProfile.RemoveSubscriptionLine(request.LineSubscription);
				onSuccess(request.NotificationProfile);
            };

            EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
            {
                onFailure();
            };

            var removeRequest = new RemoveLineSubscriptionRequest(profile, lineSub);
            removeRequest.OnRequestFinished += requestFinished;
            removeRequest.OnRequestFailed += requestFailed;
            _currentRequest = removeRequest;



            removeRequest.Start();
        }

        /// <summary>
        /// Sends the same request as RemoveLineSubscription but leaves the local profile untouched
        /// on success: the entry stays in SubscriptionLines and its IsLineEnabled is not changed
        /// here.
        /// </summary>
        public void DisableLineSubscription(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {

            EventHandler requestFinished = delegate (Object sender, EventArgs e)
            {
                var request = (RemoveLineSubscriptionRequest)sender;
                onSuccess(request.NotificationProfile);
            };

            EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
            {
                onFailure();
            };

            var disableRequest = new RemoveLineSubscriptionRequest(profile, lineSub);
            disableRequest.OnRequestFinished += requestFinished;
            disableRequest.OnRequestFailed += requestFailed;
            _currentRequest = disableRequest;

            disableRequest.Start();
        }

        /// <summary>
        /// Hands updatedDeviceToken to the request and reports the request's profile; failures
        /// carry the service error code.
        /// </summary>
        public void UpdateTokenOnServer(CompanionNotificationProfile profile, string updatedDeviceToken, Action<CompanionNotificationProfile> onSuccess, Action<ServiceErrors> onFailure)
        {

			EventHandler requestFinished = delegate (Object sender, EventArgs e)
			{
				var request = (UpdateTokenRequest)sender;
				onSuccess(request.NotificationProfile);
			};

			EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
			{
				onFailure(e.Error);
			};

	        var updateTokenRequest = new UpdateTokenRequest(profile, updatedDeviceToken);
	        updateTokenRequest.OnRequestFinished += requestFinished;
	        updateTokenRequest.OnRequestFailed += requestFailed;
	        _currentRequest = updateTokenRequest;

	        updateTokenRequest.Start();
		}

		/// <summary>
		/// Takes the channel explicitly, and DeleteProfileRequest places it in its URL; success
		/// reports no profile, only that the call finished.
		/// </summary>
		public void DeleteProfile(string profileID, string channel, Action onSuccess, Action<ServiceErrors> onFailure)
		{

			EventHandler requestFinished = delegate (Object sender, EventArgs e)
			{
                onSuccess();
			};

            EventHandler<ServiceErrorArgs> requestFailed = delegate (Object sender, ServiceErrorArgs e)
            {
                onFailure(e.Error);
            };

			var deleteProfileRequest = new DeleteProfileRequest(profileID, channel);
			deleteProfileRequest.OnRequestFinished += requestFinished;
			deleteProfileRequest.OnRequestFailed += requestFailed;
			_currentRequest = deleteProfileRequest;

			deleteProfileRequest.Start();
		}

        /// <summary>
        /// here you can if needed the currnet http request. if we have a return function that might not get called (e.g. view gets removed from stack) then get the 
        /// request when actually using the request and clear the reference here again. if you forget, the return function will get executed even it shouldnt.
        /// </summary>
        public void AbortCurrentRequest()
        {
            // Nothing happens until a request has been started. The field is not cleared here, so
            // it keeps referring to the last request after the abort.
            if (_currentRequest != null)
            {
                _currentRequest.Abort();
            }
        }

    }
}
