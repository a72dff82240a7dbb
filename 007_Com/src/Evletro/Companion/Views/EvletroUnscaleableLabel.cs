using Xamarin.Forms;

namespace Evletro.Companion.Views
{
    /// <summary>
    /// A label whose text keeps its size when the system font scale changes; the platform
    /// renderer sets the size in device-independent pixels.
    /// </summary>
    public class EvletroUnscaleableLabel : Label
    {
    }
}
