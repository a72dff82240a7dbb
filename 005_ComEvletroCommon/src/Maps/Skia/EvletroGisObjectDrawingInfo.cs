/*
 * Precomputes the drawing data for the GIS areas, lines and points of one map tile: a style,
 * paints, a path in tile pixel coordinates and a caption rectangle. SetupGisObjects builds one
 * instance per object and stores it in that object's UserInfo. Each constructor looks up the style
 * and paints for the object's draw class. Area and line constructors then convert the world
 * geometry through InitLayerPath and the UpdatePath overloads. Every conversion uses WorldToLayer
 * with the zoom level's tile origin and inverse map scale, then subtracts tile X/Y times tile
 * size. Caption fields are filled only when a caption paint exists and the object has a name;
 * otherwise they keep their defaults.
 */
using System;
using System.Linq;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.GIS;
using SkiaSharp;
using static Com.Evletro.Common.Maps.GIS.EvletroGisGeometry;

namespace Com.Evletro.Common.Maps.Skia
{
  public class EvletroGisObjectDrawingInfo
  {
    public EvletroGisStyle Style;
    public SKPaint FillPaint;
    public SKPaint StrokePaint;
    public SKPaint CaptionPaint; 
    /// <summary>
    /// EvenOdd fill leaves regions covered by an even number of rings unfilled, so a polygon ring
    /// lying inside another ring is drawn as a hole.
    /// </summary>
    public SKPath LayerPath = new SKPath { FillType = SKPathFillType.EvenOdd };
    public SKPathEffect PathEffect;
    /// <summary>
    /// Measured caption width in pixels. TextPathLength is the path length for lines and equals
    /// TextWidth for areas and points.
    /// </summary>
    public float TextWidth;
    public float TextPathLength;
    /// <summary>
    /// Start and end positions are set only by the line constructor, at the caption's ends along
    /// the path.
    /// </summary>
    public float TextStartPosX;
    public float TextStartPosY;
    public float TextEndPosX;
    public float TextEndPosY;
    /// <summary>
    /// Caption bounds in the same tile pixel space as LayerPath; an empty rectangle when no caption
    /// was placed.
    /// </summary>
    public SKRect TextRect;

    /// <summary>
    /// All objects receive the same objects.Coord, so every path and caption rectangle shares one
    /// tile coordinate space. Any UserInfo already set is replaced.
    /// </summary>
    public static void SetupGisObjects(EvletroGisObjects objects,
      EvletroGisStyles styles, EvletroSkiaGisPaints paints,
      EvletroMapSettings mapSettings)
    {
      foreach (var area in objects.Areas)
        area.UserInfo = new EvletroGisObjectDrawingInfo(
          area, styles, paints, mapSettings, objects.Coord);
      foreach (var line in objects.Lines)
        line.UserInfo = new EvletroGisObjectDrawingInfo(
          line, styles, paints, mapSettings, objects.Coord);
      foreach (var point in objects.Points)
        point.UserInfo = new EvletroGisObjectDrawingInfo(
          point, styles, paints, mapSettings, objects.Coord);
    }

    public EvletroGisObjectDrawingInfo(
      EvletroGisArea area,
      EvletroGisStyles styles, EvletroSkiaGisPaints paints,
      EvletroMapSettings mapSettings, MapTileCoord coord)
    {
      // Area style and paints come from the draw class; FillPaint, StrokePaint and CaptionPaint
      // are assigned through out parameters.
      Style = styles.AreaStyleForDrawClass(area.DrawClass);
      paints.AreaFillPaint(area.DrawClass, out FillPaint);
      paints.AreaStrokePaint(area.DrawClass, out StrokePaint);
      paints.AreaCaptionPaint(area.DrawClass, out CaptionPaint);

      InitLayerPath(area, mapSettings, coord);

      if (CaptionPaint == null || string.IsNullOrEmpty(area.Name))
        return;

      // The caption must fit inside the bounding box of the area path, both when wrapped to its
      // width and in total height.
      var layerPathBounds = LayerPath.Bounds;
      var lines = EvletroSkiaTextRect.SplitLine(CaptionPaint,
        layerPathBounds.Size.Width, area.Name).ToArray();
      // SplitLine must yield at least one line, because Max on an empty sequence throws.
      var textWidth = lines.Max(arg => arg.Width);

      // A wrapped line can still be wider than the bounds; the caption is then dropped.
      if (textWidth > layerPathBounds.Width)
        return;

      // The height estimate is one TextSize per line, e.g. 3 lines at size 12 give 36 px.
      float textHeight = lines.Length * CaptionPaint.TextSize;

      // Too small, no text
      if (textHeight > layerPathBounds.Height)
        return;

      // Exact position for text is area center
      var layerPoint = area.Center;
      // Uses the same transform and tile offset as UpdatePath, so the caption rectangle lines up
      // with LayerPath.
      EvletroMapGeometryHelper.WorldToLayer(
        ref layerPoint.X, ref layerPoint.Y,
        mapSettings.TileOrigin(coord.Z),
        1.0 / mapSettings.MapScaleForZoomlevel(coord.Z));
      // Tile offset
      layerPoint.X = layerPoint.X - coord.X * coord.Size;
      layerPoint.Y = layerPoint.Y - coord.Y * coord.Size;

      TextWidth = textWidth;
      TextPathLength = textWidth;
      // Centered on the area center, e.g. center (100, 50) with width 40 and height 24 gives the
      // rectangle (80, 38, 120, 62).
      TextRect = new SKRect(
        (float)(layerPoint.X - textWidth / 2),
        (float)(layerPoint.Y - textHeight / 2),
        (float)(layerPoint.X + textWidth / 2),
        (float)(layerPoint.Y + textHeight / 2));
    }

    public EvletroGisObjectDrawingInfo(
      EvletroGisLine line,
      EvletroGisStyles styles, EvletroSkiaGisPaints paints,
      EvletroMapSettings mapSettings, MapTileCoord coord)
    {
      // Line captions run along the path, centered on its length.
      Style = styles.LineStyleForDrawClass(line.DrawClass);
      paints.LineFillPaint(line.DrawClass, out FillPaint);
      paints.LineStrokePaint(line.DrawClass, out StrokePaint);
      paints.LineCaptionPaint(line.DrawClass, out CaptionPaint);

      InitLayerPath(line, mapSettings, coord);
      if (CaptionPaint == null || string.IsNullOrEmpty(line.Name))
        return;

      // The path is measured open (forceClosed false) at resolution scale 1.
      using var measure = new SKPathMeasure(LayerPath, false, 1);
      TextPathLength = measure.Length;
      TextWidth = CaptionPaint.MeasureText(line.Name);
      // Half of the spare length goes before the text, e.g. a 200 px path with 80 px text gives
      // offset 60, start at 60 and end at 140.
      var renderOffset = (TextPathLength - TextWidth) / 2;
      measure.GetPosition(renderOffset, out var start);
      measure.GetPosition(renderOffset + TextWidth, out var end);
      TextStartPosX = start.X;
      TextStartPosY = start.Y;
      TextEndPosX = end.X;
      TextEndPosY = end.Y;

      // The caption's bounding box starts from its end points and is widened by samples about
      // every tenth of the text width, because a curved path can bulge beyond its end points.
      var xmin = TextStartPosX;
      var ymin = TextStartPosY;
      var xmax = TextEndPosX;
      var ymax = TextEndPosY;
      for (float step = 0; step <= TextWidth; step += TextWidth / 10)
      {
        measure.GetPosition(renderOffset + step, out var point);
        xmin = Math.Min(xmin, point.X);
        xmax = Math.Max(xmax, point.X);
        ymin = Math.Min(ymin, point.Y);
        ymax = Math.Max(ymax, point.Y);
      }
      // Pads the box on every side by the font's x-height, to cover the glyphs that extend beside
      // the path.
      var maxOverhang = CaptionPaint.FontMetrics.XHeight;
      TextRect = new SKRect(xmin - maxOverhang, ymin - maxOverhang,
        xmax + maxOverhang, ymax + maxOverhang);
    }

    public EvletroGisObjectDrawingInfo(
      EvletroGisPoint point,
      EvletroGisStyles styles, EvletroSkiaGisPaints paints,
      EvletroMapSettings mapSettings, MapTileCoord coord)
    {
      // Points get only a style and a caption paint. FillPaint, StrokePaint and LayerPath stay
      // unset or empty, and the caption is a single line centered on point.Center.
      Style = styles.PointStyleForDrawClass(point.DrawClass);
      paints.PointCaptionPaint(point.DrawClass, out CaptionPaint);

      if (CaptionPaint == null || string.IsNullOrEmpty(point.Name))
        return;

      var textWidth = CaptionPaint.MeasureText(point.Name);
      var textHeight = CaptionPaint.TextSize;

      // Exact position for text is point center
      var layerPoint = point.Center;
      EvletroMapGeometryHelper.WorldToLayer(
        ref layerPoint.X, ref layerPoint.Y,
        mapSettings.TileOrigin(coord.Z),
        1.0 / mapSettings.MapScaleForZoomlevel(coord.Z));
      // Tile offset
      layerPoint.X = layerPoint.X - coord.X * coord.Size;
      layerPoint.Y = layerPoint.Y - coord.Y * coord.Size;

      TextWidth = textWidth;
      TextPathLength = textWidth;
      TextRect = new SKRect(
        (float)(layerPoint.X - textWidth / 2),
        (float)(layerPoint.Y - textHeight / 2),
        (float) (layerPoint.X + textWidth / 2),
        (float) (layerPoint.Y + textHeight / 2));
    }

    /// <summary>
    /// Dispatches on the geometry type; any other type leaves LayerPath empty. Each cast relies on
    /// Type matching the runtime class.
    /// </summary>
    private void InitLayerPath(EvletroGisObject gisObject,
      EvletroMapSettings mapSettings, MapTileCoord coord)
    {
      switch (gisObject.Geometry.Type)
      {
        case GeometryType.Point:
          var point = gisObject.Geometry as GisPoint;            
          UpdatePath(LayerPath, point, mapSettings, coord);
          break;
        case GeometryType.LineString:
          var lineString = gisObject.Geometry as LineString;
          UpdatePath(LayerPath, lineString, mapSettings, coord);
          break;
        case GeometryType.Polygon:
          var polygon = gisObject.Geometry as Polygon;
          UpdatePath(LayerPath, polygon, mapSettings, coord);
          break;
        case GeometryType.MultiPolygon:
          var multiPolygon = gisObject.Geometry as MultiPolygon;
          UpdatePath(LayerPath, multiPolygon, mapSettings, coord);
          break;
      }
    }

    /// <summary>
    /// When IsReversed is set, points are added in reverse order, so the path direction, and any
    /// text laid along it, is flipped. Tile offset example: coord.X 3 with Size 256 subtracts 768
    /// from x.
    /// </summary>
    private static void UpdatePath(SKPath viewportPath, LineString lineString, 
      EvletroMapSettings mapSettings, MapTileCoord coord)
    {
      var scale = 1.0 / mapSettings.MapScaleForZoomlevel(coord.Z);
      var origin = mapSettings.TileOrigin(coord.Z);
      var pointsInOrder = lineString.IsReversed ?
        lineString.Points.Reverse() : lineString.Points;
      foreach (var worldPoint in pointsInOrder)
      {
        double x = worldPoint.X;
        double y = worldPoint.Y;

        EvletroMapGeometryHelper.WorldToLayer(ref x, ref y, origin, scale); 

        // Tile offset
        x = x - coord.X * coord.Size;
        y = y - coord.Y * coord.Size;

        // The first point starts the contour only while the path is empty; later points are joined
        // with LineTo.
        if (viewportPath.IsEmpty)
          viewportPath.MoveTo((float)x, (float)y);
        else
          viewportPath.LineTo((float)x, (float)y);
      }
    }

    /// <summary>
    /// Adds only a MoveTo, so the path holds a position but no drawable segment.
    /// </summary>
    private static void UpdatePath(SKPath viewportPath, GisPoint point,
      EvletroMapSettings mapSettings, MapTileCoord coord)
    {
      var scale = 1.0 / mapSettings.MapScaleForZoomlevel(coord.Z);
      var origin = mapSettings.TileOrigin(coord.Z);
      var worldPoint = point.Point;

      double x = worldPoint.X;
      double y = worldPoint.Y;

      EvletroMapGeometryHelper.WorldToLayer(ref x, ref y, origin, scale);
      // Tile offset
      x = x - coord.X * coord.Size;
      y = y - coord.Y * coord.Size;

      viewportPath.MoveTo((float)x, (float)y);
    }

    /// <summary>
    /// Each ring becomes its own closed contour and restarts with MoveTo at its first point;
    /// together with EvenOdd fill, inner rings become holes.
    /// </summary>
    private static void UpdatePath(SKPath viewportPath, Polygon polygon,
      EvletroMapSettings mapSettings, MapTileCoord coord)
    {
      var scale = 1.0 / mapSettings.MapScaleForZoomlevel(coord.Z);
      var origin = mapSettings.TileOrigin(coord.Z);
      for (int i = 0; i < polygon.Points.Length; i++)
      {
        for (int j = 0; j < polygon.Points[i].Length; j++)
        {
          var worldPoint = polygon.Points[i][j];

          double x = worldPoint.X;
          double y = worldPoint.Y;

          EvletroMapGeometryHelper.WorldToLayer(ref x, ref y, origin, scale);
          // Tile offset
          x = x - coord.X * coord.Size;
          y = y - coord.Y * coord.Size;

          if (j == 0)
            viewportPath.MoveTo((float)x, (float)y);
          else
            viewportPath.LineTo((float)x, (float)y);
        }
        viewportPath.Close();
      }
    }

    /// <summary>
    /// All rings of all polygons go into the one path, each closed separately.
    /// </summary>
    private static void UpdatePath(
      SKPath viewportPath, MultiPolygon multiPolygon,
      EvletroMapSettings mapSettings, MapTileCoord coord)
    {
      var scale = 1.0 / mapSettings.MapScaleForZoomlevel(coord.Z);
      var origin = mapSettings.TileOrigin(coord.Z);
      for (int i = 0; i < multiPolygon.Polygons.Length; i++)
      {
        foreach (var ring in multiPolygon.Polygons[i])
        {
          for (int j = 0; j < ring.Length; j++)
          {
            var worldPoint = ring[j];
            double x = worldPoint.X;
            double y = worldPoint.Y;
            EvletroMapGeometryHelper.WorldToLayer(ref x, ref y, origin, scale);
            // Tile offset
            x = x - coord.X * coord.Size;
            y = y - coord.Y * coord.Size;

            if (j == 0)
              viewportPath.MoveTo((float)x, (float)y);
            else
              viewportPath.LineTo((float)x, (float)y);
          }
          viewportPath.Close();
        }
      }
    }
  }
}
