/*
 * Builds a new HttpClient routed through LoggingHttpHandler, optionally tagged.
 */
using System.Net.Http;

namespace Com.Evletro.Common.Util
{
	public static class LoggingHttpClient
	{
		public static HttpClient Get(string logTag = null)
		{
			return new HttpClient(new LoggingHttpHandler(logTag));
		}
	}
}
