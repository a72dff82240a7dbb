/*
 * Turns the parking objects it receives into row view models of the current mode's type and keeps
 * a sorted, filtered copy for the list. GenerateViewModelCollections builds the rows and keeps the
 * source objects, so ChangeMode can rebuild them for the other type. Every change to sort order,
 * name filter, position or a favourite goes through UpdateList, which replaces
 * CurrentParkingObjList. A favourite toggled on any row re-sorts the list and is passed on through
 * FavouritesChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Companion.Template.Page;
using Evletro.Companion.Controller.Page;

namespace Evletro.Companion.ViewModels.Parking
{
    /// <summary>
    /// The park-and-ride or bike-and-ride facilities of the parking page: favourites first, then
    /// ordered by distance or by name, narrowed by a name filter. Choosing one shows it on the map.
    /// </summary>
    public class ParkingOverviewViewModel : ViewModel
    {
        /// <summary>
        /// These are picker indices, in the same order as FilterPickerList.
        /// </summary>
        public const int SORT_BY_DISTANCE = 0;
        public const int SORT_BY_NAME = 1;

        private readonly List<ParkingObjectViewModel> _parkingList = new List<ParkingObjectViewModel>();
        /// <summary>
        /// The unfiltered source is kept so that ChangeMode can rebuild the rows without loading
        /// again.
        /// </summary>
        private List<Odv> _parkingObjects = new List<Odv>();
        private ParkingListMode _mode = ParkingListMode.ParkAndRide;
        private EvletroPosition _currentPosition;
        private string _nameFilter = "";
        private int _selectedIndex = SORT_BY_DISTANCE;

        public event EventHandler<ParkingObjectViewModel> FavouritesChanged;

        public ObservableCollection<ParkingObjectViewModel> CurrentParkingObjList { get; private set; } = new ObservableCollection<ParkingObjectViewModel>();

        public List<string> FilterPickerList { get; } = new List<string> { I18n.Get("Parking_SortByDistance"), I18n.Get("Parking_SortByName") };

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // The value is not range-checked: any value other than SORT_BY_NAME sorts by
                // distance when a position is known.
                _selectedIndex = value;
                UpdateList();
            }
        }

        public bool NoStationsFoundErrorVisibility
        {
            get { return CurrentParkingObjList.Count == 0; }
        }

        public ParkingObjectViewModel SelectedItem
        {
            // The getter always returns null, so the list keeps no lasting selection. The setter
            // pushes the map page and then raises the change, so the view clears the highlight and
            // the same row can be chosen again.
            get { return null; }
            set
            {
                if (value != null)
                {
                    NavigationManager.Instance.PushAsync(MapDetailPage.CreateInstance(value.Odv));
                }
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public void GenerateViewModelCollections(List<Odv> parkingObjects)
        {
            _parkingObjects = parkingObjects ?? new List<Odv>();
            // Only objects whose Type equals this string exactly become rows.
            string type = _mode == ParkingListMode.BikeAndRide ? "bike_and_ride" : "park_and_ride";
            // Favourites are read once per rebuild and matched to the objects by Id.
            List<FavouriteOdv> favourites = ProfileManager.Instance.GetFavouriteParkingObjects();

            _parkingList.Clear();
            foreach (Odv odv in _parkingObjects.Where(o => type.Equals(o.Type)))
            {
                var viewModel = ParkingObjectViewModel.CreateInstance(odv, _currentPosition, true);
                viewModel.IsIconVisible = true;
                viewModel.IsFavourite = favourites.Any(f => f.Id == odv.Id);
                // Each row re-sorts the list when its favourite flag changes, because favourites
                // are ordered first.
                viewModel.FavouriteStatusChanged += (sender, e) =>
                {
                    UpdateList();
                    FavouritesChanged?.Invoke(this, (ParkingObjectViewModel)sender);
                };
                _parkingList.Add(viewModel);
            }
            UpdateList();
        }

        public void ChangeMode(ParkingListMode mode)
        {
            _mode = mode;
            // The name filter is reset so the new mode starts with its full list.
            _nameFilter = "";
            GenerateViewModelCollections(_parkingObjects);
        }

        public void SetNameFilter(string nameFilter)
        {
            _nameFilter = nameFilter ?? "";
            UpdateList();
        }

        public void UpdateCurrentPosition(EvletroPosition position)
        {
            _currentPosition = position;
            // Each row gets the position so its distance is current before the list is sorted.
            foreach (ParkingObjectViewModel viewModel in _parkingList)
            {
                viewModel.UpdateCurrentPosition(position);
            }
            UpdateList();
        }

        private void UpdateList()
        {
            // Lower-casing both sides makes the substring match ignore case; an empty filter
            // matches every row. Name and Place are both searched.
            string filter = _nameFilter.ToLower();
            IEnumerable<ParkingObjectViewModel> filtered = _parkingList.Where(vm => vm.Name.ToLower().Contains(filter) || vm.Place.ToLower().Contains(filter));
            // Ordering descending on the flag puts favourites (true) before the others.
            IOrderedEnumerable<ParkingObjectViewModel> ordered = filtered.OrderByDescending(vm => vm.IsFavourite);
            // Distance cannot be ordered without a position, so the list falls back to name order.
            // Example: sort by distance with no position yet gives name order.
            ordered = _selectedIndex == SORT_BY_NAME || _currentPosition == null
                ? ordered.ThenBy(vm => vm.Name)
                : ordered.ThenBy(vm => vm.DistanceUnrounded);
            // The collection is replaced, not changed in place, so the property change
            // notification makes the list rebind to the new order.
            CurrentParkingObjList = new ObservableCollection<ParkingObjectViewModel>(ordered);
            OnPropertyChanged(nameof(CurrentParkingObjList));
            OnPropertyChanged(nameof(NoStationsFoundErrorVisibility));
        }
    }
}
