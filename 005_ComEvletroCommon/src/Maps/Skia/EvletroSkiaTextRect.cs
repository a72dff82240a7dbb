/*
 * Greedy word wrap: SplitLine measures each space-separated word with the paint and starts a new
 * line whenever the next word would pass maxWidth. Lines are produced lazily, and a final line is
 * always yielded, empty for empty text.
 */
using System.Collections.Generic;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Skia
{
    public class EvletroSkiaTextRect
    {
        public static IEnumerable<Line> SplitLine(SKPaint paint, float maxWidth, string text)
        {
            var spaceWidth = paint.MeasureText(" ");
            var words = text.Split(new[] {' '}, System.StringSplitOptions.RemoveEmptyEntries);
            var line = new System.Text.StringBuilder();
            var sumWidth = 0f;
            foreach (var word in words)
            {
                var wordWidth = paint.MeasureText(word);
                var wordWithSpaceWidth = wordWidth + spaceWidth;
                // The fit test ignores the new word's trailing space, yet Width includes it; e.g.
                // maxWidth 100, space 5, words 40, 50, 30 give sums 45, then 100, then a break, so
                // the widths are 100 and 35.
                if (sumWidth + wordWidth <= maxWidth)
                {
                    line.Append(word);
                    line.Append(" ");
                    sumWidth += wordWithSpaceWidth;
                }
                else
                {
                    yield return new Line()
                    {
                        Value = line.ToString(0, sumWidth > 0 ? line.Length - 1: line.Length),
                        Width = sumWidth
                    };
                    line.Clear();
                    line.Append(word);
                    line.Append(" ");
                    sumWidth = wordWithSpaceWidth;
                }
            }
            yield return new Line() {Value = line.ToString(0, line.Length > 0 ? line.Length - 1 : 0), Width = sumWidth};
        }

        public struct Line
        {
            public string Value;
            public float Width;
        }
    }
}
