/*
 * Wraps one saved trip (origin, optional vias, destination) as a list row. It exposes icons, texts
 * and spoken accessibility strings derived from that trip, plus commands for select, delete,
 * rename and favourite toggle. Each command is created on first read and calls a private handler.
 * Each handler first changes the profile store where needed, then tells the ViewModelListener
 * through an EvletroCommand that carries the trip under the TRIP parameter. Favourite state lives
 * in FavouriteConnection.IsPinned and in two cached fields, which the toggle handler overwrites
 * after changing the profile. Equality and hashing delegate to the trip's EFA comparison, so two
 * view models of the same trip compare equal.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Storage;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Companion.ViewModels.Trips
{
    public class FavouriteConnectionViewModel : ViewModel
    {
        /// <summary>
        /// Hides the base member; CreateInstance builds whatever type is stored here, so a derived
        /// class can be substituted by assigning it. That type needs a public constructor taking a
        /// connection and a listener.
        /// </summary>
        public static new Type TEMPLATE_TYPE = typeof(FavouriteConnectionViewModel);

        public FavouriteConnectionViewModel(Com.Evletro.Common.Profile.FavouriteConnection conn, ViewModelListener listener)
        {
            FavouriteConnection = conn;
            ViewModelListener = listener;
        }

        public static FavouriteConnectionViewModel CreateInstance(Com.Evletro.Common.Profile.FavouriteConnection conn, ViewModelListener listener)
        {
            // Activator selects the constructor by the runtime argument types; a substituted type
            // without such a constructor throws at runtime, and the cast throws if the type does
            // not derive from this class.
            return (FavouriteConnectionViewModel)Activator.CreateInstance(TEMPLATE_TYPE, conn, listener);
        }

        public Com.Evletro.Common.Profile.FavouriteConnection FavouriteConnection { get; set; }

        private Command _viewClickedCommand;
        /// <summary>
        /// Created once and reused, so every binding sees the same command instance; the other
        /// three commands follow the same pattern.
        /// </summary>
        public ICommand ViewClickCommand
        {
            get
            {
                if (_viewClickedCommand == null)
                {
                    _viewClickedCommand = new Command(() => HandleViewClick());
                }
                return _viewClickedCommand;
            }
        }

        private Command _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    _deleteCommand = new Command(() => HandleDelete());
                }
                return _deleteCommand;
            }
        }

        private Command _renameCommand;
        public ICommand RenameCommand
        {
            get
            {
                if (_renameCommand == null)
                {
                    _renameCommand = new Command(() => HandleRename());
                }
                return _renameCommand;
            }
        }

        private Command _favouriteClickCommand;
        public ICommand FavouriteClickCommand
        {
            get
            {
                if (_favouriteClickCommand == null)
                {
                    _favouriteClickCommand = new Command(() => HandleFavouriteClick());
                }
                return _favouriteClickCommand;
            }
        }
        
        /// <summary>
        /// Recomputed on every read with a fixed priority. When the config flag is on and MajorMot
        /// is not -1, an existing icon named "mot_" plus the number is used; MajorMot 5 gives
        /// "mot_5". Otherwise a mode-sharer point gets its ODV icon. A park object uses IconName
        /// without an existence check. Any other point uses IconName only if it is non-empty and
        /// exists. The final fallback is an icon chosen by Type.
        /// </summary>
        public virtual ImageSource DestinationIconSource
        {
            get
            {
                if (AppConfig.Instance.OdvView_UseMajorMOTForIcon)
                {
                    if (FavouriteConnection.Destination.MajorMot != -1)
                    {
                        if (ImageHelper.IconExists("mot_" + FavouriteConnection.Destination.MajorMot.ToString()))
                        {
                            return ImageHelper.GetImageSource("mot_" + FavouriteConnection.Destination.MajorMot.ToString(), false);
                        }
                    }
                }
                if (FavouriteConnection.Destination.IsModeSharer())
                {
                    return ImageHelper.GetOdvIconSource(FavouriteConnection.Destination);
                }
                if (FavouriteConnection.Destination.IsParkObj()) {
                    return ImageHelper.GetImageSource(FavouriteConnection.Destination.IconName);
                } else if (!string.IsNullOrEmpty(FavouriteConnection.Destination.IconName) && ImageHelper.IconExists(FavouriteConnection.Destination.IconName)) {
                    return ImageHelper.GetImageSource(FavouriteConnection.Destination.IconName);
                }
                return ImageHelper.GetImageSource(FavouriteConnection.Destination.Type);
            }
        }

        private ImageSource _favouriteIconSource;
        public ImageSource FavouriteIconSource
        {
            get
            {
                // Cached from IsPinned on first read; a later change to IsPinned alone does not
                // refresh it, which is why HandleFavouriteClick assigns the setter explicitly.
                if (_favouriteIconSource == null)
                {
                    if (FavouriteConnection.IsPinned)
                    {
                        _favouriteIconSource = ImageHelper.GetImageSource("star_filled");
                    }
                    else
                    {
                        _favouriteIconSource = ImageHelper.GetImageSource("star_empty");
                    }
                }
                return _favouriteIconSource;
            }
            /*
                In certain cases OnPropertyChanged(nameof(FavouriteIconSource)) can lead to an endless recursive call,
                so the change is signalled for all properties instead.
            */
            set
            {
                _favouriteIconSource = value;
                // An empty property name makes every binding reread, so label visibility and label
                // text refresh too.
                OnPropertyChanged(string.Empty);
            }
        }

        private string _favouriteIconAccessibilityName;
        public string FavouriteIconAccessibilityName
        {
            get
            {
                // Cached like the icon; the text names the action a tap would perform, so a pinned
                // trip reads as Unfavourite.
                if (_favouriteIconAccessibilityName == null)
                {
                    if (FavouriteConnection.IsPinned)
                    {
                        _favouriteIconAccessibilityName = I18n.Get("Accessibility_Unfavourite");
                    }
                    else
                    {
                        _favouriteIconAccessibilityName = I18n.Get("Accessibility_Favourite");
                    }
                }
                return _favouriteIconAccessibilityName;
            }
            set
            {
                _favouriteIconAccessibilityName = value;
                OnPropertyChanged(nameof(FavouriteIconAccessibilityName));
            }
        }

        /// <summary>
        /// Never changed inside this class, so the star stays visible unless a caller sets this to
        /// false.
        /// </summary>
        public Boolean IsFavouriteIconVisible { get; set; } = true;

        public Boolean IsLabelTextVisible
        {
            get
            {
                // The label row shows only for pinned trips whose label is non-null and non-empty;
                // an unpinned trip hides its label even if one is stored.
                return FavouriteConnection.IsPinned && FavouriteConnection.Label != null && FavouriteConnection.Label.Length > 0;
            }
        }

        public Boolean IsViaVisible
        {
            get
            {
                return FavouriteConnection.Vias != null && FavouriteConnection.Vias.Count > 0 ;
            }
        }

        public String LabelText
        {
            get
            {
                // A null label becomes an empty string so bindings never receive null.
                if (FavouriteConnection.Label == null)
                {
                    return "";
                }
                return FavouriteConnection.Label;
            }
        }

        /// <summary>
        /// Same priority order as DestinationIconSource, applied to the origin point.
        /// </summary>
        public virtual ImageSource OriginIconSource
        {
            get
            {
                if (AppConfig.Instance.OdvView_UseMajorMOTForIcon)
                {
                    if (FavouriteConnection.Origin.MajorMot != -1)
                    {
                        if (ImageHelper.IconExists("mot_" + FavouriteConnection.Origin.MajorMot.ToString()))
                        {
                            return ImageHelper.GetImageSource("mot_" + FavouriteConnection.Origin.MajorMot.ToString(), false);
                        }
                    }
                }
                if (FavouriteConnection.Origin.IsModeSharer())
                {
                    return ImageHelper.GetOdvIconSource(FavouriteConnection.Origin);
                }
                if (FavouriteConnection.Origin.IsParkObj())
                {
                    return ImageHelper.GetImageSource(FavouriteConnection.Origin.IconName);
                }
                else if (!string.IsNullOrEmpty(FavouriteConnection.Origin.IconName) && ImageHelper.IconExists(FavouriteConnection.Origin.IconName))
                {
                    return ImageHelper.GetImageSource(FavouriteConnection.Origin.IconName);
                }
                return ImageHelper.GetImageSource(FavouriteConnection.Origin.Type);
            }
        }

        public virtual FormattedString OriginText
        {
            get
            {
                return FavouriteConnection.Origin.FullName;
            }
        }

        public virtual FormattedString ViaText
        {
            get
            {
                // Only the first via is shown; any further vias are ignored here and in
                // AccessibilityName.
                if (IsViaVisible)
                {
                    return FavouriteConnection.Vias[0].Point.FullName;
                }
                return "";
            }
        }

        public virtual FormattedString DestinationText
        {
            get
            {
                return FavouriteConnection.Destination.FullName;
            }
        }

        public virtual FormattedString OriginMotIconText
        {
            get
            {
                // The resource key is "Accessibility_MOT_" with Type appended; a null Type yields
                // an empty string instead of a lookup.
                if (FavouriteConnection.Origin.Type != null)
                {
                    return I18n.Get("Accessibility_MOT_" + FavouriteConnection.Origin.Type);
                }
                return "";
            }
        }

        public virtual FormattedString ViaMotIconText
        {
            get
            {
                if (IsViaVisible && FavouriteConnection.Origin.Type != null)
                {
                    return I18n.Get("Accessibility_MOT_" + FavouriteConnection.Origin.Type);
                }
                return "";
            }
        }

        public virtual FormattedString DestinationMotIconText
        {
            get
            {
                if (FavouriteConnection.Destination.Type != null)
                {
                    return I18n.Get("Accessibility_MOT_" + FavouriteConnection.Destination.Type);
                }
                return "";
            }
        }

        /// <summary>
        /// Non-matching types and null give false; otherwise equality is decided only by the
        /// wrapped trips, so GetHashCode must use the matching EFA hash to keep hash-based
        /// collections consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is FavouriteConnectionViewModel))
            {
                return false;
            }

            FavouriteConnectionViewModel favConnViewModel = (FavouriteConnectionViewModel)obj;
            return FavouriteConnection.EqualsForEFA(favConnViewModel.FavouriteConnection);
        }

        public override int GetHashCode()
        {
            return FavouriteConnection.GetHashCodeForEfa();
        }

        /// <summary>
        /// A favourite trip is removed from both favourites and last trips; any other trip only
        /// from last trips. Cached result files are then deleted, and only after that is the
        /// listener sent a DELETE command.
        /// </summary>
        private void HandleDelete()
        {
            if (ProfileManager.Instance.IsFavouriteTrip(FavouriteConnection))
            {
                ProfileManager.Instance.RemoveFavouriteTrips(FavouriteConnection);
                ProfileManager.Instance.RemoveLastTrips(FavouriteConnection);
			}
            else
            {
                ProfileManager.Instance.RemoveLastTrips(FavouriteConnection);
            }

            RemoveSavedLastTrip();

            if (ViewModelListener != null)
            {
                var command = new EvletroCommand(EvletroCommandAction.DELETE);
                command.SetParameter(EvletroCommandParameter.TRIP, FavouriteConnection);
                ViewModelListener.OnCommandTriggered(this, command);
			}

        }

        void RemoveSavedLastTrip()
        {
            // The base key covers origin, destination and vias. Each controller then prefixes its
            // own key and the separator, and the file name is that full key's hash code plus
            // ".xml" in the "lastresults" folder.
            var lastTripKey = TripHelper.GetLastTripResultKeyWithoutControllerKey(FavouriteConnection.Origin, FavouriteConnection.Destination, FavouriteConnection.Vias);

            var categoryControllerList = AppConfig.Instance.TripCategoryControllerFactory.GetTripCategoryControllerList();
            // Without a controller list no cached file is touched.
            if (categoryControllerList == null)
            {
                return;
            }

            foreach (var controller in categoryControllerList)
            {
                var key = controller.Key + TripHelper.TripKeySeperator + lastTripKey;
                // Each deletion has its own try block, so one failing file does not stop the rest;
                // failures are only logged.
                try
                {
                    DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).DeleteFile("lastresults", key.GetHashCode().ToString() + ".xml");
                }
                catch (Exception ex)
                {
                    EvletroLogger.e($"Error while deleting last results: {ex}");
                }
            }
        }

       /// <summary>
       /// The rename itself is left to the listener; this only forwards a RENAME command with the
       /// trip.
       /// </summary>
       private void HandleRename()
        {
            if (ViewModelListener != null)
            {
                var command = new EvletroCommand(EvletroCommandAction.RENAME);
                command.SetParameter(EvletroCommandParameter.TRIP, FavouriteConnection);
                ViewModelListener.OnCommandTriggered(this, command);
            }
        }

        /// <summary>
        /// Whether the trip counts as a favourite is asked of the profile store, not read from
        /// IsPinned.
        /// </summary>
        private void HandleFavouriteClick()
        {
            if (FavouriteConnection == null)
            {
                return;
            }

            if (ProfileManager.Instance.IsFavouriteTrip(FavouriteConnection))
            {
                ProfileManager.Instance.RemoveFavouriteTrips(FavouriteConnection);
                FavouriteConnection.IsPinned = false;
                // Unpin path: remove from favourites, clear IsPinned, show the empty star and
                // re-add the trip as a last trip, with vias when it has any. The icon setter
                // raises a change for all properties.
                FavouriteIconSource = ImageHelper.GetImageSource("star_empty");
                if (FavouriteConnection.Vias != null && FavouriteConnection.Vias.Count > 0)
                {
                    ProfileManager.Instance.UpdateLastTrip(FavouriteConnection.Origin, FavouriteConnection.Destination, FavouriteConnection.Vias);
                }
                else
                {
					ProfileManager.Instance.UpdateLastTrip(FavouriteConnection.Origin, FavouriteConnection.Destination);
                }
                // A stored label is cleared, its two bindings are refreshed, and the listener gets
                // UPDATEHISTORY so the history list can update.
                if (!string.IsNullOrEmpty(FavouriteConnection.Label))
                {
                    FavouriteConnection.Label = "";
					OnPropertyChanged(nameof(IsLabelTextVisible));
                    OnPropertyChanged(nameof(LabelText));
                    var commandupdatehistory = new EvletroCommand(EvletroCommandAction.UPDATEHISTORY);
                    commandupdatehistory.SetParameter(EvletroCommandParameter.TRIP, FavouriteConnection);
					ViewModelListener.OnCommandTriggered(this, commandupdatehistory);
				}
                FavouriteIconAccessibilityName = I18n.Get("Accessibility_Favourite");
            }
            else
            {
                // Pin path: stores the trip as a favourite with an empty label, then shows the
                // filled star.
                Com.Evletro.Common.Profile.ProfileManager.Instance.UpdateFavouriteTrip(FavouriteConnection.Origin, FavouriteConnection.Destination, FavouriteConnection.Vias, "");
                FavouriteIconSource = ImageHelper.GetImageSource("star_filled");
                if(AppConfig.Instance.UseUserTrackingAnalyticsEvents){
                    var parameter = new System.Collections.Generic.Dictionary<string, string>();
                    // The null-conditional reads send a null station name when an endpoint is
                    // missing instead of throwing.
                    parameter.Add(AnalyticsUserTrackingParameter.START_STATION, FavouriteConnection.Origin?.FullName);
                    parameter.Add(AnalyticsUserTrackingParameter.END_STATION, FavouriteConnection.Destination?.FullName);
                    AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.JOURNEY_FAVOURITE, parameter);
                }
                FavouriteIconAccessibilityName = I18n.Get("Accessibility_Unfavourite");
            }

            // FAVOURITE is sent after either path, so the listener learns of both pinning and
            // unpinning.
            if (ViewModelListener != null)
            {
                var command = new EvletroCommand(EvletroCommandAction.FAVOURITE);
                command.SetParameter(EvletroCommandParameter.TRIP, FavouriteConnection);
                ViewModelListener.OnCommandTriggered(this, command);
            }

        }

        public void HandleViewClick()
        {

            if (ViewModelListener != null)
            {
                var command = new EvletroCommand(EvletroCommandAction.ITEM_SELECTED);
                command.SetParameter(EvletroCommandParameter.TRIP, FavouriteConnection);
                if(FavouriteConnection.IsPinned) 
                {
                    // PINNED is added only for pinned trips, so the listener can tell them apart
                    // by whether that parameter is present.
                    command.SetParameter(EvletroCommandParameter.PINNED, FavouriteConnection);
                }
                ViewModelListener.OnCommandTriggered(this, command);
            }
        }

        public string AccessibilityName
        {
            get
            {
                // The spoken order is: origin mode, origin name, "to", destination mode,
                // destination name, then the via mode and name only when a via exists, then the
                // double-tap hint.
                StringBuilder sb = new StringBuilder();
                sb.Append(OriginMotIconText);
                sb.Append(", ");
                sb.Append(OriginText);
                sb.Append(", ");
                sb.Append(I18n.Get("Accessibility_To"));
                sb.Append(" ");
                sb.Append(DestinationMotIconText);
                sb.Append(", ");
                sb.Append(DestinationText);
                sb.Append(", ");
                sb.Append(" ");
                if (IsViaVisible) 
                {
                    sb.Append(I18n.Get("Accessibility_Via"));
                    sb.Append(" ");
                    sb.Append(ViaMotIconText);
                    sb.Append(", ");
                    sb.Append(ViaText);
                }
                sb.Append(I18n.Get("Accessibility_DoubleTapToSelect"));
                return sb.ToString();
            }
        }
    }
}
