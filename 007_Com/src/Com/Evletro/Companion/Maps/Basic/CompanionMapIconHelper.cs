using Com.Evletro.Common;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Companion.Maps.Basic
{
    /// <summary>
    /// Icon helper class to apply correct size to icons.
    /// </summary>
    public class CompanionMapIconHelper : EvletroMapIconHelper
    {
        /// <summary>
        /// Returns the desired sign size for the given icon.
        /// </summary>
        /// <param name="iconName">Name of the icon</param>
        /// <returns>size information</returns>
        public override Size SizeForIcon(string iconName)
        {
            // Every icon gets 20 by 20, whatever its name.
            return new Size(20, 20);
        }
    }
}
