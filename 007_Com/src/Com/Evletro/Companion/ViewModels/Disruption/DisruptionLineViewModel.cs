/*
 * Wraps a Line with its notes and reports for binding in the disruption list, and derives names,
 * counts, icons and accessibility text on each read. The favourite state starts unset with an
 * empty star. SetFavourite shows it as set without writing to the profile, while the star command
 * stores the change in ProfileManager, broadcasts FavouriteUpdated on MessagingCenter and then
 * notifies the listener. Line must not be null, since most getters read it directly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.Disruption
{
    /// <summary>
    /// One line of the disruption list with its notes and community reports. The star marks the
    /// line as a favourite in the profile; the listener is told with a FAVOURITE command.
    /// </summary>
    public class DisruptionLineViewModel : ViewModel
    {
        /// <summary>
        /// Hides the base class field; CreateInstance builds whatever type it holds through its
        /// four-argument constructor.
        /// </summary>
        public static new Type TEMPLATE_TYPE = typeof(DisruptionLineViewModel);

        public static DisruptionLineViewModel CreateInstance(Line line, List<Note> notes, List<Report> reports, ViewModelListener listener)
        {
            return (DisruptionLineViewModel)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { line, notes, reports, listener });
        }

        private bool _isFavourite;
        private ImageSource _favouriteSource;

        public DisruptionLineViewModel(Line line, List<Note> notes, List<Report> reports, ViewModelListener listener)
        {
            Line = line;
            // Notes defaults to an empty list, but Reports keeps a null. HasReports is fixed here
            // from the list given, so setting Reports later does not change it.
            Notes = notes ?? new List<Note>();
            Reports = reports;
            HasReports = reports != null && reports.Count > 0;
            ViewModelListener = listener;
            _favouriteSource = ImageHelper.GetImageSource("star_empty");
            OnFavouriteClickCommand = new Command(() => ToggleFavourite());
        }

        public Line Line { get; private set; }

        public List<Note> Notes { get; set; }

        public List<Report> Reports { get; set; }

        public bool HasReports { get; set; }

        public int NoteCount
        {
            get { return Notes == null ? 0 : Notes.Count; }
        }

        public int ReportCount
        {
            get { return Reports == null ? 0 : Reports.Count; }
        }

        public int MotTypeOrCode
        {
            get { return Line.MotTypeOrCode; }
        }

        public string LineNumber
        {
            get { return Line.Number ?? ""; }
        }

        public string LineName
        {
            // Falls back to the line number, which is itself an empty string when the line has no
            // number.
            get { return Line.Name ?? LineNumber; }
        }

        /// <summary>
        /// The entry of the general notes (code -99 and below) has no line icon and no star.
        /// </summary>
        public bool IsGeneralNotes
        {
            get { return MotTypeOrCode <= -99; }
        }

        public bool IsIconVisible
        {
            get { return !IsGeneralNotes; }
        }

        public ImageSource IconSource
        {
            get { return IsGeneralNotes ? null : ImageHelper.GetLineImageSource(Line.Number, Line.Net, Line.MotTypeOrCode, Line.Branch); }
        }

        public bool IsFavourite
        {
            get { return _isFavourite; }
            // Raises only its own change. The accessibility name that depends on it is refreshed
            // by the FavouriteSource setter, so IsFavourite has to be set before FavouriteSource
            // for that name to update.
            set
            {
                _isFavourite = value;
                OnPropertyChanged(nameof(IsFavourite));
            }
        }

        public ImageSource FavouriteSource
        {
            get { return _favouriteSource; }
            set
            {
                _favouriteSource = value;
                OnPropertyChanged(nameof(FavouriteSource));
                OnPropertyChanged(nameof(IsFavouriteIconVisible));
                OnPropertyChanged(nameof(FavouriteIconAccessibilityName));
            }
        }

        public bool IsFavouriteIconVisible
        {
            get { return FavouriteSource != null; }
        }

        public string FavouriteIconAccessibilityName
        {
            get { return I18n.Get(IsFavourite ? "Accessibility_Unfavourite" : "Accessibility_Favourite"); }
        }

        public string NoteDisruptionText
        {
            // Counts of 0 and 1 take the singular text and 2 or more the plural, so three notes
            // give "3 " followed by the plural word.
            get { return NoteCount + " " + I18n.Get(NoteCount > 1 ? "Disruption_Type_Plural" : "Disruption_Type_Singular"); }
        }

        public string ReportDisruptionText
        {
            get { return ReportCount + " " + I18n.Get("MobileCommunity_Reports"); }
        }

        public bool IsReportVisible
        {
            // Needs both the flag set in the constructor and a non-empty current list.
            get { return HasReports && ReportCount > 0; }
        }

        public string AccessibilityName
        {
            get { return LineName + ", " + NoteDisruptionText + (IsReportVisible ? ", " + ReportDisruptionText : ""); }
        }

        public ICommand OnFavouriteClickCommand { get; private set; }

        public void SetFavourite()
        {
            IsFavourite = true;
            FavouriteSource = ImageHelper.GetImageSource("star_filled");
        }

        private void ToggleFavourite()
        {
            // The general-notes row ignores the star, so nothing is stored or sent for it.
            if (IsGeneralNotes)
            {
                return;
            }
            if (IsFavourite)
            {
                ProfileManager.Instance.RemoveFavouriteDisruptionLine(Line);
                IsFavourite = false;
                FavouriteSource = ImageHelper.GetImageSource("star_empty");
            }
            else
            {
                ProfileManager.Instance.UpdateFavouriteDisruptionLine(Line);
                SetFavourite();
            }

            // The broadcast goes out after the profile and the star have changed, and only then
            // does the listener get the FAVOURITE command.
            MessagingCenter.Send(this, "FavouriteUpdated");
            ViewModelListener?.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.FAVOURITE));
        }
    }
}
