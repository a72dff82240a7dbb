/*
 * Shows the user's push-notification line subscriptions as a sorted list of view models and
 * handles the commands those rows send back. UpdateNotifications rebuilds the list on the main
 * thread from the notification profile held by CompanionNotificationManager. Each change to the
 * current collection is forwarded to the page listener as UPDATEHISTORY. Deleting a row and
 * toggling all notifications go through the manager with success and error callbacks, and failures
 * are reported to the page as snackbar commands.
 */
using System;
using System.Collections.Generic;
using Evletro.Companion.CloudMessaging.Http;
using Evletro.Companion.CloudMessaging.Model;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Views;
using Evletro.Companion.CloudMessaging;
using Com.Evletro.Common.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using Evletro.Companion.ViewModels.Notification;
using System.Collections.Specialized;

namespace Com.Evletro.Companion.Controller.Page
{
    public class NotificationPageController : PageController, ViewModelListener
    {
        /// <summary>
        /// A new instance replaces this one on each UpdateNotifications call, so anything still
        /// holding the previous reference keeps the old rows.
        /// </summary>
        public ObservableCollection<NotificationViewModel> Notifications { get; private set; }

        /// <summary>
        /// The first collection has no CollectionChanged handler; the handler is only attached once
        /// UpdateNotifications has run.
        /// </summary>
        public NotificationPageController(PageControllerListener listener)
        {
            Notifications = new ObservableCollection<NotificationViewModel>();
            ControllerListener = listener;
        }

        public void UpdateNotifications()
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                // Detaching from the old collection first stops it from raising UPDATEHISTORY
                // through this controller after it has been replaced.
                Notifications.CollectionChanged -= this.ConnectionHistory_CollectionChanged;
                Notifications = new ObservableCollection<NotificationViewModel>();

                Notifications.CollectionChanged += this.ConnectionHistory_CollectionChanged;

                // Fired while the new collection is still empty; each Add below raises another
                // UPDATEHISTORY through the handler, so three subscriptions produce four commands.
                ControllerListener.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.UPDATEHISTORY));

                var profile = CompanionNotificationManager.Instance.GetNotificationProfile();

                // With no profile or no lines, the page keeps the empty collection that was just
                // announced.
                if (profile == null || profile.SubscriptionLines == null)
                {
                    return;
                }

                List<NotificationViewModel> notificationViewModels = new List<NotificationViewModel>();

                foreach (var subscription in profile.SubscriptionLines)
                {
                    NotificationViewModel vm = new NotificationViewModel(subscription, this);
                    notificationViewModels.Add(vm);
                }

                foreach (var nvm in notificationViewModels.OrderBy(x => x.LineNumber).ToList())
                {
                    Notifications.Add(nvm);
                }
            });
        }

        /// <summary>
        /// Reads the profile directly, so it can differ from Notifications.Count until the next
        /// UpdateNotifications.
        /// </summary>
        public int GetNotificationLineSubscriptionCount()
        {
            var profile = CompanionNotificationManager.Instance.GetNotificationProfile();
            return (profile == null || profile.SubscriptionLines == null) ? 0 : profile.SubscriptionLines.Count;
        }

        /// <summary>
        /// Each NotificationViewModel gets this controller as its listener and sends its commands
        /// here; actions not matched below are ignored.
        /// </summary>
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.DELETE))
            {
                Action onSuccess = () =>
                {
                    AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.PUSHNOTIFICATION_REMOVED_RULE);
                    // A successful removal rebuilds the whole list from the profile rather than
                    // removing a single row.
                    UpdateNotifications();
                };

                Action onError = () =>
                {
                    EvletroCommand evletroCommand = new EvletroCommand(Com.Evletro.Common.Commands.EvletroCommandAction.SHOW_SNACKBAR);
                    evletroCommand.SetParameter(Com.Evletro.Common.Commands.EvletroCommandAction.SHOW_SNACKBAR, Com.Evletro.Common.I18n.I18n.Get("Notification_Failed_To_Delete_Notification", null));
                    ControllerListener.OnCommandTriggered(this, evletroCommand);
                };

                // The cast throws InvalidCastException if a DELETE command comes from anything
                // other than a NotificationViewModel.
                var vm = (NotificationViewModel)source;
                CompanionNotificationManager.Instance.RemoveSubscription(vm.LineSubscription, onSuccess, onError);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_SNACKBAR))
            {
                ControllerListener.OnCommandTriggered(this, cmd);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_PLEASEWAIT))
            {
                ShowPleaseWait(null);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.HIDE_PLEASEWAIT))
            {
                HidePleaseWait();
            }
        }

        public override void Pause()
        {

        }

        public override void Resume()
        {

        }

        public override void TearDown()
        {

        }

        public void HandleAllNotificationSwitchToggle(bool newValue)
        {
            // Both callbacks hide the please-wait, so it stays visible until the manager calls one
            // of them.
            ShowPleaseWait(null);

            Action onSuccess = () =>
            {
                HidePleaseWait();

                if (Notifications == null)
                    return;

                // After the status change, each row refreshes its enabled state; the lock is taken
                // on whichever collection instance is current.
                lock (Notifications)
                {
                    foreach (var notification in Notifications)
                    {
                        notification.UpdateIsEnabled();
                    }
                }
            };

            Action<ServiceErrors> onError = (ServiceErrors error) =>
            {
                HidePleaseWait();

                // This command is sent before the snackbar, so the listener receives the failure
                // first and the message second.
                ControllerListener.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.TOGGLE_NOTIFICATION_FAILED));

                EvletroCommand snackbarCommand = new EvletroCommand(EvletroCommandAction.SHOW_SNACKBAR);
                snackbarCommand.SetParameter(EvletroCommandAction.SHOW_SNACKBAR, Com.Evletro.Common.I18n.I18n.Get("Notification_Failed_To_Update_Registration", null));
                ControllerListener.OnCommandTriggered(this, snackbarCommand);
            };

            CompanionNotificationManager.Instance.ChangePushNotificationStatus(newValue, onSuccess, onError);
        }

        /// <summary>
        /// Every add or remove on the current collection is forwarded as UPDATEHISTORY.
        /// </summary>
        private void ConnectionHistory_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ControllerListener.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.UPDATEHISTORY));
        }

        /// <summary>
        /// Removes at most one row: the first whose LineSubscription equals the given view model's.
        /// </summary>
        private void DeleteNotificationViewModel(NotificationViewModel viewModel)
        {
            if (Notifications == null)
                return;

            lock (Notifications)
            {
                for (int i = 0; i < Notifications.Count; i++)
                {
                    if (Notifications[i].LineSubscription.Equals(viewModel.LineSubscription))
                    {
                        Notifications.RemoveAt(i);
                        return;
                    }
                }
            }
        }
    }
}
