/*
 * Builds a Xamarin.Forms page that lists the ticket options for one Trip, or hands the trip
 * straight to the ticketing manager when AppConfig enables direct purchase. The constructor
 * creates a TripTicketPageController, registers the page as its listener, and fills _rootLayout
 * with an optional header, an optional net-operator view and a ticket list. The Init methods rely
 * on _rootLayout, which CreatePageLayout creates. Navigation callbacks start a ticket sync on
 * first display. In direct-purchase mode they instead remove this page from the navigation stack.
 * The controller reports alerts back through OnCommandTriggered.
 */
using System;
using Evletro.Companion.Controller.Page;
using Evletro.Companion.Efa.Views.Tickets;
using Com.Evletro.Companion.Efa.Views.Tickets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.I18n;
using System.Collections.Generic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Commands;

namespace Com.Evletro.Companion.Template.Page
{
    public class TripTicketListPage : EvletroAnchorPage, PageControllerListener
    {
        /// <summary>
        /// CreateInstance builds whatever type this field holds, so assigning a subclass type makes
        /// the factory return that subclass; it must derive from this page and have a public
        /// constructor taking a Trip.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripTicketListPage);

        protected TripTicketPageController _tripTicketPageController;
        protected StackLayout _rootLayout;

        public static TripTicketListPage CreateInstance(Trip trip)
        {
            return (TripTicketListPage)Activator.CreateInstance(
                TEMPLATE_TYPE,
                new Object[]
                {
                    trip
                }
            );
        }

        public Trip Trip { get; protected set; }

        public static bool SUPPORTS_EMPTY_TICKETS = false;

        /// <summary>
        /// Sets the analytics name; the Trip-taking constructor chains here first.
        /// </summary>
        protected TripTicketListPage() : base()
        {
            _analyticsPageName = "TripTicketListPage";
        }

        public TripTicketListPage(Trip trip) : this()
        {
            Trip = trip;
            _tripTicketPageController = TripTicketPageController.CreateInstance(Trip);
            // Registering the page as listener routes controller commands, such as alert requests,
            // to OnCommandTriggered.
            _tripTicketPageController.ControllerListener = this;

            // Views are appended in call order, so they stack below the purchase row that
            // CreatePageLayout may already have added: header, then net-operator view, then the
            // ticket list.
            if (AppConfig.Instance.TicketListView_ShowHeader) { InitHeader(); }
            if (NetOperatorManager.Instance.HasTariffNetOperator(Trip)) { InitNetOperatorView(); }
            InitTicketList();
        }

        protected virtual void InitHeader()
        {
            TicketListHeaderView headerView = TicketListHeaderView.CreateInstance(Trip);
            _rootLayout.Children.Add(headerView);
        }

        protected virtual void InitNetOperatorView()
        {
            TicketListNetOperatorView netOperatorView = TicketListNetOperatorView.CreateInstance(Trip);
            _rootLayout.Children.Add(netOperatorView);
        }


        protected virtual void InitTicketList()
        {
            // Without direct purchase the configured list is used. A trip with via indices prefers
            // Ticket_List_For_Via; if that is null it falls back to Ticket_List. For example, two
            // via indices and no via list give Ticket_List.
            if (!AppConfig.Instance.Ticket_DirectlyPurchaseTicket)
            {
                string[] ticketList = null;
                if (this.Trip.ViaIndices != null && Trip.ViaIndices.Count > 0)
                {
                    ticketList = AppConfig.Instance.Ticket_List_For_Via;
                }
                if (ticketList == null)
                {
                    ticketList = AppConfig.Instance.Ticket_List;
                }

                TicketListView listView;
                if (ticketList != null && ticketList.Length > 0 && this.Trip != null)
                {
                    // A first entry beginning with "<" selects sectioned grouping, and tariff
                    // zones are then always shown. Otherwise the tickets are filtered by the list,
                    // and zones appear only when Ticket_List_ShowZones is set.
                    if (ticketList[0].StartsWith("<"))
                    {
                        listView = TicketListView.CreateInstance(_tripTicketPageController.GetSectionizedTickets(ticketList, Trip.Tickets), new List<string>(Trip.TariffZones));
                    }
                    else
                    {
                        List<string> zoneList = null;
                        if (AppConfig.Instance.Ticket_List_ShowZones)
                        {
                            zoneList = new List<string>(Trip.TariffZones);
                        }
                        listView = TicketListView.CreateInstance(_tripTicketPageController.GetFilteredTickets(ticketList, Trip.Tickets), zoneList);
                    }
                }
                else if (AppConfig.Instance.TicketListView_UsePartialTrips)
                {
                    // The trip is published under "current_trip" only while the list view is
                    // created, replacing any earlier value, and is removed right after.
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("current_trip", Trip);
                    listView = TicketListView.CreateInstance(_tripTicketPageController.GetPartialTripTickets(Trip), null);
                    GlobalDataManager.Instance.RemoveGlobalValue("current_trip");
                }
                else
                {
                    // With no usable ticket list and no partial trips, all of the trip's tickets
                    // are shown unfiltered.
                    List<string> zoneList = null;
                    if (AppConfig.Instance.Ticket_List_ShowZones)
                    {
                        zoneList = new List<string>(Trip.TariffZones);
                    }
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("current_trip", Trip);
                    listView = TicketListView.CreateInstance(Trip.Tickets, zoneList);
                    GlobalDataManager.Instance.RemoveGlobalValue("current_trip");
                }

                _rootLayout.Children.Add(listView);
            }
            else
            {
                // In direct-purchase mode the page shows only a centred wait message, because
                // OnNavigatedTo opens the product directly.
                Xamarin.Forms.Label waitLabel = new Xamarin.Forms.Label();
                waitLabel.Text = I18n.Get("Ticket_List_Please_Wait");
                _rootLayout.VerticalOptions= LayoutOptions.Center;
                _rootLayout.HorizontalOptions= LayoutOptions.Center;
                _rootLayout.Children.Add(waitLabel);
            }
        }

        protected override View CreatePageLayout()
        {
            _rootLayout = new StackLayout();

            Title = I18n.Get("Title_TripTicketListPage");

            // Add GenericPurchaseButton
            if (!AppConfig.Instance.Ticket_DirectlyPurchaseTicket && AppConfig.Instance.Ticket_ShowGenericPurchaseButton)
            {
                // The star column lets the label take the remaining width, and the auto column
                // sizes to the cart button.
                Grid layout = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = EvletroThickness.Thickness(16.0, 8.0, 14.0, 16.0)
                };
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                Label purchaseLabel = new Label {
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)Application.Current.Resources["LabelMediumStyle"],
                    Margin = EvletroThickness.Thickness(0.0, 0.0, 16.0, 0.0),
                    Text = I18n.Get("Ticket_List_GenericPurchase_Label")
                };
                purchaseLabel.SetAutomationProperties("TripTicketListPage.Label.Purchase");

                Button purchaseButton = new Xamarin.Forms.Button
                {
                    Image = (FileImageSource)ImageHelper.GetImageSource("shopping_cart", true),
                    HeightRequest = 60,
                    Padding = new Thickness(4.0),
                    Margin = EvletroThickness.Thickness(0.0, 0.0, 0.0, 0.0),
                    VerticalOptions = LayoutOptions.Center
                };
                purchaseButton.Clicked += PurchaseButton_Clicked;
                purchaseButton.SetAutomationProperties("TripTicketListPage.Button.Purchase");
                layout.Children.Add(purchaseLabel, 0, 0);
                layout.Children.Add(purchaseButton, 1, 0);

                _rootLayout.Children.Add(layout);
            }

            return _rootLayout;
        }

        private void PurchaseButton_Clicked(object sender, EventArgs e)
        {
            if (AppConfig.Instance.TicketingManager != null && this.Trip != null)
            {
                // Only the trip's first ticket is passed to the ticketing manager, together with
                // the whole trip.
                AppConfig.Instance.TicketingManager.ShowProduct(Trip.Tickets[0], Trip);
            }
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
            // A fresh navigation either syncs the trip's tickets through the controller or, in
            // direct-purchase mode, opens the first ticket's product right away.
            if (mode == NavigationMode.New)
            {
                if (!AppConfig.Instance.Ticket_DirectlyPurchaseTicket)
                {
                    _tripTicketPageController.TryToSyncTripTickets();
                }
                else if (AppConfig.Instance.TicketingManager != null)
                {
                    AppConfig.Instance.TicketingManager.ShowProduct(Trip.Tickets[0], Trip);
                }
            }
            else if (mode == NavigationMode.Back)
            {
                // In direct-purchase mode, coming back to this page pops it at once, so the user
                // never stays on the wait label.
                if (AppConfig.Instance.Ticket_DirectlyPurchaseTicket)
                {
                    NavigationManager.Instance.PopAsync();
                }
            }
        }

        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);
            // Moving forward in direct-purchase mode removes this page from the stack, so the back
            // stack skips it.
            if (mode == NavigationMode.New && AppConfig.Instance.Ticket_DirectlyPurchaseTicket)
            {
                Navigation.RemovePage(this);
            }
        }

        public virtual void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            // Only SHOW_ALERTDIALOG commands that carry a MESSAGE are handled; every other command
            // is ignored.
            if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_ALERTDIALOG) && cmd.HasParameter(EvletroCommandParameter.MESSAGE))
            {
                String message = (String)cmd.GetParameter(EvletroCommandParameter.MESSAGE);
                // The alert is dispatched to the main thread whatever thread the controller calls
                // from, and the returned task is not awaited.
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    await DisplayAlert(I18n.Get("Hint"), message, I18n.Get("Ok"));
                });
            }
        }
    }
}
