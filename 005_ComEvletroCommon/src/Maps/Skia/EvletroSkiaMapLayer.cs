/*
 * Abstract base for map layers drawn with SkiaSharp. Subclasses supply the line and object
 * drawing, and may override hit testing, which by default finds nothing. The highlighted flag and
 * redraw requests share one path: setting Highlighted calls SetNeedsUpdate, which invokes the
 * callback registered through SetUpdateAction, or does nothing if none is registered.
 */
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util.Basic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Evletro.Common.Maps.Skia
{
    public abstract class EvletroSkiaMapLayer : IEvletroSkiaMapLayer, IEvletroSkiaMapDrawable
    {
        protected bool m_Highlighted;
        /// <summary>
        /// Static, so every layer instance shares this one paint object.
        /// </summary>
        public static readonly SkiaSharp.SKPaint HighlightPaint = new SkiaSharp.SKPaint() { Color=new SkiaSharp.SKColor(0x88888888), Style=SkiaSharp.SKPaintStyle.Fill };
        private Action _setNeedsUpdateAction;

        public abstract void DrawLineObjects(EvletroMapDrawingContext context);

        public abstract void DrawObjects(EvletroMapDrawingContext context);

        public bool Highlighted
        {
            get
            {
                return m_Highlighted;
            }
            set
            {
                m_Highlighted = value;
                SetNeedsUpdate();
            }
        }

        public virtual IEnumerable<IEvletroSkiaMapLayer> HitTest(IEvletroMapView mapView, Point p, int toleranceMeters, EvletroMapSimpleGeometryHelper geometry)
        {
            return Enumerable.Empty<IEvletroSkiaMapLayer>();
        }

        public void SetUpdateAction(Action setNeedsUpdate)
        {
            _setNeedsUpdateAction = setNeedsUpdate;
        }

        public virtual void SetNeedsUpdate()
        {
            _setNeedsUpdateAction?.Invoke();
        }
    }
}
