/*
 * Declares map content that draws line objects and other objects into a drawing context, and that
 * accepts a redraw callback through SetUpdateAction.
 */
using System;

namespace Com.Evletro.Common.Maps.Basic
{
    public interface IEvletroSkiaMapDrawable
    {
        void DrawLineObjects(EvletroMapDrawingContext context);
        void DrawObjects(EvletroMapDrawingContext context);
        void SetNeedsUpdate();
        void SetUpdateAction(Action setNeedsUpdate);
    }
}
