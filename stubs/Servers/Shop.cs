// Stand-in for the ticket shop's REST service (protocol.md §7) under
// /ticketing/rest/<vu>/<version>/evletro/<op>: product list, tariff zones, user data, credit,
// payment data, orders. Payment never goes through: every order stays unpaid (no ticket) and the
// payment state stays inactive unless a test sets PaymentAccepted itself.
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
            public string Id, Token, Sku, Name;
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
                (p, z, p.Id + "-" + z, p.Name + " " + z + (z == 1 ? " Zone" : " Zonen"), Network.Price(p.Adult, z), Network.Price(p.Child, z))));

        public Reply Handle(Request r)
        {
            int i = Array.FindIndex(r.Segments, s => s.Equals("evletro", StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                return Reply.Text("<html><body><p>" + string.Join("/", r.Segments.Skip(1)) + "</p></body></html>", "text/html; charset=utf-8");
            var op = i + 1 < r.Segments.Length ? r.Segments[i + 1].ToLowerInvariant() : "";
            var inv = CultureInfo.InvariantCulture;
            switch (op)
            {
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
                                ["sku"] = c.sku, ["name"] = c.name, ["zones"] = c.zones, ["configurable_option_value"] = c.zones.ToString(inv),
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
                        return Reply.Json(new JsonArray(new JsonObject
                        {
                            ["customerId"] = "K" + Math.Abs(token.GetHashCode() % 100000), ["logpayId"] = PaymentAccepted ? "L" + Math.Abs(token.GetHashCode() % 100000) : null,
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
                        var body = r.Body.Length > 0 ? JsonNode.Parse(r.Body) : null;
                        var sku = body?["sku"]?.ToString() ?? Children().First().sku;
                        var child = Children().FirstOrDefault(c => c.sku == sku);
                        if (child.sku == null)
                            return Reply.Json(new JsonObject { ["message"] = "unknown product " + sku });
                        var order = new Order
                        {
                            Id = "O" + Interlocked.Increment(ref _counter), Token = token, Sku = sku, Name = child.name, Price = child.adult,
                            Created = DateTime.UtcNow, Paid = PaymentAccepted,
                        };
                        _orders.Add(order);
                        return Reply.Json(new JsonObject { ["id"] = order.Id, ["paid"] = order.Paid });
                    }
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
                                ["additionalData"] = o.Paid ? new JsonArray(new JsonObject { ["label"] = "ticketId", ["value"] = "T" + o.Id.Substring(1) }) : new JsonArray(),
                            }),
                        }).ToArray()));
                    }
                }
            return null;
        }
    }
}
