using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Evletro.Companion.CloudMessaging;
using Evletro.Companion.CloudMessaging.Model;
using Xamarin.Forms;

namespace Evletro.Companion.ViewModels.Notification
{
    /// <summary>
    /// One line subscription of the push notifications: line, days and time window, and a switch
    /// that turns it on and off on the push server. The switch is disabled while notifications
    /// are off altogether.
    /// </summary>
    public class NotificationViewModel : ViewModel
    {
        public NotificationViewModel(NotificationLineSubscription lineSubscription, ViewModelListener listener)
        {
            LineSubscription = lineSubscription;
            ViewModelListener = listener;
            DeleteCommand = new Command(() => ViewModelListener?.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.DELETE)));
        }

        public NotificationLineSubscription LineSubscription { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        public string LineNumber
        {
            get { return LineSubscription.LineNumber; }
        }

        public ImageSource MotIconSource
        {
            get { return ImageHelper.GetImageSource("mot_" + LineSubscription.Mot); }
        }

        /// <summary>
        /// The chosen days from Monday to Sunday; bit 0 of the mask is Sunday.
        /// </summary>
        public string Days
        {
            get
            {
                int mask = LineSubscription.TimeFilter?.DaysOfWeek ?? -1;
                var days = new List<string>();
                foreach (int day in new[] { 2, 3, 4, 5, 6, 7, 1 })
                {
                    if (mask == -1 || (mask & (1 << (day - 1))) != 0)
                    {
                        days.Add(I18n.Get("NotificationDetailPage_Day" + day));
                    }
                }
                return string.Join(", ", days);
            }
        }

        /// <summary>
        /// The time window, e.g. 745 and 2359 give "07:45 - 23:59"; unset limits are the whole day.
        /// </summary>
        public string Duration
        {
            get
            {
                int from = LineSubscription.TimeFilter?.From ?? -1;
                int to = LineSubscription.TimeFilter?.To ?? -1;
                return TimeText(from == -1 ? 0 : from) + " - " + TimeText(to == -1 ? 2400 : to);
            }
        }

        public bool IsEnabled
        {
            get { return CompanionNotificationManager.Instance.IsPushNotificationEnabled(); }
        }

        public double Opacity
        {
            get { return IsEnabled ? 1.0 : 0.5; }
        }

        /// <summary>
        /// Switching sends the change to the push server; the switch falls back when that fails.
        /// </summary>
        public bool IsToggleActive
        {
            get { return LineSubscription.IsLineEnabled; }
            set
            {
                if (value == LineSubscription.IsLineEnabled)
                {
                    return;
                }
                ViewModelListener?.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.SHOW_PLEASEWAIT));
                System.Action onSuccess = () =>
                {
                    LineSubscription.IsLineEnabled = value;
                    ViewModelListener?.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.HIDE_PLEASEWAIT));
                    OnPropertyChanged(nameof(IsToggleActive));
                };
                System.Action onFailure = () =>
                {
                    ViewModelListener?.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.HIDE_PLEASEWAIT));
                    OnPropertyChanged(nameof(IsToggleActive));
                };
                if (value)
                {
                    CompanionNotificationManager.Instance.EnableSubscription(LineSubscription, onSuccess, onFailure);
                }
                else
                {
                    CompanionNotificationManager.Instance.DisableSubscription(LineSubscription, onSuccess, onFailure);
                }
            }
        }

        /// <summary>
        /// Reads the global notification state again after it was switched.
        /// </summary>
        public void UpdateIsEnabled()
        {
            OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged(nameof(Opacity));
        }

        private static string TimeText(int hhmm)
        {
            return (hhmm / 100).ToString("00") + ":" + (hhmm % 100).ToString("00");
        }
    }
}
