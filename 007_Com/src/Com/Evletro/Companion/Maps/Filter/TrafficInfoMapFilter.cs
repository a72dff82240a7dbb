namespace Com.Evletro.Companion.Maps.Filter
{
    /// <summary>
    /// Registers argument in the app and generate system wide accesable views and controllers.
    /// </summary>
    public class TrafficInfoMapFilter : MapFilterSwitch
    {
        /// <summary>
        /// The profile key under which the traffic-info on/off state is stored.
        /// </summary>
        public const string TrafficInfoKey = "map_layer_traffic_enabled";
        /// <summary>
        /// Turned on by default.
        /// </summary>
        public TrafficInfoMapFilter() : base(TrafficInfoKey)
        {
        }
        public TrafficInfoMapFilter(bool defaultValue) : base(TrafficInfoKey, defaultValue)
        {
        }
        
    }
}
