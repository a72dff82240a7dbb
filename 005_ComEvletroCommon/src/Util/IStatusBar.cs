/*
 * Declares setting the status bar colour and reading its height.
 */
using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
    public interface IStatusBar
    {
        void SetBackgroundColor(Color backgroundColor);
        int GetHeight();
    }
}
