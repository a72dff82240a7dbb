/*
 * Builds the disruption list for a page from notes and mobile community reports held by
 * AddInfoManager. Items are grouped by line into DisruptionLineViewModel objects, marked as
 * favourites from the profile, sorted and passed through the configured filters. The constructor
 * caches both lists and subscribes to AddInfoManager refresh events, and each refresh replaces the
 * matching cache and sends UPDATE to the PageControllerListener. Search runs in two steps:
 * OnSearchChanged stores the text and collects matching global lines, then
 * GetDisruptionLinesForSearch builds its result from those hits plus matching note lines.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

using Com.Evletro.Common.Page;
using Com.Evletro.Common.ViewModels;

using System.Linq;
using System;

using Com.Evletro.Common.Util;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;

using Com.Evletro.Companion.ViewModels.Disruption;

using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Efa.Views.Disruption;

using Com.Evletro.Companion.Efa.Views.Disruption;
using Com.Evletro.Companion.Util;

namespace Com.Evletro.Companion.Controller.Page
{
    public class DisruptionPageController : ViewModelListener
    {
        #region Fields

        /// <summary>
        /// CreateInstance constructs whatever type this field holds, so the type placed here must
        /// derive from DisruptionPageController and take a PageControllerListener constructor
        /// argument, or activation or the cast fails.
        /// </summary>
        public static System.Type TEMPLATE_TYPE = typeof(DisruptionPageController);

        /// <summary>
        /// Holds the collection last returned by GetFilteredDisruptionLines, after every filter has
        /// run on it.
        /// </summary>
        private ObservableCollection<DisruptionLineViewModel> _filteredObserverableCollectionDisruptionLine;

        /// <summary>
        /// Cached notes, replaced in OnNotesRefreshed. They may be null or empty, which
        /// GetDisruptionLines treats as having no notes.
        /// </summary>
        private List<Note> _noteList;

        private ObservableCollection<DisruptionLineViewModel> _disruptionLines;

        private PageControllerListener _pageControllerListener;

        /// <summary>
        /// Cached reports, replaced in OnReportsRefreshed. Those events are only subscribed when a
        /// mobile community base URL is configured.
        /// </summary>
        private List<Report> _reportList;

        /// <summary>
        /// Lines from GlobalDataManager.Instance.Lines that matched the last search text. They are
        /// the same objects, not copies, and are cleared on every OnSearchChanged.
        /// </summary>
        private List<Line> _searchLineHits = new List<Line>();

        private string _searchText;
        #endregion

        #region Constructors
        /// <summary>
        /// The listener is passed as the single constructor argument, so the constructor chosen is
        /// the one taking a PageControllerListener.
        /// </summary>
        public static DisruptionPageController CreateInstance(PageControllerListener listener)
        {
            return (DisruptionPageController)System.Activator.CreateInstance(TEMPLATE_TYPE, new object[] { listener });
        }

        public DisruptionPageController(PageControllerListener listener)
        {
            // Both lists are read before any event is subscribed, so the first build works even if
            // no refresh event ever fires.
            _noteList = GetNoteListFromAddInfoManager();
            _reportList = GetReportListFromAddInfoManager();

            MotFilter = new List<bool> { false, false, false, false };
            DateFilter = "current";

            _pageControllerListener = listener;

            AddInfoManager.Instance.OnNotesRefreshed += OnNotesRefreshed;
            AddInfoManager.Instance.OnNotesRefreshError += OnNotesRefreshError;

            // Without a base URL the report handlers are never attached, and _reportList keeps
            // whatever was fetched at construction.
            if (!string.IsNullOrEmpty(AppConfig.Instance.MobileCommunity_BaseUrl))
            {
                AddInfoManager.Instance.OnMobileCommunityReportsRefreshed += OnReportsRefreshed;
                AddInfoManager.Instance.OnMobileCommunityReportsRefreshedError += OnReportsRefreshError;
            }
        }
        #endregion

        #region Methods

        /*
         * Get Filtered List of DispruptionLines (Filter: Favourites first, alphabetically ordered)
         */
        public ObservableCollection<DisruptionLineViewModel> GetFilteredDisruptionLines()
        {
            // The null result from GetDisruptionLines, when there are neither notes nor reports,
            // is passed straight back to the caller instead of an empty collection.
            _disruptionLines = GetDisruptionLines(_noteList, _reportList);
            if (_disruptionLines == null)
            {
                return null;
            }

            // LINQ ordering is stable, so after the favourite sort below the comparer order is
            // kept within each group. For example, comparer order A, B(fav), C, D(fav) becomes B,
            // D, A, C.
            _disruptionLines = new ObservableCollection<DisruptionLineViewModel>(
                _disruptionLines.OrderBy(x => x, CompanionAppConfig.Instance.Custom_Disruption_Line_Comparer)
            );

            _disruptionLines = new ObservableCollection<DisruptionLineViewModel>(
                _disruptionLines.OrderByDescending(item => item.IsFavourite)
            );

            _filteredObserverableCollectionDisruptionLine = new ObservableCollection<DisruptionLineViewModel>(_disruptionLines);

            //Apply Filters
            foreach(IDisruptionFilter line in CompanionAppConfig.Instance.DisruptionFilter)
            {
                // Each configured filter receives the same collection in turn, so a later filter
                // only sees what earlier ones left in it.
                line.Filter(_filteredObserverableCollectionDisruptionLine);
            }

            // Update runs before Filter so the provider filter works on its current state for this
            // build.
            if (AppConfig.Instance.Disruptions_Fragment_ShowProviderChoice)
            {
                var filter = CompanionAppConfig.Instance.DisruptionProviderFilter;
                filter.Update();
                filter.Filter(_filteredObserverableCollectionDisruptionLine);
            }


            return _filteredObserverableCollectionDisruptionLine;
        }

        /**
         * Builds the List of DisruptionLines, based on the filter criteria: favourites first, alphabetically ordered.
         */
        private ObservableCollection<DisruptionLineViewModel> GetDisruptionLines(List<Note> noteList, List<Report> reportList)

        {
            // Returns null only when both lists are null or empty. A single non-empty list is
            // enough to build the collection.
            if ((noteList == null || noteList.Count == 0) && (reportList == null || reportList.Count == 0))
            {
                return null;
            }

            var disruptionLineViewModels = new ObservableCollection<DisruptionLineViewModel>();

            // GetDictionaryLineToNoteList returns an empty dictionary for a null note list, so a
            // null note list combined with a non-empty report list lists only the reports.
            Dictionary<Line, List<Note>> _dictionaryLineToNoteList = GetDictionaryLineToNoteList(noteList);
            
            var dictionaryLineToReportList = GetDictionaryLineToReportList(reportList);

            foreach (KeyValuePair<Line, List<Note>> entry in _dictionaryLineToNoteList)
            {
                var disruptionLineViewModel = DisruptionLineViewModel.CreateInstance(entry.Key, entry.Value, null, this);

                // The general-notes line built in GetDictionaryLineToNoteList has MotCode and
                // MotType -99, so it is flagged as a favourite here and is sorted to the top with
                // the real favourites.
                if (entry.Key.MotTypeOrCode <= -99)
                {
                    disruptionLineViewModel.IsFavourite = true;
                    disruptionLineViewModel.FavouriteSource = null;
                }

                // Any line whose MotTypeOrCode is -1 is left out. The same check is applied to
                // every item added in this method and in the search list.
                if (disruptionLineViewModel.Line.MotTypeOrCode != -1) disruptionLineViewModels.Add(disruptionLineViewModel);
            }

            //Check Reports
            foreach (KeyValuePair<Line, List<Report>> line in dictionaryLineToReportList)
            {
                int index = disruptionLineViewModels.IndexOf(disruptionLineViewModels.Where(i => i.LineNumber + ":" + i.MotTypeOrCode.ToString() == line.Key.Number +
                    ":" + line.Key.MotTypeOrCode.ToString()).FirstOrDefault());

                if (index > -1)
                {
                    // Reports of one line can lie under several keys (with and without an EFA
                    // line id, each direction), so they join those the line already has.
                    disruptionLineViewModels[index].Reports = (disruptionLineViewModels[index].Reports ?? new List<Report>()).Concat(line.Value).ToList();
                    disruptionLineViewModels[index].HasReports = true;
                }
                else
                {
                    // A line that has reports but no notes gets its own item, with null notes.
                    DisruptionLineViewModel disruptionLineViewModel = DisruptionLineViewModel.CreateInstance(line.Key, null, line.Value, this);
                    if (disruptionLineViewModel.Line.MotTypeOrCode != -1) disruptionLineViewModels.Add(disruptionLineViewModel);
                }
            }

            //Check favourites from profile
            foreach (FavouriteLine favouriteLine in ProfileManager.Instance.GetFavouriteDisruptionLines())
            {
                var hadLine = false;

                foreach (DisruptionLineViewModel line in disruptionLineViewModels)
                {
                    // Each listed line equal to the favourite is marked, not only the first one,
                    // so several items can become favourites from one profile entry.
                    if (AppConfig.Instance.AreDisrutpionLinesEqual(favouriteLine, line.Line))
                    {
                        line.SetFavourite();
                        hadLine = true;
                    }
                }
                if (!hadLine)
                {
                    //favourite exists but did not have any notes.
                    var disruptionLineViewModel = DisruptionLineViewModel.CreateInstance(favouriteLine, null, null, this);
                    // A favourite with neither notes nor reports still appears, with null notes
                    // and reports, so the user sees their favourite lines.
                    disruptionLineViewModel.SetFavourite();

                    if(disruptionLineViewModel.Line.MotTypeOrCode != -1) disruptionLineViewModels.Add(disruptionLineViewModel);
                }
            }
            return disruptionLineViewModels;
        }

        /*
        * Get List of DispruptionLines that can be searched
        */
        public ObservableCollection<DisruptionLineViewModel> GetDisruptionLinesForSearch()
        {
            ObservableCollection<DisruptionLineViewModel> disruptionLineViewModels = new ObservableCollection<DisruptionLineViewModel>();

            List<FavouriteLine> favourites = ProfileManager.Instance.GetFavouriteDisruptionLines();

            // The search list starts from the same note grouping as the main list, including the
            // general-notes entry when there is one.
            Dictionary<Line, List<Note>> dictionaryLineToNoteListCustom = GetDictionaryLineToNoteList(_noteList);

            var dictionaryLineToReportList = GetDictionaryLineToReportList(_reportList);

            //Add lines from Global Lines-List (lines that have no notes will be added on this way, only if they exist in Global List of lines)
            if(GlobalDataManager.Instance.Lines != null)
            {
                foreach(Line line in GlobalDataManager.Instance.Lines)
                {
                    // Global lines whose MotTypeOrCode is blacklisted are never added, and
                    // non-blacklisted ones already keyed by a note line are not overwritten. New
                    // ones get an empty note list, so they can be searched without any disruption.
                    if(!AppConfig.Instance.DisruptionMotBlackList.Contains(line.MotTypeOrCode)){

                        if (!dictionaryLineToNoteListCustom.ContainsKey(line))
                        {
                            dictionaryLineToNoteListCustom.AddOrReplace(line, new List<Note>());
                        }
                    }
                }
            }

            List<Line> lines = new List<Line>();

            // Hits collected by OnSearchChanged come first, so they keep their place ahead of
            // matching dictionary keys before the final sort.
            lines.AddRange(_searchLineHits);

            if (_searchText is null)
            {
                _searchText = "";
            }
            // A null search text becomes empty, and LineMatchesSearch then matches nothing, so
            // only the stored hits are listed.
            string text = _searchText.Trim().ToLower();

            foreach (Line line in dictionaryLineToNoteListCustom.Keys)
            {
                if (LineMatchesSearch(line, text))
                {
                    if (!ListContainsLine(lines, line))
                    {
                        // The -99 general-notes entry, and lines with -100, are kept out of search
                        // results even when their name matches.
                        if(line.MotTypeOrCode != -99 && line.MotTypeOrCode != -100)
                        {
                            lines.Add(line);
                        }
                    }
                }
            }

            foreach (Line line in lines)
            {
                // These assignments change the Line objects themselves, which for stored hits are
                // entries of GlobalDataManager.Instance.Lines. They happen before the favourite
                // and note comparisons below, so those comparisons see the new values.
                line.Extension = " ";
                line.Project = "";
                DisruptionLineViewModel disruptionLineViewModel = DisruptionLineViewModel.CreateInstance(line, null, null, this);
                foreach (FavouriteLine favourite in favourites)
                {
                    if (AppConfig.Instance.AreDisrutpionLinesEqual(line, favourite))
                    {
                        disruptionLineViewModel.SetFavourite();
                    }
                }

                // Every matching key is checked without stopping, so when several keys are equal
                // to the line, the last one's notes are kept.
                foreach (KeyValuePair<Line, List<Note>> entry in dictionaryLineToNoteListCustom)
                {
                    if (AppConfig.Instance.AreDisrutpionLinesEqual(line, entry.Key))
                    {
                        disruptionLineViewModel.Notes = entry.Value;
                    }
                }

                if (disruptionLineViewModel.Line.MotTypeOrCode != -1) disruptionLineViewModels.Add(disruptionLineViewModel);
            }

            //Check Reports
            foreach (KeyValuePair<Line, List<Report>> reportLine in dictionaryLineToReportList)
            {
                // Same "Number:MotTypeOrCode" match as in GetDisruptionLines. Here the report list
                // replaces the item's reports, and unmatched reports add no item.
                int index = disruptionLineViewModels.IndexOf(disruptionLineViewModels.Where(i => i.LineNumber + ":" + i.MotTypeOrCode.ToString() == reportLine.Key.Number +
                    ":" + reportLine.Key.MotTypeOrCode.ToString()).FirstOrDefault());

                if (index > -1)
                {
                    disruptionLineViewModels[index].Reports = reportLine.Value;
                    disruptionLineViewModels[index].HasReports = true;
                }
            }

            // The order is favourites first, then ascending MotTypeOrCode, then name or number
            // length. For example, among non-favourites with equal MotTypeOrCode, number "5"
            // (length 1) comes before "10" (length 2), and equal lengths keep their earlier order.
            if (AppConfig.Instance.Disruptions_ShowLongLineName) disruptionLineViewModels = new ObservableCollection<DisruptionLineViewModel>(
                disruptionLineViewModels.OrderByDescending(item => item.IsFavourite).ThenBy(item =>
                item.MotTypeOrCode).ThenBy(item => item.LineName)
            );
            else disruptionLineViewModels = new ObservableCollection<DisruptionLineViewModel>(
                disruptionLineViewModels.OrderByDescending(item => item.IsFavourite).ThenBy(item =>
                item.MotTypeOrCode).ThenBy(item => item.LineNumber.Length)
            );

            return disruptionLineViewModels;
        }

        /*
         * Decides if a Line/Bus-Stop is containing the text which you want to search
         * line: Line to search for text
         * searchText: Text to search for in line
         */
        private bool LineMatchesSearch(Line line, string searchText)
        {
            // An empty or null search text never matches, which keeps an empty search from listing
            // every line.
            if (string.IsNullOrEmpty(searchText))
            {
                return false;
            }

            // With long names shown only Name is compared; otherwise only Number is. The
            // comparison ignores case, so "u2" matches number "U2".
            if (AppConfig.Instance.Disruptions_ShowLongLineName) {

                if (line.Name != null && line.Name.ToLower().Contains(searchText.ToLower()))
                {
                    return true;
                }
            }

            else if (line.Number != null && line.Number.ToLower().Contains(searchText.ToLower()))
            {
                return true;
            }

        return false;
        }

        /// <summary>
        /// Uses AreDisrutpionLinesEqual rather than Line equality, matching how favourites and
        /// notes are compared in this class.
        /// </summary>
        private bool ListContainsLine(List<Line> list, Line line)
        {
            foreach (Line item in list)
            {
                if (AppConfig.Instance.AreDisrutpionLinesEqual(item, line))
                {
                    return true;
                }
            }

            return false;
        }

        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {

            // Only UPDATE and FAVOURITE are forwarded, as new commands with a null source. Any
            // other action from a view model is dropped.
            if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATE))
            {
                var update = new EvletroCommand(EvletroCommandAction.UPDATE);
                _pageControllerListener.OnCommandTriggered(null, update);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.FAVOURITE))
            {
                var update = new EvletroCommand(EvletroCommandAction.FAVOURITE);
                _pageControllerListener.OnCommandTriggered(null, update);
            }
        }

        public void OnSearchChanged(string text)
        {
            _searchLineHits.Clear();
            _searchText = text;
            var lines = GlobalDataManager.Instance.Lines;
            //search entered
            if (text != "" && lines != null)
            {
                // The raw text is used here, while GetDisruptionLinesForSearch trims it. Leading
                // or trailing spaces therefore affect these hits but not the later dictionary
                // search.
                foreach (Line line in lines)
                {
                    if (LineMatchesSearch(line, text))
                    {
                        _searchLineHits.Add(line);
                    }
                }
            }

            // The listener is signalled even when no line matched, so a cleared search also
            // triggers a rebuild.
            EvletroCommand update = new EvletroCommand( EvletroCommandAction.UPDATESEARCH);
            _pageControllerListener.OnCommandTriggered(null, update);

        }

        public void RefreshAddInfoAndMobileCommunity()
        {
            // Starts a poll only when none is running, so repeated refresh requests do not start
            // overlapping requests.
            if (!AddInfoManager.Instance.IsAddInfoRequestRunning)
            {
                AddInfoManager.Instance.PollAddInfoAndMobileCommunity();
            }
        }
        #endregion

        #region Getters/Setters

        /// <summary>
        /// Returns a new dictionary on each call, so callers may add keys to it without touching
        /// other results. It is virtual so a subclass can change the grouping.
        /// </summary>
        protected virtual Dictionary<Line, List<Note>> GetDictionaryLineToNoteList(List<Note> noteList)
        {
            var dictionaryLineToNoteList =
                new Dictionary<Line, List<Note>>(new LineForEfaOnlyBranchIdNetEqualityComparer());

            if (noteList == null)
            {
                return dictionaryLineToNoteList;
            }

            // The two flags are reset after each use. abort stops a note being added twice to the
            // same line, and finish records that some existing key matched the concerned line.
            bool abort = false;
            bool finish = false;


            // This placeholder line keys the notes that concern no line. Its -99 values let
            // GetDisruptionLines mark it as a favourite and let the search list leave it out.
            var lineForDefaultList = new Line
            {
                MotCode = -99,
                Branch = "DummyBranch",
                Direction = "DummyDir",
                Net = "DummyNet",
                Project = "DummyProject",
                Extension = "DummyExt",
                Id = "DummyId",
                MotType = -99,
                Number = I18n.Get("Disruption_General_Name")
            };

            var generalNotes = new List<Note>();


            foreach (Note note in noteList)
            {
                // A note with no concerned lines goes only to the general list, because the loop
                // below then has nothing to run over.
                if (note.ConcernedLines.Count == 0)
                {
                    generalNotes.Add(note);
                }

                foreach (Line concernedLine in note.ConcernedLines)
                {
                    if (!AppConfig.Instance.DisruptionMotBlackList.Contains(concernedLine.MotTypeOrCode))
                    {
                        //Check if Line already exists in dictionary
                        foreach (var keyValuePair in dictionaryLineToNoteList)
                        {
                            // Keys are found by a linear scan with AreDisrutpionLinesEqual, and
                            // the scan does not stop at the first match. A note can therefore join
                            // several existing keys, but never the same key twice.
                            if (AppConfig.Instance.AreDisrutpionLinesEqual(keyValuePair.Key, concernedLine))
                            {
                                finish = true;
                                foreach (Note noteItem in keyValuePair.Value)
                                {
                                    if (noteItem.Equals(note))
                                    {
                                        abort = true;
                                    }
                                }

                                if (!abort)
                                {
                                    keyValuePair.Value.Add(note);
                                }

                                abort = false;
                            }
                        }

                        // A new key is created only when no existing key matched. Its list starts
                        // with this note.
                        if (!finish)
                        {
                            //Line not found in dictionaryLineToNoteList
                            var notes = new List<Note>();
                            notes.Add(note);
                            dictionaryLineToNoteList.AddOrReplace(concernedLine, notes);
                        }
                        finish = false;
                    }
                }
            }

            // General Notes
            if (AppConfig.Instance.Disruptions_SortGeneralNotesForPriority)
            {
                // Sorts by GetPriorityLevel descending. The sort is stable, so notes of equal
                // level keep their received order.
                generalNotes = generalNotes.OrderByDescending(x => Note.GetPriorityLevel(x.Priority)).ToList();
            }

            // The general entry is added when there is at least one general note, or when the
            // setting asks for it to show even when empty.
            if (generalNotes.Count > 0 || (AppConfig.Instance.Disruptions_AlwaysShowGenernalNotes && generalNotes.Count == 0))
            {
                dictionaryLineToNoteList.AddOrReplace(lineForDefaultList, generalNotes);
            }

            return dictionaryLineToNoteList;
        }

        private Dictionary<Line, List<Report>> GetDictionaryLineToReportList(List<Report> reportList)
        {
            var dictionaryLineToReportList = new Dictionary<Line, List<Report>>();

            if (reportList == null)
            {
                return dictionaryLineToReportList;
            }

            foreach (Report report in reportList)
            {
                // Only the first line of a report is used; a report with no lines throws here. The
                // Id is rewritten on a copy, as the report's own line keeps its EFA line id for the
                // occupancy of departures and trips.
                var line = report.Lines[0].Copy();
                // The key Id takes the same "Number:MotTypeOrCode" form used to match reports to
                // note lines. For example, number "7" with MotTypeOrCode 2 gives "7:2".
                line.Id = report.Lines[0].Number + ":" + report.Lines[0].MotTypeOrCode.ToString();
                //Check if Line already exists in dictionary
                if (dictionaryLineToReportList.ContainsKey(line))
                {
                    dictionaryLineToReportList[line].Add(report);
                }
                else
                {
                    //Line not found in dictionaryLineToReportList
                    dictionaryLineToReportList.AddOrReplace(line, new List<Report>() { report});
                }
            }

            return dictionaryLineToReportList;
        }

        private List<Note> GetNoteListFromAddInfoManager()
        {
            return AddInfoManager.Instance.GetAllNotes();
        }

        private List<Report> GetReportListFromAddInfoManager()
        {
            return AddInfoManager.Instance.GetAllMobileCommunityReports();
        }

        private void OnNotesRefreshed(object sender, EventArgs e)
        {
            // Only the note cache is refreshed. The UPDATE command lets the listener request a
            // rebuild from it.
            _noteList = GetNoteListFromAddInfoManager();
            var update = new EvletroCommand(EvletroCommandAction.UPDATE);
            _pageControllerListener.OnCommandTriggered(null, update);
        }

        private void OnNotesRefreshError(object sender, EventArgs e)
        {
            // A failed refresh keeps the old notes and only asks the listener to hide the
            // please-wait indicator.
            var hidePleaseWaitCommand = new EvletroCommand(EvletroCommandAction.HIDE_PLEASEWAIT);
            _pageControllerListener.OnCommandTriggered(null, hidePleaseWaitCommand);
        }

        private void OnReportsRefreshed(object sender, EventArgs e)
        {
            // Same pattern as the notes handler, for the report cache.
            _reportList = GetReportListFromAddInfoManager();
            var update = new EvletroCommand(EvletroCommandAction.UPDATE);
            _pageControllerListener.OnCommandTriggered(null, update);
        }

        private void OnReportsRefreshError(object sender, EventArgs e)
        {
            var hidePleaseWaitCommand = new EvletroCommand(EvletroCommandAction.HIDE_PLEASEWAIT);
            _pageControllerListener.OnCommandTriggered(null, hidePleaseWaitCommand);
        }

        /// <summary>
        /// Starts as "current" from the constructor.
        /// </summary>
        public string DateFilter { get; set; }


        /// <summary>
        /// Starts with four false entries from the constructor.
        /// </summary>
        public List<bool> MotFilter { get; set; }

        #endregion
    }
}
