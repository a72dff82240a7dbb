/*
 * Draws raster map tiles onto a Skia canvas. On the first draw it creates one tile loader per
 * configured layer, matched by index to MapSettings.Layers. On every draw it rotates and scales
 * the canvas around the view centre. Then, for each enabled layer whose first sublayer is enabled,
 * it finds the tiles that cover the visible world rectangle and draws each tile its loader
 * returns. Pausing cancels every loader's pending requests.
 */
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.GIS;
using Com.Evletro.Common.Util.Basic;
using System.Collections.Generic;

namespace Com.Evletro.Common.Maps.Skia
{
    public class EvletroSkiaMapTileBackend : EvletroSkiaMapDrawingBackendBase
    {
		private List<EvletroMapTileLoader<SkiaSharp.SKImage>> _mapTileLoaders;

		protected override bool CanHandleZoomlevel(EvletroMapSettings mapSettings, float zoomlevel)
		{
			// Both bounds are inclusive, so fractional zoom levels between them also pass. The
			// upper bound comes from the first layer only.
			return zoomlevel >= mapSettings.MinZoom && zoomlevel <= MaxSupportedZoomlevel(mapSettings);
		}

		protected override int MaxSupportedZoomlevel(EvletroMapSettings mapSettings)
		{
			return mapSettings.Layers[0].MaxZoom;
		}

		protected override bool ContainsPoint(double x, double y, double z, EvletroMapSettings mapSettings)
		{
			// The zoom is truncated, so 14.7 is checked as 14.
			return mapSettings.ContainsPoint(x, y, (int)z);
		}

		public override bool IsHighDPI
		{
			get
			{
				// Without a loaded tile this reports false, including before the first draw
				// creates the loaders.
				if (_mapTileLoaders?[0].LastImage==null) return false;
				return _mapTileLoaders?[0].LastImage?.Height > 256;
			}
		}

		public override long CachedDataSize
		{
			get
			{
				// Static call on the loader type, so the result does not depend on this instance's
				// loaders.
				return EvletroMapTileLoader<SkiaSharp.SKImage>.CachedDataSize(null);
			}
		}

		public override void ClearCachedData()
		{
			EvletroMapTileLoader<SkiaSharp.SKImage>.DeleteTileCache();
		}

		public override void OnPause()
		{
			base.OnPause();
			_mapTileLoaders?.ForEach(i => i.CancelAllRequests());
		}

		protected override void DrawObjects(EvletroMapDrawingContext context)
        {
			// Loaders are built only once. Their positions must keep matching MapSettings.Layers,
			// because later draws index into this list by layer position.
			if (_mapTileLoaders==null)
            {
				_mapTileLoaders = new List<EvletroMapTileLoader<SkiaSharp.SKImage>>(context.MapSettings.Layers.Count);
				foreach (var layer in context.MapSettings.Layers)
                {
					// The encoded bytes are copied into SKData before SkiaSharp decodes them.
					var tileloader = new EvletroMapTileLoader<SkiaSharp.SKImage>((arg) => SkiaSharp.SKImage.FromEncodedData(SkiaSharp.SKData.CreateCopy(arg)));
					// Tiles for the traffic layer are kept off disk, and their in-session lifetime
					// is limited to 60000L.
					if (layer.Id.Equals("traffic"))
                    {
						tileloader.SaveTilesToDisk = false;
						tileloader.MaxInSessionTimeToLive = 60000L;
					}
					_mapTileLoaders.Add(tileloader);
                }
            }
			// When the method exits, this puts the canvas matrix back to its previous state.
			using var autoCanvasRestore = new SkiaSharp.SKAutoCanvasRestore(context.Canvas);
			var cx = (float)context.RenderSize.Width / 2f;
			var cy = (float)context.RenderSize.Height / 2f;
			var layerScale = EvletroMapGeometryHelper.LayerSpecificScale(context.Zoomlevel, context.PointPixelRatio);
			var transformMatrix = SkiaSharp.SKMatrix.MakeIdentity();
			// The rotation comes first and the scale second, both around the view centre. Tile
			// rectangles are therefore given in untransformed viewport coordinates.
			SkiaSharp.SKMatrix.PostConcat(ref transformMatrix, SkiaSharp.SKMatrix.MakeRotation(context.Rotation, cx, cy));
			SkiaSharp.SKMatrix.PostConcat(ref transformMatrix, SkiaSharp.SKMatrix.MakeScale(layerScale, layerScale, cx, cy));
			context.Canvas.SetMatrix(transformMatrix);

			for (int layerIndex = 0; layerIndex < context.MapSettings.Layers.Count; layerIndex++)
            {
				var layer = context.MapSettings.Layers[layerIndex];
				if (!layer.Enabled) continue;
				var sublayer = layer.Sublayers[0];

				if (!sublayer.Enabled) continue;

				var tilesize = sublayer.TileSize[0];

				var a = context.WorldRect.A;
				var b = context.WorldRect.B;
				var c = context.WorldRect.C;
				var d = context.WorldRect.D;
				context.Geometry.WorldToLayer(ref a.X, ref a.Y);
				context.Geometry.WorldToLayer(ref b.X, ref b.Y);
				context.Geometry.WorldToLayer(ref c.X, ref c.Y);
				context.Geometry.WorldToLayer(ref d.X, ref d.Y);

				var viewPort = new Polygon(new Point[][] { new Point[] { a, b, c, d, a } });
				// The zoom level is truncated to choose the tile level.
				var tiles = new MapTileCover(context.MapSettings, tilesize, true).PolyCover(viewPort, (int)context.Zoomlevel);

				var mapTileLoader = _mapTileLoaders[layerIndex];
				// The loader is told how many tiles the current view needs.
				mapTileLoader.RenderSizeChanged(tiles.Length);
				foreach (var t in tiles)
                {
					// A missing tile is skipped for now. SetNeedsUpdate is passed along so a later
					// load can trigger a redraw.
					var tile = mapTileLoader.LoadMapTile(layer, sublayer, t, SetNeedsUpdate);
					if (tile != null)
                    {
						// The tile index times the tile size gives the tile's origin in layer
						// pixels. For example, tile (3, 5) with size 256 starts at (768, 1280).
						double a2 = t.Item1 * tilesize;
						double b2 = t.Item2 * tilesize;
						context.Geometry.LayerToViewport(ref a2, ref b2, false, false);
						var rect = SkiaSharp.SKRect.Create((float)a2, (float)b2, tilesize, tilesize);
						context.Canvas.DrawImage(tile, rect, null);
					}
                }

			}
			
        }
	}
}
