/*
 * A point-of-interest switch filter with two kinds of key. The bool-only constructors use the
 * fixed key "ShowPois". The drawClass constructors derive the key "poi_" plus the number, so
 * drawClass 3 gives "poi_3", and they record DrawClass. Copy goes through the private constructor,
 * which copies the base switch state and DrawClass.
 */
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Companion.Maps.Filter
{
    /// <summary>
    /// Registers argument in the app and generate system wide accesable views and controllers.
    /// </summary>
    public class PoiMapFilter : MapFilterSwitch
    {
        public int DrawClass
        {
            get; set;
        }

        public PoiMapFilter(bool defaultValue, bool showIcon, string iconName) : base("ShowPois", defaultValue, showIcon, iconName)
        {
            
        }

        public PoiMapFilter(bool defaultValue) : base("ShowPois", defaultValue)
        {

        }
        
        /// <summary>
        /// No icon, an empty icon name, and off by default.
        /// </summary>
        public PoiMapFilter(int drawClass) : this(drawClass, false, "", false)
        {
        }

        /// <summary>
        /// Constructor for base class registration
        /// </summary>
        /// <param name="iconName">Icon name.</param>
        public PoiMapFilter(int drawClass, bool showIcon, string iconName, bool defaultValue = false) : base("poi_" + drawClass.ToString(), defaultValue, showIcon, iconName)
        {
            DrawClass = drawClass;
            // Sets the same key string that was already passed to the base constructor.
            Key = "poi_" + drawClass.ToString();
            
        }

        private PoiMapFilter(PoiMapFilter poiMapFilter) : base(poiMapFilter)
        {
            DrawClass = poiMapFilter.DrawClass;
        }

        public override IMapFilter Copy()
        {
            return new PoiMapFilter(this);
        }
    }
}
