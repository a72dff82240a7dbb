/*
 * Lets the user pick an origin and a destination for a trip widget and save widget settings for
 * them. Places come from the header view's current-position and input buttons, from StopFinderPage
 * picks read back on return, or from history entries. Both controllers report to this page through
 * OnCommandTriggered. UpdateState shows the history list, or its empty hint, while a place is
 * missing, and the settings view once both are set. Saving stores the settings string as a global
 * value, broadcasts "OdvComboSelected" and records the pair as the last trip.
 */
using System;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.I18n;
using Xamarin.Forms;
using Evletro.Companion.Efa.Views.Trips;
using Com.Evletro.Companion.Efa.Views.Trips;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;

namespace Evletro.Companion.Template.Page
{
    public class TripWidgetConfigurationPage : EvletroAnchorPage, PageControllerListener
    {
        private ListView _historyList;
        private ScrollView _settingsScrollView;
        private TripWidgetSettingsView _settingsView;
        private Label _historyListEmptyLabel;

        private StackLayout _rootLayout;
        protected TripWidgetHeaderView _tripPageHeaderView;

        /// <summary>
        /// Built as an origin-usage stop finder controller; the constructor makes this page its
        /// listener.
        /// </summary>
        private readonly StopFinderPageController _stopfinderPageController = new StopFinderPageController(false) { UsageType = StopFinderPageController.USAGETYPE_ORIGIN };
        public StopFinderPageController StopFinderPageController { get { return _stopfinderPageController; } }

        private TripPageController _tripPageController;

        /// <summary>
        /// Needs _historyList to exist already, so CreatePageLayout, where the list is created, has
        /// to run before this body.
        /// </summary>
        public TripWidgetConfigurationPage()
        {
            StopFinderPageController.ControllerListener = this;
            _tripPageController = new TripPageController
            {
                ControllerListener = this
            };

            _historyList.ItemsSource = _tripPageController.ConnectionHistory;

            _tripPageController.UpdateHistory();
        }

        protected override View CreatePageLayout()
        {
            Title = I18n.Get("Title_TripWidgetConfiguration");

            _rootLayout = new StackLayout
            {
                Spacing = 0.0
            };


            // The header's own UpdateState runs here before any place is set.
            _tripPageHeaderView = TripWidgetHeaderView.CreateInstance();
            _tripPageHeaderView.UpdateState();
            _tripPageHeaderView.OnCurrentPositionClick += OriginInputCurrentPosition_Click;
            _tripPageHeaderView.OnOriginInputClick += OriginInput_Click;
            _tripPageHeaderView.OnDestinationInputClick += DestinationInput_Click;
            _tripPageHeaderView.OnSaveClick += (object s, EventArgs e) =>
            {
                // The same place at both ends blocks saving with a snackbar; nothing is stored or
                // sent.
                if (_tripPageHeaderView.Origin.EqualsForEFA(_tripPageHeaderView.Destination))
                {
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        SetSnackbar(I18n.Get("Error_OriginAndDestinationIdentical"), EvletroSnackbar.SnackbarDuration.Middle);
                    });
                    return;
                }

                var settingsValue = _settingsView.GetSettingsParameterString();

                // Settings are stored before the message goes out, so receivers of
                // "OdvComboSelected" can read the new "TripWidgetSettings" value.
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("TripWidgetSettings", settingsValue);
                MessagingCenter.Send<Xamarin.Forms.Page>(this, "OdvComboSelected");

                _tripPageController.UpdateLastTrip(_tripPageHeaderView.Origin, _tripPageHeaderView.Destination);
            };

            _rootLayout.Children.Add(_tripPageHeaderView);

            // Starts hidden while the empty-list hint starts visible; UpdateHistory and
            // UpdateState toggle them later.
            _historyList = new ListView(ListViewCachingStrategy.RetainElement)
            {
                HasUnevenRows = true,
                IsGroupingEnabled = false,
                IsPullToRefreshEnabled = false,
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(TripWidgetFavouriteConnectionViewCell)),
            };
            _historyList.ItemSelected += HistoryList_ItemSelected;
            _rootLayout.Children.Add(_historyList);

            _historyListEmptyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = true,
                Margin = EvletroThickness.Thickness(16, 16, 16, 0),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = Color.Black
            };
            _historyListEmptyLabel.Text = I18n.Get("EmptyTripList_Hint");

            _rootLayout.Children.Add(_historyListEmptyLabel);

            // Hidden until both origin and destination are set; see UpdateState.
            _settingsScrollView = new ScrollView { IsVisible = false };
            _settingsView = TripWidgetSettingsView.CreateInstance();
            _settingsScrollView.Content = _settingsView;
            _rootLayout.Children.Add(_settingsScrollView);

            return _rootLayout;
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);

            // On any back navigation, places stored under the usage-type keys are applied. They
            // are not cleared here, so later back navigations apply them again.
            if (mode == NavigationMode.Back)
            {
                if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN))
                {
                    Odv odv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN);
                    _tripPageHeaderView.Origin = odv;
                }
                if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION))
                {

                    Odv odv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION);
                    _tripPageHeaderView.Destination = odv;
                }

                UpdateState();
            }
        }

        private void HistoryList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with null, which this check
            // ignores. The clear lets the same row be tapped again.
            if (e.SelectedItem == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;
        }



        protected void DestinationInput_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new StopFinderPage(StopFinderPageController.USAGETYPE_DESTINATION) { DisableMap = true }, true);
        }

        protected void OriginInput_Click(object sender, EventArgs args)
        {
            Navigation.PushAsync(new StopFinderPage(StopFinderPageController.USAGETYPE_ORIGIN) { DisableMap = true }, true);
        }

        protected void OriginInputCurrentPosition_Click(object sender, EventArgs args)
        {
            // Any result the controller reports reaches OnCommandTriggered, because this page is
            // its ControllerListener.
            StopFinderPageController.ResolveCurrentEvletroPosition();
        }

        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
           
            // ODV takes precedence over TRIP when a command carries both.
            if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
            {
                if (cmd.HasParameter(EvletroCommandParameter.ODV))
                {
                    var odv = (Odv)cmd.GetParameter(EvletroCommandParameter.ODV);

                    if (cmd.HasParameter(EvletroCommandParameter.TYPE))
                    {
                        var type = (string)cmd.GetParameter(EvletroCommandParameter.TYPE);

                        // A TYPE other than "Origin" or "Destination" changes no place, but
                        // UpdateState still runs.
                        if (type.Equals("Origin"))
                        {
                            _tripPageHeaderView.Origin = odv;
                        }
                        else if (type.Equals("Destination"))
                        {
                            _tripPageHeaderView.Destination = odv;
                        }
                    }


                    else
                    {
                        // Without TYPE, the place fills the first empty slot, origin first, and is
                        // ignored when both are set. E.g. with origin set and destination empty,
                        // it becomes the destination.
                        if(_tripPageHeaderView.Origin == null)
                        {
                            _tripPageHeaderView.Origin = odv;
                        } else if (_tripPageHeaderView.Destination == null)
                        {
                            _tripPageHeaderView.Destination = odv;
                        }



                    }

                    UpdateState();


                }
                else if (cmd.HasParameter(EvletroCommandParameter.TRIP))
                {
                    var trip = (FavouriteConnection)cmd.GetParameter(EvletroCommandParameter.TRIP);

                    

                    // Trips with vias are refused with a hint and leave origin and destination
                    // unchanged.
                    if (trip.Vias != null && trip.Vias.Count > 0)
                    {
                        SetSnackbar(I18n.Get("Hint_TripWdget_ViaNotSupported"), EvletroSnackbar.SnackbarDuration.Short);

                        return;
                    }


                    _tripPageHeaderView.Origin = trip.Origin;
                    _tripPageHeaderView.Destination = trip.Destination;

                    UpdateState();
                }

            } else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_MESSAGE))
            {
                // Shown on the main thread through MainThreadHelper. The text comes from the
                // MESSAGE parameter and is null if that parameter isn't a string.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    DisplayAlert(I18n.Get("Information"), cmd.GetParameter(EvletroCommandParameter.MESSAGE) as string, I18n.Get("Ok"));
                });
            } else if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATEHISTORY))
            {
                UpdateHistory();
            }
        }

        private void UpdateHistory()
        {
            // A count of 0 shows only the hint; any entries show only the list.
            if (_tripPageController.ConnectionHistory.Count == 0)
            {
                _historyList.IsVisible = false;
                _historyListEmptyLabel.IsVisible = true;

            } else
            {
                _historyList.IsVisible = true;
                _historyListEmptyLabel.IsVisible = false;
            }
        }

        private void UpdateState()
        {
            // With both places set, only the settings view shows. Otherwise the list or the hint
            // shows, depending on history, and the settings view is hidden.
            if(_tripPageHeaderView.Origin != null && _tripPageHeaderView.Destination != null)
            {
                _historyList.IsVisible = false;
                _settingsScrollView.IsVisible = true;
                _historyListEmptyLabel.IsVisible = false;
            } else
            {
                // UpdateHistory below hides the list again when history is empty, so this line
                // holds only for the non-empty case.
                _historyList.IsVisible = true;
                _settingsScrollView.IsVisible = false;
                UpdateHistory();
            }

            // The header refreshes last, after callers have assigned its Origin and Destination.
            _tripPageHeaderView.UpdateState();
        }

    }
}
