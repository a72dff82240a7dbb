/*
 * Map layer that draws the device's current location: an accuracy circle, a heading arrow or a
 * plain dot when no heading is known, and a small marker for snapped or interpolated fixes.
 * SetPosition and SetRotation store state and request a redraw. DrawObjects converts the position
 * through CoordTrafo into map coordinates for MapName, then into viewport pixels. Drawn sizes
 * scale with the device pixel density read in the constructor. When debug information is enabled
 * in AppConfig, the layer also prints the position source, age, coordinates, heading and beacon
 * IDs.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Location;
using SkiaSharp;
using Xamarin.Forms;
using Mdv.CoordTrafo;
using Com.Evletro.Common.Util.Helpers;
using System.Text;
using Point = Com.Evletro.Common.Util.Basic.Point;

namespace Com.Evletro.Common.Maps.Skia
{
  public class EvletroSkiaCurrentLocationLayer : EvletroSkiaMapLayer
  {
    /// <summary>
    /// Name of the target map passed to CoordTrafo.Transform.
    /// </summary>
    public string MapName { get; set; }
    /// <summary>
    /// Device pixel density; the stroke width, arrow size and dot radii are multiplied by it.
    /// </summary>
    private float Scale { get; set; }

    public bool LocationTrackingEnabled
    {
      get { return _locationTrackingEnabled; }
      set { _locationTrackingEnabled = value; }
    }

    /// <summary>
    /// Last successfully transformed position in map coordinates; a failed transform keeps the
    /// previous value, which starts at zero.
    /// </summary>
    private Point _currentPositionMap = Point.Zero;
    private bool _locationTrackingEnabled;
    /// <summary>
    /// double.MaxValue means no heading has been received yet, and DrawObjects then draws a dot
    /// instead of an arrow.
    /// </summary>
    private double _compassRotation = double.MaxValue;

    private SKPaint _strokePaint = new SKPaint
    {
      Color = SKColors.White,
      Style = SKPaintStyle.Stroke,
      StrokeCap = SKStrokeCap.Round,
      StrokeJoin = SKStrokeJoin.Round
    };

    private SKPaint _fillPaint = new SKPaint
    {
      Color = SKColors.SkyBlue,
      Style = SKPaintStyle.Fill
    };

    /// <summary>
    /// The DstIn color filter keeps the paint color but takes alpha 96 from the filter color, so
    /// the accuracy circle is translucent.
    /// </summary>
    private SKPaint _accuracyPaint = new SKPaint
    {
      Color = SKColors.SkyBlue,
      Style = SKPaintStyle.Fill,
      ColorFilter = SKColorFilter.CreateBlendMode(
        SKColors.SkyBlue.WithAlpha(96), SKBlendMode.DstIn)
    };

    private SKPaint _debugPaint = new SKPaint
    {
      Color = SKColors.Red,
      TextSize = 30,
      Typeface = SKTypeface.FromFamilyName("sans-serif")
    };

    private SKPaint _snappedPaint = new SKPaint
    {
      Color = SKColors.Green,
      Style = SKPaintStyle.Fill
    };

    private SKPaint _interpolatedPaint = new SKPaint()
    {
      Color = SKColors.Orange,
      Style = SKPaintStyle.Fill
    };

    private EvletroPosition _currentPosition;
    private SKPath _arrowPath = new SKPath();
    public EvletroSkiaCurrentLocationLayer()
    {
      SetScale();
    }

    void SetScale()
    {
      var deviceInfo = DependencyService.Get<IDeviceAndAppInfo>(
        DependencyFetchTarget.NewInstance);
      Scale = deviceInfo.PixelDensity;

      // Stroke width is 3 px per density unit, e.g. density 2 gives 6 px.
      _strokePaint.StrokeWidth = 3 * Scale;
    }

    public void SetPosition(EvletroPosition currentPosition)
    {
      _currentPosition = currentPosition;
      SetNeedsUpdate();
    }

    public void SetRotation(double degrees)
    {
      // Subtracting 90 degrees maps a compass heading to the (cos, sin) direction used in
      // DrawObjects: 0 degrees gives (0, -1), pointing up on screen.
      var rotation = EvletroMapGeometryHelper.DegToRad(degrees - 90, true);
      // Changes of up to PI/18 (10 degrees) are ignored, so small heading jitter does not trigger
      // a redraw.
      if (Math.Abs(_compassRotation - rotation) > Math.PI / 18)
      {
        _compassRotation = rotation;
        SetNeedsUpdate();
      }
    }

    public override void DrawLineObjects(EvletroMapDrawingContext context)
    { }
    public override void DrawObjects(EvletroMapDrawingContext context)
    {
      if (!LocationTrackingEnabled) return;

      if (_currentPosition == null) return;
      // The last determined position supplies the accuracy, snapped and interpolated flags, and
      // replaces _currentPosition as the drawn position when it is interpolated.
      var lastDeterminedPosition = 
        EvletroLocationManager.LastDeterminedPosition;

      // Only draw interpolated position. In all other cases the normal 
      // position is drawn.
      if (lastDeterminedPosition.IsInterpolated)
        UpdateCurrentPositionMap(lastDeterminedPosition);
      else
        UpdateCurrentPositionMap(_currentPosition);

      DrawDebugInformations(context, lastDeterminedPosition);

      double x = _currentPositionMap.X;
      double y = _currentPositionMap.Y;
      context.Geometry.WorldToViewport(ref x, ref y, true, true);

      // A negative accuracy skips the circle; otherwise meters are converted to pixels and scaled
      // for the zoom level.
      if (lastDeterminedPosition.AccuracyInMeters >= 0)
      {
        var radius = context.Geometry.MetersToPixel(lastDeterminedPosition.AccuracyInMeters) *
                     EvletroMapGeometryHelper.LayerSpecificScale(context.Zoomlevel, context.Geometry.PointPixelRatio);
        context.Canvas.DrawCircle((float)x, (float)y, radius, _accuracyPaint);
      }

      if (_compassRotation < double.MaxValue)
      {
        // Adding the map rotation keeps the arrow pointing along the true heading when the map is
        // rotated. The vector is normalized and scaled to 16 px times Scale.
        var sizeX = Math.Cos(_compassRotation + context.Rotation);
        var sizeY = Math.Sin(_compassRotation + context.Rotation);
        var scale = Math.Sqrt(sizeX * sizeX + sizeY * sizeY);
        sizeX = sizeX / scale * 16 * Scale;
        sizeY = sizeY / scale * 16 * Scale;

        // Arrow points: tip at +size, two back corners at -size plus or minus a perpendicular of
        // size/1.5, and a notch at -size/2. With Scale 1 pointing along +x: tip (x+16, y), corners
        // (x-16, y∓10.67), notch (x-8, y).
        var backX1 = x - sizeX + sizeY / 1.5;
        var backY1 = y - sizeY - sizeX / 1.5;
        var backX2 = x - sizeX / 2;
        var backY2 = y - sizeY / 2;
        var backX3 = x - sizeX - sizeY / 1.5;
        var backY3 = y - sizeY + sizeX / 1.5;

        // Rewind clears the shared path but keeps its storage for reuse on each draw.
        _arrowPath.Rewind();
        _arrowPath.MoveTo((float)(x + sizeX), (float)(y + sizeY));
        _arrowPath.LineTo((float)backX1, (float)backY1);
        _arrowPath.LineTo((float)backX2, (float)backY2);
        _arrowPath.LineTo((float)backX3, (float)backY3);
        _arrowPath.LineTo((float)(x + sizeX), (float)(y + sizeY));

        // Stroke is drawn first and fill over it, so the fill covers the inner half of the white
        // stroke and leaves an outline.
        context.Canvas.DrawPath(_arrowPath, _strokePaint);
        context.Canvas.DrawPath(_arrowPath, _fillPaint);
      }
      else
      {
        // We have no orientation that is not bogus
        context.Canvas.DrawCircle((float)x, (float)y, 7 * Scale, _strokePaint);
        context.Canvas.DrawCircle((float)x, (float)y, 7 * Scale, _fillPaint);
      }

      // A small center marker shows whether the fix was snapped (green) or interpolated (orange);
      // snapped wins if both are set.
      if (lastDeterminedPosition.IsSnapped)
        context.Canvas.DrawCircle((float)x, (float)y, 3 * Scale, _snappedPaint);
      else if(lastDeterminedPosition.IsInterpolated)
        context.Canvas.DrawCircle((float)x, (float)y, 3 * Scale, _interpolatedPaint);
    }

    private void DrawDebugInformations(EvletroMapDrawingContext context, EvletroPosition position)
    {
      if (!AppConfig.Instance.Map_ShowDebugInformation) return;

      // Text rows start at y 100 and advance by the text size per row.
      var row = 100;

      var text = $"Source: {EvletroLocationManager.LastDeterminedPosition.PositionSource}" +
          $"({(DateTimeHelper.Now() - position.TimeStamp) / 1000}s): " +
          $"{position.Longitude:###.#####}, {position.Latitude:##.#####} " +
          $"{(int)(_compassRotation * 180 / Math.PI)}°";
      context.Canvas.DrawText(text, 0, row, _debugPaint);
      if (!EvletroLocationManager.LastDeterminedPosition.PositionSource.Equals(
        EvletroPostionSource.BEACON))
        return;

      var data = EvletroLocationManager.LastDeterminedPosition.PositionSourceData;
      // Beacon IDs are listed only for beacon positions whose source data holds a "BeaconIDs"
      // entry; that entry must be a List<string> for the cast.
      if (data == null ||
        !data.TryGetValue("BeaconIDs", out var resultBeaconIDs))
        return;
      var beaconIDs = (List<string>)resultBeaconIDs;

      row += (int)_debugPaint.TextSize;
      foreach (var beaconID in beaconIDs)
      {
        var truncatedBeaconID = beaconID;
        // IDs longer than 25 characters are shortened to the first 10 and last 11 characters
        // around "...", 24 characters in total.
        if (beaconID.Length > 25)
          truncatedBeaconID = beaconID.Substring(0, 10) + "..." +
            beaconID.Substring(beaconID.Length - 11, 11);
        context.Canvas.DrawText($"{truncatedBeaconID}", 0, row, _debugPaint);
        row += (int)_debugPaint.TextSize;
      }
      context.Canvas.DrawText($"Level: { EvletroLocationManager.LastDeterminedPosition.Level}", 0, row, _debugPaint);
    }

    private void UpdateCurrentPositionMap(EvletroPosition newPosition)
    {
      var mapInput = new double[2] { newPosition.Longitude, newPosition.Latitude };
      var mapOutput = new double[2];
      // Transform returns false on failure, and the previous map position is kept.
      if (CoordTrafo.Instance.Transform(mapInput, MapName,
        out mapOutput, Array.Empty<StringBuilder>()))
      {
        _currentPositionMap.X = mapOutput[0];
        _currentPositionMap.Y = mapOutput[1];
      }
    }
  }
}
