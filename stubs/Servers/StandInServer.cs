// Stand-in for the app's servers: one HTTP host on 127.0.0.1 that dispatches every request to the
// service it names (journey planner, booking, profile, login, sharing, ticket shop, community,
// push, maps, remote config). Start it on a given port, or on a free one from tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Evletro.Stubs.Servers
{
    public sealed class StandInServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly ConcurrentDictionary<string, (DateTime at, Reply reply)> _postReplies = new ConcurrentDictionary<string, (DateTime, Reply)>();
        readonly Dictionary<string, Func<Request, Reply>> _services;

        public int Port { get; }
        /// <summary>http://127.0.0.1:port/ ; each service lies under its own prefix (README).</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
        public Network Network { get; }
        public Efa Efa { get; }
        public Accounts Accounts { get; }
        public Shop Shop { get; }
        public Community Community { get; }
        public MapsAndConfig Maps { get; }
        public TextWriter Log { get; set; } = Console.Out;

        public StandInServer(int port = 0, string dataFile = null)
        {
            Port = port > 0 ? port : FreePort();
            Network = Network.Load(dataFile);
            Efa = new Efa(this);
            Accounts = new Accounts(this);
            Shop = new Shop(this);
            Community = new Community(this);
            Maps = new MapsAndConfig(this);
            _services = new Dictionary<string, Func<Request, Reply>>(StringComparer.OrdinalIgnoreCase)
            {
                ["efa"] = Efa.Handle,
                ["bod"] = Accounts.HandleBooking,
                ["profile"] = Accounts.HandleProfile,
                ["login"] = Accounts.HandleLogin,
                ["sharing"] = Accounts.HandleSharing,
                ["ticketing"] = Shop.Handle,
                ["community"] = Community.Handle,
                ["push"] = Community.HandlePush,
                ["maps"] = Maps.HandleMaps,
                ["config"] = Maps.HandleConfig,
                ["static"] = Maps.HandleStatic,
            };
            _listener.Prefixes.Add(BaseUrl);
            _listener.Prefixes.Add("http://localhost:" + Port + "/");
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public StandInServer Start()
        {
            _listener.Start();
            Task.Run(Loop);
            return this;
        }

        public void Stop()
        {
            if (_listener.IsListening)
                _listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = new Request(context.Request);
                var reply = Answer(request);
                Log?.WriteLine(request.Method + " " + context.Request.RawUrl + " -> " + reply.Status);
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                foreach (var header in reply.Headers)
                    response.Headers[header.Key] = header.Value;
                if (request.Method != "HEAD")
                    response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            catch (Exception e)
            {
                Log?.WriteLine("ERROR " + context.Request.RawUrl + ": " + e);
                try { response.StatusCode = 500; } catch (Exception) { }
            }
            try { response.Close(); } catch (Exception) { }
        }

        /// <summary>
        /// A POST repeated with the same path, token and body within a second gets the first answer
        /// again: the app retries a POST 100 ms later when it got no 2xx.
        /// </summary>
        public Reply Answer(Request request)
        {
            if (request.Method != "POST")
                return Dispatch(request);
            var key = request.Path + "?" + string.Join("&", request.Query.Pairs.Where(p => !p.Key.StartsWith("itdLPxx_")).Select(p => p.Key + "=" + p.Value))
                + "|" + request.Authorization + "|" + request.Body;
            foreach (var old in _postReplies.Where(p => DateTime.Now - p.Value.at > TimeSpan.FromSeconds(1)).ToList())
                _postReplies.TryRemove(old.Key, out _);
            return _postReplies.GetOrAdd(key, k => (DateTime.Now, Dispatch(request))).reply;
        }

        Reply Dispatch(Request request)
        {
            // Journey-planner requests are found by their name, wherever the base URL puts them.
            if (request.Segments.Any(s => s.StartsWith("XML_", StringComparison.Ordinal) || s == "VELOC" || s == "RJSON_TRANSFORM_REQUEST"))
                return Efa.Handle(request);
            if (request.Segments.Length > 0 && _services.TryGetValue(request.Segments[0], out var service))
                return service(request) ?? Reply.NotFound();
            return Reply.NotFound();
        }
    }

    public sealed class Request
    {
        public string Method;
        public string Path;
        public string[] Segments;
        public Query Query;
        public string Body;
        public NameValueCollection Headers;
        public string BaseUrl;

        public Request(HttpListenerRequest request)
        {
            Method = request.HttpMethod.ToUpperInvariant();
            var raw = request.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            Path = q < 0 ? raw : raw.Substring(0, q);
            Segments = Path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Query.Decode).ToArray();
            Query = new Query(q < 0 ? "" : raw.Substring(q + 1));
            Headers = request.Headers;
            BaseUrl = "http://" + request.Url.Authority + "/";
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                Body = reader.ReadToEnd();
            // A form body (POST without JSON) adds its pairs to the query.
            if (Body.Length > 0 && !Body.TrimStart().StartsWith("{") && !Body.TrimStart().StartsWith("[") && Body.Contains('='))
                Query.Pairs.AddRange(new Query(Body).Pairs);
        }

        /// <summary>The token of the Authorization header ("Bearer x", "bearer x" or a bare token).</summary>
        public string Authorization
        {
            get
            {
                var value = Headers?["Authorization"];
                if (string.IsNullOrEmpty(value))
                    return null;
                int space = value.IndexOf(' ');
                return space < 0 ? value : value.Substring(space + 1).Trim();
            }
        }

        /// <summary>The segment after the given one, e.g. the channel after "Notification".</summary>
        public string After(string segment, int offset = 1)
        {
            int i = Array.FindIndex(Segments, s => s.Equals(segment, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + offset < Segments.Length ? Segments[i + offset] : null;
        }

        public string Last => Segments.Length > 0 ? Segments[Segments.Length - 1] : "";
    }

    /// <summary>
    /// Lenient query string: split on "&amp;" then on the first "="; empty pairs are skipped,
    /// repeated keys kept, unencoded values accepted.
    /// </summary>
    public sealed class Query
    {
        public readonly List<KeyValuePair<string, string>> Pairs = new List<KeyValuePair<string, string>>();

        public Query(string text)
        {
            foreach (var part in text.Split('&'))
            {
                if (part.Length == 0)
                    continue;
                int eq = part.IndexOf('=');
                var key = Decode(eq < 0 ? part : part.Substring(0, eq));
                var value = eq < 0 ? "" : Decode(part.Substring(eq + 1));
                Pairs.Add(new KeyValuePair<string, string>(key, value));
            }
        }

        public static string Decode(string s)
        {
            try
            {
                return Uri.UnescapeDataString(s.Replace('+', ' '));
            }
            catch (Exception)
            {
                return s;
            }
        }

        public string this[string key] => Pairs.Where(p => p.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).FirstOrDefault();

        public IEnumerable<string> All(string key) => Pairs.Where(p => p.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value);

        public IEnumerable<KeyValuePair<string, string>> StartingWith(string prefix) => Pairs.Where(p => p.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

        public bool Flag(string key)
        {
            var v = this[key];
            return v == "1" || "true".Equals(v, StringComparison.OrdinalIgnoreCase);
        }

        public int Int(string key, int fallback)
        {
            return int.TryParse(this[key], out var v) ? v : fallback;
        }
    }

    public sealed class Reply
    {
        public int Status = 200;
        public string ContentType;
        public byte[] Body;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public static Reply Text(string text, string type = "text/plain; charset=utf-8", int status = 200) =>
            new Reply { Status = status, ContentType = type, Body = Encoding.UTF8.GetBytes(text) };

        public static Reply Xml(string xml) => Text(xml, "text/xml; charset=utf-8");

        static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static Reply Json(System.Text.Json.Nodes.JsonNode json) => Text(json.ToJsonString(JsonOptions), "application/json; charset=utf-8");

        public static Reply Bytes(byte[] body, string type) => new Reply { ContentType = type, Body = body };

        public static Reply NotFound() => Text("not found", status: 404);

        public static Reply Unauthorized() => Text("{\"message\":\"unauthorized\"}", "application/json", 401);
    }

    /// <summary>
    /// Writes planner XML the way the app's streamed parsers need it: every element with an end
    /// tag (never self-closing), no attributes, text escaped with entities.
    /// </summary>
    public sealed class Xml
    {
        readonly StringBuilder _sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        readonly Stack<string> _open = new Stack<string>();

        public Xml O(string name)
        {
            _sb.Append('<').Append(name).Append('>');
            _open.Push(name);
            return this;
        }

        public Xml C()
        {
            _sb.Append("</").Append(_open.Pop()).Append('>');
            return this;
        }

        /// <summary>One element with text; nothing is written for a null value.</summary>
        public Xml L(string name, object value)
        {
            if (value == null)
                return this;
            var text = Convert.ToString(value, Network.Inv);
            _sb.Append('<').Append(name).Append('>').Append(System.Security.SecurityElement.Escape(text)).Append("</").Append(name).Append('>');
            return this;
        }

        public override string ToString()
        {
            while (_open.Count > 0)
                C();
            return _sb.ToString();
        }
    }
}
