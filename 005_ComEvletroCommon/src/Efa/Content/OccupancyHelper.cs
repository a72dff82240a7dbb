using System.Globalization;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.Content
{
    /// <summary>
    /// Icons and texts for how full a vehicle is: from the journey planner's occupancy level
    /// (1 many seats, 2 few seats, 3 standing room, 4 full; 0 or less unknown) or from the
    /// latest occupancy report of the mobile community (0, 50 or 100 percent).
    /// </summary>
    public class OccupancyHelper
    {
        #region Instance
        private static OccupancyHelper _instance;

        public static OccupancyHelper Instance
        {
            get { return _instance ?? (_instance = new OccupancyHelper()); }
            set { _instance = value; }
        }
        #endregion

        /// <summary>
        /// The level of a journey-planner occupancy value, or null when it is unknown.
        /// </summary>
        public static Occupancy? FromEFAOccupancy(int efaOccupancy)
        {
            if (efaOccupancy <= 0)
            {
                return null;
            }
            if (efaOccupancy == 1)
            {
                return Occupancy.LOW;
            }
            return efaOccupancy == 2 ? Occupancy.MEDIUM : Occupancy.HIGH;
        }

        /// <summary>
        /// The level of an occupancy report (percent: up to 33 low, up to 66 medium, above high),
        /// or null when there is no readable report.
        /// </summary>
        public static Occupancy? FromReport(Report report)
        {
            if (report == null || report.Type != ReportType.OCCUPANCY || !float.TryParse(report.Content, NumberStyles.Float, CultureInfo.InvariantCulture, out float percent))
            {
                return null;
            }
            if (percent <= 33)
            {
                return Occupancy.LOW;
            }
            return percent <= 66 ? Occupancy.MEDIUM : Occupancy.HIGH;
        }

        /// <summary>
        /// The icon of the journey-planner occupancy ("occupancy_low/medium/high"); null when
        /// unknown.
        /// </summary>
        public virtual ImageSource GetEFAOccupancyIconName(int efaOccupancy)
        {
            return IconOf(FromEFAOccupancy(efaOccupancy));
        }

        public virtual string GetEFAOccupancyText(int efaOccupancy)
        {
            return TextOf(FromEFAOccupancy(efaOccupancy));
        }

        public virtual ImageSource GetMCOccupancyImageSource(Report report)
        {
            return IconOf(FromReport(report));
        }

        public virtual string GetMCOccupancyText(Report report)
        {
            return TextOf(FromReport(report));
        }

        protected virtual ImageSource IconOf(Occupancy? occupancy)
        {
            return occupancy == null ? null : ImageHelper.GetImageSource("occupancy_" + occupancy.Value.ToString().ToLowerInvariant());
        }

        /// <summary>
        /// "Occupancy_LOW", "Occupancy_MEDIUM" or "Occupancy_HIGH" in the current language; empty
        /// when unknown.
        /// </summary>
        protected virtual string TextOf(Occupancy? occupancy)
        {
            return occupancy == null ? string.Empty : I18n.I18n.Get("Occupancy_" + occupancy.Value);
        }
    }
}
