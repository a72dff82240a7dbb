/*
 * Shows a list of disruption lines with a header for filter, date and search, a pull-to-refresh
 * list and a label for empty results. Loading is handed to DisruptionPageController, which is
 * created with this page as its listener. Manual and pull refreshes ask the controller to reload
 * AddInfo and mobile community data, and the controller's UPDATE, FAVOURITE and HIDE_PLEASEWAIT
 * commands come back through OnCommandTriggered. Every rebuild of the list goes through
 * SetListViewSourceAsync, which reads the controller's filtered lines off the UI thread and then
 * updates the list on the main thread. Most entry points skip that rebuild while AddInfoManager
 * reports a request running, and only clear the list or show the refresh indicator.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Utils;
using Com.Evletro.Companion.Controller.Page;
using Evletro.Companion.Util;
using Com.Evletro.Companion.ViewModels;
using Com.Evletro.Companion.ViewModels.Disruption;
using Evletro.Companion.Views;
using Evletro.Companion.Template.Page;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class DisruptionPage : EvletroAnchorPage, PageControllerListener
    {
        private Grid _rootLayout;
        private Xamarin.Forms.ListView _listView;
        private Xamarin.Forms.Label _resultInformation;
        private DisruptionPageHeaderView _disruptionPageHeaderView;
        private ContentView _disruptionPageHeaderContentPlaceholder;
        /// <summary>
        /// Owns the filtering and data refresh for this page; it is created last in the
        /// constructor, after the header events are wired and InitializeComponent has run.
        /// </summary>
        private DisruptionPageController _disruptionPageController;

        public DisruptionPage()
        {
            _analyticsPageName = "DisruptionPage";
            // The header view raises the filter, date and search events, and all three are handled
            // on this page.
            _disruptionPageHeaderView = DisruptionPageHeaderView.CreateInstance();
            _disruptionPageHeaderView.FilterClicked += OnDisruptionFilter_OnClick;
            _disruptionPageHeaderView.DateFilterChanged += OnDateFilterChanged;
            _disruptionPageHeaderView.SearchClicked += OnSearchClicked;
            _disruptionPageHeaderContentPlaceholder.Content = _disruptionPageHeaderView;

            InitializeComponent();

            _disruptionPageController = DisruptionPageController.CreateInstance(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Fires on every appearance, including returns from pushed pages, not just on the
            // first visit.
            AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.DISRUPTION_SCREEN);
        }

        private void OnSearchClicked(object sender, EventArgs e)
        {
            var searchPage = new DisruptionSearchPage();
            searchPage.PageDisappearing += OnSearchPageDisappearing;
            // The push is animated only on iOS, as the second argument is true only there; the
            // same pattern is used for every push on this page.
            Navigation.PushAsync(searchPage, Device.RuntimePlatform == Device.iOS);
        }

        /// <summary>
        /// Runs when the search page goes away, so filters changed there are applied to the list on
        /// return. If an AddInfo request is still running, it only shows the indicator and leaves
        /// the reload to later.
        /// </summary>
        private void OnSearchPageDisappearing(object sender, EventArgs e)
        {
            if (AddInfoManager.Instance.IsAddInfoRequestRunning)
            {
                _listView.IsRefreshing = true;
            }
            else
            {
                SetListViewSourceAsync();
            }
        }

        private async void OnDateFilterChanged(object sender, EventArgs e)
        {
            // The list is cleared on the main thread before the running-request check, so while a
            // request is in progress the page shows an empty list rather than rows that no longer
            // match the new date.
            await Device.InvokeOnMainThreadAsync(() => { _listView.ItemsSource = null; });
            if (!AddInfoManager.Instance.IsAddInfoRequestRunning)
            {
                SetListViewSourceAsync();
            }
        }

        private async void OnDisruptionFilter_OnClick(object sender, EventArgs e)
        {
            await Device.InvokeOnMainThreadAsync(() => { _listView.ItemsSource = null; });
            if (!AddInfoManager.Instance.IsAddInfoRequestRunning)
            {
                // Same flow as the date handler: clear first, then rebuild only if no AddInfo
                // request is running.
                SetListViewSourceAsync();
            }
        }

        protected override View CreatePageLayout()
        {
            _rootLayout = new Grid
            {
                RowSpacing = 0
            };
            _rootLayout.SetAutomationProperties("Disruption.Page");

            // Created here and filled with the header view in the constructor; it sits in grid row
            // 0, whose height is set to Auto so the header takes only the space it needs.
            _disruptionPageHeaderContentPlaceholder = new ContentView();

            // ResultInformation.
            _resultInformation = new Xamarin.Forms.Label
            {
                IsVisible = false,
                Margin = EvletroThickness.Thickness(0, 20, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            _resultInformation.SetAutomationProperties("DisruptionPage.Label.ResultInformation");
            // End ResultInformation. 

            // Results.
            _listView = new Xamarin.Forms.ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = DataTemplateManager.Instance.DisruptionListViewDataTemplate,
                RowHeight = (int) Application.Current.Resources["DisruptionListViewRowHeight"],
                IsPullToRefreshEnabled = true,
                IsGroupingEnabled = false
            };
            // RecycleElement caching reuses row cells while scrolling, so the data template must
            // bind every value it shows.
            _listView.SetAutomationProperties("DisruptionPage.ListView.Results",I18n.Get("Accessibility_Disruptionlist"));
            _listView.ItemTapped += OnItemTapped;
            // A pull-to-refresh clears the rows and starts a controller refresh. The spinner stays
            // on until the controller's command handling, or SetListViewSourceAsync, turns it off.
            _listView.Refreshing += (s, e) =>
            {
                _listView.ItemsSource = null;
                _disruptionPageController.RefreshAddInfoAndMobileCommunity();
            };
            // End Results. 

            var stackLayout = new StackLayout();
            stackLayout.Children.Add(_resultInformation);
            stackLayout.Children.Add(_listView);

            _rootLayout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            _rootLayout.Children.Add(_disruptionPageHeaderContentPlaceholder, 0, 0);
            _rootLayout.Children.Add(stackLayout, 0, 1);
            return _rootLayout;
        }

        /// <summary>
        /// The whole body runs in Task.Run, so GetFilteredDisruptionLines runs off the UI thread,
        /// while every change to a view is marshalled back with InvokeOnMainThreadAsync. Callers do
        /// not await the returned task.
        /// </summary>
        private Task SetListViewSourceAsync()
        {
            EvletroLogger.d("SetListViewSource");

            return Task.Run(async () =>
            {
                await Device.InvokeOnMainThreadAsync(() => { _listView.IsRefreshing = true; });

                ObservableCollection<DisruptionLineViewModel> filteredCollection =
                    _disruptionPageController.GetFilteredDisruptionLines();

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // A null or empty result shows a message instead of rows. The text depends on
                    // the network check: with no internet access it is the connection error
                    // header, otherwise the no-result text.
                    if (filteredCollection == null || filteredCollection.Count == 0)
                    {
                        if (!DependencyService.Get<INetworkInformation>(DependencyFetchTarget.NewInstance).HasInternetAccess())
                        {
                            _resultInformation.Text = I18n.Get("Error_NoConnectionToServer_Header");
                        }
                        else
                        {
                            _resultInformation.Text = I18n.Get("Disruption_ListView_NoResult");
                        }

                        _resultInformation.IsVisible = true;
                    }
                    else
                    {
                        _resultInformation.IsVisible = false;
                    }

                    // Assigned even when the result is null or empty, so old rows never stay
                    // visible beside the message.
                    _listView.ItemsSource = filteredCollection;

                    if (filteredCollection != null && filteredCollection.Count > 0)
                    {
                        // Both branches scroll to the first item without animation; only the
                        // position differs, End on iOS and Start on other platforms.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            _listView.ScrollTo(filteredCollection[0], ScrollToPosition.End, false);
                        }
                        else
                        {
                            _listView.ScrollTo(filteredCollection[0], ScrollToPosition.Start, false);
                        }
                    }

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Task.Delay(100); // Quick scrolling fix
                        _listView.IsRefreshing = false;
                    }
                    else
                    {
                        _listView.IsRefreshing = false;
                    }
                });
            });
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only lines with at least one note or report open the detail page; for example a line
            // with 0 notes and 2 reports opens it, while one with 0 of each does nothing. Either
            // way the selection is cleared afterwards so the row is not left highlighted.
            if ((e.Item as DisruptionLineViewModel).NoteCount > 0 ||
                (e.Item as DisruptionLineViewModel).ReportCount > 0)
            {
                Navigation.PushAsync(
                    new DisruptionLineDetailPage((e.Item as DisruptionLineViewModel).Notes,
                        (e.Item as DisruptionLineViewModel).Line, (e.Item as DisruptionLineViewModel).Reports, null),
                    Device.RuntimePlatform == Device.iOS);
            }

            (sender as Xamarin.Forms.ListView).SelectedItem = null;
        }

        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                // Commands come from the controller, and the body is marshalled to the main thread
                // because the controller may call in from another thread. UPDATE rebuilds the
                // list, HIDE_PLEASEWAIT only stops the spinner, and FAVOURITE rebuilds it as well.
                if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATE))
                {
                    SetListViewSourceAsync();
                    _listView.IsRefreshing = false;
                    // This scroll uses whatever ItemsSource holds when it runs; the rebuild
                    // started just above completes asynchronously and does its own scroll to the
                    // first item.
                    if (Device.RuntimePlatform == Device.Android && _listView.ItemsSource != null &&
                        ((ObservableCollection<DisruptionLineViewModel>) _listView.ItemsSource).Count > 0)
                    {
                        _listView.ScrollTo(((ObservableCollection<DisruptionLineViewModel>) _listView.ItemsSource)
                            .ElementAt(0), ScrollToPosition.Start, false);
                    }
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.HIDE_PLEASEWAIT))
                {
                    _listView.IsRefreshing = false;
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.FAVOURITE))
                {
                    SetListViewSourceAsync();
                }
            });
        }

        /// <inheritDoc />
        protected override void UpdateToolbar()
        {
            // Cleared first so that repeated calls do not add the same items again.
            ToolbarItems.Clear();

            // EDIT
            if (AppConfig.Instance.MobileCommunity_BaseUrl != null &&
                ProfileManager.Instance.GetMobileCommunityID() != null &&
                !AppConfig.Instance.MobileCommunity_HideEditButtonInDisruptions)
            {
                // The create button is added only when a mobile community base URL is configured,
                // the profile has a community ID, and the config does not hide the edit button for
                // disruptions.
                var editItem = new ToolbarItem(I18n.Get("Create"),
                    ImageHelper.GetIconPath("toolbar_edit"), () =>
                    {
                        Navigation.PushAsync(new MCCreateReportPage(null, null),
                            Device.RuntimePlatform == Device.iOS);
                    }, ToolbarItemOrder.Primary);
                ToolbarItems.Add(editItem);

                editItem.SetAutomationProperties("Toolbar.Edit", I18n.Get("Create"));
            }

            // RELOAD
            var reloadItem = new ToolbarItem(I18n.Get("Refresh"),
                ImageHelper.GetIconPath("toolbar_reload"), () =>
                {
                    // Same as pull-to-refresh, but it also turns the spinner on, since no pull
                    // gesture has done that.
                    _listView.IsRefreshing = true;
                    _listView.ItemsSource = null;
                    _disruptionPageController.RefreshAddInfoAndMobileCommunity();
                }, ToolbarItemOrder.Primary);

            reloadItem.SetAutomationProperties("Toolbar.Refresh", I18n.Get("Refresh"));

            ToolbarItems.Add(reloadItem);
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
            // Back navigation reloads, so that changes made on pushed pages such as search,
            // detail or create show up; a page that shows no list yet loads it too. While an
            // AddInfo request is running, only the indicator is shown.
            if (mode.Equals(NavigationMode.Back) || _listView.ItemsSource == null)
            {
                if (AddInfoManager.Instance.IsAddInfoRequestRunning)
                {
                    _listView.IsRefreshing = true;
                }
                else
                {
                    SetListViewSourceAsync();
                }
            }
        }
    }
}
