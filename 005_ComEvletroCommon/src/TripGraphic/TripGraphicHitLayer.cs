/*
 * Keeps the bounds drawn for a trip and tests whether a tap point falls inside them, widened by
 * _buffer on every side.
 */
using Com.Evletro.Common.Efa.Basic;
using SkiaSharp;

namespace Com.Evletro.Common.TripGraphic
{
    public class TripGraphicHitLayer
    {
        private SKRect _layerBounds;
        public Trip Trip { get; set; }
        public HitLayerType Type { get; set; }
        /// <summary>
        /// Given in the same units as the bounds. Because the comparisons are strict, a point
        /// exactly on the widened edge misses; for example, Left 100 accepts only X above 95.
        /// </summary>
        private float _buffer = 5;

        public TripGraphicHitLayer(Trip trip, SKRect layerBounds)
        {
            // Without a trip, nothing is stored and HitTest returns false until Trip is set.
            if (trip == null) return;

            Trip = trip;
            _layerBounds = layerBounds;
        }

        public bool HitTest(SKPoint point)
        {
            if (Trip != null && _layerBounds != null)
            {
                float left = _layerBounds.Left - _buffer;
                float right = _layerBounds.Right + _buffer;
                float top = _layerBounds.Top - _buffer;
                float bottom = _layerBounds.Bottom + _buffer;

                if (point.X < right && point.X > left && point.Y < bottom && point.Y > top)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
