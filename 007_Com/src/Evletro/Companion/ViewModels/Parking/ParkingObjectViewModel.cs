/*
 * Builds the list-row view model for one parking location from an Odv, exposing its name, place,
 * distance, occupancy and favourite state for binding. Each constructor copies the Odv's fields,
 * resolves ParkingOdv (the object that holds the real-time occupancy data) and, if a position is
 * given, works out the distance. The occupancy and icon properties are computed from ParkingOdv on
 * every read. Tapping the favourite icon toggles IsFavourite, stores the change in the profile and
 * raises FavouriteStatusChanged, which list owners such as the settings selection use to re-sort.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.ViewModels;
using System;
using Xamarin.Forms;
using Com.Evletro.Common.Util.Helpers;
using Evletro.Companion.Util;
using Com.Evletro.Common.Util.Location;
using System.Windows.Input;
using Com.Evletro.Common.Profile;

namespace Evletro.Companion.ViewModels.Parking
{
    public class ParkingObjectViewModel : ViewModel
    {
        /// <summary>
        /// Both CreateInstance overloads build whatever type this public field holds, so assigning
        /// a subclass type here makes them create that subclass, which then needs constructors with
        /// matching parameters.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(ParkingObjectViewModel);

        public string Name { get; private set; } = "";
        public bool IsNameVisible { get; set; } = true;
        public string Place { get; private set; } = " ";
        /// <summary>
        /// Hidden when the place repeats the name; Place stays " " when the Odv has no place name,
        /// so it shows only if Name is also a single space.
        /// </summary>
        public bool IsPlaceVisible { get { return !Name.Equals(Place);  } }
        public bool IsSeperatorVisisble { get; set; } = true;
        public string Id { get; private set; } = "";
        public int DistanceUnrounded { get; set; }
        public string DistanceRounded { get; private set; } = "";
        public bool IsDistanceRoundedVisible { get; set; }

        public virtual bool OccupancyIconVisibility { get; internal set; } = true;

        public virtual ImageSource OccupancyIcon { get { return GetOccupancyIcon(); } }

        public virtual bool IsIconVisible { get; set; }

        public virtual ImageSource IconSource { get {
                return ImageHelper.GetOdvIconSource(Odv);
            } 
        }

        public virtual bool IsFavouriteIconVisible { get; set; }

        public virtual ImageSource FavouriteIcon {
            get
            {
                if (!IsFavourite)
                {
                    return ImageHelper.GetImageSource("star_empty", true);
                }
                else
                {
                    return ImageHelper.GetImageSource("star_filled", true);
                }
            }
        }

        /// <summary>
        /// Yields -1 whenever OccupancyAvailable is false, so callers can test either property.
        /// </summary>
        public int Occupancy { get { return GetOccupancy(); } }

        public bool OccupancyAvailable { get { return IsOccupancyAvailable(); } }

        public bool IsFavourite { get; set; }

        public ICommand FavouriteClickedCommand { get; set; }

        public Odv Odv { get; set; }
        public Odv ParkingOdv { get; set; }

        public event EventHandler FavouriteStatusChanged;

        public static ParkingObjectViewModel CreateInstance(Odv odv, EvletroPosition currentPosition = null)
        {
            return (ParkingObjectViewModel) Activator.CreateInstance(TEMPLATE_TYPE, odv, currentPosition);
        }

        public static ParkingObjectViewModel CreateInstance(Odv odv, EvletroPosition currentPosition, bool showFavourite)
        {
            return (ParkingObjectViewModel)Activator.CreateInstance(TEMPLATE_TYPE, odv, currentPosition, showFavourite);
        }

        /// <summary>
        /// When the Odv has a ForeignKey it is used directly as ParkingOdv; otherwise the parking
        /// object is looked up by Id, and with neither, ParkingOdv stays null and the occupancy
        /// properties report nothing.
        /// </summary>
        public ParkingObjectViewModel(Odv odv, EvletroPosition currentPosition)
        {
            Name = odv.Name;
            if(odv.PlaceName != null)
            {
                Place = odv.PlaceName;
            }
            Id = odv.Id;
            Odv = odv;
            if(!string.IsNullOrEmpty(Odv.ForeignKey))
            {
                ParkingOdv = Odv;
            }
            else if(!string.IsNullOrEmpty(odv.Id))
            {
                ParkingOdv = ParkingManager.Instance.GetParkingObject(odv.Id);
            }
            if (currentPosition != null)
            {
                UpdateCurrentPosition(currentPosition);
            }
            FavouriteClickedCommand = new Command(ExecuteFavouriteClickedCommand);
        }

        /// <summary>
        /// Unlike the two-argument constructor, this one skips the ForeignKey check and looks
        /// ParkingOdv up by Id whenever the Id is non-empty, and it sets whether the favourite star
        /// shows.
        /// </summary>
        public ParkingObjectViewModel(Odv odv, EvletroPosition currentPosition, bool showFavourite)
        {
            Name = odv.Name;
            if (odv.PlaceName != null)
            {
                Place = odv.PlaceName;
            }
            Id = odv.Id;
            Odv = odv;
            IsFavouriteIconVisible = showFavourite;
            if (!string.IsNullOrEmpty(odv.Id))
            {
                ParkingOdv = ParkingManager.Instance.GetParkingObject(odv.Id);
            }
            if (currentPosition != null)
            {
                UpdateCurrentPosition(currentPosition);
            }
            FavouriteClickedCommand = new Command(ExecuteFavouriteClickedCommand);
        }

        /// <summary>
        /// Flips the flag before branching, so the branch acts on the new state: becoming a
        /// favourite adds the Odv to the profile, losing it removes it. Listeners are told after
        /// the profile changes, so a re-sort sees the stored state.
        /// </summary>
        private void ExecuteFavouriteClickedCommand(object obj)
        {
            IsFavourite = !IsFavourite;
            if (IsFavourite)
            {
                ProfileManager.Instance.UpdateFavouriteParkingObjs(Odv);
            } else
            {
                ProfileManager.Instance.RemoveFavouriteParkingObject(Odv);
            }
            NotifyFavouriteStatusChanged();
            NotifyContentChanged();
        }

        private void NotifyFavouriteStatusChanged()
        {
            FavouriteStatusChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Distances under 1000 are shown as metres; otherwise the value is divided by 1000 and
        /// rounded to two places, e.g. 850 gives "850 m" and 1234 gives 1.234, rounded to "1.23
        /// km", with the decimal mark from the current culture.
        /// </summary>
        public void UpdateCurrentPosition(EvletroPosition pos)
        {
            if(pos == null)
            {
                return;
            }
            DistanceUnrounded = Odv.DistanceTo(pos.Longitude, pos.Latitude);
            if (DistanceUnrounded < 1000)
            {
                DistanceRounded = DistanceUnrounded.ToString() + " m";
            }
            else
            {
                DistanceRounded = (Math.Round(Convert.ToDouble(DistanceUnrounded) / 1000, 2)).ToString() + " km";
            }
            IsDistanceRoundedVisible = true;
            NotifyContentChanged();
        }

        private ImageSource GetOccupancyIcon()
        {
            if(ParkingOdv == null)
            {
                return null;
            }
            return ParkingManager.Instance.GetOccupancyIcon(ParkingOdv);
        }

        /// <summary>
        /// Occupancy counts only if ParkingOdv, its detail and its real-time info all exist and
        /// OccupiedPlaces is not the -1 marker.
        /// </summary>
        private bool IsOccupancyAvailable()
        {
            if(ParkingOdv == null || ParkingOdv.CoordInfoDetail == null || ParkingOdv.CoordInfoDetail.RealTimeInfo == null)
            {
                return false;
            }
            if(ParkingOdv.CoordInfoDetail.RealTimeInfo.OccupiedPlaces == -1)
            {
                return false;
            }
            return true;
        }

        private int GetOccupancy()
        {
            if(!OccupancyAvailable)
            {
                return -1;
            }
            return ParkingOdv.CoordInfoDetail.RealTimeInfo.OccupiedPlaces;
        }
    }
}
