// Stand-in for the mobile-community report service (under /community/) and the
// push registration services (under /push/: the cloud-messaging profile service and the legacy
// push service). Users, reports, ratings, profiles and subscriptions are kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Evletro.Stubs.Servers
{
    public class Community
    {
        class Report
        {
            public int Id;
            public string Creator, Content, Type;
            public JsonArray References;
            public readonly Dictionary<string, double> Ratings = new Dictionary<string, double>();
        }

        class PushProfile
        {
            public string Id, Token;
            public int Type;
            public bool Active = true;
            public readonly List<string> Items = new List<string>();
            public readonly List<JsonNode> Filters = new List<JsonNode>();
        }

        readonly StandInServer _server;
        readonly HashSet<string> _users = new HashSet<string>();
        readonly List<Report> _reports = new List<Report>();
        readonly Dictionary<string, PushProfile> _profiles = new Dictionary<string, PushProfile>();
        int _counter;

        public Community(StandInServer server)
        {
            _server = server;
        }

        static JsonNode Body(Request r)
        {
            try { return JsonNode.Parse(r.Body); } catch (Exception) { return null; }
        }

        /// <summary>Reads a property whatever the case of its name (the app's reader ignores case).</summary>
        static JsonNode Get(JsonNode node, string name) =>
            (node as JsonObject)?.FirstOrDefault(p => p.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;

        #region Reports
        public Reply Handle(Request r)
        {
            var body = Body(r);
            var user = Get(body, "UserId")?.ToString();
            lock (_reports)
            {
                switch (r.Last)
                {
                    case "registerUserId":
                        if (string.IsNullOrEmpty(user))
                            return Reply.Json(new JsonObject { ["Code"] = 1, ["Error"] = "UserId missing" });
                        return Reply.Json(new JsonObject { ["Code"] = _users.Add(user) ? 0 : 13 });
                    case "showReports":
                    {
                        var types = r.Query.All("type").Select(t => t.ToUpperInvariant()).ToList();
                        var reports = _reports.Where(x => types.Count == 0 || types.Contains(x.Type)).Select(x => (JsonNode)ReportJson(x, user)).ToArray();
                        return Reply.Json(new JsonObject { ["Reports"] = new JsonArray(reports), ["Code"] = 0 });
                    }
                    case "getReportDetails":
                    {
                        int id = int.TryParse(Get(body, "ReportId")?.ToString(), out var v) ? v : -1;
                        var report = _reports.FirstOrDefault(x => x.Id == id);
                        if (report == null)
                            return Reply.Json(new JsonObject { ["Code"] = 12, ["Error"] = "no report " + id });
                        var json = ReportJson(report, user);
                        var references = json["References"];
                        json.Remove("References");
                        json["Code"] = 0;
                        if (references != null)
                            json["References"] = references;
                        return Reply.Json(json);
                    }
                    case "createReport":
                    {
                        var many = Get(body, "Reports") as JsonArray;
                        var created = (many?.ToList() ?? new List<JsonNode> { body }).Select(b => Create(user, b)).ToList();
                        return Reply.Json(new JsonObject { ["ReportId"] = created.LastOrDefault(), ["Code"] = created.Count > 0 ? 0 : 1 });
                    }
                    case "createRating":
                    {
                        int id = int.TryParse(Get(body, "ReportId")?.ToString(), out var v) ? v : -1;
                        var report = _reports.FirstOrDefault(x => x.Id == id);
                        if (report == null || user == null)
                            return Reply.Json(new JsonObject { ["Code"] = 12, ["Error"] = "no report " + id });
                        report.Ratings[user] = double.TryParse(Get(body, "Value")?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
                        return Reply.Json(new JsonObject { ["Code"] = 0 });
                    }
                }
            }
            return null;
        }

        int Create(string user, JsonNode b)
        {
            var report = new Report
            {
                Id = ++_counter, Creator = user ?? Get(b, "UserId")?.ToString(), Content = Get(b, "Content")?.ToString() ?? "",
                Type = (Get(b, "Type")?.ToString() ?? "DISRUPTION").ToUpperInvariant(),
                References = Get(b, "References")?.DeepClone() as JsonArray ?? new JsonArray(),
            };
            _reports.Add(report);
            return report.Id;
        }

        /// <summary>
        /// Liability is the mean rating (0.5 before any rating). References come last and only when
        /// there are some: the app's reader needs both.
        /// </summary>
        static JsonObject ReportJson(Report x, string user)
        {
            var json = new JsonObject
            {
                ["Id"] = x.Id, ["Content"] = x.Content, ["Type"] = x.Type, ["AmountRatings"] = x.Ratings.Count,
                ["Liability"] = (x.Ratings.Count == 0 ? 0.5 : x.Ratings.Values.Average()).ToString("0.##", CultureInfo.InvariantCulture),
                ["Creator"] = (x.Creator != null && x.Creator == user) ? "true" : "false",
            };
            if (x.References.Count > 0)
                json["References"] = new JsonArray(x.References.Select(n => (JsonNode)new JsonObject
                {
                    ["Type"] = Get(n, "Type")?.ToString(),
                    ["Data"] = Get(n, "Data") is JsonValue v ? v.ToString() : Get(n, "Data")?.ToJsonString(),
                }).ToArray());
            return json;
        }
        #endregion

        #region Push registration
        /// <summary>
        /// Cloud messaging: Notification|Service/&lt;ch&gt;/{Register, Data, Update, Delete} and
        /// MessageBus|Service/&lt;ch&gt;/{Subscribe, Unsubscribe, AddFilter}/Service/&lt;pid&gt;;
        /// legacy: Push/Device/{Register, Update/&lt;id&gt;, Delete&lt;id&gt;} and
        /// Push/MessageBus/{Subscribe, Unsubscribe}/Service/&lt;id&gt;.
        /// </summary>
        public Reply HandlePush(Request r)
        {
            var s = r.Segments.Skip(1).ToArray();
            var body = Body(r);
            lock (_profiles)
            {
                var op = s.Length > 2 ? s[2] : "";
                var pid = r.Query["id"] ?? (s.Length > 3 ? s[s.Length - 1] : null);
                if (op.StartsWith("Delete") && op.Length > 6)
                {
                    pid = op.Substring(6);
                    op = "Delete";
                }
                _profiles.TryGetValue(pid ?? "", out var profile);
                switch (op)
                {
                    case "Register":
                    {
                        var token = (Get(body, "Token") ?? Get(body, "Reference"))?.ToString();
                        profile = _profiles.Values.FirstOrDefault(p => p.Token == token && token != null);
                        if (profile == null)
                        {
                            profile = new PushProfile { Id = (100 + _profiles.Count + 1).ToString(CultureInfo.InvariantCulture), Token = token };
                            _profiles[profile.Id] = profile;
                        }
                        profile.Type = int.TryParse((Get(body, "OsType") ?? Get(body, "Type"))?.ToString(), out var t) ? t : 0;
                        profile.Active = Get(body, "Active")?.ToString() != "false";
                        return Reply.Text(profile.Id);
                    }
                    case "Data":
                        return profile == null ? Reply.NotFound() : Reply.Json(new JsonObject
                        {
                            ["Token"] = profile.Token, ["Reference"] = profile.Token, ["Type"] = profile.Type, ["Active"] = profile.Active,
                        });
                    case "Update":
                        if (profile == null)
                            return Reply.Text("false");
                        if (Get(body, "Active") != null)
                            profile.Active = Get(body, "Active").ToString() == "true";
                        if (Get(body, "Token") != null)
                            profile.Token = Get(body, "Token").ToString();
                        return Reply.Text("true");
                    case "Delete":
                        if (profile != null)
                            _profiles.Remove(profile.Id);
                        return Reply.Text(profile != null ? "true" : "false");
                    case "Subscribe":
                    case "Unsubscribe":
                    case "AddFilter":
                    {
                        if (profile == null)
                            return Reply.Json(new JsonArray());
                        var items = Get(body, "Items") as JsonArray ?? body as JsonArray ?? new JsonArray();
                        var ids = items.Select(n => n?.ToString()).Where(n => n != null).ToList();
                        if (op == "Unsubscribe")
                            profile.Items.RemoveAll(i => ids.Contains(i) || ids.Any(id => i.EndsWith(id)));
                        else if (op == "Subscribe")
                            profile.Items.AddRange(ids.Where(i => !profile.Items.Contains(i)));
                        var filter = op == "Subscribe" ? Get(body, "Filter") : body;
                        if (filter != null && op != "Unsubscribe")
                            profile.Filters.Add(filter.DeepClone());
                        return Reply.Json(new JsonArray(ids.Select(i => (JsonNode)JsonValue.Create(i)).ToArray()));
                    }
                }
            }
            return null;
        }
        #endregion
    }
}
