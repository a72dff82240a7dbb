/*
 * Tests the ticket shop three ways: the ticketing manager's buying path against the shop on the
 * shared planner server fixture, one custom option view on its own, and the shop pages through the
 * app host. The constructor points the process-wide ticketing config at the fixture's server, and
 * xUnit builds a new instance for every test. Manager events feed TaskCompletionSource objects,
 * and Wait blocks on them, so the asynchronous steps are checked in order: products, sign-in, the
 * unpaid purchase, then the paid one. The shop's PaymentAccepted flag is server state shared by
 * the collection and is reset in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.Evletro.Common.Efa.EvletroTicketing;
using Com.Evletro.Common.Efa.EvletroTicketing.Args;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Util;
using Tests.Servers;
using Xamarin.Forms;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// The ticket shop: the app's ticketing manager against the shop stand-in on a free loopback
    /// port, and the shop's pages on the started app. The stand-in's payment never goes through.
    /// </summary>
    [Collection("Planner server")]
    public class TicketShopTests : IClassFixture<PlannerServer>
    {
        readonly PlannerServer _servers;

        public TicketShopTests(PlannerServer servers)
        {
            _servers = servers;
            // This replaces the whole ticketing configuration object, so any earlier value is gone
            // before each test.
            AppConfig.Instance.EvletroTicketingConfig = new AppConfig.EvletroTicketingConfiguration
            {
                EvletroTicketing_BaseUrl = servers.Server.BaseUrl + "ticketing",
                EvletroTicketing_VU_System = "test"
            };
        }

        /// <summary>
        /// Task.Wait returns false after 30 s and the assertion fails with "no answer". A faulted
        /// task makes Wait throw an AggregateException instead.
        /// </summary>
        static T Wait<T>(TaskCompletionSource<T> done)
        {
            Assert.True(done.Task.Wait(30000), "no answer");
            return done.Task.Result;
        }

        [Fact]
        public void OrderWithoutPaymentComesBackUnpaidAndGivesNoTicket()
        {
            var manager = new EvletroTicketingManager();
            var products = new TaskCompletionSource<ProductListLoadedEventArgs>();
            var signedIn = new TaskCompletionSource<string>();
            var unpaid = new TaskCompletionSource<EvletroTicketingPSD2Data>();
            var completed = new TaskCompletionSource<bool>();
            // TrySetResult keeps only the first value, so an event that fires again does not
            // throw.
            manager.OnProductListLoaded += (s, e) => products.TrySetResult(e);
            manager.OnSignIn += (s, user) => signedIn.TrySetResult(user);
            manager.PSD2AuthorizationRequired += (s, e) => unpaid.TrySetResult(e);
            manager.OnPurchaseCompleted += (s, e) => completed.TrySetResult(true);

            manager.LoadProductList(true);
            // This flattens every category, and Single fails unless exactly one product is named
            // "Einzelfahrt".
            var single = Wait(products).ProductsByCategory.Values.SelectMany(list => list).Single(p => p.Name == "Einzelfahrt");
            var twoZones = single.ChildProducts.Single(c => c.ConfigurableOptions["zones"].Value == "2");
            Assert.Equal(3.2f, twoZones.Price);

            manager.SignIn("erika", "geheim");
            Wait(signedIn);
            // The payment state stays inactive, so the confirmation page's check keeps its button off.
            Assert.False(manager.GetUserData(true, true).IsEligibleToPurchase(false));

            manager.PurchaseTickets(new List<EvletroTicketingShoppingCartItem> { new EvletroTicketingShoppingCartItem(twoZones) }, null);
            Assert.Contains("/ticketing/payment/", Wait(unpaid).PSPUrl);
            // The unpaid order must not have raised OnPurchaseCompleted by the time the PSD2 event
            // arrived.
            Assert.False(completed.Task.IsCompleted);
            // The order list stays empty, so the refused order produced no ticket.
            Assert.Empty(LoadOrders(manager));

            // Once the test itself lets payments through, an order is paid and is a ticket.
            _servers.Server.Shop.PaymentAccepted = true;
            try
            {
                // The one-zone child is used here so the paid ticket's SKU cannot be mistaken for
                // the earlier two-zone attempt.
                var oneZone = single.ChildProducts.Single(c => c.ConfigurableOptions["zones"].Value == "1");
                manager.PurchaseTickets(new List<EvletroTicketingShoppingCartItem> { new EvletroTicketingShoppingCartItem(oneZone) }, null);
                Wait(completed);
                var ticket = Assert.Single(LoadOrders(manager));
                Assert.Equal(oneZone.SKU, ticket.SKU);
                Assert.False(string.IsNullOrEmpty(ticket.TicketID));
            }
            finally
            {
                // This runs even when an assertion fails, so later tests in the collection again
                // see payments refused.
                _servers.Server.Shop.PaymentAccepted = false;
                manager.SignOut();
            }
        }

        static List<EvletroTicketingPurchasedTicket> LoadOrders(EvletroTicketingManager manager)
        {
            var orders = new TaskCompletionSource<List<EvletroTicketingPurchasedTicket>>();
            // The failure callback faults the task, so Wait throws at once rather than waiting out
            // the 30 s.
            manager.LoadOrderList(0, (request, args) => orders.TrySetResult(args.Orders), () => orders.TrySetException(new Exception("orders failed")));
            return Wait(orders);
        }

        /// <summary>
        /// A choice preset on a product page that lets it change keeps the tap that opens the
        /// picker.
        /// </summary>
        [Fact]
        public void PresetChoiceThatMayChangeStillOpensThePicker()
        {
            // The view is built against this application, which carries the LabelSmallStyle
            // resource. The finally block clears it so later tests start without it.
            Application.Current = new Application { Resources = { ["LabelSmallStyle"] = new Style(typeof(Label)) } };
            try
            {
                var option = new EvletroTicketingCustomOption("class", "SingleSelect", new List<string> { "1. Klasse;1", "2. Klasse;2" }, false, false);
                var view = new EvletroTicketingSingleSelectCustomOptionView(option);

                // The value "2" is the part after the semicolon in the second entry.
                view.SetPredefinedValue("2", null, true);

                // Assert.IsType requires the exact type ClickableLabel, and the label must still
                // hold at least one gesture recognizer after the preset.
                Assert.NotEmpty(Assert.IsType<ClickableLabel>(view.Children[0]).GestureRecognizers);
            }
            finally
            {
                Application.Current = null;
            }
        }

        /// <summary>
        /// On the app: a plain product's page shows its price, its cart shows it after signing in,
        /// and the purchase stays off while the payment state is inactive.
        /// </summary>
        [Fact]
        public void CartShowsTheChosenTicketAndHoldsThePurchaseWithoutPayment()
        {
            string screen = RunHost("menu", "tap Sidebar_TicketShop", "", "tap Einzelfahrt", "", "tap 4", "tap 2", "",
                "tap EVLETROTICKETING_NEXTBUTTON", "", "tap EVLETROTICKETING_SIGNIN", "type 1 erika", "type 2 geheim",
                "tap LOGINDIALOG_LOGIN", "", "", "tap 5", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            // LastIndexOf keeps only the last rendering of the product page. "3,20 €" is the 3.2
            // price in German formatting.
            Assert.Contains("3,20 €", screen.Substring(screen.LastIndexOf("[EvletroTicketingProductPage]")));
            // Only the last confirmation page is checked, which is the one shown after signing in.
            string cart = screen.Substring(screen.LastIndexOf("[EvletroTicketingConfirmationPage]"));
            Assert.Contains("Einzelfahrt 2 Zonen", cart);
            Assert.Contains("[switch: on]", cart);
            Assert.Contains("EVLETROTICKETING_PURCHASEBUTTON_TEMPLATE (disabled)", cart);
        }
    }
}
