/*
 * Wraps one favourite line for a Xamarin.Forms view, exposing display text, an icon and two
 * commands derived from the wrapped FavouriteLine each time they are read. The constructor stores
 * the listener, line and mode and builds both commands. Tapping sends ITEM_SELECTED carrying the
 * line to the listener, while deleting removes the line from the profile's favourites and last
 * lines and then sends UPDATEHISTORY.
 */
using System;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.Lines
{
    public class FavouriteLineViewModel : ViewModel
    {
        public string AccessibilityName
        {
            get => FavouriteLine.Name;
        }

        public static readonly string TEMPLATEHISTORY = "TEMPLATEHISTORY";
        public static readonly string TEMPLATESEARCH = "TEMPLATESEARCH";

        public bool LineDescriptionVisibility { get; set; } = true;

        /// <summary>
        /// Only a null Description falls back to DestinationText; an empty string is returned as
        /// is.
        /// </summary>
        public string LineDescription => FavouriteLine.Description != null ? FavouriteLine.Description : FavouriteLine.DestinationText;

        public string LineNumber => FavouriteLine.Number;

        public bool ValidityVisibility { get; set; } = true;

        public string ValidityText
        {
            get
            {
                // A non-empty Valid wins; otherwise both ValidFrom and ValidTo must be non-empty,
                // else the result is an empty string.
                if (!string.IsNullOrEmpty(FavouriteLine.Valid))
                    return FavouriteLine.Valid;

                string tmp = "";
                if (!string.IsNullOrEmpty(FavouriteLine.ValidFrom) && !string.IsNullOrEmpty(FavouriteLine.ValidTo))
                {
                    // Each bound is parsed as yyyyMMdd and shown as a current-culture short date,
                    // joined by " - "; a value not matching that pattern makes ParseExact throw.
                    return DateTime.ParseExact(FavouriteLine.ValidFrom, "yyyyMMdd", null).ToString("d")
                        + " - " + DateTime.ParseExact(FavouriteLine.ValidTo, "yyyyMMdd", null).ToString("d");
                }

                return tmp;
            }
        }

        public ImageSource IconSource
        {
            get => ImageHelper.GetLineImageSource(FavouriteLine.Number, FavouriteLine.Net, FavouriteLine.MotTypeOrCode, FavouriteLine.Branch);
        }        

        public FavouriteLine FavouriteLine { get; set; }

        public string TemplateMode { get; set; }      

        public Command DeleteCommand { get; private set; }

        public Command ViewClickCommand { get; private set; }

        /// <summary>
        /// The derived properties don't guard against a null line, so line must be non-null before
        /// any of them is read.
        /// </summary>
        public FavouriteLineViewModel(ViewModelListener viewModelListener, FavouriteLine line, string mode)
        {
            ViewModelListener = viewModelListener;
            FavouriteLine = line;
            TemplateMode = mode;
            DeleteCommand = new Command(() => Delete());
            ViewClickCommand = new Command(() => HandleViewClicked());
        }

        private void HandleViewClicked()
        {
            if (ViewModelListener != null)
            {
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.ITEM_SELECTED);
                cmd.SetParameter(EvletroCommandParameter.LINE, FavouriteLine);
                ViewModelListener.OnCommandTriggered(this, cmd);                
            }
        }

        private void Delete()
        {
            // Removal runs even without a listener, and happens before the UPDATEHISTORY
            // notification.
            ProfileManager.Instance.RemoveFavouriteLine(FavouriteLine);
            ProfileManager.Instance.RemoveLastLine(FavouriteLine);
            if (ViewModelListener != null)
            {
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.UPDATEHISTORY);
                ViewModelListener.OnCommandTriggered(this, cmd);
            }
        }
    }
}
