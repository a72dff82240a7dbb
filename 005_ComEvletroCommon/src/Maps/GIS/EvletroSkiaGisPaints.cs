/*
 * Builds SkiaSharp paints once from a GIS style set and looks them up by draw class when
 * rendering. The constructor walks the area, line and point styles and fills seven dictionaries
 * keyed by DrawClass. The getters wrap TryGetValue, so a draw class without a paint returns false
 * and a null paint. Every paint has antialiasing turned off. A later style with the same draw
 * class overwrites the earlier one.
 */
using SkiaSharp;
using System.Collections.Generic;

namespace Com.Evletro.Common.Maps.GIS {
    public class EvletroSkiaGisPaints {
        /// <summary>
        /// Keyed by style DrawClass; each getter below reads exactly one of these maps.
        /// </summary>
        readonly Dictionary<int, SKPaint> m_AreaFillPaints = new Dictionary<int, SKPaint>();
        readonly Dictionary<int, SKPaint> m_AreaStrokePaints = new Dictionary<int, SKPaint>();
        readonly Dictionary<int, SKPaint> m_AreaCaptionPaints = new Dictionary<int, SKPaint>();
        readonly Dictionary<int, SKPaint> m_LineFillPaints = new Dictionary<int, SKPaint>();
        readonly Dictionary<int, SKPaint> m_LineStrokePaints = new Dictionary<int, SKPaint>();
        readonly Dictionary<int, SKPaint> m_LineCaptionPaints = new Dictionary<int, SKPaint>();
        readonly Dictionary<int, SKPaint> m_PointCaptionPaints = new Dictionary<int, SKPaint>();

        /// <summary>
        /// Typefaces are looked up here, once per captioned style, rather than at draw time.
        /// </summary>
        public EvletroSkiaGisPaints(EvletroGisStyles styles) {
            foreach (var s in styles.AreaStyles) {
                m_AreaFillPaints[s.DrawClass] = new SKPaint {
                    Color = s.Color.Color.ARGB, Style = SKPaintStyle.Fill, IsAntialias = false,
                };
                // A nonzero border color gets a stroke of the style's line width. Without one, a
                // shadow color, if set, is used with ShadowOffsetX as its stroke width. With
                // neither, the area has no stroke paint.
                if (s.Color.Border.ARGB != 0) {
                    m_AreaStrokePaints[s.DrawClass] = new SKPaint {
                        Color = s.Color.Border.ARGB, Style = SKPaintStyle.Stroke, StrokeWidth = s.LineWidth.Width,
                        IsAntialias = false,
                    };
                }
                else if (!s.ShadowColor.IsNone()) {
                    m_AreaStrokePaints[s.DrawClass] = new SKPaint {
                        Color = s.ShadowColor.ARGB, Style = SKPaintStyle.Stroke, StrokeWidth = s.ShadowOffsetX,
                        IsAntialias = false,
                    };
                }

                // Captions need a font family and a positive size. Caption paints use Stroke style
                // with the text border width, so they draw outlined text.
                if (!string.IsNullOrEmpty(s.Font.Family) && s.Font.Size > 0) {
                    SKTypeface typeface = SKTypeface.FromFamilyName(s.Font.Family);
                    m_AreaCaptionPaints[s.DrawClass] = new SKPaint {
                        Style = SKPaintStyle.Stroke, Color = s.Color.Text.ARGB,
                        TextSize = s.Font.Size, Typeface = typeface, StrokeWidth = s.TextBorderWidth.Width,
                        IsAntialias = false, IsLinearText = true, SubpixelText = false,
                    };
                }
            }

            foreach (var s in styles.LineStyles) {
                var cap = SKStrokeCap.Round;
                var join = SKStrokeJoin.Round;
                // Draw classes 45 and 46 get square caps. A dash pattern still switches them to
                // butt caps, because that check comes afterwards.
                if (s.DrawClass == 46 || s.DrawClass == 45) // auto bahn
                {
                    cap = SKStrokeCap.Square;
                }

                if (s.Dash.On > 0) {
                    cap = SKStrokeCap.Butt;
                }

                // A zero line width leaves that class without a fill paint.
                if (s.LineWidth.Width > 0) {
                    var paint = new SKPaint() {
                        Color = s.Color.Color.ARGB, Style = SKPaintStyle.Stroke, StrokeCap = cap, StrokeJoin = join,
                        StrokeWidth = s.LineWidth.Width, IsAntialias = false,
                    };
                    m_LineFillPaints[s.DrawClass] = paint;
                }

                // The border paint is wider than the fill by LineWidthBorder, so width 4 with
                // border 2 gives a stroke of 6.
                if (s.LineWidthBorder.Width > 0) {
                    m_LineStrokePaints[s.DrawClass] = new SKPaint() {
                        Color = s.Color.Border.ARGB, Style = SKPaintStyle.Stroke, StrokeCap = cap, StrokeJoin = join,
                        StrokeWidth = s.LineWidth.Width + s.LineWidthBorder.Width, IsAntialias = false,
                    };
                }

                if (!string.IsNullOrEmpty(s.Font.Family) && s.Font.Size > 0) {
                    SKTypeface typeface = SKTypeface.FromFamilyName(s.Font.Family);
                    m_LineCaptionPaints[s.DrawClass] = new SKPaint {
                        Style = SKPaintStyle.Stroke, Color = s.Color.Text.ARGB,
                        TextSize = s.Font.Size, Typeface = typeface, StrokeWidth = s.TextBorderWidth.Width,
                        IsAntialias = false, IsLinearText = true, SubpixelText = false,
                    };
                }
            }

            // Points get only caption paints, built by the same rule as area and line captions.
            foreach (var p in styles.PointStyels) {
                if (!string.IsNullOrEmpty(p.Font.Family) && p.Font.Size > 0) {
                    SKTypeface typeface = SKTypeface.FromFamilyName(p.Font.Family);
                    m_PointCaptionPaints[p.DrawClass] = new SKPaint {
                        Style = SKPaintStyle.Stroke, Color = p.Color.Text.ARGB,
                        TextSize = p.Font.Size, Typeface = typeface, StrokeWidth = p.TextBorderWidth.Width,
                        IsAntialias = false, IsLinearText = true, SubpixelText = false,
                    };
                }
            }
        }

        public bool AreaFillPaint(int drawClass, out SKPaint paint) {
            // Returns false and a null paint when the draw class had no area style.
            return m_AreaFillPaints.TryGetValue(drawClass, out paint);
        }

        public bool AreaStrokePaint(int drawClass, out SKPaint paint) {
            // Absent when the area style had neither a border color nor a shadow color.
            return m_AreaStrokePaints.TryGetValue(drawClass, out paint);
        }

        public bool AreaCaptionPaint(int drawClass, out SKPaint paint) {
            return m_AreaCaptionPaints.TryGetValue(drawClass, out paint);
        }

        public bool LineFillPaint(int drawClass, out SKPaint paint) {
            return m_LineFillPaints.TryGetValue(drawClass, out paint);
        }

        public bool LineStrokePaint(int drawClass, out SKPaint paint) {
            // Absent when LineWidthBorder was not positive.
            return m_LineStrokePaints.TryGetValue(drawClass, out paint);
        }

        public bool LineCaptionPaint(int drawClass, out SKPaint paint) {
            return m_LineCaptionPaints.TryGetValue(drawClass, out paint);
        }

        public bool PointCaptionPaint(int drawClass, out SKPaint paint) {
            return m_PointCaptionPaints.TryGetValue(drawClass, out paint);
        }
    }
}
