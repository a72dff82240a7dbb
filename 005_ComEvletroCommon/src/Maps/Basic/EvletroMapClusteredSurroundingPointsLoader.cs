/*
 * Splits the surrounding points handed to UpdateLayers into points that go to an
 * EvletroMapClusterManager and points that each get their own EvletroSkiaOdvLayer, then draws and
 * hit-tests both groups. A point is clustered when its Type is in ClusteredTypes, or when the
 * mode-sharer or parking-object flag set by the constructor matches it. UpdateLayers rebuilds
 * _layers and the manager's clusters, and Draw and HitTest then read them. Draw empties both when
 * the zoom is below every minimum.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Util.Basic;

// ReSharper disable InconsistentlySynchronizedField

namespace Com.Evletro.Common.Maps.Basic
{
    public class EvletroMapClusteredSurroundingPointsLoader : EvletroMapSurroundingPointsLoaderBase
    {
        /// <summary>
        /// Marker entries accepted in the constructor's type list; they are never compared with
        /// Type but switch on the IsModeSharer and IsParkObj checks instead.
        /// </summary>
        public static readonly string MODESHARER = "Modesharer";
        public static readonly string PARKING_OBJECTS = "ParkObj";
        public HashSet<string> ClusteredTypes;
        private readonly EvletroMapClusterManager _clusterManager = new EvletroMapClusterManager();
        private List<IEvletroSkiaMapLayer> _layers = new List<IEvletroSkiaMapLayer>();
        private bool clusterModeSharer;
        private bool clusterParkObjs;

        public EvletroMapClusteredSurroundingPointsLoader(IEnumerable<string> clusteredTypes, int stopMin, int poiMin,
            int parkObjMin = -1, int modeSharerMin = -1)
            : base(stopMin, poiMin, parkObjMin, modeSharerMin)
        {
            // The markers are removed after copying, so only real Type values remain for the
            // Contains check in UpdateLayers; duplicates in the input collapse in the HashSet.
            ClusteredTypes = new HashSet<string>(clusteredTypes);
            if (ClusteredTypes.Contains(MODESHARER))
            {
                ClusteredTypes.Remove(MODESHARER);
                clusterModeSharer = true;
            }

            if (ClusteredTypes.Contains(PARKING_OBJECTS))
            {
                ClusteredTypes.Remove(PARKING_OBJECTS);
                clusterParkObjs = true;
            }
        }

        public EvletroMapClusteredSurroundingPointsLoader(IEnumerable<string> clusteredTypes, int clusterRadius,
            int stopMin, int poiMin, int parkObjMin = -1, int modeSharerMin = -1) : base(stopMin, poiMin, parkObjMin,
            modeSharerMin)
        {
            // Same as the other constructor, but first sets the manager's cluster radius; the
            // other constructor keeps the manager's default.
            _clusterManager.ClusterRadius = clusterRadius;
            ClusteredTypes = new HashSet<string>(clusteredTypes);
            if (ClusteredTypes.Contains(MODESHARER))
            {
                ClusteredTypes.Remove(MODESHARER);
                clusterModeSharer = true;
            }

            if (ClusteredTypes.Contains(PARKING_OBJECTS))
            {
                ClusteredTypes.Remove(PARKING_OBJECTS);
                clusterParkObjs = true;
            }
        }


        public override void Draw(EvletroMapDrawingContext context, Action setNeedsUpdateAction)
        {
            // A minimum of -1 for parking objects or mode sharers drops that test. Example:
            // StopMin 15, PoiMin 16, both others -1, zoom 14.5 is below both, so everything is
            // cleared; at 15.2 drawing goes on.
            if (context.Zoomlevel < StopMin && context.Zoomlevel < PoiMin &&
                (ParkObjMin == -1 || context.Zoomlevel < ParkObjMin) &&
                (ModeSharerMin == -1 || context.Zoomlevel < ModeSharerMin))
            {
                _layers.Clear();
                _clusterManager.Clusters.Clear();
                return;
            }

            // The update action is handed to each layer every frame before it draws; clusters are
            // drawn after the single points, so they paint over them.
            _layers.ForEach(obj =>
            {
                obj.SetUpdateAction(setNeedsUpdateAction);
                obj.DrawObjects(context);
            });
            _clusterManager.Draw(context);
        }


        public override IEnumerable<IEvletroSkiaMapLayer> HitTest(IEvletroMapView mapView, Point p, int toleranceMeters,
            EvletroMapSimpleGeometryHelper geometry)
        {
            // Single-point hits are yielded before cluster hits; as an iterator, this reads
            // _layers and Clusters only while the caller enumerates.
            foreach (var layer in _layers)
            foreach (var layer2 in layer.HitTest(mapView, p, toleranceMeters, geometry))
                yield return layer2;

            foreach (var cluster in _clusterManager.Clusters)
            foreach (var layer in cluster.HitTest(mapView, p, toleranceMeters, geometry))
                yield return layer;
        }


        protected override void UpdateLayers(List<Efa.Basic.Odv> odvs)
        {
            var clusteredOdvs = new List<Efa.Basic.Odv>();
            var singleOdvs = new List<Efa.Basic.Odv>();
            // Checks run in this order, so a point whose Type is listed is clustered even when
            // both flags are off.
            foreach (var odv in odvs)
                if (ClusteredTypes.Contains(odv.Type))
                    clusteredOdvs.Add(odv);
                else if (clusterModeSharer && odv.IsModeSharer())
                    clusteredOdvs.Add(odv);
                else if (clusterParkObjs && odv.IsParkObj())
                    clusteredOdvs.Add(odv);
                else singleOdvs.Add(odv);

            _clusterManager.Update(clusteredOdvs);
            var newLayers = new List<IEvletroSkiaMapLayer>();
            foreach (var odv in singleOdvs)
            {
                // An old layer for an equal point is reused but given the new instance, so the
                // layer object survives a refresh while its data is current; the cast expects
                // every entry in _layers to be an EvletroSkiaOdvLayer.
                var layer = _layers.Find(arg =>
                {
                    var odvLayer = (EvletroSkiaOdvLayer) arg;
                    return odv.Equals(odvLayer.Odv);
                });
                if (layer != null)
                {
                    ((EvletroSkiaOdvLayer) layer).Odv = odv;
                    newLayers.Add(layer);
                }
                else
                {
                    newLayers.Add(EvletroSkiaOdvLayer.FromOdv(odv));
                }
            }

            // Old layers with no matching point are dropped by replacing the whole list.
            _layers = newLayers;
        }
    }
}
