namespace Com.Evletro.Common.Efa.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Com.Evletro.Common.Profile;
    using Com.Evletro.Common.Util;

    /// <summary>
    /// Builds the trip categories a trip search asks: public transport on the active journey
    /// planner, and multimodal trips on each planner configured as multimodal.
    /// </summary>
    public class TripCategoryControllerFactory
    {
        public const string PUBLIC_TRANSPORT = "PublicTransport";
        public const string MULTIMODAL = "Multimodal";

        public int TripCategoryControllerCount => 1 + AppConfig.Instance.EfaConfigs.Values.Count(efa => efa.IsMultimodal);

        /// <summary>
        /// Each call builds new controllers, so each caller gets its own requests and events.
        /// </summary>
        public List<TripCategoryController> GetTripCategoryControllerList()
        {
            List<TripCategoryController> list = new List<TripCategoryController>();
            list.Add(new TripCategoryController(PUBLIC_TRANSPORT, ProfileManager.Instance.GetActiveEfa()));
            foreach (AppConfig.EfaConfig efa in AppConfig.Instance.EfaConfigs.Values.Where(efa => efa.IsMultimodal))
            {
                list.Add(new TripCategoryController(MULTIMODAL, efa));
            }
            return list;
        }
    }
}
