using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Basic;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Skia
{
    /// <summary>
    /// Map image of a live vehicle; keeps the vehicle so a tap can show its line and stops.
    /// </summary>
    public class VelocSkiaImageLayer : EvletroSkiaImageLayer
    {
        public Veloc Veloc { get; private set; }

        protected VelocSkiaImageLayer(SKImage image, Point center, Size size, Veloc veloc) : base(image, center, size)
        {
            Veloc = veloc;
        }

        public static VelocSkiaImageLayer CreateInstance(SKImage image, Point center, Size size, Veloc veloc)
        {
            return new VelocSkiaImageLayer(image, center, size, veloc);
        }
    }
}
