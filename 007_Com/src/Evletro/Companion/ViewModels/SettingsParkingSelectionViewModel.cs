/*
 * Drives a settings page where the user picks one parking object, stored in the profile under the
 * key given to the constructor. GenerateList must run first: it wraps each Odv in a
 * ParkingObjectViewModel, marks stored favourites and fills ParkingList, the full set, and
 * FilteredParkingList, the bound view. Filtering and re-sorting replace FilteredParkingList with a
 * new collection and then raise a content change. Choosing a row saves "Id$Name" and closes the
 * page, while the default button stores an empty value.
 */
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.ViewModels;
using Evletro.Companion.ViewModels.Parking;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Com.Evletro.Common.Util.Location;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Evletro.Companion.ViewModels
{
	public class SettingsParkingSelectionViewModel : ViewModel
	{
        public ObservableCollection<ParkingObjectViewModel> FilteredParkingList { get; set; } = new ObservableCollection<ParkingObjectViewModel>();
        public ObservableCollection<ParkingObjectViewModel> ParkingList { get; set; } = new ObservableCollection<ParkingObjectViewModel>();
        public bool NoStationsFoundErrorVisibility { get { return FilteredParkingList.Count == 0; } }

        private ParkingObjectViewModel _selectedItem;
        public ParkingObjectViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Null assignments, such as a list clearing its selection, are ignored, so only a
                // real choice saves and closes the page.
                if (value != null)
                {
                    _selectedItem = value;
                    SaveSelectedSettingsStringToPreferences();
                    NavigationManager.Instance.PopAsync();
                }
            }
        }

        public ICommand DefaultButtonCommand
        {
            get 
            {
                return new Command(() =>
                {
                    // An empty string under the key stands for the default choice, the same value
                    // GetSelection gives when nothing is selected.
                    ProfileManager.Instance.AddEfaSetting(_key, "");
                    NavigationManager.Instance.PopAsync();
                });
            }
        }

        private string _key;
        public event EventHandler<ParkingObjectViewModel> FavouritesChanged;

        public SettingsParkingSelectionViewModel(string key)
        {
            _key = key;
        }

        internal void GenerateList(List<Com.Evletro.Common.Efa.Basic.Odv> parkObjects)
        {
            var favourites = ProfileManager.Instance.GetFavouriteParkingObjects();
            foreach (var entry in parkObjects)
            {
                // No position is passed, so these rows show no distance; the true argument makes
                // the favourite star visible.
                ParkingObjectViewModel pov = ParkingObjectViewModel.CreateInstance(entry, null, true);
                pov.IsIconVisible = true;

                pov.FavouriteStatusChanged += OnFavouriteStatusChanged;
                // A row is marked a favourite when any stored favourite has the same Id.
                if(favourites.Where(x => x.Id.Equals(entry.Id)).Count() != 0)
                {
                    pov.IsFavourite = true;
                }
                ParkingList.Add(pov);
            }
            // Favourites come first, then rows in name order; at this point both properties point
            // to the same collection.
            ParkingList = new ObservableCollection<ParkingObjectViewModel>(ParkingList.OrderByDescending(x => x.IsFavourite).ThenBy(x => x.Name).ToList());
            FilteredParkingList = ParkingList;
            SortList();
        }

        private void OnFavouriteStatusChanged(object sender, EventArgs e)
        {
            SortList();
            // Reports the first row after sorting, which is a favourite whenever the filtered list
            // contains one.
            FavouritesChanged?.Invoke(this, FilteredParkingList[0]);
        }

        internal void SortList()
        {
            FilteredParkingList = new ObservableCollection<ParkingObjectViewModel>(FilteredParkingList.OrderByDescending(x => x.IsFavourite).ThenBy(x => x.Name).ToList());
            NotifyContentChanged();
        }

        internal void SetNameFilter(string newTextValue)
        {
            // Matches case-insensitively on a substring of the name or place, always searching the
            // full ParkingList; an empty filter matches every row. The result keeps ParkingList's
            // order from GenerateList, since SortList is not called here.
            FilteredParkingList = new ObservableCollection<ParkingObjectViewModel>(ParkingList.Where(x => x.Name.ToLower().Contains(newTextValue.ToLower()) || x.Place.ToLower().Contains(newTextValue.ToLower())));
            NotifyContentChanged();
        }

        internal string GetSelection()
        {
            if (SelectedItem == null)
            {
                return "";
            }
            // Stored as the Id and name joined by "$", e.g. Id "42" and name "Main" give
            // "42$Main".
            return SelectedItem.Id + "$" + SelectedItem.Name;
        }

        internal void SaveSelectedSettingsStringToPreferences()
        {
            ProfileManager.Instance.AddEfaSetting(_key, GetSelection());
        }
    }
}
