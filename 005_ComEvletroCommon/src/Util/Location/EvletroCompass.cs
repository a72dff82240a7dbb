/*
 * Base for platform compass implementations, which report a heading in degrees through
 * OnHeadingChanged between Start and Stop, plus a static helper that turns a degree value into a
 * localized cardinal point name. The helper treats 0 as east, negative values as the northern half
 * and positive values as the southern half. The sign picks the half, and the magnitude picks one
 * of five sectors, each 45 degrees wide.
 */
using System;

namespace Com.Evletro.Common.Util.Location
{
    public abstract class EvletroCompass : IEvletroCompass
    {
        public abstract bool IsSupported
        { 
            get;
            
        }

        public abstract bool IsRunning();

        public abstract void Start();

        public abstract void Stop();
        

        public abstract event EventHandler<double> OnHeadingChanged;


        /// <summary>
        /// Boundaries are strict, so exactly -22.5 falls to NorthEast and exactly 22.5 falls to
        /// SouthEast. For example, -90 gives North, 100 gives South, and any value at or past
        /// ±157.5 gives West.
        /// </summary>
        public static string GetHeadingString( double deg)
        {
            string sHeading;
            if (deg < 0)
            {
                if (deg > -22.5)
                {
                    sHeading = I18n.I18n.Get("CardinalPoint_East");   // E
                }
                else  if (deg > -67.5)
                {
                    sHeading = I18n.I18n.Get("CardinalPoint_NorthEast");   // NE
                }
                else if (deg > -112.5)
                {
                    sHeading = I18n.I18n.Get("CardinalPoint_North");   // N
                }
                else if (deg > -157.5)
                {
                    sHeading = I18n.I18n.Get("CardinalPoint_NorthWest");   // NW
                }
                else
                { 
                    sHeading = I18n.I18n.Get("CardinalPoint_West");   // W
                }
            }
            else {
                if (deg < 22.5)
                {
                    sHeading = I18n.I18n.Get("CardinalPoint_East");   // E
                }
                else if (deg < 67.5)
                {
                    sHeading = I18n.I18n.Get("CardinalPoint_SouthEast");   // SE
                }
                else if (deg < 112.5)
                {
                    sHeading = I18n.I18n.Get("CardinalPoint_South");   // S
                }
                else if (deg < 157.5)
                {
                    sHeading = I18n.I18n.Get("CardinalPoint_SouthWest");   // SW
                }
                else
                {
                    sHeading = I18n.I18n.Get("CardinalPoint_West");   // W
                }
            }
            return sHeading;
        }
        
    }
}
