/*
 * Drives the departure filter screen: it loads the lines served at the current departure point and
 * the nearby stops whose platforms can be chosen, then turns the user's selections into whitelists
 * stored in GlobalDataManager. Line data comes either from a ServingLinesRequest, answered through
 * OnResponseReceived, or from a list handed in by the caller. Platform data comes from
 * DepartureHelper through OnNearbyStopsDetermined. Both results are cached in fields, so a second
 * request on the same controller reuses them instead of asking again. A please-wait overlay is
 * shown while waiting and hidden by the callbacks, and cancelling it runs Abort. AddLineFilter and
 * AddPlatformFilter share one rule: a non-empty whitelist is stored only when some but not all
 * entries are selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Controller.Page;
using Evletro.Companion.ViewModels.Departures;
using Evletro.Companion.Views;
using Com.Evletro.Common.Efa.Http.ServingLines;

namespace Evletro.Companion.Controller.Page
{
    public class DepartureFilterPageController:PageController, 
                                            IHttpListener, 
                                            DepartureHelper.DepartureListener
    {
        // -------------------------------------------------------------------------------------------------------
        public DepartureLineFilterContentView   DepartureLineFilterContentView 
            = DepartureLineFilterContentView.CreateInstance();
        public DeparturePlatformFilterContentView DeparturePlatformFilterContentView
            = DeparturePlatformFilterContentView.CreateInstance();
        /// <summary>
        /// Lines supplied by the caller of StartServingLinesRequest; they are used only when the
        /// serving lines request is switched off in AppConfig.
        /// </summary>
        public List<Line> LinesList { get; set; } = new List<Line>();
        /// <summary>
        /// Nearby stops from the last OnNearbyStopsDetermined; once this is non-empty,
        /// StartCoordRequest shows these stops instead of starting a new lookup.
        /// </summary>
        private List<Odv> _stops = new List<Odv>();
        private Odv _currentOdv;
        private DepartureHelper _departureHelper;
        private ServingLinesRequest _servingLinesRequest;
        /// <summary>
        /// Deferred Distinct query over the last serving lines response; it stays null until that
        /// response arrives.
        /// </summary>
        private IEnumerable<Line> _servingLines;
        private List<string> LinesFavorit = new List<string>();
        /// <summary>
        /// Line whitelist mapping EfaLineId to LineNumber, read from and written back to
        /// GlobalDataManager.
        /// </summary>
        Dictionary<string, string> _departureLineNumberWhiteList;
        /// <summary>
        /// Platform whitelist mapping OdvIdWithPlatformname to PlatformName, kept in the same way
        /// as the line whitelist.
        /// </summary>
        Dictionary<string, string> _departurePlatformWhiteList;
        private List<string> PlatformFavorit = new List<string>();
        /// <summary>
        /// Cancelled by Abort; it is created once in the constructor, so after one cancel it stays
        /// cancelled for the life of this controller.
        /// </summary>
        private System.Threading.CancellationTokenSource _timeoutTimerToken;

        // -------------------------------------------------------------------------------------------------------
        public DepartureFilterPageController()
        {
            _timeoutTimerToken = new System.Threading.CancellationTokenSource();
            // Starts from the whitelists saved earlier; AddLineFilter and AddPlatformFilter
            // replace these with new dictionaries.
            _departureLineNumberWhiteList = (Dictionary<string, string>)GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListLines);
            _departurePlatformWhiteList = (Dictionary<string, string>)GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListPlatforms);
            
        }

        // -------------------------------------------------------------------------------------------------------
        public void StartCoordRequest()
        {
            // The whole body is posted to the main thread, where the content views are updated.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                // Cached stops end the method here, so no overlay is shown and no new
                // DepartureHelper is created.
                if (_stops.Count > 0)
                {
                    DeparturePlatformFilterContentView.AddPlatformNearbyStop(_stops);
                    return;
                }

                // The helper reports back through OnNearbyStopsDetermined on this controller,
                // which caches the stops and hides the overlay.
                _departureHelper = new DepartureHelper(this);
                // The departure point is read again on each lookup from the value stored under
                // StopFinderPageController.USAGETYPE_DEPARTUREPOINT.
                _currentOdv = (Odv)GlobalDataManager.Instance.GetGlobalValue(
                    StopFinderPageController.USAGETYPE_DEPARTUREPOINT);
                _departureHelper.DetermineNearbyBusPointStops(_currentOdv);

                // Cancelling the overlay runs Abort, which hides it and cancels
                // _timeoutTimerToken.
                ShowPleaseWait(obj =>
                {
                    Abort();
                });
            });
        }

        // -------------------------------------------------------------------------------------------------------
        public void StartServingLinesRequest(List<Line> linesList = null)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                // With this flag on, lines come from a ServingLinesRequest for the current
                // departure point; with it off, the linesList argument is used and no request is
                // made.
                if (AppConfig.Instance.Departures_LineFilter_UseServingLinesRequest)
                {
                    _currentOdv = (Odv)GlobalDataManager.Instance.GetGlobalValue(
                    StopFinderPageController.USAGETYPE_DEPARTUREPOINT);

                    // The overlay is shown before the cache check, so the cached branch has to
                    // hide it again.
                    ShowPleaseWait(obj =>
                    {
                        Abort();
                    });


                    if (AppConfig.Instance.Departures_LineFilter_UseServingLinesRequest)
                    {
                        // Count() enumerates the Distinct query, which runs again on each
                        // enumeration.
                        if (_servingLines != null && _servingLines.Count() > 0)
                        {
                            DepartureLineFilterContentView.AddServingLinesRequest(_servingLines);
                            HidePleaseWait();
                            return;
                        }

                        // This controller is the request's listener, so the answer arrives in
                        // OnResponseReceived, which compares the request against this field by
                        // reference.
                        _servingLinesRequest = new ServingLinesRequest(_currentOdv, this);
                        _servingLinesRequest.Start();
                        return;
                    }
                }
                else
                {
                    // A passed list is adopted only while LinesList is still empty, so the first
                    // non-empty list is kept; for example, a call with 3 lines followed by a call
                    // with 5 keeps the 3.
                    if (LinesList.Count == 0 && linesList != null && linesList.Count > 0)
                    {
                        LinesList = linesList;
                    }

                    // Serving lines from an earlier response take precedence over LinesList, even
                    // in this branch.
                    if (_servingLines != null && _servingLines.Count() > 0)
                    {
                        DepartureLineFilterContentView.AddServingLinesRequest(_servingLines);
                        HidePleaseWait();
                        return;
                    }

                    // If neither source has lines, the view is left unchanged.
                    if (LinesList != null && LinesList.Count() > 0)
                    {
                        DepartureLineFilterContentView.AddServingLinesRequest(LinesList);
                        HidePleaseWait();
                    }
                }
            });
        }

        // -------------------------------------------------------------------------------------------------------
        public void AddLineFilter()
        {
            // Counts the selected lines to choose a case. With 5 lines, selecting 2 stores a
            // whitelist of 2; selecting all 5 or none goes to the else branch.
            var check = DepartureLineFilterContentView.DepartureLineFilterViewModel.ServingLines.Count(a => a.IsSelected.Equals(true));
            // A fresh dictionary is built on each call, so lines deselected since the last call
            // drop out.
            _departureLineNumberWhiteList = new Dictionary<string, string>();

            // This branch handles a partial selection only. An empty line list gives 0 lines and 0
            // selected, which goes to the else branch.
            if (DepartureLineFilterContentView.DepartureLineFilterViewModel.ServingLines.Count != check && check > 0)
            {
                // Records that a subset was chosen; the else branch reads this flag when nothing
                // is selected.
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.Departures_LineFilterSelectAll, false);

                for (int i = 0; i < DepartureLineFilterContentView.DepartureLineFilterViewModel.ServingLines.Count; i++)
                {
                    if (DepartureLineFilterContentView.DepartureLineFilterViewModel.ServingLines[i].IsSelected.Equals(true))
                    {
                        // Skips a second line with the same EfaLineId, because Dictionary.Add
                        // throws on a duplicate key; the first line seen keeps its LineNumber.
                        if (!_departureLineNumberWhiteList.Any(a => a.Key.Equals(DepartureLineFilterContentView.DepartureLineFilterViewModel.ServingLines[i].EfaLineId)))
                        {
                            _departureLineNumberWhiteList.Add(DepartureLineFilterContentView.DepartureLineFilterViewModel.ServingLines[i].EfaLineId,
                                DepartureLineFilterContentView.DepartureLineFilterViewModel.ServingLines[i].LineNumber);
                        }
                    }
                }

                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.DepartureFilterWhiteListLines, _departureLineNumberWhiteList);
            }
            else
            {
                // The whitelist is first saved empty; the checks below then decide whether that
                // empty entry stays or the key is removed.
                _departureLineNumberWhiteList.Clear();
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.DepartureFilterWhiteListLines, _departureLineNumberWhiteList);

                // When nothing is selected and a select-all flag is stored, true removes the key
                // and false keeps an empty whitelist. Every other case, including all lines
                // selected, removes the key.
                if (check == 0 && GlobalDataManager.Instance.HasGlobalValue(Keys.Departures_LineFilterSelectAll))
                {
                    if ((bool)GlobalDataManager.Instance.GetGlobalValue(Keys.Departures_LineFilterSelectAll))
                    {
                        GlobalDataManager.Instance.RemoveGlobalValue(Keys.DepartureFilterWhiteListLines);
                    }
                    else
                    {
                        GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.DepartureFilterWhiteListLines, _departureLineNumberWhiteList);
                    }
                }
                else
                {
                    GlobalDataManager.Instance.RemoveGlobalValue(Keys.DepartureFilterWhiteListLines);
                }
            }
        }

        // -------------------------------------------------------------------------------------------------------
        public void AddPlatformFilter()
        {
            // Applies the same cases as AddLineFilter to platforms and the platform keys; for
            // example, 4 platforms with 1 selected store a one-entry whitelist.
            var check = DeparturePlatformFilterContentView.DeparturePlatformFilterViewModel.Platforms.Count(a => a.IsSelected.Equals(true));
            _departurePlatformWhiteList = new Dictionary<string, string>();

            if (DeparturePlatformFilterContentView.DeparturePlatformFilterViewModel.Platforms.Count != check && check > 0)
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.Departures_PlatformFilterSelectAll, false);

                for (int i = 0; i < DeparturePlatformFilterContentView.DeparturePlatformFilterViewModel.Platforms.Count; i++)
                {
                    if (DeparturePlatformFilterContentView.DeparturePlatformFilterViewModel.Platforms[i].IsSelected.Equals(true))
                    {
                        // Entries are keyed by OdvIdWithPlatformname, so a repeated key is skipped
                        // and the first PlatformName is kept.
                        if (!_departurePlatformWhiteList.Any(a => a.Key.Equals(DeparturePlatformFilterContentView.DeparturePlatformFilterViewModel.Platforms[i].OdvIdWithPlatformname)))
                        {
                            _departurePlatformWhiteList.Add(DeparturePlatformFilterContentView.DeparturePlatformFilterViewModel.Platforms[i].OdvIdWithPlatformname,
                                DeparturePlatformFilterContentView.DeparturePlatformFilterViewModel.Platforms[i].PlatformName);
                        }
                    }
                }

                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.DepartureFilterWhiteListPlatforms, _departurePlatformWhiteList);
            }
            else
            {
                _departurePlatformWhiteList.Clear();
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.DepartureFilterWhiteListPlatforms, _departurePlatformWhiteList);

                // When nothing is selected, a stored select-all flag of true removes the whitelist
                // and false keeps it saved empty; otherwise the key is removed.
                if (check == 0 && GlobalDataManager.Instance.HasGlobalValue(Keys.Departures_PlatformFilterSelectAll))
                {
                    if ((bool)GlobalDataManager.Instance.GetGlobalValue(Keys.Departures_PlatformFilterSelectAll))
                    {
                        GlobalDataManager.Instance.RemoveGlobalValue(Keys.DepartureFilterWhiteListPlatforms);
                    }
                    else
                    {
                        GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.DepartureFilterWhiteListPlatforms, _departurePlatformWhiteList);
                    }
                }
                else
                {
                    GlobalDataManager.Instance.RemoveGlobalValue(Keys.DepartureFilterWhiteListPlatforms);
                }
            }
        }

        // -------------------------------------------------------------------------------------------------------
        public void Reset()
        {
            // The overlay is shown here but not hidden by this method; cancelling it runs Abort.
            ShowPleaseWait(obj =>
            {
                Abort();
            });

            // Each select-all flag is cleared only together with its whitelist, so a flag stored
            // without a whitelist remains after Reset.
            if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListLines))
            {
                GlobalDataManager.Instance.RemoveGlobalValue(Keys.DepartureFilterWhiteListLines);
                GlobalDataManager.Instance.RemoveGlobalValue(Keys.Departures_LineFilterSelectAll);
            }

            if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListPlatforms))
            {
                GlobalDataManager.Instance.RemoveGlobalValue(Keys.DepartureFilterWhiteListPlatforms);
                GlobalDataManager.Instance.RemoveGlobalValue(Keys.Departures_PlatformFilterSelectAll);
            }
        }

        // -------------------------------------------------------------------------------------------------------
        public void OnResponseReceived(HttpRequest request)
        {
            // Only the serving lines request started by this controller updates the line view; any
            // other request just hides the overlay.
            if (request == _servingLinesRequest)
            {
                ServingLinesRequest sRequest = (ServingLinesRequest)request;
                // Distinct compares lines with the default equality comparer for Line, and the
                // result is a deferred query rather than a list.
                _servingLines = sRequest.ServingLines.Distinct();

                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    DepartureLineFilterContentView.AddServingLinesRequest(_servingLines);
                });
            }

            HidePleaseWait();
        }

        // -------------------------------------------------------------------------------------------------------
        public void OnNearbyStopsDetermined(List<Odv> stops)
        {
            // Cached so that StartCoordRequest can show these stops again without another lookup.
            _stops = stops;

            MainThreadHelper.InvokeOnMainThread(() =>
            {
                DeparturePlatformFilterContentView.AddPlatformNearbyStop(stops);
            });

            HidePleaseWait();
        }


        // -------------------------------------------------------------------------------------------------------
        public void OnAborted(HttpRequest request) { }
        /// <summary>
        /// This method and the DepartureHelper callbacks below have empty bodies, so those events
        /// have no effect here; from DepartureHelper, only OnNearbyStopsDetermined is used.
        /// </summary>
        public void OnContentUpdate(HttpRequest request, object newParsedObject) { }

        public void OnDepartureError(EvletroHttpStatus evletroHttpStatusCode, int httpStatusCode, ErrorAssistantParameters parameters = default)
        {
        }

        public void OnDepartureRequestFinished(Odv departurePoint, List<Departure> departures)
        {
        }

        public void OnNewDeparture(Departure dep, Odv departurePoint)
        {
        }

        // -------------------------------------------------------------------------------------------------------
        public override void Resume() { }
        public override void Pause() { }
        public override void TearDown() { }

        // -------------------------------------------------------------------------------------------------------
        private void Abort()
        {
            // Every please-wait overlay in this class passes this method as its cancel callback.
            HidePleaseWait();
            if (_timeoutTimerToken != null)
            {
                _timeoutTimerToken.Cancel();
            }
        }
    }
}
