/*
 * Declares scaling a single font size and adjusting the default fonts in a resource dictionary.
 */
using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
    public interface IFontAccessibilityUtil
    {
        double AdjustFontSize(double originalFontSize);
        void AdjustDefaultFonts(ResourceDictionary resources);
    }
}
