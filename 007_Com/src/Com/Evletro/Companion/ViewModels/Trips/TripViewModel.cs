using System;
using System.Linq;
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Companion.Controller.Page;
using Evletro.Companion.Efa.ViewModels.Tickets;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.Trips
{
    /// <summary>
    /// One row of the trip result list: a trip with its times, modes, hints and ticket column, or
    /// one of the headers above the public transport trips and the alternatives. Taps are reported
    /// to the listener as commands carrying the trip.
    /// </summary>
    public class TripViewModel : TicketListHeaderViewModel
    {
        public enum TripViewType
        {
            TripView, PTHeader, AlternativesHeader
        }

        /// <summary>
        /// CreateInstance builds this type; a replacement needs the (Trip, ViewModelListener)
        /// constructor.
        /// </summary>
        public static new Type TEMPLATE_TYPE = typeof(TripViewModel);

        public static TripViewModel CreateInstance(Trip trip, TripPageController controller)
        {
            return (TripViewModel)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { trip, controller });
        }

        /// <summary>
        /// A header row; it has no trip.
        /// </summary>
        public static TripViewModel CreateHeader(TripViewType viewType)
        {
            return new TripViewModel(null, null) { ViewType = viewType };
        }

        public TripViewModel(Trip trip, ViewModelListener listener) : base(trip)
        {
            ViewModelListener = listener;
        }

        public Trip Trip
        {
            get => _trip;
            set => _trip = value;
        }

        public TripViewType ViewType { get; private set; } = TripViewType.TripView;

        private Command _viewClickCommand;
        public ICommand ViewClickCommand
        {
            get
            {
                if (_viewClickCommand == null)
                {
                    _viewClickCommand = new Command(() => SendCommand(new EvletroCommand(EvletroCommandAction.ITEM_SELECTED)));
                }
                return _viewClickCommand;
            }
        }

        private Command _ticketButtonClickedCommand;
        public ICommand TicketButtonClickedCommand
        {
            get
            {
                if (_ticketButtonClickedCommand == null)
                {
                    _ticketButtonClickedCommand = new Command(() => SendCommand(new EvletroCommand(EvletroCommandAction.SHOW_TICKETS)));
                }
                return _ticketButtonClickedCommand;
            }
        }

        /// <summary>
        /// The ticket column is shown for every trip that is not a plain walk.
        /// </summary>
        public bool ShowTickets
        {
            get { return AppConfig.Instance.TripView_ShowTicketView && !Trip.IsWalk(); }
        }

        public virtual Layout<View> TicketInfoLayout
        {
            get { return AppConfig.Instance.Ticketing_Customizer.GetTicketInfoForTripOverview(Trip, TicketButtonClickedCommand); }
        }

        public virtual bool IsHintLayoutVisible
        {
            get { return Trip.TripImpossible || Trip.HasNotes(); }
        }

        public string TripImpossibleAlternativeHint
        {
            get
            {
                if (Trip.TripImpossible)
                {
                    return I18n.Get("TripDetail_UnreachableConnection");
                }
                return Trip.HasNotes() ? I18n.Get("HintsAvailableWarning") : "";
            }
        }

        public virtual ImageSource NotifyPriorityImageSource
        {
            get
            {
                var notes = Trip.AllNotes;
                if (notes.Count == 0)
                {
                    return "";
                }
                string iconName = Note.GetNoteIndicatorIconPath(notes);
                return ImageHelper.GetImageSource(ImageHelper.IconExists(iconName) ? iconName : "notify", true);
            }
        }

        /// <summary>
        /// A trip that can no longer be made is shown dimmed.
        /// </summary>
        public double OpacityBasedOnTripImpossible
        {
            get { return Trip.TripImpossible ? 0.5 : 1.0; }
        }

        public string AccessibilityNameTrip
        {
            get
            {
                string times = string.Concat(TripTime.Spans.Select(span => span.Text));
                return string.Join(", ", times, TripDuration, TripImpossibleAlternativeHint);
            }
        }

        /// <summary>
        /// Tells the bindings that every property may have changed, e.g. after the trip was
        /// replaced.
        /// </summary>
        public void InvokeAllOnPropertyChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        private void SendCommand(EvletroCommand command)
        {
            if (ViewModelListener != null)
            {
                command.SetParameter(EvletroCommandParameter.TRIP, Trip);
                ViewModelListener.OnCommandTriggered(this, command);
            }
        }
    }
}
