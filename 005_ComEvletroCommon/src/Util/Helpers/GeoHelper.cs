using System;

namespace Com.Evletro.Common.Util.Helpers
{
    public class GeoHelper
    {

        /// <summary>
        /// Local value of pi; it matches Math.PI to double precision.
        /// </summary>
        private const double PIx = 3.141592653589793;
        /// <summary>
        /// Equatorial Earth radius in kilometres, so distances come out in km.
        /// </summary>
        private const double RADIUS = 6378.16;


        /// <summary>
        /// Convert degrees to Radians
        /// 
        /// Parameters:
        /// degrees Degrees
        /// 
        /// Return Value:
        /// The equivalent in radians
        /// </summary>
        static double Radians(double degrees)
        {

            return degrees * PIx / 180;
        }

        /// <summary>
        /// Calculate the distance between two points on the Earth (using the Haversine formula)
        /// 
        /// Parameters:
        /// longitudeA, latitudeA Position of point 1 in decimal degrees
        /// longitudeB, latitudeB Position of point 2 in decimal degrees
        /// 
        /// Return Value:
        /// The distance between the points in kilometres
        /// </summary>
        public static double DistanceBetween(double longitudeA, double latitudeA, double longitudeB, double latitudeB) //! Distance between 2 points
        {

            double dLatitude = Radians(latitudeB - latitudeA);
            double dLongitude = Radians(longitudeB - longitudeA);
            double a = Math.Sin(dLatitude / 2) * Math.Sin(dLatitude / 2) + Math.Cos(Radians(latitudeA)) * Math.Cos(Radians(latitudeB)) * (Math.Sin(dLongitude / 2) * Math.Sin(dLongitude / 2));
            return 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)) * RADIUS;
        }
    }
}
