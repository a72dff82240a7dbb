using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common
{
    /// <summary>
    /// Has no members; constructing it does nothing.
    /// </summary>
    public class Common
    {
        public Common()
        {

        }
    }
}
