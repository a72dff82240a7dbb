// Stand-in for the Java class library as Mono.Android binds it (java.lang, java.io, java.util, java.net,
// javax.net.ssl, org.json): each class does its work on .NET (files on System.IO, URL connections on
// HttpClient, JSON on System.Text.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
	public class Object : IJavaObject, IJavaPeerable
	{
		static readonly JniPeerMembers members = new XAPeerMembers("java/lang/Object", typeof(Object));
		IntPtr handle;

		/// <summary>
		/// Mono.Android creates a Java instance here; this stub only registers the peer with
		/// JniHandles.Add.
		/// </summary>
		public Object() { handle = JniHandles.Add(this); }
		public Object(IntPtr handle, JniHandleOwnership transfer) { SetHandle(handle, transfer); }

		public IntPtr Handle => handle;
		public virtual JniPeerMembers JniPeerMembers => members;
		protected virtual IntPtr ThresholdClass => members.JniPeerType.PeerReference.Handle;
		protected virtual Type ThresholdType => typeof(Object);

		/// <summary>
		/// The transfer argument is ignored, unlike Mono.Android, which uses it to decide whether
		/// to keep or delete the JNI reference it is passed.
		/// </summary>
		protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
		{
			handle = value;
			JniHandles.Set(value, this);
		}

		public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => GetObject<T>(handle, transfer);

		/// <summary>The peer registered for the handle, or a new peer of T wrapping it.</summary>
		public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			if (handle == IntPtr.Zero)
				return null;
			if (JniHandles.Get(handle) is T peer)
				return peer;
			// Mono.Android builds an invoker peer for interfaces and abstract types, while this
			// stub gives null.
			if (typeof(T).IsInterface || typeof(T).IsAbstract)
				return null;
			return (T)Activator.CreateInstance(typeof(T), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
				null, new object[] { handle, transfer }, null);
		}

		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		/// <summary>
		/// This is empty here, whereas Mono.Android releases the peer's JNI reference on dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing) { }
		public override string ToString() => GetType().FullName + "@" + handle.ToString("x");
	}

	public class Throwable : System.Exception, IJavaObject, IJavaPeerable
	{
		static readonly JniPeerMembers members = new XAPeerMembers("java/lang/Throwable", typeof(Throwable));
		IntPtr handle;

		public Throwable() { handle = JniHandles.Add(this); }
		public Throwable(string message) : base(message) { handle = JniHandles.Add(this); }
		public Throwable(IntPtr handle, JniHandleOwnership transfer) { SetHandle(handle, transfer); }

		public IntPtr Handle => handle;
		public virtual JniPeerMembers JniPeerMembers => members;
		protected virtual IntPtr ThresholdClass => members.JniPeerType.PeerReference.Handle;
		protected virtual Type ThresholdType => typeof(Throwable);
		protected void SetHandle(IntPtr value, JniHandleOwnership transfer) { handle = value; JniHandles.Set(value, this); }
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		protected virtual void Dispose(bool disposing) { }
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
		public Exception(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message) { }
	}

	public interface ICharSequence : IJavaObject { }

	public sealed class String : Object, ICharSequence
	{
		readonly string value;
		public String(string value) { this.value = value; }
		public override string ToString() => value;
	}

	public sealed class Class : Object
	{
		Class(Type type) { Type = type; }
		public Type Type { get; }
		public static Class FromType(Type type) => new Class(type);
	}

	public sealed class Math : Object
	{
		public static float Max(float a, float b) => System.Math.Max(a, b);
		public static float Min(float a, float b) => System.Math.Min(a, b);
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Method : Java.Lang.Object { }
}

namespace Java.Nio
{
	public abstract class ByteBuffer : Java.Lang.Object { }
}

namespace Java.Security
{
	public class SecureRandom : Java.Lang.Object { }
}

namespace Java.IO
{
	public class IOException : Java.Lang.Exception
	{
		public IOException() { }
		public IOException(string message) : base(message) { }
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message) : base(message) { }
	}

	public class File : Java.Lang.Object
	{
		public File(string pathname) { Path = pathname; }
		public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public bool IsDirectory => Directory.Exists(Path);
		public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
		/// <summary>
		/// Java checks read permission, but this only checks that the path exists; SetReadable
		/// below changes nothing and just reports existence.
		/// </summary>
		public bool CanRead() => Exists();
		public bool SetReadable(bool readable) => Exists();
		/// <summary>
		/// If the directory can't be created, this throws a .NET exception, where Java's mkdirs
		/// returns false.
		/// </summary>
		public bool Mkdirs() { if (Exists()) return false; Directory.CreateDirectory(Path); return true; }
		public string[] List() => IsDirectory ? Directory.EnumerateFileSystemEntries(Path).Select(System.IO.Path.GetFileName).ToArray() : null;

		public bool Delete()
		{
			if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
			if (Directory.Exists(Path) && !Directory.EnumerateFileSystemEntries(Path).Any()) { Directory.Delete(Path); return true; }
			return false;
		}

		public override string ToString() => Path;
	}

	public abstract class InputStream : Java.Lang.Object
	{
		protected Stream stream;
		/// <summary>Reads up to buffer.Length bytes; -1 at the end, as Java does.</summary>
		public virtual int Read(byte[] buffer) { var n = stream.Read(buffer, 0, buffer.Length); return n == 0 ? -1 : n; }
		public virtual void Close() => stream.Dispose();
	}

	public abstract class OutputStream : Java.Lang.Object
	{
		protected Stream stream;
		public virtual void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);
		public virtual void Close() => stream.Dispose();
	}

	public class FileInputStream : InputStream
	{
		public FileInputStream(File file)
		{
			if (!System.IO.File.Exists(file.Path))
				throw new FileNotFoundException(file.Path);
			stream = System.IO.File.OpenRead(file.Path);
		}
	}

	public class FileOutputStream : OutputStream
	{
		/// <summary>
		/// If the file can't be opened, the failure comes out as a .NET exception, not as Java's
		/// FileNotFoundException.
		/// </summary>
		public FileOutputStream(File file) { stream = System.IO.File.Create(file.Path); }
	}
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		static Locale defaultLocale;

		public Locale(string language) : this(language, "") { }
		public Locale(string language, string country) { Language = language.ToLowerInvariant(); Country = country.ToUpperInvariant(); }

		public string Language { get; }
		public string Country { get; }

		/// <summary>The device's locale, from the culture the process runs in, until set.</summary>
		public static Locale Default
		{
			get
			{
				if (defaultLocale == null)
				{
					var culture = System.Globalization.CultureInfo.CurrentUICulture;
					var parts = (culture.Name.Length == 0 ? "en-US" : culture.Name).Split('-');
					defaultLocale = new Locale(parts[0], parts.Length > 1 ? parts[parts.Length - 1] : "");
				}
				return defaultLocale;
			}
			set { defaultLocale = value; }
		}

		public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
	}

	public class Collections : Java.Lang.Object
	{
		/// <summary>Sorts by natural order; strings compare by UTF-16 code units, as Java's String does.</summary>
		public static void Sort(IList list)
		{
			var items = list.Cast<object>().ToList();
			// List.Sort is unstable, so equal items may change order, whereas Java's
			// Collections.sort is stable.
			items.Sort((a, b) => a is string x && b is string y ? string.CompareOrdinal(x, y) : Comparer.Default.Compare(a, b));
			for (int i = 0; i < items.Count; i++)
				list[i] = items[i];
		}
	}
}

namespace Java.Net
{
	public enum HttpStatus { Ok = 200 }

	public class MalformedURLException : Java.IO.IOException { public MalformedURLException(string message) : base(message) { } }
	public class SocketException : Java.IO.IOException { public SocketException(string message) : base(message) { } }
	public class SocketTimeoutException : Java.IO.IOException { public SocketTimeoutException(string message) : base(message) { } }
	public class UnknownHostException : Java.IO.IOException { public UnknownHostException(string message) : base(message) { } }

	public class InetAddress : Java.Lang.Object
	{
		public InetAddress(string hostName) { HostName = hostName; }
		public string HostName { get; }
	}

	/// <summary>An endpoint record: nothing in the app reads or writes through a socket.</summary>
	public class Socket : Java.Lang.Object
	{
		public Socket(string host, int port) { Host = host; Port = port; }
		public string Host { get; }
		public int Port { get; }
	}

	public class URL : Java.Lang.Object
	{
		readonly Uri uri;

		public URL(string spec)
		{
			if (!Uri.TryCreate(spec, UriKind.Absolute, out uri))
				throw new MalformedURLException("no protocol: " + spec);
		}

		/// <summary>
		/// Every scheme other than https gets an HTTP connection, whereas Java returns
		/// scheme-specific connections, such as one that reads file: URLs.
		/// </summary>
		public URLConnection OpenConnection() => uri.Scheme == Uri.UriSchemeHttps ? new Javax.Net.Ssl.HttpsURLConnectionImpl(uri) : new HttpURLConnectionImpl(uri);
		public override string ToString() => uri.ToString();
	}

	public abstract class URLConnection : Java.Lang.Object
	{
		public abstract void SetRequestProperty(string key, string value);
		public abstract string GetHeaderField(string name);
		public int ConnectTimeout { get; set; }
		public abstract IDictionary<string, IList<string>> HeaderFields { get; }
		public abstract Stream InputStream { get; }
		public abstract Stream OutputStream { get; }
	}

	/// <summary>One request on HttpClient, sent when the answer is first read.</summary>
	public abstract class HttpURLConnection : URLConnection
	{
		static readonly HttpClient client = new HttpClient();
		readonly Uri uri;
		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		MemoryStream body;
		HttpResponseMessage response;
		byte[] content;

		internal HttpURLConnection(Uri uri) { this.uri = uri; }

		public string RequestMethod { get; set; } = "GET";
		public override void SetRequestProperty(string key, string value) => requestHeaders[key] = value;
		/// <summary>
		/// Java's getOutputStream requires doOutput and turns a GET into a POST, but here
		/// RequestMethod stays as it was set and the body is sent with it.
		/// </summary>
		public override Stream OutputStream => body ??= new KeptStream();

		HttpResponseMessage Response
		{
			get
			{
				if (response != null)
					return response;
				var request = new HttpRequestMessage(new HttpMethod(RequestMethod), uri);
				if (body != null)
					request.Content = new ByteArrayContent(body.ToArray());
				foreach (var kv in requestHeaders)
					if (!request.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && request.Content != null)
						request.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
				// ConnectTimeout bounds the whole exchange here, both sending and reading the full
				// body, while Java's connect timeout covers only setting up the connection.
				using var cts = new System.Threading.CancellationTokenSource(ConnectTimeout > 0 ? ConnectTimeout : System.Threading.Timeout.Infinite);
				try
				{
					response = client.Send(request, cts.Token);
					content = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				}
				catch (OperationCanceledException) { throw new SocketTimeoutException("timeout: " + uri); }
				catch (HttpRequestException e) when (e.InnerException is System.Net.Sockets.SocketException se)
				{
					if (se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound || se.SocketErrorCode == System.Net.Sockets.SocketError.NoData)
						throw new UnknownHostException(uri.Host);
					throw new SocketException(se.Message);
				}
				catch (HttpRequestException e) { throw new Java.IO.IOException(e.Message); }
				return response;
			}
		}

		public HttpStatus ResponseCode => (HttpStatus)(int)Response.StatusCode;

		/// <summary>
		/// Keys use the default case-sensitive comparer, so GetHeaderField must match the header's
		/// spelling, while Java looks header names up case-insensitively; Java's map also has a
		/// null key for the status line, which is absent here.
		/// </summary>
		public override IDictionary<string, IList<string>> HeaderFields
			=> Response.Headers.Concat(Response.Content.Headers).GroupBy(h => h.Key).ToDictionary(g => g.Key, g => (IList<string>)g.SelectMany(h => h.Value).ToList());

		public override string GetHeaderField(string name) => HeaderFields.TryGetValue(name, out var values) ? values.LastOrDefault() : null;

		public override Stream InputStream
		{
			get
			{
				if ((int)Response.StatusCode >= 400)
					throw Response.StatusCode == System.Net.HttpStatusCode.NotFound ? new Java.IO.FileNotFoundException(uri.ToString()) : new Java.IO.IOException("HTTP " + (int)Response.StatusCode);
				return new MemoryStream(content);
			}
		}

		public Stream ErrorStream => response != null && (int)response.StatusCode >= 400 ? new MemoryStream(content) : null;

		/// <summary>The request body, kept when the caller closes it.</summary>
		class KeptStream : MemoryStream
		{
			protected override void Dispose(bool disposing) { }
		}
	}

	class HttpURLConnectionImpl : HttpURLConnection
	{
		public HttpURLConnectionImpl(Uri uri) : base(uri) { }
	}
}

namespace Javax.Net
{
	public abstract class SocketFactory : Java.Lang.Object
	{
		public abstract Java.Net.Socket CreateSocket(string host, int port);
		public abstract Java.Net.Socket CreateSocket(string host, int port, Java.Net.InetAddress localHost, int localPort);
		public abstract Java.Net.Socket CreateSocket(Java.Net.InetAddress host, int port);
		public abstract Java.Net.Socket CreateSocket(Java.Net.InetAddress address, int port, Java.Net.InetAddress localAddress, int localPort);
	}
}

namespace Javax.Net.Ssl
{
	public interface IKeyManager : IJavaObject { }
	public interface ITrustManager : IJavaObject { }

	public abstract class HttpsURLConnection : Java.Net.HttpURLConnection
	{
		internal HttpsURLConnection(Uri uri) : base(uri) { }
	}

	class HttpsURLConnectionImpl : HttpsURLConnection
	{
		public HttpsURLConnectionImpl(Uri uri) : base(uri) { }
	}

	public abstract class SSLSocket : Java.Net.Socket
	{
		protected SSLSocket(string host, int port) : base(host, port) { }
		public abstract void SetEnabledProtocols(string[] protocols);
	}

	public abstract class SSLSocketFactory : Javax.Net.SocketFactory
	{
		public abstract Java.Net.Socket CreateSocket(Java.Net.Socket s, string host, int port, bool autoClose);
		public abstract string[] GetDefaultCipherSuites();
		public abstract string[] GetSupportedCipherSuites();
	}

	public class TrustManagerFactory : Java.Lang.Object
	{
		readonly ITrustManager[] managers = { new SystemTrustManager() };
		public ITrustManager[] GetTrustManagers() => managers;
		class SystemTrustManager : Java.Lang.Object, ITrustManager { }
	}

	public class SSLContext : Java.Lang.Object
	{
		SSLContext(string protocol) { Protocol = protocol; }
		public string Protocol { get; }
		public static SSLContext GetInstance(string protocol) => new SSLContext(protocol);
		/// <summary>
		/// The key managers, trust managers and random source are ignored, while Java's init
		/// configures the context with them.
		/// </summary>
		public void Init(IKeyManager[] km, ITrustManager[] tm, Java.Security.SecureRandom random) { }
		public SSLSocketFactory SocketFactory { get; } = new PlatformSocketFactory();

		/// <summary>Sockets are endpoint records; without a JVM's TLS provider there is no cipher-suite list.</summary>
		class PlatformSocketFactory : SSLSocketFactory
		{
			public override Java.Net.Socket CreateSocket(Java.Net.Socket s, string host, int port, bool autoClose) => new Socket(host, port);
			public override Java.Net.Socket CreateSocket(string host, int port) => new Socket(host, port);
			public override Java.Net.Socket CreateSocket(string host, int port, Java.Net.InetAddress localHost, int localPort) => new Socket(host, port);
			public override Java.Net.Socket CreateSocket(Java.Net.InetAddress host, int port) => new Socket(host.HostName, port);
			public override Java.Net.Socket CreateSocket(Java.Net.InetAddress address, int port, Java.Net.InetAddress localAddress, int localPort) => new Socket(address.HostName, port);
			public override string[] GetDefaultCipherSuites() => new string[0];
			public override string[] GetSupportedCipherSuites() => new string[0];
		}

		class Socket : SSLSocket
		{
			public Socket(string host, int port) : base(host, port) { }
			public string[] EnabledProtocols { get; private set; }
			public override void SetEnabledProtocols(string[] protocols) => EnabledProtocols = protocols;
		}
	}
}

namespace Org.Json
{
	public class JSONException : Java.Lang.Exception
	{
		public JSONException(string message) : base(message) { }
	}

	public class JSONObject : Java.Lang.Object
	{
		readonly JsonObject node;

		public JSONObject(string json) : this(Parse(json) as JsonObject ?? throw new JSONException("not a JSON object")) { }
		internal JSONObject(JsonObject node) { this.node = node; }

		internal static JsonNode Parse(string json)
		{
			try { return JsonNode.Parse(json); }
			catch (System.Text.Json.JsonException e) { throw new JSONException(e.Message); }
		}

		JsonNode Value(string name) => node.TryGetPropertyValue(name, out var v) && v != null ? v : throw new JSONException("No value for " + name);

		public virtual bool Has(string name) => node.ContainsKey(name);
		public virtual string GetString(string name) => Value(name) is JsonValue v && v.TryGetValue<string>(out var s) ? s : Value(name).ToJsonString();

		public virtual int GetInt(string name)
		{
			var v = Value(name);
			if (v is JsonValue jv && jv.TryGetValue<double>(out var d))
				return (int)d;
			return double.TryParse(v.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var p)
				? (int)p : throw new JSONException("Value " + v + " at " + name + " is not an int");
		}

		public override string ToString() => node.ToJsonString();
	}

	public class JSONArray : Java.Lang.Object
	{
		readonly JsonArray node;

		public JSONArray(string json) { node = JSONObject.Parse(json) as JsonArray ?? throw new JSONException("not a JSON array"); }

		public virtual int Length() => node.Count;

		public virtual JSONObject GetJSONObject(int index)
			=> index >= 0 && index < node.Count && node[index] is JsonObject o ? new JSONObject(o) : throw new JSONException("Value at " + index + " is not a JSONObject");

		public override string ToString() => node.ToJsonString();
	}
}
