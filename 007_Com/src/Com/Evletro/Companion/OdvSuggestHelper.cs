/*
 * Runs one stop search at a time: RequestMatches aborts any earlier search, reports the contact
 * addresses that match the text at once, then starts a stop finder request whose parsed points
 * arrive through OnContentUpdate. Points from both sources go through Report, which filters them
 * by type and caps how many reach the listener. Each callback compares the calling request with
 * _request, so answers from a replaced or aborted search are dropped, and each clears _request
 * before it tells the listener.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Contact;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Point;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion
{
    /// <summary>
    /// Suggests points for a text typed into the stop search: the matching addresses of the
    /// phone's contacts first, then the stop finder's answers as they are parsed. Only the latest
    /// search reports to the listener.
    /// </summary>
    public class OdvSuggestHelper : IHttpListener
    {
        public interface IOdvSuggestListener
        {
            void OnOdvSuggestNewMatch(string searchString, Odv odv);

            void OnOdvSuggestFinished();

            void OnOdvSuggestError(string searchString, string errorMessage, EvletroHttpStatus evletroHttpStatusCode, int errorCode);
        }

        /// <summary>
        /// Texts shorter than this get at most MAX_RESULTS_FOR_SMALL_TEXT suggestions when the
        /// caller asks for the restriction.
        /// </summary>
        public const int SMALL_TEXT_LENGTH = 3;
        public const int MAX_RESULTS_FOR_SMALL_TEXT = 10;

        private readonly IOdvSuggestListener _listener;
        private StopFinderRequest _request;
        private string _searchText;
        private bool _stopsOnly;
        private bool _searchPOIs;
        private int _maxResults;

        public OdvSuggestHelper(IOdvSuggestListener listener)
        {
            _listener = listener;
        }

        public IContactManager ContactManager { get; set; }

        /// <summary>
        /// Suggestions reported for the current search.
        /// </summary>
        public int NumberOfMatches { get; private set; }

        public void RequestMatches(string searchText, bool stopsOnly, bool restrictMaxNumberOfResultsForSmallText, bool searchPOIs, string typeFilter)
        {
            Abort();
            NumberOfMatches = 0;
            _searchText = searchText;
            _stopsOnly = stopsOnly;
            _searchPOIs = searchPOIs;
            // With the restriction on, a text that trims to two characters, such as " ab ", gets
            // at most 10 suggestions, while "abc" gets no cap.
            _maxResults = restrictMaxNumberOfResultsForSmallText && searchText.Trim().Length < SMALL_TEXT_LENGTH ? MAX_RESULTS_FOR_SMALL_TEXT : int.MaxValue;

            // Contacts are skipped for stop-only searches, and a null list from the manager counts
            // as no matches.
            if (ContactManager != null && !stopsOnly)
            {
                foreach (Odv contactAddress in ContactManager.GetMatchingContactAddresses(searchText) ?? new List<Odv>())
                {
                    Report(contactAddress);
                }
            }

            _request = new StopFinderRequest(searchText, this);
            _request.Start();
        }

        /// <summary>
        /// The field is cleared before the abort, so an OnAborted call that the abort triggers no
        /// longer matches _request and reports nothing.
        /// </summary>
        public void Abort()
        {
            StopFinderRequest request = _request;
            _request = null;
            request?.Abort();
        }

        public string GetErrorMessage(EvletroHttpStatus status)
        {
            switch (status)
            {
                case EvletroHttpStatus.NoNetworkAvailable:
                    return I18n.Get("Error_NoConnectionToServer_Description");
                case EvletroHttpStatus.Timeout:
                    return I18n.Get("Error_Timeout_Description");
                case EvletroHttpStatus.Http4xx:
                    return I18n.Get("Error_Http4xx_Description");
                case EvletroHttpStatus.Http5xx:
                    return I18n.Get("Error_Http5xx_Description");
                // Any other status, such as a parsing error, is shown as no points found.
                default:
                    return I18n.Get("Error_NoOdvsFound");
            }
        }

        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
            if (request == _request && newParsedObject is Odv odv)
            {
                Report(odv);
            }
        }

        public void OnResponseReceived(HttpRequest request)
        {
            if (request != _request)
            {
                return;
            }
            // Clearing the field before the listener runs lets the listener start a new search
            // from this callback without the new request being wiped afterwards.
            _request = null;
            _listener.OnOdvSuggestFinished();
        }

        public void OnAborted(HttpRequest request)
        {
            // A search that was replaced or given up by Abort reports nothing.
            if (request != _request)
            {
                return;
            }
            _request = null;
            _listener.OnOdvSuggestError(_searchText, GetErrorMessage(request.EvletroHttpStatusCode), request.EvletroHttpStatusCode, request.HttpStatusCode);
        }

        private void Report(Odv odv)
        {
            // A search that is not stop-only keeps every point; a stop-only search keeps stops,
            // and also POIs when _searchPOIs is set.
            bool wanted = !_stopsOnly || odv.IsStop() || (_searchPOIs && odv.IsPoi());
            // Points past the cap are dropped silently and are not counted.
            if (wanted && NumberOfMatches < _maxResults)
            {
                NumberOfMatches++;
                _listener.OnOdvSuggestNewMatch(_searchText, odv);
            }
        }
    }
}
