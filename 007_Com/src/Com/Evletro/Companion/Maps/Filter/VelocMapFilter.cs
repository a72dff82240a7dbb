using Com.Evletro.Common.Maps.Filter;

namespace Com.Evletro.Companion.Maps.Filter
{
    /// <summary>
    /// Registers argument in the app and generate system wide accesable views and controllers.
    /// </summary>
    public class VelocMapFilter : MapFilterSwitch
    {
        /// <summary>
        /// The profile key for this switch; it is turned on by default.
        /// </summary>
        public const string VelocKey = "veloc";
        public VelocMapFilter() : base(VelocKey)
        {
        }
        public VelocMapFilter(bool defaultValue) : base(VelocKey, defaultValue)
        {
        }
    }
}
