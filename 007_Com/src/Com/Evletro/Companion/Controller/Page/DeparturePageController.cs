using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Efa.Http.Point;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Efa.Views.Departures;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.ViewModels.Departures;
using Com.Evletro.Common.Template.Page;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.Profile;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Controller.Page
{
	/// <summary>
	/// Listens to four sources at once: MainLoop heartbeats for relative times, DepartureHelper
	/// results, filter commands from its own view models, and the StopFinderRequest used to turn a
	/// contact into an Odv.
	/// </summary>
	public class DeparturePageController : PageController, MainLoop.HeartbeatListener, DepartureHelper.DepartureListener ,ViewModelListener,IHttpListener
	{
		/// <summary>
		/// Only DepartureResultPage makes RegisterToMainLoop add the heartbeat listener; a
		/// DeparturePage controller never updates relative departure times.
		/// </summary>
		public enum DeparturePageControllerUsageType
		{
			DeparturePage,
			DepartureResultPage
		}

		/// <summary>
		/// Set by the retry actions offered in error dialogs; RefreshDepartures and the all-MOTs
		/// retry put it back to Normal, while plain retries keep whatever mode was last chosen.
		/// </summary>
		private enum RequestMode
		{
			Normal,
			WithoutMobilityOptions,
			WithLongerWalks
		}

		/// <summary>
		/// When true, RequestDepartures takes the direct single-origin path whatever the origin
		/// type or the nearby-stops settings say.
		/// </summary>
		public bool ActionFromMoreDepartures { get; set; }
		private RequestMode _currentRequestMode = RequestMode.Normal;

        /// <summary>
        /// Snapshot of the profile's changed settings from the last check; it starts null, and
        /// since AreStringListsEqual treats null as unequal, the first
        /// RefreshDeparturesIfSettingsChanged call always refreshes.
        /// </summary>
        private List<string> _currentChangedSettings;
		public ObservableCollection<DepartureSegmentCollection> GroupedDepartureViewModels { get; private set; }
		public List<DepartureFilterViewModel> DepartureFilterViewModels { get; private set; }
		public Layout<View> DepartureFilterLayout { get; set; }
		/// <summary>
		/// Remembered so the Retry actions built in OnAborted can restart the stop finder for the
		/// same contact.
		/// </summary>
		private Odv _currentContactOdv;
		private Odv _currentOrigin;
		public Odv CurrentOrigin
		{
			get
			{
				return _currentOrigin;
			}

			// Setting a different origin, or null, drops the cached nearby stops so the next
			// request determines them again; setting an equal origin keeps the cache and skips
			// that extra request.
			set
			{
				if (value == null || !value.Equals(_currentOrigin))
				{
					_determinedOdvs.Clear();
				}
				_currentOrigin = value;
			}
		}

		public DateTimeSetting CurrentDateTimeSetting { get; set; }

		/// <summary>
		/// Stops from the first nearby-stop determination for the current origin; reused by
		/// RequestDepartures so refreshes go straight to the per-stop requests.
		/// </summary>
		private List<Odv> _determinedOdvs = new List<Odv>();
		/// <summary>
		/// Stops still waiting for their own departure request; RefreshDeparturesInQueue takes one
		/// at a time and OnDepartureRequestFinished triggers the next.
		/// </summary>
		private Queue<Odv> _departurePointRequestQueue = new Queue<Odv>();
		/// <summary>
		/// Departures per departure point, each set ordered by _departureComparer;
		/// AddDepartureSegmentToView turns an entry into a visible group.
		/// </summary>
		private readonly Dictionary<Odv, SortedSet<DepartureViewModel>> _departureSegments = new Dictionary<Odv, SortedSet<DepartureViewModel>>();

		private readonly DepartureComparerForSortedSet _departureComparer = new DepartureComparerForSortedSet();
		/// <summary>
		/// Used only by OnNewDeparture to test whether a departure point already has a key in
		/// _departureSegments.
		/// </summary>
		private readonly OdvForEfaEqualityComparer _odvForEfaComparer = new OdvForEfaEqualityComparer();
		public List<Line> LinesList { get; set; } = new List<Line>();

		private readonly DepartureHelper _departureHelper;

		public bool IsPollAddInfo { get; set; }
		private double _heading;
		/// <summary>
		/// Milliseconds value set when a request starts and reset to zero when one finishes; it is
		/// only read by ToString.
		/// </summary>
		private long _lastDepartureUpdate;

		/// <summary>
		/// Cancellation sources of pending debounced filter requests; every new filter command
		/// cancels the one before it.
		/// </summary>
		private List<CancellationTokenSource> _cancellations;

		/// <summary>
		/// Guards the segment store, GroupedDepartureViewModels clearing and the DepartureHelper
		/// callbacks against each other.
		/// </summary>
		private readonly object _departureLock = new object();

        /// <summary>
        /// Both whitelists are replaced from GlobalDataManager each time
        /// DepartureLineAndPlatformFilterHandler runs, so they reflect the latest stored filter
        /// choice.
        /// </summary>
        private Dictionary<string, string> _departureLineNumberWhiteList;
        private Dictionary<string, string> _departurePlatformWhiteList;

        /// <summary>
        /// Set by RequestDepartures; true only on the fallback path, where
        /// AddDepartureSegmentToView then never flags a segment as having more departures.
        /// </summary>
        private bool _dontShowMoreDepartures;

		private readonly DeparturePageControllerUsageType _usageType;
		public bool IsDepartureRequestRunning
		{
			get
			{
				return _departureHelper.IsRequestRunning;
			}
		}

		/// <summary>
		/// The DepartureHelper gets this controller as its listener, so all departure callbacks
		/// come back here.
		/// </summary>
		public DeparturePageController(DeparturePageControllerUsageType usageType = DeparturePageControllerUsageType.DeparturePage)
		{
			_usageType = usageType;
			GroupedDepartureViewModels = new ObservableCollection<DepartureSegmentCollection>();
			DepartureFilterViewModels = new List<DepartureFilterViewModel>();
			IsPollAddInfo = true;
			_departureHelper = new DepartureHelper(this);
			RegisterToMainLoop();
		}

		/// <summary>
		/// Compares the profile's changed-setting list with the last snapshot and refreshes only on
		/// a difference; the return value tells the caller whether a new request was started.
		/// </summary>
		public bool RefreshDeparturesIfSettingsChanged()
		{
            bool hasChanged = false;

            List<string> newChangedSettings = ProfileManager.Instance.GetChangedSettingsAsList(false);
            if(!AreStringListsEqual(_currentChangedSettings, newChangedSettings))
            {
                hasChanged = true;
            }
            _currentChangedSettings = newChangedSettings;

            if (hasChanged)
            {
                RefreshDepartures();
            }
            return hasChanged;
        }

        /// <summary>
        /// Order-sensitive comparison: ["a","b"] against ["b","a"] gives false, and a null on
        /// either side gives false even when both are null.
        /// </summary>
        private bool AreStringListsEqual(List<string> list1, List<string> list2)
        {
            if(list1 == null || list2 == null)
            {
                return false;
            }
            if(list1.Count != list2.Count)
            {
                return false;
            }
            for(int i = 0; i < list1.Count; i++)
            {
                if (!list1[i].Equals(list2[i]))
                {
                    return false;
                }
            }
            return true;
        }

		/// <summary>
		/// A full refresh: the line list is emptied so it is rebuilt from the new departures, and
		/// any retry mode is dropped.
		/// </summary>
		public void RefreshDepartures()
		{
            LinesList.Clear();
			_currentRequestMode = RequestMode.Normal;
			RequestDepartures();
		}

		/// <summary>
		/// Central entry point; the listener is told of the request even when no origin is set, but
		/// nothing else happens then.
		/// </summary>
		private void RequestDepartures()
		{
			
			if (ControllerListener != null)
			{
				EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.REQUEST_DEPARTURES);
				ControllerListener.OnCommandTriggered(this, cmd);
			}

			EvletroLogger.v("DepPageController#requestDepartures - " + this);
            if (CurrentOrigin != null)
			{
				try
				{
					// Whitelists are loaded first because the filter-layout decision below depends
					// on them.
					DepartureLineAndPlatformFilterHandler();

					// Old results are cleared before new callbacks can arrive, so segments from an
					// earlier origin or mode never mix with the new ones.
					lock (_departureSegments)
					{
						_departureSegments.Clear();
					}
					lock (_departureLock)
					{
						GroupedDepartureViewModels.Clear();
					}

                    // Defaults mean departures, not arrivals, and -1 stands for no explicit date;
                    // a date is sent only when both date and time are set.
                    bool showArrivals = false;
					long date = -1;
					if (CurrentDateTimeSetting != null)
					{
						if (!AppConfig.Instance.Departures_SuppressDepArrChoice)
						{
                            showArrivals = !CurrentDateTimeSetting.IsDepart;
						}
						if (CurrentDateTimeSetting.Date.HasValue)
						{
							if (CurrentDateTimeSetting.Time.HasValue)
							{
								// Date ticks plus time ticks give one instant, and dividing by
								// 10000 turns 100-nanosecond ticks into milliseconds; for example
								// a time of 08:30 adds 306,000,000,000 ticks, that is 30,600,000
								// ms, to the midnight value of the date.
								date = ((CurrentDateTimeSetting.Date.Value.Ticks + CurrentDateTimeSetting.Time.Value.Ticks) / 10000);
							}
						}
					}
					_lastDepartureUpdate = DateTime.Now.Ticks / 10000;


					string efaKey = ProfileManager.Instance.GetActiveEfaKey();
					// This check runs before the please-wait screen is shown, so the early return
					// leaves no waiting dialog behind.
					if (AppConfig.Instance.EfaConfigs[efaKey].DepartureRequest_DisablePOIs)
					{
						if (CurrentOrigin.Type.Equals("poi") || CurrentOrigin.Type.Equals("any_poi"))
						{
							if (ControllerListener != null)
							{
								EvletroCommand messageCmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
								messageCmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.Get("Error_POIsNotAvailable"));
								ControllerListener.OnCommandTriggered(this, messageCmd);
							}
							return;
						}
					}

					// The cancel callback of the waiting screen stops queued stops and the running
					// request, then leaves the page.
					ShowPleaseWait(obj =>
					{
						_departurePointRequestQueue.Clear();
						_departureHelper.Abort();
						NavigationManager.Instance.PopAsync();
					});

					// A stored line or platform whitelist replaces the filter bar with a single
					// whitelist view; otherwise configured MOT filters only make the bar visible
					// and their views are added after the requests finish.
					if ((AppConfig.Instance.Departures_EnableLineFilter
					    || AppConfig.Instance.Departures_EnablePlatformFilter)
					    && ((_departureLineNumberWhiteList != null 
                        && _departureLineNumberWhiteList.Count > 0) 
                        || (_departurePlatformWhiteList != null 
                        && _departurePlatformWhiteList.Count > 0)))
					{
						ShowDepartureFilterLayout();
						DepartureFilterLayout.Children.Clear();
						DepartureFilterView view = DepartureFilterView.CreateInstance();
						DepartureFilterViewModel dfvm = new DepartureFilterViewModel();
						view.BindingContext = dfvm;
						DepartureFilterLayout.Children.Add(view);
					} else if (CompanionAppConfig.Instance.Departures_MotFilters != null
                            && CompanionAppConfig.Instance.Departures_MotFilters.Count > 0)
					{
						ShowDepartureFilterLayout();
					}

					List<string> blackListedKeys = null;
					Dictionary<string, List<string>> extraOptions = null;
                    // The retry mode decides which extra parameters go with each request; Normal
                    // sends neither.
                    if (_currentRequestMode == RequestMode.WithLongerWalks)
                    {
                        extraOptions = _departureHelper.GetForcedParametersForLongerWalks();
                    }
                    else if (_currentRequestMode == RequestMode.WithoutMobilityOptions)
                    {
                        blackListedKeys = _departureHelper.GetBlacklistedKeysForWithoutMobilityRestrictions();
                    }

                    // First path: a request straight for the origin, used after More departures or
                    // when the origin is a stop-like type and nearby stops are not forced.
                    if (ActionFromMoreDepartures
                        || (!CompanionAppConfig.Instance.Departures_ForceNearbyStops && (CurrentOrigin.Type.Equals("stop") 
                        || CurrentOrigin.Type.Equals("any_stop") 
                        || CurrentOrigin.Type.Equals("bus_point"))))
                    {
                        this._dontShowMoreDepartures = false;

                        // The configuration flag only selects which helper request is used; both
                        // are given the same origin, date, direction, the value 30 and the mode
                        // parameters.
                        if (AppConfig.Instance.DepartureRequest_WithAssignedStops)
                        {
                            _departureHelper.RequestDeparturesWithoutProxFootwalk(CurrentOrigin, date, showArrivals, 30, blackListedKeys, extraOptions);
                        }
                        else
                        {
                            _departureHelper.RequestDeparturesWithoutAssignedStops(CurrentOrigin, date, showArrivals, 30, blackListedKeys, extraOptions);
                        }
                        
                    }
                    else if (!AppConfig.Instance.DepartureRequest_IgnoreTwoStepDeparturesForTypes.Contains(CurrentOrigin.Type) 
                        && AppConfig.Instance.DepartureRequest_StartWithCoordRequest 
                        && CurrentOrigin.HasValidCoordinates())
                    {
                        this._dontShowMoreDepartures = false;

                        // With a cached stop list the determination is skipped and
                        // OnNearbyStopsDetermined is called directly, which queues the cached
                        // stops again.
                        if (_determinedOdvs.Count > 0)
                        {
                            OnNearbyStopsDetermined(_determinedOdvs);
                        }
                        else
                        {
                            _departureHelper.DetermineNearbyStops(CurrentOrigin, 1000, 5);
                        }
                    }
                    else
                    {
                        // Fallback path for every other case; its segments never show a More
                        // departures flag.
                        this._dontShowMoreDepartures = true;
                        _departureHelper.RequestDepartures(CurrentOrigin, date, showArrivals, blackListedKeys, extraOptions);
                    }

				}
				catch (Exception e)
				{
					// Any exception is only logged; no error dialog is raised from here.
					EvletroLogger.e(e);
				}
			}
		}

		/// <summary>
		/// Called with the stops near the origin, either by DepartureHelper or by RequestDepartures
		/// with the cache; an empty or null list ends the request with a retry dialog.
		/// </summary>
		public void OnNearbyStopsDetermined(List<Odv> stops)
		{
			if (stops == null || stops.Count == 0)
			{
				HidePleaseWait();
				ErrorAssistantParameters errorAssistantParams = new ErrorAssistantParameters
				{
					Header = I18n.Get("Error_NoDepartures_Header"),
					Description = I18n.Get("Error_NoDepartures_Description"),
					Actions = new List<Action>(),
					ActionLabels = new List<string>()
				};
				errorAssistantParams.ActionLabels.Add(I18n.Get("Retry"));
				errorAssistantParams.Actions.Add(ReRequestDepartures());
			    
				if (ControllerListener != null)
				{
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                    cmd.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, errorAssistantParams);
                    ControllerListener.OnCommandTriggered(this, cmd);
				}
			}
			else
			{
				// Only the first non-empty list is cached; later lists for the same origin do not
				// replace it until CurrentOrigin changes.
				if (_determinedOdvs.Count == 0)
				{
					this._determinedOdvs = new List<Odv>(stops);
				}

				foreach (Odv stop in stops)
				{
					_departurePointRequestQueue.Enqueue(stop);
				}

                // Starts only the first queued stop; each later one is started by
                // OnDepartureRequestFinished when the previous request ends.
                RefreshDeparturesInQueue();
			}
		}

        /// <summary>
        /// Starts the departure request for the next queued stop and returns true, or returns false
        /// when the queue is empty, which OnDepartureRequestFinished reads as all stops being done.
        /// </summary>
        private bool RefreshDeparturesInQueue()
        {
            if(_departurePointRequestQueue.Count == 0)
            {
                /* Do nothing if there are no departures left in queue */
                return false;
            }

            if(CompanionAppConfig.Instance.Departures_MotFilters != null 
                && CompanionAppConfig.Instance.Departures_MotFilters.Count > 0)
            {
                ShowDepartureFilterLayout();
            }

            // The stop is removed before the request starts, so a queue count of zero means the
            // last stop is already in flight.
            Odv nextOdvInQueue = _departurePointRequestQueue.Dequeue();

            bool showArrivals = false;
            long date = -1;

            if (CurrentDateTimeSetting != null)
            {
                if (!AppConfig.Instance.Departures_SuppressDepArrChoice)
                {
                    showArrivals = !CurrentDateTimeSetting.IsDepart;
                }
                if (CurrentDateTimeSetting.Date.HasValue)
                {
                    if (CurrentDateTimeSetting.Time.HasValue)
                    {
                        // Same date rule as in RequestDepartures: both parts must be set, and
                        // ticks divided by 10000 give milliseconds.
                        date = (((CurrentDateTimeSetting.Date.Value.Ticks + CurrentDateTimeSetting.Time.Value.Ticks)) / 10000);
                    }
                }
            }

            List<string> blackListedKeys = null;
            Dictionary<string, List<string>> extraOptions = null;
            if (_currentRequestMode == RequestMode.WithLongerWalks)
            {
                extraOptions = _departureHelper.GetForcedParametersForLongerWalks();
            }
            else if (_currentRequestMode == RequestMode.WithoutMobilityOptions)
            {
                blackListedKeys = _departureHelper.GetBlacklistedKeysForWithoutMobilityRestrictions();
            }
            // Queued stops always use the request without assigned stops and the value 10,
            // whatever the origin's type.
            _departureHelper.RequestDeparturesWithoutAssignedStops(nextOdvInQueue, date, showArrivals, 10, blackListedKeys, extraOptions);
           
            return true;
        }

		/// <summary>
		/// Builds an error dialog from the status code; while stops are still queued the error is
		/// dropped so one failed stop does not interrupt the remaining results.
		/// </summary>
		public void OnDepartureError(EvletroHttpStatus evletroHttpStatusCode, int httpStatusCode, ErrorAssistantParameters parameters)
		{
			lock (_departureLock)
			{
				if (_departurePointRequestQueue.Count > 0)
				{
					/* Ignore all errors until the queue is empty (can happen if there are departure requests in the queue) */
					return;
				}
				HidePleaseWait();

				ErrorAssistantParameters errorAssistantParams = new ErrorAssistantParameters
				{
					Header = "",
					Description = "",
					ActionLabels = new List<string>(),
					Actions = new List<Action>()
				};

				// Network, 4xx/parsing and 5xx errors each get their own text with a Retry action
				// that keeps the current request mode.
				if (evletroHttpStatusCode == EvletroHttpStatus.NoNetworkAvailable)
				{
					errorAssistantParams.ActionLabels = new List<string>();
					errorAssistantParams.Actions = new List<Action>();
					errorAssistantParams.ActionLabels.Add(I18n.Get("Retry"));
					errorAssistantParams.Actions.Add(ReRequestDepartures());
					errorAssistantParams.Header = I18n.Get("Error_NoConnectionToServer_Header");
					errorAssistantParams.Description = I18n.Get("Error_NoConnectionToServer_Description");
				}
				else if (evletroHttpStatusCode == EvletroHttpStatus.Http4xx || evletroHttpStatusCode == EvletroHttpStatus.ParsingError)
				{
					errorAssistantParams.ActionLabels = new List<string>();
					errorAssistantParams.Actions = new List<Action>();
					errorAssistantParams.Header = I18n.Get("Error_Http4xx_Header");
					errorAssistantParams.Description = I18n.Get("Error_Http4xx_Description");
					errorAssistantParams.ActionLabels.Add(I18n.Get("Retry"));
					errorAssistantParams.Actions.Add(ReRequestDepartures());
				}
				else if (evletroHttpStatusCode == EvletroHttpStatus.Http5xx)
				{
					errorAssistantParams.ActionLabels = new List<string>();
					errorAssistantParams.Actions = new List<Action>();
					errorAssistantParams.Header = I18n.Get("Error_Http5xx_Header");
					errorAssistantParams.Description = I18n.Get("Error_Http5xx_Description");
					errorAssistantParams.ActionLabels.Add(I18n.Get("Retry"));
					errorAssistantParams.Actions.Add(ReRequestDepartures());
				}
				else if (evletroHttpStatusCode == EvletroHttpStatus.OdvCorrupt) // Custom
				{
					errorAssistantParams = parameters;
				}
				else if (evletroHttpStatusCode == EvletroHttpStatus.InvalidDate)
				{
					// An invalid date keeps the dialog open on click, hides the filter bar on the
					// main thread, and offers the date picker instead of a retry.
					errorAssistantParams.DontHideErrorAssistantOnClick = true;
					errorAssistantParams.Header = I18n.Get("Error_NoDepartures_Header");
					errorAssistantParams.Description = I18n.Get("Error_InvalidDate_Description");
					errorAssistantParams.Actions = new List<Action>();
					errorAssistantParams.ActionLabels = new List<string>();

					MainThreadHelper.InvokeOnMainThread(() =>
					{
						DepartureFilterLayout.IsVisible = false;
					});
                    
					Action pushDatepickerAction = async () =>
					{
						await NavigationManager.Instance.PushAsync(new DateTimePickerPage(DateTimePickerPage.Purpose.Departures));
					};
					errorAssistantParams.Actions.Add(pushDatepickerAction);
					errorAssistantParams.ActionLabels.Add(I18n.Get("InvalidDate_GoToDatePicker"));

				}
				else
				{
					// Every other status gets the generic no-departures header, no description and
					// a Retry action.
					errorAssistantParams.ActionLabels = new List<string>();
					errorAssistantParams.Actions = new List<Action>();
					errorAssistantParams.Header = I18n.Get("Error_NoDepartures_Header");
					errorAssistantParams.ActionLabels.Add(I18n.Get("Retry"));
					errorAssistantParams.Actions.Add(ReRequestDepartures());
				}

				if (ControllerListener != null)
				{
					EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
					cmd.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, errorAssistantParams);
					ControllerListener.OnCommandTriggered(this, cmd);
				}
			}
		}

		/// <summary>
		/// Linear scan over the keys with EqualsIgnoreName, so a point that differs from a stored
		/// key only by name still counts as present.
		/// </summary>
		private bool SegmentsContainDeparturePoint(Odv dep, Dictionary<Odv, SortedSet<DepartureViewModel>> dict)
		{
			foreach (Odv odv in dict.Keys)
			{
				if (dep.EqualsIgnoreName(odv))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Used when departures are spread on stops: each departure goes into the set of its own
		/// DeparturePoint rather than the point the request was made for.
		/// </summary>
		private void SpreadDeparturesOnStops(Departure dep)
		{
			if (SegmentsContainDeparturePoint(dep.DeparturePoint, _departureSegments))
			{
				DepartureViewModel departureViewModel = DepartureViewModel.CreateInstance(DepartureViewType.DepartureView, dep);
				departureViewModel.ViewModelListener = this;
				DepartureLineAndPlatformFilterHandler();

                // With platform filtering on and a non-empty whitelist, a departure is added once
                // for each whitelist entry its platform matches; departures matching no entry are
                // dropped.
                if (_departurePlatformWhiteList != null 
                        && AppConfig.Instance.Departures_EnablePlatformFilter 
                        && _departurePlatformWhiteList.Count >= 1)
                {
                    foreach (KeyValuePair<string, string> entry in _departurePlatformWhiteList)
                    {
                        string platformWhiteList = dep.Platform;

                        // A leading localized platform label is stripped before comparing; if
                        // Platform_1 were "Track", "Track 3" would become "3" and match a
                        // whitelist value of "3"; Replace removes every occurrence of the label,
                        // not only the first.
                        if (platformWhiteList.StartsWith(I18n.Get("Platform_1")))
                        {
                            platformWhiteList = platformWhiteList.Replace(I18n.Get("Platform_1"), "").TrimStart(' ');
                        }
                        else if (platformWhiteList.StartsWith(I18n.Get("Platform_2")))
                        {
                            platformWhiteList = platformWhiteList.Replace(I18n.Get("Platform_2"), "").TrimStart(' ');
                        }

                        if (platformWhiteList.Equals(entry.Value))
                        {
                            _departureSegments[dep.DeparturePoint].Add(departureViewModel);
                        }
                    }
                } else
                {
                    _departureSegments[dep.DeparturePoint].Add(departureViewModel);
                }
            }
			else
			{
				// A point without a set gets a new one holding this departure, without the
				// platform whitelist being consulted.
				DepartureViewModel departureViewModel = DepartureViewModel.CreateInstance(DepartureViewType.DepartureView, dep);
				departureViewModel.ViewModelListener = this;
				_departureSegments.AddOrReplace(dep.DeparturePoint, new SortedSet<DepartureViewModel>(_departureComparer) { departureViewModel });
			}
		}

		/// <summary>
		/// Called once per departure; it files the departure into a segment and makes sure a MOT
		/// filter entry exists for its means of transport.
		/// </summary>
		public void OnNewDeparture(Departure dep, Odv departurePoint)
		{
			lock (_departureLock)
			{
				if (CompanionAppConfig.Instance.Departures_SpreadDeparturesOnStops)
				{
					SpreadDeparturesOnStops(dep);
				}
				else
				{
					DepartureLineAndPlatformFilterHandler();
                    // LinesList is only filled from departures when the configuration does not
                    // take lines from a separate serving-lines request; each Line is added once,
                    // by List.Contains equality.
                    if (!LinesList.Contains(dep.Line) && !AppConfig.Instance.Departures_LineFilter_UseServingLinesRequest)
                    {
                        LinesList.Add(dep.Line);
                    }

					// The key test uses the EFA-specific Odv comparer; the stored key is then
					// located for the indexer with the == operator.
					if (_departureSegments.Keys.Contains(departurePoint, _odvForEfaComparer))
					{
						DepartureViewModel viewModel = DepartureViewModel.CreateInstance(DepartureViewType.DepartureView, dep);
						viewModel.ViewModelListener = this;

                        if (_departurePlatformWhiteList != null 
                            && AppConfig.Instance.Departures_EnablePlatformFilter 
                            && _departurePlatformWhiteList.Count >= 1)
                        {
                            foreach (KeyValuePair<string, string> entry in _departurePlatformWhiteList)
                            {
                                string platformWhiteList = dep.Platform;

                                if (platformWhiteList.StartsWith(I18n.Get("Platform_1")))
                                {
                                    platformWhiteList = platformWhiteList.Replace(I18n.Get("Platform_1"), "").TrimStart(' ');
                                }
                                else if (platformWhiteList.StartsWith(I18n.Get("Platform_2")))
                                {
                                    platformWhiteList = platformWhiteList.Replace(I18n.Get("Platform_2"), "").TrimStart(' ');
                                }

                                if (platformWhiteList.Equals(entry.Value))
                                {
                                    _departureSegments[_departureSegments.Keys.First(o => departurePoint == o)].Add(viewModel);
                                }
                            }
                        } else
                        {
                            _departureSegments[_departureSegments.Keys.First(o => departurePoint == o)].Add(viewModel);
                        }
					}
					else
					{
						DepartureViewModel viewModel = DepartureViewModel.CreateInstance(DepartureViewType.DepartureView, dep);
						viewModel.ViewModelListener = this;

                        // For a new point the set is created only when the platform passes the
                        // whitelist, or when no platform filter is active.
                        if (_departurePlatformWhiteList != null 
                            && AppConfig.Instance.Departures_EnablePlatformFilter 
                            && _departurePlatformWhiteList.Count >= 1)
                        {
                            foreach (KeyValuePair<string, string> entry in _departurePlatformWhiteList)
                            {
                                string platformWhiteList = dep.Platform;

                                if (platformWhiteList.StartsWith(I18n.Get("Platform_1")))
                                {
                                    platformWhiteList = platformWhiteList.Replace(I18n.Get("Platform_1"), "").TrimStart(' ');
                                }
                                else if (platformWhiteList.StartsWith(I18n.Get("Platform_2")))
                                {
                                    platformWhiteList = platformWhiteList.Replace(I18n.Get("Platform_2"), "").TrimStart(' ');
                                }

                                if (platformWhiteList.Equals(entry.Value))
                                {
                                    // AddOrReplace starts a fresh set containing just this
                                    // departure for each matching entry.
                                    _departureSegments.AddOrReplace(departurePoint, new SortedSet<DepartureViewModel>(_departureComparer) { viewModel });
                                }
                            }
                        } else
                        {
                            _departureSegments.AddOrReplace(departurePoint, new SortedSet<DepartureViewModel>(_departureComparer) { viewModel });
                        }
                        
					}
				}

				// The MOT type is mapped to a combined MOT id, and a filter view model for that id
				// is added if List.Contains finds no equal one.
				int locId = AppConfig.Instance.GetCombinedMot(dep.Line.MotType);
				DepartureFilterViewModel dFVM = new DepartureFilterViewModel(locId);
				dFVM.ViewModelListener = this;
				if (!DepartureFilterViewModels.Contains(dFVM))
				{
					EvletroLogger.v("Adding motfilterview for : " + locId);
					// Only MOTs listed in Departures_MotFilters get a filter, kept in the list's
					// order; with config [A,B,C] and current [A,C], B has position 1, A's 0 is not
					// greater, C's 2 is, so B is inserted at index 1 giving [A,B,C].
					if (CompanionAppConfig.Instance.Departures_MotFilters != null)
					{
						int pos = CompanionAppConfig.Instance.Departures_MotFilters.IndexOf(dFVM.Mot);
						if (pos != -1)
						{
							bool inserted = false;
							for (int i = 0; i < DepartureFilterViewModels.Count; i++)
							{
								int pos2 = CompanionAppConfig.Instance.Departures_MotFilters.IndexOf(DepartureFilterViewModels[i].Mot);
								if (pos < pos2)
								{
									DepartureFilterViewModels.Insert(i, dFVM);
									inserted = true;
									break;
								}
							}
							// A MOT ranked after every existing filter is appended at the end.
							if (!inserted)
							{
								DepartureFilterViewModels.Add(dFVM);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each MainLoop beat recomputes the relative departure times, whatever interval has
		/// passed.
		/// </summary>
		public void OnHeartbeat(long sinceLastHeartbeat)
		{
			UpdateRelativeDepartureTime();
		}

		/// <summary>
		/// Updates every group's relative times and raises a no-departures-left dialog only when
		/// departures existed before the update and none remain after it, so an already empty list
		/// causes no dialog.
		/// </summary>
		public void UpdateRelativeDepartureTime()
		{
            if (GroupedDepartureViewModels == null)
            {
                return;
            }

            bool hasDepartures()
            {
                return GroupedDepartureViewModels.Any(arg => arg.DepartureCount() > 0);
            }

            // The collection itself is the lock object here, not _departureLock.
            lock (GroupedDepartureViewModels)
			{
				if (!hasDepartures())
				{
					return;
				}

				foreach (DepartureSegmentCollection sc in GroupedDepartureViewModels)
				{
					sc.UpdateRelativeDepartureTime();
				}
				if (!hasDepartures())
				{
					ErrorAssistantParameters errorAssistantParams = new ErrorAssistantParameters
					{
						Header = I18n.Get("Error_NoDeparturesLeft_Header"),
						Description = I18n.Get("Error_NoDeparturesLeft_Description"),
						Actions = new List<Action>(),
						ActionLabels = new List<string>()
					};
					errorAssistantParams.ActionLabels.Add(I18n.Get("Refresh"));
					errorAssistantParams.Actions.Add(ReRequestDepartures());
					if (ControllerListener != null)
					{
                        EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                        cmd.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, errorAssistantParams);
                        ControllerListener.OnCommandTriggered(this, cmd);
					}
				}
			}
		}

		/// <summary>
		/// Clears the helper's excluded MOTs, tells the listener to reset its MOT filter, then
		/// empties the filter bar and view models on the main thread; the views are rebuilt after
		/// the next finished request.
		/// </summary>
		public void ResetDepartureFilter()
		{
			_departureHelper.CurrentExclMotFilter.Clear();
			TriggerResetDepartureMotFilter();
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				if (DepartureFilterLayout != null)
				{
					DepartureFilterLayout.Children.Clear();
				}
				DepartureFilterViewModels.Clear();
			});
		}

		/// <summary>
		/// Re-registers for heartbeats and re-requests when the global DateTimeSetting differs by
		/// the != operator from the current one, or when it was removed while one was set.
		/// </summary>
		public override void Resume()
		{
			RegisterToMainLoop();

			bool needRequest = false;
			DateTimeSetting dtSetting = null;
			if (GlobalDataManager.Instance.HasGlobalValue("DateTimeSetting"))
			{
				dtSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
				if (CurrentDateTimeSetting != dtSetting)
				{
					needRequest = true;
				}
			}
			else if (CurrentDateTimeSetting != null)
			{
				needRequest = true;
			}
			// The current setting always follows the global value, becoming null when no global
			// value exists.
			CurrentDateTimeSetting = dtSetting;

			if (needRequest)
			{
				RequestDepartures();
			}
		}

		/// <summary>
		/// Stops the running helper request and heartbeats while the page is hidden; Resume adds
		/// the listener back.
		/// </summary>
		public override void Pause()
		{
			if (_departureHelper != null)
			{
				_departureHelper.Abort();
			}
			MainLoop.Instance.RemoveListener(this);
		}

		/// <summary>
		/// Stops the running request and drops all collected segments.
		/// </summary>
		public override void TearDown()
		{
			if (_departureHelper != null)
			{
				_departureHelper.Abort();
			}
			if (_departureSegments != null)
			{
				_departureSegments.Clear();
			}
		}

		/// <summary>
		/// The HasListener check keeps repeated Resume calls from adding the same listener twice.
		/// </summary>
		public void RegisterToMainLoop()
		{
			if (!MainLoop.Instance.HasListener(this) && _usageType.Equals(DeparturePageControllerUsageType.DepartureResultPage))
			{
				MainLoop.Instance.AddListener(this);
			}
		}

		/// <summary>
		/// Offers one extra retry, picked in order: excluded MOTs first, then enabled mobility
		/// options, then a short walk duration; when none applies nothing is added.
		/// </summary>
		public void SuggestErrorHandling(List<StringBuilder> actionLabels, List<Action> actions, StringBuilder description)
		{
			if (_departureHelper.AreMOTsExcluded())
			{
				actionLabels.Add(new StringBuilder(I18n.Get("RetryWithAllMOTs")));
				actions.Add(ReRequestDeparturesWithAllMOTs());
				description = new StringBuilder(I18n.Get("Error_NoDepartures_MOTsRestrictedDescription"));
			}
			else if (_departureHelper.AreMobilityOptionsEnabled())
			{
				actionLabels.Add(new StringBuilder(I18n.Get("RetryWithoutMobilityRestrictions")));
				actions.Add(ReRequestDeparturesWithoutMobilityRestrictions());
				description = new StringBuilder(I18n.Get("Error_NoDepartures_MobilityRestrictionsDescription"));
			}
			else if (_departureHelper.IsShortWalkDurationSet())
			{
				actionLabels.Add(new StringBuilder(I18n.Get("RetryWithLongerWalk")));
				actions.Add(ReRequestDeparturesWithLongerWalks());
				description = new StringBuilder(I18n.Get("Error_NoDepartures_ShortWalkDurationDescription"));
			}
		}

		/// <summary>
		/// Returns an action for error dialogs that shows the waiting screen and re-runs
		/// RequestDepartures on the main thread with the current request mode.
		/// </summary>
		protected Action ReRequestDepartures()
		{
			return () =>
			{
				ShowPleaseWait(obj =>
				{
					_departurePointRequestQueue.Clear();
                    _departureHelper.Abort();
					NavigationManager.Instance.PopAsync();
				});
				MainThreadHelper.InvokeOnMainThread(() =>
				{
					RequestDepartures();
				});
			};
		}

		/// <summary>
		/// Clears MOT exclusions and returns to Normal mode before requesting, so every means of
		/// transport is asked for again.
		/// </summary>
		protected Action ReRequestDeparturesWithAllMOTs()
		{
			return () =>
			{
				ShowPleaseWait(obj =>
				{
					_departurePointRequestQueue.Clear();
					_departureHelper.Abort();
					NavigationManager.Instance.PopAsync();
				});
                if (CompanionAppConfig.Instance.Departures_MotFilters != null 
                    && CompanionAppConfig.Instance.Departures_MotFilters.Count > 0)
                {
                    ShowDepartureFilterLayout();
                }

				ResetDepartureFilter();
				_currentRequestMode = RequestMode.Normal;
				RequestDepartures();
			};
		}

		/// <summary>
		/// Requests again with the keys returned by
		/// GetBlacklistedKeysForWithoutMobilityRestrictions left out.
		/// </summary>
		protected Action ReRequestDeparturesWithoutMobilityRestrictions()
		{
			return () =>
			{
				ShowPleaseWait(obj =>
				{
					_departurePointRequestQueue.Clear();
					_departureHelper.Abort();
					NavigationManager.Instance.PopAsync();
				});

                if (CompanionAppConfig.Instance.Departures_MotFilters != null 
                    && CompanionAppConfig.Instance.Departures_MotFilters.Count > 0)
                {
                    ShowDepartureFilterLayout();
                }

                _currentRequestMode = RequestMode.WithoutMobilityOptions;
				RequestDepartures();
			};
		}

		/// <summary>
		/// Requests again with the forced parameters from GetForcedParametersForLongerWalks added.
		/// </summary>
		protected Action ReRequestDeparturesWithLongerWalks()
		{
			return () =>
			{
				ShowPleaseWait(obj =>
				{
					_departurePointRequestQueue.Clear();
					_departureHelper.Abort();
					NavigationManager.Instance.PopAsync();
				});

                if (CompanionAppConfig.Instance.Departures_MotFilters != null 
                    && CompanionAppConfig.Instance.Departures_MotFilters.Count > 0)
                {
                    ShowDepartureFilterLayout();
                }

                _currentRequestMode = RequestMode.WithLongerWalks;
				RequestDepartures();
			};
		}

		/// <summary>
		/// FILTER commands from filter view models change the excluded MOTs and schedule a
		/// debounced request; every other command is passed on to ControllerListener.
		/// </summary>
		public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
		{
			EvletroCommandAction cmdAction = cmd.CommandAction;

			if (cmdAction.Equals(EvletroCommandAction.FILTER))
			{
				if (_cancellations == null)
				{
					_cancellations = new List<CancellationTokenSource>();
				}
				CancellationTokenSource cancellation = new CancellationTokenSource();
				_cancellations.Add(cancellation);
				// Cancelling the previous source makes its pending timer skip its request; toggles
				// at 0 ms and 300 ms give one request, at about 1050 ms.
				if (_cancellations.Count > 1)
				{
					_cancellations[_cancellations.Count - 2].Cancel();
				}

				int type = (int)cmd.GetParameter(EvletroCommandParameter.TYPE);
				bool value = (bool)cmd.GetParameter(EvletroCommandParameter.VALUE);

				List<int> exclMots = new List<int> { };
				string exclMot = "";

				// One combined MOT can stand for several EFA types; all of them are added or
				// removed together.
				foreach (int efaType in AppConfig.Instance.GetCombinedMotValues(type))
				{
					exclMots.Add(efaType);
					exclMot = exclMot + "," + efaType;
				}
				EvletroLogger.v("Adding exclMots: " + exclMot);

				// Switching a filter off excludes its types, switching it on includes them again.
				if (!value)
				{
					foreach (int mot in exclMots)
					{
						_departureHelper.CurrentExclMotFilter.Add(mot);
					}
				}
				else
				{
					foreach (int mot in exclMots)
					{
						_departureHelper.CurrentExclMotFilter.Remove(mot);
					}
				}

				// Returning false runs the timer callback only once; after a request starts the
				// list of sources is emptied.
				Device.StartTimer(TimeSpan.FromMilliseconds(750), () =>
				{
					if (cancellation.IsCancellationRequested)
					{
						return false;
					}
					RequestDepartures();
					_cancellations.Clear();
					return false;
				});
			}
			else
			{
				if (ControllerListener != null)
				{
					ControllerListener.OnCommandTriggered(this, cmd);
				}
			}
		}

		/// <summary>
		/// Assumes DepartureFilterLayout has been set by the page before any request starts.
		/// </summary>
		private void ShowDepartureFilterLayout()
		{
			DepartureFilterLayout.IsVisible = true;
		}

		/// <summary>
		/// Looks up an Odv by the contact's name and place; OnResponseReceived continues with the
		/// first match, and cancelling the waiting screen aborts the lookup and leaves the page.
		/// </summary>
		public void StartStopFinderRequestWithContact(Odv odv)
		{
			this._currentContactOdv = odv;
            StopFinderRequest req = new StopFinderRequest(odv.Name + " " + odv.PlaceName, this);

            ShowPleaseWait(obj =>
            {
                req.Abort();
                NavigationManager.Instance.PopAsync();
            });
            req.Start();
		}

		/// <summary>
		/// Sent only after the last queued request has finished and the filter bar has been built.
		/// </summary>
		private void TriggerDepartureRequestsFinished()
		{
			if (ControllerListener != null)
			{
				EvletroCommand fireFinishedRequests = new EvletroCommand(EvletroCommandAction.HANDLE_FINISHED_DEPARTURE_REQUEST);
				ControllerListener.OnCommandTriggered(this, fireFinishedRequests);
			}
		}

		/// <summary>
		/// Lets the listener reset its own MOT filter state when ResetDepartureFilter runs.
		/// </summary>
		private void TriggerResetDepartureMotFilter()
		{
			if (ControllerListener != null)
			{
				EvletroCommand fireResetDepartureMotFiler = new EvletroCommand(EvletroCommandAction.HANDLE_RESET_DEPARTURE_MOT_FILTER);
				ControllerListener.OnCommandTriggered(this, fireResetDepartureMotFiler);
			}
		}

		/// <summary>
		/// Used by the verbose log in RequestDepartures; only the segment count is printed, not the
		/// departures.
		/// </summary>
		public override string ToString()
		{
			string s = "(DeparturePageController:";
			if (CurrentDateTimeSetting != null)
			{
				s += "_currentDateTimeSetting=" + CurrentDateTimeSetting + "; ";
			}
			else
			{
				s += "_currentDateTimeSetting=null; ";
			}
			if (CurrentOrigin != null)
			{
				s += "_currentOrigin=" + CurrentOrigin + "; ";
			}
			else
			{
				s += "_currentOrigin=null; ";
			}
			s += "_departureLists=" + _departureSegments.Count + "; ";
			if (_departureHelper != null)
			{
				s += "_departureHelper=" + _departureHelper + "; ";
			}
			else
			{
				s += "_departureHelper=null; ";
			}
			s += "_heading=" + _heading + "; ";
			s += "_lastDepartureUpdate=" + _lastDepartureUpdate + "; ";
			s += ")";
			return s;
		}

        /// <summary>
        /// Both whitelists start empty and are replaced only when GlobalDataManager holds a value,
        /// so removing a stored filter clears it here on the next call.
        /// </summary>
        private void DepartureLineAndPlatformFilterHandler()
        {
            this._departureLineNumberWhiteList = new Dictionary<string, string>();
            this._departurePlatformWhiteList = new Dictionary<string, string>();
            if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListLines))
            {
                _departureLineNumberWhiteList = (Dictionary<string, string>)GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListLines);
            }

            if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListPlatforms))
            {
                _departurePlatformWhiteList = (Dictionary<string, string>)GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListPlatforms);
            }
        }

        /// <summary>
        /// Runs after each request; in nearby-stop mode only the segment of the finished point is
        /// added, found by name, otherwise every collected segment is added at once.
        /// </summary>
        public void OnDepartureRequestFinished(Odv departurePoint, List<Departure> departures)
        {
            lock (_departureLock)
            {
                if(CompanionAppConfig.Instance.Departures_ForceNearbyStops || (!CurrentOrigin.Type.Equals("stop") 
                && !CurrentOrigin.Type.Equals("any_stop") 
                && AppConfig.Instance.DepartureRequest_StartWithCoordRequest 
                && CurrentOrigin.HasValidCoordinates()))
                {
                    // Matching by Name picks the stored key for this point when one exists, so the
                    // header uses the key departures were filed under.
                    Odv firstAfconDateLineOdv = _departureSegments.Keys.FirstOrDefault(odv => odv.Name.Equals(departurePoint.Name));
                    if (firstAfconDateLineOdv == null)
                    {
                        firstAfconDateLineOdv = departurePoint;
                    }
                    AddDepartureSegmentToView(firstAfconDateLineOdv);
                } else
                {
                    foreach (Odv onDateLine in _departureSegments.Keys)
                    {
                        AddDepartureSegmentToView(onDateLine);
                    }
                }

                // Reset to zero at the end of every request; only ToString reads it.
                this._lastDepartureUpdate = 0;

                // With no queued stops and no segments at all, a dialog offers Retry plus at most
                // one relaxed retry, chosen in the same order as in SuggestErrorHandling.
                if(_departurePointRequestQueue.Count == 0 && _departureSegments.Count == 0)
                {
                    /* No departure available at all. Suggest solution in error popup */
                    ErrorAssistantParameters errorAssistantParams = new ErrorAssistantParameters
                    {
                        Header = I18n.Get("Error_NoDepartures_Header"),
                        Description = I18n.Get("Error_NoDepartures_Description"),
                        Actions = new List<Action>(),
                        ActionLabels = new List<string>()
                    };
                    errorAssistantParams.ActionLabels.Add(I18n.Get("Retry"));
                    errorAssistantParams.Actions.Add(ReRequestDepartures());
                    
                    if (_departureHelper.AreMOTsExcluded())
                    {
                        errorAssistantParams.ActionLabels.Add(I18n.Get("RetryWithAllMOTs"));
                        errorAssistantParams.Actions.Add(ReRequestDeparturesWithAllMOTs());
                        errorAssistantParams.Description = I18n.Get("Error_NoDepartures_MOTsRestrictedDescription");
                    }
                    else if (_departureHelper.AreMobilityOptionsEnabled())
                    {
                        errorAssistantParams.ActionLabels.Add(I18n.Get("RetryWithoutMobilityRestrictions"));
                        errorAssistantParams.Actions.Add(ReRequestDeparturesWithoutMobilityRestrictions());
                        errorAssistantParams.Description = I18n.Get("Error_NoDepartures_MobilityRestrictionsDescription");
                    }
                    else if (_departureHelper.IsShortWalkDurationSet())
                    {
                        errorAssistantParams.ActionLabels.Add(I18n.Get("RetryWithLongerWalk"));
                        errorAssistantParams.Actions.Add(ReRequestDeparturesWithLongerWalks());
                        errorAssistantParams.Description = I18n.Get("Error_NoDepartures_ShortWalkDurationDescription");
                    }
                    if (ControllerListener != null)
                    {
                        EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                        cmd.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, errorAssistantParams);
                        ControllerListener.OnCommandTriggered(this, cmd);
                    }
                }

                // When another stop was dequeued and requested, the filter bar and the finished
                // command wait for its callback.
                if (!RefreshDeparturesInQueue())
                {

                    DepartureLineAndPlatformFilterHandler();

                    // An empty bar is filled; a bar whose child count differs from the filter view
                    // models is cleared and rebuilt; otherwise it is left as it is.
                    if (DepartureFilterLayout.Children.Count == 0)
                    {
                        // The AutoResetEvent blocks this thread until the main-thread layout work
                        // is done, so the listener is notified only after the filter bar is
                        // complete.
                        EventWaitHandle Wait = new AutoResetEvent(false);
                        MainThreadHelper.InvokeOnMainThread(() =>
                        {
                            // A line or platform whitelist again wins over MOT filters, and a bar
                            // without any MOT filter is hidden.
                            if (AppConfig.Instance.Departures_EnableLineFilter
                            || AppConfig.Instance.Departures_EnablePlatformFilter)
                            {
                                if ((_departureLineNumberWhiteList != null
                                    && _departureLineNumberWhiteList.Count > 0)
                                    || (_departurePlatformWhiteList != null
                                    && _departurePlatformWhiteList.Count > 0))
                                {
                                    ShowDepartureFilterLayout();
                                    DepartureFilterLayout.Children.Clear();
                                    DepartureFilterView view = DepartureFilterView.CreateInstance();
                                    DepartureFilterViewModel dfvm = new DepartureFilterViewModel();
                                    view.BindingContext = dfvm;
                                    DepartureFilterLayout.Children.Add(view);
                                } else
                                {
                                    if (DepartureFilterViewModels.Count == 0)
                                    {
                                        DepartureFilterLayout.IsVisible = false;
                                    }
                                    else
                                    {
                                        ShowDepartureFilterLayout();
                                        foreach (DepartureFilterViewModel ofilterVM in DepartureFilterViewModels)
                                        {
                                            DepartureFilterView ofilterView = DepartureFilterView.CreateInstance();
                                            ofilterView.BindingContext = ofilterVM;
                                            DepartureFilterLayout.Children.Add(ofilterView);
                                        }
                                    }
                                }
                            } else
                            {
                                if (DepartureFilterViewModels.Count == 0)
                                {
                                    DepartureFilterLayout.IsVisible = false;
                                }
                                else
                                {
                                    ShowDepartureFilterLayout();
                                    foreach (DepartureFilterViewModel ofilterVM in DepartureFilterViewModels)
                                    {
                                        DepartureFilterView ofilterView = DepartureFilterView.CreateInstance();
                                        ofilterView.BindingContext = ofilterVM;
                                        DepartureFilterLayout.Children.Add(ofilterView);
                                    }
                                }
                            }
                            Wait.Set();
                        });
                        Wait.WaitOne();
                    }
                    else if (DepartureFilterLayout.Children.Count 
                        != DepartureFilterViewModels.Count)
                    {
                        // Same decisions as above, but the existing children are cleared first so
                        // no filter view appears twice.
                        EventWaitHandle Wait = new AutoResetEvent(false);
                        MainThreadHelper.InvokeOnMainThread(() =>
                        {
                            if (AppConfig.Instance.Departures_EnableLineFilter
                            || AppConfig.Instance.Departures_EnablePlatformFilter)
                            {
                                if ((_departureLineNumberWhiteList != null 
                                    && _departureLineNumberWhiteList.Count > 0)
                                    || (_departurePlatformWhiteList != null 
                                    && _departurePlatformWhiteList.Count > 0))
                                {
                                    ShowDepartureFilterLayout();
                                    DepartureFilterLayout.Children.Clear();
                                    DepartureFilterView view = DepartureFilterView.CreateInstance();
                                    DepartureFilterViewModel dfvm = new DepartureFilterViewModel();
                                    view.BindingContext = dfvm;
                                    DepartureFilterLayout.Children.Add(view);
                                } else
                                {
                                    if (DepartureFilterViewModels.Count == 0)
                                    {
                                        DepartureFilterLayout.IsVisible = false;
                                    }
                                    else
                                    {
                                        ShowDepartureFilterLayout();
                                        DepartureFilterLayout.Children.Clear();
                                        foreach (DepartureFilterViewModel ofilterVM in DepartureFilterViewModels)
                                        {
                                            DepartureFilterView ofilterView = DepartureFilterView.CreateInstance();
                                            ofilterView.BindingContext = ofilterVM;
                                            DepartureFilterLayout.Children.Add(ofilterView);
                                        }
                                    }
                                }
                            } else
                            {
                                if (DepartureFilterViewModels.Count == 0)
                                {
                                    DepartureFilterLayout.IsVisible = false;
                                }
                                else
                                {
                                    ShowDepartureFilterLayout();
                                    DepartureFilterLayout.Children.Clear();
                                    foreach (DepartureFilterViewModel ofilterVM in DepartureFilterViewModels)
                                    {
                                        DepartureFilterView ofilterView = DepartureFilterView.CreateInstance();
                                        ofilterView.BindingContext = ofilterVM;
                                        DepartureFilterLayout.Children.Add(ofilterView);
                                    }
                                }
                            }
                            Wait.Set();
                        });
                        Wait.WaitOne();
                    }
                    
                    // Fired once per full request, after the last queued stop.
                    TriggerDepartureRequestsFinished();
                }

                // The waiting screen is hidden after every finished request, also when another
                // queued stop has just been started.
                HidePleaseWait();
            }
        }

        /// <summary>
        /// Adds one segment to GroupedDepartureViewModels, trimmed and placed by distance; a point
        /// without a stored entry is skipped.
        /// </summary>
        private void AddDepartureSegmentToView(Odv departurePoint)
        {
            // Lookup uses the == operator on keys; a default KeyValuePair means no key matched.
            if (_departureSegments.FirstOrDefault(pair => pair.Key == departurePoint).Equals(default(KeyValuePair<Odv, SortedSet<DepartureViewModel>>)))
            {
                // Seems to be an error --> not going to create a DepartureSegmentCollection for 
                return;
            }
            SortedSet<DepartureViewModel> departuresOfSegment = _departureSegments.FirstOrDefault(pair => pair.Key == departurePoint).Value;
            SortedSet<DepartureViewModel> departuresForCollection;
            bool moreDepartures = false;
            // Trimming applies only when several segments exist or more stops are queued: with 8
            // departures and 2 segments the first 5 in comparer order are shown and the More
            // departures flag is set unless _dontShowMoreDepartures is true.
            if (_departureSegments.Count > 1 || _departurePointRequestQueue.Count > 0)
            {
                if (departuresOfSegment.Count > 5)
                {
                    departuresForCollection = new SortedSet<DepartureViewModel>(_departureComparer);
                    int i = 0;
                    foreach (DepartureViewModel dvm in departuresOfSegment)
                    {
                        if (i < 5)
                        {
                            departuresForCollection.Add(dvm);
                        }
                        else
                        {
                            moreDepartures = !_dontShowMoreDepartures;
                            break;
                        }
                        i++;
                    }
                }
                else
                {
                    departuresForCollection = departuresOfSegment;
                }
            }
            else
            {
                departuresForCollection = departuresOfSegment;
            }

            // The configuration can suppress the More departures flag everywhere.
            if (AppConfig.Instance.Departures_DisableMoreDepartures)
            {
                moreDepartures = false;
            }

            // Empty sets create no group, so a point whose departures were all filtered out does
            // not appear.
            if (departuresForCollection != null && departuresForCollection.Count > 0)
            {
                DepartureHeaderViewModel headerViewModel = DepartureHeaderViewModel.CreateInstance(_departureSegments.Keys.FirstOrDefault(pair => pair == departurePoint), CurrentOrigin);

                DepartureSegmentCollection collection = new DepartureSegmentCollection(headerViewModel, departuresForCollection, moreDepartures, this);
                int index = -1;
                int distance = headerViewModel.GetDistanceValue();
                // The group goes before the first group with a greater distance: distances [100,
                // 400] and a new 250 give index 1 and [100, 250, 400]; an equal distance is placed
                // after existing ones, and no greater distance means appending.
                for (int i = 0; i < GroupedDepartureViewModels.Count; i++)
                {
                    if (distance < GroupedDepartureViewModels[i].Header.GetDistanceValue())
                    {
                        index = i;
                        break;
                    }
                }
                // The collection is changed on the main thread, and this thread waits so groups
                // are added in callback order.
                EventWaitHandle Wait = new AutoResetEvent(false);
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    if (index == -1 || index > GroupedDepartureViewModels.Count - 1)
                    {
                        GroupedDepartureViewModels.Add(collection);
                    }
                    else
                    {
                        GroupedDepartureViewModels.Insert(index, collection);
                    }
                    Wait.Set();
                });
                Wait.WaitOne();
            }
        }

        /// <summary>
        /// Only aborted stop finder lookups are handled; the dialog's Retry actions restart the
        /// lookup for the remembered contact Odv.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            if (request is StopFinderRequest)
            {
                HidePleaseWait();

                EvletroHttpStatus code = request.EvletroHttpStatusCode;

                ErrorAssistantParameters errorAssistantParams = new ErrorAssistantParameters
                {
                    Header = "",
                    Description = "",
                    ActionLabels = new List<string>(),
                    Actions = new List<Action>()
                };

                if (code == EvletroHttpStatus.NoNetworkAvailable)
                {
                    errorAssistantParams.ActionLabels = new List<string>();
                    errorAssistantParams.Actions = new List<Action>();
                    errorAssistantParams.ActionLabels.Add(I18n.Get("Retry"));
                    errorAssistantParams.Actions.Add(() => StartStopFinderRequestWithContact(_currentContactOdv));
                    errorAssistantParams.Header = I18n.Get("Error_NoConnectionToServer_Header");
                    errorAssistantParams.Description = I18n.Get("Error_NoConnectionToServer_Description");
                }
                else if (code == EvletroHttpStatus.Http4xx || code == EvletroHttpStatus.ParsingError)
                {
                    errorAssistantParams.ActionLabels = new List<string>();
                    errorAssistantParams.Actions = new List<Action>();
                    errorAssistantParams.Header = I18n.Get("Error_Http4xx_Header");
                    errorAssistantParams.Description = I18n.Get("Error_Http4xx_Description");
                    errorAssistantParams.ActionLabels.Add(I18n.Get("Retry"));
                    errorAssistantParams.Actions.Add(() => StartStopFinderRequestWithContact(_currentContactOdv));
                }
                else if (code == EvletroHttpStatus.Http5xx)
                {
                    errorAssistantParams.ActionLabels = new List<string>();
                    errorAssistantParams.Actions = new List<Action>();
                    errorAssistantParams.Header = I18n.Get("Error_Http5xx_Header");
                    errorAssistantParams.Description = I18n.Get("Error_Http5xx_Description");
                    errorAssistantParams.ActionLabels.Add(I18n.Get("Retry"));
                    errorAssistantParams.Actions.Add(() => StartStopFinderRequestWithContact(_currentContactOdv));
                }
                else
                {
                    // Generic Http Error
                    errorAssistantParams.ActionLabels = new List<string>();
                    errorAssistantParams.Actions = new List<Action>();
                    errorAssistantParams.Header = I18n.Get("Error_NoDepartures_Header");
                    errorAssistantParams.ActionLabels.Add(I18n.Get("Retry"));
                    errorAssistantParams.Actions.Add(() => StartStopFinderRequestWithContact(_currentContactOdv));
                }

                if (ControllerListener != null)
                {
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                    cmd.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, errorAssistantParams);
                    ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
        }

        /// <summary>
        /// Partial updates of stop finder requests need no handling here.
        /// </summary>
        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
            // Nothing to do
        }

        /// <summary>
        /// Takes the first match as the new origin, which clears the cached nearby stops when it
        /// differs, then starts the departure request; no match shows an alert instead.
        /// </summary>
        public void OnResponseReceived(HttpRequest request)
        {
            // Finished Mapping Contact --> Odv
            if (request is StopFinderRequest)
            {
                List<Odv> odvs = ((StopFinderRequest)request).PossibleMatches;
                if(odvs != null && odvs.Count > 0)
                {
                    CurrentOrigin = odvs[0];
                    RequestDepartures();
                } else
                {
                    HandleMappingContactToOdvFailed();
                }
                
            }
        }

        /// <summary>
        /// The waiting screen is hidden first, then the alert is awaited before the page is popped,
        /// so the user sees the message before leaving.
        /// </summary>
        private void HandleMappingContactToOdvFailed()
        {
            HidePleaseWait();
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Error_Failed_Mapping_Contact_To_Odv"), I18n.Get("Confirm"));
                await NavigationManager.Instance.PopAsync();
            });

        }
    }
}
