/*
 * Groups map points (Odv) of the current level into clusters per type key and draws one cluster
 * layer per cluster. Draw reclusters only when the truncated zoom level or the map level differs
 * from the last clustering. Update(odvs) resets that memory, so new points are clustered on the
 * next Draw. A previous layer is reused, with its points updated, whenever a computed center
 * equals that layer's center. Clusters is replaced as a whole at the end of each reclustering.
 */
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps
{
    public class EvletroMapClusterManager
    {
        public List<EvletroSkiaOdvClusterLayer> Clusters { get; private set; } = new List<EvletroSkiaOdvClusterLayer>();
        private IEnumerable<Odv> _odvs = new List<Odv>();

        /// <summary>
        /// Sentinels -1 and int.MaxValue mark the state before any clustering, so the first Draw
        /// always clusters; SetNeedsUpdate restores them.
        /// </summary>
        private int _lastUpdateZL = -1;
        private int _lastUpdateLevel = int.MaxValue;
        /// <summary>
        /// Cluster radius in screen pixels, converted to world units at each reclustering.
        /// </summary>
        public int ClusterRadius = 200;
        private void Update(EvletroMapDrawingContext context)
        {
            // Only the integer part of the zoom counts: 14.3 and then 14.9 both give 14, so points
            // are not reclustered while zooming within one level.
            if (_lastUpdateZL == (int) context.Zoomlevel && _lastUpdateLevel == context.Level)
            {
                // no need to update
                return;
            }
            _lastUpdateZL = (int) context.Zoomlevel;
            _lastUpdateLevel = context.Level;

            double clusterRadiusInWorldCoords = context.Geometry.PixelToWorld(ClusterRadius);
            // generate the groups

            List<IGrouping<string, Odv>> groups = _odvs.Where(odv => odv.Level == context.Level)
                .GroupBy(arg => MapKey(arg.Type)).ToList();

            // Built from the previous Clusters before any new layer is added, so the candidate
            // search below sees the old layers of the same key.
            var clusterLayersForGroups = groupClusterLayers(groups);
            
            List<EvletroSkiaOdvClusterLayer> layers = new List<EvletroSkiaOdvClusterLayer>();
            foreach (var group in groups)
            {
                List<Point> clusterCenters;
                int[] groupAssigns;

                // One mode sharer in a group switches the whole group to nearest-based clustering,
                // with a predicate reporting whether the point at an index has a station.
                if (group.Any(arg => arg.IsModeSharer()))
                {
                    // shared mode services: cluster around the nearest stations
                    clusterCenters = Clustering
                        .Nearest(group.Select(arg => new Point(arg.CoordX, arg.CoordY)).ToList(),
                        out groupAssigns,
                        clusterRadiusInWorldCoords, idx => group.ElementAt(idx).CoordInfoDetail.Station != null);
                }
                else
                {
                    // default: greedy clustering approach

                    var existingClusterLayersForPointType = clusterLayersForGroups[group.Key];
                    // The centers of this key's old layers go to the clustering along with the
                    // points; a layer is reused below only if a returned center equals its center
                    // exactly.
                    clusterCenters = Clustering.Greedy(group.Select(arg => new Point(arg.CoordX, arg.CoordY)).ToList(),
                        out groupAssigns,
                        clusterRadiusInWorldCoords,
                        existingClusterLayersForPointType.Select(arg => arg.Center).ToList());
                }

                // One empty bucket per center; groupAssigns[i] is the center index for the i-th
                // point of the group, e.g. assigns {0,0,1} put points 0 and 1 into bucket 0 and
                // point 2 into bucket 1.
                var clusteredOdvs = clusterCenters.Select(arg => new List<Odv>())
                    .ToList();

                for (int i = 0; i < groupAssigns.Length; i++)
                {
                    var odv = group.ElementAt(i);
                    int targetCoordinateIdx = groupAssigns[i];
                    clusteredOdvs[targetCoordinateIdx].Add(odv);
                }

                for (int i = 0; i < clusterCenters.Count; i++)
                {
                    var odvsInCluster = clusteredOdvs[i];
                    var center = clusterCenters[i];

                    if (odvsInCluster.Count == 0)
                        // no element assigned to point... should not happen, skip it, still...
                        continue;

                    // search for layer with corresponding center
                    // if there is one, add the odv(s) to this layer 
                    var candidate =
                        clusterLayersForGroups[group.Key].FirstOrDefault(arg => arg.Center == center);

                    // An existing layer keeps its identity and only receives the new points;
                    // otherwise a fresh layer is created at the center.
                    if (candidate != null)
                    {
                        candidate.UpdateOdvs(odvsInCluster, context);
                        layers.Add(candidate);
                    }
                    else
                        layers.Add(new EvletroSkiaOdvClusterLayer(odvsInCluster,
                            clusterCenters[i]));
                }
            }

            // Old layers whose center did not recur are dropped here.
            Clusters = layers;
        }

        /// <summary>
        /// Groups the existing cluster layers by the key of their point group,
        /// so that the layers can be looked up efficiently when updating.
        /// </summary>
        private Dictionary<string, IEnumerable<EvletroSkiaOdvClusterLayer>> groupClusterLayers(List<IGrouping<string, Odv>> groups)
        {
            Dictionary<string, IEnumerable<EvletroSkiaOdvClusterLayer>> groupDict = new Dictionary<string, IEnumerable<EvletroSkiaOdvClusterLayer>>();
            foreach (var group in groups)
            {
                // A layer's key comes from the type of its first point, mapped the same way as the
                // groups; the Where is deferred and runs each time the result is enumerated.
                var clusterLayersForPointType =  Clusters.Where(arg=>MapKey(arg.Odvs[0].Type).Equals(group.Key));

                groupDict.Add(group.Key, clusterLayersForPointType);
            }

            return groupDict;
        }

        private bool NeedsUpdate(EvletroMapDrawingContext context)
        {
            return _lastUpdateZL != (int) context.Zoomlevel || !(_lastUpdateLevel == context.Level);
        }

        private void SetNeedsUpdate()
        {
            _lastUpdateZL = -1;
            _lastUpdateLevel = int.MaxValue;
        }

        public void Update(IEnumerable<Odv> odvs)
        {
            _odvs = odvs;
            SetNeedsUpdate();
        }

        public void Draw(EvletroMapDrawingContext context)
        {
            if (NeedsUpdate(context))
            {
                Update(context);
            }

            foreach (var cluster in Clusters)
            {
                cluster.DrawObjects(context);
            }
        }

        private static string MapKey(string key)
        {
            // bus_point handling -  Just avoid adding the new bus point key, so that
            // only 1 cluster group is necessary
            if (key.Equals("bus_point"))
                return "stop";

            return key;
        }
    }
}
