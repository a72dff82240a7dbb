/*
 * Presents one SharingRental for binding, and its visibility getters read the rental's current
 * state on each read. All five buttons are built by RentalCommand, which sends the button's action
 * together with the rental to ViewModelListener. The elapsed-time text is raised again only when
 * UpdateTimeSinceRental is called.
 */
using System;
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.ModeSharing
{
    /// <summary>
    /// A running rental of a shared vehicle: what was rented where and when, the time since, and
    /// the buttons to pause, resume, open, report damage and stop. Each button sends its command
    /// with the rental to the listener.
    /// </summary>
    public class SharingActiveRentalViewModel : ViewModel
    {
        /// <summary>
        /// Hides the base field; CreateInstance builds the type it holds through a constructor that
        /// takes only the rental.
        /// </summary>
        public static new Type TEMPLATE_TYPE = typeof(SharingActiveRentalViewModel);

        public static SharingActiveRentalViewModel CreateInstance(SharingRental rental)
        {
            return (SharingActiveRentalViewModel)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { rental });
        }

        public SharingActiveRentalViewModel(SharingRental rental)
        {
            Rental = rental;
            PauseRentalClickCommand = RentalCommand(EvletroCommandAction.MODESHARING_PAUSE_RENTAL);
            UnpauseRentalClickCommand = RentalCommand(EvletroCommandAction.MODESHARING_UNPAUSE_RENTAL);
            OpenClickCommand = RentalCommand(EvletroCommandAction.MODESHARING_REPORT_OPEN);
            ReportDamageClickCommand = RentalCommand(EvletroCommandAction.MODESHARING_REPORT_DAMAGE);
            StopRentalClickCommand = RentalCommand(EvletroCommandAction.MODESHARING_STOP_RENTAL);
        }

        public SharingRental Rental { get; private set; }

        public ICommand PauseRentalClickCommand { get; private set; }

        public ICommand UnpauseRentalClickCommand { get; private set; }

        public ICommand OpenClickCommand { get; private set; }

        public ICommand ReportDamageClickCommand { get; private set; }

        public ICommand StopRentalClickCommand { get; private set; }

        public string RentalPausedDescription
        {
            get { return I18n.Get("ModeSharing_RentalPaused"); }
        }

        public bool IsPauseRentalDescriptionVisible
        {
            // The pause and resume buttons exclude each other: a paused rental shows its paused
            // notice and the resume button, and a running rental shows the pause button.
            get { return Rental.IsPaused; }
        }

        public bool IsPauseRentalButtonVisible
        {
            get { return !Rental.IsPaused; }
        }

        public bool IsUnpauseRentalButtonVisible
        {
            get { return Rental.IsPaused; }
        }

        /// <summary>
        /// A vehicle with a lock can be opened again from the app.
        /// </summary>
        public bool IsOpenButtonVisible
        {
            get { return !string.IsNullOrEmpty(Rental.LockCode); }
        }

        public bool IsReportDamageButtonVisible
        {
            // Shown only when the booking config exists and has a damage URL; the null-conditional
            // covers a missing config.
            get { return AppConfig.Instance.ModeSharingBookingConfig?.ReportDamageUrl != null; }
        }

        public bool IsStopRentalButtonVisible
        {
            get { return true; }
        }

        public ImageSource VehicleImageSource
        {
            // No vehicle, or no foreign key, gives null, which also hides the icon through
            // IsVehicleIconVisible.
            get { return string.IsNullOrEmpty(Rental.Vehicle?.ForeignKey) ? null : ImageHelper.GetModeSharerImageSource(Rental.Vehicle.ForeignKey); }
        }

        public bool IsVehicleIconVisible
        {
            get { return VehicleImageSource != null; }
        }

        public string VehicleDescription
        {
            get { return SharingSingleVehicleRentalViewModel.GetDescription(Rental.Vehicle); }
        }

        public string LocationDescription
        {
            get { return Rental.Origin?.Name ?? ""; }
        }

        public string StartRentalTime
        {
            get { return I18n.Get("ModeSharing_RentalStart") + " " + DateTimeHelper.GetTimeString(Rental.StartingTime); }
        }

        /// <summary>
        /// Hours, minutes and seconds since the rental began, e.g. "1:05:09".
        /// </summary>
        public string TimeSinceRentalStart
        {
            get
            {
                // The difference is taken as milliseconds and clamped at 0, so a start in the
                // future shows "0:00:00". Hours come from TotalHours and run past a day, so
                // 90,000,000 ms gives "25:00:00".
                TimeSpan elapsed = TimeSpan.FromMilliseconds(Math.Max(0, DateTimeHelper.Now() - Rental.StartingTime));
                return string.Format("{0}:{1:00}:{2:00}", (int)elapsed.TotalHours, elapsed.Minutes, elapsed.Seconds);
            }
        }

        /// <summary>
        /// Raises only the elapsed-time change. The view model has no timer of its own, so the
        /// clock advances only when something outside calls this.
        /// </summary>
        public void UpdateTimeSinceRental()
        {
            OnPropertyChanged(nameof(TimeSinceRentalStart));
        }

        /// <summary>
        /// The listener is read when the button is tapped, not when the command is made, so a
        /// listener set after construction still gets the commands; with no listener set, a tap
        /// does nothing.
        /// </summary>
        private ICommand RentalCommand(EvletroCommandAction action)
        {
            return new Command(() =>
            {
                if (ViewModelListener != null)
                {
                    var command = new EvletroCommand(action);
                    command.SetParameter(EvletroCommandParameter.SHARINGRENTAL, Rental);
                    ViewModelListener.OnCommandTriggered(this, command);
                }
            });
        }
    }
}
