/*
 * Shows a transit line's disruption notes and community reports as generated HTML inside a web
 * view, under a header with the line's icon and name. The constructor stores the data and, when
 * reports exist, gets the user's position: it uses a cached fix if one is recent, otherwise it
 * starts a one-shot location request raced against a 20-second timeout task. Each outcome (fix,
 * error or timeout) rebuilds the HTML, which decides per report whether rating links appear. Link
 * taps are caught in the navigation handler: PDF and web links open outside the app, and rating
 * links send a rating through the controller. The controller's finished event shows a snackbar and
 * renders the page again.
 */
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.Util.Web;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Controller.Page;
using Mdv.CoordTrafo;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Com.Evletro.Common.Page;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Com.Evletro.Common.Efa.Basic.Note;
using static Com.Evletro.Common.Views.EvletroSnackbar;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class DisruptionLineDetailPage : EvletroAnchorPage
    {
        /// <summary>
        /// Sends ratings and shows or hides the please-wait overlay; its
        /// CreateRatingRequestFinished event reports the result code back to this page.
        /// </summary>
        private DisruptionDetailsPageController _disruptionDetailsPageController;

        private List<Note> _noteList = null;
        private Line _concernedLine = null;
        private List<Report> _reports = null;

        /// <summary>
        /// Cancelling this token ends the pending timeout delay, so the timeout task's
        /// unsubscribe-and-fail steps do not run once a fix or an error has arrived.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = null;
        private Task _timeoutTask = null;
        /// <summary>
        /// Milliseconds, passed to TimeSpan.FromMilliseconds for the timeout delay.
        /// </summary>
        private const double _locationManagerTimeout = 20000;
        private EvletroLocationManager _locationManager = null;
        /// <summary>
        /// Set by a location error or by the timeout; it decides whether the report section says
        /// positioning failed or asks the user to wait.
        /// </summary>
        private bool _failedToGetCurrentPosition = false;
        /// <summary>
        /// Null until a position is known; the distance calculation depends on it to decide whether
        /// rating links can be shown.
        /// </summary>
        private Odv _currentPosition = null;
        private const string RATE_REPORT_PREFIX = "www.RateReportPrefix";

        // views
        private Grid _rootLayout;
        private Image _motIcon;
        private Label _motLabel;
        private EvletroWebView _webView;

        /// <summary>
        /// When iconSource is null, the icon is loaded from a resource named after the line's
        /// MotTypeOrCode. A position is only requested when there are reports to rate.
        /// </summary>
        public DisruptionLineDetailPage(List<Note> noteList, Line concernedLine, List<Report> reports, ImageSource iconSource = null)
        {
            _analyticsPageName = "DisruptionLineDetailPage";
            InitializeComponent();

            // On UWP the navigation bar is hidden, so no title is set there.
            if (Device.RuntimePlatform == "UWP")
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            else
            {
                Title = "Title_DisruptionDetailPage".I18n();
            }

            _noteList = noteList;
            _concernedLine = concernedLine;
            _reports = reports;
            _disruptionDetailsPageController = new DisruptionDetailsPageController();
            _disruptionDetailsPageController.CreateRatingRequestFinished += OnCreateRatingRequestFinished;

            if (iconSource is null)
            {
                // Builds the image name "mot_" plus the mode code; for example, code 3 gives
                // "mot_3".
                _motIcon.Source = ImageHelper.GetImageSource("mot_" + _concernedLine.MotTypeOrCode.ToString(), true);
            }
            else
            {
                _motIcon.Source = iconSource;
            }

            // The configured field is shown first, with the other field as a fallback when it is
            // empty. If the setting matches neither value, the label is left empty.
            if (AppConfig.Instance.DisruptionDetailPage_LineDescriptionField.Equals(AppConfig.DisruptionDetailLineDescription.Name))
            {
                _motLabel.Text = !string.IsNullOrEmpty(_concernedLine.Name) ? _concernedLine.Name : _concernedLine.Number;
            }
            else if (AppConfig.Instance.DisruptionDetailPage_LineDescriptionField.Equals(AppConfig.DisruptionDetailLineDescription.Number))
            {
                _motLabel.Text = !string.IsNullOrEmpty(_concernedLine.Number) ? _concernedLine.Number : _concernedLine.Name;
            }
            // Codes of -99 and below get no icon; the label takes over the icon's margin so it
            // keeps the same inset.
            if (_concernedLine.MotTypeOrCode <= -99)
            {
                _motIcon.IsVisible = false;
                _motLabel.Margin = EvletroThickness.Thickness(10, 10, 5, 10);
            }

            if (reports is not null && reports.Count > 0)
            {
                if (EvletroLocationManager.LastDeterminedPosition is not null)
                {
                    long lastReceivedTimestamp = EvletroLocationManager.LastDeterminedPosition.TimeStamp;
                    // A cached fix younger than 60000 (in the units of DateTimeHelper.Now and
                    // TimeStamp) is reused without starting the location manager.
                    if (DateTimeHelper.Now() - lastReceivedTimestamp < 60000)
                    {
                        _currentPosition = new Odv(EvletroLocationManager.LastDeterminedPosition.Longitude, EvletroLocationManager.LastDeterminedPosition.Latitude);
                        return;
                    }
                    TryToGetPositionWithinTimespan();
                }
                else
                {
                    TryToGetPositionWithinTimespan();
                }
            }
        }

        /// <summary>
        /// Starts the timeout task and subscribes the handlers before requesting a location, so a
        /// fix that arrives at once still has a timeout to cancel.
        /// </summary>
        private void TryToGetPositionWithinTimespan()
        {
            if (_locationManager is null)
            {
                _locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
            }
            _cancellationTokenSource = new CancellationTokenSource();

            _timeoutTask = Task.Run(async () =>
            {
                // If the token is cancelled, Task.Delay throws and the remaining lines are
                // skipped. They run only when neither a fix nor an error came within the timeout.
                await Task.Delay(TimeSpan.FromMilliseconds(_locationManagerTimeout), _cancellationTokenSource.Token);

                _locationManager.OnPositionAquired -= OnPositionAquired;
                _locationManager.OnPositionError -= OnPositionError;
                _failedToGetCurrentPosition = true;
                // Rebuilding the page touches the web view, so it is sent to the main thread from
                // this background task.
                MainThreadHelper.InvokeOnMainThread(() => RefreshBrowserContent());
            });

            _locationManager.OnPositionAquired += OnPositionAquired;
            _locationManager.OnPositionError += OnPositionError;

            // The handlers are attached even when the manager is already running, so a request
            // already in progress can still deliver the fix.
            if (!_locationManager.IsRunning)
            {
                _locationManager.GetLocationOnce(EvletroDesiredAccuracy.FINE, TimeSpan.FromSeconds(11));
            }
        }

        /// <summary>
        /// Two rows: an auto-height header with the icon and line label, then the web view filling
        /// the rest of the page.
        /// </summary>
        protected override View CreatePageLayout()
        {
            _rootLayout = new Grid
            {
                BackgroundColor = Color.White,
            };
            _rootLayout.SetAutomationProperties("DisruptionDetail.Page");
            _rootLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _rootLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

            var motLabelGrid = new Grid();
            motLabelGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            motLabelGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            _motIcon = new Image
            {
                HeightRequest = 24,
                WidthRequest = 24,
                Margin = EvletroThickness.Thickness(10, 10, 5, 10),
                HorizontalOptions = LayoutOptions.Center
            };
            _motIcon.SetAutomationProperties("DisruptionLineDetailPage.Image.MotIcon");

            _motLabel = new Label
            {
                Style = Application.Current.Resources["LabelTitleStyle"] as Style,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
            };
            _motLabel.SetAutomationProperties("DisruptionLineDetailPage.Label.MotLabel");

            motLabelGrid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            motLabelGrid.SetAutomationProperties("DisruptionLineDetailPage.Grid.MotWrapper", _motLabel.Text);
            motLabelGrid.Children.Add(_motIcon, 0, 0);
            motLabelGrid.Children.Add(_motLabel, 1, 0);

            _webView = new EvletroWebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            _webView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _webView.SetAutomationProperties("DisruptionLineDetailPage.WebView.Browser");

            _webView.Navigating += OnNavigation;
            _webView.Navigated += OnNavigated;

            _rootLayout.Children.Add(motLabelGrid, 0, 0);
            _rootLayout.Children.Add(_webView, 0, 1);

            return _rootLayout;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Renders the page each time it appears, using the position state known at that
            // moment.
            RefreshBrowserContent();
        }

        /// <summary>
        /// Rebuilds the whole HTML document from the notes, the reports and the current position
        /// state, then replaces the web view source. Every location, timeout and rating event calls
        /// this method again, so it must not depend on earlier output.
        /// </summary>
        private void RefreshBrowserContent()
        {
            HtmlWebViewSource source = new HtmlWebViewSource();
            // The base URL points at the installed WebViewSource/Images folder, so the bare image
            // names used below (arrow images and star PNGs) resolve against the bundled files.
            source.BaseUrl = DependencyService.Get<IEvletroLocalWebViewSource>(DependencyFetchTarget.NewInstance).Get(RootFolderType.INSTALL_FOLDER, null, new string[] { "WebViewSource", "Images" });

            string backgroundSize = " background-size: 13px 23px";
            string fontFamily = "Helvetica";

            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                fontFamily = "sans-serif";
            }

            string h5Style = " color: #000000; padding-bottom:10px; margin-top:0px;margin-bottom:0px;font-weight: bold;";
            string headerStyle = " position:relative; border-bottom: 1px solid  " + GetHtmlHex((Color)Application.Current.Resources["SecondaryColor"]) + "; font-weight: bold;padding: 0px 10px 0px 10px";
            string listStyle = " border-bottom: 1px solid  " + GetHtmlHex((Color)Application.Current.Resources["SecondaryColor"]) + ";width:100%;display: block";
            // Each link row gets an arrow image on its right; right-to-left layouts use the
            // left-pointing arrow.
            string divStyle = " background:url('" + (AppConfig.Instance.Layout_RTL ? "arrow_left" : "arrow_right") + "') no-repeat right 12px center;width:100%; padding: 10px 0px 10px 10px;" + backgroundSize;

            var stringBuilder = new StringBuilder(@"<html>");

            if (Device.RuntimePlatform == "iOS")
            {
                // Fixes the scale on iOS so the page is not zoomed or zoomable.
                stringBuilder.Append(@"<header><meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0'></header>");
            }

            stringBuilder.Append("<body style=\"margin:0px 10px 10px 10px; font-family: " + fontFamily + " !important ;\">");

            //Notes
            if (_noteList is not null && _noteList.Count > 0)
            {
                // Counter that keeps the separator off the first note, so <hr> appears only
                // between notes.
                int i = 1;
                foreach (Note n in _noteList)
                {
                    if (i > 1)
                    {
                        stringBuilder.Append("<hr>");
                    }

                    // Three cases: header and text the same and non-empty gives one paragraph;
                    // text empty with a header gives the header alone; anything else gives a bold
                    // header followed by the text.
                    if (n.Header.Equals(n.Text) && !string.IsNullOrEmpty(n.Text))
                    {
                        stringBuilder.Append("<p style=\"margin-bottom:10px;\">" + n.Text + "<p>");
                    }
                    else if (string.IsNullOrEmpty(n.Text) && !string.IsNullOrEmpty(n.Header))
                    {
                        stringBuilder.Append("<p style=\"margin-bottom:10px;\">" + n.Header + "<p>");
                    }
                    else
                    {
                        stringBuilder.Append(" <h4 style=\"" + h5Style + "\">" + n.Header + "</h4> <span style=\"display: block;\" > " + n.Text + "</span>");
                    }

                    if (n.Links.Count > 0)
                    {
                        // With a non-empty translation for the "more information" heading, the
                        // list gets a heading row. Otherwise it gets an empty header row and extra
                        // top padding instead.
                        if (!string.IsNullOrEmpty("Disruption_More_Information".I18n()))
                        {
                            stringBuilder.Append("<ul style=\"list-style: none outside none; margin:0; padding: 0px 0px 15px 0px;width:100%\">");
                            stringBuilder.Append("<li style=\"" + headerStyle + "\">" + "Disruption_More_Information".I18n() + ":</li>");
                        }
                        else
                        {
                            stringBuilder.Append("<ul style=\"list-style: none outside none; margin:0; padding: 15px 0px 15px 0px;width:100%\">");
                            stringBuilder.Append("<li style=\"" + headerStyle + "\"></li>");
                        }

                        foreach (Link l in n.Links)
                        {
                            stringBuilder.Append("<li style=\"" + listStyle + "\">");
                            stringBuilder.Append("<div style=\"" + divStyle + "\">");

                            // PDF links get the "$pdfFile" marker in front, so OnNavigation can
                            // split it off and open the real URL outside the app.
                            if (l.Url.Contains(".pdf"))
                            {
                                stringBuilder.Append("<a href =\"$pdfFile" + WebUtility.HtmlEncode(l.Url) + "\">");
                            }
                            else
                            {
                                stringBuilder.Append("<a href =\"" + WebUtility.HtmlEncode(l.Url) + "\">");
                            }

                            stringBuilder.Append("<div style=\"width:92% \"> " + WebUtility.HtmlEncode(l.Label) + "</div>");
                            stringBuilder.Append("</a>");
                            stringBuilder.Append("</div>");
                            stringBuilder.Append("</li>");
                        }

                        stringBuilder.Append("</ul>");
                    }

                    i++;
                }
            }
            //Reports
            if (_reports is not null && _reports.Count > 0)
            {
                int i = 1;
                foreach (Report r in _reports)
                {
                    // Only the first stop and the first line of each report appear in its
                    // description.
                    stringBuilder.Append("</br><h4 style=\"" + h5Style + "\">" + "MobileCommunity_ReportsAvailable".I18n() + "</h4> <div  style=\"padding:2px 14px 4px 14px;\" > " + ReportViewDescription(r.Stops[0].FullName, r.ViewDescription, r.Liability, r.Lines[0].DestinationText) + "</div>");
                    if (r.Creator)
                    {
                        stringBuilder.Append("<span  style=\"padding:10px; font-size:14px\" >" + "MobileCommunity_ReportIsCreatedByYou".I18n() + "</span> <br/>");
                    }
                    else
                    {
                        Odv reportPos = new Odv(r.Stops[0].CoordX, r.Stops[0].CoordY);
                        // A distance of -1 means no position is known yet. For example, a report
                        // 320 away gets rating links, while one 500 or more away gets neither
                        // links nor a message.
                        int distance = MobileCommunityHelper.CalculateDistanceToReportLocation(_currentPosition, reportPos);
                        if (distance < 500 && distance > -1)
                        {
                            stringBuilder.Append("<span  style=\"padding:10px; font-size:14px\" >" + "MobileCommunity_RateThisReport".I18n() + "</span>" +
                            "<a href=\"www." + "RateReportPrefix" + r.Id + "?correct\"" +
                            "    style=\"text-decoration: none;color: " + GetHtmlHex((Color)Application.Current.Resources["AccentColor"]) + "\">" +
                            "MobileCommunity_Correct".I18n() + "</a>" +
                            "  |  " +
                            "<a href=\"www." + "RateReportPrefix" + r.Id + "?incorrect\"" +
                            "  style=\"text-decoration: none;color: " + GetHtmlHex((Color)Application.Current.Resources["AccentColor"]) + "\">" +
                            "MobileCommunity_Incorrect".I18n() + "</a>" + " <br/>");
                        }
                        else if (distance == -1)
                        {
                            // The failed flag chooses between a failure message and a waiting
                            // message. The waiting text is replaced once a fix arrives and the
                            // page is rebuilt.
                            if (_failedToGetCurrentPosition)
                            {
                                stringBuilder.Append("<span  style=\"padding:10px; font-size:14px\" >" + "Failed to get position".I18n() + "</span>");
                            }
                            else
                            {
                                stringBuilder.Append("<span  style=\"padding:10px; font-size:14px\" >" + "PleaseWait_CurrentPosition".I18n() + "</span>");
                            }
                        }
                    }
                    // Do not display on Last element
                    if (i < _reports.Count)
                    {
                        stringBuilder.Append("<div style=\"padding: 4px 10px 4px 10px\" ><hr></div>");
                    }
                    i++;
                }
            }

            stringBuilder.Append(@"</body></html>");
            source.Html = stringBuilder.ToString();
            _webView.Source = source;
        }

        private void LocationManager_OnPositionAquired(object sender, EvletroPosition pos)
        {
            _currentPosition = new Odv(pos.Longitude, pos.Latitude);
            _currentPosition.MapName = "WGS84[DD.ddddd]"; // Location Module returns via GPS always WGS84
            _currentPosition.Type = "current_position";
            RefreshBrowserContent();
        }

        private int CalculateDistanceToReportLocation(double currentStopLongitude, double currentStopLatitude)
        {
            int distanceToLocation = -1;
            if (_currentPosition is not null)
            {
                var position = new Odv(currentStopLongitude, currentStopLatitude);
                if (!position.MapName.Equals("WGS84[DD.ddddd]"))
                {
                    double[] output;
                    double[] pos = { position.CoordX, position.CoordY };
                    CoordTrafo.Instance.Transform(position.MapName, pos, out output);
                    position.CoordX = output[0];
                    position.CoordY = output[1];
                }
                distanceToLocation = (int)(1000 * GeoHelper.DistanceBetween(_currentPosition.CoordX, _currentPosition.CoordY, position.CoordX, position.CoordY));
            }
            return distanceToLocation;
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // A rating link is cancelled in OnNavigation; if the web view still reports that
            // navigation as cancelled or failed, the page is rebuilt to restore its content. This
            // only happens when a community base URL is configured.
            if (e.Result.Equals(WebNavigationResult.Cancel) || e.Result.Equals(WebNavigationResult.Failure))
            {
                if (AppConfig.Instance.MobileCommunity_BaseUrl is not null && e.Url.Contains(RATE_REPORT_PREFIX))
                {
                    RefreshBrowserContent();
                }
            }
        }

        /// <summary>
        /// Handles every navigation the web view starts, including link taps. The view is hidden
        /// while the URL is handled and shown again at the end.
        /// </summary>
        private void OnNavigation(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url is null)
            {
                return;
            }
            var url = e.Url;

            _webView.IsVisible = false;
            if (url.Contains("$pdfFile"))
            {
                // The "$" is escaped because it is a regex anchor. Exactly two parts are required,
                // and the second is the real PDF URL.
                string[] urlParts = Regex.Split(e.Url, "\\$pdfFile");
                if (urlParts.Length == 2)
                {
                    Uri uri = new Uri(urlParts[1]);
                    try
                    {
                        Device.OpenUri(uri);
                    }
                    catch (Exception _)
                    {
                        EvletroLogger.e("Device can not open the uri");
                    }
                    // Cancelling keeps the web view showing the generated page instead of loading
                    // the external document.
                    e.Cancel = true;
                }
            }

            // Any web link is opened by the system outside the app, and the in-view navigation is
            // cancelled.
            if (e.Url.StartsWith("http") || e.Url.StartsWith("https"))
            {
                Uri uri = new Uri(e.Url);
                try
                {
                    Device.OpenUri(uri);
                }
                catch (Exception _)
                {
                    EvletroLogger.e("Device can not open the uri");
                }
                e.Cancel = true;
            }

            if (url.Contains(RATE_REPORT_PREFIX))
            {
                // "incorrect" must be checked first, because it also ends with "correct".
                if (url.EndsWith("incorrect"))
                {
                    _disruptionDetailsPageController.ShowPleaseWait((object obj) =>
                    {
                        _disruptionDetailsPageController.AbortRatingRequest();
                    });
                    int startOfPframe = url.IndexOf(RATE_REPORT_PREFIX);

                    string label = url.Substring(startOfPframe + RATE_REPORT_PREFIX.Length, url.Length - startOfPframe - RATE_REPORT_PREFIX.Length - "incorrect".Length - 1);

                    // Rating 0 means incorrect and rating 1 means correct; the extracted id is
                    // passed as the last argument.
                    _disruptionDetailsPageController.SendRating(0, "", label);
                }
                else if (url.EndsWith("correct"))
                {
                    _disruptionDetailsPageController.ShowPleaseWait((object obj) =>
                    {
                        _disruptionDetailsPageController.AbortRatingRequest();
                    });
                    int startOfPframe = url.IndexOf(RATE_REPORT_PREFIX);

                    // Same extraction as above, except that the "correct" suffix is 7 characters
                    // long.
                    string label = url.Substring(startOfPframe + RATE_REPORT_PREFIX.Length, url.Length - startOfPframe - RATE_REPORT_PREFIX.Length - "correct".Length - 1);

                    _disruptionDetailsPageController.SendRating(1, "", label);
                }
                e.Cancel = true;
            }
            _webView.IsVisible = true;
        }

        /// <summary>
        /// Rebuilds the page on the main thread and hides the overlay, then chooses the snackbar
        /// from the result code: 0 shows the sent message, 23 the updated message, and any other
        /// code the failure message.
        /// </summary>
        private void OnCreateRatingRequestFinished(object sender, int e)
        {
            MainThreadHelper.InvokeOnMainThread(
            () =>
            {
                RefreshBrowserContent();
            });

            _disruptionDetailsPageController.HidePleaseWait();
            if (e == 0)
            {
                this.SetSnackbar("MobileCommunity_RatingSent".I18n(), SnackbarDuration.Short);
            }
            else if (e == 23)
            {
                this.SetSnackbar("MobileCommunity_RatingUpdated".I18n(), SnackbarDuration.Short);
            }
            else
            {
                this.SetSnackbar("MobileCommunity_RatingFailed".I18n(), SnackbarDuration.Short);
            }
        }

        /// <summary>
        /// Scales the 0–1 color channels to 0–255, dropping any fraction, and formats them as an
        /// HTML hex string. For example, R=1, G=0.5, B=0 gives "#FF7F00".
        /// </summary>
        private string GetHtmlHex(Color currentColor)
        {
            var color = currentColor;
            var apiAccentColHtmlHex = string.Format("#{0:X2}{1:X2}{2:X2}",
                    (int)(color.R * 255),
                    (int)(color.G * 255),
                    (int)(color.B * 255));
            return apiAccentColHtmlHex;
        }

        /// <summary>
        /// Builds one report's inner HTML: the encoded description, stop and destination, plus an
        /// optional row of five stars.
        /// </summary>
        private string ReportViewDescription(string stop, string description, float liability, string destinationText)
        {
            string imageSizeAttribute = "height=\"21px\" width=\"22px\"";
            String formattedLiability = null;
            string formattedDescription = WebUtility.HtmlEncode(description) + "</br>";
            string formattedStop = "<b>" + "MobileCommunity_NextTo".I18n() + " :  </b>" + WebUtility.HtmlEncode(stop) + "</br>";
            string formattedLine = "<b>" + "Departure_DirectionLabel_Departure".I18n() + " :  </b>" + WebUtility.HtmlEncode(destinationText);

            if (AppConfig.Instance.MobileCommunity_ShowLiabilityInDetails)
            {
                // A star is filled when its position is at most the liability value; a liability
                // of 3.5 gives three filled stars and two empty ones. When the setting is off,
                // formattedLiability stays null, which concatenates as empty text, so the div ends
                // up empty.
                for (float i = 1; i <= 5; i++)
                {
                    if (i <= liability)
                        formattedLiability += "<img src=\"star_filled.png\" " + imageSizeAttribute + " >";
                    else
                        formattedLiability += "<img src=\"star_empty.png\" " + imageSizeAttribute + " >";
                }
            }
            return formattedDescription + formattedStop + formattedLine + "<div style =\"margin-top:6px;margin-bottom:6px \" >" + formattedLiability + "</div>";
        }

        /// <summary>
        /// Stops the timeout so it does not fire later, records the failure, and re-renders so
        /// waiting reports show the failure message.
        /// </summary>
        private void OnPositionError(object sender, LocationManagerArgs e)
        {
            if (!_timeoutTask.IsCompleted)
            {
                _cancellationTokenSource.Cancel();
            }
            _failedToGetCurrentPosition = true;
            RefreshBrowserContent();
        }

        /// <summary>
        /// Stores the fix and stops the timeout. The handlers are detached so later fixes from the
        /// manager do not re-render the page.
        /// </summary>
        private void OnPositionAquired(object sender, EvletroPosition e)
        {
            _currentPosition = new Odv(e.Longitude, e.Latitude);

            if (!_timeoutTask.IsCompleted)
            {
                _cancellationTokenSource.Cancel();
            }
            _locationManager.OnPositionAquired -= OnPositionAquired;
            _locationManager.OnPositionError -= OnPositionError;
            RefreshBrowserContent();
        }

        /// <summary>
        /// Hides the overlay and aborts any pending rating request, so a response is not handled
        /// after the page has been left.
        /// </summary>
        protected override void OnDisappearing()
        {
            _disruptionDetailsPageController?.HidePleaseWait();
            _disruptionDetailsPageController?.AbortRatingRequest();
        }
    }
}
