/*
 * Downloads the interactive network plan's station list as JSON on a background task and turns
 * each station into a point with an id, a name and an optional polygon. The configured address is
 * fetched with caching turned off, and only a 200 response is parsed. The finished list is kept in
 * NetPlanPoints, and a copy is stored in the global data store under
 * "InteractiveNetworkplanPoints". Start returns at once, so callers must not expect NetPlanPoints
 * to be filled, or even non-null, straight after calling it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.InteractiveNetworkplan
{
    public class NetworkplanInteractablePointRequest
    {
        public List<InteractiveNetworkplanPoint> NetPlanPoints { get; private set; }

        public void Start()
        {
            // The request runs on the thread pool, so the caller is never blocked by the network
            // or the parsing.
            Task.Run(new Action(Request));
        }

        private async void Request()
        {
            try
            {
                String url = AppConfig.Instance.Map_Evletro_Networkplan_Points_ConfigFile;
                EvletroLogger.i("URL: " + url);
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.UserAgent.Clear();
                client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(new ProductHeaderValue("app")));
                // No If-Modified-Since together with no-cache asks servers and caches for a full,
                // fresh copy.
                client.DefaultRequestHeaders.IfModifiedSince = null;
                client.DefaultRequestHeaders.CacheControl = CacheControlHeaderValue.Parse("no-cache");
                HttpResponseMessage response = await client.GetAsync(url);

                // Any status other than 200 leaves NetPlanPoints and the global value exactly as
                // they were.
                if (HttpStatusCode.OK == response.StatusCode)
                {
                    System.IO.StreamReader sr = new System.IO.StreamReader(await response.Content.ReadAsStreamAsync());
                    String s = sr.ReadToEnd();
                    sr.Dispose();
                    JObject obj = JObject.Parse(s);
                    // A new list replaces the previous one only after a successful response has
                    // been read and its JSON has parsed.
                    NetPlanPoints = new List<InteractiveNetworkplanPoint>();
                    // Each entry of "stations" is expected to be an array holding the id, the name
                    // and a flat list of coordinates.
                    JArray stations = (JArray)obj["stations"];
                    for (int i = 0; i < stations.Count; i++)
                    {
                        JArray station = (JArray)stations[i];
                        InteractiveNetworkplanPoint point = new InteractiveNetworkplanPoint();
                        String id = (String)station[0];
                        point.OdvId = id;
                        String name = (String)station[1];
                        point.OdvName = name;

                        List<Double> xValues = new List<Double>();
                        List<Double> yValues = new List<Double>();

                        JArray coords = (JArray)station[2];
                        // Coordinates alternate x and y, so even positions go to x and odd
                        // positions go to y: [10,20,30,40,50,60] gives x [10,30,50] and y
                        // [20,40,60].
                        for (int k = 0; k < coords.Count; k++)
                        {
                            int coord = (int)coords[k];
                            if (k % 2 == 0)
                            {
                                xValues.Add(coord);
                            }
                            else
                            {
                                yValues.Add(coord);
                            }
                        }

                        // A station with no coordinate pairs is still added, but its Polygon stays
                        // unset.
                        if (xValues.Count > 0 && yValues.Count > 0)
                        {
                            point.Polygon = new EvletroPolygon(xValues, yValues, xValues.Count);
                        }
                        NetPlanPoints.Add(point);
                    }

                    // A copy is stored, so clearing NetPlanPoints after a later failure does not
                    // empty the stored global value.
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("InteractiveNetworkplanPoints", new List<InteractiveNetworkplanPoint>(NetPlanPoints));

                }
            }
            catch (Exception e)
            {
                EvletroLogger.e(e);

                // A failure part way through the loop clears the partly filled list instead of
                // leaving it half built.
                if (NetPlanPoints != null) NetPlanPoints.Clear();
            }
        }
    }
}
