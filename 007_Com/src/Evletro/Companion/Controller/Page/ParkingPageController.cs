/*
 * Drives the parking overview: it asks ParkingManager for fresh parking objects, rebuilds the view
 * model when the manager reports an update, and feeds position fixes to the view model for
 * distance-based views. A refresh first shows a progress view through MessagingCenter and then
 * starts the manager update; the result comes back asynchronously through OnParkingObjectsUpdate.
 * Position fixes are requested one at a time when the list mode changes, transformed for the
 * configured map, and passed on. Position errors are ignored.
 */
using System;
using System.Windows.Input;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.ViewModels;
using Evletro.Companion.Util;
using Evletro.Companion.ViewModels;
using Evletro.Companion.ViewModels.Parking;
using Xamarin.Forms;

namespace Evletro.Companion.Controller.Page
{
    public class ParkingPageController : PageController
    {
        /// <summary>
        /// CreateInstance builds whatever type this holds, so it may name a subclass with a
        /// parameterless constructor that derives from this class, or the cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(ParkingPageController);
        private EvletroLocationManager _locationManager;

        public static ParkingPageController CreateInstance()
        {
            return (ParkingPageController)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public ParkingOverviewViewModel ParkingOverviewViewModel { get; private set; }
        /// <summary>
        /// A new Command is created on each get; executing it runs the same refresh as the
        /// constructor.
        /// </summary>
        public ICommand RefreshParkingObjectsCommand { get => new Xamarin.Forms.Command(() => RefreshParkingObjects().Invoke()); }
        
        public ParkingPageController()
        {
            ParkingOverviewViewModel = new ParkingOverviewViewModel();
            _locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
            _locationManager.OnPositionAquired += LocationManager_OnPositionAquired;
            _locationManager.OnPositionError += LocationManager_OnPositionError;
            ParkingManager.Instance.OnParkingObjectsUpdate += OnParkingObjectsUpdate;
            // The constructor starts a refresh at once, so loading begins as soon as the
            // controller exists.
            RefreshParkingObjects().Invoke();
        }

        public Action RefreshParkingObjects()
        {
            return () =>
            {
                // The progress view is requested before the update call so it is visible while
                // ParkingManager works; the sender is a new DefaultPageController.
                MessagingCenter.Send<object, string>(new DefaultPageController(), "ShowProgressView", I18n.Get("PleaseWait_Parking"));
                ParkingManager.Instance.UpdateParkingObject();
            };
        }

        private void LocationManager_OnPositionAquired(object sender, EvletroPosition e)
        {
            // 2021-09-09 - Transform the coordinates in case of a tour data where the coordinates do not correspond to reality, but used for the deviation mechanism
            // At best you would implement this in the LocationManager ...
            // Unfortunatly there should be an easier way to define a transformation pipeline in the system configuration for GPS data or something
            e = e.TransformCopy(AppConfig.Instance.Map_Name);

            // The fix passed on is the transformed copy, not the raw position.
            ParkingOverviewViewModel.UpdateCurrentPosition(e);
        }

        private void LocationManager_OnPositionError(object sender, LocationManagerArgs e)
        {}

        public override void Pause()
        {}

        public override void Resume()
        {}

        internal void ChangeMode(ParkingListMode newMode)
        {
            // Asks for a single fix with default accuracy and an 11 second timeout; the fix
            // arrives later via LocationManager_OnPositionAquired, while the mode change below
            // applies right away.
            _locationManager.GetLocationOnce(default(EvletroDesiredAccuracy), TimeSpan.FromSeconds(11));
            
            ParkingOverviewViewModel.ChangeMode(newMode);
        }

        public override void TearDown()
        {}

        private void OnParkingObjectsUpdate(object sender, EventArgs e)
        {
            // Rebuilds the view model collections from the manager's whole current list, not from
            // event data.
            ParkingOverviewViewModel.GenerateViewModelCollections(ParkingManager.Instance.ParkingObjects);
        }

        internal void SetNameFilter(string newTextValue)
        {
            ParkingOverviewViewModel.SetNameFilter(newTextValue);
        }
    }
}
