using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Helpers;
using static Com.Evletro.Common.Util.MainLoop;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.ViewModels.Point;
using Com.Evletro.Companion.ViewModels.Trips;
using Com.Evletro.Companion.Template.Page;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Controller.Page
{
    /// <summary>
    /// Listens both for heartbeats and for commands from this page's view models; OnHeartbeat does
    /// nothing, while OnCommandTriggered handles or forwards the view-model commands.
    /// </summary>
    public class TripPageController : PageController, HeartbeatListener, Com.Evletro.Common.ViewModels.ViewModelListener
    {

        /// <summary>
        /// Values of TripCalculationMode. The success handler and TryToHandleTripError compare
        /// against EARLIER and LATER to choose between the short "no trips" snackbar and the "still
        /// calculating alternatives" snackbar.
        /// </summary>
        public const string TRIP_CALCMODE_NORMAL = "normal";
        public const string TRIP_CALCMODE_EARLIER = "earlier";
        public const string TRIP_CALCMODE_LATER = "later";
        public const string TRIP_CALCMODE_FIRSTLAST = "firstLast";
        public const string TRIP_CALCMODE_FIRST = "first";
        public const string TRIP_CALCMODE_LAST = "last";

        /// <summary>
        /// Type built by CreateInstance. Assigning a subclass of TripPageController here makes
        /// CreateInstance return that subclass; the type needs a public parameterless constructor,
        /// and a type that is not a TripPageController makes the cast throw InvalidCastException.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripPageController);
        /// <summary>
        /// Backing fields for the endpoints. ResetOrigin, ResetDestination and ReturnTrip write
        /// them directly and skip the properties, so those methods save to GlobalDataManager
        /// themselves.
        /// </summary>
        protected Odv _currentOrigin;
        protected Odv _currentDestination;
        /// <summary>
        /// Snapshot of ProfileManager's changed-settings list from the last check;
        /// RequestTripsIfSettingsChanged compares each new snapshot against it.
        /// </summary>
        private List<string> _currentChangedSettings;
        public static TripPageController CreateInstance()
        {
            return (TripPageController)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public Odv CurrentOrigin
        {
            get
            {
                return _currentOrigin;
            }
            set
            {
                // The value is also stored globally under the stop finder's origin usage key, so
                // other pages read the same origin; the destination setter below does the same
                // with its own key.
                _currentOrigin = value;
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN, value);
            }
        }

        public Odv CurrentDestination
        {
            get
            {
                return _currentDestination;
            }
            set
            {
                _currentDestination = value;
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION, value);
            }
        }


        /// <summary>
        /// Null means no vias. The setter also reshapes _tripCategoryControllerList, so assigning
        /// vias is more than a field write.
        /// </summary>
        protected List<ViaPoint> _currentVias;
        public List<ViaPoint> CurrentVias
        {
            get
            {
                return _currentVias;
            }
            set
            {
                _currentVias = value;
                // For null, a fresh controller list comes from the factory, which brings back any
                // Multimodal controller removed in the other branch, and both result handlers are
                // attached to it, as in ResetVias.
                if (value == null)
                {
                    _tripCategoryControllerList = AppConfig.Instance.TripCategoryControllerFactory.GetTripCategoryControllerList();
                    foreach (TripCategoryController controller in _tripCategoryControllerList)
                    {
                        controller.OnTripRequestSuccess += TripCategory_OnTripRequestSuccess;
                        controller.OnTripRequestError += TripCategory_OnTripRequestError;
                    }
                    GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_VIA);
                }
                else
                {
                    // Any non-null list, even an empty one, removes every controller whose key is
                    // exactly "Multimodal" (case-sensitive), so searches with vias run without
                    // that category.
                    _tripCategoryControllerList.RemoveAll(delegate (TripCategoryController con) { return con.Key.Equals("Multimodal"); });
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_VIA, value);
                }
            }
        }

        /// <summary>
        /// When null, RequestTrips falls back to the global "DateTimeSetting" value;
        /// RequestTripsIfSettingsChanged and UpdateTime overwrite it from that global value.
        /// </summary>
        public DateTimeSetting CurrentDateTimeSetting { get; set; }

        /// <summary>
        /// Passed unchanged to every category request. NewTrip leaves it set; only
        /// ResetExcludedLine clears it.
        /// </summary>
        public Line ExcludedLine { get; set; }

        /// <summary>
        /// One of the TRIP_CALCMODE_* values, set by each request method before the category
        /// controllers are called and sent along with TRIP_CALCULATION_FINISHED. RequestTrips does
        /// not set it; callers needing normal mode set it first, as RequestTripsIfSettingsChanged
        /// does.
        /// </summary>
        public string TripCalculationMode { get; set; }

        /// <summary>
        /// Results per category key. In the alternatives-in-list layout all trips live under the
        /// active key; otherwise each category controller's key gets its own collection.
        /// </summary>
        public Dictionary<string, TripResultViewModelCollection> TripResults { get; } = new Dictionary<string, TripResultViewModelCollection>();


        /// <summary>
        /// The collection the page shows. AddViewModelsToCollection assigns the same instance that
        /// sits in TripResults, so clearing one empties the other; SetActiveTripCategoryKey instead
        /// wraps that entry's items in a new collection.
        /// </summary>
        public TripResultViewModelCollection ActiveTripResults { get; protected set; }

        /// <summary>
        /// A reference to this page if exists
        /// </summary>
        public EvletroContentPage TripPage { get; set; }

        /// <summary>
        /// Favourites first, then recent trips that are not favourites. Every change raises
        /// CollectionChanged, which sends UPDATEHISTORY to ControllerListener without a null check,
        /// so the listener must be set before the history is filled.
        /// </summary>
        public ObservableCollection<FavouriteConnectionViewModel> ConnectionHistory { get; private set; }

        /// <summary>
        /// A new random value per instance, assigned in the constructor.
        /// </summary>
        public Guid GUID { get; set; }

        private bool _instanceIsAllowedToRequestTrips = true;
        /// <summary>
        /// Read only by TryToHandleTripError: when true, and the mode is neither earlier nor later
        /// and alternatives are not shown as tabs, a snackbar says alternatives are still being
        /// calculated.
        /// </summary>
        protected bool _areAlternativesAutomaticallyCalculated = true;
        /// <summary>
        /// Shared by the success and error handlers so their updates to TripResults and
        /// _tripCategoryRequestStates never interleave.
        /// </summary>
        protected readonly object _lock = new object();

        /// <summary>
        /// Filled at construction, but no handlers are attached yet; results only reach this
        /// controller after Resume, ResetVias or setting CurrentVias to null.
        /// LoadLastCalculatedTrip and GetLastResultText read element [0] without a check, so the
        /// factory's list must not be empty when they run.
        /// </summary>
        protected List<TripCategoryController> _tripCategoryControllerList = AppConfig.Instance.TripCategoryControllerFactory.GetTripCategoryControllerList();

        //Dictionary to save a TripCategoryController with a TripRequestResult. When every TripCategoryController is in this dictionary, a TripRequest has completed and we can start processing it.          
        public ConcurrentDictionary<TripCategoryController, TripHelper.TripError> _tripCategoryRequestStates = new ConcurrentDictionary<TripCategoryController, TripHelper.TripError>();

        /// <summary>
        /// Key whose results are shown. Changed only by SetActiveTripCategoryKey, and only to a key
        /// that already has trips.
        /// </summary>
        private string _activeTripCategoryKey = "PublicTransport";

        /// <summary>
        /// Starts in normal mode. The history handler is attached here, before any item is added to
        /// ConnectionHistory.
        /// </summary>
        public TripPageController()
        {
            GUID = Guid.NewGuid();
            TripCalculationMode = TRIP_CALCMODE_NORMAL;
            ConnectionHistory = new ObservableCollection<FavouriteConnectionViewModel>();
            ConnectionHistory.CollectionChanged += ConnectionHistory_CollectionChanged;
        }

        /// <summary>
        /// Turns the destination into the origin of a follow-up search. The destination is read
        /// before ResetDestination nulls it, and assigning through CurrentOrigin stores it globally
        /// too. Vias and results are dropped, while the date-time setting is kept.
        /// </summary>
        public void ContinueJourney()
        {
            ResetOrigin();
            // Reset current vias when continue
            ResetVias();
            Odv destination = CurrentDestination;
            ResetDestination();
            CurrentOrigin = destination;
            ClearTripResults();
        }
        /// <summary>
        /// Writes the field directly and stores null globally, bypassing the CurrentOrigin setter;
        /// ResetDestination does the same for the destination.
        /// </summary>
        public void ResetOrigin()
        {
            _currentOrigin = null;
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN, null);
        }
        public void ResetDateTimeSetting()
        {
            // A new default setting is stored both here and globally as one instance, so
            // RequestTripsIfSettingsChanged finds them equal and does not treat the reset as a
            // change.
            CurrentDateTimeSetting = new DateTimeSetting();
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("DateTimeSetting", CurrentDateTimeSetting);
        }
        public void ResetDestination()
        {
            _currentDestination = null;
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION, null);
        }
        public void ResetVias()
        {
            _currentVias = null;
            // Replaces the controller list with a fresh one from the factory and attaches both
            // handlers, restoring any Multimodal controller the CurrentVias setter removed.
            _tripCategoryControllerList = AppConfig.Instance.TripCategoryControllerFactory.GetTripCategoryControllerList();
            foreach (TripCategoryController controller in _tripCategoryControllerList)
            {
                controller.OnTripRequestSuccess += TripCategory_OnTripRequestSuccess;
                controller.OnTripRequestError += TripCategory_OnTripRequestError;
            }
            GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_VIA);
        }
        public void ResetExcludedLine()
        {
            ExcludedLine = null;
        }
        public void NewTrip()
        {
            // Aborting must come first: ResetVias below replaces _tripCategoryControllerList,
            // after which the running controllers can no longer be reached from here.
            foreach (TripCategoryController controller in _tripCategoryControllerList)
            {
                controller.Abort();
            }
            ResetOrigin();
            ResetDestination();
            ResetVias();
            ResetDateTimeSetting();
            ClearTripResults();
        }
        public void ReturnTrip()
        {
            // Swaps the fields directly, then saves both, so the global values end up swapped as
            // well. Trip results stay in place; the analytics below read them.
            Odv tempOrigin = _currentOrigin;
            _currentOrigin = _currentDestination;
            _currentDestination = tempOrigin;

            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN, _currentOrigin);
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION, _currentDestination);
            // The plain swap event is always tracked; the detailed user-tracking event only when
            // AppConfig enables it.
            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_SWAP_ORIGIN_DESTINATION);
            if (AppConfig.Instance.UseUserTrackingAnalyticsEvents)
            {
                // motInfo joins the mode-of-transport value of every leg of every shown trip with
                // commas; for example trips with legs A,B and C build "A,B,C," and the trailing
                // comma is removed to give "A,B,C". With no trips it stays empty.
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                string motInfo = "";
                if (GetActiveTripList() != null)
                {
                    foreach (Trip trip in GetActiveTripList())
                    {
                        foreach (PartialTrip partialTrip in trip.PartialTrips)
                        {
                            motInfo = motInfo + partialTrip.Line.MotTypeOrCode.ToString() + ",";
                        }
                    }
                    if (!string.IsNullOrEmpty(motInfo))
                    {
                        motInfo = motInfo.Remove(motInfo.Length - 1);
                    }
                }
                dictionary.Add(AnalyticsUserTrackingParameter.PARAMETER_CHANGED, "SwitchOriginDestination");
                dictionary.Add(AnalyticsUserTrackingParameter.TRANSPORT_TYPE, motInfo);
                // Names are read after the swap, so START_STATION reports the new origin.
                dictionary.Add(AnalyticsUserTrackingParameter.START_STATION, CurrentOrigin != null ? CurrentOrigin.FullName : null);
                dictionary.Add(AnalyticsUserTrackingParameter.END_STATION, CurrentDestination != null ? CurrentDestination.FullName : null);
                AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.TRIP_PARAMETERS_CHANGED, dictionary);
            }
        }

        /// <summary>
        /// Shows the stored result for the current origin, destination and vias instead of
        /// querying. The wait dialog's cancel action stops the loading on every controller and pops
        /// the top page.
        /// </summary>
        public void LoadLastCalculatedTrip()
        {
            ShowPleaseWait((obj) =>
            {
                foreach (TripCategoryController controller in _tripCategoryControllerList)
                {
                    controller.CancelLoadLastTripResults();
                }
                NavigationManager.Instance.PopAsync();
            });
            // Recorded outcomes, the mode and old results are reset before any stored trips are
            // loaded.
            _tripCategoryRequestStates.Clear();
            TripCalculationMode = TRIP_CALCMODE_NORMAL;
            ClearTripResults();
            // The stamp comes from the first category controller only. -1 means nothing is stored
            // and the date-time setting is left alone; any other value becomes a departure time,
            // saved globally, and ShowLastCalculatedTrip then sends UPDATE_DATE_TIME.
            long lastTripResultStamp = _tripCategoryControllerList[0].GetLastTripResultStamp(_currentOrigin, _currentDestination, _currentVias);
            //set lastTripResultStamp as DepartureTime
            if (lastTripResultStamp != -1)
            {
                if (CurrentDateTimeSetting == null)
                {
                    CurrentDateTimeSetting = new DateTimeSetting();
                }
                CurrentDateTimeSetting.SetDateTime(lastTripResultStamp);
                CurrentDateTimeSetting.IsDepart = true;
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("DateTimeSetting", CurrentDateTimeSetting);
            }
            foreach (TripCategoryController controller in _tripCategoryControllerList)
            {
                controller.LoadLastTripResults(_currentOrigin, _currentDestination, _currentVias);
            }
        }

        /// <summary>
        /// Starts a fresh search across all automatically calculating categories. REQUEST_TRIPS
        /// goes to the listener before any check is made.
        /// </summary>
        public virtual void RequestTrips()
        {
            if (ControllerListener != null)
            {
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.REQUEST_TRIPS);
                ControllerListener.OnCommandTriggered(this, cmd);
            }

            // The cancel action aborts every category controller and pops the top page.
            ShowPleaseWait(obj =>
            {
                foreach (TripCategoryController controller in _tripCategoryControllerList)
                {
                    controller.Abort();
                }
                NavigationManager.Instance.PopAsync();
            });
            // Nothing is requested, not even a log line, when origin or destination is missing or
            // both are the same place. The wait dialog shown above is then hidden again.
            if (_currentOrigin != null
                && _currentDestination != null
                && !_currentOrigin.EqualsIgnoreName(_currentDestination))
            {
                // TripHelper decides whether the points allow a search at all; when it refuses, a
                // message chosen by whether vias exist is logged and the wait dialog is hidden.
                if (TripHelper.IsOdvSelectionViable(_currentOrigin, _currentDestination, _currentVias))
                {
                    // Clear old trip results.
                    ClearTripResults();
                    // Old results and outcomes are cleared on the calling thread, before the
                    // background task sends any request, so the new search's callbacks start from
                    // empty state.
                    _tripCategoryRequestStates?.Clear();

                    //do not wait for completion here in order to safe execution time. Any updates to the ui will be done in each callback. (this is especialy recommended for wp-platform)
                    Task.Run(() =>
                    {
                        try
                        {
                            // departAt is the negation of IsDepart and is passed on as the
                            // requests' departAt argument. dateTime stays -1 when there is no
                            // setting, no date or no time.
                            bool departAt = false;
                            long dateTime = -1;
                            if (CurrentDateTimeSetting == null)
                            {
                                CurrentDateTimeSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
                            }
                            if(CurrentDateTimeSetting != null)
                            {
                                departAt = !CurrentDateTimeSetting.IsDepart;
                                if (CurrentDateTimeSetting.Date != null)
                                {
                                    if (CurrentDateTimeSetting.Time != null)
                                    {
                                        // Milliseconds from the two tick counts: a tick is 100 ns
                                        // and TicksPerMillisecond is 10,000, so a time part of
                                        // 08:30 (306,000,000,000 ticks) adds 30,600,000 ms to the
                                        // date part.
                                        dateTime = (CurrentDateTimeSetting.Date.Value.Ticks + CurrentDateTimeSetting.Time.Value.Ticks) / TimeSpan.TicksPerMillisecond;
                                    }
                                }
                            }
                            // Only controllers with ShouldCalculateAutomatically are asked; the
                            // completion checks count exactly these controllers, so the search
                            // counts as finished when each of them has reported once.
                            foreach (TripCategoryController tripCategoryController in _tripCategoryControllerList)
                            {
                                if (tripCategoryController.ShouldCalculateAutomatically)
                                {
                                    // The controller's EFA decides between the multimodal and the
                                    // plain request; both receive the same arguments.
                                    if (tripCategoryController.Efa.IsMultimodal)
                                    {
                                        tripCategoryController.RequestTripsMultiModal(_currentOrigin, _currentDestination, _currentVias, dateTime, departAt, ExcludedLine);
                                    }
                                    else
                                    {
                                        tripCategoryController.RequestTrips(_currentOrigin, _currentDestination, _currentVias, dateTime, departAt, ExcludedLine);
                                    }
                                }
                            }

                            // A single via tagged DONT_SAVE_IN_PROFILE keeps the whole connection
                            // out of the recent trips; UpdateLastTrip checks the origin and
                            // destination tags itself.
                            bool saveInProfile = true;
                            if (_currentVias != null)
                            {
                                foreach (ViaPoint viaPoint in _currentVias)
                                {
                                    if (viaPoint.Point.HasTag("DONT_SAVE_IN_PROFILE"))
                                    {
                                        saveInProfile = false;
                                        break;
                                    }
                                }
                            }

                            // Runs right after the requests are sent, not after they finish, so
                            // the connection is recorded whatever the search returns.
                            UpdateLastTrip(_currentOrigin, _currentDestination, _currentVias, saveInProfile);
                        }
                        catch (Exception ex)
                        {
                            // Exceptions in the task are only logged; nothing in this catch hides
                            // the wait dialog.
                            EvletroLogger.d("Error in Request Trip Task in TripPageController: " + ex.ToString());
                        }
                    });
                }
                else
                {
                    if (_currentOrigin != null && _currentDestination != null && _currentOrigin.EqualsIgnoreName(_currentDestination))
                    {
                        EvletroLogger.d(I18n.Get("Error_OriginAndDestinationIdentical"));
                    }
                    else if (_currentVias == null || _currentVias.Count == 0)
                    {
                        EvletroLogger.d(I18n.Get("Error_OriginAndDestinationIdentical"));
                    }
                    else
                    {
                        EvletroLogger.d(I18n.Get("Error_OriginAndDestinationAndViaIdentical"));
                    }
                    HidePleaseWait();
                }
            }
            else
            {
                HidePleaseWait();
            }
        }

        /// <summary>
        /// Returns true and starts a new normal search when the imported-profile flag is set, the
        /// profile's changed-settings list differs from the last snapshot, or the global date-time
        /// setting differs from the current one.
        /// </summary>
        public bool RequestTripsIfSettingsChanged() // returns whether settings are changed or not
        {
            bool changed = false;
            List<string> changedSettings = ProfileManager.Instance.GetChangedSettingsAsList();
            // when profile was imported and overwritten
            if (GlobalDataManager.Instance.HasGlobalValue("ModesharerSettingsChanged"))
            {
                // The flag is removed once read, so it triggers a single search.
                changed = true;
                GlobalDataManager.Instance.RemoveGlobalValue("ModesharerSettingsChanged");
            }
            // A first call with no snapshot counts as changed, because AreStringListsEqual returns
            // false for null; SetCurrentChangedSettings primes the snapshot to avoid that.
            if (!AreStringListsEqual(_currentChangedSettings, changedSettings))
            {
                changed = true;
            }

            _currentChangedSettings = changedSettings;

            DateTimeSetting dateTimeSetting = null;
            // A global setting that differs by != from the current one is a change, and so is a
            // missing global value while a current one exists. Either way CurrentDateTimeSetting
            // then takes the global value, which may be null.
            if (GlobalDataManager.Instance.HasGlobalValue("DateTimeSetting"))
            {
                dateTimeSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
                if (CurrentDateTimeSetting != dateTimeSetting)
                {
                    changed = true;
                }

            }
            else if (CurrentDateTimeSetting != null)
            {
                changed = true;
            }

            CurrentDateTimeSetting = dateTimeSetting;

            if (changed)
            {
                // Normal mode is set before searching so the success handler does not treat the
                // new results as an earlier or later page.
                TripCalculationMode = TRIP_CALCMODE_NORMAL;
                RequestTrips();
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.REQUEST_TRIPS);
                // ControllerListener is used here without a null check, so it must be set whenever
                // settings have changed.
                ControllerListener.OnCommandTriggered(this, cmd);
            }

            return changed;
        }

        /// <summary>
        /// Resets Trip Result Collection and Dictionary
        /// </summary>
        public void ClearTripResults()
        {
            if (ActiveTripResults != null)
            {
                ActiveTripResults.Clear();
                ActiveTripResults = null;
            }
            TripResults?.Clear();
        }

        public void RequestEarlierTrips()
        {
            // Two trips by default; RequestLaterTrips uses the same default.
            RequestEarlierTrips(2);
        }

        /// <summary>
        /// Pages from the shown results, so with no active results nothing happens, not even the
        /// wait dialog. Results are not cleared: new trips are merged into the existing
        /// collections.
        /// </summary>
        public void RequestEarlierTrips(int numberOfTrips)
        {
            if (_currentOrigin != null && _currentDestination != null)
            {
                if (ActiveTripResults == null || ActiveTripResults.Count == 0)
                {
                    return;
                }
                ShowPleaseWait(obj =>
                {
                    foreach (TripCategoryController controller in _tripCategoryControllerList)
                    {
                        controller.Abort();
                    }
                });
                TripCalculationMode = TRIP_CALCMODE_EARLIER;
                // Outcomes are reset so the handlers wait only for this page request.
                _tripCategoryRequestStates.Clear();

                CallEarlierTripsInCategoryControllerList(numberOfTrips);
            }
        }

        /// <summary>
        /// Every controller except one keyed "MultiModal" in any letter case is asked, each passing
        /// its own key along.
        /// </summary>
        protected virtual void CallEarlierTripsInCategoryControllerList(int numberOfTrips)
        {
            foreach (TripCategoryController tripCategoryController in _tripCategoryControllerList)
            {
                if (!tripCategoryController.Key.Equals("MultiModal", StringComparison.InvariantCultureIgnoreCase))
                {
                    tripCategoryController.RequestEarlierTrips(numberOfTrips, ExcludedLine, tripCategoryController.Key);
                }
            }
        }

        /// <summary>
        /// Unlike earlier and later, first and last replace the results, and every controller in
        /// the list is asked, a multimodal one included.
        /// </summary>
        public void RequestFirstTrip()
        {
            if (_currentOrigin != null && _currentDestination != null)
            {
                // Clear old trip results.
                ClearTripResults();
                _tripCategoryRequestStates.Clear();
                ShowPleaseWait(obj =>
                {
                    foreach (TripCategoryController controller in _tripCategoryControllerList)
                    {
                        controller.Abort();
                    }
                });
                TripCalculationMode = TRIP_CALCMODE_FIRST;

                CallFirstTripInCategoryControllerList();
            }
        }

        /// <summary>
        /// Virtual like the other Call* methods, so subclasses can change which controllers take
        /// part and how they are asked.
        /// </summary>
        protected virtual void CallFirstTripInCategoryControllerList()
        {
            foreach (TripCategoryController tripCategoryController in _tripCategoryControllerList)
            {
                tripCategoryController.RequestFirstTrip(ExcludedLine);
            }
        }

        public void RequestLastTrip()
        {
            if (_currentOrigin != null && _currentDestination != null)
            {
                // Clear old trip results.
                ClearTripResults();
                _tripCategoryRequestStates.Clear();
                ShowPleaseWait(obj =>
                {
                    foreach (TripCategoryController controller in _tripCategoryControllerList)
                    {
                        controller.Abort();
                    }
                });
                TripCalculationMode = TRIP_CALCMODE_LAST;

                CallLastTripInCategoryControllerList();
            }
        }

        protected virtual void CallLastTripInCategoryControllerList()
        {
            foreach (TripCategoryController tripCategoryController in _tripCategoryControllerList)
            {
                tripCategoryController.RequestLastTrip(ExcludedLine);
            }
        }

        public void RequestLaterTrips()
        {
            RequestLaterTrips(2);
        }

        public void RequestLaterTrips(int numberOfTrips)
        {
            if (_currentOrigin != null && _currentDestination != null)
            {
                if (ActiveTripResults == null || ActiveTripResults.Count == 0)
                {
                    return;
                }
                ShowPleaseWait(obj =>
                {
                    foreach (TripCategoryController controller in _tripCategoryControllerList)
                    {
                        controller.Abort();
                    }
                });
                // Same flow as RequestEarlierTrips, in LATER mode.
                TripCalculationMode = TRIP_CALCMODE_LATER;
                _tripCategoryRequestStates.Clear();

                CallLaterTripsInCategoryControllerList(numberOfTrips);
            }
        }

        protected virtual void CallLaterTripsInCategoryControllerList(int numberOfTrips)
        {
            foreach (TripCategoryController tripCategoryController in _tripCategoryControllerList)
            {
                if (!tripCategoryController.Key.Equals("MultiModal", StringComparison.InvariantCultureIgnoreCase))
                {
                    tripCategoryController.RequestLaterTrips(numberOfTrips, ExcludedLine, tripCategoryController.Key);
                }
            }
        }

        public void UpdateHistory()
        {
            UpdateFavouriteConnectionHistory();
        }

        /// <summary>
        /// Rebuilds the list on the main thread: clear, then favourites, then recent trips that
        /// ProfileManager does not mark as favourite. The clear and each add raise
        /// CollectionChanged, so one rebuild sends several UPDATEHISTORY commands.
        /// </summary>
        private void UpdateFavouriteConnectionHistory()
        {
            MainThreadHelper.CheckedInvokeOnMainThread(new Action(() =>
            {
                ConnectionHistory.Clear();
                foreach (FavouriteConnection connection in ProfileManager.Instance.GetFavouriteTrips())
                {
                    EvletroLogger.v("FavConn: " + connection.ToString());
                    ConnectionHistory.Add(FavouriteConnectionViewModel.CreateInstance(connection, this));
                }

                foreach (FavouriteConnection connection in ProfileManager.Instance.GetLastTrips())
                {
                    if (!ProfileManager.Instance.IsFavouriteTrip(connection))
                    {
                        EvletroLogger.v("HistoryConn: " + connection.ToString());
                        ConnectionHistory.Add(FavouriteConnectionViewModel.CreateInstance(connection, this));
                    }
                }
            }), false);
        }

        private void ConnectionHistory_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.ControllerListener.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.UPDATEHISTORY));
        }

        /// <summary>
        /// Re-attaches the success and error handlers. Removing before adding keeps each handler
        /// attached once even when Resume runs repeatedly; for ordinary events, removing a handler
        /// that is not attached does nothing.
        /// </summary>
        public override void Resume()
        {
            // A null list is replaced by a fresh one from the factory.
            if (_tripCategoryControllerList == null)
            {
                _tripCategoryControllerList = Com.Evletro.Common.Util.AppConfig.Instance.TripCategoryControllerFactory.GetTripCategoryControllerList();
                foreach (TripCategoryController controller in _tripCategoryControllerList)
                {
                    controller.OnTripRequestSuccess += TripCategory_OnTripRequestSuccess;
                    controller.OnTripRequestError += TripCategory_OnTripRequestError;
                }
            }
            else
            {
                foreach (TripCategoryController controller in _tripCategoryControllerList)
                {
                    controller.OnTripRequestSuccess -= TripCategory_OnTripRequestSuccess;
                    controller.OnTripRequestError -= TripCategory_OnTripRequestError;
                    controller.OnTripRequestSuccess += TripCategory_OnTripRequestSuccess;
                    controller.OnTripRequestError += TripCategory_OnTripRequestError;
                }
            }
        }

        /// <summary>
        /// Records the current changed-settings list so the next RequestTripsIfSettingsChanged only
        /// reacts to later changes.
        /// </summary>
        public void SetCurrentChangedSettings()
        {
            _currentChangedSettings = ProfileManager.Instance.GetChangedSettingsAsList();
        }

        /// <summary>
        /// Order-sensitive element comparison; null on either side gives false, even when both are
        /// null. Example: ["a","b"] against ["b","a"] is false, ["a","b"] against ["a","b"] is
        /// true.
        /// </summary>
        private bool AreStringListsEqual(List<string> list1, List<string> list2)
        {
            if (list1 == null || list2 == null) return false;
            if (list1.Count != list2.Count) return false;
            // reachable to this point, means both lists are non-null with same length

            for (int i = 0; i < list1.Count; i++)
            {
                if (!list1[i].Equals(list2[i])) return false;
            }

            return true;
        }

        public override void Pause()
        {
            // Running requests are aborted before the handlers are detached, so a paused page
            // handles no results until Resume.
            foreach (TripCategoryController controller in _tripCategoryControllerList)
            {
                controller.Abort();
            }

            foreach (TripCategoryController controller in _tripCategoryControllerList)
            {
                controller.OnTripRequestSuccess -= TripCategory_OnTripRequestSuccess;
                controller.OnTripRequestError -= TripCategory_OnTripRequestError;
            }
        }

        public override void TearDown()
        {
            // Aborts all requests, detaches the success handler and empties the results.
            foreach (TripCategoryController controller in _tripCategoryControllerList)
            {
                controller.Abort();
            }

            foreach (TripCategoryController controller in _tripCategoryControllerList)
            {
                controller.OnTripRequestSuccess -= TripCategory_OnTripRequestSuccess;
            }

            ClearTripResults();
        }

        protected virtual void TripCategory_OnTripRequestError(object sender, TripHelper.TripError error)
        {
            // Records the controller's error under the shared lock. GetOrAdd keeps the first
            // outcome per controller, so a second callback from the same controller does not
            // change it. The global "AutomaticallyShowWalkDetails" value is removed on any error.
            lock (_lock)
            {
            TripCategoryController tripCategoryController = (TripCategoryController)sender;
            _tripCategoryRequestStates.GetOrAdd(tripCategoryController, error);
            GlobalDataManager.Instance.RemoveGlobalValue("AutomaticallyShowWalkDetails");

            TryToHandleTripError();
            }
        }

        /// <summary>
        /// True when this category has a stored result for the current origin, destination and
        /// vias.
        /// </summary>
        protected bool IsLastResultStored(TripCategoryController category)
        {
            Odv origin = _currentOrigin;
            Odv destination = _currentDestination;
            List<ViaPoint> vias = _currentVias;
            if (category.IsLastResultStored(origin, destination, vias))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True as soon as any category has a stored result; false for an empty list.
        /// </summary>
        protected bool IsLastResultStored(List<TripCategoryController> categories)
        {
            Odv origin = _currentOrigin;
            Odv destination = _currentDestination;
            List<ViaPoint> vias = _currentVias;

            bool result = false;
            foreach (TripCategoryController category in categories)
            {
                if (category.IsLastResultStored(origin, destination, vias))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Label for the "show last result" action: the localized text plus the first controller's
        /// stored stamp as date and time in parentheses.
        /// </summary>
        protected string GetLastResultText()
        {
            Odv origin = _currentOrigin;
            Odv destination = _currentDestination;
            List<ViaPoint> vias = _currentVias;
            long time = _tripCategoryControllerList[0].GetLastTripResultStamp(origin, destination, vias);
            return I18n.Get("TripResult_ShowLastResult") + " (" + DateTimeHelper.GetDateString(time) + " " + DateTimeHelper.GetTimeString(time, true) + ")";
        }

        protected virtual void TripCategory_OnTripRequestSuccess(object sender, TripCategoryController.TripResult tripResult)
        {
            // Success callbacks can arrive from several category controllers on different threads.
            // The lock serialises changes to TripResults and the before and after counts. Error
            // callbacks take the same lock.
            lock (_lock)
            {
                TripCategoryController tripCategoryController = (TripCategoryController)sender;
                // A null error marks success; as in the error handler, GetOrAdd keeps the first
                // outcome per controller.
                _tripCategoryRequestStates.GetOrAdd(tripCategoryController, (TripHelper.TripError)null);
                DateTimeSetting dateTimeSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");

                // The active key's count is taken before and after adding, to see whether this
                // callback showed anything new. Both counts use the active key, not the sender's
                // key, so in the per-category layout trips of another category never count as new.
                int countBefore = 0;
                if (TripResults.ContainsKey(GetActiveTripCategoryKey()))
                {
                    countBefore = TripResults[GetActiveTripCategoryKey()].Count;
                }

                List<TripViewModel> tripViewModelList = new List<TripViewModel>();
                foreach (Trip trip in tripResult.Trips)
                {
                    TripViewModel tripViewModel = TripViewModel.CreateInstance(trip, this);
                    tripViewModelList.Add(tripViewModel);
                }


                AddViewModelsToCollection(tripCategoryController.Key, tripViewModelList);

                int countNow = 0;
                if (TripResults.ContainsKey(GetActiveTripCategoryKey()))
                {
                    countNow = TripResults[GetActiveTripCategoryKey()].Count;
                }

                bool noNewTripsShown = false;
                // When nothing new appeared, every automatic controller has reported and this was
                // an earlier or later page, a short "no trips" snackbar is shown and
                // TryToHandleTripError is skipped. An empty Multimodal result shows no snackbar,
                // so TryToHandleTripError runs instead.
                if (countNow == countBefore)
                {
                    if (_tripCategoryControllerList.Where(con => con.ShouldCalculateAutomatically).Count() == _tripCategoryRequestStates.Count)
                    {
                        if (TripCalculationMode.Equals(TRIP_CALCMODE_LATER) || TripCalculationMode.Equals(TRIP_CALCMODE_EARLIER))
                        {

                            if (tripCategoryController.Key != "Multimodal" || tripViewModelList.Count != 0)
                            {
                                HidePleaseWait();
                                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_SNACKBAR);
                                cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.Get("Error_NoTrips_Header"));
                                cmd.SetParameter(EvletroCommandParameter.DURATION, EvletroSnackbar.SnackbarDuration.SHORT);
                                if (ControllerListener != null)
                                {
                                    ControllerListener.OnCommandTriggered(this, cmd);
                                }
                                noNewTripsShown = true;
                            }
                        }
                    }
                }

                if (!noNewTripsShown)
                {
                    TryToHandleTripError();
                }

                // TRIP_CALCULATION_FINISHED goes out for every callback, with the mode and the
                // reporting controller's key, whether or not trips were added.
                if (ControllerListener != null)
                {
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.TRIP_CALCULATION_FINISHED);
                    cmd.SetParameter(EvletroCommandParameter.MODE, TripCalculationMode);
                    cmd.SetParameter(EvletroCommandParameter.CONTROLLER_KEY, tripCategoryController.Key);
                    ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
        }

        /// <summary>
        /// Two layouts. With more than one category controller configured and alternatives shown in
        /// the list, one multimodal collection under the active key holds all trips: the active
        /// category's trips are merged in order, other categories' trips become alternative items.
        /// Otherwise each key gets its own collection.
        /// </summary>
        protected virtual void AddViewModelsToCollection(string key, List<TripViewModel> tripViewModelList)
        {
            if (AppConfig.Instance.TripCategoryControllerFactory.TripCategoryControllerCount > 1 && AppConfig.Instance.Trips_MultimodalViewMode.Equals(AppConfig.MultimodalViewMode.AlternativesInList))
            {
                TripResultViewModelCollectionMultimodal tripResultViewModelCollectionMultimodal = null;
                if (!TripResults.ContainsKey(GetActiveTripCategoryKey()))
                {
                    // The first callback, from whichever category, creates the shared collection;
                    // the cast in the else branch relies on the entry under the active key having
                    // been created here.
                    tripResultViewModelCollectionMultimodal = TripResultViewModelCollectionMultimodal.CreateInstance(null, null);
                    TripResults.Add(GetActiveTripCategoryKey(), tripResultViewModelCollectionMultimodal);
                }
                else
                {
                    tripResultViewModelCollectionMultimodal = (TripResultViewModelCollectionMultimodal)TripResults[GetActiveTripCategoryKey()];
                }

                // NEW_TRIP_RESULTS is sent on every add for the active category, but for
                // alternatives only when the main list was empty beforehand.
                if (GetActiveTripCategoryKey().Equals(key))
                {
                    tripResultViewModelCollectionMultimodal.AddOrdered(tripViewModelList);
                    ActiveTripResults = tripResultViewModelCollectionMultimodal;

                    if (ControllerListener != null)
                    {
                        EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.NEW_TRIP_RESULTS);
                        ControllerListener.OnCommandTriggered(this, cmd);
                    }
                }
                else
                {
                    bool isListEmptyBefore = tripResultViewModelCollectionMultimodal.ObservableCollection.Count == 0;
                    tripResultViewModelCollectionMultimodal.AddAlternativeItems(tripViewModelList);

                    if (isListEmptyBefore && ControllerListener != null)
                    {
                        EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.NEW_TRIP_RESULTS);
                        ControllerListener.OnCommandTriggered(this, cmd);
                    }
                }
            }
            else
            {
                // Existing key: the batch is merged in order and NEW_TRIP_RESULTS is sent.
                if (TripResults.ContainsKey(key))
                {
                    TripResults[key].AddOrdered(tripViewModelList);
                    if (ControllerListener != null)
                    {
                        EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.NEW_TRIP_RESULTS);
                        ControllerListener.OnCommandTriggered(this, cmd);
                    }
                }
                else
                {
                    // New key: the collection is built from this batch. Only the active key
                    // becomes ActiveTripResults and gets NEW_TRIP_RESULTS; every new key, active
                    // or not, gets UPDATE_TAB_HEADER.
                    TripResultViewModelCollection tripResultViewModelCollection = TripResultViewModelCollection.CreateInstance(tripViewModelList, null);
                    TripResults.AddOrReplace(key, tripResultViewModelCollection);

                    if (GetActiveTripCategoryKey().Equals(key))
                    {
                        ActiveTripResults = tripResultViewModelCollection;

                        if (ControllerListener != null)
                        {
                            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.NEW_TRIP_RESULTS);
                            ControllerListener.OnCommandTriggered(this, cmd);
                            EvletroCommand updateTabHeader = new EvletroCommand(EvletroCommandAction.UPDATE_TAB_HEADER);
                            updateTabHeader.SetParameter(EvletroCommandParameter.CONTROLLER_KEY, key);
                            ControllerListener.OnCommandTriggered(this, updateTabHeader);
                        }
                    }
                    else if (ControllerListener != null)
                    {
                        EvletroCommand updateTabHeader = new EvletroCommand(EvletroCommandAction.UPDATE_TAB_HEADER);
                        updateTabHeader.SetParameter(EvletroCommandParameter.CONTROLLER_KEY, key);
                        ControllerListener.OnCommandTriggered(this, updateTabHeader);
                    }
                }
            }
        }

        /// <summary>
        /// Decides what the page shows after each callback. Completion means one recorded outcome
        /// per controller with ShouldCalculateAutomatically; for example with three such
        /// controllers and two outcomes recorded, the search still counts as running.
        /// </summary>
        protected virtual void TryToHandleTripError()
        {
            // Still running: once some trips exist, the wait dialog is hidden and, unless
            // alternatives are shown as tabs or the mode is earlier or later, a medium snackbar
            // says alternatives are still coming. Without trips the wait dialog stays.
            if (_tripCategoryControllerList.Where(con => con.ShouldCalculateAutomatically).Count() != _tripCategoryRequestStates.Count)
            {
                if (AreTripResultsAvailable())
                {
                    HidePleaseWait();
                    if (_areAlternativesAutomaticallyCalculated && AppConfig.Instance.Trips_MultimodalViewMode != AppConfig.MultimodalViewMode.AlternativesAsTabs && !TripCalculationMode.Equals(TRIP_CALCMODE_LATER) && !TripCalculationMode.Equals(TRIP_CALCMODE_EARLIER))
                    {
                        EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_SNACKBAR);
                        cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.Get("TripCalculation_StillCalculatingAlternatives"));
                        cmd.SetParameter(EvletroCommandParameter.DURATION, EvletroSnackbar.SnackbarDuration.MEDIUM);
                        if (ControllerListener != null)
                        {
                            ControllerListener.OnCommandTriggered(this, cmd);
                        }
                    }
                }
            }
            else
            {
                // Finished: the wait dialog and any snackbar are hidden.
                HidePleaseWait();
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.HIDE_SNACKBAR);
                if (ControllerListener != null)
                {
                    ControllerListener.OnCommandTriggered(this, cmd);
                }
            }

            // Also true when no outcome is recorded yet, because an empty dictionary holds no
            // errors.
            bool tripRequestResult = DidAllTripRequestsFinishSuccessfully();

            // All finished without errors but with no trips: the assistant offers Retry plus at
            // most one relaxed retry, chosen from the first controller in this order: excluded
            // modes, PR options, BR options, mobility options, short walk duration. The
            // description is replaced to match the chosen option.
            if (tripRequestResult && !AreTripResultsAvailable()) // no error but no trip results available either
            {
                if (_tripCategoryControllerList.Where(con => con.ShouldCalculateAutomatically).Count() == _tripCategoryRequestStates.Count)
                {
                    ErrorAssistantParameters errorAssistantParameters = new ErrorAssistantParameters()
                    {
                        Header = I18n.Get("Error_NoTrips_Header"),
                        Description = I18n.Get("Error_NoTrips_Description"),
                        Actions = new List<Action>(),
                        ActionLabels = new List<string>()
                    };

                    errorAssistantParameters.ActionLabels.Add(I18n.Get("Retry"));
                    errorAssistantParameters.Actions.Add(ReRequestTrip());

                    if (_tripCategoryControllerList.Count > 0)
                    {
                        if (_tripCategoryControllerList[0].AreMOTsExcluded())
                        {
                            errorAssistantParameters.ActionLabels.Add(I18n.Get("RetryWithAllMOTs"));
                            errorAssistantParameters.Actions.Add(ReRequestTripWithAllMOTs());

                            errorAssistantParameters.Description = I18n.Get("Error_NoTrips_MOTsRestrictedDescription");
                        }
                        else if (_tripCategoryControllerList[0].ArePROptionsEnabled())
                        {
                            errorAssistantParameters.ActionLabels.Add(I18n.Get("RetryWithoutPR"));
                            errorAssistantParameters.Actions.Add(ReRequestTripWithoutPR());

                            errorAssistantParameters.Description = I18n.Get("Error_NoTrips_PRDescription");
                        }
                        else if (_tripCategoryControllerList[0].AreBROptionsEnabled())
                        {
                            errorAssistantParameters.ActionLabels.Add(I18n.Get("RetryWithoutBR"));
                            errorAssistantParameters.Actions.Add(ReRequestTripWithoutBR());

                            errorAssistantParameters.Description = I18n.Get("Error_NoTrips_BRDescription");
                        }
                        else if (_tripCategoryControllerList[0].AreMobilityOptionsEnabled())
                        {
                            errorAssistantParameters.ActionLabels.Add(I18n.Get("RetryWithoutMobilityRestrictions"));
                            errorAssistantParameters.Actions.Add(ReRequestTripWithoutMobilityRestrictions());

                            errorAssistantParameters.Description = I18n.Get("Error_NoTrips_MobilityRestrictionsDescription");
                        }
                        else if (_tripCategoryControllerList[0].IsShortWalkDurationSet())
                        {
                            errorAssistantParameters.ActionLabels.Add(I18n.Get("RetryWithLongerWalk"));
                            errorAssistantParameters.Actions.Add(ReRequestTripWithLongerWalks());

                            errorAssistantParameters.Description = I18n.Get("Error_NoTrips_ShortWalkDurationDescription");
                        }
                    }

                    if (ControllerListener != null)
                    {
                        EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                        cmd.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, errorAssistantParameters);
                        ControllerListener.OnCommandTriggered(this, cmd);
                    }
                    return;
                }


            }

            // Error path: runs when at least one error and no success are recorded, without
            // waiting for the remaining controllers, so the first error of a search can already
            // show the assistant.
            if (!tripRequestResult && !IsAtLeastOneRequestSuccessful())
            {
                if (!tripRequestResult) // error occurred
                {
                    // Keeps the last non-null error met while enumerating; ConcurrentDictionary
                    // has no fixed order, so with several errors any of them may be chosen.
                    TripHelper.TripError tripError = null;
                    foreach (KeyValuePair<TripCategoryController, TripHelper.TripError> kv in _tripCategoryRequestStates)
                    {
                        if (kv.Value != null)
                            tripError = kv.Value;
                    }
                    if (tripError != null)
                    {
                        ErrorAssistantParameters errorAssistantParameters = new ErrorAssistantParameters() { Header = "", Description = "", ActionLabels = new List<string>(), Actions = new List<Action>() };
                        // No connection: Retry, plus the stored last result when any category has
                        // one.
                        if (tripError.EvletroHttpStatusCode == NetworkEvletroHttpStatusCode.NO_CONNECTION)
                        {
                            errorAssistantParameters.ActionLabels = new List<string>();
                            errorAssistantParameters.Actions = new List<Action>();
                            errorAssistantParameters.Header = I18n.Get("Error_NoConnectionToServer_Header");
                            errorAssistantParameters.Description = I18n.Get("Error_NoConnectionToServer_Description");
                            errorAssistantParameters.ActionLabels.Add(I18n.Get("Retry"));
                            errorAssistantParameters.Actions.Add(ReRequestTrip());

                            if (IsLastResultStored(_tripCategoryControllerList))
                            {
                                errorAssistantParameters.ActionLabels.Add(GetLastResultText());
                                errorAssistantParameters.Actions.Add(ShowLastCalculatedTrip());
                            }
                        }
                        else if (tripError.EvletroHttpStatusCode == NetworkEvletroHttpStatusCode.HTTP_INVALID_CONTENT || tripError.EvletroHttpStatusCode == NetworkEvletroHttpStatusCode.HTTP_4XX)
                        {
                            // Client errors and invalid content: Retry, plus the stored result
                            // only when there is exactly one category controller and it has one.
                            // The server-error branch below follows the same rule.
                            errorAssistantParameters.ActionLabels = new List<string>();
                            errorAssistantParameters.Actions = new List<Action>();
                            errorAssistantParameters.Header = I18n.Get("Error_Http4xx_Header");
                            errorAssistantParameters.Description = I18n.Get("Error_Http4xx_Description");
                            errorAssistantParameters.ActionLabels.Add(I18n.Get("Retry"));
                            errorAssistantParameters.Actions.Add(ReRequestTrip());
                            if (_tripCategoryControllerList.Count == 1 && IsLastResultStored(_tripCategoryControllerList[0]))
                            {
                                errorAssistantParameters.ActionLabels.Add(GetLastResultText());
                                errorAssistantParameters.Actions.Add(ShowLastCalculatedTrip());
                            }
                        }
                        else if (tripError.EvletroHttpStatusCode == NetworkEvletroHttpStatusCode.HTTP_5XX)
                        {
                            errorAssistantParameters.ActionLabels = new List<string>();
                            errorAssistantParameters.Actions = new List<Action>();
                            errorAssistantParameters.Header = I18n.Get("Error_Http5xx_Header");
                            errorAssistantParameters.Description = I18n.Get("Error_Http5xx_Description");
                            errorAssistantParameters.ActionLabels.Add(I18n.Get("Retry"));
                            errorAssistantParameters.Actions.Add(ReRequestTrip());
                            if (_tripCategoryControllerList.Count == 1 && IsLastResultStored(_tripCategoryControllerList[0]))
                            {
                                errorAssistantParameters.ActionLabels.Add(GetLastResultText());
                                errorAssistantParameters.Actions.Add(ShowLastCalculatedTrip());
                            }
                        }
                        else if (tripError.EvletroHttpStatusCode == NetworkEvletroHttpStatusCode.HTTP_UNANTICIPATED_CONTENT)
                        {
                            // Uses the assistant parameters carried by the error as they are.
                            errorAssistantParameters = tripError.ErrorAssistantParameters;
                        }
                        else if (tripError.EvletroHttpStatusCode == NetworkEvletroHttpStatusCode.HTTP_UNPARSABLE_CONTENT)
                        {
                            // Unparsable content is shown as an invalid date; the only action
                            // opens the date-time picker for trips, and the assistant stays open
                            // after the tap.
                            errorAssistantParameters.DontHideErrorAssistantOnClick = true;
                            errorAssistantParameters.Header = I18n.Get("Error_NoTrips_Header");
                            errorAssistantParameters.Description = I18n.Get("Error_InvalidDate_Description");
                            errorAssistantParameters.Actions = new List<Action>();
                            errorAssistantParameters.ActionLabels = new List<string>();
                            Action a = async () =>   // go to date time page
                            {
                                await NavigationManager.Instance.PushAsync(new DateTimePickerPage(DateTimePickerPage.Purpose.Trips));
                            };
                            errorAssistantParameters.Actions.Add(a);
                            errorAssistantParameters.ActionLabels.Add(I18n.Get("InvalidDate_GoToDatePicker"));
                        }
                        else
                        {
                            // default
                            errorAssistantParameters.ActionLabels = new List<string>();
                            // Any other code: generic no-trips header, empty description and a
                            // Retry action.
                            errorAssistantParameters.Actions = new List<Action>();
                            errorAssistantParameters.Header = I18n.Get("Error_NoTrips_Header");
                            errorAssistantParameters.ActionLabels.Add(I18n.Get("Retry"));
                            errorAssistantParameters.Actions.Add(ReRequestTrip());
                        }
                        if (ControllerListener != null)
                        {
                            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                            cmd.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, errorAssistantParameters);
                            ControllerListener.OnCommandTriggered(this, cmd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when any category collection holds at least one trip.
        /// </summary>
        protected bool AreTripResultsAvailable()
        {
            foreach (TripResultViewModelCollection value in TripResults.Values)
            {
                if (value.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when no recorded outcome is an error, including when none is recorded.
        /// </summary>
        protected bool DidAllTripRequestsFinishSuccessfully()
        {
            foreach (KeyValuePair<TripCategoryController, TripHelper.TripError> kv in _tripCategoryRequestStates)
            {
                if (kv.Value != null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// False when nothing is recorded.
        /// </summary>
        protected bool IsAtLeastOneRequestSuccessful()
        {
            foreach (KeyValuePair<TripCategoryController, TripHelper.TripError> kv in _tripCategoryRequestStates)
            {
                if (kv.Value == null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the controller with the active key has reported success.
        /// </summary>
        protected bool IsActiveCategoryControllerRequestSuccessful()
        {
            foreach (KeyValuePair<TripCategoryController, TripHelper.TripError> kv in _tripCategoryRequestStates)
            {
                if (kv.Key.Key.Equals(GetActiveTripCategoryKey()) && kv.Value == null)
                {
                    return true;
                }
            }
            return false;
        }

        public List<Trip> GetActiveTripList()
        {
            // Never returns null: with no active results the list is empty.
            List<Trip> list = new List<Trip>();

            if (ActiveTripResults == null)
                return list;

            foreach (TripViewModel tmv in ActiveTripResults.TripItems)
            {
                list.Add(tmv.Trip);
            }

            return list;
        }

        public virtual string GetActiveTripCategoryKey()
        {
            return _activeTripCategoryKey;
        }

        public void SetActiveTripCategoryKey(string key)
        {
            // Ignored for keys with no trips. Otherwise the key's trips are wrapped in a new
            // collection for display and TRIP_CATEGORY_CHANGED is sent.
            if (TripResults.ContainsKey(key) && TripResults[key].Count > 0)
            {
                List<TripViewModel> list = TripResults[key].TripItems;
                _activeTripCategoryKey = key;
                TripResultViewModelCollection tripResultViewModelCollection = TripResultViewModelCollection.CreateInstance(list, null);
                ActiveTripResults = tripResultViewModelCollection;
                if (ControllerListener != null)
                {
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.TRIP_CATEGORY_CHANGED);
                    ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
        }

        /// <summary>
        /// Heartbeats are ignored.
        /// </summary>
        public void OnHeartbeat(long sinceLastHeartbeat)
        {
        }

        /// <summary>
        /// Builds an action for the error assistant; RequestTrips runs only when its button is
        /// used.
        /// </summary>
        protected Action ReRequestTrip()
        {
            return new Action(() =>
            {
                RequestTrips();
            });
        }

        /// <summary>
        /// The relaxed retries bypass RequestTrips: each shows the wait dialog, asks every
        /// controller to rerun without its option and sends REQUEST_TRIPS through
        /// base.ControllerListener. Results and recorded outcomes are not cleared in these actions.
        /// The BR, all-modes, mobility and longer-walk variants below follow the same pattern.
        /// </summary>
        protected Action ReRequestTripWithoutPR()
        {
            return new Action(() =>
            {
                ShowPleaseWait(obj =>
                {
                    foreach (TripCategoryController controller in _tripCategoryControllerList)
                    {
                        controller.Abort();
                    }
                });
                foreach (TripCategoryController controller in _tripCategoryControllerList)
                {
                    controller.RequestTripWithoutPROptions();
                }
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.REQUEST_TRIPS);
                base.ControllerListener.OnCommandTriggered(this, cmd);
            });
        }

        protected Action ReRequestTripWithoutBR()
        {
            return new Action(() =>
            {
                ShowPleaseWait(obj =>
                {
                    foreach (TripCategoryController controller in _tripCategoryControllerList)
                    {
                        controller.Abort();
                    }
                });
                foreach (TripCategoryController controller in _tripCategoryControllerList)
                {
                    controller.RequestTripWithoutBROptions();
                }
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.REQUEST_TRIPS);
                base.ControllerListener.OnCommandTriggered(this, cmd);
            });
        }

        protected Action ReRequestTripWithAllMOTs()
        {
            return new Action(() =>
            {
                ShowPleaseWait(obj =>
                {
                    foreach (TripCategoryController controller in _tripCategoryControllerList)
                    {
                        controller.Abort();
                    }
                });
                foreach (TripCategoryController controller in _tripCategoryControllerList)
                {
                    controller.RequestTripWithAllMOTs();
                }
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.REQUEST_TRIPS);
                base.ControllerListener.OnCommandTriggered(this, cmd);
            });
        }

        protected Action ReRequestTripWithoutMobilityRestrictions()
        {
            return new Action(() =>
            {
                ShowPleaseWait(obj =>
                {
                    foreach (TripCategoryController controller in _tripCategoryControllerList)
                    {
                        controller.Abort();
                    }
                });
                foreach (TripCategoryController controller in _tripCategoryControllerList)
                {
                    controller.RequestTripWithoutMobilityOptions();
                }
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.REQUEST_TRIPS);
                base.ControllerListener.OnCommandTriggered(this, cmd);
            });
        }

        protected Action ReRequestTripWithLongerWalks()
        {
            return new Action(() =>
            {
                ShowPleaseWait(obj =>
                {
                    foreach (TripCategoryController controller in _tripCategoryControllerList)
                    {
                        controller.Abort();
                    }
                });
                foreach (TripCategoryController controller in _tripCategoryControllerList)
                {
                    controller.RequestTripWithLongerWalks();
                }
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.REQUEST_TRIPS);
                base.ControllerListener.OnCommandTriggered(this, cmd);
            });
        }

        /// <summary>
        /// Loads the stored result, then sends UPDATE_DATE_TIME, since LoadLastCalculatedTrip may
        /// have set the date-time setting to the stored stamp.
        /// </summary>
        protected Action ShowLastCalculatedTrip()
        {
            return new Action(() =>
            {
                LoadLastCalculatedTrip();
                if (ControllerListener != null)
                {
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.UPDATE_DATE_TIME);
                    ControllerListener.OnCommandTriggered(this, cmd);
                }
            });
        }

        /// <summary>
        /// Handles commands triggered by the view models of this page.
        /// </summary>
        public virtual void OnCommandTriggered(Com.Evletro.Common.ViewModels.ViewModel source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATEHISTORY))
            {
                UpdateHistory();
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
            {
                // ITEM_SELECTED: a selected point is tracked as favourite or history by the PINNED
                // parameter and recorded as last used; a selected trip may start stat requests and
                // is tracked the same way. The command is then passed on to the listener.
                Odv odv = (Odv)cmd.GetParameter(EvletroCommandParameter.ODV);
                if (odv != null)
                {
                    if (cmd.HasParameter(EvletroCommandParameter.PINNED))
                    {
                        AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_TAB_POINT_FAVORITE);
                    }
                    else
                    {
                        AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_TAB_POINT_HISTORY);
                    }
                    ProfileManager.Instance.UpdateLastOdv(odv);
                }

                if (cmd.HasParameter(EvletroCommandParameter.TRIP) && cmd.GetParameter(EvletroCommandParameter.TRIP) is Trip)
                {
                    Trip trip = (Trip)cmd.GetParameter(EvletroCommandParameter.TRIP);
                    var key = ProfileManager.Instance.GetActiveEfaKey();
                    // Stat requests run only when the active EFA configuration enables them and
                    // the trip has no "stat_requests_sent" attribute yet.
                    if (Com.Evletro.Common.Util.AppConfig.Instance.EfaConfigs[key].StatRequest_Enabled)
                    {
                        //not already called
                        if (trip.GenericAttributes == null || !trip.GenericAttributes.ContainsKey("stat_requests_sent"))
                        {
                            StatRequestHelper statRequestHelper = new StatRequestHelper(trip);
                            statRequestHelper.StartStatRequests();
                        }
                    }
                }

                if (cmd.HasParameter(EvletroCommandParameter.TRIP))
                {
                    if (cmd.HasParameter(EvletroCommandParameter.PINNED))
                    {
                        AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_TAB_CONNECTION_FAVORITE);
                    }
                    else
                    {
                        AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_TAB_CONNECTION_HISTORY);
                    }
                }

                if (ControllerListener != null)
                {
                    ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.FAVOURITE))
            {
                // FAVOURITE: the toggled connection moves to its new place in the
                // favourites-then-history order, then the page is asked to scroll up.
                if (source is FavouriteConnectionViewModel)
                {
                    UpdateHistoryViewModelListPosition((FavouriteConnectionViewModel)source);
                }
                if (ControllerListener != null)
                {
                    EvletroCommand com = new EvletroCommand(EvletroCommandAction.SCROLL_UP);
                    ControllerListener.OnCommandTriggered(this, com);
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.DELETE))
            {
                // DELETE: a connection is removed from the shown list at once and the list is then
                // rebuilt from the profile; a deleted point is only tracked.
                if (source is FavouriteConnectionViewModel)
                {
                    AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_DELETE_CONNECTION);
                    DeleteHistoryViewModel((FavouriteConnectionViewModel)source);
                    UpdateHistory();
                }
                else if (source is FavouriteOdvViewModel)
                {
                    AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_DELETE_POINT);
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.RENAME))
            {
                if (ControllerListener != null)
                {
                    // RENAME is forwarded on the main thread.
                    MainThreadHelper.InvokeOnMainThread(delegate
                    {
                        ControllerListener.OnCommandTriggered(this, cmd);
                    });
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.HIDE_PLEASEWAIT))
            {
                HidePleaseWait();
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_PLEASEWAIT))
            {
                // Shown without a cancel action, unlike in the request methods.
                ShowPleaseWait(null);
            }
            else if (ControllerListener != null)
            {
                ControllerListener.OnCommandTriggered(this, cmd);
            }
        }

        /// <summary>
        /// Removes only the first entry that is equal for EFA, on the main thread and under a lock
        /// on the collection.
        /// </summary>
        private void DeleteHistoryViewModel(FavouriteConnectionViewModel viewModel)
        {
            MainThreadHelper.InvokeOnMainThread(delegate
            {
                lock (ConnectionHistory)
                {
                    for (int i = 0; i < ConnectionHistory.Count; i++)
                    {
                        if (ConnectionHistory[i].FavouriteConnection.EqualsForEFA(viewModel.FavouriteConnection))
                        {
                            ConnectionHistory.RemoveAt(i);
                            break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Finds where the connection belongs in the favourites-then-history order and moves it
        /// there, or removes it when it no longer appears. Example: favourites [A, B] and history
        /// [B, C] give [A, B, C]; a C sitting at index 0 moves to index 2. The order is computed on
        /// the calling thread, the change applied on the main thread.
        /// </summary>
        private void UpdateHistoryViewModelListPosition(FavouriteConnectionViewModel viewModel)
        {
            List<FavouriteConnection> favouriteConnList = ProfileManager.Instance.GetFavouriteTrips();
            List<FavouriteConnection> historyList = ProfileManager.Instance.GetLastTrips();

            LinkedList<FavouriteConnection> combinedList = new LinkedList<FavouriteConnection>(favouriteConnList);

            foreach (FavouriteConnection connection in historyList)
            {
                if (!combinedList.Contains(connection, new ConnectionForEfaEqualityComparer()))
                {
                    combinedList.AddLast(connection);
                }
            }

            int newIndex = -1;
            int index = 0;

            foreach (FavouriteConnection connection in combinedList)
            {
                if (viewModel.FavouriteConnection.EqualsForEFA(connection))
                {
                    newIndex = index;
                    break;
                }

                index++;
            }

            int currentIndex = ConnectionHistory.IndexOf(viewModel);

            if (newIndex != -1 && newIndex != currentIndex)
            {
                MainThreadHelper.InvokeOnMainThread(delegate
                {
                    ConnectionHistory.Move(currentIndex, newIndex);
                });
            }
            else
            {
                if (newIndex == -1)
                {
                    MainThreadHelper.InvokeOnMainThread(delegate
                    {
                        ConnectionHistory.RemoveAt(currentIndex);
                    });
                }
            }
        }

        public void UpdateTime()
        {
            // Takes the global date-time setting, which may be null.
            CurrentDateTimeSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
        }

        /// <summary>
        /// Adds the connection to the profile's recent trips unless origin equals destination, an
        /// endpoint or (through viasCanBeSaved) a via is tagged DONT_SAVE_IN_PROFILE, or the
        /// connection is already a favourite. Origin and destination must be non-null.
        /// </summary>
        internal void UpdateLastTrip(Odv origin, Odv destination, List<ViaPoint> vias = null, bool viasCanBeSaved = true)
        {
            if (!origin.EqualsIgnoreName(destination) && !origin.HasTag("DONT_SAVE_IN_PROFILE") && !destination.HasTag("DONT_SAVE_IN_PROFILE") && viasCanBeSaved)
            {
                FavouriteConnection conn = new FavouriteConnection(origin, destination, vias);
                if (!ProfileManager.Instance.IsFavouriteTrip(conn))
                {
                    // The result of origin.Copy() is what gets saved; for a current_position
                    // origin its coordinates are set to -1 first.
                    Odv savedOrigin = origin.Copy();
                    if (origin.Type.Equals("current_position"))
                    {
                        savedOrigin.CoordX = -1d;
                        savedOrigin.CoordY = -1d;
                    }
                    // Origins whose coordinate detail type is FREEFLOATER are not saved.
                    if (savedOrigin.CoordInfoDetail == null || !"FREEFLOATER".Equals(savedOrigin.CoordInfoDetail.Type))
                    {
                        ProfileManager.Instance.UpdateLastTrip(savedOrigin, destination, vias);
                    }
                }
            }
        }
    }
}
