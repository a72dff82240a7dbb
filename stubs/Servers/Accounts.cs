// Stand-in for the on-demand booking service, the profile/personalization
// service, the login servers (tokens issued here, 401 for unknown ones) and the
// vehicle-sharing rental service. State lives in memory for the life of the process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading;

namespace Evletro.Stubs.Servers
{
    public class Accounts
    {
        class Account
        {
            public string Name;
            public long Id;
            public readonly List<JsonObject> Trips = new List<JsonObject>();
            public readonly List<Rental> Rentals = new List<Rental>();
        }

        class Reservation
        {
            public string Code;
            public JsonObject Leg;
            public DateTime Expires, Frozen;
            public bool Booked, Cancelled;
        }

        class Rental
        {
            public string Code;
            public SharingVehicle Vehicle;
            public DateTime Start;
            public DateTime? End;
            public bool Paused;
        }

        readonly StandInServer _server;
        readonly ConcurrentDictionary<string, Account> _tokens = new ConcurrentDictionary<string, Account>();
        readonly ConcurrentDictionary<string, Account> _codes = new ConcurrentDictionary<string, Account>();
        readonly ConcurrentDictionary<string, Reservation> _reservations = new ConcurrentDictionary<string, Reservation>();
        readonly object _lock = new object();
        int _counter;

        public Accounts(StandInServer server)
        {
            _server = server;
        }

        string Next(string prefix) => prefix + Interlocked.Increment(ref _counter).ToString("00000", CultureInfo.InvariantCulture);

        static string Stamp(DateTime t) => t.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        static JsonNode Body(Request r)
        {
            try { return JsonNode.Parse(r.Body); } catch (Exception) { return null; }
        }

        Account Caller(Request r) => IsKnownToken(r.Authorization) ? _tokens[r.Authorization] : null;

        /// <summary>A new access token for a user signed in elsewhere (the ticket shop).</summary>
        public string Issue(string user)
        {
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = new Account { Name = user, Id = 4000 + Interlocked.Increment(ref _counter) };
            return token;
        }

        public bool IsKnownToken(string token) => token != null && !token.StartsWith("refresh:") && _tokens.ContainsKey(token);

        public bool IsRented(string vehicleId)
        {
            lock (_lock)
                return _tokens.Values.Distinct().Any(a => a.Rentals.Any(x => x.End == null && x.Vehicle.Id == vehicleId));
        }

        #region Login
        /// <summary>
        /// /login/authorize shows a sign-in page whose link goes to redirect_uri?code=…;
        /// /login/token exchanges a code (or a refresh token) for an access token;
        /// /login/userinfo answers for a known token only.
        /// </summary>
        public Reply HandleLogin(Request r)
        {
            switch (r.Last.ToLowerInvariant())
            {
                case "authorize":
                {
                    // Any redirect_uri is accepted and no client_id is checked, unlike an OAuth
                    // 2.0 authorization server, which checks the redirect against the client's
                    // registration before it hands out a code.
                    var code = Next("C");
                    _codes[code] = new Account { Name = r.Query["login_hint"] ?? "Fahrgast " + code.Substring(1), Id = 4000 + _counter };
                    var redirect = r.Query["redirect_uri"] ?? r.BaseUrl + "login/success";
                    var target = redirect + (redirect.Contains('?') ? "&" : "?") + "code=" + code + (r.Query["state"] != null ? "&state=" + Uri.EscapeDataString(r.Query["state"]) : "");
                    return Reply.Text("<html><body><h1>Anmelden</h1><p><a id=\"login\" href=\"" + WebUtility.HtmlEncode(target) + "\">Anmelden</a></p>"
                        + "<p><a href=\"" + WebUtility.HtmlEncode(redirect + (redirect.Contains('?') ? "&" : "?") + "error=access_denied") + "\">Abbrechen</a></p></body></html>", "text/html; charset=utf-8");
                }
                case "token":
                {
                    Account account = null;
                    var grant = r.Query["grant_type"];
                    if (grant == "refresh_token")
                        _tokens.TryGetValue("refresh:" + r.Query["refresh_token"], out account);
                    else if (r.Query["code"] != null)
                        _codes.TryRemove(r.Query["code"], out account);
                    if (account == null)
                        return Reply.Json(new JsonObject { ["error"] = "invalid_grant" });
                    var token = Guid.NewGuid().ToString("N");
                    var refresh = Guid.NewGuid().ToString("N");
                    // Tokens here never run out: expires_in and expires_at announce one hour, but
                    // IsKnownToken keeps accepting the token for the life of the process, unlike
                    // an OAuth 2.0 server, which rejects an expired access token.
                    _tokens[token] = account;
                    _tokens["refresh:" + refresh] = account;
                    // The id_token given back is the opaque access token itself, unlike OpenID
                    // Connect, where the id_token is a signed JWT carrying the user's claims.
                    return Reply.Json(new JsonObject
                    {
                        ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600, ["refresh_token"] = refresh,
                        ["id_token"] = token, ["expires_at"] = DateTimeOffset.Now.AddHours(1).ToUnixTimeSeconds(),
                    });
                }
                case "userinfo":
                {
                    var account = Caller(r);
                    return account == null ? Reply.Unauthorized() : Reply.Json(new JsonObject { ["screen_name"] = account.Name, ["sub"] = account.Id });
                }
                case "success":
                case "register":
                    return Reply.Text("<html><body><p>" + r.Last + "</p></body></html>", "text/html; charset=utf-8");
            }
            return null;
        }
        #endregion

        #region Profile and personalization
        public Reply HandleProfile(Request r)
        {
            var account = Caller(r);
            if (account == null)
                return Reply.Unauthorized();
            var path = string.Join("/", r.Segments.Skip(1));
            var method = r.Headers?["X-HTTP-Method"] ?? r.Method;
            lock (_lock)
            {
                if (path.StartsWith("Identity/OData/Profile", StringComparison.OrdinalIgnoreCase))
                {
                    var names = account.Name.Split(' ');
                    return Reply.Json(new JsonObject { ["value"] = new JsonArray(new JsonObject
                    {
                        ["ID"] = account.Id, ["Title"] = "", ["Email"] = "user" + account.Id + "@example.org", ["FirstName"] = names[0],
                        ["LastName"] = names.Length > 1 ? names[1] : "", ["Street1"] = "Postplatz 1", ["Street2"] = "", ["Postcode"] = "01067",
                        ["Locality"] = _server.Network.Place.Name, ["County"] = "", ["CountryCode"] = "DE", ["Birthday"] = "1990-01-01T00:00:00",
                    }) });
                }
                if (path.StartsWith("Personalization/BookingCancellation", StringComparison.OrdinalIgnoreCase))
                {
                    var ids = Body(r)?.AsArray().Select(n => n?.ToString()).ToList() ?? new List<string>();
                    foreach (var res in _reservations.Values.Where(v => ids.Contains(v.Code) || ids.Contains(v.Leg["reservationDetails"]?["recurringBookingId"]?.ToString())))
                    {
                        res.Cancelled = true;
                        account.Trips.RemoveAll(t => t["Key"]?.ToString() == res.Code);
                    }
                    return Reply.Text("true");
                }
                if (path.StartsWith("Personalization/Odata/TripSupplement", StringComparison.OrdinalIgnoreCase))
                    return Reply.Json(new JsonObject { ["value"] = new JsonArray(account.Trips.Select(t =>
                    {
                        var value = JsonNode.Parse(t["TripProperty"]?[0]?["Value"]?.ToString() ?? "{}");
                        return (JsonNode)new JsonObject
                        {
                            ["TripID"] = t["ID"]?.GetValue<long>(), ["Name"] = t["Name"]?.ToString(),
                            ["Data"] = "{\"journeys\":" + (value?["journeys"]?.ToJsonString() ?? "[]") + ",\"userInfo\":" + (value?["userInfo"]?.ToJsonString() ?? "[]") + "}",
                        };
                    }).ToArray()) });
                if (path.StartsWith("Personalization/Odata/Trip", StringComparison.OrdinalIgnoreCase))
                {
                    var open = path.IndexOf('(');
                    long id = open > 0 && long.TryParse(path.Substring(open + 1).TrimEnd(')'), out var v) ? v : -1;
                    if (method.Equals("DELETE", StringComparison.OrdinalIgnoreCase))
                    {
                        account.Trips.RemoveAll(t => t["ID"]?.GetValue<long>() == id);
                        return Reply.Text("");
                    }
                    if (r.Method == "POST")
                    {
                        var trip = Body(r) as JsonObject ?? new JsonObject();
                        var existing = account.Trips.FirstOrDefault(t => t["Key"]?.ToString() == trip["Key"]?.ToString());
                        long newId = existing?["ID"]?.GetValue<long>() ?? 8000 + Interlocked.Increment(ref _counter);
                        trip["ID"] = newId;
                        account.Trips.Remove(existing);
                        account.Trips.Add(trip);
                        return Reply.Json(new JsonObject { ["ID"] = newId });
                    }
                    var after = r.Query["$filter"];
                    var list = account.Trips.Where(t => after == null || string.CompareOrdinal(t["TripDate"]?.ToString() ?? "", after.Split(' ').Last().Trim('z', 'Z')) > 0)
                        .OrderBy(t => t["BookingDate"]?.ToString()).Skip(r.Query.Int("$skip", 0)).Take(r.Query.Int("$top", int.MaxValue));
                    return Reply.Json(new JsonObject { ["value"] = new JsonArray(list.Select(t => t.DeepClone()).ToArray()) });
                }
            }
            return null;
        }
        #endregion

        #region Booking on demand
        /// <summary>POSTs to /bod/ are told apart by the root key of their body; /bod/save stores a booked trip.</summary>
        public Reply HandleBooking(Request r)
        {
            if (r.Segments.Length > 1 && r.Segments[1].Equals("save", StringComparison.OrdinalIgnoreCase))
            {
                // The booked trip joins the booked-trips list of the account whose token the body carries.
                var saved = Body(r) as JsonObject;
                var token = saved?["token"]?.ToString().Split(' ').Last();
                if (saved == null || !IsKnownToken(token))
                    return Reply.Text("false");
                var data = new JsonObject { ["journeys"] = new JsonArray(saved["trip"]?.DeepClone()), ["userInfo"] = saved["userInfo"]?.DeepClone() };
                lock (_lock)
                    _tokens[token].Trips.Add(new JsonObject { ["ID"] = 8000L + Interlocked.Increment(ref _counter), ["Name"] = "JSON " + saved["booking_code"],
                        ["TripProperty"] = new JsonArray(new JsonObject { ["Value"] = data.ToJsonString() }) });
                return Reply.Text("true");
            }
            var body = Body(r) as JsonObject;
            var root = body?.FirstOrDefault().Key;
            var request = root != null ? body[root] as JsonObject : null;
            if (request == null)
                return Reply.Json(new JsonObject { ["errorMessage"] = "INVALID_REQUEST" });
            var code = request["reservationDetails"]?["reservationCode"]?.ToString();
            _reservations.TryGetValue(code ?? "", out var res);
            switch (root)
            {
                case "availabilityRequest":
                case "bookingJourneyRequest":
                    return Reply.Json(new JsonObject { [root.Replace("Request", "Response")] = Offer(request, root == "bookingJourneyRequest") });
                case "bookingReservationRequest":
                {
                    bool ok = res != null && !res.Cancelled && (res.Booked || DateTime.Now <= res.Expires);
                    if (ok)
                        res.Booked = true;
                    var answer = new JsonObject { ["ErrorMessage"] = ok ? "BOOKING_OK" : "BOOKING_FAILED" };
                    if (ok)
                        answer["reservationDetails"] = new JsonObject { ["reservationCode"] = code, ["bookingTimestamp"] = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) };
                    return Reply.Json(new JsonObject { ["bookingReservationResponse"] = answer });
                }
                case "updateRequest":
                    return Reply.Json(new JsonObject { ["updateResponse"] = res == null ? new JsonObject { ["ErrorMessage"] = "UNKNOWN_RESERVATION" }
                        : new JsonObject { ["legs"] = new JsonObject { ["origin"] = res.Leg["origin"]?.DeepClone(), ["destination"] = res.Leg["destination"]?.DeepClone() } } });
                case "cancelationRequest":
                {
                    bool ok = res != null && !res.Cancelled && DateTime.Now < res.Frozen;
                    if (ok)
                        res.Cancelled = true;
                    return Reply.Json(new JsonObject { ["cancelationResponse"] = new JsonObject { ["ErrorMessage"] = ok ? "CANCELLATION_OK" : "CANCELLATION_FAILED" } });
                }
            }
            return Reply.Json(new JsonObject { ["errorMessage"] = "UNKNOWN_OPERATION" });
        }

        /// <summary>
        /// Reserves the leg marked TripLegToBook: the vehicle comes up to 5 minutes early or late
        /// (fixed per stop and time), kept inside the requested time band.
        /// </summary>
        JsonObject Offer(JsonObject request, bool book)
        {
            var trip = request["trip"]?.DeepClone() as JsonObject;
            var legs = trip?["legs"] as JsonArray;
            var leg = legs?.OfType<JsonObject>().FirstOrDefault(l => l["TripLegToBook"]?.ToString() == "true") ?? legs?.OfType<JsonObject>().FirstOrDefault();
            if (leg == null)
                return new JsonObject { ["errorMessage"] = "NO_TRIP" };
            var dep = ParseTime(leg["origin"]?["departureTimePlanned"]);
            var arr = ParseTime(leg["destination"]?["arrivalTimePlanned"]);
            if (dep == null || arr == null)
                return new JsonObject { ["errorMessage"] = "NO_TIME" };
            int shift = (Network.Hash(leg["origin"]?["id"]?.ToString()) + dep.Value.Minute) % 11 - 5;
            var band = request["minMaxTimeBandGroup"];
            var earliest = ParseTime(band?["earliestDepartureTime"]);
            var latest = ParseTime(band?["latestArrivalTime"]);
            if (earliest != null && dep.Value.AddMinutes(shift) < earliest)
                shift = (int)(earliest.Value - dep.Value).TotalMinutes;
            // No vehicle comes earlier than it could be on its way.
            if (dep.Value.AddMinutes(shift) < DateTime.Now)
                shift = (int)Math.Ceiling((DateTime.Now - dep.Value).TotalMinutes);
            if (latest != null && arr.Value.AddMinutes(shift) > latest)
                shift = (int)(latest.Value - arr.Value).TotalMinutes;
            if ((earliest != null && dep.Value.AddMinutes(shift) < earliest) || dep.Value.AddMinutes(shift) < DateTime.Now)
                return new JsonObject { ["errorMessage"] = "NOT_AVAILABLE" };
            leg["origin"]["departureTimeEstimated"] = Stamp(dep.Value.AddMinutes(shift));
            leg["destination"]["arrivalTimeEstimated"] = Stamp(arr.Value.AddMinutes(shift));
            var res = new Reservation { Code = Next("R"), Leg = leg, Expires = DateTime.Now.AddMinutes(10), Frozen = dep.Value.AddMinutes(shift - 30), Booked = book };
            _reservations[res.Code] = res;
            var details = new JsonObject
            {
                ["reservationCode"] = res.Code, ["expiresAfter"] = Stamp(res.Expires), ["frozenAfter"] = Stamp(res.Frozen),
                ["reservationTimestamp"] = Stamp(DateTime.Now),
            };
            // A booking can be repeated: it opens a series of its own, or joins the one its
            // recurringBooking names, under that series' title.
            var recurring = request["recurringBooking"];
            if (book)
                details["recurringBookingId"] = recurring?["id"]?.ToString() ?? Next("S");
            if (book && recurring?["title"] != null)
                details["recurringBookingTitle"] = recurring["title"].ToString();
            leg["reservationDetails"] = details.DeepClone();
            var properties = leg["properties"] as JsonObject ?? new JsonObject();
            properties["reservationDetails"] = details;
            leg["properties"] = properties;
            return new JsonObject { ["trip"] = trip };
        }

        static DateTime? ParseTime(JsonNode n)
        {
            var s = n?.ToString();
            var formats = new[] { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssZ", "MM/dd/yyyy HH:mm:ss" };
            return s != null && DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : (DateTime?)null;
        }

        /// <summary>RJSON_TRANSFORM_REQUEST: the journeys of the body as planner trip XML.</summary>
        public Reply Transform(Request r)
        {
            var journeys = Body(r)?["transformRequest"]?["journeys"]?.AsArray();
            return Reply.Xml(_server.Efa.TripXml(journeys?.Select(j => j).ToList() ?? new List<JsonNode>()));
        }
        #endregion

        #region Vehicle-sharing rentals
        JsonObject RentalJson(Rental x, Account a)
        {
            var op = _server.Network.SharingOperators.First(o => o.Id == x.Vehicle.Operator);
            var station = _server.Network.SharingStations.FirstOrDefault(s => s.Id == x.Vehicle.Station);
            double lon = station?.Lon ?? x.Vehicle.Lon, lat = station?.Lat ?? x.Vehicle.Lat;
            int minutes = (int)Math.Ceiling(((x.End ?? DateTime.Now) - x.Start).TotalMinutes);
            return new JsonObject
            {
                ["code"] = x.Code, ["lockCode"] = (Network.Hash(x.Code) % 10000).ToString("0000"),
                ["startingTime"] = Stamp(x.Start), ["endingTime"] = x.End != null ? Stamp(x.End.Value) : null, ["isPaused"] = x.Paused,
                ["origin"] = new JsonObject { ["id"] = station?.Id ?? x.Vehicle.Id, ["name"] = station?.Name ?? x.Vehicle.Model, ["coordinates"] = new JsonArray(lon, lat) },
                ["destination"] = null,
                ["vehicle"] = new JsonObject { ["id"] = x.Vehicle.Id, ["operatorId"] = op.Id, ["operatorName"] = op.Name },
                ["costs"] = new JsonObject { ["currency"] = "EUR", ["price"] = Math.Round(minutes * 0.1, 2) },
            };
        }

        public Reply HandleSharing(Request r)
        {
            var account = Caller(r);
            if (account == null)
                return Reply.Unauthorized();
            var body = Body(r);
            var net = _server.Network;
            var vehicleId = body?["vehicle"]?["id"]?.ToString();
            var vehicle = net.SharingVehicles.FirstOrDefault(v => v.Id == vehicleId);
            var code = body?["rentalCode"]?.ToString();
            lock (_lock)
            {
                var rental = account.Rentals.FirstOrDefault(x => x.Code == code && x.End == null);
                switch (r.Last)
                {
                    case "State":
                    {
                        var op = net.SharingOperators.FirstOrDefault(o => o.Id == vehicle?.Operator);
                        string status = vehicle == null ? "unknown" : account.Rentals.Any(x => x.End == null && x.Vehicle == vehicle) ? "return" : IsRented(vehicle.Id) ? "occupied" : "ok";
                        return Reply.Json(new JsonObject { ["state"] = new JsonObject
                        {
                            ["vehicle"] = new JsonObject { ["id"] = vehicleId, ["operatorId"] = body?["vehicle"]?["operatorId"]?.ToString(), ["operatorName"] = op?.Name },
                            ["status"] = status, ["type"] = vehicle?.Type,
                        } });
                    }
                    case "Rent":
                    case "StartRental":
                    {
                        if (vehicle == null || IsRented(vehicle.Id))
                            return SystemMessage(vehicle == null ? "unknown" : "occupied");
                        var started = new Rental { Code = Next("M"), Vehicle = vehicle, Start = DateTime.Now };
                        account.Rentals.Add(started);
                        return Reply.Json(new JsonObject { ["rental"] = RentalJson(started, account) });
                    }
                    case "Open":
                        return rental == null ? SystemMessage("unknown_rental") : Reply.Json(new JsonObject { ["rental"] = RentalJson(rental, account) });
                    case "PauseRent":
                    case "UnpauseRent":
                    {
                        if (rental == null)
                            return SystemMessage("unknown_rental");
                        rental.Paused = r.Last == "PauseRent";
                        var key = rental.Paused ? "pauseRental" : "unpauseRental";
                        return Reply.Json(new JsonObject { [key] = new JsonObject { ["code"] = rental.Code, [rental.Paused ? "pause" : "unpause"] = true } });
                    }
                    case "ActiveRentals":
                    case "HistoricRentals":
                    {
                        var op = body?["operatorID"]?.ToString();
                        var list = account.Rentals.Where(x => (x.End == null) == (r.Last == "ActiveRentals") && (op == null || x.Vehicle.Operator == op));
                        return Reply.Json(new JsonObject { ["bookings"] = new JsonArray(list.Select(x => (JsonNode)RentalJson(x, account)).ToArray()) });
                    }
                }
            }
            return null;
        }

        static Reply SystemMessage(string code) => Reply.Json(new JsonObject
        {
            ["systemMessage"] = new JsonObject { ["type"] = "error", ["module"] = "rental", ["code"] = code, ["message"] = code }
        });
        #endregion
    }
}
