using Com.Evletro.Common.Efa.Content;
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Companion.Efa.Content
{
    /// <summary>
    /// TripCategoryController extension with mode sharing presets.
    /// </summary>
    public class ModeSharingTripCategoryController : TripCategoryController
    {
        /// <summary>
        /// Constructs a new ModeSharingTripCategoryController with a preset key.
        /// </summary>
        public ModeSharingTripCategoryController(string key, EfaConfig efa) : base(key, efa)
        {

        }
    }
}
