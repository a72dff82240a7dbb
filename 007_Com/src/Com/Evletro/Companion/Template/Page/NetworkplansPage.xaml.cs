/*
 * Lists the available network plans and opens the one the user picks as a PDF. The layout is an
 * error label, hidden at first, above a list bound to the NetworkPlans collection. On appearance,
 * InitNetworkplans fills the list from the app config, or from NetworkplanManager if the config
 * has none. When the manager is not loaded yet, it also starts the load and subscribes to
 * OnLoaded, whose handler unsubscribes and rebuilds the list on the main thread. Each plan view
 * model reports taps through OnCommandTriggered, which also handles snackbar and alert requests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Config;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Companion.ViewModels.Networkplans;

using Xamarin.Forms;
using Evletro.Companion.Util;
using Com.Evletro.Common.Views;

using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Windows.Input;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class NetworkplansPage : EvletroAnchorPage, ViewModelListener
    {
        /// <summary>
        /// Source for the list; the page sets itself as BindingContext, so XAML bindings can reach
        /// this property as well.
        /// </summary>
        public ObservableCollection<NetworkplanViewModel> NetworkPlans { get { return _networkplans; } }

        private readonly ObservableCollection<NetworkplanViewModel> _networkplans = new ObservableCollection<NetworkplanViewModel>();

        /// <summary>
        /// Becomes true only once InitNetworkplans has shown at least one plan, so OnAppearing
        /// keeps retrying on each appearance until plans are listed.
        /// </summary>
        private bool _initialised;

        StackLayout _rootGrid;
        Label _errorHint;
        ListView _networkplansList;

        public NetworkplansPage()
        {
            _analyticsPageName = "NetworkplansPage";
            InitializeComponent();
            Title = I18n.Get("Title_NetworkplansPage");
            BindingContext = this;
        }

        protected override View CreatePageLayout()
        {
            _rootGrid = new StackLayout();
            _rootGrid.SetAutomationProperties("Networkplans.Page", null, null);

            _errorHint = new Label()
            {
                IsVisible = false,
                Margin = EvletroThickness.Thickness(20),
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = Color.Gray
            };
            _errorHint.SetAutomationProperties("NetworkplansPage.Label.Error", null, null);
            _rootGrid.Children.Add(_errorHint);

            _networkplansList = new ListView(ListViewCachingStrategy.RetainElement)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = false,
                HasUnevenRows = true,
                ItemsSource = NetworkPlans,
                ItemTemplate = DataTemplateManager.Instance.NetworkPlanViewDataTemplate,
                Style = Application.Current.Resources["NetPlanListViewStyle"] as Style
            };
            _networkplansList.SetAutomationProperties("NetworkplansPage.ListView.Results", null, null);
            _networkplansList.ItemSelected += NetworkplansList_ItemSelected;
            _rootGrid.Children.Add(_networkplansList);

            return _rootGrid;
        }

        /// <summary>
        /// Clears the selection right away so the same row can be tapped again. Clearing it raises
        /// this event again with a null SelectedItem, and the early return ends that second call.
        /// </summary>
        private void NetworkplansList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }
            var listView = sender as ListView;
            listView.SelectedItem = null; //deselect item
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
        }

        /// <summary>
        /// Analytics are tracked on every appearance, while the list is built only until it
        /// succeeds once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!_initialised)
            {
                _initialised = InitNetworkplans();
            }
            AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.NETWORK_PLAN,null);
        }

        /// <summary>
        /// Returns true when plans were listed and false when the error hint was shown instead.
        /// Clearing first keeps repeated calls from adding duplicate rows. If the manager still has
        /// to load, the method goes on with whatever is available now; when neither source has
        /// plans yet, it shows the error, and Instance_OnLoaded calls it again later.
        /// </summary>
        private bool InitNetworkplans()
        {
            NetworkPlans.Clear();
            if (!NetworkplanManager.Instance.IsLoaded)
            {
                NetworkplanManager.Instance.OnLoaded += Instance_OnLoaded;
                NetworkplanManager.Instance.LoadFromDefinition();
            }
            //App config overrides all
            List<NetworkPlan> networkPlans = AppConfig.Instance.NetworkPlans ?? NetworkplanManager.Instance.NetworkPlans;
            if (networkPlans != null && networkPlans.Count > 0)
            {
                _errorHint.IsVisible = false;
                _networkplansList.IsVisible = true;
                foreach (var np in networkPlans)
                {
                    NetworkPlans.Add(new NetworkplanViewModel(np) { ViewModelListener = this });
                }
            }
            else
            {
                //no network_plans: display error
                _errorHint.Text = I18n.Get("Error_NoNetworkplans");
                _errorHint.IsVisible = true;
                _networkplansList.IsVisible = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unsubscribes first so this handler runs once for each subscription. The rebuild changes
        /// views and the bound collection, so it is run on the main thread.
        /// </summary>
        private void Instance_OnLoaded(object sender, EventArgs e)
        {
            NetworkplanManager.Instance.OnLoaded -= Instance_OnLoaded;
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _initialised = InitNetworkplans();
            });
        }

        /// <summary>
        /// For a selection, the title is the plan's label in the current language if the plan has
        /// one, and otherwise its default label. The PDF path comes from the plan key: a key of
        /// north gives networkplans/north.pdf, loaded from storage. The push is animated only on
        /// iOS.
        /// </summary>
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
            {
                NetworkPlan plan = (NetworkPlan)cmd.GetParameter(EvletroCommandParameter.NETWORKPLAN);
                string title = plan.DefaultI18n.Label;
                if (plan.I18n.ContainsKey(I18n.LANGUAGE))
                {
                    //currently selected language is available
                    title = plan.I18n[I18n.LANGUAGE].Label;
                }
                Navigation.PushAsync(new PdfPage(title, "networkplans/" + plan.Key + ".pdf", PdfPage.PdfLoadingType.Storage), (Device.RuntimePlatform == Device.iOS ? true : false));
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_SNACKBAR))
            {
                var message = (String)cmd.GetParameter(EvletroCommandParameter.MESSAGE);
                SetSnackbar(message, EvletroSnackbar.SnackbarDuration.Long);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_MESSAGE))
            {
                // The alert is shown on the main thread. Because the message is cast with as, a
                // non-string parameter leaves the alert text null.
                MainThreadHelper.InvokeOnMainThread(() => DisplayAlert(I18n.Get("Information"), cmd.GetParameter(EvletroCommandParameter.MESSAGE) as string, I18n.Get("Ok")));
            }
        }

    }
}
