/*
 * Hands out shared DataTemplate objects for the app's list cells through one process-wide
 * instance. Each template is created on the first read of its property, kept in a private field,
 * and the same object is returned on every later read. Some templates are built from a cell
 * class's TEMPLATE_TYPE value and others from the cell type itself. Screens that read the same
 * property therefore share one template object.
 */
using Com.Evletro.Companion.Efa.Views.Departures;
using Com.Evletro.Companion.Efa.Views.Disruption;
using Com.Evletro.Companion.Efa.Views.Lines;
using Com.Evletro.Companion.Efa.Views.Networkplans;
using Com.Evletro.Companion.Efa.Views.Notification;
using Com.Evletro.Companion.Efa.Views.PersonalArea;
using Com.Evletro.Companion.Efa.Views.Point;
using Com.Evletro.Companion.Efa.Views.Trips;
using Evletro.Companion.Efa.Views.Booking;
using Evletro.Companion.Efa.Views.Settings;
using Evletro.Companion.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Util
{
    public class DataTemplateManager
    {
        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process.
        /// </summary>
        private static DataTemplateManager _instance;
        /// <summary>
        /// The constructor is the implicit public one, so other code can still create separate
        /// instances with their own caches.
        /// </summary>
        public static DataTemplateManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataTemplateManager();
                }
                return _instance;
            }
        }

        private DataTemplate _bookedTripDataTemplate;
        /// <summary>
        /// Built from BookedTripViewCell.TEMPLATE_TYPE rather than typeof, so the cell class
        /// chooses the type actually inflated.
        /// </summary>
        public DataTemplate BookedTripDataTemplate
        {
            get
            {
                if (_bookedTripDataTemplate == null)
                {
                    _bookedTripDataTemplate = new DataTemplate(BookedTripViewCell.TEMPLATE_TYPE);
                }

                return _bookedTripDataTemplate;
            }
        }

        private DataTemplate _departureViewDataTemplate;
        /// <summary>
        /// Creates DepartureViewCell instances for each departure row.
        /// </summary>
        public DataTemplate DepartureViewDataTemplate
        {
            get
            {
                if (_departureViewDataTemplate == null)
                {
                    _departureViewDataTemplate = new DataTemplate(typeof(DepartureViewCell));
                }

                return _departureViewDataTemplate;
            }
        }

        private DataTemplate _departureHeaderViewDataTemplate;
        /// <summary>
        /// Uses the header cell's TEMPLATE_TYPE value, like the booked-trip template.
        /// </summary>
        public DataTemplate DepartureHeaderViewDataTemplate
        {
            get
            {
                if (_departureHeaderViewDataTemplate == null)
                {
                    _departureHeaderViewDataTemplate = new DataTemplate(DepartureHeaderViewCell.TEMPLATE_TYPE);
                }

                return _departureHeaderViewDataTemplate;
            }
        }

        private DataTemplate _departureLineFilterViewDataTemplate;
        /// <summary>
        /// Template for DepartureLineFilterViewCell rows, created once and then reused.
        /// </summary>
        public DataTemplate DepartureLineFilterViewDataTemplate
        {
            get
            {
                if (_departureLineFilterViewDataTemplate == null)
                {
                    _departureLineFilterViewDataTemplate = new DataTemplate(typeof(DepartureLineFilterViewCell));
                }

                return _departureLineFilterViewDataTemplate;
            }
        }

        private DataTemplate _departurePlatformFilterViewDataTemplate;
        /// <summary>
        /// Template for DeparturePlatformFilterViewCell rows, created once and then reused.
        /// </summary>
        public DataTemplate DeparturePlatformFilterViewDataTemplate
        {
            get
            {
                if (_departurePlatformFilterViewDataTemplate == null)
                {
                    _departurePlatformFilterViewDataTemplate = new DataTemplate(typeof(DeparturePlatformFilterViewCell));
                }

                return _departurePlatformFilterViewDataTemplate;
            }
        }

        private DataTemplate _disruptionListViewDataTemplate;
        /// <summary>
        /// Built from DisruptionListViewCell.TEMPLATE_TYPE, so the cell class decides the concrete
        /// type.
        /// </summary>
        public DataTemplate DisruptionListViewDataTemplate
        {
            get
            {
                if (_disruptionListViewDataTemplate == null)
                {
                    _disruptionListViewDataTemplate = new DataTemplate(DisruptionListViewCell.TEMPLATE_TYPE);
                }

                return _disruptionListViewDataTemplate;
            }
        }

        /// <summary>
        /// The field name differs from the property name FavouriteOdvViewDataTemplate. Both refer
        /// to the same cached template.
        /// </summary>
        private DataTemplate _favouriteOdvDataTemplate;
        public DataTemplate FavouriteOdvViewDataTemplate
        {
            get
            {
                if (_favouriteOdvDataTemplate == null)
                {
                    _favouriteOdvDataTemplate = new DataTemplate(typeof(FavouriteOdvViewCell));
                }

                return _favouriteOdvDataTemplate;
            }
        }

        private DataTemplate _favouriteConnectionDataTemplate;
        /// <summary>
        /// Backed by _favouriteConnectionDataTemplate and builds FavouriteConnectionViewCell.
        /// </summary>
        public DataTemplate FavouriteConnectionViewDataTemplate
        {
            get
            {
                if (_favouriteConnectionDataTemplate == null)
                {
                    _favouriteConnectionDataTemplate = new DataTemplate(typeof(FavouriteConnectionViewCell));
                }

                return _favouriteConnectionDataTemplate;
            }
        }

        private DataTemplate _linesViewHistoryDataTemplate;
        /// <summary>
        /// History and search rows use two distinct cell types, LinesViewCellHistory and
        /// LinesViewCellSearch, so each has its own cached template.
        /// </summary>
        public DataTemplate LinesViewHistoryDataTemplate
        {
            get
            {
                if (_linesViewHistoryDataTemplate == null)
                {
                    _linesViewHistoryDataTemplate = new DataTemplate(typeof(LinesViewCellHistory));
                }

                return _linesViewHistoryDataTemplate;
            }
        }

        private DataTemplate _linesViewSearchDataTemplate;
        /// <summary>
        /// Template for LinesViewCellSearch rows, cached separately from the history template.
        /// </summary>
        public DataTemplate LinesViewSearchDataTemplate
        {
            get
            {
                if (_linesViewSearchDataTemplate == null)
                {
                    _linesViewSearchDataTemplate = new DataTemplate(typeof(LinesViewCellSearch));
                }

                return _linesViewSearchDataTemplate;
            }
        }

        private DataTemplate _networkPlanViewDataTemplate;
        /// <summary>
        /// Builds NetworkplansViewCell instances.
        /// </summary>
        public DataTemplate NetworkPlanViewDataTemplate
        {
            get
            {
                if (_networkPlanViewDataTemplate == null)
                {
                    _networkPlanViewDataTemplate = new DataTemplate(typeof(NetworkplansViewCell));
                }

                return _networkPlanViewDataTemplate;
            }
        }

        private DataTemplate _notificationViewDataTemplate;
        /// <summary>
        /// Builds NotificationViewCell instances.
        /// </summary>
        public DataTemplate NotificationViewDataTemplate
        {
            get
            {
                if (_notificationViewDataTemplate == null)
                {
                    _notificationViewDataTemplate = new DataTemplate(typeof(NotificationViewCell));
                }

                return _notificationViewDataTemplate;
            }
        }

        private DataTemplate _odvViewDataTemplate;
        /// <summary>
        /// Builds OdvViewCell instances. This is a separate template from the favourite one.
        /// </summary>
        public DataTemplate OdvViewDataTemplate
        {
            get
            {
                if (_odvViewDataTemplate == null)
                {
                    _odvViewDataTemplate = new DataTemplate(typeof(OdvViewCell));
                }

                return _odvViewDataTemplate;
            }
        }

        private DataTemplate _personalAreaViewDataTemplate;
        /// <summary>
        /// Despite the property name, this builds PersonalAreaOdvListViewCell.
        /// </summary>
        public DataTemplate PersonalAreaViewDataTemplate
        {
            get
            {
                if (_personalAreaViewDataTemplate == null)
                {
                    _personalAreaViewDataTemplate = new DataTemplate(typeof(PersonalAreaOdvListViewCell));
                }

                return _personalAreaViewDataTemplate;
            }
        }

        private DataTemplate _settingsMultiSelectionDataTemplate;
        /// <summary>
        /// Builds SettingsMultiSelectionViewCell rows.
        /// </summary>
        public DataTemplate SettingsMultiSelectionDataTemplate
        {
            get
            {
                if (_settingsMultiSelectionDataTemplate == null)
                {
                    _settingsMultiSelectionDataTemplate = new DataTemplate(typeof(SettingsMultiSelectionViewCell));
                }

                return _settingsMultiSelectionDataTemplate;
            }
        }

        private DataTemplate _tripHeaderViewDataTemplate;
        /// <summary>
        /// Built from TripHeaderViewCell.TEMPLATE_TYPE, the last of the TEMPLATE_TYPE-based
        /// templates.
        /// </summary>
        public DataTemplate TripHeaderViewDataTemplate
        {
            get
            {
                if (_tripHeaderViewDataTemplate == null)
                {
                    _tripHeaderViewDataTemplate = new DataTemplate(TripHeaderViewCell.TEMPLATE_TYPE);
                }

                return _tripHeaderViewDataTemplate;
            }
        }
    }
}
