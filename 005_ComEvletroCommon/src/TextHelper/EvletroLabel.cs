using Xamarin.Forms;

namespace Com.Evletro.Common.TextHelper
{
    /// <summary>
    /// A Label of its own type, so that the platform can give it its own renderer.
    /// </summary>
    public class EvletroLabel : Label
    {
    }
}
