/*
 * Lets the user file a disruption report for a stop and a line. The page fills _stops and
 * _stopToLines in one of two ways. If the constructor gets both a position and a line, they are
 * used directly. Otherwise one location fix is requested, departures near it are fetched, and
 * their stops and lines are collected. InitContent then builds the pickers from these collections.
 * The report button maps the three picker indices back to a line, a stop and a content string and
 * starts a CreateReportRequest, with the page acting as its own HTTP listener for departure and
 * report responses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Com.Evletro.Common.Comparers;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Departure;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Http;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Controller.Page;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using LocationManager = Com.Evletro.Common.Util.Location.EvletroLocationManager;
using RuntimePlatform = Xamarin.Forms.Device;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class MCCreateReportPage : EvletroAnchorPage, IHttpListener
    {
        /// <summary>
        /// Stop built from the accepted location fix; OnResponseReceived rebuilds the UI only when
        /// this has valid coordinates, and it stays null on the prefilled path.
        /// </summary>
        private Odv _currentOdv;
        private Grid _contentGrid;
        private Picker _delayPicker;
        /// <summary>
        /// Raw disruption type keys, in the same order as the items of _delayPicker. The picker
        /// shows the translated "MobileCommunity_" + key text, while the selected index picks the
        /// raw key that is sent as report content.
        /// </summary>
        private List<string> _disruptionTypes = new List<string>();
        private Dictionary<string, string> _delay = new Dictionary<string, string>();
        private DepartureRequest _departureRequest;
        private Picker _linesPicker;
        private Picker _locationPicker;
        private MCCreateReportPageController _mCCreateReportPageController;
        /// <summary>
        /// Stops with distinct Name values; used only to find the Odv whose Name matches the
        /// selected location text when a report is sent.
        /// </summary>
        private List<Odv> _stops = new List<Odv>();
        /// <summary>
        /// Lines per stop, keyed by stop Name. The key enumeration order defines the location
        /// picker items, and OnCreateReportClicked uses the same order through ElementAt, so the
        /// dictionary must not change between building the pickers and reading a selection.
        /// </summary>
        private Dictionary<string, SortedSet<Line>> _stopToLines = new Dictionary<string, SortedSet<Line>>();
        private LocationManager _locationManager;

        /// <summary>
        /// Both arguments must be non-null for the prefilled path; if either one is missing, the
        /// page falls back to locating the device and querying departures.
        /// </summary>
        public MCCreateReportPage(Odv currentPosition = null, Line currentLine = null)
        {
            InitializeComponent();

            // On UWP the navigation bar is hidden and CreatePageLayout draws its own header with
            // the same title text.
            if (Device.RuntimePlatform == RuntimePlatform.UWP)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            else
            {
                Title = I18n.Get("Title_MCCreateReportPage");
            }

            _mCCreateReportPageController = new MCCreateReportPageController();

            // Prefilled path: one stop with one line, so InitContent can run at once without any
            // location or HTTP request.
            if (currentPosition != null && currentLine != null)
            {
                _stops.Add(currentPosition);
                SortedSet<Line> lines = new SortedSet<Line>(new NaturalOrderComparerForLines());
                lines.Add(currentLine);
                _stopToLines.AddOrReplace(currentPosition.Name, lines);
                InitContent();
            }
            else
            {
                // The callback given to the wait indicator unsubscribes from the location manager
                // and closes the page; the manager it uses is created in
                // RequestOdvFromCurrentPosition on the next line.
                _mCCreateReportPageController.ShowPleaseWait((obj) =>
                {
                    DeregisterFromLocationManager();
                    Navigation.PopAsync(Device.RuntimePlatform == RuntimePlatform.iOS);
                });
                RequestOdvFromCurrentPosition();
            }
        }

        /// <summary>
        /// Builds only the static shell. _contentGrid is assigned here and filled later by
        /// InitContent, which relies on it already existing.
        /// </summary>
        protected override View CreatePageLayout()
        {
            StackLayout pageLayout = new StackLayout()
            {
                Spacing = 0
            };

            if (Device.RuntimePlatform == RuntimePlatform.UWP)
            {
                // The UWP-only header replaces the title that other platforms show in the
                // navigation bar.
                Grid header = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                    HeightRequest = 48
                };

                Label title = new Label
                {
                    Margin = EvletroThickness.Thickness(20, 12, 0, 10),
                    Style = Application.Current.Resources["LabelTitleStyle"] as Style,
                    BackgroundColor = (Color)Application.Current.Resources["ToolbarElementColor"],
                    Text = I18n.Get("Title_MCCreateReportPage")
                };
                title.SetAutomationProperties("MCCreateReportPage.Label.Title");

                header.Children.Add(title);

                pageLayout.Children.Add(header);
            }

            _contentGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            pageLayout.Children.Add(_contentGrid);

            return pageLayout;
        }

        /// <summary>
        /// Rebuilds the form from the current _stops and _stopToLines, and can run again after each
        /// departure response. The location picker must be created before the line picker, because
        /// GetLinePickerView reads _locationPicker.SelectedIndex to choose which lines to list.
        /// </summary>
        private void InitContent()
        {
            _contentGrid.Children.Clear();
            _contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            StackLayout content = new StackLayout()
            {
                Padding = new Thickness(0, 0),
                Margin = EvletroThickness.Thickness(0, 25, 0, 0),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start
            };

            Label labelLocation = new Label()
            {
                Text = I18n.Get("MobileCommunity_NextTo"),
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                Margin = EvletroThickness.Thickness(10, 0, 10, 0)
            };
            labelLocation.SetAutomationProperties("MCCreateReportPage.Label.Location");

            Label labelLines = new Label()
            {
                Text = I18n.Get("MobileCommunity_Line"),
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                Margin = EvletroThickness.Thickness(10, 25, 10, 0)
            };
            labelLines.SetAutomationProperties("MCCreateReportPage.Label.Line");

            Label labelDelay = new Label()
            {
                Text = I18n.Get("MobileCommunity_MessageType"),
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                Margin = EvletroThickness.Thickness(10, 25, 10, 0)
            };
            labelDelay.SetAutomationProperties("MCCreateReportPage.Label.Delay");

            View delayPicker = GetDelayPickerView();
            View locationPicker = GetLocationPickerView();
            View linesPicker = GetLinePickerView();
            View btnSendReport = GetReportButtonView();

            // Caption labels are added only on iOS and Android; other platforms show just the
            // pickers and the buttons.
            if (Device.RuntimePlatform == RuntimePlatform.iOS ||
                Device.RuntimePlatform == RuntimePlatform.Android)
            {
                content.Children.Add(labelLocation);
            }

            content.Children.Add(locationPicker);

            if (Device.RuntimePlatform == RuntimePlatform.iOS ||
                Device.RuntimePlatform == RuntimePlatform.Android)
            {
                content.Children.Add(labelLines);
            }

            content.Children.Add(linesPicker);

            if (Device.RuntimePlatform == RuntimePlatform.iOS ||
                Device.RuntimePlatform == RuntimePlatform.Android)
            {
                content.Children.Add(labelDelay);
            }

            content.Children.Add(delayPicker);
            content.Children.Add(btnSendReport);

            _contentGrid.Children.Add(content, 0, 0);
        }

        private Picker GetDelayPickerView()
        {
            _delayPicker = new Picker()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Title = I18n.Get("MobileCommunity_SelectReportType")
            };
            _delayPicker.SetAutomationProperties("MCCreateReportPage.Picker.Delay");

            if (Device.RuntimePlatform == RuntimePlatform.UWP)
            {
                _delayPicker.Margin = EvletroThickness.Thickness(15, 20, 10, 0);
            }
            else
            {
                _delayPicker.Margin = EvletroThickness.Thickness(15, 0, 10, 0);
            }

            // Fills _disruptionTypes so that the picker items below follow its order, keeping the
            // indices aligned.
            InitDisruptionTypes();
            if (_disruptionTypes.Count > 0)
            {
                foreach (string delayType in _disruptionTypes)
                {
                    _delayPicker.Items.Add(I18n.Get("MobileCommunity_" + delayType));
                }
            }

            // Preselects the first report type.
            _delayPicker.SelectedIndex = 0;

            return _delayPicker;
        }

        private Picker GetLinePickerView()
        {
            int selectedIndex = 0;
            _linesPicker = new Picker()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Title = I18n.Get("MobileCommunity_AffectedLine")
            };
            _linesPicker.SetAutomationProperties("MCCreateReportPage.Picker.Lines");

            if (Device.RuntimePlatform == RuntimePlatform.UWP)
            {
                _linesPicker.Margin = EvletroThickness.Thickness(15, 20, 10, 0);
            }
            else
            {
                _linesPicker.Margin = EvletroThickness.Thickness(15, 0, 10, 0);
            }

            // Finds the entry whose key equals the selected location text and lists its lines as
            // "Number DestinationText". For example, a line numbered U1 towards Nordpark appears
            // as "U1 Nordpark". The list order is the SortedSet order, which OnCreateReportClicked
            // depends on.
            foreach (KeyValuePair<string, SortedSet<Line>> keyValuePair in _stopToLines)
            {
                if (_locationPicker.Items[_locationPicker.SelectedIndex] == keyValuePair.Key)
                {
                    foreach (Line line in keyValuePair.Value)
                    {
                        _linesPicker.Items.Add(line.Number + " " + line.DestinationText);
                    }
                    break;
                }
            }

            _linesPicker.SelectedIndex = selectedIndex;

            return _linesPicker;
        }

        /// <summary>
        /// Items are the _stopToLines keys in enumeration order.
        /// </summary>
        private Picker GetLocationPickerView()
        {
            int selectedIndex = 0;
            _locationPicker = new Picker()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = EvletroThickness.Thickness(15, 0, 10, 0),
                Title = I18n.Get("MobileCommunity_Location")
            };
            _locationPicker.SetAutomationProperties("MCCreateReportPage.Picker.Location");

            // The handler is attached before SelectedIndex is set below, so setting the index
            // raises it. On the first build _linesPicker is still null, and the handler skips its
            // work.
            _locationPicker.SelectedIndexChanged += LocationPicker_OnSelectedIndexChanged;

            foreach (KeyValuePair<string, SortedSet<Line>> keyValuePair in _stopToLines)
            {
                _locationPicker.Items.Add(keyValuePair.Key);
            }

            _locationPicker.SelectedIndex = selectedIndex;

            return _locationPicker;
        }

        /// <summary>
        /// Confirm and Cancel sit side by side in columns 0 and 1 of one grid.
        /// </summary>
        private Grid GetReportButtonView()
        {
            Grid buttonContainer = new Grid()
            {
                Margin = EvletroThickness.Thickness(10, 25, 10, 0),
                HorizontalOptions = LayoutOptions.Center
            };

            if (Device.RuntimePlatform == RuntimePlatform.UWP)
            {
                buttonContainer.WidthRequest = 400;
            }

            EvletroButton reportButton = new EvletroButton(I18n.Get("Confirm"));
            reportButton.SetAutomationProperties("MCCreateReportPage.Button.CreateReport");

            reportButton.Clicked += OnCreateReportClicked;

            EvletroButton cancelButton = new EvletroButton(I18n.Get("Cancel"));
            cancelButton.SetAutomationProperties("MCCreateReportPage.Button.Cancel");

            cancelButton.Clicked += OnCancelReportClicked;

            buttonContainer.Children.Add(reportButton, 0, 0);
            buttonContainer.Children.Add(cancelButton, 1, 0);

            return buttonContainer;
        }

        /// <summary>
        /// Reads only the first string configured for ReportType.DISRUPTION and splits it on ';'.
        /// For example, "A;B;C" appends A, B and C in that order. Nothing is added when the
        /// configuration or the DISRUPTION key is missing.
        /// </summary>
        private void InitDisruptionTypes()
        {
            Dictionary<ReportType, string[]> disruptionsByType = AppConfig.Instance.MobileCommunity_AllowedContentValues;
            if (disruptionsByType != null && 
                disruptionsByType.ContainsKey(ReportType.DISRUPTION))
            {
                string[] disruptions = disruptionsByType[ReportType.DISRUPTION][0].Split(';');
                if(disruptions.Length > 0)
                {
                    foreach (string disruption in disruptions)
                    {
                        _disruptionTypes.Add(disruption);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a fresh location manager and asks for a single fix with default accuracy and an
        /// 11-second timeout. The result arrives through LocationManager_OnPositionAquired or
        /// LocationManager_OnPositionError.
        /// </summary>
        public void RequestOdvFromCurrentPosition()
        {
            _locationManager = new LocationManager(new OfficialAndLEBeaconLocationProvider());
            _locationManager.OnPositionAquired += LocationManager_OnPositionAquired;
            _locationManager.OnPositionError += LocationManager_OnPositionError;
            _locationManager.GetLocationOnce(default(EvletroDesiredAccuracy), TimeSpan.FromSeconds(11));
        }

        /// <summary>
        /// Builds a report whose content is the disruption key and attaches two references, "Stop"
        /// and "Line". Each reference carries a compact JSON object written with Json.NET.
        /// </summary>
        public void SendReport(Line line, Odv location, string content)
        {
            Report report = new Report();
            report.Content = content;

            List<Reference> referencesList = new List<Reference>();
            report.ReferencesList = referencesList;

            StringBuilder stringBuilder = new StringBuilder();

            using (JsonWriter writer = new JsonTextWriter(new StringWriter(stringBuilder)))
            {
                writer.Formatting = Newtonsoft.Json.Formatting.None;

                // Any comma in the formatted coordinates is replaced by a dot. For example, 7,5
                // and 51,25 become "7.5:51.25::" in the Coords value.
                string coordX = Convert.ToString(location.CoordX);
                string coordY = Convert.ToString(location.CoordY);

                writer.WriteStartObject();
                writer.WritePropertyName("Coords");
                writer.WriteValue(coordX.Replace(',', '.') + ":" + coordY.Replace(',', '.') + "::");
                writer.WritePropertyName("ID");
                writer.WriteValue(location.Id);
                writer.WritePropertyName("Name");
                writer.WriteValue(location.FullName);
                writer.WriteEndObject();
            }

            Reference reference = new Reference("Stop", stringBuilder.ToString());
            referencesList.Add(reference);

            // The stop JSON has already been copied into its Reference through ToString, so the
            // builder can be reused for the line JSON.
            stringBuilder.Clear();

            using (JsonWriter writer = new JsonTextWriter(new StringWriter(stringBuilder)))
            {
                writer.Formatting = Newtonsoft.Json.Formatting.None;

                writer.WriteStartObject();
                writer.WritePropertyName("Towards");
                writer.WriteValue(line.DestinationText);
                writer.WritePropertyName("MOT");
                writer.WriteValue(line.MotTypeOrCode);
                writer.WritePropertyName("Name");
                writer.WriteValue(line.Number);
                writer.WriteEndObject();
            }

            reference = new Reference("Line", stringBuilder.ToString());
            referencesList.Add(reference);

            // The page is the listener, so the outcome is handled in OnResponseReceived or
            // OnAborted.
            CreateReportRequest createReportRequest = new CreateReportRequest(report, this);
            createReportRequest.Start();
        }

        /// <summary>
        /// Used for any aborted request, whether it fetched departures or created a report. It
        /// hides the wait indicator, shows a message and closes the page on the main thread.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            _mCCreateReportPageController.HidePleaseWait();
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Error_NoDepartures_Header"), I18n.Get("Confirm"));
                await Navigation.PopAsync(Device.RuntimePlatform == RuntimePlatform.iOS);
            });
        }

        public void OnContentUpdate(HttpRequest request, object newObject)
        {
        }

        /// <summary>
        /// Dispatches on the request type. Departure results are merged into the stop and line
        /// collections, and report results decide which message is shown before the page closes.
        /// </summary>
        public void OnResponseReceived(HttpRequest request)
        {
            _mCCreateReportPageController.HidePleaseWait();

            if (request is DepartureRequest)
            {
                AddDeparturesToList((request as DepartureRequest).DepartureList);
                // The form is rebuilt only when the DepartureRequest_StartWithCoordRequest setting
                // is on and _currentOdv has valid coordinates. UI work is marshalled to the main
                // thread because this callback comes from the HTTP request.
                if (AppConfig.Instance.DepartureRequest_StartWithCoordRequest &&
                        _currentOdv.HasValidCoordinates())
                {
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        InitContent();
                    });
                }
            }
            else if (request is CreateReportRequest)
            {
                CreateReportRequest req = request as CreateReportRequest;
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    // OK means the report was created. The list of mobile
                    // community entries is then polled again so the new report shows up.
                    if (req.Response.ErrorCode == MCResponse.OK)
                    {
                        AddInfoManager.Instance.PollMobileCommunity();
                        await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                           I18n.Get("MobileCommunity_ReportCreated"), I18n.Get("Confirm"));
                        NavigationManager.Instance.PopAsync();
                    }
                    else if(req.Response.ErrorCode == MCResponse.REPORT_ALREADY_EXISTS)
                    {
                        await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                           I18n.Get("MobileCommunity_ReportAlreadyExists"), I18n.Get("Confirm"));
                        NavigationManager.Instance.PopAsync();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                           I18n.Get("MobileCommunity_ReportCreatedFailed"), I18n.Get("Confirm"));
                        NavigationManager.Instance.PopAsync();
                    }
                });
            }
        }

        /// <summary>
        /// Merges departures into the collections. A stop is added to _stops only if no stop with
        /// the same Name exists. GetLines registers the stop in _stopToLines even if none of its
        /// lines qualify. A line is added only when its name and towards text are both non-null and
        /// not already present. For example, two U1 departures towards X add one entry, and a U1
        /// departure towards Y adds a second.
        /// </summary>
        private void AddDeparturesToList(List<Departure> departureList)
        {
            if (departureList == null)
            {
                return;
            }
            foreach (Departure departure in departureList)
            {
                if (!ContainsStop(departure.DeparturePoint))
                {
                    _stops.Add(departure.DeparturePoint);
                }

                SortedSet<Line> lines = GetLines(departure.DeparturePoint);
                if (!ContainsLine(departure, lines))
                {
                    if (departure.Line.Name != null && departure.TowardsText != null)
                    {
                        Line line = new Line()
                        {
                            Name = departure.Line.Name,
                            MotType = departure.Line.MotType,
                            MotCode = departure.Line.MotCode,
                            DestinationText = departure.TowardsText,
                            Number = departure.Line.Number,
                            EfaLineID = departure.Line.EfaLineID
                        };
                        lines.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan comparing Name and DestinationText with Equals, so matching is exact and
        /// case-sensitive.
        /// </summary>
        private bool ContainsLine(Departure dep, SortedSet<Line> lines)
        {
            foreach (Line line in lines)
            {
                if (line.Name.Equals(dep.Line.Name) && line.DestinationText.Equals(dep.TowardsText))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stops are matched by Name only, so two stops sharing a Name are merged and the first one
        /// seen is kept.
        /// </summary>
        private bool ContainsStop(Odv stopToCheck)
        {
            foreach (Odv stop in _stops)
            {
                if (stop.Name.Equals(stopToCheck.Name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get-or-create for a stop's line set. New sets use the comparer with CompareDirection
        /// set. Because a SortedSet drops elements its comparer treats as equal, this comparer also
        /// decides which lines count as duplicates, beyond ContainsLine.
        /// </summary>
        private SortedSet<Line> GetLines(Odv stopToCheck)
        {
            SortedSet<Line> lines = null;
            if (_stopToLines.ContainsKey(stopToCheck.Name))
            {
                lines = _stopToLines[stopToCheck.Name];
            }
            else
            {
                lines = new SortedSet<Line>(new NaturalOrderComparerForLines { CompareDirection = true });
                _stopToLines.Add(stopToCheck.Name, lines);
            }
            return lines;
        }

        protected void OnCancelReportClicked(object sender, EventArgs e)
        {
            NavigationManager.Instance.PopAsync();
        }

        /// <summary>
        /// Acts only when all three pickers have a selection (SelectedIndex -1 means none).
        /// </summary>
        protected void OnCreateReportClicked(object sender, EventArgs e)
        {
            if (_linesPicker.SelectedIndex > -1 && _delayPicker.SelectedIndex > -1 && _locationPicker.SelectedIndex > -1)
            {
                _mCCreateReportPageController?.ShowPleaseWait(null);

                // The location index selects the dictionary entry, and the line index selects from
                // that entry's sorted set. This works because both pickers were filled by
                // enumerating the same collections in the same order.
                Line line = _stopToLines.ElementAt(_locationPicker.SelectedIndex).Value.ElementAt(_linesPicker.SelectedIndex);
                string content = _disruptionTypes[_delayPicker.SelectedIndex];

                // The Odv is looked up by the selected location name, because _stopToLines stores
                // only names and lines.
                foreach (Odv stop in _stops)
                {
                    if (stop.Name.Equals(_locationPicker.Items[_locationPicker.SelectedIndex]))
                    {
                        SendReport(line, stop, content);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Fixes less precise than 100 meters are rejected: an accuracy of 150 closes the page with
        /// a message, while 80 goes on to request departures. An accepted fix becomes a coordinate
        /// Odv in WGS84 decimal degrees, with longitude passed first.
        /// </summary>
        private void LocationManager_OnPositionAquired(object sender, EvletroPosition pos)
        {
            if (pos.AccuracyInMeters > 100)
            {
                _mCCreateReportPageController.HidePleaseWait();
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Error_CurrentPosition_Unprecise"), I18n.Get("Confirm"));
                    await Navigation.PopAsync(Device.RuntimePlatform == RuntimePlatform.iOS);
                });
            }
            else
            {
                Odv odv = new Odv(pos.Longitude, pos.Latitude)
                {
                    MapName = "WGS84[DD.ddddd]",
                    Type = "current_position"
                };
                _currentOdv = odv;
                RequestDepartures(odv);
            }
        }

        /// <summary>
        /// Aborts any earlier departure request before starting a new one, so only the latest
        /// request is tracked. A null odv only aborts.
        /// </summary>
        public void RequestDepartures(Odv odv)
        {
            if (_departureRequest != null)
            {
                _departureRequest.Abort();
            }

            if (odv != null)
            {
                _departureRequest = new DepartureRequest(odv, this);
                _departureRequest.CoordOutputFormat = AppConfig.Instance.Map_Name;
                // Any existing "limit" entry is removed first, so the request carries only the
                // value 60.
                if (_departureRequest.AdditionalParameters.ContainsKey("limit"))
                {
                    _departureRequest.AdditionalParameters.Remove("limit");
                }

                _departureRequest.AdditionalParameters.Add("limit", new List<string> { "60" });
                _departureRequest.Start();
            }
        }

        /// <summary>
        /// Hides the wait indicator, logs the error, then alerts and closes the page on the main
        /// thread.
        /// </summary>
        private void LocationManager_OnPositionError(object sender, LocationManagerArgs args)
        {
            _mCCreateReportPageController.HidePleaseWait();
            EvletroLogger.e("Position error: " + args);
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Error_CurrentPosition"), I18n.Get("Confirm"));
                await Navigation.PopAsync(Device.RuntimePlatform == RuntimePlatform.iOS);
            });
        }

        /// <summary>
        /// Refills the line picker with the lines of the newly selected stop and selects the first
        /// one. The null check covers the first SelectedIndex assignment in GetLocationPickerView,
        /// which happens before any line picker exists.
        /// </summary>
        private void LocationPicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_linesPicker != null)
            {
                foreach (KeyValuePair<string, SortedSet<Line>> keyValuePair in _stopToLines)
                {
                    if (_locationPicker.Items[_locationPicker.SelectedIndex] == keyValuePair.Key)
                    {
                        if (_linesPicker.Items.Count > 0)
                        {
                            _linesPicker.Items.Clear();
                        }

                        foreach (Line line in keyValuePair.Value)
                        {
                            _linesPicker.Items.Add(line.Number + " " + line.DestinationText);
                        }
                        break;
                    }
                }
                _linesPicker.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Requires _locationManager to be set, which happens only in
        /// RequestOdvFromCurrentPosition, so this is meaningful only on the path that locates the
        /// device.
        /// </summary>
        public void DeregisterFromLocationManager()
        {
            _locationManager.OnPositionAquired -= LocationManager_OnPositionAquired;
            _locationManager.OnPositionError -= LocationManager_OnPositionError;
        }

        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
        }
    }
}
