/*
 * Shows a four-tab ticketing screen with a product catalogue, the signed-in user's orders, a
 * credit balance and subscriptions. All four share the second row of one grid, and the SwitchTo
 * methods decide which container is visible based on the sign-in state. Tab clicks, navigation
 * arguments and the ticketing manager's events all lead into those SwitchTo methods. Loads run
 * asynchronously: the manager reports results through events that OnNavigatedTo subscribes and
 * OnNavigatedFrom removes, and the handlers pass view changes to the main thread. Orders are
 * grouped by a segments object into active, future and recent sections, and commands from the item
 * view models come back through OnCommandTriggered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.EvletroTicketing;
using Com.Evletro.Common.Efa.EvletroTicketing.Args;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.EvletroTicketing.Requests;
using Com.Evletro.Common.Efa.EvletroTicketing.ViewModels;
using Com.Evletro.Common.Efa.EvletroTicketing.Views;
using Com.Evletro.Common.Efa.EvletroTicketing.Views.Products;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Utils;
using Xamarin.Forms;
using I18n = Com.Evletro.Common.I18n;
using Evletro.Companion.Template.Page;

namespace Com.Evletro.Companion.Template.Page
{
    /// <summary>
    /// Implements ViewModelListener so that the order, balance and subscription view models it
    /// creates can send their commands to OnCommandTriggered. The tab indices used throughout are 0
    /// for products, 1 for orders, 2 for balance and 3 for subscriptions, matching the SetActiveTab
    /// calls in the SwitchTo methods.
    /// </summary>
    public class EvletroTicketingPage : AbstractEvletroTicketingPage, ViewModelListener
    {
        private EvletroTicketingProductTabView _tabView;
        private EvletroButton _loginButton;
        private Grid _balanceContainer;
        private StackLayout _subscriptionsContainer;
        private Label _subscriptionsHintText;
        private Grid _ordersContainer;
        private Label _ordersHintText;
        private ListView _ordersListView;
        private ScrollView _productsScroller;
        /// <summary>
        /// Layout currently shown in the products scroller, or null before the first product list
        /// arrives. Its click handler is detached before it is replaced, so a discarded layout can
        /// no longer open product pages. SwitchToProducts only triggers a load when this is null or
        /// has no children.
        /// </summary>
        private EvletroTicketingProductListLayout _currentProductListLayout;
        /// <summary>
        /// Added across both grid rows in CreatePageLayout, so it sits centred over the tab bar and
        /// the content alike.
        /// </summary>
        private ActivityIndicator _progressBar;

        /// <summary>
        /// Item source of the orders list view. It is created together with the list view in
        /// CreateOrderListView, so replacing the list view also discards every order held here.
        /// </summary>
        private EvletroTicketingOrderSegments _segments;

        /// <summary>
        /// Blocks overlapping order loads. LoadOrders sets it, and it is cleared when the load
        /// ends: in OnOrderListLoaded, in the ListOrders error branch, in LoadOrders' offline
        /// branch, or after an ArgumentException.
        /// </summary>
        private bool _isOrderListRefreshing = false;

        /// <summary>
        /// Set when the page opened a ticket detail from the "ShowTicket" bundle entry. Only a
        /// later navigation that is not a back navigation clears it, so until then every back
        /// navigation lands on the orders tab.
        /// </summary>
        private bool _forceSwitchToOrdersOnBackNavigation = false;
        
        public EvletroTicketingPage() : base()
        {
            _analyticsPageName = "EvletroTicketingPage";
            Title = I18n.I18n.Get("Title_TicketingPage", null);
        }

        /// <summary>
        /// Builds a two-row grid: a fixed 42-unit row for the tab bar and a star row for content.
        /// The login button, products scroller and the orders, balance and subscriptions containers
        /// are all stacked in row 1 and start hidden. Each SwitchTo method shows exactly one of
        /// them, or the login button.
        /// </summary>
        protected override View CreatePageLayout()
        {
            var layout = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            layout.RowDefinitions.Add(new RowDefinition {Height = new GridLength(42)}); // tab view height
            layout.RowDefinitions.Add(new RowDefinition {Height = GridLength.Star}); // rest of the screen

            _tabView = new EvletroTicketingProductTabView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Each tab event maps to its SwitchTo method, and those methods mark their own tab
            // active, so the same switch can also be driven from code.
            _tabView.OnProductsClicked += (sender, e) => { SwitchToProducts(); };
            _tabView.OnOrdersClicked += (sender, e) => { SwitchToOrders(); };
            _tabView.OnBalanceClicked += (sender, e) => { SwitchToBalance(); };
            _tabView.OnSubscriptionsClicked += (sender, e) => { SwitchToSubscriptions(); };
            layout.Children.Add(_tabView);
            
            // Shown in place of tab content only when a tab that needs an account is selected and
            // the user is not signed in.
            _loginButton = new EvletroButton(I18n.I18n.Get("EvletroTicketing_LoginRegister"))
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 42,
                TextColor = Color.Black,
                IsVisible = false
            };
            _loginButton.SetAutomationProperties("EvletroTicketingPage.Button.Login", _loginButton.Text);
            _loginButton.Clicked += (sender, e) => { ShowLoginDialog(); };
            _loginButton.SetValue(Grid.RowProperty, 1);
            layout.Children.Add(_loginButton);
            
            _productsScroller = new ScrollView {IsVisible = false};
            _productsScroller.SetAutomationProperties("EvletroTicketingPage.ScrollView.ProductList", I18n.I18n.Get("Accessibility_Ticketing_ProductList"));
            _productsScroller.SetValue(Grid.RowProperty, 1);
            layout.Children.Add(_productsScroller);

            _ordersContainer = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            _ordersContainer.SetValue(Grid.RowProperty, 1);
            layout.Children.Add(_ordersContainer);

            // Must run after _ordersContainer exists, because the list view is inserted into it.
            // Inserting at index 0 keeps the hint label, added next, later in the child order and
            // so drawn above the list.
            CreateOrderListView();
            
            _ordersHintText = new Label
            {
                Margin = EvletroThickness.Thickness(20, 60, 20, 20),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            _ordersHintText.SetAutomationProperties("EvletroTicketingPage.Label.OrderListHint");
            _ordersContainer.Children.Add(_ordersHintText);
            
            _balanceContainer = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            _balanceContainer.SetValue(Grid.RowProperty, 1);
            layout.Children.Add(_balanceContainer);

            _subscriptionsContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            _subscriptionsContainer.SetValue(Grid.RowProperty, 1);
            layout.Children.Add(_subscriptionsContainer);

            _subscriptionsHintText = new Label
            {
                Margin = EvletroThickness.Thickness(20, 60, 20, 20),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            _subscriptionsHintText.SetAutomationProperties("EvletroTicketingPage.Label.SubscriptionListHint");
            _subscriptionsContainer.Children.Add(_subscriptionsHintText);
            
            _progressBar = new ActivityIndicator()
            {
                IsVisible = false,
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center
            };
            _progressBar.SetAutomationProperties("EvletroTicketingPage.ActivityIndicator.PleaseWait");
            // Grid.Children.Add with left 0, right 1, top 0 and bottom 2 places the indicator in
            // column 0 spanning rows 0 and 1.
            layout.Children.Add(_progressBar, 0, 1, 0, 2);

            return layout;
        }

        /// <summary>
        /// Removes any previous list view from the container and clears its source, then builds a
        /// new one. The new view recycles elements, picks cell templates per item through the
        /// template selector, and is bound to a fresh segments collection.
        /// </summary>
        private void CreateOrderListView()
        {
            if (_ordersListView != null)
            {
                _ordersListView.ItemsSource = null;
                _ordersContainer.Children.Remove(_ordersListView);
            }
            
            var cachingStrategy = ListViewCachingStrategy.RecycleElement;

            _ordersListView = new ListView(cachingStrategy)
            {
                ItemTemplate = new EvletroTicketingOrderTemplateSelector(),
                HasUnevenRows = true,
                IsGroupingEnabled = false,
                IsPullToRefreshEnabled = false,
                Style = Application.Current.Resources["ListViewStyle"] as Style
            };
            _ordersListView.SetAutomationProperties("EvletroTicketingPage.ListView.Orders", I18n.I18n.Get("Accessibility_Ticketing_OrderList"));

            // Separators are hidden only on iOS; other platforms keep the style's setting.
            if (Device.RuntimePlatform == Device.iOS)
            {
                _ordersListView.SeparatorVisibility = SeparatorVisibility.None;
            }

            _segments = new EvletroTicketingOrderSegments(this);
            _ordersListView.ItemsSource = _segments.Items;
            
            _ordersContainer.Children.Insert(0, _ordersListView);
        }

        /// <summary>
        /// Subscribes the manager's seven events every time the page appears, matching the removals
        /// in OnNavigatedFrom so handlers are never attached twice. It then picks what to show, in
        /// this order: forced orders after returning from a ticket, a ticket to open from the
        /// bundle, an explicitly requested tab, or a reload of the current tab.
        /// </summary>
        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
            // A load started before leaving may have finished while the events were unsubscribed,
            // and then nothing else would clear the flag. Without this reset, later LoadOrders
            // calls would return immediately.
            _isOrderListRefreshing = false;
            _ticketingManager.OnChangePaymentMethodRequestFinished += TicketingManager_OnChangePaymentMethodRequestFinished;
            _ticketingManager.OnProductListLoaded += TicketingManager_OnProductListLoaded;
            _ticketingManager.OnSignIn += TicketingManager_OnSignIn;
            _ticketingManager.OnSignOut += TicketingManager_OnSignOut;
            _ticketingManager.OnTicketRetrieved += TicketingManager_OnTicketRetrieved;
            _ticketingManager.OnOrderListLoaded += TicketingManager_OnOrderListLoaded;
            _ticketingManager.OnTicketingError += TicketingManager_OnTicketingError;

            // Returning from a ticket opened through "ShowTicket" skips all bundle handling and
            // shows orders, and the flag stays set.
            if (mode == NavigationMode.Back && _forceSwitchToOrdersOnBackNavigation)
            {
                SwitchToOrders();
                return;
            }
            _forceSwitchToOrdersOnBackNavigation = false;
            
            // The flag is set and the entry removed before the detail opens, so coming back shows
            // orders and does not open the same ticket again. ShowTicketDetail ignores a null
            // ticket.
            if (Bundle?.HasValue("ShowTicket") == true)
            {
                Task.Run(() => {
                    _forceSwitchToOrdersOnBackNavigation = true;
                    EvletroTicketingPurchasedTicket order = Bundle.GetValue<EvletroTicketingPurchasedTicket>("ShowTicket", null);
                    Bundle.Remove("ShowTicket");
                    ShowTicketDetail(order);
                });
            } else {
                // The requested tab comes first from the bundle. Otherwise the app-wide
                // "SelectedTab" value is used, and it is removed as soon as it is read so it
                // applies to one navigation only.
                string selectedTab = Bundle?.GetValue<string>("SelectedTab", null);
                if (selectedTab == null)
                {
                    selectedTab = (string)GlobalDataManager.Instance.GetGlobalValue("SelectedTab");
                    GlobalDataManager.Instance.RemoveGlobalValue("SelectedTab");
                }
                
                // A requested tab only switches when it is not already current. For example,
                // "OrderTab" while CurrentTab is 1 fails both tests and falls to the reload
                // branch, which reloads orders unless this is a back navigation with no requested
                // tab from the detail page.
                if ("OrderTab".Equals(selectedTab, StringComparison.OrdinalIgnoreCase) && _tabView.CurrentTab != 1)
                {
                    SwitchToOrders();
                } else if ("ProductTab".Equals(selectedTab, StringComparison.OrdinalIgnoreCase) && _tabView.CurrentTab != 0)
                {
                    SwitchToProducts();
                } else if (!(mode == NavigationMode.Back && selectedTab == null && previousPageType.Equals(typeof(EvletroTicketingDetailPage))))
                {
                    // in this case we want to update the lists because we've retrieved one
                    // ticket which might have changed. But we don't want to re-open the
                    // activated page if we're off the order detail page.
                    ReloadCurrentTab();                    
                }
                
                // The bundle's SelectedTab is removed so later appearances do not apply it again.
                // An Action equal to ACTION_LOGIN opens the login dialog once and is then removed
                // as well.
                if (Bundle != null)
                {
                    Bundle.Remove("SelectedTab");
                    if (ACTION_LOGIN.Equals(Bundle.GetValue<string>("Action", null)))
                    {
                        Bundle.Remove("Action");
                        ShowLoginDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Wraps all its view changes in MainThreadHelper.CheckedInvokeOnMainThread because it is
        /// reached from handlers and navigation callbacks as well as tab clicks. The signed-in
        /// branch leaves the progress indicator to LoadOrders, which shows it, and to the load
        /// result or error, which hides it.
        /// </summary>
        private void SwitchToOrders()
        {
            MainThreadHelper.CheckedInvokeOnMainThread(() =>
            {
                _tabView.SetActiveTab(1);
                UpdateToolbar();
                if (_ticketingManager.IsSignedIn())
                {
                    _loginButton.IsVisible = false;
                    _productsScroller.IsVisible = false;
                    _balanceContainer.IsVisible = false;
                    _subscriptionsContainer.IsVisible = false;
                    _ordersContainer.IsVisible = true;
                    
                    LoadOrders();
                }
                else
                {
                    _progressBar.IsVisible = false;
                    _ordersContainer.IsVisible = false;
                    _productsScroller.IsVisible = false;
                    _balanceContainer.IsVisible = false;
                    _subscriptionsContainer.IsVisible = false;
                    _loginButton.IsVisible = true;
                }
            });
        }

        /// <summary>
        /// Builds the balance tab only when the configured display type is BALANCE_OVERVIEW; any
        /// other type falls back to the orders tab. Credits are read synchronously from the
        /// manager, so the indicator shown here is hidden again before this method returns.
        /// </summary>
        private void SwitchToBalance()
        {
            if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BalanceDisplayType == AppConfig.EvletroTicketingConfiguration.BalanceDisplayType.BALANCE_OVERVIEW)
            {
                _progressBar.IsVisible = true;
                _tabView.SetActiveTab(2);
                UpdateToolbar();
                if (_ticketingManager.IsSignedIn())
                {
                    _loginButton.IsVisible = false;
                    _productsScroller.IsVisible = false;
                    _ordersContainer.IsVisible = false;
                    _subscriptionsContainer.IsVisible = false;
                    _balanceContainer.IsVisible = true;
                    // Cleared on every call, because refresh also calls SwitchToBalance and would
                    // otherwise stack a second balance cell. With an empty credit dictionary the
                    // tab stays blank and no hint is shown.
                    _balanceContainer.Children.Clear();

                    Dictionary<string, int> credits = _ticketingManager.GetUserCredits();
                    
                    if (credits.Count > 0)
                    {
                        // The whole credit dictionary goes into one balance object. Selecting the
                        // cell sends ITEM_SELECTED with this object as the TICKETS parameter,
                        // which OnCommandTriggered routes to ShowCreditProduct.
                        EvletroTicketingOrderViewModel viewModel = new EvletroTicketingOrderViewModel(new EvletroTicketingCurrentBalance(credits))
                        {
                            ViewModelListener = this
                        };
                        
                        // Only the cell's View is placed in the grid, directly and not inside a
                        // ListView.
                        EvletroTicketingBalanceViewCell cell = EvletroTicketingBalanceViewCell.CreateInstance();
                        cell.BindingContext = viewModel;
                        _balanceContainer.Children.Add(cell.View);
                    }

                    _progressBar.IsVisible = false;
                }
                else
                {
                    _progressBar.IsVisible = false;
                    _ordersContainer.IsVisible = false;
                    _balanceContainer.IsVisible = false;
                    _productsScroller.IsVisible = false;
                    _subscriptionsContainer.IsVisible = false;
                    _loginButton.IsVisible = true;
                }
            } else
            {
                // fallback to orders if user wants to hide the balance
                SwitchToOrders();
            }
        }

        /// <summary>
        /// Builds the subscriptions tab when the configuration enables subscriptions and falls back
        /// to orders otherwise. Subscriptions are fetched asynchronously through a success callback
        /// and a failure callback, and each callback moves its work to the main thread.
        /// </summary>
        private void SwitchToSubscriptions()
        {
            if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_ShowSubscriptions)
            {
                _subscriptionsHintText.IsVisible = false;
                _progressBar.IsVisible = true;
                _tabView.SetActiveTab(3);
                UpdateToolbar();
                if (_ticketingManager.IsSignedIn())
                {
                    _loginButton.IsVisible = false;
                    _productsScroller.IsVisible = false;
                    _ordersContainer.IsVisible = false;
                    _balanceContainer.IsVisible = false;
                    // Cleared before the request and again when the result arrives, so leftover
                    // cells never mix with new ones. Because Clear also removes the hint label,
                    // both the empty case and the error case add it back.
                    _subscriptionsContainer.Children.Clear();
                    _subscriptionsContainer.IsVisible = true;
                    
                    _ticketingManager.GetSubscriptions(delegate(List<EvletroTicketingSubscriptionTicket> subscriptions)
                    {
                        MainThreadHelper.InvokeOnMainThread(delegate()
                        {
                            _subscriptionsContainer.Children.Clear();
                            foreach (EvletroTicketingSubscriptionTicket ticket in subscriptions)
                            {
                                EvletroTicketingSubscriptionViewModel viewModel = new EvletroTicketingSubscriptionViewModel(ticket)
                                {
                                    ViewModelListener = this
                                };

                                EvletroTicketingSubscriptionView cell = EvletroTicketingSubscriptionView.CreateInstance();
                                cell.BindingContext = viewModel;
                                _subscriptionsContainer.Children.Add(cell.View);
                            }

                            _progressBar.IsVisible = false;

                            // With zero subscriptions the loop adds nothing, the indicator is
                            // hidden, and the localized empty hint becomes the container's only
                            // child.
                            if (subscriptions.Count == 0)
                            {
                                _subscriptionsHintText.Text = I18n.I18n.Get("EvletroTicketing_Hint_Empty_Subscriptionlist");
                                _subscriptionsHintText.IsVisible = true;
                                _subscriptionsContainer.Children.Add(_subscriptionsHintText); 
                            }
                        });
                    }, delegate(object sender, EventArgs e)
                    {
                        MainThreadHelper.InvokeOnMainThread(delegate()
                        {
                            // A message is shown only when the failing sender is an
                            // AbstractEvletroTicketingRequest, which can build the error. For any
                            // other sender the indicator is simply hidden and the container stays
                            // empty.
                            if (sender is AbstractEvletroTicketingRequest request)
                            {
                                EvletroTicketingError error = request.CreateEvletroTicketingError();
                                _subscriptionsHintText.Text = error.GetMessage();
                                _subscriptionsHintText.IsVisible = true;
                                _subscriptionsContainer.Children.Add(_subscriptionsHintText);
                            }

                            _progressBar.IsVisible = false;
                        });
                    });
                }
                else
                {
                    _progressBar.IsVisible = false;
                    _ordersContainer.IsVisible = false;
                    _balanceContainer.IsVisible = false;
                    _productsScroller.IsVisible = false;
                    _subscriptionsContainer.IsVisible = false;
                    _loginButton.IsVisible = true;
                }
            } else
            {
                SwitchToOrders();
            }
        }

        /// <summary>
        /// Opens the purchase page for the product that tops up a given balance type; a null lookup
        /// result does nothing. A parent product opens only if it is listed and not restricted to
        /// the journey planner. Anything that is not a parent product is treated as a child product
        /// and opened with predefined data unless it is journey-planner-only.
        /// </summary>
        private void ShowCreditProduct(string balanceType)
        {
            AbstractEvletroTicketingProduct creditProduct = _ticketingManager.FindCreditProductByBalanceType(balanceType);

            if (creditProduct != null)
            {
                if (creditProduct is EvletroTicketingParentProduct)
                {
                    EvletroTicketingParentProduct parentProduct = (EvletroTicketingParentProduct)creditProduct;

                    if (parentProduct.IsVisibleInProductList && !parentProduct.IsOnlyFromJourneyPlanner)
                    {
                        // The second argument of PushAsync is the animated flag, so the transition
                        // is animated only on iOS.
                        Navigation.PushAsync(new EvletroTicketingProductPage()
                        {
                            Product = (EvletroTicketingParentProduct)creditProduct
                        }, Device.RuntimePlatform == Device.iOS);
                    }
                }
                else
                {
                    // Purchase source is set to List, the child product is preselected, and the
                    // value may be changed on the product page.
                    EvletroTicketingProductData predefinedData = new EvletroTicketingProductData
                    {
                        PurchaseSource = PurchasedFromValues.List
                    };

                    var childProduct = (EvletroTicketingChildProduct)creditProduct;

                    if (!childProduct.IsOnlyFromJourneyPlanner)
                    {
                        predefinedData.ChildProduct = childProduct;
                        predefinedData.ValueChangeAllowed = true;

                        if (predefinedData != null)
                        {
                            Navigation.PushAsync(new EvletroTicketingProductPage()
                            {
                                PredefinedProductData = predefinedData
                            }, Device.RuntimePlatform == Device.iOS);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs no sign-in and runs without main-thread wrapping, so it is called from the UI
        /// thread or from handlers that have already moved there. An already loaded list is reused;
        /// only a missing or empty layout triggers a load, and a forced reload happens only through
        /// RefreshClick.
        /// </summary>
        private void SwitchToProducts()
        {
            _tabView.SetActiveTab(0);
            UpdateToolbar();
            _progressBar.IsVisible = false;
            _loginButton.IsVisible = false;
            _balanceContainer.IsVisible = false;
            _ordersContainer.IsVisible = false;
            _subscriptionsContainer.IsVisible = false;

            _productsScroller.IsVisible = true;
            if (_currentProductListLayout == null || _currentProductListLayout.Children.Count == 0)
            {
                LoadProductList(false);
            }
        }
        
        /// <summary>
        /// Returns at once if a load is already running. Otherwise, on a background task, it may
        /// put a balance cell at the top of the list, adds the tickets from GetPurchasedTickets,
        /// and then asks the manager for a fresh order list. That result arrives later through
        /// OnOrderListLoaded or a ListOrders error.
        /// </summary>
        private void LoadOrders()
        {
            if (_isOrderListRefreshing)
            {
                return;
            }
            _isOrderListRefreshing = true;

            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _ordersHintText.IsVisible = false;

                // The indicator appears only when the orders tab is showing; a refresh started
                // from elsewhere runs without it.
                if (_tabView.CurrentTab == 1)
                {
                    _progressBar.IsVisible = true;
                }

                _segments.Clear();
            });

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // In BALANCE_OVERVIEW_ON_EMPTY_ORDERLIST mode the balance appears inside the
                    // order list, but only when HasCredit finds a positive total.
                    if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BalanceDisplayType == AppConfig.EvletroTicketingConfiguration.BalanceDisplayType.BALANCE_OVERVIEW_ON_EMPTY_ORDERLIST)
                    {
                        Dictionary<string, int> credits = _ticketingManager.GetUserCredits();
                        
                        if (HasCredit(credits))
                        {
                            MainThreadHelper.InvokeOnMainThread(() =>
                            {
                                _segments.SetBalanceInList(new EvletroTicketingCurrentBalance(credits));
                            });
                        }
                    }

                    var tickets = _ticketingManager.GetPurchasedTickets();
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        AddOrdersToList(tickets);
                        // Hidden early only when there are tickets to show. With zero tickets the
                        // indicator stays until the network result or error arrives.
                        if (tickets.Count > 0)
                        {
                            _progressBar.IsVisible = false;
                        }
                    });

                    // The request is made when the device has internet access or there are no
                    // tickets to show. Offline with at least one ticket, no request is sent, so
                    // the flag and the indicator are cleared right here because no completion
                    // event will follow.
                    if (DependencyService.Get<INetworkInformation>(DependencyFetchTarget.NewInstance).HasInternetAccess() || tickets == null || tickets.Count == 0)
                    {
                        _ticketingManager.LoadOrderList(-1);
                    } else
                    {
                        _isOrderListRefreshing = false;
                        MainThreadHelper.InvokeOnMainThread(() => _progressBar.IsVisible = false);
                    }
                }
                catch (ArgumentException exception)
                {
                    EvletroLogger.w("EvletroTicketingPage - Error loading purchased tickets!", exception);
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        _isOrderListRefreshing = false;
                        _progressBar.IsVisible = false;
                        DisplayAlert(I18n.I18n.Get("Information"),
                            I18n.I18n.Get("EvletroTicketing_Error_ListOrders"), I18n.I18n.Get("Ok"));
                    });
                }
            });

        }

        /// <summary>
        /// True only when there is at least one entry and the values add up to more than zero. For
        /// example {A:0, B:3} gives true, while {A:0, B:0} and {A:5, B:-5} both give false.
        /// </summary>
        private bool HasCredit(Dictionary<string, int> credits)
        {
            if (credits.Count > 0 && credits.Values.Sum() > 0)
            {
                // user has credit in account -> show cell
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sorts each order into one of three segments. An order with a barcode goes to active if
        /// its validity is Valid or to future if it is Future. Everything else goes to recent,
        /// including a Valid order without a barcode. Separator visibility is fixed once, after all
        /// the additions.
        /// </summary>
        private void AddOrdersToList(List<EvletroTicketingPurchasedTicket> orders)
        {
            foreach (var order in orders)
            {
                if (order.Barcode != null && order.GetValidity() == EvletroTicketingPurchasedTicket.TicketValidity.Valid)
                {
                    _segments.AddToSegment("EvletroTicketing_Orders_ActiveOrders", order);
                } else if (order.Barcode != null && order.GetValidity() == EvletroTicketingPurchasedTicket.TicketValidity.Future)
                {
                    _segments.AddToSegment("EvletroTicketing_Orders_FutureOrders", order);
                } else
                {
                    _segments.AddToSegment("EvletroTicketing_Orders_RecentOrders", order);
                }
            }

            _segments.FixSeparatorVisibility();
        }

        /// <summary>
        /// Shows the indicator only if the products tab is current, detaches the old layout's click
        /// handler, and empties the scroller. The manager then answers through OnProductListLoaded
        /// or a ListProducts error, and forceReload is passed on to it unchanged.
        /// </summary>
        private void LoadProductList(bool forceReload)
        {
            if (_tabView.CurrentTab == 0)
            {
                _progressBar.IsVisible = true;
            }
            
            if (_currentProductListLayout != null)
            {
                _currentProductListLayout.OnProductClicked -= ProductListLayout_OnProductClicked;
            }
            
            _productsScroller.Content = null;
            _productsScroller.IsVisible = true;

            _ticketingManager.LoadProductList(forceReload);
        }

        /// <summary>
        /// Hides the progress dialog opened by the toolbar's change-payment action and opens the
        /// returned URL in a web view page.
        /// </summary>
        private void TicketingManager_OnChangePaymentMethodRequestFinished(object sender, string url)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                HideProgressDialog();
                Navigation.PushAsync(new EvletroTicketingWebViewPage("ChangePaymentMethod") { Url = url }, Device.RuntimePlatform == Device.iOS);
            });
        }
        
        /// <summary>
        /// Handles errors by process type. Local-checkout ticket errors are dropped unless they are
        /// barcode refresh-time errors. Sign-in errors go to the login dialog. Product and order
        /// list errors replace or annotate their tab. Ticket retrieval errors stop the download
        /// indicator. Add-to-cart errors are ignored, and everything else is shown as an alert.
        /// </summary>
        private void TicketingManager_OnTicketingError(object sender, EvletroTicketingError error)
        {
            // A RefreshBarcodeTimeError passes this test. Its process matches none of the later
            // named branches, so it reaches the final branch and is shown to the user.
            if (error.ProcessType == EvletroTicketingError.Process.PROCESS_GET_TICKET_FOR_LOCALCHECKOUT && error.ErrorType != EvletroTicketingError.ErrorTypes.RefreshBarcodeTimeError)
            {
                // this error can be ignored for our use-case
                return;
            }

            if (error.ProcessType == EvletroTicketingError.Process.SignIn)
            {
                if (_loginPage != null)
                {
                    // Puts the login dialog back to idle with the message. If no dialog is open,
                    // the error is dropped.
                    _loginPage.SetDialogState(LoginPage.IDLE_STATE, error.GetMessage());
                }
                return;
            } else if (error.ProcessType == EvletroTicketingError.Process.ListProducts)
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // Clearing first removes any layout still shown, so only the error label
                    // remains in the scroller.
                    _productsScroller.Content = null;
                    if (_tabView.CurrentTab == 0)
                    {
                        _progressBar.IsVisible = false;
                    }

                    Label errorLabel = new Label
                    {
                        Margin = EvletroThickness.Thickness(20, 60, 20, 20),
                        HorizontalOptions = LayoutOptions.Center,
                        Text = error.GetMessage()
                    };
                    
                    errorLabel.SetAutomationProperties("EvletroTicketingPage.Label.ProductsError");

                    _productsScroller.Content = errorLabel;
                    errorLabel.Focus();
                });
            }
            else if (error.ProcessType == EvletroTicketingError.Process.ListOrders)
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    if (_tabView.CurrentTab == 1)
                    {
                        _progressBar.IsVisible = false;
                    }

                    // The hint is used when no orders are listed or the error is an authorization
                    // error. Otherwise an alert appears only if the orders tab is current. For
                    // example, with 3 orders listed, a network error and the products tab open,
                    // nothing is shown, but the refresh flag is still cleared.
                    if (_segments == null || _segments.CountOfOrders == 0 || error.ErrorType == EvletroTicketingError.ErrorTypes.Authorization)
                    {
                        _ordersHintText.Text = error.GetMessage();
                        _ordersHintText.IsVisible = true;
                        _ordersHintText.Focus();
                    } else if (_tabView.CurrentTab == 1)
                    {
                        DisplayAlert(I18n.I18n.Get("Information"), error.GetMessage(),
                            I18n.I18n.Get("Ok"));                            
                    }

                    _isOrderListRefreshing = false;
                });
            }
            else if (error.ProcessType == EvletroTicketingError.Process.TicketRetrieve)
            {
                EvletroTicketingOrderViewModel viewModel = null;
                // Data carries the ticket whose retrieval failed and is used to find its row, so
                // that row's download indicator can be turned off.
                if (error.Data != null)
                {
                    viewModel = _segments.FindViewModelForOrder((EvletroTicketingPurchasedTicket)error.Data);
                }
                
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    if (viewModel != null)
                    {
                        viewModel.IsDownloadProgressVisible = false;
                    }

                    DisplayAlert(I18n.I18n.Get("Information"), error.GetMessage(), I18n.I18n.Get("Ok"));
                });
            } else if (error.ProcessType != EvletroTicketingError.Process.PROCESS_ADD_TO_SHOPPING_CART)
            {
                // All unknown errors are forwarded to the user.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    HideProgressDialog();
                    DisplayAlert(I18n.I18n.Get("Information"), error.GetMessage(), I18n.I18n.Get("Ok"));
                });
            }
        }

        /// <summary>
        /// Applies the manager's loaded order list: it removes the orders reported as deleted, adds
        /// the returned ones, and then decides whether to show the empty-list hint.
        /// </summary>
        private void TicketingManager_OnOrderListLoaded(object sender, OrderListLoadedEventArgs e)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                if (_tabView.CurrentTab == 1)
                {
                    _progressBar.IsVisible = false;
                }
                
                foreach (EvletroTicketingPurchasedTicket order in e.DeletedPurchasedTickets)
                {
                    _segments.RemoveOrder(order);
                }
                    
                AddOrdersToList(e.Orders);

                _isOrderListRefreshing = false;

                // The empty hint is suppressed in ON_EMPTY_ORDERLIST mode when the user has
                // credit, because LoadOrders then lists the balance cell. For example, with no
                // orders and credits {X:2}, HasCredit is true and the hint stays hidden. Display
                // types not named here always hide it.
                if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BalanceDisplayType == AppConfig.EvletroTicketingConfiguration.BalanceDisplayType.BALANCE_OVERVIEW ||
                    AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BalanceDisplayType == AppConfig.EvletroTicketingConfiguration.BalanceDisplayType.BALANCE_OVERVIEW_NEVER ||
                    (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BalanceDisplayType == AppConfig.EvletroTicketingConfiguration.BalanceDisplayType.BALANCE_OVERVIEW_ON_EMPTY_ORDERLIST && !HasCredit(_ticketingManager.GetUserCredits())))
                {
                    if (_segments.CountOfOrders == 0)
                    {
                        _ordersHintText.IsVisible = true;
                        _ordersHintText.Text = I18n.I18n.Get("EvletroTicketing_Hint_Empty_Orderlist");
                        // The return keeps the hint visible; otherwise the line after the if hides
                        // it.
                        return;
                    }
                }

                _ordersHintText.IsVisible = false;
            });
        }

        /// <summary>
        /// The toolbar swaps the account item for the sign-in item, and the current tab is rebuilt,
        /// which for order, balance and subscription tabs shows the login button.
        /// </summary>
        private void TicketingManager_OnSignOut(object sender, EventArgs e)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                UpdateToolbar();
                ReloadCurrentTab();
            });
        }

        /// <summary>
        /// Closes the modal login page and drops the reference, so later sign-in errors do not
        /// address a closed dialog. The toolbar and current tab are then rebuilt for the signed-in
        /// state.
        /// </summary>
        private void TicketingManager_OnSignIn(object sender, string username)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                UpdateToolbar();
                if (_loginPage != null)
                {
                    _loginPage.Navigation.PopModalAsync();
                    _loginPage = null;
                }

                ReloadCurrentTab();
            });
        }
        
        /// <summary>
        /// Replaces the retrieved ticket's entry by removing it and adding it again, which can move
        /// it to another segment. For example, once it has a barcode and is Valid, it moves from
        /// recent to active. The list then scrolls to its first item, and any failure is only
        /// logged.
        /// </summary>
        private void TicketingManager_OnTicketRetrieved(object sender, EvletroTicketingPurchasedTicket retrievedTicket)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                try
                {
                    _segments.RemoveOrder(retrievedTicket);
                    AddOrdersToList(new List<EvletroTicketingPurchasedTicket>() {retrievedTicket});

                    object first = null;
                    // ItemsSource is enumerated through the non-generic interface to take the
                    // first item, which is left null when the list is empty.
                    var enumerator = _ordersListView.ItemsSource.GetEnumerator();
                    if(enumerator.MoveNext())
                    {
                        first = enumerator.Current;
                    }
                    _ordersListView.ScrollTo(first, ScrollToPosition.Start, true);
                }
                catch (Exception e)
                {
                    EvletroLogger.e("EvletroTicketingPage - could not update orderlist", e);
                }
            });
        }

        /// <summary>
        /// Runs the SwitchTo method for the current tab again; an index outside 0 to 3 does
        /// nothing.
        /// </summary>
        private void ReloadCurrentTab()
        {
            if (_tabView.CurrentTab == 0)
            {
                SwitchToProducts();
            }
            else if (_tabView.CurrentTab == 1)
            {
                SwitchToOrders();
            }
            else if (_tabView.CurrentTab == 2)
            {
                SwitchToBalance();
            }
            else if (_tabView.CurrentTab == 3)
            {
                SwitchToSubscriptions();
            }
        }

        /// <summary>
        /// Replaces the product layout with one built from the products grouped by category. Null
        /// arguments are turned into a ListProducts error with a generic message and sent through
        /// the error handler, which shows the error label.
        /// </summary>
        private void TicketingManager_OnProductListLoaded(object sender, ProductListLoadedEventArgs e)
        {
            EvletroLogger.d("TicketingManager_OnProductListLoaded");
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                if (_currentProductListLayout != null)
                {
                    _currentProductListLayout.OnProductClicked -= ProductListLayout_OnProductClicked;
                }
                _productsScroller.Content = null;
                
                if (_tabView.CurrentTab == 0)
                {
                    _progressBar.IsVisible = false;
                }

                if (e != null)
                {
                    _currentProductListLayout = new EvletroTicketingProductListLayout(e.ProductsByCategory);
                    _currentProductListLayout.OnProductClicked += ProductListLayout_OnProductClicked;
                    _productsScroller.Content = _currentProductListLayout;
                }
                else
                {                    
                    TicketingManager_OnTicketingError(this,
                        new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown)
                        {
                            ProcessType = EvletroTicketingError.Process.ListProducts,
                            MessageOverride = I18n.I18n.Get("EvletroTicketing_Error_ListProducts")
                        });
                }
            });
        }

        /// <summary>
        /// Journey-planner-only products ask whether to go to trips instead. On Yes, the trips
        /// section is selected and every page above the root of this navigation stack is removed.
        /// Looping from the top down keeps the remaining indices valid: a stack of 3 pages loses
        /// indices 2 and then 1.
        /// </summary>
        private async void ProductListLayout_OnProductClicked(object sender, EvletroTicketingParentProduct product)
        {
            if (product.IsOnlyFromJourneyPlanner)
            {
                bool goToTrips = await DisplayAlert(I18n.I18n.Get("Information"),
                    I18n.I18n.Get("EvletroTicketing_Hint_JourneyPlannerRequired"),
                    I18n.I18n.Get("Yes"),
                    I18n.I18n.Get("Cancel"));

                if (goToTrips)
                {
                    NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS, null);
                    for (int i = Navigation.NavigationStack.Count - 1; i > 0; i--)
                    {
                        Navigation.RemovePage(Navigation.NavigationStack[i]);
                    }
                }
            }
            else
            {
                // Other products open their product page, animated only on iOS.
                await Navigation.PushAsync(new EvletroTicketingProductPage()
                {
                    Product = product
                }, Device.RuntimePlatform == Device.iOS ? true : false);
            }
        }

        /// <summary>
        /// Removes all seven handlers added in OnNavigatedTo, so manager events raised while the
        /// page is hidden do not reach it.
        /// </summary>
        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);
            _ticketingManager.OnChangePaymentMethodRequestFinished -= TicketingManager_OnChangePaymentMethodRequestFinished;
            _ticketingManager.OnProductListLoaded -= TicketingManager_OnProductListLoaded;
            _ticketingManager.OnSignIn -= TicketingManager_OnSignIn;
            _ticketingManager.OnSignOut -= TicketingManager_OnSignOut;
            _ticketingManager.OnOrderListLoaded -= TicketingManager_OnOrderListLoaded;
            _ticketingManager.OnTicketRetrieved -= TicketingManager_OnTicketRetrieved;
            _ticketingManager.OnTicketingError -= TicketingManager_OnTicketingError;
        }
        
        /// <summary>
        /// Unlike ReloadCurrentTab, products force a reload from the manager, and orders call
        /// LoadOrders directly, which does nothing if a load is still running. Balance and
        /// subscriptions are rebuilt through their SwitchTo methods.
        /// </summary>
        private void RefreshClick()
        {
            if (_tabView.CurrentTab == 0)
            {
                LoadProductList(true);
            }
            else if (_tabView.CurrentTab == 1)
            {
                LoadOrders();
            }
            else if (_tabView.CurrentTab == 2)
            {
                SwitchToBalance();
            }
            else if (_tabView.CurrentTab == 3)
            {
                SwitchToSubscriptions();
            }
        }

        /// <summary>
        /// Matches the accessibility text of the reload item to the current tab and falls back to a
        /// generic label for any other index.
        /// </summary>
        private string GetRefreshTextForAccessibility()
        {
            if (_tabView.CurrentTab == 0)
            {
                return I18n.I18n.Get("Accessibility_Ticketing_RefreshProductList");
            } else if (_tabView.CurrentTab == 1)
            {
                return I18n.I18n.Get("Accessibility_Ticketing_RefreshOrderList");
            } else if (_tabView.CurrentTab == 2)
            {
                return I18n.I18n.Get("Accessibility_Ticketing_RefreshBalance");
            } else if (_tabView.CurrentTab == 3)
            {
                return I18n.I18n.Get("Accessibility_Ticketing_RefreshSubscriptions");
            }

            return I18n.I18n.Get("Refresh");
        }

        /// <summary>
        /// Rebuilt on every tab switch and every sign-in change, so the reload item's accessibility
        /// text follows the tab and the second item follows the sign-in state. Reload is always the
        /// first item.
        /// </summary>
        protected override void UpdateToolbar()
        {
            var list = new List<EvletroToolbarItem>();

            var item = new EvletroToolbarItem("toolbar_reload", "toolbar_reload", RefreshClick, ToolbarItemOrder.Primary);
            item.SetAutomationProperties("EvletroTicketingPage.Toolbar.Reload", GetRefreshTextForAccessibility());
            list.Add(item);

            if (_ticketingManager.IsSignedIn())
            {
                item = new EvletroToolbarItem("toolbar_signout", "toolbar_signout", async () =>
                {
                    // A cancel button is offered only on iOS; elsewhere it is null.
                    string cancel = null;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        cancel = I18n.I18n.Get("Cancel");
                    }

                    // The action sheet returns the chosen button's text, or null when dismissed.
                    // Choices are compared against the same localized strings, so the matching
                    // works in any language.
                    string action = await DisplayActionSheet("", cancel, null, I18n.I18n.Get("EvletroTicketing_EditUseraccount"), I18n.I18n.Get("EvletroTicketing_ChangePaymentMethod"), I18n.I18n.Get("EvletroTicketing_SignOut"));
                    if (action != null)
                    {
                        if (I18n.I18n.Get("EvletroTicketing_SignOut").Equals(action))
                        {
                            _ticketingManager.SignOut();
                        }
                        else if (I18n.I18n.Get("EvletroTicketing_ChangePaymentMethod").Equals(action))
                        {
                            // The progress dialog is hidden again in the payment-method handler or
                            // in the error handler's final branch.
                            ShowProgressDialog();
                            _ticketingManager.StartChangePaymentMethodRequest();
                        }
                        else if (I18n.I18n.Get("EvletroTicketing_EditUseraccount").Equals(action))
                        {
                            await Navigation.PushAsync(new EvletroTicketingWebViewPage("EditAccount"), Device.RuntimePlatform == Device.iOS ? true:false);
                        }
                    }
                }, ToolbarItemOrder.Primary);
                item.SetAutomationProperties("EvletroTicketingPage.Toolbar.Signout", I18n.I18n.Get("Accessibility_Ticketing_AccountSettings"));
                list.Add(item);
            }
            else
            {
                item = new EvletroToolbarItem("toolbar_signin", "toolbar_signin", () => { ShowLoginDialog(); },
                    ToolbarItemOrder.Primary);
                item.SetAutomationProperties("EvletroTicketingPage.Toolbar.Signin", I18n.I18n.Get("Accessibility_Ticketing_Signin"));
                list.Add(item);
            }

            ToolbarHelper.UpdateToolbar(this, list);
            base.UpdateToolbar();
        }

        /// <summary>
        /// Handles commands from the item view models. ITEM_SELECTED with a balance object opens
        /// the credit product for the balance type in VALUE, and with anything else opens ticket
        /// detail. CANCEL_SUBSCRIPTION asks for confirmation before calling the manager. DOWNLOAD
        /// starts retrieving the ticket.
        /// </summary>
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            if (EvletroCommandAction.ITEM_SELECTED.Equals(cmd.CommandAction))
            {
                if (cmd.GetParameter(EvletroCommandParameter.TICKETS) is EvletroTicketingCurrentBalance)
                {
                    ShowCreditProduct((string)cmd.GetParameter(EvletroCommandParameter.VALUE));
                } else
                {
                    ShowTicketDetail((EvletroTicketingPurchasedTicket)cmd.GetParameter(EvletroCommandParameter.TICKETS));
                }
            } else if (EvletroCommandAction.CANCEL_SUBSCRIPTION.Equals(cmd.CommandAction))
            {
                EvletroTicketingSubscriptionTicket ticket = (EvletroTicketingSubscriptionTicket) cmd.GetParameter(EvletroCommandParameter.TICKETS);
                
                string positiveLabel = I18n.I18n.Get("EvletroTicketing_CancelSubscription");
                string message = I18n.I18n.Get("EvletroTicketing_Hint_CancelSubscription");
                ShowAlertDialog(I18n.I18n.Get("EvletroTicketing_CancelSubscription"), message, positiveLabel, I18n.I18n.Get("Close"), delegate(string action)
                {
                    // Only the confirm label proceeds; "Close" or dismissing the dialog does
                    // nothing.
                    if (positiveLabel.Equals(action))
                    {
                        ShowPleaseWait();

                        _ticketingManager.CancelSubscription(ticket.AboId, delegate(object s, EventArgs args)
                        {
                            MainThreadHelper.InvokeOnMainThread(delegate()
                            {
                                HidePleaseWait();
                                ShowAlertDialog(I18n.I18n.Get("EvletroTicketing_CancelSubscription"),
                                    I18n.I18n.Get("EvletroTicketing_CancelSubscription_Success"), I18n.I18n.Get("Ok"),
                                    delegate ()
                                    {
                                        // Refreshes whichever tab is current when the success
                                        // dialog closes, normally subscriptions, so the cancelled
                                        // entry is reloaded.
                                        RefreshClick();
                                    });
                            });
                        }, delegate(object s, EventArgs args)
                        {
                            MainThreadHelper.InvokeOnMainThread(delegate()
                            {
                                HidePleaseWait();
                                ShowAlertDialog(I18n.I18n.Get("Error"),
                                I18n.I18n.Get("EvletroTicketing_Error_CancelSubscription"), I18n.I18n.Get("Ok"), null);
                            });
                        });
                    }
                });
            } else if (EvletroCommandAction.DOWNLOAD.Equals(cmd.CommandAction))
            {
                EvletroTicketingPurchasedTicket ticket = (EvletroTicketingPurchasedTicket)cmd.GetParameter(EvletroCommandParameter.TICKETS);
                // The result arrives through OnTicketRetrieved, or a TicketRetrieve
                // error.
                _ticketingManager.RetrieveTicket(ticket);
            }
        }

        /// <summary>
        /// A null ticket is ignored. The detail page is pushed through the NavigationManager
        /// instance rather than this page's own Navigation.
        /// </summary>
        private async void ShowTicketDetail(EvletroTicketingPurchasedTicket ticket)
        {
            if (ticket == null)
            {
                return;
            }
            
            EvletroTicketingDetailPage nextPage = EvletroTicketingDetailPage.CreateInstance();
            nextPage.Order = ticket;
            await NavigationManager.Instance.PushAsync(nextPage);
        }
    }
}
