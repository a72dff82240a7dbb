/*
 * Keeps one Skia map layer per surrounding Odv and draws them only when the zoom level reaches at
 * least one of the configured minimums. It also answers hit tests, ordered by distance.
 * UpdateLayers rebuilds the list from new Odvs but reuses the layer object of any Odv that Equals
 * one already shown.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.Basic
{
    public class EvletroMapSurroundingPointsLoader : EvletroMapSurroundingPointsLoaderBase
    {
        private List<EvletroSkiaMapLayer> _layers = new List<EvletroSkiaMapLayer>();

        public EvletroMapSurroundingPointsLoader(int stopMin, int poiMin, int parkObjMin = -1, int modeSharerMin = -1) : base(stopMin, poiMin, parkObjMin, modeSharerMin)
        {
        }

        public override void Draw(EvletroMapDrawingContext context, System.Action setNeedsUpdateAction)
        {
            // A minimum of -1 removes that category from the check; with StopMin 14, PoiMin 16 and
            // the others -1, zoom 13 clears the layers and zoom 14 draws them.
            if (context.Zoomlevel < StopMin && 
                context.Zoomlevel < PoiMin && 
                (ParkObjMin == -1 || context.Zoomlevel < ParkObjMin) && 
                (ModeSharerMin == -1 || context.Zoomlevel < ModeSharerMin))
            {
                // The cleared list stays empty until UpdateLayers assigns a new one.
                _layers.Clear();
                return;
            }
            foreach (var layer in _layers)
            {
                layer.SetUpdateAction(setNeedsUpdateAction);
                layer.DrawObjects(context);
            }
        }

        protected override void UpdateLayers(List<Odv> odvs)
        {
            _layers = ConvertToLayer(odvs);
        }

        public override IEnumerable<IEvletroSkiaMapLayer> HitTest(IEvletroMapView mapView, Point p, int toleranceMeters, EvletroMapSimpleGeometryHelper geometry)
        {
            var ret = new List<IEvletroSkiaMapLayer>();
            if(_layers == null || _layers.Count == 0)
                return ret;

            foreach (var layer in _layers)
            {
                ret.AddRange(layer.HitTest(mapView, p, toleranceMeters, geometry));
            }

            // Hits are ordered by the distance of each layer's Center from p, nearest first.
            ret.Sort((a,b)=>{
                var distanceA = p.Distance(((EvletroSkiaOdvLayer)a).Center);
                var distanceB = p.Distance(((EvletroSkiaOdvLayer)b).Center);
                return (int)(distanceA - distanceB);
            });

            return ret;
        }

        private List<EvletroSkiaMapLayer> ConvertToLayer(List<Odv> odvs)
        {
            var layers = new List<EvletroSkiaMapLayer>(odvs.Count);
            foreach (var odv in odvs)
            {
                // Matching uses Odv.Equals, so a matching layer keeps its object and only receives
                // the new Odv.
                var layer = _layers.Find(obj => ((EvletroSkiaOdvLayer)obj).Odv.Equals(odv)) as EvletroSkiaOdvLayer;

                if (layer != null)
                {
                    layer.Odv = odv;
                }
                else
                {
                    layer = EvletroSkiaOdvLayer.FromOdv(odv);
                }

                // FromOdv can yield null, and such Odvs get no layer.
                if (layer != null)
                {
                    layers.Add(layer);
                }
            }
            return layers;
        }
    }
}
