/*
 * Runs departure-board requests and nearby-stop lookups and reports their results to one
 * DepartureListener through the IHttpListener callbacks. Each Request* method aborts an active
 * DepartureRequest, clears the collected departures, builds a new request with a realtime flag and
 * a parameter dictionary, then starts it together with a timeout timer. OnContentUpdate collects
 * departures one at a time, and OnResponseReceived either hands over a sorted copy or routes EFA
 * errors into ODV repair or an invalid-date error. _lastOrigin, _lastTimestamp and _lastIsArrival
 * keep the last query so the follow-up variants (all MOTs, longer walks, no mobility options) can
 * rebuild it, and those variants throw if no request came first. Abort sets _isAborted, which
 * drops every later callback until StartTimeoutTimer or a nearby-stop lookup clears it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Coord;
using Com.Evletro.Common.Efa.Http.Departure;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Common.Efa.Content
{
  public class DepartureHelper : IHttpListener
  {
    /// <summary>
    /// Callbacks from the helper. Errors raised locally (timeout, invalid date, corrupt ODV) pass 0
    /// as the HTTP status code.
    /// </summary>
    public interface DepartureListener
    {
      void OnDepartureError(EvletroHttpStatus evletroHttpStatusCode, int httpStatusCode, ErrorAssistantParameters parameters = default(ErrorAssistantParameters));
      void OnDepartureRequestFinished(Odv departurePoint, List<Departure> departures);
      void OnNewDeparture(Departure dep, Odv departurePoint);
      void OnNearbyStopsDetermined(List<Odv> stops);
    }

    /// <summary>
    /// May be null: every callback checks it first (except OdvRepairingFinished), and the finalizer
    /// sets it to null.
    /// </summary>
    private DepartureListener _listener;

    private DepartureRequest _departureRequest;
    private CoordRequest _coordRequest;

    /// <summary>
    /// Departures collected from OnContentUpdate for the current departure request; each Request*
    /// method and Abort clear it.
    /// </summary>
    private readonly List<Departure> _departures = new List<Departure>();
    /// <summary>
    /// Stops found by the last coord request; the same list instance is handed to
    /// OnNearbyStopsDetermined, so the next lookup or Abort clears what the listener holds.
    /// </summary>
    private readonly List<Odv> _departureStops = new List<Odv>();

    /// <summary>
    /// Mode-of-transport numbers to exclude; callers change the list through CurrentExclMotFilter,
    /// and each request build turns every entry n into an "exclMOT_n" = "1" parameter.
    /// </summary>
    private readonly List<int> _currentExclMotFilter = new List<int>();
    public List<int> CurrentExclMotFilter { get { return _currentExclMotFilter; } }

    private bool _isRequestRunning;
    public bool IsRequestRunning { get { return _isRequestRunning; } private set { _isRequestRunning = value; } }

    /// <summary>
    /// When true, OnAborted, OnContentUpdate and OnResponseReceived return at once, so a request
    /// stopped by Abort produces no listener calls.
    /// </summary>
    private bool _isAborted;
    private Odv _lastOrigin;
    /// <summary>
    /// Milliseconds in the fallback path of RequestDepartures; the follow-up variants reuse it with
    /// _lastIsArrival to rebuild the same query.
    /// </summary>
    private long _lastTimestamp = 0;
    private bool _lastIsArrival;
    private OdvRepairer _odvRepairer;

    /// <summary>
    /// Cancels the pending timeout task; replaced on every StartTimeoutTimer and cancelled once a
    /// departure arrives, a response comes in, or a request is aborted.
    /// </summary>
    private CancellationTokenSource _timeoutTimerToken;

    public string SettingsAlternativesMode { get; set; }

    public DepartureHelper(DepartureListener listener)
    {
      _listener = listener;
    }

    /// <summary>
    /// On finalization the listener is dropped first, so aborting the request here cannot call back
    /// into it through OnAborted.
    /// </summary>
    ~DepartureHelper()
    {
      _listener = null;

      if (_departureRequest != null)
      {
        _departureRequest.Abort();
      }

      if(_timeoutTimerToken != null)
      {
        _timeoutTimerToken.Cancel();
      }

      _departures.Clear();
    }

    /// <summary>
    /// True when any of the four mobility keys in the current request parameters holds the exact
    /// string "True"; false with no request yet. Uses the same keys that
    /// RequestDeparturesWithoutMobilityOptions strips.
    /// </summary>
    public bool AreMobilityOptionsEnabled()
    {
      if (_departureRequest != null)
      {
        Dictionary<string, List<string>> parameters = _departureRequest.AdditionalParameters;
        foreach (string key in parameters.Keys)
        {
          List<string> value = parameters[key];
          if (key.Equals("noSolidStairs") || key.Equals("noEscalators") || key.Equals("noElevators") || key.Equals("wheelchair"))
          {
            if (value.Contains("True"))
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Reads only the local filter list, not the request parameters, so it stays true after
    /// RequestDeparturesWithAllMOTs as long as the filter is non-empty.
    /// </summary>
    public bool AreMOTsExcluded()
    {
      return _departureRequest != null && _currentExclMotFilter.Count > 0 ? true : false;
    }

    /// <summary>
    /// Clearing _isAborted lets the coord callbacks through after an earlier Abort. No timeout
    /// timer is started here, though a timer still pending from a departure request also aborts
    /// _coordRequest when it fires.
    /// </summary>
    public void DetermineNearbyStops(Odv odv, int radius = 1000, int maxObjects = 5)
    {
      _isAborted = false;

      _departureStops.Clear();

      if (_coordRequest != null)
      {
        _coordRequest.Abort();
      }

      // The previous coord request was aborted above, so OnResponseReceived matches only this
      // instance against _coordRequest.
      _coordRequest = new CoordRequest(odv, radius, this);
      _coordRequest.AddFilter("STOP");
      _coordRequest.MaxObjectNum = maxObjects;
      _coordRequest.Start();
    }

    /// <summary>
    /// Same flow as DetermineNearbyStops, but with a fixed 500 radius, the BUS_POINT filter and no
    /// MaxObjectNum limit.
    /// </summary>
    public void DetermineNearbyBusPointStops(Odv odv)
    {
      _isAborted = false;

      _departureStops.Clear();

      if (_coordRequest != null)
      {
        _coordRequest.Abort();
      }

      _coordRequest = new CoordRequest(odv, 500, this);
      _coordRequest.AddFilter("BUS_POINT");
      _coordRequest.Start();
    }

    /// <summary>
    /// Requires an earlier request: _departureRequest is read without a null check.
    /// </summary>
    public long GetLastServerContact()
    {
      return _departureRequest.LastServerContact;
    }

    /// <summary>
    /// Returns true when the walk value under "trITMOTvalue100" is below 60. An empty list or a
    /// non-numeric value counts as 0 and so as short. A missing key throws KeyNotFoundException,
    /// which the catch turns into false. Examples: "45" gives true, "60" gives false.
    /// </summary>
    public bool IsShortWalkDurationSet()
    {
      if (_departureRequest != null)
      {
        Dictionary<string, List<string>> parameters = _departureRequest.AdditionalParameters;
        try
        {
          List<string> walkingDuration = parameters["trITMOTvalue100"];
          int walkDuration = 0;

          if (walkingDuration.Count > 0 && !int.TryParse(walkingDuration[0], out walkDuration))
          {
            walkDuration = 0;
          }

          if (walkDuration < 60)
          {
            return true;
          }
        }
        catch (Exception)
        {

        }
      }

      return false;
    }

    #region "IHttpListener implementation"

    /// <summary>
    /// Only aborts of the current departure or coord request reach the listener; aborts of replaced
    /// requests fall through both comparisons.
    /// </summary>
    public void OnAborted(HttpRequest request)
    {
      if (_isAborted)
      {
        return;
      }

      if(_timeoutTimerToken != null)
      {
        _timeoutTimerToken.Cancel();
      }

      if (request == _departureRequest && _listener != null)
      {
        _isRequestRunning = false;
        _listener.OnDepartureError(request.EvletroHttpStatusCode, request.HttpStatusCode);
      }
      else if (request == _coordRequest && _listener != null)
      {
        _listener.OnDepartureError(request.EvletroHttpStatusCode, request.HttpStatusCode);
      }
    }

    /// <summary>
    /// Departures are added to _departures only while a listener exists, and the request is cast to
    /// DepartureRequest, so only departure requests should deliver Departure objects.
    /// </summary>
    public void OnContentUpdate(HttpRequest request, object newObject)
    {
      if (_isAborted)
      {
        return;
      }

      if (newObject is Departure)
      {
        // Once the first departure arrives the timeout is cancelled, so a slow but streaming
        // response is not reported as a timeout.
        if(_timeoutTimerToken != null)
        {
          _timeoutTimerToken.Cancel();
        }
        
        if (_listener != null)
        {
          Departure newDeparture = (Departure)newObject;
          _departures.Add(newDeparture);
          DepartureRequest departureRequest = (DepartureRequest)request;
          _listener.OnNewDeparture(newDeparture, departureRequest.DeparturePoint);
        }
      }
    }

    /// <summary>
    /// The &amp;&amp; short-circuits, so CheckForEfaErrors (and any ODV repair it starts) runs only
    /// for the current departure request, and an EFA error replaces the finished callback.
    /// </summary>
    public void OnResponseReceived(HttpRequest request)
    {
      if (_isAborted)
      {
        return;
      }

      if(request == _departureRequest && CheckForEfaErrors(request))
      {
        _isRequestRunning = false;

        if(_timeoutTimerToken != null)
        {
          _timeoutTimerToken.Cancel();
        }
      }
      else if (request == _departureRequest && _listener != null)
      {
        _isRequestRunning = false;

        if (_timeoutTimerToken != null)
        {
          _timeoutTimerToken.Cancel();
        }

        // Sorts ascending by realtime departure time: with d1 = 1000 and d2 = 4000 the lambda
        // returns -3000, so d1 comes first.
        _departures.Sort((Departure d1, Departure d2) => (int)(d1.RealtimeDepartureTime - d2.RealtimeDepartureTime));
        // A new list is passed so later Clear calls on _departures do not change what the listener
        // received.
        _listener.OnDepartureRequestFinished(_departureRequest.DeparturePoint, new List<Departure>(_departures));
      }
      else if (request == _coordRequest && _listener != null)
      {
        // Keeps only matches whose Type is "any_stop", "stop" or "bus_point"; other object types
        // from the coord lookup are dropped.
        _departureStops.AddRange(_coordRequest.FoundMatches.Where((Odv odv) => odv.Type.Equals("any_stop") || odv.Type.Equals("stop") || odv.Type.Equals("bus_point")));
        _listener.OnNearbyStopsDetermined(_departureStops);
      }
    }

    #endregion

    /// <summary>
    /// Returns true when it has handled the error itself, which suppresses
    /// OnDepartureRequestFinished. The invalid-departure-point check comes first, so if both errors
    /// are present only the repair path runs.
    /// </summary>
    private bool CheckForEfaErrors(HttpRequest request)
    {
      if(request.EFAErrors.ContainsDeparturePointInvalidError())
      {
        // Repair works on _lastOrigin, the origin of the latest Request* call, and its outcome
        // comes back through OdvRepairingFinished.
        _odvRepairer = new OdvRepairer();
        _odvRepairer.TryToRepairOdv(_lastOrigin);
        _odvRepairer.OdvRepairingFinished += OdvRepairingFinished;
        return true;
      }

      if(request.EFAErrors.ContainsInvalidDateError())
      {
        ShowInvalidDateError();
        return true;
      }
      
      return false;
    }

    private void ShowInvalidDateError()
    {
      _listener?.OnDepartureError(EvletroHttpStatus.InvalidDate, 0);
    }

    /// <summary>
    /// Only the first repaired pair is inspected. A null Value means no replacement was found, and
    /// the user is offered cleanup choices. Otherwise the departures are requested again for the
    /// repaired ODV through the plain RequestDepartures path, whatever variant was used at first.
    /// </summary>
    private void OdvRepairingFinished(object sender, List<KeyValuePair<Odv, Odv>> repairedOdvs)
    {
      if(repairedOdvs[0].Value == null)
      {
        ErrorAssistantParameters parameters = new ErrorAssistantParameters();
        parameters.Header = I18n.I18n.Get("Error_InvalidOdv_Header");
        string description = I18n.I18n.Get("Error_InvalidOdvDeparture_Description");
        // The localized description holds the "-ODV-" placeholder, which is replaced with the full
        // name of the failed origin.
        description = description.Replace("-ODV-", _lastOrigin.FullName);
        parameters.Description = description;
        // Actions and ActionLabels are filled in step, so entry i of one belongs to entry i of the
        // other; keep the two Add calls paired when changing the options.
        parameters.Actions = new List<Action>();
        parameters.ActionLabels = new List<string>();

        Action cleanUpSingleHistoryEntry = delegate ()
        {
          // A fresh local repairer, separate from the _odvRepairer field that is unsubscribed
          // below.
          OdvRepairer _odvRepairer = new OdvRepairer();
          _odvRepairer.CleanDepartureHistoryEntries(new List<Odv> { _lastOrigin });
        };
        parameters.Actions.Add(cleanUpSingleHistoryEntry);
        parameters.ActionLabels.Add(I18n.I18n.Get("OdvRepair_CleanSingleHistoryEntry"));

        Action cleanUpEntireHistory = delegate ()
        {
          OdvRepairer _odvRepairer = new OdvRepairer();
          _odvRepairer.CleanDepartureHistoryEntries(new List<Odv> { _lastOrigin });
          _odvRepairer.CleanEntireTripHistory(new List<Odv> { _lastOrigin });
        };
        parameters.Actions.Add(cleanUpEntireHistory);
        parameters.ActionLabels.Add(I18n.I18n.Get("OdvRepair_CleanEntireHistory"));

        // The third option deliberately does nothing: the user keeps the unrepaired entry and only
        // the dialog's go-back behaviour applies.
        Action keepUnrepairedOdv = delegate ()
        {
          return;
        };
        parameters.Actions.Add(keepUnrepairedOdv);
        parameters.ActionLabels.Add(I18n.I18n.Get("OdvRepair_KeepEntry"));

        parameters.GoBackAfterButtonClick = true;

        _listener.OnDepartureError(EvletroHttpStatus.OdvCorrupt, 0, parameters);
      }
      else
      {
        RequestDepartures(repairedOdvs[0].Value, _lastTimestamp, _lastIsArrival);
      }

      // RequestDepartures does not replace _odvRepairer, so this unsubscribes from the same
      // instance that raised the event.
      _odvRepairer.OdvRepairingFinished -= OdvRepairingFinished;
    }

    /// <summary>
    /// Builds parameters in this order: profile departure parameters, then exclMOT entries, then
    /// blacklist removals, then forced values. Forced parameters therefore win over everything, and
    /// the blacklist can also remove exclMOT keys.
    /// </summary>
    public void RequestDepartures(Odv origin, long timestamp, bool isArrival, List<string> blackListParameters = null, Dictionary<string, List<string>> forcedParameters = null)
    {
      if (_departureRequest != null && _departureRequest.IsActive)
      {
        _departureRequest.Abort();
      }

      _departures.Clear();
      _lastOrigin = origin;
      _lastTimestamp = timestamp;
      _lastIsArrival = isArrival;

      // -1 means "now". DateTime.Ticks counts 100-nanosecond units, so dividing by 10000 gives
      // milliseconds. The substitute goes only into _lastTimestamp for later rebuilds, while
      // SetDepartureTime below still receives the timestamp argument.
      if(_lastTimestamp == -1)
      {
        _lastTimestamp = System.DateTime.Now.Ticks / 10000; // convert ticks to milliseconds
      }

      String activeKey = ProfileManager.Instance.GetActiveEfaKey();
      AppConfig.EfaConfig config = AppConfig.Instance.EfaConfigs[activeKey];

      _departureRequest = new DepartureRequest(origin, this);    
      // An app setting named UseRealtime overrides the profile config; only the exact value "1"
      // enables realtime, and any other stored value disables it.
      if (ProfileManager.Instance.HasAppSetting("UseRealtime")) // Override Profil Config
      {
        if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
        {
          _departureRequest.UseRealtime = true;
        }
        else
        {
          _departureRequest.UseRealtime = false;
        }
      }
      else // Take Profil Config
      {
        _departureRequest.UseRealtime = config.UseRealtime;
      }
      _departureRequest.CoordOutputFormat = AppConfig.Instance.Map_Name;
      _departureRequest.SetDepartureTime(timestamp, isArrival);

      ProfileManager.Instance.AddDepartureParameter(_departureRequest.AdditionalParameters);

      Dictionary<string, List<string>> parameters = _departureRequest.AdditionalParameters;
      string key = null;
      foreach (int mot in _currentExclMotFilter)
      {
        // For example, a filter entry of 5 yields the key "exclMOT_5" with value "1", replacing
        // any value the profile parameters set.
        key = "exclMOT_" + mot.ToString();
        if (parameters.ContainsKey(key))
        {
          parameters.Remove(key);
        }

        parameters.Add(key, new List<string> { "1" });
      }

      if (blackListParameters != null)
      {
        foreach (string parameter in blackListParameters)
        {
          if (parameters.ContainsKey(parameter))
          {
            parameters.Remove(parameter);
          }
        }
      }

      if (forcedParameters != null)
      {
        foreach (string parameter in forcedParameters.Keys)
        {
          if (parameters.ContainsKey(parameter))
          {
            parameters.Remove(parameter);
          }

          parameters.Add(parameter, forcedParameters[parameter]);
        }
      }

      _isRequestRunning = true;
      _departureRequest.Start();
      StartTimeoutTimer();
    }

    /// <summary>
    /// Same setup as RequestDepartures, but copies the profile parameters into a new dictionary
    /// without useProxFootSearch and limit, then forces useProxFootSearch to "0". The timestamp is
    /// used as given, without the -1 fallback.
    /// </summary>
    public void RequestDeparturesWithoutProxFootwalk(Odv origin, long timestamp, bool isArrival, int numberOfDepartures, List<string> blackListParameters = null, Dictionary<string, List<string>> forcedParameters = null)
    {
      if (_departureRequest != null && _departureRequest.IsActive)
      {
        _departureRequest.Abort();
      }

      _lastOrigin = origin;
      _lastTimestamp = timestamp;
      _lastIsArrival = isArrival;

      _departures.Clear();

      String activeKey = ProfileManager.Instance.GetActiveEfaKey();
      AppConfig.EfaConfig config = AppConfig.Instance.EfaConfigs[activeKey];

      _departureRequest = new DepartureRequest(origin, this);
      if (ProfileManager.Instance.HasAppSetting("UseRealtime")) // Override Profil Config
      {
        if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
        {
          _departureRequest.UseRealtime = true;
        }
        else
        {
          _departureRequest.UseRealtime = false;
        }
      }
      else // Take Profil Config
      {
        _departureRequest.UseRealtime = config.UseRealtime;
      }
      _departureRequest.CoordOutputFormat = AppConfig.Instance.Map_Name;
      _departureRequest.SetDepartureTime(timestamp, isArrival);
      ProfileManager.Instance.AddDepartureParameter(_departureRequest.AdditionalParameters);

      Dictionary<string, List<string>> parameters = _departureRequest.AdditionalParameters;
      Dictionary<string, List<string>> newParameters = new Dictionary<string, List<string>>();

      foreach (string key in parameters.Keys)
      {
        if (!key.Equals("useProxFootSearch") && !key.Equals("limit"))
        {
          newParameters.AddOrReplace(key, parameters[key]);
        }
      }

      // Add cannot collide here because useProxFootSearch was skipped during the copy.
      newParameters.Add("useProxFootSearch", new List<string> { "0" });

      // Limit rules: with the platform filter enabled and at least one whitelisted platform the
      // limit is 100; with it enabled and no whitelist, no limit is sent at all; with it disabled,
      // numberOfDepartures is used.
      if (AppConfig.Instance.Departures_EnablePlatformFilter)
      {
        Dictionary<string, string> whiteListPlatforms = (Dictionary<string, string>)GlobalDataManager.Instance.
                        GetGlobalValue(Keys.DepartureFilterWhiteListPlatforms);

        if (whiteListPlatforms != null && whiteListPlatforms.Count >= 1)
        {
          newParameters.AddOrReplace("limit", new List<string> { "100" });
        }
      }
      else
      {
        newParameters.AddOrReplace("limit", new List<string> { numberOfDepartures.ToString() });
      }

      string exclMotKey = null;
      var whiteListLinesGlobalData = (Dictionary<string, string>)GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListLines);
      foreach (int mot in _currentExclMotFilter)
      {
        // MOT exclusions are added only when no line whitelist is stored; with any whitelisted
        // line, no exclMOT entries are sent.
        if (whiteListLinesGlobalData == null || whiteListLinesGlobalData.Count == 0)
        {                  

            exclMotKey = "exclMOT_" + mot.ToString();
            newParameters.AddOrReplace(exclMotKey, new List<string> { "1" });

        }
      }

      if (blackListParameters != null)
      {
        foreach (string parameter in blackListParameters)
        {
          if (newParameters.ContainsKey(parameter))
          {
            newParameters.Remove(parameter);
          }
        }
      }

      if (forcedParameters != null)
      {
        foreach (string parameter in forcedParameters.Keys)
        {
          newParameters.AddOrReplace(parameter, forcedParameters[parameter]);
        }
      }

      // The assembled dictionary replaces the request's own parameters instead of being merged
      // into them.
      _departureRequest.AdditionalParameters = newParameters;

      _isRequestRunning = true;
      _departureRequest.Start();
      StartTimeoutTimer();
    }

    /// <summary>
    /// Repeats the last query without any MOT exclusion. The parameters are read from the previous
    /// request before it is replaced, and profile parameters are not added again, so they carry
    /// over from that request.
    /// </summary>
    public void RequestDeparturesWithAllMOTs()
    {
      if (_departureRequest == null || _lastOrigin == null)
      {
        throw new ArgumentException("No normal departure request was calculated previously!");
      }

      if (_departureRequest != null && _departureRequest.IsActive)
      {
        _departureRequest.Abort();
      }

      _departures.Clear();

      String activeKey = ProfileManager.Instance.GetActiveEfaKey();
      AppConfig.EfaConfig config = AppConfig.Instance.EfaConfigs[activeKey];

      Dictionary<string, List<string>> params_ = _departureRequest.AdditionalParameters;
      _departureRequest = new DepartureRequest(_lastOrigin, this);
      if (ProfileManager.Instance.HasAppSetting("UseRealtime")) // Override Profil Config
      {
        if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
        {
          _departureRequest.UseRealtime = true;
        }
        else
        {
          _departureRequest.UseRealtime = false;
        }
      }
      else // Take Profil Config
      {
        _departureRequest.UseRealtime = config.UseRealtime;
      }
      _departureRequest.CoordOutputFormat = AppConfig.Instance.Map_Name;
      _departureRequest.SetDepartureTime(_lastTimestamp, _lastIsArrival);

      Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();

      foreach (string key in params_.Keys)
      {
        // Drops every exclMOT_ key while leaving _currentExclMotFilter unchanged, so later
        // requests exclude the same modes again.
        if (!key.StartsWith("exclMOT_"))
        {
          dict.Add(key, params_[key]);
        }
      }

      _departureRequest.AdditionalParameters = dict;

      _isRequestRunning = true;
      _departureRequest.Start();
      StartTimeoutTimer();
    }

    /// <summary>
    /// Repeats the last query with the previous parameters, the forced walk value and the current
    /// MOT exclusions. Afterwards IsShortWalkDurationSet reports false, because 60 is not below its
    /// threshold.
    /// </summary>
    public void RequestDeparturesWithLongerWalks()
    {
      if (_departureRequest == null || _lastOrigin == null)
      {
        throw new ArgumentException("No normal trip request was calculated previously!");
      }

      if (_departureRequest != null && _departureRequest.IsActive)
      {
        _departureRequest.Abort();
      }

      _departures.Clear();

      String activeKey = ProfileManager.Instance.GetActiveEfaKey();
      AppConfig.EfaConfig config = AppConfig.Instance.EfaConfigs[activeKey];

      Dictionary<string, List<string>> parameters = _departureRequest.AdditionalParameters;
      _departureRequest = new DepartureRequest(_lastOrigin, this);
      if (ProfileManager.Instance.HasAppSetting("UseRealtime")) // Override Profil Config
      {
        if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
        {
          _departureRequest.UseRealtime = true;
        }
        else
        {
          _departureRequest.UseRealtime = false;
        }
      }
      else // Take Profil Config
      {
        _departureRequest.UseRealtime = config.UseRealtime;
      }
      _departureRequest.CoordOutputFormat = AppConfig.Instance.Map_Name;
      _departureRequest.SetDepartureTime(_lastTimestamp, _lastIsArrival);

      Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>(parameters);

      Dictionary<string, List<string>> forcedParameters = GetForcedParametersForLongerWalks();
      if (forcedParameters != null)
      {
        foreach (string parameter in forcedParameters.Keys)
        {
          dict.AddOrReplace(parameter, forcedParameters[parameter]);
        }
      }

      string key = null;
      foreach (int mot in _currentExclMotFilter)
      {
        key = "exclMOT_" + mot.ToString();
        dict.AddOrReplace(key, new List<string> { "1" });
      }

      _departureRequest.AdditionalParameters = dict;

      _isRequestRunning = true;
      _departureRequest.Start();
      StartTimeoutTimer();
    }

    /// <summary>
    /// Forces "trITMOTvalue100" to "60", the value at which IsShortWalkDurationSet stops treating
    /// the walk duration as short.
    /// </summary>
    public Dictionary<string, List<string>> GetForcedParametersForLongerWalks()
    {
      return new Dictionary<string, List<string>>()
    {
      { "trITMOTvalue100", new List<string>() { "60" } }
    };
    }

    /// <summary>
    /// Copies the profile parameters without useProxFootSearch and limit, then disables proximity
    /// search, stop searching and assigned stops. A numberOfDepartures of -1 leaves out the limit
    /// entirely. Unlike the prox-footwalk variant, MOT exclusions are always added; blacklist and
    /// forced parameters are applied last.
    /// </summary>
    public void RequestDeparturesWithoutAssignedStops(Odv origin, long timestamp, bool isArrival, int numberOfDepartures, List<string> blackListParameters = null, Dictionary<string, List<string>> forcedParameters = null)
    {
      if (_departureRequest != null && _departureRequest.IsActive)
      {
        _departureRequest.Abort();
      }

      _lastOrigin = origin;
      _lastTimestamp = timestamp;
      _lastIsArrival = isArrival;

      _departures.Clear();

      String activeKey = ProfileManager.Instance.GetActiveEfaKey();
      AppConfig.EfaConfig config = AppConfig.Instance.EfaConfigs[activeKey];

      _departureRequest = new DepartureRequest(origin, this);
      if (ProfileManager.Instance.HasAppSetting("UseRealtime")) // Override Profil Config
      {
        if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
        {
          _departureRequest.UseRealtime = true;
        }
        else
        {
          _departureRequest.UseRealtime = false;
        }
      }
      else // Take Profil Config
      {
        _departureRequest.UseRealtime = config.UseRealtime;
      }
      _departureRequest.CoordOutputFormat = AppConfig.Instance.Map_Name;
      _departureRequest.SetDepartureTime(timestamp, isArrival);

      ProfileManager.Instance.AddDepartureParameter(_departureRequest.AdditionalParameters);

      Dictionary<string, List<string>> parameters = _departureRequest.AdditionalParameters;
      Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();

      string key = null;
      foreach (string parameterKey in parameters.Keys)
      {
        if (!parameterKey.Equals("useProxFootSearch") && !parameterKey.Equals("limit"))
        {
          dict.AddOrReplace(parameterKey, parameters[parameterKey]);
          
        }
      }

      if (numberOfDepartures != -1)
      {
        dict.AddOrReplace("limit", new List<string> { numberOfDepartures.ToString() });
      }

      dict.AddOrReplace("useProxFootSearch", new List<string> { "0" });
      dict.AddOrReplace("doNotSearchForStops", new List<string> { "1" });
      dict.AddOrReplace("deleteAssignedStops_dm", new List<string> { "1" });
      
      foreach (int mot in _currentExclMotFilter)
      {
          key = "exclMOT_" + mot.ToString();
          dict.AddOrReplace(key, new List<string> { "1" });
      }
     

      if (blackListParameters != null)
      {
        foreach (string parameter in blackListParameters)
        {
          if (dict.ContainsKey(parameter))
          {
            dict.Remove(parameter);
          }
        }
      }

      if (forcedParameters != null)
      {
        foreach (string parameter in forcedParameters.Keys)
        {
          dict.AddOrReplace(parameter, forcedParameters[parameter]);
        }
      }

      _departureRequest.AdditionalParameters = dict;

      _isRequestRunning = true;
      _departureRequest.Start();
      StartTimeoutTimer();
    }

    /// <summary>
    /// Repeats the last query with all previous parameters except the four mobility keys. Existing
    /// exclMOT entries are copied unchanged, so the MOT filter stays in effect.
    /// </summary>
    public void RequestDeparturesWithoutMobilityOptions()
    {
      if (_departureRequest == null || _lastOrigin == null)
      {
        throw new ArgumentException("No normal trip request was calculated previously!");
      }

      if (_departureRequest != null && _departureRequest.IsActive)
      {
        _departureRequest.Abort();
      }

      _departures.Clear();

      String activeKey = ProfileManager.Instance.GetActiveEfaKey();
      AppConfig.EfaConfig config = AppConfig.Instance.EfaConfigs[activeKey];

      Dictionary<string, List<string>> parameters = _departureRequest.AdditionalParameters;
      _departureRequest = new DepartureRequest(_lastOrigin, this);
      if (ProfileManager.Instance.HasAppSetting("UseRealtime")) // Override Profil Config
      {
        if ("1".Equals(ProfileManager.Instance.GetAppSetting("UseRealtime")))
        {
          _departureRequest.UseRealtime = true;
        }
        else
        {
          _departureRequest.UseRealtime = false;
        }
      }
      else // Take Profil Config
      {
        _departureRequest.UseRealtime = config.UseRealtime;
      }
      _departureRequest.CoordOutputFormat = AppConfig.Instance.Map_Name;
      _departureRequest.SetDepartureTime(_lastTimestamp, _lastIsArrival);

      Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
      IEnumerator<string> iterator = parameters.Keys.GetEnumerator();

      List<string> mobilityOptions = GetBlacklistedKeysForWithoutMobilityRestrictions();

      while (iterator.MoveNext())
      {
        string key = iterator.Current;
        if (!mobilityOptions.Contains(key))
        {
          dict.AddOrReplace(key, parameters[key]);
        }
      }

      _departureRequest.AdditionalParameters = dict;

      _isRequestRunning = true;
      _departureRequest.Start();
      StartTimeoutTimer();
    }

    /// <summary>
    /// These are the same four keys that AreMobilityOptionsEnabled checks; change both lists
    /// together.
    /// </summary>
    public List<string> GetBlacklistedKeysForWithoutMobilityRestrictions()
    {
      return new List<string>()
    {
      "noSolidStairs",
      "noEscalators",
      "noElevators",
      "wheelchair"
    };
    }

    /// <summary>
    /// Each start cancels the previous token source before replacing it, so an older timer cannot
    /// fire. It also clears _isAborted.
    /// </summary>
    protected void StartTimeoutTimer()
    {
      _isAborted = false;

      if (_timeoutTimerToken != null)
      {
        _timeoutTimerToken.Cancel();
      }

      CancellationTokenSource tokenSource = new CancellationTokenSource();
      _timeoutTimerToken = tokenSource;

      // Runs on the thread pool, so the Timeout error reaches the listener on a background thread.
      // Cancelling the token ends Task.Delay with a cancellation exception, so the aborts and the
      // error below run only if the full CONNECTION_TIMEOUT passes uncancelled.
      Task.Run(async () =>
      {
        // Captures the local tokenSource rather than the field, so a later StartTimeoutTimer that
        // cancels this source stops exactly this task.
        await Task.Delay(TimeSpan.FromMilliseconds(HttpRequest.CONNECTION_TIMEOUT), tokenSource.Token);

        if (_departureRequest != null && _departureRequest.IsActive)
        {
          _departureRequest.Abort();
        }

        if (_coordRequest != null && _coordRequest.IsActive)
        {
          _coordRequest.Abort();
        }

        if (_listener != null)
        {
          // Reported even when neither request was still active when the delay ended.
          _listener.OnDepartureError(EvletroHttpStatus.Timeout, 0);
        }
      }
      );
    }

    /// <summary>
    /// Setting _isAborted first means callbacks raised by these aborts are ignored, so the listener
    /// gets no error for a deliberate abort.
    /// </summary>
    public void Abort()
    {
      _isAborted = true;

      _departures.Clear();
      if (_departureRequest != null)
      {
        _departureRequest.Abort();
      }

      _departureStops.Clear();
      if (_coordRequest != null)
      {
        _coordRequest.Abort();
      }

      if(_timeoutTimerToken != null)
      {
        _timeoutTimerToken.Cancel();
      }
    }

    /// <summary>
    /// Debug summary showing both requests, the list sizes, the last query and the listener's type
    /// name.
    /// </summary>
    public override string ToString()
    {
      string info = "[DepartureHelper: ";

      if (_departureRequest != null)
      {
        info += "_departureRequest=" + _departureRequest.ToString() + "; ";
      }
      else
      {
        info += "_departureRequest=null; ";
      }

      if (_coordRequest != null)
      {
        info += "_coordRequest=" + _coordRequest.ToString() + "; ";
      }
      else
      {
        info += "_coordRequest = null; ";
      }

      info += "_departures=" + _departures.Count.ToString() + "; ";
      info += "_departureStops=" + _departureStops.Count.ToString() + "; ";
      info += "_isRequestRunning=" + _isRequestRunning.ToString() + "; ";

      if (_lastOrigin != null)
      {
        info += "_lastOrigin=" + _lastOrigin.ToString() + "; ";
      }
      else
      {
        info += "_lastOrigin = null; ";
      }

      info += "_lastTimestamp=" + _lastTimestamp.ToString() + "; ";
      info += "_lastIsArrival=" + _lastIsArrival.ToString() + "; ";

      if (_listener != null)
      {
        info += "_listener=" + _listener.GetType().Name + "; ";
      }
      else
      {
        info += "_listener = null; ";
      }

      info += "]";

      return info;
    }
  }
}
