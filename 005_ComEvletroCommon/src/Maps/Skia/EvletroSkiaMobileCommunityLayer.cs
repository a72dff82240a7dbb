/*
 * An image layer placed at a given center and size that also carries a Report object, set once in
 * the constructor and read-only outside the class.
 */
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Util.Basic;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Skia
{
    public class EvletroSkiaMobileCommunityLayer : EvletroSkiaImageLayer
    {


        public Report Report { get; private set; }


        public EvletroSkiaMobileCommunityLayer(SKImage image, Point center, Size size, Report report) : base(image, center, size)
        {
            Report = report;
        }
    }
}
