/*
 * Lets the user pick one departure or one stop from a list and hands the pick back through a
 * shared global value. The constructor that is called fixes the mode, clears that mode's result
 * key, wraps each input item in a view model that reports back to this page, and binds those view
 * models to the list. When an item is selected, OnCommandTriggered stores the chosen departure or
 * stop under the matching key and pops the page, so the caller reads that key after the page
 * closes. If no item was selected, the key keeps the null written at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views;
using Evletro.Companion.Util;
using Com.Evletro.Companion.ViewModels.Departures;
using Com.Evletro.Companion.ViewModels.Point;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Com.Evletro.Companion.Template.Page
{
    public class NavigationUserInputPage : EvletroAnchorPage, ViewModelListener
    {
        /// <summary>
        /// Global-value keys that carry the selected item back to the caller; each mode writes only
        /// its own key.
        /// </summary>
        public static readonly String NAVIGATION_DEPARTURE = "NavigationDeparture";
        public static readonly String NAVIGATION_ODV = "NavigationOdv";

        /// <summary>
        /// Chooses which list, item template and prompt text the page shows; it is fixed for each
        /// instance by the constructor used.
        /// </summary>
        public enum UserInputMode
        {
            Departure,
            Stop
        }

        /// <summary>
        /// There is one collection per mode, and only the one matching _mode is filled and bound to
        /// the list.
        /// </summary>
        private readonly ObservableCollection<DepartureViewModel> _departureViewModels = new ObservableCollection<DepartureViewModel>();
        private readonly ObservableCollection<OdvViewModel> _stopViewModels = new ObservableCollection<OdvViewModel>();
        private readonly List<Departure> _departureList;
        private readonly List<Odv> _stopList;
        private ListView _listView;
        private readonly UserInputMode _mode;

        /// <summary>
        /// Departure mode: each departure gets a DepartureViewModel with this page as its listener,
        /// so a tap on it reaches OnCommandTriggered. A null list leaves ItemsSource unset, so
        /// nothing is listed.
        /// </summary>
        public NavigationUserInputPage(List<Departure> departureList)
        {
            _analyticsPageName = "NavigationUserInputPage";
            // The mode has to be set before InitGlobalValue, because that method picks the key to
            // clear from _mode.
            _mode = UserInputMode.Departure;
            InitGlobalValue();
            _departureList = departureList;
            if (_departureList != null)
            {
                foreach (var d in departureList)
                {
                    DepartureViewModel vm = new DepartureViewModel(DepartureViewType.DepartureView, d) { ViewModelListener = this };
                    _departureViewModels.Add(vm);
                }
                _listView.ItemsSource = _departureViewModels;
            }
        }

        /// <summary>
        /// Stop mode: each Odv is wrapped in a fresh OdvViewModel with this page as its listener.
        /// As with departures, a null list binds nothing.
        /// </summary>
        public NavigationUserInputPage(List<Odv> stopList)
        {
            _mode = UserInputMode.Stop;
            _listView.ItemTemplate = DataTemplateManager.Instance.OdvViewDataTemplate;
            InitGlobalValue();
            _stopList = stopList;
            if (_stopList != null)
            {
                foreach (var d in _stopList)
                {
                    OdvViewModel vm = OdvViewModel.CreateInstance();
                    vm.Odv = d;
                    vm.ViewModelListener = this;
                    _stopViewModels.Add(vm);
                }
                _listView.ItemsSource = _stopViewModels;
            }

        }


        /// <summary>
        /// Resets the current mode's result key to null, so a value left by an earlier visit is not
        /// read as this visit's choice.
        /// </summary>
        private void InitGlobalValue()
        {
            if (_mode.Equals(UserInputMode.Departure))
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NAVIGATION_DEPARTURE,null);
            }
            else if(_mode.Equals(UserInputMode.Stop))
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NAVIGATION_ODV, null);
            }
        }

        /// <summary>
        /// InitListView has to run before the list is added, because it is what creates _listView.
        /// The prompt header sits above the list.
        /// </summary>
        protected override View CreatePageLayout()
        {
            StackLayout stackLayout = new StackLayout();
            InitListView();
            stackLayout.Children.Add(GetDescriptionView());
            stackLayout.Children.Add(_listView);
            return stackLayout;
        }

        /// <summary>
        /// Builds a header strip in the primary colour. Its label asks for a departure or a stop,
        /// depending on the mode.
        /// </summary>
        private View GetDescriptionView()
        {
            ContentView cv = new ContentView();
            cv.HorizontalOptions = LayoutOptions.FillAndExpand;
            cv.BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"];
            Label label = new Label()
                              {
                                  Margin = EvletroThickness.Thickness(20, 10, 20, 20),
                                  Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                                  TextColor = (Color)Application.Current.Resources["PrimaryTextColor"]
                              };
            if (_mode.Equals(UserInputMode.Departure))
            {
                label.Text = I18n.Get("Navigation_Please_Select_Departure");
            }
            else if (_mode.Equals(UserInputMode.Stop))
            {
                label.Text = I18n.Get("Navigation_Please_Select_Stop");
            }
            cv.Content = label;
            return cv;
        }

        /// <summary>
        /// The list uses the RetainElement caching strategy and uneven rows. The item template
        /// follows the mode, so each row is rendered by the view that matches its view model type.
        /// </summary>
        private void InitListView()
        {
            var listView = new ListView(ListViewCachingStrategy.RetainElement)
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
                Style = Application.Current.Resources["ListViewStyle"] as Style,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            _listView = listView;
            if (_mode.Equals(UserInputMode.Departure))
            {
                listView.ItemTemplate = DataTemplateManager.Instance.DepartureViewDataTemplate;
            }
            else if (_mode.Equals(UserInputMode.Stop))
            {
                listView.ItemTemplate = DataTemplateManager.Instance.OdvViewDataTemplate;
            }
        }


        /// <summary>
        /// Both kinds of selection share the ITEM_SELECTED action and are told apart by the
        /// parameter the command carries; a departure parameter is checked first. Commands with any
        /// other action, or with neither parameter, are ignored. The result is stored before the
        /// page is popped, and the pop is not awaited.
        /// </summary>
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED) && cmd.HasParameter(EvletroCommandParameter.DEPARTURE))
            {
                Departure departure = (Departure)cmd.GetParameter(EvletroCommandParameter.DEPARTURE);
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NAVIGATION_DEPARTURE, departure);
                NavigationManager.Instance.PopAsync();
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED) && cmd.HasParameter(EvletroCommandParameter.ODV))
            {
                Odv odv = (Odv)cmd.GetParameter(EvletroCommandParameter.ODV);
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NAVIGATION_ODV, odv);
                NavigationManager.Instance.PopAsync();
            }
        }
    }
}
