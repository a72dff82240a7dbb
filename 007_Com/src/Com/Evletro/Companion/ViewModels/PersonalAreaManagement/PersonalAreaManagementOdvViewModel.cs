using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.PersonalAreaManagement
{
    /// <summary>
    /// One point of the personal area on the page that arranges them: its label and stop, or the
    /// hint to choose one while it is still a placeholder, and the buttons to move it up or down.
    /// Taps, moves and delete are sent to the listener; delete also removes the point from the
    /// profile.
    /// </summary>
    public class PersonalAreaManagementOdvViewModel : ViewModel
    {
        public PersonalAreaManagementOdvViewModel(FavouriteOdv favouriteOdv)
        {
            FavouriteOdv = favouriteOdv;
            ViewClickCommand = new Command(() => SendCommand(EvletroCommandAction.ITEM_SELECTED));
            MoveUpCommand = new Command(() => SendCommand(EvletroCommandAction.MOVEUP));
            MoveDownCommand = new Command(() => SendCommand(EvletroCommandAction.MOVEDOWN));
            DeleteCommand = new Command(() =>
            {
                ProfileManager.Instance.RemoveFavouriteOdvPersonalArea(FavouriteOdv);
                SendCommand(EvletroCommandAction.DELETE);
            });
        }

        public FavouriteOdv FavouriteOdv { get; private set; }

        public ICommand ViewClickCommand { get; private set; }

        public ICommand MoveUpCommand { get; private set; }

        public ICommand MoveDownCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        public string Label
        {
            get { return FavouriteOdv.Label ?? FavouriteOdv.Name; }
        }

        /// <summary>
        /// A placeholder stands where no point has been chosen yet.
        /// </summary>
        public bool ShowSelectOdvHint
        {
            get { return FavouriteOdv.IsDummy; }
        }

        public bool ShowOdv
        {
            get { return !FavouriteOdv.IsDummy; }
        }

        public string SelectOdvHint
        {
            get { return I18n.Get("PersonalArea_SelectOdvHint"); }
        }

        public string AccessibilityNameNoOdvselected
        {
            get { return Label + ", " + SelectOdvHint; }
        }

        public string Name
        {
            get { return FavouriteOdv.Name; }
        }

        public string PlaceName
        {
            get { return FavouriteOdv.PlaceName; }
        }

        public string AccessibilityName
        {
            get { return Label + ", " + FavouriteOdv.FullName; }
        }

        public ImageSource OdvIcon
        {
            get { return FavouriteOdv.IsDummy ? null : ImageHelper.GetOdvIconSource(FavouriteOdv); }
        }

        public ImageSource MoveUp
        {
            get { return ImageHelper.GetImageSource("arrow_up"); }
        }

        public ImageSource MoveDown
        {
            get { return ImageHelper.GetImageSource("arrow_down"); }
        }

        public string AccessibilityNameMoveUp
        {
            get { return I18n.Get("Accessibility_MoveUp"); }
        }

        public string AccessibilityNameMoveDown
        {
            get { return I18n.Get("Accessibility_MoveDown"); }
        }

        private void SendCommand(EvletroCommandAction action)
        {
            if (ViewModelListener != null)
            {
                var command = new EvletroCommand(action);
                command.SetParameter(EvletroCommandParameter.ODV, FavouriteOdv);
                ViewModelListener.OnCommandTriggered(this, command);
            }
        }
    }
}
