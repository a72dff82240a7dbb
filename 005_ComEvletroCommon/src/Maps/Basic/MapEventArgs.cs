using System;
using System.Collections.Generic;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.Basic
{
    /// <summary>
    /// A tap on the map: the layers hit and the world point, in the map system MapName.
    /// </summary>
    public class ClickEventArgs : EventArgs
    {
        public List<IEvletroSkiaMapLayer> Layers { get; private set; }
        public Point Location { get; private set; }
        public string MapName { get; private set; }

        public ClickEventArgs(List<IEvletroSkiaMapLayer> layers, Point location, string mapName)
        {
            Layers = layers;
            Location = location;
            MapName = mapName;
        }
    }

    /// <summary>
    /// A long press on the map at a world point, in the map system MapName.
    /// </summary>
    public class LongPressEventArgs : EventArgs
    {
        public Point Location { get; private set; }
        public string MapName { get; private set; }

        public LongPressEventArgs(Point location, string mapName)
        {
            Location = location;
            MapName = mapName;
        }
    }

    /// <summary>
    /// Bounds given to the map's child views.
    /// </summary>
    public class LayoutEventArgs : EventArgs
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }

        public LayoutEventArgs(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// The visible world rectangle and zoom after the map moved.
    /// </summary>
    public class ViewportChangedEventArgs : EventArgs
    {
        public Rectangle Viewport { get; private set; }
        public double Zoomlevel { get; private set; }
        public string MapName { get; private set; }

        public ViewportChangedEventArgs(Rectangle viewport, float zoomlevel, string mapName)
        {
            Viewport = viewport;
            Zoomlevel = zoomlevel;
            MapName = mapName;
        }
    }

    /// <summary>
    /// The building levels that have map data in view.
    /// </summary>
    public class AvailableLevelsChangedEventArgs : EventArgs
    {
        public List<int> AvailableLevels { get; private set; }

        public AvailableLevelsChangedEventArgs(IEnumerable<int> availableLevels)
        {
            AvailableLevels = new List<int>(availableLevels);
        }
    }
}
