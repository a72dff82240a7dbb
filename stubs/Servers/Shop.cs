// Stand-in for the ticket shop's REST service under
// /ticketing/rest/<vu>/<version>/: sign-in token, and under evletro/ the product list, tariff zones,
// user data, credit, payment data, orders, ticket binding and subscriptions. Payment never goes
// through: every order stays unpaid (a payment page that never confirms, no ticket) and the payment
// state stays inactive unless a test sets PaymentAccepted itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace Evletro.Stubs.Servers
{
    public class Shop
    {
        class Order
        {
            public string Id, Token, Sku, Name, Device;
            public double Price;
            public DateTime Created;
            public bool Paid;
        }

        readonly StandInServer _server;
        readonly List<Order> _orders = new List<Order>();
        int _counter;

        /// <summary>Only a test's own call sets this; then the payment state is ACTIVE and new orders are paid.</summary>
        public bool PaymentAccepted { get; set; }

        /// <summary>Date format of the shop's timestamps (UTC).</summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        public Shop(StandInServer server)
        {
            _server = server;
        }

        Network N => _server.Network;

        /// <summary>Child products: one per number of zones, priced from the product table.</summary>
        IEnumerable<(Product parent, int zones, string sku, string name, double adult, double child)> Children() =>
            N.Products.SelectMany(p => Enumerable.Range(1, p.Adult.Length).Select(z =>
                (p, z, Network.Sku(p, z), p.Name + " " + z + (z == 1 ? " Zone" : " Zonen"), Network.Price(p.Adult, z), Network.Price(p.Child, z))));

        public Reply Handle(Request r)
        {
            int i = Array.FindIndex(r.Segments, s => s.Equals("rest", StringComparison.OrdinalIgnoreCase));
            if (i < 0 || i + 3 >= r.Segments.Length)
                return Reply.Text("<html><body><p>" + (r.After("payment") != null ? "Die Zahlung ist hier nicht möglich." : string.Join("/", r.Segments.Skip(1)))
                    + "</p></body></html>", "text/html; charset=utf-8");
            var op = string.Join("/", r.Segments.Skip(i + 3)).ToLowerInvariant();
            if (op.StartsWith("evletro/"))
                op = op.Substring(8);
            var inv = CultureInfo.InvariantCulture;
            JsonNode body;
            try { body = r.Body.Length > 0 ? JsonNode.Parse(r.Body) : null; } catch (Exception) { body = null; }
            switch (op)
            {
                case "integration/customer/token":
                {
                    // Sign-in stand-in: any user with a password gets a token.
                    var user = body?["username"]?.ToString();
                    if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(body?["password"]?.ToString()))
                        return Reply.Text("{\"message\":\"invalid credentials\"}", "application/json", 401);
                    return Reply.Json(JsonValue.Create(_server.Accounts.Issue(user)));
                }
                case "listproducts":
                {
                    var efaId = r.Query["efaId"];
                    var products = new JsonArray();
                    foreach (var p in N.Products.Where(p => efaId == null || p.Id == efaId))
                        products.Add(new JsonObject
                        {
                            ["sku"] = p.Id, ["name"] = p.Name, ["category"] = p.Category, ["efaId"] = p.Id, ["provider"] = N.Lines[0].OperatorCode,
                            ["description"] = p.Name + " im Netz " + N.Place.Name, ["configurable_option"] = "zones",
                            ["children"] = new JsonArray(Children().Where(c => c.parent == p).Select(c => (JsonNode)new JsonObject
                            {
                                ["sku"] = c.sku, ["efaId"] = c.sku, ["name"] = c.name, ["zones"] = c.zones, ["configurable_option_value"] = c.zones.ToString(inv),
                                ["price"] = c.adult.ToString("0.00", inv), ["priceChild"] = c.child.ToString("0.00", inv),
                            }).ToArray()),
                        });
                    var reply = Reply.Json(products);
                    reply.Headers["Last-Modified"] = DateTime.UtcNow.ToString("R");
                    return reply;
                }
                case "gettariffzones":
                {
                    var values = new JsonArray();
                    foreach (var a in N.Zones)
                        foreach (var b in N.Zones)
                            values.Add((Math.Abs(N.Zones.IndexOf(a) - N.Zones.IndexOf(b)) + 1).ToString(inv) + ";" + a.Id + ";" + b.Id);
                    // The app's reader matches "descriptor", "labels" and "values" as string values, hence an array.
                    return Reply.Json(new JsonArray("descriptor_zones", "labels", new JsonObject { ["label"] = new JsonArray("configurable_option", "zones") }, "values", values));
                }
            }
            var token = r.Authorization;
            if (token == null || !_server.Accounts.IsKnownToken(token))
                return Reply.Unauthorized();
            lock (_orders)
                switch (op)
                {
                    case "getuserdata":
                        // Every token gets the same fixed person and address here, and only the
                        // customer and payment ids depend on the token, unlike a real account
                        // service, which answers with the signed-in customer's own data.
                        return Reply.Json(new JsonArray(new JsonObject
                        {
                            ["customerId"] = "K" + Network.Hash(token) % 100000, ["logpayId"] = PaymentAccepted ? "L" + Network.Hash(token) % 100000 : null,
                            ["firstname"] = "Erika", ["lastname"] = "Muster", ["gender"] = "f", ["telephone"] = "", ["licensePlate"] = "", ["assignedTicketId"] = null,
                            ["addresses"] = new JsonArray(new JsonObject { ["firstname"] = "Erika", ["lastname"] = "Muster", ["street"] = "Postplatz 1", ["city"] = N.Place.Name, ["company"] = "" }),
                            ["logpay"] = new JsonObject
                            {
                                ["logpayState"] = PaymentAccepted ? "ACTIVE" : "INACTIVE", ["paymentMethod"] = PaymentAccepted ? "SEPA" : "", ["paymentLabel"] = PaymentAccepted ? "DE** **** 1234" : "",
                                ["logpayStateTime"] = DateTime.UtcNow.ToString(DateFormat, inv), ["code"] = 0,
                            },
                        }));
                    case "getusercredit":
                    {
                        double spent = _orders.Where(o => o.Token == token && o.Paid).Sum(o => o.Price);
                        return Reply.Json(new JsonArray(new JsonObject { ["credit"] = 0, ["spent"] = (int)Math.Round(spent * 100) }));
                    }
                    case "changepaymentdata":
                        return Reply.Json(new JsonArray("payment", r.BaseUrl + "ticketing/payment/unavailable"));
                    case "createorder":
                    {
                        var items = body?["items"] as JsonArray ?? new JsonArray(new JsonObject { ["sku"] = body?["sku"]?.ToString() ?? Children().First().sku, ["qty"] = 1 });
                        var created = new List<Order>();
                        foreach (var item in items)
                        {
                            var sku = item?["sku"]?.ToString();
                            var child = Children().FirstOrDefault(c => c.sku == sku);
                            if (child.sku == null)
                                return Reply.Json(new JsonObject { ["message"] = "unknown product " + sku, ["code"] = 1 });
                            int qty = int.TryParse(item?["qty"]?.ToString(), out var q) ? Math.Max(1, q) : 1;
                            for (int n = 0; n < qty; n++)
                                created.Add(new Order
                                {
                                    Id = "O" + Interlocked.Increment(ref _counter), Token = token, Sku = sku, Name = child.name, Price = child.adult,
                                    Created = DateTime.UtcNow, Paid = PaymentAccepted,
                                });
                        }
                        _orders.AddRange(created);
                        var answer = new JsonObject { ["id"] = created.Last().Id, ["paid"] = PaymentAccepted };
                        // Unpaid: the payment provider must confirm first, and its page never does.
                        if (!PaymentAccepted)
                        {
                            answer["pspUrl"] = r.BaseUrl + "ticketing/payment/" + created.Last().Id;
                            answer["pspData"] = created.Last().Id;
                        }
                        return Reply.Json(answer);
                    }
                    case "retrieveticket":
                    case "releaseticket":
                    {
                        var order = _orders.FirstOrDefault(o => o.Token == token && o.Paid && "T" + o.Id.Substring(1) == body?["ticketId"]?.ToString());
                        if (order == null)
                            return Reply.Json(new JsonObject { ["message"] = "unknown ticket", ["code"] = 2 });
                        if (op == "retrieveticket" && order.Device != null && order.Device != body?["deviceId"]?.ToString())
                            return Reply.Json(new JsonObject { ["message"] = "ticket is bound to another device", ["code"] = 3 });
                        order.Device = op == "retrieveticket" ? body?["deviceId"]?.ToString() : null;
                        return Reply.Json(new JsonObject { ["ticketId"] = "T" + order.Id.Substring(1), ["deviceId"] = order.Device });
                    }
                    case "listsubscriptions":
                        // No subscription is ever listed, so the two subscription operations below
                        // always report the asked-for id as inactive.
                        return Reply.Json(new JsonArray());
                    case "cancelsubscription":
                    case "subscriptionstatus":
                        return Reply.Json(new JsonObject { ["aboId"] = body?["aboId"]?.ToString() ?? r.Query["aboId"], ["active"] = false, ["message"] = "no such subscription" });
                    case "listorders":
                    {
                        var list = _orders.Where(o => o.Token == token).OrderByDescending(o => o.Created).Take(r.Query.Int("limit", int.MaxValue));
                        return Reply.Json(new JsonArray(list.Select(o => (JsonNode)new JsonObject
                        {
                            ["id"] = o.Id, ["createdat"] = o.Created.ToString(DateFormat, inv),
                            ["products"] = new JsonArray(new JsonObject
                            {
                                ["name"] = o.Name, ["sku"] = o.Sku, ["efaId"] = o.Sku.Split('-')[0], ["provider"] = N.Lines[0].OperatorCode,
                                ["price"] = o.Price.ToString("0.00", inv),
                                ["device_id"] = o.Device,
                                ["additionalData"] = o.Paid ? new JsonArray(new JsonObject { ["label"] = "ticketId", ["value"] = "T" + o.Id.Substring(1) }) : new JsonArray(),
                            }),
                        }).ToArray()));
                    }
                }
            return null;
        }
    }
}
