namespace Com.Evletro.Common.Efa.Basic {
    /// <summary>
    /// Elevation profile of a trip; lengths and heights are in meters, image sizes in pixels.
    /// </summary>
    public class ElevationData {

        /// <summary>
        /// Link to the elevation image; TotalUpwardMeters and TotalDownwardMeters default to -1, so
        /// check for -1 before summing or showing them.
        /// </summary>
        public string ElevationUrl { get; set; }

        public string DdYAxisImage { get; set; }

        public string SmallElevationUrl { get; set; }

        /// <summary>
        /// width in pixels of the elevation image
        /// </summary>
        public int PixelWidth { get; set; }

        /// <summary>
        /// height in pixels of the elevation image
        /// </summary>
        public int PixelHeight { get; set; }

        /// <summary>
        /// total length of the trip in meters 
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// maximum height of the trip in meters
        /// </summary>
        public double MaxHeightMeters { get; set; }

        /// <summary>
        /// minimum height of the trip in meters
        /// </summary>
        public double MinHeightMeters { get; set; }

        /// <summary>
        /// height of the starting point in meters
        /// </summary>
        public double OrigHeightMeter { get; set; }

        /// <summary>
        /// height of the last point in meters
        /// </summary>
        public double DestHeightMeter { get; set; }

        /// <summary>
        /// total incline of the trip in meters ( sum of differences between origin height and the
        /// first highest point , ... and the sum of the last highest point and the destination height )
        /// </summary>
        public double TotalInclineMeter { get; set; }

        /// <summary>
        /// total decline of the trip in meters 
        /// ( sum of differences between orign height and the first lowest point , ...
        /// and the sum of the last lowest point and the destination height)
        /// </summary>
        public double TotalDeclineMeters { get; set; }

        /// <summary>
        /// defined as the greatest difference of two height points divided by the distance between the
        /// points * 100
        /// </summary>
        public double MaxInclinePercent { get; set; }

        /// <summary>
        /// defined as the smallest difference of two height points divided by the distance between the
        /// points * 100
        /// </summary>
        public double MaxDeclinePercent { get; set; }

        /// <summary>
        /// total upward meters in trip; -1 means not defined
        /// </summary>
        public double TotalUpwardMeters { get; set; } = -1;

        /// <summary>
        /// total downward meters in trip; -1 means not defined
        /// </summary>
        public double TotalDownwardMeters { get; set; } = -1;

        // link to the picture of the elevation data
        public string ElevationImageUrl { get; set; }

        // link to the picture of the elevation data
        public string ElevationAxisUrl { get; set; }

       
    }
}
