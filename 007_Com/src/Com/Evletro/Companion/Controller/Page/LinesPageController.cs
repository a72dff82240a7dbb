/*
 * Runs the lines page: a text search sends one of two line-search requests depending on Purpose,
 * picking a line sends a geo object request whose answer becomes a stop sequence, and single lines
 * can also fetch live vehicles or line stops. Every HTTP answer or abort comes back through
 * OnResponseReceived or OnAborted, which turn it into an EvletroCommand for ControllerListener.
 * Request fields let answers be matched and in-flight calls aborted, while the saved filter text,
 * line, request type and date filter let an error's retry action repeat the last call.
 * CreateGeoObjectRequest must run before its answer arrives, because that answer copies the tags
 * of _currentLine.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Http;
using System.Collections.ObjectModel;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.ROP;
using Com.Evletro.Common.Efa.Http.ServingLines;
using Com.Evletro.Common.Efa.Http.LineStops;
using Com.Evletro.Companion.ViewModels.Lines;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Efa.Http.GeoObject;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Efa.Http.Veloc;
using System.Linq;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Companion.ViewModels;

namespace Com.Evletro.Companion.Controller.Page
{
    /// <summary>
    /// Controller for the line search page. It sends line searches, stop-sequence (geo object)
    /// requests and live vehicle requests, and passes their results and errors to
    /// ControllerListener as EvletroCommands.
    /// </summary>
    public class LinesPageController : PageController, IHttpListener, ViewModelListener
    {
        /// <summary>
        /// Set by CreateGeoObjectRequest. Its tags are copied onto the stop-sequence lines when the
        /// geo object answer arrives, and the retry action resends it.
        /// </summary>
        private Line _currentLine;
        /// <summary>
        /// The direction whose stops are currently shown. ReverseLineDirection swaps it with the
        /// field below, and each geo object answer resets both.
        /// </summary>
        private Line _currentLineForStopSequence;
        private Line _reverseLineForStopSequence;
        /// <summary>
        /// Only the instance stored here is handled in OnResponseReceived. An answer to an older
        /// search that a newer RequestLines call replaced is dropped, so stale results are not
        /// mixed in.
        /// </summary>
        private ROPRequest _ropRequest;
        private ServingLinesRequest2 _servingLinesRequest;
        /// <summary>
        /// Kept so CancelStopRequest, and the cancel action of either wait view, can abort it.
        /// </summary>
        private LineStopRequest _lineStopRequest;
        private GeoObjectRequest _geoObjectRequest;
        /// <summary>
        /// Saved with the date filter only so the retry action of an error can resend the same geo
        /// object request.
        /// </summary>
        private string _currentLineRequestType;
        private DateTime? _currentDateFilter;

        /// <summary>
        /// Filled by search answers and emptied when a new search starts or the geo object wait
        /// view is cancelled.
        /// </summary>
        public Collection<FavouriteLine> LineSearchResults { get; private set; }

        /// <summary>
        /// "InfoCenter" switches searching to ServingLinesRequest2 and turns off history, and
        /// "Push" also sets MergeDir on the ROP request. Any other value runs a plain ROP search.
        /// </summary>
        public string Purpose { get; set; }

        /// <summary>
        /// Last search text, replayed by the Retry action that ReRequestLines builds.
        /// </summary>
        private string _currentFilterText = "";

        public LinesPageController(PageControllerListener pageControllerListener) : base()
        {
            this.LineSearchResults = new Collection<FavouriteLine>();
            this.ControllerListener = pageControllerListener;
        }

        /// <summary>
        /// Builds new view models on each call from the current results. The controller is passed
        /// as their listener, so their commands come back through OnCommandTriggered.
        /// </summary>
        public ObservableCollection<FavouriteLineViewModel> GetSearchLines()
        {
            ObservableCollection<FavouriteLineViewModel> lines = new ObservableCollection<FavouriteLineViewModel>();   
            foreach(FavouriteLine favLine in this.LineSearchResults)
            {
                FavouriteLineViewModel model = new FavouriteLineViewModel(this, favLine, FavouriteLineViewModel.TEMPLATESEARCH);
                lines.Add(model);
            }
            return lines;
        }

        /// <summary>
        /// Returns an empty collection for the "InfoCenter" purpose, since history is neither
        /// loaded nor updated there.
        /// </summary>
        public ObservableCollection<FavouriteLineViewModel> GetSearchLinesHistory()
        {
            ObservableCollection<FavouriteLineViewModel> models = new ObservableCollection<FavouriteLineViewModel>();

            List<FavouriteLine> historyLines = new List<FavouriteLine>();

            if (this.Purpose != "InfoCenter")
            {
                historyLines = this.LoadHistory();
            }

            if (historyLines != null && historyLines.Count > 0)
            {
                foreach (FavouriteLine favouriteLine in historyLines)
                {
                    FavouriteLineViewModel viewModel = new FavouriteLineViewModel(this, favouriteLine, FavouriteLineViewModel.TEMPLATEHISTORY);
                    models.Add(viewModel);
                }
            }

            return models;
        }

        /// <summary>
        /// Favourites come first, then each last-used line that Contains does not find among the
        /// favourites. Example: favourites [A, B] and last lines [B, C] give [A, B, C].
        /// </summary>
        public List<FavouriteLine> LoadHistory()
        {
            List<FavouriteLine> history = new List<FavouriteLine>();

            List<FavouriteLine> favouriteLines = ProfileManager.Instance.GetFavouriteLines();
            foreach (FavouriteLine favLine in favouriteLines)
            {
                history.Add(favLine);
            }
            foreach (FavouriteLine line in ProfileManager.Instance.GetLastLines())
            {
                if (!favouriteLines.Contains(line))
                {
                    history.Add(line);
                }
            }
            return history;
        }

        /// <summary>
        /// Does nothing for "InfoCenter", matching GetSearchLinesHistory, which shows no history
        /// there.
        /// </summary>
        public void UpdateHistory(FavouriteLine line)
        {
            if (this.Purpose != "InfoCenter")
            {
                ProfileManager.Instance.UpdateLastLine(line);
            }
        }




        public void OnResponseReceived(HttpRequest request)
        {
            if (request == null)
            {
                return;
            }
     
            // Comparing with the stored instance as well as the type drops answers from superseded
            // searches.
            if (request is ROPRequest && request == this._ropRequest)
            {
                // Results are appended, not replaced. RequestLines clears the list before it
                // starts a request.
                List<Line> linesArray = ((ROPRequest)request).LinesArray;
                if (linesArray != null)
                {
                    foreach (Line line in linesArray)
                    {
                        this.LineSearchResults.Add(new FavouriteLine(line));
                    }
                }

                if (this.ControllerListener != null)
                {
                    // Sent with a null source, unlike the other commands this controller sends.
                    EvletroCommand evletroCommand = new EvletroCommand(EvletroCommandAction.UPDATESEARCH);
                    this.ControllerListener.OnCommandTriggered(null, evletroCommand);
                }
            }
            else if (request is ServingLinesRequest2 && request == this._servingLinesRequest)
            {
                List<Line> linesArray = ((ServingLinesRequest2)request).Lines;
                if (linesArray != null)
                {
                    foreach (Line line in linesArray)
                    {
                        this.LineSearchResults.Add(new FavouriteLine(line));
                    }
                }

                if (this.ControllerListener != null)
                {
                    EvletroCommand evletroCommand = new EvletroCommand(EvletroCommandAction.UPDATESEARCH);
                    this.ControllerListener.OnCommandTriggered(null, evletroCommand);
                }
            }
            else if (request is GeoObjectRequest)
            {
                GeoObjectRequest geoRequest = (GeoObjectRequest)request;
                List<Line> lines = geoRequest.Lines;

                // With more than two lines, only those with a stop sequence are kept, if any has
                // one. Example: three lines of which two have sequences become two, which then
                // count as a bidirectional pair. If none has a sequence, all three stay.
                if (lines.Count > 2)
                {
                    if (geoRequest.Lines.FirstOrDefault(x => x.LineStopSequence != null) != null)
                    {
                        lines = geoRequest.Lines.Where(x => x.LineStopSequence != null).ToList();
                    }
                }

                this._currentLineForStopSequence = null;
                this._reverseLineForStopSequence = null;
                // Exactly two lines are taken as the two directions, without checking their stops.
                // Any other count falls back to the first line, and only if it has at least one
                // stop.
                if (lines.Count == 2)
                {
                    // Bidirectional line, use the first and last line
                    this._currentLineForStopSequence = lines[0];
                    this._reverseLineForStopSequence = lines[1];
                }
                else if (lines.Count > 0 && lines[0].LineStopSequence != null && lines[0].LineStopSequence.Stops.Count > 0)
                {
                    // No bidirectional line, use the first line object
                    this._currentLineForStopSequence = lines[0];
                }

                if (this._currentLineForStopSequence != null)
                {
                    // The tags of the line the user picked carry over to the line that is shown.
                    this._currentLineForStopSequence.Tags.AddRange(this._currentLine.Tags);
                }

                if (this._reverseLineForStopSequence != null)
                {
                    this._reverseLineForStopSequence.Tags.AddRange(this._currentLine.Tags);
                    // Only the reverse direction gets the do-not-save tag. After
                    // ReverseLineDirection swaps the two, the shown line is the one carrying it.
                    this._reverseLineForStopSequence.Tags.Add(Line.TAG_DONT_SAVE_IN_PROFILE);
                }


                    // ... and show the line stop sequence
                    this.ShowLineStopSequence();

                    // Remove existing progress view
                    this.HidePleaseWait();
            }
            else if (request is VelocRequest)
            {
                // Without a listener the vehicles are dropped and any wait view stays open.
                if (this.ControllerListener == null)
                {
                    return;
                }
                VelocRequest velocRequest = (VelocRequest)request;

                List<Veloc> vehicles = velocRequest.Vehicles;

                EvletroCommand evletroCommand = new EvletroCommand(EvletroCommandAction.UPDATE);
                evletroCommand.SetParameter(EvletroCommandParameter.VEHICLES, vehicles);
                this.ControllerListener.OnCommandTriggered(this, evletroCommand);

                this.HidePleaseWait();
            }
            else if (request is LineStopRequest)
            {
                // The wait view CreateLineStopRequest showed ends with its answer.
                this.HidePleaseWait();
            }
        }


        /// <summary>
        /// Tags are added to the results of Copy rather than to the stops held by the line object.
        /// Example: five stops put "First" on index 0 and "Last" on index 4, and a single stop gets
        /// both. With no stops the command still goes out with an empty list, but nothing is sent
        /// at all when no current line is set.
        /// </summary>
        private void ShowLineStopSequence()
        {
            List<Odv> stops = new List<Odv>();

            // Take care of line stop sequence
            if (this._currentLineForStopSequence != null && this._currentLineForStopSequence.LineStopSequence != null)
            {
                foreach (Odv item in this._currentLineForStopSequence.LineStopSequence.Stops)
                {
                    stops.Add(item.Copy());
                }
                if (stops.Count > 0)
                {
                    stops[0].AddTag("First");
                    stops[stops.Count - 1].AddTag("Last");
                }
            }

            // Create a command including the stop sequence and the current line
            if (this._currentLineForStopSequence != null)
            {
                EvletroCommand evletroCommand = new EvletroCommand(EvletroCommandAction.SHOW_STOPSEQUENCE);
                evletroCommand.SetParameter(EvletroCommandParameter.STOPSEQUENCE, stops);
                evletroCommand.SetParameter(EvletroCommandParameter.LINE, this._currentLineForStopSequence);

                // Notify listener
                if (this.ControllerListener != null)
                {
                    this.ControllerListener.OnCommandTriggered(this, evletroCommand);
                }
            }
        }


        /// <summary>
        /// An other-direction line that has neither a number nor a name counts as missing, and the
        /// listener is told there is no reverse direction.
        /// </summary>
        public void ReverseLineDirection()
        {
            // Check if reverse line object exist and if it has a value 
            if (this._reverseLineForStopSequence == null || (string.IsNullOrEmpty(this._reverseLineForStopSequence.Number) && string.IsNullOrEmpty(this._reverseLineForStopSequence.Name)))
            {
                EvletroCommand noReverseDirection = new EvletroCommand(EvletroCommandAction.LINE_NO_REVERSE_DIRECTION);
                this.ControllerListener?.OnCommandTriggered(this, noReverseDirection);

                return;
            }

            // Switch lines
            Line old = this._currentLineForStopSequence;
            this._currentLineForStopSequence = this._reverseLineForStopSequence;
            this._reverseLineForStopSequence = old;

            // ... and show new line stop sequence
            this.ShowLineStopSequence();
        }



        /// <summary>
        /// The line and its options are stored first, so the Retry action from OnAborted can repeat
        /// this exact call.
        /// </summary>
        public void CreateGeoObjectRequest(Line line, string lineRequestType = null, DateTime? dateFilter = null)
        {
            EvletroCommand hideErrorAssistant = new EvletroCommand(EvletroCommandAction.HIDE_ERROR_ASSISTANT);
            this.ControllerListener?.OnCommandTriggered(this, hideErrorAssistant);

            this._currentLine = line;
            this._currentLineRequestType = lineRequestType;
            this._currentDateFilter = dateFilter;

            // Show please wait view
            ShowPleaseWait(async (Object obj) =>
            {
                // 1. clear list first
                this.LineSearchResults.Clear();
                // 2. then close opened page
                this.CancelStopRequest();
                // The geo object request is aborted before leaving the page, so its answer cannot
                // arrive after the user has gone back.
                this._geoObjectRequest?.Abort();

                // Cancelling the wait view clears the results, aborts any stop or geo object
                // request and then leaves the page, in that order.
                await NavigationManager.Instance.PopAsync();
            });


            // The second argument is the inverse of the reverse-button setting of AppConfig.
            GeoObjectRequest request = new GeoObjectRequest(line, !AppConfig.Instance.LinesStopSequencePage_ShowReverseButton, this);
            
            if (lineRequestType != null)
            {
                request.LineRequestType = lineRequestType;
            }
            if (dateFilter != null)
            {
                request.DateFilter = dateFilter;
            }

            // Stored before Start, so the cancel action of the wait view can abort it.
            this._geoObjectRequest = request;
            request.Start();
        }

        /// <summary>
        /// The wait view is hidden when the LineStopRequest answer arrives, and cancelling it
        /// aborts the request.
        /// </summary>
        public void CreateLineStopRequest(Line line)
        {
            ShowPleaseWait((Object obj) => { this.CancelStopRequest(); });



            this._lineStopRequest = new LineStopRequest(line.EfaLineID, this); ;
            this._lineStopRequest.Start();
        }

        public void CancelStopRequest()
        {
            this._lineStopRequest?.Abort();
        }

        /// <summary>
        /// The request is not stored and no wait view is shown. Its answer is handled whatever
        /// instance it is and is passed on as an UPDATE command carrying the vehicles.
        /// </summary>
        public void CreateVelocRequest(Line line)
        {
            VelocRequest request = new VelocRequest(line, this);
            request.Start();
        }





        /// <summary>
        /// Hides any earlier error, stores the text for a retry and empties the old results before
        /// the new answer appends to them.
        /// </summary>
        public void RequestLines(string filterText)
        {
            if (this.ControllerListener != null)
            {
                EvletroCommand hideErrorAssistant = new EvletroCommand(EvletroCommandAction.HIDE_ERROR_ASSISTANT);
                this.ControllerListener.OnCommandTriggered(this, hideErrorAssistant);
            }
           

            this._currentFilterText = filterText;
            this.LineSearchResults.Clear();

            // ServingLinesRequest2 gets only the text. The ROP request also carries Purpose, and
            // with "Push" it gets MergeDir.
            if (this.Purpose == "InfoCenter")
            {
                this._servingLinesRequest = new ServingLinesRequest2(filterText, this);
                this._servingLinesRequest.Start();
            }
            else
            {
                this._ropRequest = new ROPRequest(filterText, this)
                {
                    Purpose = this.Purpose
                };

                // Show responses coming from DIREKTVERKEHR applications as well
                if ("Push".Equals(this.Purpose))
                {
                    this._ropRequest.MergeDir = true;
                }

                this._ropRequest.Start();
            }

        }

        /// <summary>
        /// The closure reads the fields when it runs, not when it is built, so a retry repeats
        /// whatever geo object request was made last.
        /// </summary>
        protected Action ReCreateGeoObjectRequest()
        {
            return () =>
            {
                CreateGeoObjectRequest(_currentLine, _currentLineRequestType, _currentDateFilter);
            };
        }

        /// <summary>
        /// Reads _currentFilterText when the retry runs, so it repeats the most recent search.
        /// </summary>
        private Action ReRequestLines()
        {
            return () =>
            {
                RequestLines(_currentFilterText);
            };
        }



        /// <summary>
        /// View-model commands are passed up with this controller as source, in place of the view
        /// model.
        /// </summary>
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            if (this.ControllerListener != null)
            {
                this.ControllerListener.OnCommandTriggered(this, cmd);
            }
        }

        /// <summary>
        /// Builds the error assistant for failed searches and geo object requests. The two branches
        /// differ only in which retry action they attach. Aborts of other request types are not
        /// handled here.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {

            if (request is ROPRequest || request is ServingLinesRequest2)
            {
                // Status codes not listed below still show the assistant, but with empty texts and
                // no actions.
                ErrorAssistantParameters par = new ErrorAssistantParameters
                {
                    Header = "",
                    Description = "",
                    ActionLabels = new List<string>(),
                    Actions = new List<Action>()
                };

                if (request.EvletroHttpStatusCode == EvletroHttpStatusCode.NETWORK_ERROR)
                {
                    par.ActionLabels = new List<string>();
                    par.Actions = new List<Action>();
                    par.ActionLabels.Add(I18n.Get("Retry", null));
                    par.Actions.Add(ReRequestLines());
                    par.Header = I18n.Get("Error_NoConnectionToServer_Header", null);
                    par.Description = I18n.Get("Error_NoConnectionToServer_Description", null);
                }
                else if (request.EvletroHttpStatusCode == EvletroHttpStatusCode.HTTP_4XX || request.EvletroHttpStatusCode == EvletroHttpStatusCode.PARSE_ERROR)
                {
                    par.ActionLabels = new List<string>();
                    par.Actions = new List<Action>();
                    par.Header = I18n.Get("Error_Http4xx_Header", null);
                    par.Description = I18n.Get("Error_Http4xx_Description", null);
                    par.ActionLabels.Add(I18n.Get("Retry", null));
                    par.Actions.Add(ReRequestLines());
                }
                else if (request.EvletroHttpStatusCode == EvletroHttpStatusCode.HTTP_5XX)
                {
                    par.ActionLabels = new List<string>();
                    par.Actions = new List<Action>();
                    par.Header = I18n.Get("Error_Http5xx_Header", null);
                    par.Description = I18n.Get("Error_Http5xx_Description", null);
                    par.ActionLabels.Add(I18n.Get("Retry", null));
                    par.Actions.Add(ReRequestLines());
                }

                if (this.ControllerListener != null)
                {
                    EvletroCommand evletroCommand = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                    evletroCommand.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, par);
                    this.ControllerListener.OnCommandTriggered(this, evletroCommand);
                }
            }
            else if (request is GeoObjectRequest)
            {
                // The same error mapping as for searches, but Retry resends the geo object request
                // with its saved line, request type and date filter.
                ErrorAssistantParameters par = new ErrorAssistantParameters
                {
                    Header = "",
                    Description = "",
                    ActionLabels = new List<string>(),
                    Actions = new List<Action>()
                };

                if (request.EvletroHttpStatusCode == EvletroHttpStatusCode.NETWORK_ERROR)
                {
                    par.ActionLabels = new List<string>();
                    par.Actions = new List<Action>();
                    par.ActionLabels.Add(I18n.Get("Retry", null));
                    par.Actions.Add(ReCreateGeoObjectRequest());
                    par.Header = I18n.Get("Error_NoConnectionToServer_Header", null);
                    par.Description = I18n.Get("Error_NoConnectionToServer_Description", null);
                }
                else if (request.EvletroHttpStatusCode == EvletroHttpStatusCode.HTTP_4XX || request.EvletroHttpStatusCode == EvletroHttpStatusCode.PARSE_ERROR)
                {
                    par.ActionLabels = new List<string>();
                    par.Actions = new List<Action>();
                    par.Header = I18n.Get("Error_Http4xx_Header", null);
                    par.Description = I18n.Get("Error_Http4xx_Description", null);
                    par.ActionLabels.Add(I18n.Get("Retry", null));
                    par.Actions.Add(ReCreateGeoObjectRequest());
                }
                else if (request.EvletroHttpStatusCode == EvletroHttpStatusCode.HTTP_5XX)
                {
                    par.ActionLabels = new List<string>();
                    par.Actions = new List<Action>();
                    par.Header = I18n.Get("Error_Http5xx_Header", null);
                    par.Description = I18n.Get("Error_Http5xx_Description", null);
                    par.ActionLabels.Add(I18n.Get("Retry", null));
                    par.Actions.Add(ReCreateGeoObjectRequest());
                }

                if (this.ControllerListener != null)
                {
                    EvletroCommand evletroCommand = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                    evletroCommand.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, par);
                    this.ControllerListener.OnCommandTriggered(this, evletroCommand);
                }
            }
        }

        /// <summary>
        /// Does nothing, so content updates reported by requests do not change this controller.
        /// </summary>
        public void OnContentUpdate(HttpRequest request, object newObject)
        {

        }

        /// <summary>
        /// Does nothing, so requests in flight keep running and still report back to this
        /// controller.
        /// </summary>
        public override void Pause()
        {

        }

        public override void Resume()
        {

        }

        /// <summary>
        /// Does nothing, so stored requests are not aborted here.
        /// </summary>
        public override void TearDown()
        {

        }

    }
}
