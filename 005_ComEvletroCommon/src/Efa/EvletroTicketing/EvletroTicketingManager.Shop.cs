using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Com.Evletro.Common.Efa.EvletroTicketing.Args;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.EvletroTicketing.Requests;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.EvletroTicketing
{
    /// <summary>
    /// The shop operations of the ticket pages: signing in and out, the product catalogue, the
    /// orders (tickets) of the user, buying, credits, subscriptions and moving a ticket between
    /// devices. Requests run in the background; results come back through the events (or the
    /// given callbacks), failures through OnTicketingError. Catalogue and orders are kept for all
    /// managers of the app.
    /// </summary>
    public partial class EvletroTicketingManager
    {
        private const string DEVICE_ID_KEY = "EvletroTicketing_DeviceId";

        private static List<EvletroTicketingParentProduct> _products;
        private static readonly List<EvletroTicketingPurchasedTicket> _purchasedTickets = new List<EvletroTicketingPurchasedTicket>();

        public event EventHandler<string> OnSignIn;
        public event EventHandler OnSignOut;
        public event EventHandler<ProductListLoadedEventArgs> OnProductListLoaded;
        public event EventHandler<OrderListLoadedEventArgs> OnOrderListLoaded;
        public event EventHandler OnPurchaseCompleted;
        public event EventHandler OnCreditCharged;
        public event EventHandler<EvletroTicketingPSD2Data> PSD2AuthorizationRequired;
        public event EventHandler<string> OnChangePaymentMethodRequestFinished;
        public event EventHandler<EvletroTicketingPurchasedTicket> OnTicketRetrieved;
        public event EventHandler OnTicketReleased;

        #region account

        public bool IsSignedIn()
        {
            return Token != null;
        }

        /// <summary>
        /// Asks the shop for the user's token (POST integration/customer/token with username and
        /// password; the answer is the token as a JSON string) and keeps it.
        /// </summary>
        public void SignIn(string username, string password)
        {
            JObject body = new JObject { { "username", username }, { "password", password } };
            Run(new EvletroTicketingOperationRequest("integration/customer/token", null, EvletroTicketingError.Process.SignIn, body), request =>
            {
                string token = request.Answer?.Type == JTokenType.String ? (string)request.Answer : (string)request.Answer?["token"];
                if (string.IsNullOrEmpty(token))
                {
                    OnTicketingError?.Invoke(this, new EvletroTicketingError(EvletroTicketingError.ErrorTypes.TokenSaving) { ProcessType = EvletroTicketingError.Process.SignIn });
                    return;
                }
                ProfileManager.Instance.AddAppSetting(TOKEN_KEY, token);
                ResetUserData();
                OnSignIn?.Invoke(this, username);
            });
        }

        public void SignOut()
        {
            ProfileManager.Instance.RemoveAppSetting(TOKEN_KEY);
            ResetUserData();
            OnSignOut?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forgets what is known of the user (data, credits, tickets); the catalogue stays.
        /// </summary>
        public void ResetUserData()
        {
            _userData = null;
            _userCredits = null;
            lock (_purchasedTickets)
            {
                _purchasedTickets.Clear();
            }
        }

        /// <summary>
        /// Gets the address of the payment provider's page where the user changes the payment
        /// method; OnChangePaymentMethodRequestFinished gets it.
        /// </summary>
        public void StartChangePaymentMethodRequest()
        {
            Run(new EvletroTicketingChangePaymentMethodRequest(Token), request =>
                OnChangePaymentMethodRequestFinished?.Invoke(this, request.LogPayURL));
        }

        /// <summary>
        /// Takes the shop's clock from its Date header, then calls done (also when it fails).
        /// </summary>
        public void SyncServerTime(Action done = null)
        {
            EvletroTicketingHeadRequest request = new EvletroTicketingHeadRequest();
            request.OnRequestFinished += (sender, e) => done?.Invoke();
            request.OnRequestFailed += (sender, e) => done?.Invoke();
            request.StartRequest();
        }

        #endregion

        #region catalogue

        /// <summary>
        /// Loads the products sold on the date (today by default), only the one with the EFA id
        /// when given, and hands them grouped by category to OnProductListLoaded; null there means
        /// the catalogue could not be loaded. Without forceReload a loaded catalogue is reused.
        /// </summary>
        public void LoadProductList(bool forceReload, string efaId = null, DateTime? date = null)
        {
            if (!forceReload && efaId == null && _products != null)
            {
                OnProductListLoaded?.Invoke(this, GroupByCategory(_products));
                return;
            }
            EvletroTicketingListProductsRequest request = new EvletroTicketingListProductsRequest(efaId, date ?? DateTime.Now);
            request.OnRequestFinished += (sender, e) =>
            {
                if (efaId == null)
                {
                    _products = request.Products;
                }
                OnProductListLoaded?.Invoke(this, GroupByCategory(request.Products));
            };
            request.OnRequestFailed += (sender, e) =>
            {
                OnTicketingError?.Invoke(this, request.CreateEvletroTicketingError());
                OnProductListLoaded?.Invoke(this, null);
            };
            request.StartRequest();
        }

        /// <summary>
        /// Visible products by category, categories in name order.
        /// </summary>
        public static ProductListLoadedEventArgs GroupByCategory(List<EvletroTicketingParentProduct> products)
        {
            var byCategory = new SortedDictionary<EvletroTicketingProductCategory, List<EvletroTicketingParentProduct>>(
                Comparer<EvletroTicketingProductCategory>.Create((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCulture)));
            foreach (EvletroTicketingParentProduct product in products)
            {
                if (!byCategory.TryGetValue(product.Category, out List<EvletroTicketingParentProduct> list))
                {
                    list = new List<EvletroTicketingParentProduct>();
                    byCategory.Add(product.Category, list);
                }
                list.Add(product);
            }
            return new ProductListLoadedEventArgs { ProductsByCategory = byCategory };
        }

        /// <summary>
        /// The loaded catalogue; loads it (and waits) when none is known.
        /// </summary>
        private List<EvletroTicketingParentProduct> Products()
        {
            if (_products == null)
            {
                EvletroTicketingListProductsRequest request = new EvletroTicketingListProductsRequest(null, DateTime.Now);
                if (RunAndWait(request))
                {
                    _products = request.Products;
                }
            }
            return _products ?? new List<EvletroTicketingParentProduct>();
        }

        /// <summary>
        /// The product that tops up the balance of that type: one whose credit info charges it
        /// (or whose sku is it); parents are tried before their children. Null when none.
        /// </summary>
        public AbstractEvletroTicketingProduct FindCreditProductByBalanceType(string balanceType)
        {
            foreach (EvletroTicketingParentProduct parent in Products())
            {
                if (ChargesBalance(parent, balanceType))
                {
                    return parent;
                }
                EvletroTicketingChildProduct child = parent.ChildProducts.FirstOrDefault(c => ChargesBalance(c, balanceType));
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }

        private static bool ChargesBalance(AbstractEvletroTicketingProduct product, string balanceType)
        {
            return product.CreditProductInfo?.ChargeSKU != null && (balanceType == product.CreditProductInfo.ChargeSKU || balanceType == product.SKU);
        }

        /// <summary>
        /// What is needed to buy the ticket again: its product (by sku) and the custom options it
        /// was bought with. Null when the product is no longer sold.
        /// </summary>
        public EvletroTicketingProductData ConvertOrderToProductData(EvletroTicketingPurchasedTicket order)
        {
            EvletroTicketingChildProduct child = Products().SelectMany(parent => parent.ChildProducts).FirstOrDefault(c => c.SKU == order.SKU);
            if (child == null)
            {
                return null;
            }
            EvletroTicketingProductData data = new EvletroTicketingProductData
            {
                ChildProduct = child,
                PurchaseSource = PurchasedFromValues.Historical
            };
            foreach (KeyValuePair<EvletroTicketingCustomOption, string> option in order.CustomOptions)
            {
                data.CustomOptions[child.GetCustomOption(option.Key.Name) ?? option.Key] = option.Value;
            }
            return data;
        }

        #endregion

        #region orders

        /// <summary>
        /// Loads the user's latest orders (limit; 0 or less for the configured number) and hands
        /// them to OnOrderListLoaded and finished (with the request); tickets known before but
        /// missing now are the deleted ones.
        /// </summary>
        public void LoadOrderList(int limit, Action<object, OrderListLoadedEventArgs> finished = null, Action failed = null)
        {
            EvletroTicketingListOrdersRequest request = new EvletroTicketingListOrdersRequest(Token, limit);
            request.OnRequestFinished += (sender, e) =>
            {
                OrderListLoadedEventArgs args = new OrderListLoadedEventArgs { Orders = request.Orders };
                lock (_purchasedTickets)
                {
                    args.DeletedPurchasedTickets = _purchasedTickets.Where(known => !request.Orders.Contains(known)).ToList();
                    if (limit <= 0)
                    {
                        _purchasedTickets.Clear();
                    }
                    foreach (EvletroTicketingPurchasedTicket order in request.Orders)
                    {
                        _purchasedTickets.Remove(order);
                        _purchasedTickets.Add(order);
                    }
                }
                OnOrderListLoaded?.Invoke(this, args);
                finished?.Invoke(request, args);
            };
            request.OnRequestFailed += (sender, e) =>
            {
                OnTicketingError?.Invoke(this, request.CreateEvletroTicketingError());
                failed?.Invoke();
            };
            request.StartRequest();
        }

        /// <summary>
        /// The user's tickets as last loaded.
        /// </summary>
        public List<EvletroTicketingPurchasedTicket> GetPurchasedTickets()
        {
            lock (_purchasedTickets)
            {
                return new List<EvletroTicketingPurchasedTicket>(_purchasedTickets);
            }
        }

        /// <summary>
        /// Orders the items, paid with the user's payment method. The shop may first want the
        /// user to confirm the payment (PSD2AuthorizationRequired); otherwise OnPurchaseCompleted.
        /// </summary>
        public void PurchaseTickets(List<EvletroTicketingShoppingCartItem> items, PurchasedFromValues? purchasedFrom)
        {
            Order(items, purchasedFrom, null, EvletroTicketingError.Process.Purchase, () => OnPurchaseCompleted?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Orders the item paid with the user's credits.
        /// </summary>
        public void PurchaseCreditTicket(EvletroTicketingShoppingCartItem item, PurchasedFromValues? purchasedFrom)
        {
            Order(new List<EvletroTicketingShoppingCartItem> { item }, purchasedFrom, "credit", EvletroTicketingError.Process.UseCredit, () =>
            {
                _userCredits = null;
                OnPurchaseCompleted?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Buys credits (the item is a credit product); OnCreditCharged when done.
        /// </summary>
        public void ChargeCredits(EvletroTicketingShoppingCartItem item)
        {
            Order(new List<EvletroTicketingShoppingCartItem> { item }, null, null, EvletroTicketingError.Process.BuyCredit, () =>
            {
                _userCredits = null;
                OnCreditCharged?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Posts {"sku" (first item), "items": [...], "purchasedFrom"?, "paymentMethod"?} to
        /// createorder. An answer with "pspUrl" asks for the user's confirmation first.
        /// </summary>
        private void Order(List<EvletroTicketingShoppingCartItem> items, PurchasedFromValues? purchasedFrom, string paymentMethod, EvletroTicketingError.Process process, Action completed)
        {
            JObject body = new JObject
            {
                { "sku", (string)items.FirstOrDefault()?.ToJSON()["sku"] },
                { "items", new JArray(items.Select(item => item.ToJSON())) }
            };
            if (purchasedFrom != null)
            {
                body.Add("purchasedFrom", purchasedFrom.Value.ToString());
            }
            if (paymentMethod != null)
            {
                body.Add("paymentMethod", paymentMethod);
            }
            EvletroTicketingCreateOrderRequest request = new EvletroTicketingCreateOrderRequest(Token) { Body = body };
            request.OnRequestFinished += (sender, e) =>
            {
                if (request.Answer is JObject answer && answer["pspUrl"] != null)
                {
                    PSD2AuthorizationRequired?.Invoke(this, new EvletroTicketingPSD2Data((string)answer["pspUrl"], (string)answer["pspData"]));
                    return;
                }
                completed();
            };
            request.OnRequestFailed += (sender, e) =>
            {
                EvletroTicketingError error = request.CreateEvletroTicketingError();
                error.ProcessType = process;
                OnTicketingError?.Invoke(this, error);
            };
            request.StartRequest();
        }

        #endregion

        #region tickets on this device

        /// <summary>
        /// Id of this installation, made on first use, that binds tickets to the device.
        /// </summary>
        public static string DeviceId
        {
            get
            {
                string id = ProfileManager.Instance.GetAppSetting(DEVICE_ID_KEY, null) as string;
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString("N");
                    ProfileManager.Instance.AddAppSetting(DEVICE_ID_KEY, id);
                }
                return id;
            }
        }

        /// <summary>
        /// Binds the ticket to this device (evletro/retrieveticket); OnTicketRetrieved with it.
        /// </summary>
        public void RetrieveTicket(EvletroTicketingPurchasedTicket ticket)
        {
            JObject body = new JObject { { "ticketId", ticket.TicketID }, { "deviceId", DeviceId } };
            Run(new EvletroTicketingOperationRequest("evletro/retrieveticket", Token, EvletroTicketingError.Process.TicketRetrieve, body), request =>
            {
                ticket.DeviceID = DeviceId;
                OnTicketRetrieved?.Invoke(this, ticket);
            });
        }

        /// <summary>
        /// Frees the ticket for another device (evletro/releaseticket); OnTicketReleased.
        /// </summary>
        public void ReleaseTicket(EvletroTicketingPurchasedTicket ticket)
        {
            JObject body = new JObject { { "ticketId", ticket.TicketID }, { "deviceId", DeviceId } };
            Run(new EvletroTicketingOperationRequest("evletro/releaseticket", Token, EvletroTicketingError.Process.TicketRelease, body), request =>
            {
                ticket.DeviceID = EvletroTicketingPurchasedTicket.DEVICEID_EMPTY;
                OnTicketReleased?.Invoke(this, EventArgs.Empty);
            });
        }

        #endregion

        #region subscriptions

        /// <summary>
        /// The user's subscriptions (evletro/listsubscriptions: an array of {aboId, createdAt,
        /// updatedAt, customerId, productSku, productName, aboFrom, aboUntil, ticketId, deviceId,
        /// status}).
        /// </summary>
        public void GetSubscriptions(Action<List<EvletroTicketingSubscriptionTicket>> loaded, Action<object, EventArgs> failed)
        {
            Run(new EvletroTicketingOperationRequest("evletro/listsubscriptions", Token, EvletroTicketingError.Process.GetUserContractsRequest), request =>
            {
                List<EvletroTicketingSubscriptionTicket> subscriptions = new List<EvletroTicketingSubscriptionTicket>();
                foreach (JObject item in (request.Answer as JArray) ?? new JArray())
                {
                    subscriptions.Add(new EvletroTicketingSubscriptionTicket
                    {
                        AboId = (string)item["aboId"],
                        CreateDatetime = ShopDate(item["createdAt"]),
                        UpdateDatetime = ShopDate(item["updatedAt"]),
                        CustomerId = (string)item["customerId"],
                        ProductSku = (string)item["productSku"],
                        ProductName = (string)item["productName"],
                        AboFrom = ShopDate(item["aboFrom"]),
                        AboUntil = ShopDate(item["aboUntil"]),
                        TicketId = (string)item["ticketId"],
                        DeviceId = (string)item["deviceId"],
                        Status = (string)item["status"]
                    });
                }
                loaded?.Invoke(subscriptions);
            }, failed);
        }

        /// <summary>
        /// Ends the subscription (evletro/cancelsubscription with {"aboId"}).
        /// </summary>
        public void CancelSubscription(string aboId, Action<object, EventArgs> cancelled, Action<object, EventArgs> failed)
        {
            Run(new EvletroTicketingOperationRequest("evletro/cancelsubscription", Token, EvletroTicketingError.Process.UnsubscribeContract, new JObject { { "aboId", aboId } }),
                request => cancelled?.Invoke(request, EventArgs.Empty), failed);
        }

        /// <summary>
        /// Whether the subscription still runs (evletro/subscriptionstatus?aboId=: {"active"} or
        /// {"status": "active"}).
        /// </summary>
        public void CheckSubscriptionStatus(string aboId, Action<bool> result, Action<object, EventArgs> failed)
        {
            var query = new Dictionary<string, string> { { "aboId", aboId } };
            Run(new EvletroTicketingOperationRequest("evletro/subscriptionstatus", Token, EvletroTicketingError.Process.GetUserContractsRequest, null, query), request =>
            {
                JToken answer = request.Answer;
                bool active = answer?["active"] != null ? (bool)answer["active"] : "active".Equals((string)answer?["status"], StringComparison.OrdinalIgnoreCase);
                result?.Invoke(active);
            }, failed);
        }

        #endregion

        #region running requests

        /// <summary>
        /// Starts the request; finished runs with it on success. A failure goes to
        /// OnTicketingError and to failed (when given).
        /// </summary>
        private void Run<T>(T request, Action<T> finished, Action<object, EventArgs> failed = null) where T : AbstractEvletroTicketingRequest
        {
            request.OnRequestFinished += (sender, e) => finished(request);
            request.OnRequestFailed += (sender, e) =>
            {
                OnTicketingError?.Invoke(this, request.CreateEvletroTicketingError());
                failed?.Invoke(request, e);
            };
            request.StartRequest();
        }

        private static DateTime? ShopDate(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            if (token.Type == JTokenType.Date)
            {
                return (DateTime)token;
            }
            return DateTime.TryParseExact((string)token, GetTicketingSystemDateTimeFormat(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime time)
                ? time
                : DateTime.TryParse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ? time : (DateTime?)null;
        }

        #endregion
    }
}
