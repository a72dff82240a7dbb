/*
 * Turns one SharingHistoricRentalSummary into a day, a duration and a detail view for the rental
 * history. On every read, DetailLayout builds a fresh StackLayout with one
 * SharingHistoricRentalView per rental. Each view is bound to a RentalItem, which numbers the
 * rental and formats its times and stations.
 */
using System;
using System.Linq;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Companion.Views.ModeSharing;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.ModeSharing
{
    /// <summary>
    /// The rentals of one day in the rental history: the day, their total time and, opened by a
    /// tap, one row per rental.
    /// </summary>
    public class SharingHistoricRentalSummaryViewModel
    {
        public static Type TEMPLATE_TYPE = typeof(SharingHistoricRentalSummaryViewModel);

        public static SharingHistoricRentalSummaryViewModel CreateInstance(SharingHistoricRentalSummary summary)
        {
            return (SharingHistoricRentalSummaryViewModel)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { summary });
        }

        public SharingHistoricRentalSummaryViewModel(SharingHistoricRentalSummary summary)
        {
            // Summary must not be null, since every getter reads it directly.
            Summary = summary;
        }

        public SharingHistoricRentalSummary Summary { get; private set; }

        public string DateText
        {
            get { return DateTimeHelper.GetDateString(Summary.DayOfRental); }
        }

        public string DurationText
        {
            get { return DateTimeHelper.GetDurationStringFromDuration(Summary.OverallDuration); }
        }

        public View DetailLayout
        {
            get
            {
                // Each read creates new views, so reading this property twice gives two separate
                // sets of the same rows.
                var layout = new StackLayout();
                // A summary without a rental list gives an empty layout rather than failing.
                var rentals = Summary.Rentals ?? new System.Collections.Generic.List<SharingRental>();
                for (int i = 0; i < rentals.Count; i++)
                {
                    var view = SharingHistoricRentalView.CreateInstance();
                    // Numbers start at 1 in list order, so the second rental's counter reads "2.".
                    view.BindingContext = new RentalItem(rentals[i], i + 1);
                    layout.Children.Add(view);
                }
                return layout;
            }
        }

        /// <summary>
        /// One rental of the day as its history row shows it.
        /// </summary>
        public class RentalItem
        {
            /// <summary>
            /// Every getter below reads this rental, so it must not be null.
            /// </summary>
            private readonly SharingRental _rental;

            public RentalItem(SharingRental rental, int number)
            {
                _rental = rental;
                CounterText = number + ".";
            }

            public string CounterText { get; private set; }

            public string StartDescription => I18n.Get("ModeSharing_RentalStart");

            public string StartTime => DateTimeHelper.GetTimeString(_rental.StartingTime);

            /// <summary>
            /// A missing station shows as empty text, and the destination below works the same way.
            /// </summary>
            public string StationOriginName => _rental.Origin?.Name ?? "";

            public string VehicleDescription => SharingSingleVehicleRentalViewModel.GetDescription(_rental.Vehicle);

            public string EndDescription => I18n.Get("ModeSharing_RentalEnd");

            public string EndTime => DateTimeHelper.GetTimeString(_rental.EndingTime);

            public string StationDestinationName => _rental.Destination?.Name ?? "";
        }
    }
}
