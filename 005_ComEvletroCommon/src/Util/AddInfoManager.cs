/*
 * Keeps an in-memory cache of service notes, loaded by AddInfoRequest, and of mobile community
 * reports, loaded by ShowReportsRequest and GetReportDetailsRequest. It indexes both by ID, stop
 * and line, and reports also by type, and serves lookups from those indexes. The single instance
 * starts a 120-second timer that polls reports. PollAddInfoAndMobileCommunity also loads notes,
 * but no more than once per MS_PER_MIN milliseconds. Finished requests come back through
 * OnResponseReceived and OnAborted, which rebuild or patch the indexes under _lockObject and then
 * raise events. Area info notes for configured nets are pushed as modal pages on the main thread.
 * Getters return copies, filtered lists or the live index lists, depending on the method.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.AddInfo;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Http;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Template.Page;
using Com.Evletro.Common.Util.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
    /// <summary>
    /// Every request created here is given this instance as its listener, so its outcome is
    /// expected back in OnResponseReceived or OnAborted.
    /// </summary>
    public class AddInfoManager : IHttpListener
    {
        public const string TYPE_DISRUPTIONS = "Disruptions";
        public const string TYPE_TIMETABLE = "TimetableChanges";
        public const string TYPE_INFRASTRUCTURE = "Infrastructure";
        public const string TYPE_SPECIALTRAFFIC = "SpecialTraffic";
        /// <summary>
        /// Backing field for the lazily created singleton returned by Instance.
        /// </summary>
        private static AddInfoManager _instance;

        /// <summary>
        /// Raised after a notes response has been merged or rebuilt. When a poll is throttled it is
        /// also raised about 100 ms later on a pool thread, with the cached notes unchanged.
        /// </summary>
        public event EventHandler OnNotesRefreshed;
        /// <summary>
        /// Raised only when an AddInfoRequest is aborted.
        /// </summary>
        public event EventHandler OnNotesRefreshError;

        /// <summary>
        /// Raised after a full report list has replaced the indexes, or after a single report
        /// detail has been merged.
        /// </summary>
        public event EventHandler OnMobileCommunityReportsRefreshed;
        /// <summary>
        /// Raised when no community ID is stored at poll or refresh time, when a ShowReportsRequest
        /// is aborted, or when its response is null.
        /// </summary>
        public event EventHandler OnMobileCommunityReportsRefreshedError;
        public event EventHandler<List<Report>> OnSpecificMobileCommunityReportsRefreshed;

        /// <summary>
        /// Guards the note and report dictionaries. The builders and most getters take this lock
        /// before reading or writing.
        /// </summary>
        private object _lockObject = new object();

        /// <summary>
        /// Set at the start of PollAddInfoAndMobileCommunity. It is cleared when a notes response
        /// arrives or is aborted, or straight away when the poll is throttled.
        /// </summary>
        public bool IsAddInfoRequestRunning { get; private set; }

        /// <summary>
        /// Millisecond time of the last full (non-refresh) notes load. It stays -1 until the first
        /// one arrives and is exposed as LastNoteUpdateTimestamp.
        /// </summary>
        private long _noteUpdateTimestamp = -1;
        /// <summary>
        /// Millisecond time of the last successfully started AddInfoRequest, used by the poll
        /// throttle. Because the throttle compares now minus this value, the starting value lets
        /// the first poll through.
        /// </summary>
        private long _lastDisruptionUpdate = 0; // At creation this value is zero. DO NOT CHANGE THIS!!!

        /// <summary>
        /// Set to true when a response holds a note or report not yet cached, and reset when a poll
        /// is not throttled.
        /// </summary>
        private bool _lastNotesUpdateContainedNewEntries = false;

        /// <summary>
        /// Area info notes already queued for display, kept so each note ID is shown only once.
        /// </summary>
        private List<Note> AreaInfoNotes { get; set; } = new List<Note>();
        /// <summary>
        /// Area info notes waiting for their modal page. HandleNewAreaInfoNotes empties this list
        /// on the main thread after pushing the pages.
        /// </summary>
        public List<Note> NewAreaInfoNotes { get; set; } = new List<Note>();

        /// <summary>
        /// Note indexes: one entry per ID, plus per-stop and per-line lists. A note that names
        /// several stops or lines appears in each of those lists. Line keys are the raw EfaLineID.
        /// </summary>
        private Dictionary<string, Note> AllNotesByID { get; set; }
        private Dictionary<string, List<Note>> AllNotesByLineId { get; set; }
        private Dictionary<string, List<Note>> AllNotesByStopId { get; set; }

        /// <summary>
        /// Report indexes by ID, type, stop and line. Line keys are stored with spaces removed, and
        /// the line getters strip spaces from the query the same way.
        /// </summary>
        private Dictionary<int, Report> AllMobileCommunityReportsByID { get; set; }
        private Dictionary<ReportType, List<Report>> AllMobileCommunityReportsByType { get; set; }
        private Dictionary<string, List<Report>> AllMobileCommunityReportsByStopId { get; set; }
        private Dictionary<string, List<Report>> AllMobileCommunityReportsByLineId { get; set; }

        public long LastNoteUpdateTimestamp => _noteUpdateTimestamp;

        /// <summary>
        /// Private, so Instance is the only way to get an object. The indexes are created before
        /// the timer starts, so the first timed poll already has them.
        /// </summary>
        private AddInfoManager()
        {
            AllNotesByID = new Dictionary<string, Note>();

            AllNotesByLineId = new Dictionary<string, List<Note>>();

            AllNotesByStopId = new Dictionary<string, List<Note>>();

            AllMobileCommunityReportsByID = new Dictionary<int, Report>();
            AllMobileCommunityReportsByType = new Dictionary<ReportType, List<Report>>();

            AllMobileCommunityReportsByStopId = new Dictionary<string, List<Report>>();
            AllMobileCommunityReportsByLineId = new Dictionary<string, List<Report>>();

            // Device.StartTimer repeats as long as the callback returns true, so reports are
            // polled every 120 seconds for the life of the app.
            Device.StartTimer(TimeSpan.FromSeconds(120), () =>
            {
                PollMobileCommunity();
                return true;
            });
        }

        /// <summary>
        /// Takes a snapshot of all notes, drops null providers, removes duplicates and sorts with
        /// the default string ordering.
        /// </summary>
        public List<string> GetProviderList()
        {
            return GetAllNotes().Select(n => n.Provider).Where(n => n != null).Distinct().OrderBy(provider => provider).ToList();
        }

        /// <summary>
        /// The first access creates the instance, which also starts the 120-second report timer.
        /// </summary>
        public static AddInfoManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AddInfoManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Always starts a report poll. It starts a notes request only if more than MS_PER_MIN
        /// milliseconds have passed since the last start. It returns true when a notes request was
        /// attempted and false when throttled. For example, a second call right after the first
        /// gives a difference near zero, so the else branch fires only the delayed
        /// OnNotesRefreshed.
        /// </summary>
        public bool PollAddInfoAndMobileCommunity()
        {
            IsAddInfoRequestRunning = true;

            PollMobileCommunity();

            // Ticks divided by TicksPerMillisecond gives local wall-clock milliseconds, the same
            // unit that is stored in _lastDisruptionUpdate.
            if (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - _lastDisruptionUpdate > DateTimeHelper.MS_PER_MIN)
            {
                _lastNotesUpdateContainedNewEntries = false;

                try
                {
                    AddInfoRequest newRequest = new AddInfoRequest(this);
                    newRequest.Start();

                    // The timestamp is stored only after Start returns without throwing, so a
                    // failed start leaves the throttle open for the next poll.
                    _lastDisruptionUpdate = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                }
                catch (SEHException e)
                {
                    EvletroLogger.e(e);
                }
                catch (Exception e)
                {
                    EvletroLogger.e(e);
                }

                // IsAddInfoRequestRunning stays true here. It is cleared later by
                // OnResponseReceived or OnAborted for this request.
                return true;
            }
            else
            {
                // When throttled, listeners still get a refresh signal. The event is raised on a
                // pool thread after a 100 ms delay, not on the caller's thread.
                Task.Run(async () =>
                {
                    await Task.Delay(100);

                    if (OnNotesRefreshed != null)
                    {
                        OnNotesRefreshed(this, new EventArgs());
                    }
                });
            }

            IsAddInfoRequestRunning = false;
            return false;
        }

        /// <summary>
        /// Runs on a pool thread. With a stored community ID it sends a ShowReportsRequest. Without
        /// one it raises only the error event and sends nothing.
        /// </summary>
        public void PollMobileCommunity()
        {
            Task.Run(async () =>
            {
                if (ProfileManager.Instance.GetMobileCommunityID() != null)
                {
                    ShowReportsRequest showReportsRequest = new ShowReportsRequest(this);
                    showReportsRequest.Start();
                }
                else if (OnMobileCommunityReportsRefreshedError != null)
                {
                    OnMobileCommunityReportsRefreshedError(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Both abort paths raise the matching error event. Only the notes path clears
        /// IsAddInfoRequestRunning, because report polls never set it.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            if (request is AddInfoRequest)
            {
                EvletroLogger.v("AddInfoResponse aborted");

                AddInfoRequest addInfoRequest = (AddInfoRequest)request;

                if (OnNotesRefreshError != null)
                {
                    OnNotesRefreshError(this, new EventArgs());
                }

                IsAddInfoRequestRunning = false;
            }
            else if (request is ShowReportsRequest)
            {
                if (OnMobileCommunityReportsRefreshedError != null)
                {
                    OnMobileCommunityReportsRefreshedError(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Partial content updates are ignored; only complete responses in OnResponseReceived
        /// change the cache.
        /// </summary>
        public void OnContentUpdate(HttpRequest request, object newObject)
        {
            return;
        }

        /// <summary>
        /// Dispatches on the request's runtime type. Notes, the full report list and single report
        /// details are each merged differently, and any other request type is ignored.
        /// </summary>
        public void OnResponseReceived(HttpRequest request)
        {
            if (request is AddInfoRequest)
            {
                EvletroLogger.v("AddInfo: Response received");

                AddInfoRequest addInfoRequest = (AddInfoRequest)request;

                // Area info handling is skipped when no nets are configured. Otherwise each
                // "areaInfo" note whose Net is configured and whose ID is not yet in AreaInfoNotes
                // is recorded and queued for display.
                if (AppConfig.Instance.AreaInfoNets.Count > 0)
                {
                    foreach (Note note in addInfoRequest.Notes)
                    {
                        if (note.Type.Equals("areaInfo"))
                        {
                            if (AppConfig.Instance.AreaInfoNets.Contains(note.Net))
                            {
                                bool areaInfoContain = false;
                                // Linear search by ID through the notes already shown, so repeated
                                // responses do not show the same area info again.
                                foreach (Note areaInfoNote in AreaInfoNotes)
                                {
                                    if (areaInfoNote.Id.Equals(note.Id))
                                    {
                                        areaInfoContain = true;
                                        break;
                                    }
                                }

                                if (!areaInfoContain)
                                {
                                    AreaInfoNotes.Add(note);
                                    NewAreaInfoNotes.Add(note);

                                    if (NewAreaInfoNotes.Count > 0)
                                    {
                                        // Called once per newly queued note. Each call drains the
                                        // whole shared queue on the main thread, so one call may
                                        // show several notes and a later call may find the queue
                                        // empty.
                                        HandleNewAreaInfoNotes();
                                    }
                                }
                            }
                        }
                    }
                }

                // Refresh requests, from RefreshSpecificNoteId and RefreshSpecificNotes, merge
                // into the existing indexes. Full requests replace them and also update the
                // new-entry flag and the timestamp.
                if (addInfoRequest.IsJustARefresh)
                {
                    UpdateNotes(addInfoRequest.Notes);

                    if (OnNotesRefreshed != null)
                    {
                        OnNotesRefreshed(this, new EventArgs());
                    }
                }
                else
                {
                    // Check if Notes have any updates or new entries
                    foreach (var note in addInfoRequest.Notes)
                    {
                        // This runs before InsertNotes, so each incoming note is compared with the
                        // previous set. A note counts as new when its ID is unknown or when the
                        // stored copy is not Equal to it.
                        bool noteContained = IsNoteContained(note);

                        if (!noteContained)
                        {
                            _lastNotesUpdateContainedNewEntries = true;
                        }
                    }

                    _noteUpdateTimestamp = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                    // InsertNotes clears all three note indexes first, so notes missing from this
                    // response drop out of the cache.
                    InsertNotes(addInfoRequest.Notes);

                    if (OnNotesRefreshed != null)
                    {
                        OnNotesRefreshed(this, new EventArgs());
                    }
                }

                IsAddInfoRequestRunning = false;
            }
            else if (request is ShowReportsRequest)
            {
                // Exceptions while reading or merging the report response are logged and
                // swallowed, and no event is raised for them.
                try
                {
                    ShowReportsResponse response = ((ShowReportsRequest)request).Response;

                    // A non-null response whose error code is neither the two invalid-ID codes nor
                    // OK changes nothing and raises no event.
                    if (response != null)
                    {
                        // INVALID_USER_ID and USER_ID_NOT_EXISTS mean the stored community ID is not accepted. The
                        // ID is removed, so later polls raise
                        // OnMobileCommunityReportsRefreshedError and send no request. No success
                        // or error event is raised for this response.
                        if (response.ErrorCode == MCResponse.INVALID_USER_ID || response.ErrorCode == MCResponse.USER_ID_NOT_EXISTS)
                        {
                            // IdNotExists or IdNil -> Invalid ID send
                            ProfileManager.Instance.RemoveMobileCommunityID();

                            EvletroLogger.e("MC ID invalid!");
                        }
                        else if (response.ErrorCode == MCResponse.OK)
                        {
                            // Unlike notes, a report counts as new only by its ID (see
                            // IsReportContained), so a changed report with a known ID does not set
                            // the flag.
                            EvletroLogger.i("Reports gathered from Server! Active Reports: " + response.ReportList.Count);

                            // Check if Reports have any new entries
                            foreach (var report in response.ReportList)
                            {
                                bool reportContained = IsReportContained(report);

                                if (!reportContained)
                                {
                                    _lastNotesUpdateContainedNewEntries = true;
                                }
                            }

                            // Replaces all four report indexes with this list, so reports missing
                            // from the server's answer are dropped.
                            InsertReports(response.ReportList);

                            if (OnMobileCommunityReportsRefreshed != null)
                            {
                                OnMobileCommunityReportsRefreshed(this, new EventArgs());
                            }
                        }
                    }
                    else
                    {
                        if (OnMobileCommunityReportsRefreshedError != null)
                        {
                            OnMobileCommunityReportsRefreshedError(this, new EventArgs());
                        }
                    }
                }
                catch (Exception e)
                {
                    EvletroLogger.e(e);
                }
            }
            else if (request is GetReportDetailsRequest)
            {
                // Patches one report into the indexes without clearing them. A null or non-OK
                // response is ignored and raises no event.
                GetReportDetailsResponse response = ((GetReportDetailsRequest)request).Response;

                if (response != null && response.ErrorCode == MCResponse.OK)
                {
                    InsertUpdatedReport(response.Report);

                    if (OnMobileCommunityReportsRefreshed != null)
                    {
                        OnMobileCommunityReportsRefreshed(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Page navigation has to happen on the UI thread, so the work is marshalled there. The
        /// pages are pushed in queue order without waiting for each push, and the queue is then
        /// cleared.
        /// </summary>
        private void HandleNewAreaInfoNotes()
        {
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                foreach (var note in NewAreaInfoNotes)
                {
                    NavigationManager.Instance.PushModalAsync(AreaInfoPage.CreateInstance(note.ReferenceLink, true), false);
                }

                NewAreaInfoNotes.Clear();
            });
        }

        /// <summary>
        /// Merges refreshed notes into the existing indexes instead of rebuilding them. Only the
        /// stop and line keys the incoming note names are touched, so entries under keys it no
        /// longer lists remain. For example, if N1 lists stops S1 and S2 and is already under S1,
        /// the old N1 in S1 is replaced at the end of the list and S2 gets a new list [N1].
        /// </summary>
        private void UpdateNotes(List<Note> notes)
        {
            lock (_lockObject)
            {
                long now = DateTimeHelper.Now();

                //
                // Update Notes
                //

                foreach (Note note in notes)
                {
                    if (note.ConcernedStops != null)
                    {
                        foreach (var odv in note.ConcernedStops)
                        {
                            if (AllNotesByStopId.ContainsKey(odv.Id))
                            {
                                // Remove then Add keeps one entry per note ID in the list and
                                // moves it to the end.
                                if (AllNotesByStopId[odv.Id].Exists(n => n.Id == note.Id))
                                {
                                    AllNotesByStopId[odv.Id].RemoveAll(n => n.Id == note.Id);
                                }

                                AllNotesByStopId[odv.Id].Add(note);
                            }
                            else
                            {
                                AllNotesByStopId.AddOrReplace(odv.Id, new List<Note>() { note });
                            }
                        }
                    }

                    if (note.ConcernedLines != null)
                    {
                        foreach (var line in note.ConcernedLines)
                        {
                            // Notes are keyed by the raw EfaLineID, with spaces kept, unlike the
                            // report line index.
                            if (AllNotesByLineId.ContainsKey(line.EfaLineID))
                            {
                                if (AllNotesByLineId[line.EfaLineID].Exists(n => n.Id == note.Id))
                                {
                                    AllNotesByLineId[line.EfaLineID].RemoveAll(n => n.Id == note.Id);
                                }

                                AllNotesByLineId[line.EfaLineID].Add(note);
                            }
                            else
                            {
                                AllNotesByLineId.AddOrReplace(line.EfaLineID, new List<Note>() { note });
                            }
                        }
                    }

                    if (AllNotesByID.ContainsKey(note.Id))
                    {
                        // An existing entry with the same ID is removed and then re-added, so a
                        // refresh replaces the note in the ID index whether or not it changed.
                        AllNotesByID.Remove(note.Id);
                    }

                    if (!AllNotesByID.ContainsKey(note.Id))
                    {
                        AllNotesByID.AddOrReplace(note.Id, note);
                    }
                }
            }
        }

        /// <summary>
        /// Full rebuild under the lock. If one ID appears twice in the input, both copies land in
        /// the stop and line lists, but the ID index keeps only the first.
        /// </summary>
        private void InsertNotes(List<Note> notes)
        {
            lock (_lockObject)
            {
                AllNotesByID.Clear();

                AllNotesByLineId.Clear();

                AllNotesByStopId.Clear();

                long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                foreach (Note note in notes)
                {
                    if (note.ConcernedStops != null)
                    {
                        foreach (var odv in note.ConcernedStops)
                        {
                            if (AllNotesByStopId.ContainsKey(odv.Id))
                            {
                                AllNotesByStopId[odv.Id].Add(note);
                            }
                            else
                            {
                                AllNotesByStopId.AddOrReplace(odv.Id, new List<Note>() { note });
                            }
                        }
                    }

                    if (note.ConcernedLines != null)
                    {
                        foreach (var line in note.ConcernedLines)
                        {
                            if (AllNotesByLineId.ContainsKey(line.EfaLineID))
                            {
                                AllNotesByLineId[line.EfaLineID].Add(note);
                            }
                            else
                            {
                                AllNotesByLineId.AddOrReplace(line.EfaLineID, new List<Note>() { note });
                            }
                        }
                    }

                    if (!AllNotesByID.ContainsKey(note.Id))
                    {
                        AllNotesByID.AddOrReplace(note.Id, note);
                    }
                }
            }
        }

        /// <summary>
        /// Clears all four report indexes and re-adds each report through InsertUpdatedReport. The
        /// lock is held for the whole rebuild, so readers never see a half-filled set.
        /// </summary>
        private void InsertReports(List<Report> reports)
        {
            lock (_lockObject)
            {
                AllMobileCommunityReportsByID.Clear();
                AllMobileCommunityReportsByType.Clear();
                AllMobileCommunityReportsByStopId.Clear();
                AllMobileCommunityReportsByLineId.Clear();

                foreach (Report report in reports)
                {
                    InsertUpdatedReport(report);
                }
            }
        }

        /// <summary>
        /// Upserts one report into every index. In each list it removes the entry with the same Id
        /// and appends the new one, so lists end up ordered by insertion time. For example, if
        /// report 7 sits at index 2 of the OCCUPANCY list, it is removed there and re-added last.
        /// Only the keys the report names now are touched. The lock is not taken here;
        /// InsertReports holds it when calling in.
        /// </summary>
        private void InsertUpdatedReport(Report report)
        {
            //
            // Type
            //
            if (AllMobileCommunityReportsByType.ContainsKey(report.Type))
            {
                // FindIndex with start 0 and the full Count searches the whole list; -1 means the
                // Id is not present yet.
                int index = AllMobileCommunityReportsByType[report.Type].FindIndex(0, AllMobileCommunityReportsByType[report.Type].Count, rep => report.Id == rep.Id);
                if (index > -1)
                {
                    AllMobileCommunityReportsByType[report.Type].RemoveAt(index);
                }

                AllMobileCommunityReportsByType[report.Type].Add(report);
            }
            else
            {
                AllMobileCommunityReportsByType.AddOrReplace(report.Type, new List<Report>() { report });
            }

            //
            // StopId
            //
            string stopId = null;
            // Each referenced stop gets its own list entry; a report with no stops is indexed only
            // by type, line and ID.
            for (int i = 0; i < report.GetReferencedStops().Count; i++)
            {
                stopId = report.GetReferencedStops()[i].Id;

                if (AllMobileCommunityReportsByStopId.ContainsKey(stopId))
                {
                    int index = AllMobileCommunityReportsByStopId[stopId].FindIndex(0, AllMobileCommunityReportsByStopId[stopId].Count, rep => report.Id == rep.Id);
                    if (index > -1)
                    {
                        AllMobileCommunityReportsByStopId[stopId].RemoveAt(index);
                    }

                    AllMobileCommunityReportsByStopId[stopId].Add(report);
                }
                else
                {
                    AllMobileCommunityReportsByStopId.AddOrReplace(stopId, new List<Report>() { report });
                }
            }

            //
            // LineId
            //
            string lineId = null;
            for (int i = 0; i < report.GetReferencedLines().Count; i++)
            {
                // Spaces are stripped, so "U 6" and "U6" map to the same key "U6".
                // GetMobileCommunityReportsForLineId and GetMobileCommunityReportsForLineIdForType
                // normalise their input the same way.
                lineId = report.GetReferencedLines()[i].EfaLineID.Replace(" ", "");

                if (AllMobileCommunityReportsByLineId.ContainsKey(lineId))
                {
                    int index = AllMobileCommunityReportsByLineId[lineId].FindIndex(0, AllMobileCommunityReportsByLineId[lineId].Count, rep => report.Id == rep.Id);
                    if (index > -1)
                    {
                        AllMobileCommunityReportsByLineId[lineId].RemoveAt(index);
                    }

                    AllMobileCommunityReportsByLineId[lineId].Add(report);
                }
                else
                {
                    AllMobileCommunityReportsByLineId.AddOrReplace(lineId, new List<Report>() { report });
                }
            }

            if (AllMobileCommunityReportsByID.ContainsKey(report.Id))
            {
                AllMobileCommunityReportsByID.Remove(report.Id);
            }

            // The ID index always ends up holding the latest object for this Id.
            AllMobileCommunityReportsByID.AddOrReplace(report.Id, report);
        }

        /// <summary>
        /// A missing setting means disabled. A stored value that is not a bool makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public bool IsMobileCommunityEnabledForJourneyPlanner()
        {
            bool activated = false;
            Object activeMobileCommunity = ProfileManager.Instance.GetAppSetting("MobileCommunity_Enabled", null);
            if (activeMobileCommunity != null)
            {
                activated = (bool)activeMobileCommunity;
            }

            return activated;
        }

        /// <summary>
        /// Returns true only if a note with the same ID is stored and is Equal to the incoming one,
        /// so an edited note counts as not contained.
        /// </summary>
        protected bool IsNoteContained(Note note)
        {
            lock (_lockObject)
            {
                if (AllNotesByID == null)
                {
                    return false;
                }

                if (AllNotesByID.ContainsKey(note.Id))
                {
                    Note currentNote = AllNotesByID[note.Id];
                    return note.Equals(currentNote);
                }

                return false;
            }
        }

        /// <summary>
        /// A null report gives false. Otherwise it matches on Id alone, without comparing content.
        /// </summary>
        protected bool IsReportContained(Report report)
        {
            lock (_lockObject)
            {
                if (report == null)
                {
                    return false;
                }

                return AllMobileCommunityReportsByID.ContainsKey(report.Id);
            }
        }

        /// <summary>
        /// Returns a new list on each call, so callers may change it freely, but the Note objects
        /// in it are the cached instances.
        /// </summary>
        public List<Note> GetAllNotes()
        {
            lock (_lockObject)
            {
                if (AllNotesByID.Count == 0)
                {
                    return new List<Note>();
                }
                else
                {
                    return AllNotesByID.Values.ToList();
                }
            }
        }

        /// <summary>
        /// Copies the values under the lock, so later index rebuilds do not change the returned
        /// list.
        /// </summary>
        public List<Report> GetAllMobileCommunityReports()
        {
            lock (_lockObject)
            {
                if (AllMobileCommunityReportsByID.Count == 0)
                {
                    return new List<Report>();
                }
                else
                {
                    return new List<Report>(AllMobileCommunityReportsByID.Values);
                }
            }
        }

        /// <summary>
        /// Returns a copy of the type list, or an empty list when that type has no reports.
        /// </summary>
        public List<Report> GetMobileCommunityReportsbyType(ReportType reportType)
        {
            lock (_lockObject)
            {
                if (AllMobileCommunityReportsByType.Count == 0 || !AllMobileCommunityReportsByType.ContainsKey(reportType))
                {
                    return new List<Report>();
                }
                else
                {
                    return new List<Report>(AllMobileCommunityReportsByType[reportType]);
                }
            }
        }

        public List<Report> GetMobileCommunityReportsAtStopId(string stopId)
        {
            lock (_lockObject)
            {
                if (AllMobileCommunityReportsByStopId.Count == 0 || !AllMobileCommunityReportsByStopId.ContainsKey(stopId))
                {
                    return new List<Report>();
                }
                else
                {
                    return new List<Report>(AllMobileCommunityReportsByStopId[stopId]);
                }
            }
        }

        /// <summary>
        /// Filters the stop's reports by type into a new list; an unknown stop gives an empty list.
        /// </summary>
        public List<Report> GetMobileCommunityReportsAtStopIdForType(string stopId, ReportType reportType)
        {
            lock (_lockObject)
            {
                if (AllMobileCommunityReportsByStopId.Count == 0 || !AllMobileCommunityReportsByStopId.ContainsKey(stopId))
                {
                    return new List<Report>();
                }
                else
                {
                    return AllMobileCommunityReportsByStopId[stopId].Where(r => r.Type == reportType).ToList();
                }
            }
        }

        /// <summary>
        /// Only the dictionary is copied. Its values are the same List instances held in the index,
        /// so single-report updates reach them, and edits to them reach the cache.
        /// </summary>
        public Dictionary<string, List<Report>> GetMobileCommunityReportsGroupedByLineId()
        {
            lock (_lockObject)
            {
                if (AllMobileCommunityReportsByLineId.Count == 0)
                {
                    return new Dictionary<string, List<Report>>();
                }
                else
                {
                    return new Dictionary<string, List<Report>>(AllMobileCommunityReportsByLineId);
                }
            }
        }

        /// <summary>
        /// Builds new filtered lists for each line and leaves out lines with no report of the
        /// requested type.
        /// </summary>
        public Dictionary<string, List<Report>> GetMobileCommunityReportsGroupedByLineIdForType(ReportType reportType)
        {
            lock (_lockObject)
            {
                if (AllMobileCommunityReportsByLineId.Count == 0)
                {
                    return new Dictionary<string, List<Report>>();
                }
                else
                {
                    Dictionary<string, List<Report>> dic = new Dictionary<string, List<Report>>();
                    List<Report> reportsByType;

                    foreach (var reportList in AllMobileCommunityReportsByLineId)
                    {
                        reportsByType = reportList.Value.Where(r => r.Type == reportType).ToList();

                        if (reportsByType.Count > 0)
                        {
                            dic.AddOrReplace(reportList.Key, reportsByType);
                        }
                    }

                    return dic;
                }
            }
        }

        /// <summary>
        /// Same filtering as the line version, applied to the stop index; stops without a matching
        /// report are left out.
        /// </summary>
        public Dictionary<string, List<Report>> GetMobileCommunityReportsGroupedByStopIdForType(ReportType reportType)
        {
            lock (_lockObject)
            {
                if (AllMobileCommunityReportsByStopId.Count == 0)
                {
                    return new Dictionary<string, List<Report>>();
                }
                else
                {
                    Dictionary<string, List<Report>> dic = new Dictionary<string, List<Report>>();
                    List<Report> reportsByType;

                    foreach (var reportList in AllMobileCommunityReportsByStopId)
                    {
                        reportsByType = reportList.Value.Where(r => r.Type == reportType).ToList();

                        if (reportsByType.Count > 0)
                        {
                            dic.AddOrReplace(reportList.Key, reportsByType);
                        }
                    }

                    return dic;
                }
            }
        }

        /// <summary>
        /// lineId must not be null. Blanks are removed to match the keys stored by
        /// InsertUpdatedReport, so "U 6" finds the key "U6".
        /// </summary>
        public List<Report> GetMobileCommunityReportsForLineId(string lineId)
        {
            lock (_lockObject)
            {
                string lineIdWithoutBlanks = lineId.Replace(" ", "");
                if (AllMobileCommunityReportsByLineId.Count == 0 || !AllMobileCommunityReportsByLineId.ContainsKey(lineIdWithoutBlanks))
                {
                    return new List<Report>();
                }
                else
                {
                    return new List<Report>(AllMobileCommunityReportsByLineId[lineIdWithoutBlanks]);
                }
            }
        }

        /// <summary>
        /// Same lookup with blanks removed, then filtered by type into a new list.
        /// </summary>
        public List<Report> GetMobileCommunityReportsForLineIdForType(string lineId, ReportType reportType)
        {
            lock (_lockObject)
            {
                string lineIdWithoutBlanks = lineId.Replace(" ", "");
                if (AllMobileCommunityReportsByLineId.Count == 0 || !AllMobileCommunityReportsByLineId.ContainsKey(lineIdWithoutBlanks))
                {
                    return new List<Report>();
                }
                else
                {
                    return AllMobileCommunityReportsByLineId[lineIdWithoutBlanks].Where(r => r.Type == reportType).ToList();
                }
            }
        }

        /// <summary>
        /// Returns null for a null ID or an unknown ID; otherwise it returns the cached Note
        /// instance.
        /// </summary>
        public Note GetNoteById(string noteId)
        {
            if (noteId == null)
            {
                return null;
            }

            lock (_lockObject)
            {
                if (AllNotesByID.Count == 0 || !AllNotesByID.ContainsKey(noteId))
                {
                    return null;
                }
                else
                {
                    return AllNotesByID[noteId];
                }
            }
        }

        /// <summary>
        /// Returns the index's own list, not a copy, so it can change when notes are merged and
        /// edits to it change the cache.
        /// </summary>
        public List<Note> GetNotesAtStop(string stopId)
        {
            if (stopId == null)
            {
                return new List<Note>();
            }

            lock (_lockObject)
            {
                if (AllNotesByStopId.Count == 0 || !AllNotesByStopId.ContainsKey(stopId))
                {
                    return new List<Note>();
                }
                else
                {
                    return AllNotesByStopId[stopId];
                }
            }
        }

        /// <summary>
        /// Exact match on the raw EfaLineID key; like the stop lookup, it returns the live index
        /// list.
        /// </summary>
        public List<Note> GetNotesForLine(string lineId)
        {
            if (lineId == null)
            {
                return new List<Note>();
            }

            lock (_lockObject)
            {
                if (AllNotesByLineId.Count == 0 || !AllNotesByLineId.ContainsKey(lineId))
                {
                    return new List<Note>();
                }
                else
                {
                    return AllNotesByLineId[lineId];
                }
            }
        }

        /// <summary>
        /// Matches by substring, not equality: a lineId of "6" collects notes under both "6" and
        /// "16". A note listed under two matching keys appears twice in the new list.
        /// </summary>
        public List<Note> GetNotesForLineLight(string lineId)
        {
            if (lineId == null)
            {
                return new List<Note>();
            }

            List<Note> addInfoNotes = new List<Note>();

            foreach (var item in AllNotesByLineId)
            {
                if (item.Key.Contains(lineId))
                {
                    addInfoNotes.AddRange(AllNotesByLineId[item.Key]);
                }
            }

            return addInfoNotes;
        }

        /// <summary>
        /// Uses string Equals, so the match is case-sensitive and ordinal. A null provider matches
        /// no note.
        /// </summary>
        public List<Note> GetNotesOfProvider(string provider)
        {
            lock (_lockObject)
            {
                List<Note> notesOfProvider = new List<Note>();

                foreach (Note note in AllNotesByID.Values)
                {
                    if (note.Provider != null && note.Provider.Equals(provider))
                    {
                        notesOfProvider.Add(note);
                    }
                }

                return notesOfProvider;
            }
        }

        /// <summary>
        /// Sends a refresh-only request filtered to one note ID. Its response goes through
        /// UpdateNotes and does not touch the poll throttle.
        /// </summary>
        public void RefreshSpecificNoteId(string noteId)
        {
            if (noteId == null)
            {
                return;
            }

            AddInfoRequest addInfoRequest = new AddInfoRequest(this);
            addInfoRequest.IsJustARefresh = true;
            addInfoRequest.AdditionalParametersAsString = "filterInfoID=" + noteId;
            addInfoRequest.Start();
        }

        /// <summary>
        /// Builds one filterInfoID pair per usable note, joined with "&amp;". For [A, B] the result
        /// is "filterInfoID=A&amp;filterInfoID=B". Null notes or notes without an ID are skipped.
        /// </summary>
        public void RefreshSpecificNotes(List<Note> notesToRefresh)
        {
            if (notesToRefresh == null)
            {
                return;
            }

            AddInfoRequest addInfoRequest = new AddInfoRequest(this);
            addInfoRequest.IsJustARefresh = true;
            string parameters = "";

            int count = 0;
            foreach (Note note in notesToRefresh)
            {
                if (note == null || note.Id == null)
                {
                    continue;
                }

                parameters += "filterInfoID=" + note.Id;
                if (count < (notesToRefresh.Count - 1))
                {
                    parameters += "&";
                }

                count++;
            }

            // Sends nothing when no usable note ID was found, for example for an empty list.
            if (!string.Empty.Equals(parameters))
            {
                addInfoRequest.AdditionalParametersAsString = parameters;
                addInfoRequest.Start();
            }
        }

        /// <summary>
        /// Uses the same community-ID gate as PollMobileCommunity, but starts the request on the
        /// caller's thread. The response is handled in the GetReportDetailsRequest branch.
        /// </summary>
        public void RefreshSpecificReportId(int reportId)
        {
            if (ProfileManager.Instance.GetMobileCommunityID() != null)
            {
                new GetReportDetailsRequest(reportId, this).Start();
            }
            else
            {
                if (OnMobileCommunityReportsRefreshedError != null)
                {
                    OnMobileCommunityReportsRefreshedError(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Returns the live OCCUPANCY list from the type index, not a copy.
        /// </summary>
        public List<Report> GetOccupancyReports()
        {
            if (AllMobileCommunityReportsByType.ContainsKey(ReportType.OCCUPANCY))
            {
                return AllMobileCommunityReportsByType[ReportType.OCCUPANCY];
            }
            else
            {
                return new List<Report>();
            }
        }

        /// <summary>
        /// Looks for occupancy reports whose first line has the same EfaLineID as the event's line
        /// and whose first TripInfo reference's Data contains the trip code of the event's partial
        /// trip. The last match in list order wins, which is the most recently inserted one.
        /// </summary>
        public Report GetLatestOccupancyReport(TripEvent tripEvent)
        {
            List<Report> allOccupancyReports = GetOccupancyReports();
            List<Reference> references;
            Report latestReport = null;

            foreach (Report report in allOccupancyReports)
            {
                if (report.Lines.Count == 0)
                {
                    continue;
                }

                if (tripEvent.Line.EfaLineID.Equals(report.Lines[0].EfaLineID))
                {
                    references = report.ReferencesList.Where(x => x.Type.Equals("TripInfo")).ToList();
                    if (references.Count == 0)
                    {
                        continue;
                    }

                    if (references.First(x => x.Type.Equals("TripInfo")).Data.Contains(tripEvent.Trip.GetPartialTripAt(tripEvent.PartialTripIndex).TripCode))
                    {
                        latestReport = report;
                    }
                }
            }

            return latestReport;
        }

        /// <summary>
        /// Same search for a departure, but it compares the whole Line object with Equals and uses
        /// the departure's own TripCode.
        /// </summary>
        public Report GetLatestOccupancyReport(Departure departure)
        {
            List<Report> allOccupancyReports = GetOccupancyReports();
            List<Reference> references;
            Report latestReport = null;

            foreach (Report report in allOccupancyReports)
            {
                if (report.Lines.Count == 0)
                {
                    continue;
                }

                if (departure.Line.Equals(report.Lines[0]))
                {
                    references = report.ReferencesList.Where(x => x.Type.Equals("TripInfo")).ToList();
                    if (references.Count == 0)
                    {
                        continue;
                    }

                    if (references.First(x => x.Type.Equals("TripInfo")).Data.Contains(departure.TripCode))
                    {
                        latestReport = report;
                    }
                }
            }

            return latestReport;
        }
    }
}
