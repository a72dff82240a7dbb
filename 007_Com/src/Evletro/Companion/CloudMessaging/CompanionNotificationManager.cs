/*
 * Keeps the app's push-notification profile on the device and in step with a notification server.
 * A single instance, created on first use, holds the profile in memory and loads it from a JSON
 * app setting. It forwards each registration, subscription, token and status change to the service
 * manager taken from CompanionAppConfig. Every success callback that returns a profile goes
 * through SaveProfile, which replaces the in-memory copy and writes it back as JSON. Subscribing
 * first registers the device when the profile has no ProfileId. ConfigureNewNotificationProfile
 * rebuilds a fresh profile and replays the old subscriptions one at a time through chained
 * callbacks.
 */
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Util;
using Evletro.Companion.CloudMessaging.Http;
using Evletro.Companion.CloudMessaging.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Evletro.Companion.CloudMessaging
{
    public class CompanionNotificationManager
    {
        /// <summary>
        /// App-setting key under which the latest push token is stored; UpdateToken compares the
        /// stored value against a refreshed one to decide whether the server needs the new token.
        /// </summary>
        public const string FIREBASE_CLOUD_MESSAGING_TOKEN = "FIREBASE_CLOUD_MESSAGING_TOKEN";
        /// <summary>
        /// App-setting key holding the JSON form of the notification profile, written by
        /// SaveProfile and read by DeserializeNotificationProfile.
        /// </summary>
        public const string APP_SETTINGS_NOTIFICATION_PROFILE = "APP_SETTINGS_NOTIFICATION_PROFILE";

        private CompanionNotificationServiceManager _serviceManager;
        /// <summary>
        /// In-memory profile, null until loaded. Most public methods dereference it without
        /// reloading, so it must already have been loaded by the constructor or by
        /// CheckIfProfileExists, RegisterToPushServer or UpdateToken.
        /// </summary>
        private CompanionNotificationProfile _profile;

        private static CompanionNotificationManager _instance;

        private CompanionNotificationManager()
        {
            _serviceManager = CompanionAppConfig.Instance.CompanionNotificationServiceManager;

            // The profile is only loaded when ProfileManager is ready; otherwise _profile stays
            // null until one of the methods that reload it runs.
            if (ProfileManager.IsInitialized)
            {
                DeserializeNotificationProfile();
            }
        }

        public static CompanionNotificationManager Instance
        {
            get
            {
                // Created on the first access and reused on every later one.
                if (_instance == null)
                {
                    _instance = new CompanionNotificationManager();
                }

                return _instance;
            }
        }

        public CompanionNotificationProfile GetNotificationProfile()
        {
           return _profile;           
        }

        public void AbortCurrentRequest()
        {
            _serviceManager.AbortCurrentRequest();
        }

        public void CheckIfProfileExists(Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {
            if (_profile == null)
            {
                DeserializeNotificationProfile();
            }

            // Sends the local profile for the check; the profile handed to onSuccess comes from
            // the server and is not saved here.
            _serviceManager.CheckIfProfileExists(_profile, (notificationProfileFromServer) =>
            {
                onSuccess(notificationProfileFromServer);
            }, onFailure);
        }

        //------------------------------------------------------------------
        // Register to Push Notification
        //------------------------------------------------------------------
        // if null, then not going to subscribe to line
        // if not null, the registration will be done then the line will be subscribed.
        public void RegisterToPushServer(NotificationLineSubscription lineSub, Action onSuccess, Action<ServiceErrors> onFailure)
        {
            if (_profile == null)
            {
                // Loading here means a missing or empty setting yields a blank profile rather than
                // null before the request is built.
                DeserializeNotificationProfile();
            }

            _serviceManager.RegisterUser(_profile, (notificationProfile) =>
            {
                // Saving before subscribing lets the SubscribeToLine call below see the server's
                // profile, so with a ProfileId set it adds the subscription instead of registering
                // again.
                SaveProfile(notificationProfile);

                if (lineSub != null)
                {
                    SubscribeToLine(lineSub, onSuccess, onFailure);
                }
                else
                {
                    onSuccess();
                }

            }, () =>
            {
                // Every registration failure is reported as ServerProblem, since the service
                // manager's failure callback carries no error.
                onFailure(ServiceErrors.ServerProblem);
            });
        }

        public void UpdateToken(string refreshedToken)
        {
            // The old token is read before being overwritten so the two can be compared below.
            string storedToken = (string)ProfileManager.Instance.GetAppSetting(FIREBASE_CLOUD_MESSAGING_TOKEN, null);
            ProfileManager.Instance.AddAppSetting(FIREBASE_CLOUD_MESSAGING_TOKEN, refreshedToken);

            // The new token is written into the profile and saved on every call, even when the
            // server is not contacted.
            UpdateTokenInProfile(refreshedToken);

            try
            {
                // The server is only told when a different token was stored before. For example,
                // stored "a" and refreshed "b" sends an update, while a first token (nothing
                // stored) or an unchanged one does not, leaving registration to carry it.
                if (!string.IsNullOrEmpty(storedToken)
                    && !storedToken.Equals(refreshedToken))
                {
                    EvletroLogger.i("Update Push Token startet");

                    UpdateTokenOnServer(_profile, refreshedToken, () =>
                    {
                        EvletroLogger.i("Update Push Token successfull ");
                    }, (error) =>
                    {
                        EvletroLogger.e("Error in Update Push Token: " + error);
                    });
                }
            }
            catch (ArgumentNullException e)
            {
                EvletroLogger.e("Error in Update Push Token: " + e);
            }
        }

        private void UpdateTokenInProfile(string refreshedToken)
        {
            if (_profile == null)
            {
                DeserializeNotificationProfile();
            }

            // Persisting right away keeps the stored JSON in step with the new token.
            _profile.DeviceToken = refreshedToken;

            SaveProfile(_profile);
        }

        //------------------------------------------------------------------
        // Line Subscription
        //------------------------------------------------------------------
        public void SubscribeToLine(NotificationLineSubscription lineSub, Action onSuccess, Action<ServiceErrors> onFailure)
        {
            // if not registered
            if (string.IsNullOrEmpty(_profile.ProfileId))
            {
                // Without a ProfileId the device must register first, which needs a device token.
                // RegisterToPushServer registers and then calls back into SubscribeToLine to add
                // lineSub.
                if (string.IsNullOrEmpty(_profile.DeviceToken))
                {
                    onFailure(ServiceErrors.NoDeviceToken);
                }
                else
                {
                    RegisterToPushServer(lineSub, onSuccess, onFailure);
                }
            }
            else
            {
                // Already registered, so the line is added directly.
                AddNotificationLineSubscription(lineSub, onSuccess, onFailure);
            }
        }

        public void RemoveSubscription(NotificationLineSubscription lineSub, Action onSuccess, Action onFailure)
        {
            // When the line appears more than once (one entry per time filter), only this filter
            // is removed. For example, two entries with the same name give a count of 2 and take
            // the filter path, while a single entry removes the whole line subscription.
            if (CheckIfShouldRemoveFilter(lineSub))
            {
                RemoveFilterFromSubscription(lineSub, onSuccess, onFailure);
            }
            else
            {
                _serviceManager.RemoveLineSubscription(_profile, lineSub, (notificationProfile) =>
                {
                    SaveProfile(notificationProfile);
                    onSuccess();

                }, () =>
                {
                    onFailure();
                });
            }
        }

        //------------------------------------------------------------------
        // Schedule Line Subscription Status
        //------------------------------------------------------------------
        public void EnableSubscription(NotificationLineSubscription lineSub, Action onSuccess, Action onFailure)
        {
            // Enable, disable and status changes send the current _profile and replace it with the
            // server's answer on success.
            _serviceManager.EnableSubscriptionLine(_profile, lineSub, (notificationProfile) =>
            {
                SaveProfile(notificationProfile);
                onSuccess();

            }, () =>
            {
                onFailure();
            });
        }

        public void DisableSubscription(NotificationLineSubscription lineSub, Action onSuccess, Action onFailure)
        {
            _serviceManager.DisableLineSubscription(_profile, lineSub, (notificationProfile) =>
            {
                SaveProfile(notificationProfile);
                onSuccess();

            }, () =>
            {
                onFailure();
            });
        }

        public void ChangePushNotificationStatus(bool isEnabled, Action onSuccess, Action<ServiceErrors> onFailure)
        {
            _serviceManager.ChangeNotificationStatus(_profile, isEnabled, (notificationProfile) =>
            {
                SaveProfile(notificationProfile);
                onSuccess();
            }, (error) =>
            {
                onFailure(error);
            });
        }

        public void DisableLegacyNotification(string profileID, Action onSuccess, Action<ServiceErrors> onFailure)
        {
            // Works only with the given ID and neither reads nor changes the stored profile.
            _serviceManager.DisableLegacyNotification(profileID, () =>
            {
                onSuccess();
            }, (error) =>
            {
                onFailure(error);
            });
        }

        //------------------------------------------------------------------
        // Update DeviceToken
        //------------------------------------------------------------------
        public void UpdateTokenOnServer(CompanionNotificationProfile profile, string updatedDeviceToken, Action onSuccess, Action<ServiceErrors> onFailure)
        {
            // The request is built from the held _profile; on success the returned profile
            // replaces and persists the local one.
            _serviceManager.UpdateTokenOnServer(_profile, updatedDeviceToken, (notificationProfile) =>
            {
                SaveProfile(notificationProfile);
                onSuccess();
            }, (error) =>
            {
                onFailure(error);
            });
        }

        //------------------------------------------------------------------
        // Delete Profile
        //------------------------------------------------------------------
        public void DeleteProfile(string profileID, string channel, Action onSuccess, Action<ServiceErrors> onFailure)
        {      
            // Like DisableLegacyNotification, deletion leaves the locally stored profile
            // unchanged.
            _serviceManager.DeleteProfile(profileID, channel, () =>
            {
                onSuccess();
            }, (error) =>
            {
                onFailure(error);
            });
        }

        //------------------------------------------------------------------
        // Private methods
        //------------------------------------------------------------------
        private void AddNotificationLineSubscription(NotificationLineSubscription lineSub, Action onSuccess, Action<ServiceErrors> onFailure)
        {
            // Order matters: an exact duplicate (same line name and time filter) fails first. A
            // known line name then only gets the new filter added, and only an unknown line
            // becomes a new subscription.
            bool previousLineSubscription = CheckPreviousLineSubscription(lineSub);

            if (CheckLineDuplication(lineSub))
            {
                onFailure(ServiceErrors.NotificationFilterDuplicate);
                return;
            }

            if (previousLineSubscription)
            {
                AddFiltersToLine(lineSub, onSuccess, onFailure);
                return;
            }

            _serviceManager.SubscribeToALine(_profile, lineSub, (notificationProfile) =>
            {
                SaveProfile(notificationProfile);
                onSuccess();

            }, () =>
            {
                onFailure(ServiceErrors.ServerProblem);
            });
        }

        private bool CheckLineDuplication(NotificationLineSubscription lineSub)
        {
            foreach (var subscriptionLine in GetSubscriptionLines())
            {
                // A match needs both LineName and TimeFilter to be equal, so the same line with
                // another time filter is not a duplicate.
                if (subscriptionLine.LineName.Equals(lineSub.LineName) 
                    && subscriptionLine.TimeFilter.Equals(lineSub.TimeFilter))
                {
                    return true;
                }
            }

            return false;
        }

        private void RemoveFilterFromSubscription(NotificationLineSubscription lineSub, Action onSuccess, Action onFailure)
        {
            _serviceManager.RemoveFilterFromSubscription(_profile, lineSub, true, (notificationProfile) =>
            {
                SaveProfile(notificationProfile);
                onSuccess();

            }, () =>
            {
                onFailure();
            });
        }

        private void AddFiltersToLine(NotificationLineSubscription lineSub, Action onSuccess, Action<ServiceErrors> onFailure)
        {
            _serviceManager.AddFiltersToLine(_profile, lineSub, false, (notificationProfile) =>
            {
                SaveProfile(notificationProfile);
                onSuccess();

            }, (error) =>
            {
                onFailure(error);
            });
        }

        public void SaveProfile(CompanionNotificationProfile profile)
        {
            // Replaces the in-memory profile and persists it, so the two match after every save.
            _profile = profile;

            var notificationProfileString = JsonConvert.SerializeObject(profile);
            ProfileManager.Instance.AddAppSetting(APP_SETTINGS_NOTIFICATION_PROFILE, notificationProfileString);
        }

        private void DeserializeNotificationProfile()
        {
            var profileJSON = (string)ProfileManager.Instance.GetAppSetting(APP_SETTINGS_NOTIFICATION_PROFILE, null);

            // No stored JSON gives a blank profile, so this never leaves _profile null on that
            // path.
            if (string.IsNullOrEmpty(profileJSON))
            {
                _profile = new CompanionNotificationProfile();
            }
            else
            {
                _profile = JsonConvert.DeserializeObject<CompanionNotificationProfile>(profileJSON);
            }
        }

        private bool CheckIfShouldRemoveFilter(NotificationLineSubscription lineSub)
        {
            var countFilters = 0;

            // Counts entries sharing the LineName; more than one means the line carries several
            // filters.
            foreach (var subscriptionLine in GetSubscriptionLines())
            {
                if (subscriptionLine.LineName.Equals(lineSub.LineName))
                {
                    countFilters++;
                }
            }

            if (countFilters > 1)
            {
                return true;
            }

            return false;
        }

        private bool CheckPreviousLineSubscription(NotificationLineSubscription lineSub)
        {
            foreach (var subscriptionLine in GetSubscriptionLines())
            {
                if (subscriptionLine.LineName.Equals(lineSub.LineName))
                {
                    return true;
                }
            }

            return false;
        }

        public List<NotificationLineSubscription> GetSubscriptionLines()
        {
            // Returns the profile's own list, so changes made through it change the held profile.
            return _profile.SubscriptionLines;
        }

        public bool IsPushNotificationEnabled()
        {
            return _profile.IsPushNotificationActive;
        }

        public void ConfigureNewNotificationProfile()
        {
            // The current in-memory profile is taken as the old one; with none held, nothing is
            // rebuilt.
            var notificationProfileFromServer = GetNotificationProfile();

            if (notificationProfileFromServer == null)
            {
                return;
            }

            // Only the device token is copied across. Other fields such as ProfileId are not, and
            // the subscriptions and push status are restored below from the old profile.
            _profile = new CompanionNotificationProfile();
            _profile.DeviceToken = notificationProfileFromServer.DeviceToken;

            SaveProfile(_profile);

            // With no old subscriptions the replay is skipped, and with it the push-status step at
            // its end.
            if (notificationProfileFromServer.SubscriptionLines != null
                && notificationProfileFromServer.SubscriptionLines.Count > 0)
            {
                HandleSubscribeToLine(notificationProfileFromServer.SubscriptionLines, new NewNotificationProfileValidation(), notificationProfileFromServer);
            }            
        }
        
        private void HandleSubscribeToLine(List<NotificationLineSubscription> subscriptionLines, NewNotificationProfileValidation profileValidation, CompanionNotificationProfile oldProfile)
        {
            // A null list stops the chain without running the final step.
            if (subscriptionLines == null)
            {
                return;
            }

            // An empty list means every entry has been tried, so the chain finishes using the old
            // profile's push status.
            if (subscriptionLines.Count == 0)
            {
                HandleFinishedAddingSubscriptions(profileValidation, oldProfile.IsPushNotificationActive);
                return;
            }

            // Each call takes and removes the first entry of the old profile's own list, consuming
            // it, and the callbacks recurse until the list is empty.
            var subscription = subscriptionLines[0];
            subscriptionLines.RemoveAt(0);

            // Captured before the call because the old line's enabled state decides whether it
            // must be disabled again after subscribing.
            var isLineEnabled = subscription.IsLineEnabled;

            Action onSuccess = () =>
            {
                if (!isLineEnabled)
                {
                    // A line that was disabled in the old profile is subscribed and then disabled,
                    // to match its old state.
                    Action onDisableSuccess = () =>
                    {
                        HandleSubscribeToLine(subscriptionLines, profileValidation, oldProfile);
                    };

                    Action onDisableFailure = () =>
                    {
                        // profileValidation is a struct, so each recursive call gets a copy;
                        // counts carry forward because the increment happens before the value is
                        // passed on.
                        profileValidation.FailedToDisable++;
                        HandleSubscribeToLine(subscriptionLines, profileValidation, oldProfile);
                    };

                    Instance.DisableSubscription(subscription, onDisableSuccess, onDisableFailure);
                }
                else
                {
                    HandleSubscribeToLine(subscriptionLines, profileValidation, oldProfile);
                }
            };

            Action<ServiceErrors> OnFailure = (error) =>
            {
                // A failed subscription is counted and the chain moves on to the next entry rather
                // than stopping.
                profileValidation.FailedToSubscribe++;
                HandleSubscribeToLine(subscriptionLines, profileValidation, oldProfile);
            };

            Instance.SubscribeToLine(subscription, onSuccess, OnFailure);
        }

        private void HandleFinishedAddingSubscriptions(NewNotificationProfileValidation profileValidation, bool isPushNotificationActive)
        {
            // If push was off in the old profile, the status is switched off on the server. In
            // this branch only that call's failure shows the alert, and the failure counts are not
            // reported.
            if (!isPushNotificationActive)
            {
                Action onSuccess = () =>
                {                    
                };

                Action<ServiceErrors> onFailure = (error) =>
                {
                    // The alert is posted to the main thread before MainPage is used.
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Notification_FailedToSync"), I18n.Get("Confirm"));
                    });                    
                };

                Instance.ChangePushNotificationStatus(isPushNotificationActive, onSuccess, onFailure);
            }
            else
            {
                // With push on, any failed subscribe or disable during the replay shows one alert.
                if (profileValidation.FailedToSubscribe > 0
                   || profileValidation.FailedToDisable > 0)
                {
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Notification_FailedToSync"), I18n.Get("Confirm"));
                    });
                }
            }
        }
    }

    /// <summary>
    /// Failure counters carried through the profile replay in ConfigureNewNotificationProfile.
    /// </summary>
    struct NewNotificationProfileValidation
    {
        public int FailedToSubscribe { get; set; }
        public int FailedToDisable { get; set; }
    }
}
