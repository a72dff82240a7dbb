/*
 * Extends OdvViewModel for history rows whose Odv is a FavouriteOdv, adding pin, rename and
 * delete. Pin state is read from FavouriteOdv.IsPinned on each access, and HandleFavouriteClick
 * moves the point between the profile's favourites and its recent list, raises every binding and
 * then notifies the listener. A pinned point with a label shows that label as its name and the
 * full name below it. All commands go through SendCommand, which attaches the point as the ODV
 * parameter and sends nothing without a listener.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.Point
{
    /// <summary>
    /// A favourite or recently used point in the history list. The star pins or unpins it in the
    /// profile; delete removes it; the listener is told of each with a command.
    /// </summary>
    public class FavouriteOdvViewModel : OdvViewModel
    {
        /// <summary>
        /// Hides the base field, so CreateInstance here builds this type; a replacement needs a
        /// public parameterless constructor and must cast to FavouriteOdvViewModel.
        /// </summary>
        public static new Type TEMPLATE_TYPE = typeof(FavouriteOdvViewModel);

        public static new FavouriteOdvViewModel CreateInstance()
        {
            return (FavouriteOdvViewModel)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public FavouriteOdv FavouriteOdv
        {
            // The as-cast yields null when Odv is not a FavouriteOdv, and nearly every member
            // below dereferences it; setting goes through Odv, which raises all bindings.
            get { return Odv as FavouriteOdv; }
            set { Odv = value; }
        }

        /// <summary>
        /// Hides the line and platform filters of the point, e.g. where no departures are chosen.
        /// </summary>
        public bool IgnoreLineAndPlatformFilter { get; set; }

        public bool IsPinned
        {
            get { return FavouriteOdv.IsPinned; }
        }

        public override string NameText
        {
            // Example: pinned with label 'Home' shows 'Home' above the full name; unpinned or
            // unlabelled shows the name above the place name.
            get { return IsPinned && !string.IsNullOrEmpty(FavouriteOdv.Label) ? FavouriteOdv.Label : FavouriteOdv.Name; }
        }

        public override string PlaceNameText
        {
            get { return IsPinned && !string.IsNullOrEmpty(FavouriteOdv.Label) ? FavouriteOdv.FullName : FavouriteOdv.PlaceName; }
        }

        public ImageSource FavouriteIconSource
        {
            get { return ImageHelper.GetImageSource(IsPinned ? "star_filled" : "star_empty"); }
        }

        public string FavouriteIconAccessibilityName
        {
            get { return I18n.Get(IsPinned ? "Accessibility_Unfavourite" : "Accessibility_Favourite"); }
        }

        public bool IsLineAndPlatformFilterLayoutVisible
        {
            // Shown only when not suppressed and at least one filter yields text.
            get { return !IgnoreLineAndPlatformFilter && (LineFilterText.Length > 0 || PlatformFilterText.Length > 0); }
        }

        public string LineFilterText
        {
            // A missing filter setting or filter gives an empty string, which counts as no filter.
            get { return FilterText(FavouriteOdv.DepartureFilterSetting?.LineFilter); }
        }

        public string PlatformFilterText
        {
            get { return FilterText(FavouriteOdv.DepartureFilterSetting?.PlatformFilter); }
        }

        public override string AccessibilityName
        {
            get { return NameText + ", " + PlaceNameText; }
        }

        private Command _favouriteClickCommand;
        public ICommand FavouriteClickCommand
        {
            get
            {
                if (_favouriteClickCommand == null)
                {
                    // Commands are created on first read and then reused, so every binding gets
                    // the same instance.
                    _favouriteClickCommand = new Command(() => HandleFavouriteClick());
                }
                return _favouriteClickCommand;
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
                    // Rename changes nothing here; it only sends RENAME with the point.
                    _renameCommand = new Command(() => SendCommand(new EvletroCommand(EvletroCommandAction.RENAME)));
                }
                return _renameCommand;
            }
        }

        protected override void HandleViewClick()
        {
            var command = new EvletroCommand(EvletroCommandAction.ITEM_SELECTED);
            if (IsPinned)
            {
                // PINNED is set only for pinned points, so its absence means not pinned.
                command.SetParameter(EvletroCommandParameter.PINNED, true);
            }
            SendCommand(command);
        }

        private void HandleFavouriteClick()
        {
            if (IsPinned)
            {
                // Unpinning removes the favourite and then records the point as a recent one, so
                // it stays in the history; the flag is cleared before UpdateLastOdv, so that call
                // sees it unpinned.
                ProfileManager.Instance.RemoveFavouriteOdv(FavouriteOdv);
                FavouriteOdv.IsPinned = false;
                ProfileManager.Instance.UpdateLastOdv(FavouriteOdv);
            }
            else
            {
                FavouriteOdv.IsPinned = true;
                // The flag is set before saving, and the existing label is kept, or an empty
                // string is used when there is none.
                ProfileManager.Instance.UpdateFavouriteOdv(FavouriteOdv, FavouriteOdv.Label ?? "");
            }
            // An empty name raises every property, since the star, the name, the place text and
            // the accessibility text all depend on IsPinned.
            OnPropertyChanged(string.Empty);
            SendCommand(new EvletroCommand(EvletroCommandAction.FAVOURITE));
        }

        private void HandleDelete()
        {
            // A pinned point is removed from the favourites as well as from the recent list.
            if (IsPinned)
            {
                ProfileManager.Instance.RemoveFavouriteOdv(FavouriteOdv);
            }
            ProfileManager.Instance.RemoveLastOdv(FavouriteOdv);
            SendCommand(new EvletroCommand(EvletroCommandAction.DELETE));
        }

        private void SendCommand(EvletroCommand command)
        {
            if (ViewModelListener != null)
            {
                command.SetParameter(EvletroCommandParameter.ODV, FavouriteOdv);
                ViewModelListener.OnCommandTriggered(this, command);
            }
        }

        private static string FilterText(System.Collections.Generic.Dictionary<string, string> filter)
        {
            // Only values count and repeats are dropped; e.g. values S1, S1, S2 give 'S1, S2'.
            return filter == null ? "" : string.Join(", ", filter.Values.Distinct());
        }
    }
}
