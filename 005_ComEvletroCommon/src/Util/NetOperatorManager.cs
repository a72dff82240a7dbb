/*
 * Loads two lists of network operators, one for lines and one for tariffs, from XML and answers
 * lookups against them. At startup Initialize, when the device is online, downloads each list from
 * a configured URL into local storage and then parses it; offline it parses whatever is stored.
 * Parsing prefers a previously downloaded file and falls back to a bundled asset, and any read or
 * parse error yields an empty list. Until Initialize has loaded the lists, every lookup finds
 * nothing.
 */
using System.Collections.Generic;
using System;
using Xamarin.Forms;
using System.IO;
using System.Xml;
using Com.Evletro.Common.Efa.Basic;
using System.Text;

using Com.Evletro.Common.Util.Storage;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;

namespace Com.Evletro.Common.Util
{
    public class NetOperatorManager
    {
        /// <summary>
        /// Public and settable, so a subclass type can be assigned before the first Instance
        /// access; Activator.CreateInstance then builds that type, which needs a public
        /// parameterless constructor.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(NetOperatorManager);

        private static NetOperatorManager _instance;
        private List<NetOperator> _tariffOperatorList = new List<NetOperator>();
        private List<NetOperator> _lineOperatorList = new List<NetOperator>();

        private string _innerText;

        private string _tariffFileName = "tariffoperators.xml";
        private string _lineOperatorFileName = "lineoperators.xml";
        private string _folderName = "netoperators";
        private bool _tariffOperatorsLoaded;
        private bool _lineOperatorsLoaded;

        public static NetOperatorManager CreateInstance()
        {
            return (NetOperatorManager)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// Created on first access through CreateInstance and reused afterwards.
        /// </summary>
        public static NetOperatorManager Instance{
            get
            {
                if (_instance == null)
                {
                    _instance = CreateInstance();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Should be called at app begin to preload names of net operators
        /// </summary>
       	public virtual async void Initialize (){
			// Online, each list is downloaded before it is parsed so the fresh file is read; a
			// failed or skipped download still parses, picking up the stored copy or the asset.
			// Being async void, the call cannot be awaited, so lookups made right after it may
			// still see empty lists.
			if (Connectivity.NetworkAccess == NetworkAccess.Internet) {

                if (!string.IsNullOrEmpty(AppConfig.Instance.NetOperator_LineUrl))
                {
                    await DownladXmlFileAsync(AppConfig.Instance.NetOperator_LineUrl, _lineOperatorFileName);
                }
				LoadLineFile ();

                if (!string.IsNullOrEmpty(AppConfig.Instance.NetOperator_TariffUrl))
                {
                    await DownladXmlFileAsync(AppConfig.Instance.NetOperator_TariffUrl, _tariffFileName);
                }
				LoadTariffFile ();

			} else { 
				LoadTariffFile ();
				LoadLineFile ();
			}
		}

        private void LoadTariffFile (){
			// Parsing happens only while the list is empty, so a loaded list is not replaced by a
			// later Initialize in this process, while an empty result lets a later call try again.
			if(_tariffOperatorList.Count == 0) { 
				//load saved file from file system
				_tariffOperatorList = ParseXmlFile (_folderName, _tariffFileName);
			}
		}

        private void LoadLineFile (){
			if (_lineOperatorList.Count == 0) {
				_lineOperatorList = ParseXmlFile (_folderName, _lineOperatorFileName);
			}
		}

        private async Task DownladXmlFileAsync(string url, string filename)
        {
            // Stays 0 in the error log when the exception occurs before a response arrives.
            int returnCode = 0;
            try{
                EvletroLogger.d ("NetOperatorManager - Downloading " + url);
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.UserAgent.Clear();
                // Replaces the default user agent with the single product token "app".
                client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(new ProductHeaderValue("app")));
                HttpResponseMessage response = await client.GetAsync(url);
                returnCode = (int)response.StatusCode;
                // Only status 200 stores the file; any other status, including other 2xx codes, is
                // just logged and the stored copy stays as it was.
                if(returnCode == 200)
                {
					IFile file = DependencyService.Get<IFile> (DependencyFetchTarget.NewInstance);
                    string fileContents = await response.Content.ReadAsStringAsync();
					// The old file is deleted before writing so the new content fully replaces it.
					if (file.FileExists (_folderName, filename)) {
						file.DeleteFile (_folderName, filename);
					}
                    file.WriteTextToFile(_folderName, filename, fileContents);

                    client.Dispose();
                    EvletroLogger.d ("NetOperatorManager - "+filename+" file downloaded");
                }
                else
                {
    				EvletroLogger.d ("NetOperatorManager - "+filename+" file download error. ReturnCode=" + returnCode);
                }
            }catch(Exception ex){
				EvletroLogger.e ("NetOperatorManager - "+filename+" file download error. ReturnCode=" + returnCode, ex);
            }
        }
        

        public NetOperator GetLineNetOperator(Line line)
        {
            // Lines without a Net value never match; for the rest, both Net and NetOperatorCode
            // must equal the entry's fields, and the first matching entry in file order wins.
            if (line == null || string.IsNullOrEmpty(line.Net) )
            {
                return null;
            }
                
            foreach (NetOperator op in _lineOperatorList)
            {
                if (line.Net.Equals(op.Net) && line.NetOperatorCode.Equals(op.Code))
                {
                    return op;
                }
            }
            return null;
        }

        /// <summary>
        /// Same matching rule as GetLineNetOperator, reduced to whether a match exists.
        /// </summary>
        public bool HasLineNetOperator(Line line)
        {
            if (line == null || string.IsNullOrEmpty(line.Net))
            {
                return false;
            }

            foreach (NetOperator op in _lineOperatorList)
            {
                if (line.Net.Equals(op.Net) && line.NetOperatorCode.Equals(op.Code))
                {
                    return true;
                }
            }
            return false;
        }


        public NetOperator GetTariffNetOperator(Trip trip)
        {
            // Only the first ticket's network id is considered; a trip without tickets or without
            // that id has no tariff operator.
            if (trip == null || trip.Tickets == null || trip.Tickets.Count == 0 || trip.Tickets[0].TrafficNetworkId == null)
            {
                return null;
            }
            // Both sides are trimmed, so an id of " ab " matches an entry whose net attribute is
            // "ab".
            string tafficNetworkIdFromTrip = trip.Tickets[0].TrafficNetworkId.Trim();
            foreach (NetOperator op in _tariffOperatorList)
            {
                if (tafficNetworkIdFromTrip.Equals(op.Net.Trim()))
                {
                    return op;
                }
            }
            return null;
        }

        public bool HasTariffNetOperator(Trip trip)
        {
            if (trip == null || trip.Tickets == null || trip.Tickets.Count == 0 || trip.Tickets[0].TrafficNetworkId == null)
            {
                return false;
            }
            string tafficNetworkIdFromTrip = trip.Tickets[0].TrafficNetworkId.Trim();
            foreach (NetOperator op in _tariffOperatorList)
            {
                if (tafficNetworkIdFromTrip.Equals(op.Net.Trim()))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Static: returns a new list and leaves the manager's fields alone.
        /// </summary>
        private static List<NetOperator> ParseXmlFile(string relativePath, string filenameInclExt)
        {
            try
            {
                EvletroLogger.d("NetOperatorManager - Loading " + relativePath + "/" + filenameInclExt);
                IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
                string xmlText = "";
                // A downloaded file in storage is read as UTF-8; without one, the bundled asset at
                // the same path is read as ISO-8859-1.
                if (file.FileExists(relativePath, filenameInclExt))
                {
                    xmlText = file.ReadTextFromFile(relativePath, filenameInclExt, Encoding.GetEncoding("utf-8"));
                }
                else
                {
                    xmlText = file.ReadTextFromAssetFile(relativePath, filenameInclExt, Encoding.GetEncoding("iso-8859-1"));
                }

                XmlReaderSettings settings = new XmlReaderSettings();
                // Any DTD is skipped rather than processed.
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;

                using (XmlReader reader = XmlReader.Create(new StringReader(xmlText), settings))
                {
                    List<NetOperator> operatorList = new List<NetOperator>();
                    while (reader.Read())
                    {
                        // Skips empty elements without attributes; both element kinds are accepted
                        // in either file, so one file can yield entries of both shapes.
                        if (reader.NodeType == XmlNodeType.Element && (!reader.IsEmptyElement || reader.HasAttributes))
                        {
                            // Name
                            if (reader.Name.Equals("operator"))
                            {
                                NetOperator op = new NetOperator();
                                // Attributes missing from the element come back as null and
                                // overwrite the empty-string defaults; only Net of a tariff link
                                // is set back to empty, which keeps the Trim in the tariff lookups
                                // working for those entries.
                                op.Code = reader.GetAttribute("code");
                                op.Net = reader.GetAttribute("net");
                                op.Url = reader.GetAttribute("url");
                                operatorList.Add(op);
                            }
                            else if(reader.Name.Equals("itdTariffLink"))
                            {
                                NetOperator op = new NetOperator();
                                op.Name = reader.GetAttribute("name");
                                op.Net = reader.GetAttribute("net") ?? string.Empty;
                                op.Url = reader.GetAttribute("url");
                                operatorList.Add(op);
                            }
                        }
                    }
                    EvletroLogger.d("NetOperatorManager - Loading " + relativePath + "/" + filenameInclExt + " suceeded: " + operatorList.Count + " items loaded");
                    return operatorList;
                }
            }catch(Exception){
				EvletroLogger.d ("NetOperatorManager - Loading "+relativePath+"/"+filenameInclExt+" failed");
				return new List<NetOperator>(); 
            }
        }
    }
}
