/*
 * Draws map captions for GIS lines, areas and points in three passes, and stops labels from
 * overlapping by storing each placed caption's viewport rectangle in an R-tree. DrawCaptions walks
 * the tile objects once per kind, sets a canvas matrix per tile, filters each item through the
 * caller's shouldDraw callback and hands it to DrawLine, DrawArea or DrawPoint. Each of those
 * checks name, paint and scale range, maps its precomputed text rectangle into viewport space, and
 * skips the caption if the R-tree already holds an intersecting rectangle. Otherwise it inserts
 * the rectangle and draws the text. Because lines are placed first, they claim space before areas,
 * and areas before points. The R-tree persists between calls, so without Reset the rectangles from
 * an earlier draw keep blocking new captions.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.GIS;
using SkiaSharp;
using Com.Evletro.Common.Util.Basic;
using RBush;

namespace Com.Evletro.Common.Maps.Skia
{
	public class EvletroSkiaGisCaptionHelper
	{
		/// <summary>
		/// R-tree item that wraps one caption's viewport rectangle, so captions can be searched and
		/// inserted by their bounding envelope.
		/// </summary>
		public class CaptionSpatialData : ISpatialData
		{
			private Envelope _envelope;

			public CaptionSpatialData(SKRect rect)
			{
				// Envelope takes min X, min Y, max X, max Y; Left and Top are the minimums only
				// while the rectangle is normalized (Left ≤ Right, Top ≤ Bottom).
				_envelope = new Envelope(rect.Left, rect.Top, rect.Right, rect.Bottom);
			}

			public ref readonly Envelope Envelope => ref _envelope;
		}

		/// <summary>
		/// Clears the placed caption rectangles and the reusable reversed-line path, so the next
		/// DrawCaptions starts with free space everywhere.
		/// </summary>
		public void Reset()
		{
			_rTree.Clear();
			_path.Rewind();
			_pathMeasure.SetPath(null);
		}

		/// <summary>
		/// Lines, areas and points are handled in separate loops over the same objects, so every
		/// line caption is placed before any area caption and every area caption before any point
		/// caption. The objects sequence is therefore enumerated three times.
		/// </summary>
		public void DrawCaptions(IEnumerable<EvletroGisObjects> objects, EvletroMapDrawingContext context, EvletroGisStyles styles, EvletroSkiaGisPaints paints, Func<EvletroGisObject, EvletroMapDrawingContext, bool> shouldDraw)
		{
			// prepare transformation matrix
			SKMatrix rotation = SKMatrix.MakeRotation(context.Rotation, (float)context.RenderSize.Width / 2, (float)context.RenderSize.Height / 2);

			// Screen center, used as the pivot for both the rotation and the scale.
			float pivotX = (float)context.RenderSize.Width / 2;
			float pivotY = (float)context.RenderSize.Height / 2;

			// prepare scale matrix
			float pathScale = EvletroMapGeometryHelper.LayerSpecificScale(context.Zoomlevel, context.PointPixelRatio);

			// restore current canvas to what it was when we leave this block
			using (new SKAutoCanvasRestore(context.Canvas))
			{
				#region draw lines
				// draw lines
				foreach (var gisObject in objects)
				{
					if (gisObject == null || !gisObject.HasObjects) continue;
					if (gisObject.Lines is null || gisObject.Lines.Count == 0)
						continue;

					// Tile rectangle converted layer → world → viewport; its top-left corner
					// becomes the translation that moves tile-local line paths onto the screen.
					Rectangle tileBounds = gisObject.Coord.LayerRect();
					tileBounds = context.Geometry.LayerToWorld(tileBounds);
					tileBounds = context.Geometry.WorldToViewport(tileBounds);

					var m_Translate = SKMatrix.MakeTranslation((float)tileBounds.Left, (float)tileBounds.Top);

					// PostConcat applies each matrix after the previous one: first move to the
					// tile origin, then rotate about the screen center, then scale about it.
					SKMatrix matrix = SKMatrix.MakeIdentity();
					SKMatrix.PostConcat(ref matrix, m_Translate);
					SKMatrix.PostConcat(ref matrix, rotation);
					SKMatrix.PostConcat(ref matrix, SKMatrix.MakeScale(pathScale, pathScale, pivotX, pivotY));

					// SetMatrix replaces the canvas matrix rather than adding to it, so each tile
					// starts fresh; SKAutoCanvasRestore puts the original matrix back when the
					// block ends.
					context.Canvas.SetMatrix(matrix);

					foreach (EvletroGisLine line in gisObject.Lines)
					{
						if (!shouldDraw(line, context))
							continue;

						DrawLine(gisObject.Coord, line, context);
					}
				}

				#endregion draw lines

				#region draw areas
				// draw areas
				foreach (var gisObject in objects)
				{
					if (gisObject == null || !gisObject.HasObjects) continue;
					if (gisObject.Areas is null || gisObject.Areas.Count == 0)
						continue;

					Rectangle tileBounds = gisObject.Coord.LayerRect();
					tileBounds = context.Geometry.LayerToWorld(tileBounds);
					tileBounds = context.Geometry.WorldToViewport(tileBounds);

					// Areas and points get only the scale matrix, because DrawArea and DrawPoint
					// convert their own text positions to the viewport with LayerToViewport.
					SKMatrix matrix = SKMatrix.MakeIdentity();
					SKMatrix.PostConcat(ref matrix, SKMatrix.MakeScale(pathScale, pathScale, pivotX, pivotY));

					context.Canvas.SetMatrix(matrix);

					foreach (var area in gisObject.Areas)
					{
						if (!shouldDraw(area, context))
							continue;

						DrawArea(gisObject.Coord, area, context);
					}
				}
				#endregion draw areas

				#region draw points
				// draw points
				foreach (var gisObject in objects)
				{
					if (gisObject == null || !gisObject.HasObjects)
						continue;
					if (gisObject.Points is null || gisObject.Points.Count == 0)
						continue;

					Rectangle tileBounds = gisObject.Coord.LayerRect();
					tileBounds = context.Geometry.LayerToWorld(tileBounds);
					tileBounds = context.Geometry.WorldToViewport(tileBounds);

					SKMatrix matrix = SKMatrix.MakeIdentity();
					SKMatrix.PostConcat(ref matrix, SKMatrix.MakeScale(pathScale, pathScale, pivotX, pivotY));

					context.Canvas.SetMatrix(matrix);

					foreach (var point in gisObject.Points)
					{
						if (!shouldDraw(point, context))
							continue;

						DrawPoint(gisObject.Coord, point, context);
					}
				}
				#endregion draw points
			}
		}

		/// <summary>
		/// Rectangles of captions already placed in this drawing pass; any new caption that
		/// intersects one is skipped.
		/// </summary>
		private RBush<CaptionSpatialData> _rTree = new RBush<CaptionSpatialData>();
		readonly SKPathMeasure _pathMeasure = new SKPathMeasure();
		/// <summary>
		/// Scratch path reused to hold a reversed copy of a line path, so text never has to run
		/// right to left.
		/// </summary>
		readonly SKPath _path = new SKPath();
		private SKPaint _debugPaint = new SKPaint()
		{
			Style = SKPaintStyle.Stroke,
			Color = SKColors.Red,
			StrokeWidth = 1,
		};

		/// <summary>
		/// Draws a line's name along its layer path, centered on the path. The line is skipped when
		/// unnamed, unpainted, pathless, out of text scale range, too short for the text, or when
		/// its text rectangle overlaps a placed caption.
		/// </summary>
		private void DrawLine(MapTileCoord coord, EvletroGisLine line, EvletroMapDrawingContext ctx)
		{
			EvletroGisObjectDrawingInfo info = line.UserInfo;

			if (line.Name == null || info.CaptionPaint == null || info.LayerPath.PointCount == 0 ||
				!EvletroGisScaleHelper.IsInScaleRange(ctx.MapScale, info.Style.Scale.MinText, info.Style.Scale.MaxText))
			{
				return;
			}

			// bail if line is too short to fit caption
			if (info.TextWidth > info.TextPathLength)
			{
				return;
			}

			// checking if there is enough space for the caption
			SKRect txtRect = info.TextRect;

			SKPath path;
			float textSize;
			SKColor color;

			// Tile origin in layer units: the tile index times the tile size, e.g. X = 3 with Size
			// = 256 gives 768.
			double l1 = coord.X * coord.Size;
			double b1 = coord.Y * coord.Size;

			// convert tile level coord to world coord
			double l = txtRect.Left + l1;
			double t = txtRect.Top + b1;
			double r = txtRect.Right + l1;
			double b = txtRect.Bottom + b1;
			// Both corners are converted separately, and the result forms the rectangle tested for
			// overlap.
			ctx.Geometry.LayerToViewport(ref l, ref t, false, false);
			ctx.Geometry.LayerToViewport(ref r, ref b, false, false);

			CaptionSpatialData data = new CaptionSpatialData(new SKRect((float)l, (float)t, (float)r, (float)b));
			if (_rTree.Search(data.Envelope).Count != 0)
			{
				// caption would overlap, bail
				return;
			}

			// The rectangle is inserted before drawing, so later captions in this pass avoid it.
			_rTree.Insert(data);

			// choose the right path in terms of orientation
			{
				// get start and end position of text
				path = info.LayerPath;

				// Start and end of the text are rotated by the view rotation around the screen
				// center, so the comparison below reflects the direction seen on screen.
				float sx = info.TextStartPosX;
				float sy = info.TextStartPosY;
				float ex = info.TextEndPosX;
				float ey = info.TextEndPosY;

				// rotate coordinates
				SKPoint pivot = new SKPoint((float)ctx.RenderSize.Width / 2, (float)ctx.RenderSize.Height / 2);
				EvletroMapGeometryHelper.RotateF(ref sx, ref sy, pivot.X, pivot.Y, ctx.Rotation);
				EvletroMapGeometryHelper.RotateF(ref ex, ref ey, pivot.X, pivot.Y, ctx.Rotation);

				// flip render line
				if (ex < sx)
				{
					// When the text would run right to left on screen, it is drawn along a
					// reversed copy instead. The shared path is rewound first because it still
					// holds the previous reversal.
					_path.Rewind();
					_path.AddPathReverse(info.LayerPath);
					path = _path;
				}
			}

			// Size and color are saved because the paint belongs to the drawing info and is
			// changed below.
			textSize = info.CaptionPaint.TextSize;
			color = info.CaptionPaint.Color;

			// Black captions first get a white stroked copy underneath as a halo; other colors are
			// drawn fill only.
			if (color == SKColors.Black)
			{
				info.CaptionPaint.Style = SKPaintStyle.Stroke;
				info.CaptionPaint.Color = SKColors.White;
				// The horizontal offset centers the text on the path, e.g. length 200 and text
				// width 80 give 60. The vertical offset of textSize / 3 pushes the baseline below
				// the path line.
				ctx.Canvas.DrawTextOnPath(line.Name,
					path,
					((info.TextPathLength - info.TextWidth) / 2),
					textSize / 3,
					info.CaptionPaint);
			}

			// Fill style and the original color are restored before the visible pass, which also
			// leaves the shared paint in its normal state.
			info.CaptionPaint.Style = SKPaintStyle.Fill;
			info.CaptionPaint.Color = color;
			ctx.Canvas.DrawTextOnPath(line.Name,
				path,
				((info.TextPathLength - info.TextWidth) / 2),
				textSize / 3,
				info.CaptionPaint);
		}

		/// <summary>
		/// Draws an area's name as one or more lines centered on the midpoint of its text
		/// rectangle, skipping it under the same name, paint, scale and overlap checks as lines.
		/// </summary>
		private void DrawArea(MapTileCoord coord, EvletroGisArea area, EvletroMapDrawingContext ctx)
		{
			EvletroGisObjectDrawingInfo info = area.UserInfo;

			if (area.Name == null || info.CaptionPaint == null || info.LayerPath.PointCount == 0 ||
				!EvletroGisScaleHelper.IsInScaleRange(ctx.MapScale, info.Style.Scale.MinText, info.Style.Scale.MaxText))
			{
				return;
			}


			if (info.TextRect.IsEmpty)
			{
				// empty caption
				return;
			}

			double l1 = coord.X * coord.Size;
			double b1 = coord.Y * coord.Size;

			// convert tile level coord to world coord
			double l = info.TextRect.MidX + l1;
			double m = info.TextRect.MidY + b1;
			ctx.Geometry.LayerToViewport(ref l, ref m, false, true);

			// Only the center is converted; the rectangle keeps its layer-space width and height
			// around the converted center.
			SKRect txtRect = new SKRect(
					(float)l - info.TextRect.Width / 2,
					(float)m - info.TextRect.Height / 2,
					(float)l + info.TextRect.Width / 2,
					(float)m + info.TextRect.Height / 2);

			CaptionSpatialData data = new CaptionSpatialData(txtRect);

			if (_rTree.Search(data.Envelope).Count != 0)
			{
				// caption would overlap, bail
				return;
			}

			_rTree.Insert(data);

			// First baseline sits 0.8 × TextSize below the rectangle top, roughly one ascent; e.g.
			// TextSize 20 puts it 16 below.
			float py = txtRect.Top + info.CaptionPaint.TextSize * 0.8f;
			// The name is wrapped to TextWidth, and each resulting line is centered horizontally
			// on the converted midpoint.
			IEnumerable<EvletroSkiaTextRect.Line> lines = EvletroSkiaTextRect.SplitLine(info.CaptionPaint, info.TextWidth, area.Name);
			foreach (var line in lines)
			{
				float px = (float)(l - line.Width / 2);

				var savedColor = info.CaptionPaint.Color;
				// White stroked pass first as a halo, then the filled pass in the saved color on
				// top.
				info.CaptionPaint.Style = SKPaintStyle.Stroke;
				info.CaptionPaint.Color = SKColors.White;
				ctx.Canvas.DrawText(line.Value,
					px,
					py,
					info.CaptionPaint);

				info.CaptionPaint.Style = SKPaintStyle.Fill;
				info.CaptionPaint.Color = savedColor;
				ctx.Canvas.DrawText(line.Value,
					px,
					py,
					info.CaptionPaint);

				// Each wrapped line moves down by one TextSize.
				py += info.CaptionPaint.TextSize;
			}
		}

		/// <summary>
		/// Same placement and drawing as DrawArea, but only for points whose DrawClass is 27, and
		/// without the layer path check.
		/// </summary>
		private void DrawPoint(MapTileCoord coord, EvletroGisPoint point, EvletroMapDrawingContext ctx)
		{
			if (point.DrawClass != 27)
				return;

			EvletroGisObjectDrawingInfo info = point.UserInfo;

			if (point.Name == null || info.CaptionPaint == null ||
				!EvletroGisScaleHelper.IsInScaleRange(ctx.MapScale, info.Style.Scale.MinText, info.Style.Scale.MaxText))
			{
				return;
			}


			if (info.TextRect.IsEmpty)
			{
				// empty caption
				return;
			}

			double l1 = coord.X * coord.Size;
			double b1 = coord.Y * coord.Size;

			// convert tile level coord to world coord
			double l = info.TextRect.MidX + l1;
			double m = info.TextRect.MidY + b1;
			ctx.Geometry.LayerToViewport(ref l, ref m, false, true);

			SKRect txtRect = new SKRect(
					(float)l - info.TextRect.Width / 2,
					(float)m - info.TextRect.Height / 2,
					(float)l + info.TextRect.Width / 2,
					(float)m + info.TextRect.Height / 2);

			CaptionSpatialData data = new CaptionSpatialData(txtRect);

			if (_rTree.Search(data.Envelope).Count != 0)
			{
				// caption would overlap, bail
				return;
			}

			_rTree.Insert(data);

			float py = txtRect.Top + info.CaptionPaint.TextSize * 0.8f;
			IEnumerable<EvletroSkiaTextRect.Line> lines = EvletroSkiaTextRect.SplitLine(info.CaptionPaint, info.TextWidth, point.Name);
			foreach (var line in lines)
			{
				float px = (float)(l - line.Width / 2);

				var savedColor = info.CaptionPaint.Color;
				info.CaptionPaint.Style = SKPaintStyle.Stroke;
				info.CaptionPaint.Color = SKColors.White;
				ctx.Canvas.DrawText(line.Value,
					px,
					py,
					info.CaptionPaint);

				info.CaptionPaint.Style = SKPaintStyle.Fill;
				info.CaptionPaint.Color = savedColor;
				ctx.Canvas.DrawText(line.Value,
					px,
					py,
					info.CaptionPaint);

				py += info.CaptionPaint.TextSize;
			}
		}
	}
}
