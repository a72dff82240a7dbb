/*
 * Looks up transit lines matching a search term by sending a GET to the serving-lines endpoint of
 * the active profile's configuration and parsing the JSON reply into Line objects. Start aborts
 * any active request and issues a new one. GenerateUrl builds the address from AppConfig and the
 * session counter, and HandleResponse fills Lines and notifies the listener passed to the
 * constructor. A 401 status ends in OnAborted, as does a parse failure while still active; a full
 * parse ends in OnResponseReceived when still active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Profile;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.ServingLines
{
	public class ServingLinesRequest2 : HttpGetRequest
	{
		String _searchterm;

		public List<Line> Lines { get; private set; }

		public ServingLinesRequest2(String searchterm, IHttpListener listener)
		{
			this._searchterm = searchterm;

			this.HttpListener = listener;
		}

		protected override String GenerateUrl()
		{
			// The active profile key selects which EfaConfigs entry supplies the URLs and
			// parameters.
			String key = ProfileManager.Instance.GetActiveEfaKey();

			String baseUrl = AppConfig.Instance.EfaConfigs[key].ServingLinesRequest_BaseUrl;
			// A dedicated serving-lines base URL wins; only when it is null does the general
			// BaseUrl apply.
			if (baseUrl == null) baseUrl = AppConfig.Instance.EfaConfigs[key].BaseUrl;

			// Guarantees a slash before the endpoint name, so a base without a trailing slash
			// still joins correctly.
			if (!baseUrl.EndsWith("/"))
			{
				baseUrl += "/";
			}

			baseUrl += "XML_SERVINGLINES_REQUEST?";
			baseUrl += AppConfig.Instance.EfaConfigs[key].GetLanguageParameter(true);
			baseUrl += "lineReqType=1";
			baseUrl += "&";
			baseUrl += "mode=line";
			baseUrl += "&";
			// The search term goes into the query as given, with no escaping here.
			baseUrl += "lineName=" + _searchterm;
			baseUrl += "&";
			baseUrl += "outputFormat=RapidJson";
			baseUrl += "&";
			baseUrl += "mergeDir=1";
			baseUrl += "&";
			baseUrl += "mergeProj=1";
			baseUrl += "&";

			// Configured extra parameters, when present, are appended after the fixed ones.
			String additionalParameter = AppConfig.Instance.EfaConfigs[key].ServingLinesRequest_AdditionalParameters;
			if (additionalParameter != null)
			{
				baseUrl += "&";
				baseUrl += additionalParameter;
			}
			// Makes sure an ampersand separates the query from the session id and counter, which
			// always come last.
			if (!baseUrl.EndsWith("&")) baseUrl += "&";
			baseUrl += GlobalDataManager.Instance.SessionAppIdAndCounter;
			return baseUrl;
		}

		public void Start()
		{
			if (IsActive)
			{
				Abort();
			}
			IsNoCache = true;
			Request();
		}

		protected override void HandleError()
		{
			// Unauthorized replies skip the base error handling and report the request as aborted,
			// without any IsActive check.
			if (HttpStatusCode == 401)
			{
				if (HttpListener != null) HttpListener.OnAborted(this);
				return;
			}

			base.HandleError();

		}

		protected override void HandleResponse()
		{
			// A request aborted before its reply is handled is ignored without touching Lines.
			if (!IsActive) return;

			// Lines is replaced for every response; if parsing throws midway, it keeps the lines
			// added before the failure.
			Lines = new List<Line>();

			try
			{
				var rawResponse_m = new StreamReader(InputStream);
				String responseData = rawResponse_m.ReadToEnd();
				rawResponse_m.Dispose();

				var root = JObject.Parse(responseData);
				var lines = (JArray)root["lines"];

				foreach (var jSONToken in lines)
				{
                    Line line = new Line();

					var lineAsJObject = (JObject)jSONToken;

					var lineId_string = (String)lineAsJObject["id"];

					// Ids with at least five colon-separated parts are decomposed, e.g.
					// a:xy7:e:d:p gives Net a, Branch xy, Id 7, Extension e, Direction d, Project
					// p. Ids with fewer parts leave all these fields unset. A second part of two
					// characters or fewer leaves Branch and Id unset.
					var splitted_lineId = lineId_string.Split(":");
					if (splitted_lineId.Length >= 5)
					{
						String IdPart = splitted_lineId[1];
						if (IdPart.Length > 2)
						{
                            line.Branch = IdPart.Substring(0, 2);
                            line.Id = IdPart.Substring(2);
						}
						line.Direction = splitted_lineId[3];
                        line.Extension = splitted_lineId[2];
                        line.Net = splitted_lineId[0];
                        line.Project = splitted_lineId[4];
					}

					// other properties
					if (lineAsJObject["name"] != null)
					{
                        line.Name = (String)lineAsJObject["name"];
					}
					if (lineAsJObject["disassembledName"] != null)
					{
                        line.Number = (String)lineAsJObject["disassembledName"];
					}
					// When both are present, number overrides disassembledName because it is read
					// second.
					if (lineAsJObject["number"] != null)
					{
                        line.Number = (String)lineAsJObject["number"];
					}
                    if (lineAsJObject["description"] != null)
                    {
                        line.Description = (String)lineAsJObject["description"];
                    }
					if (lineAsJObject["destination"] != null && lineAsJObject["destination"]["name"] != null)
					{
                        line.DestinationText = (String)lineAsJObject["destination"]["name"];
					}
					if (lineAsJObject["properties"] != null && lineAsJObject["properties"]["validity"] != null)
					{
						var validity = (JObject)lineAsJObject["properties"]["validity"];
                        // Dashes are stripped from the validity bounds, so a value like 1-2-3
                        // becomes 123.
                        line.ValidFrom = ((String)validity["from"]).Replace("-", "");
                        line.ValidTo = ((String)validity["to"]).Replace("-", "");
					}

					// The product object with its class and iconId is required; if any is missing,
					// the access or cast throws and the whole response is aborted.
					var product = (JObject)lineAsJObject["product"];
                    line.MotType = (int) product["class"];
                    line.MotCode = (int) product["iconId"];

					Lines.Add(line);
				}
			}
			catch (Exception)
			{
				// Any exception, from a malformed body to a missing required field, drops the
				// remaining lines and calls OnAborted only if the request is still active.
				if (IsActive && HttpListener != null) HttpListener.OnAborted(this);
				return;
			}

			if (IsActive && HttpListener != null)
			{
				HttpListener.OnResponseReceived(this);
			}
		}
	}
}
