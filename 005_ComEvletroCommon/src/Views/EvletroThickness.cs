/*
 * Builds Thickness values; the four-side overload swaps left and right when the app config sets
 * right-to-left layout.
 */
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    public static class EvletroThickness
    {
        public const double PADDING_8 = 8;
        public const double PADDING_16 = 16;

        public static Thickness Thickness(double uniformSize)
        {
            return new Thickness(uniformSize);
        }

        public static Thickness Thickness(double horizontalSize, double verticalSize)
        {
            return new Thickness(horizontalSize, verticalSize);
        }

        /// <summary>
        /// Example: Thickness(left: 8) gives a left margin of 8 normally but a right margin of 8
        /// under Layout_RTL; top and bottom never swap. A positional call with two arguments picks
        /// the overload above instead.
        /// </summary>
        public static Thickness Thickness(double left = 0, double top = 0, double right = 0, double bottom = 0)
        {
            return new Thickness(
                AppConfig.Instance.Layout_RTL ? right : left,   // assertNotRTL
                top,
                AppConfig.Instance.Layout_RTL ? left : right,   // assertNotRTL
                bottom);
        }
    }
}
