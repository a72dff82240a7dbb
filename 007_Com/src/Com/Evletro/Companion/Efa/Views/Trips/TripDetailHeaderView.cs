/*
 * Shows a trip's overview as a non-interactive header inside a white StackLayout and relays
 * commands from its view model. Construction and RefreshView both run Init, which builds a new
 * layout, view model and overview view and replaces Content; a null trip leaves everything as it
 * was. Booking and cancel-booking commands are raised as the two public events, and please-wait
 * commands go through a new DefaultPageController.
 */
using System;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.ViewModels.Trips;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public class TripDetailHeaderView : ContentView, ViewModelListener
    {
        /// <summary>
        /// CreateInstance builds this type, so a replacement must accept a single Trip constructor
        /// argument.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripDetailHeaderView);

        public event EventHandler OnOnlineBookingButtonClicked;
        public event EventHandler OnCancelOnlineBookingButtonClicked;

        private Trip _trip;
        private StackLayout _headerLayout;
        protected TripViewModel _tripDetailOverViewViewModel;
        protected TripView _tripDetailOverviewView;

        public static TripDetailHeaderView CreateInstance(Trip trip)
        {
            return (TripDetailHeaderView)Activator.CreateInstance(TEMPLATE_TYPE, trip);
        }

        public TripDetailHeaderView(Trip trip)
        {
            Init(trip);
        }

        public void RefreshView(Trip trip)
        {
            Init(trip);
        }

        private void Init(Trip trip)
        {
            if (trip == null) { return; }
            _trip = trip;
            InitLayout();
            InitContent();
        }

        private void InitLayout()
        {
            _headerLayout = new StackLayout
            {
                BackgroundColor = Color.White,
            };
        }

        protected virtual void InitContent()
        {
            _tripDetailOverViewViewModel = TripDetailOverViewViewModel.CreateInstance(_trip, this);
            // This view is both the creation argument and the ViewModelListener, so the view
            // model's commands reach OnCommandTriggered.
            _tripDetailOverViewViewModel.ViewModelListener = this;

            _tripDetailOverviewView = TripDetailOverviewView.CreateInstance();
            _tripDetailOverviewView.BindingContext = _tripDetailOverViewViewModel;
            // Disabled so the overview cannot be tapped inside the header.
            _tripDetailOverviewView.IsEnabled = false;

            _headerLayout.Children.Add(_tripDetailOverviewView);
            Content = _headerLayout;
        }
 
        /// <summary>
        /// Commands other than the four handled are ignored, and the booking events are skipped
        /// when nobody subscribes.
        /// </summary>
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.BOOKING_BUTTON_CLICKED))
            {
                OnOnlineBookingButtonClicked?.Invoke(this, EventArgs.Empty);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.CANCEL_BOOKING_BUTTON_CLICKED))
            {
                OnCancelOnlineBookingButtonClicked?.Invoke(this, EventArgs.Empty);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.HIDE_PLEASEWAIT))
            {
                // A new DefaultPageController is created per command, so showing and hiding do not
                // share an instance.
                PageController pageController = new DefaultPageController();
                pageController.HidePleaseWait();
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_PLEASEWAIT)) {
                PageController pageController = new DefaultPageController();
                pageController.ShowPleaseWait();
            }
        }


    }
}
