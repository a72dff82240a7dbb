using Xamarin.Forms;

namespace Com.Evletro.Companion.CustomControl
{
    /// <summary>
    /// A ViewCell of its own type, so that the platform can give its rows their own touch handling.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
    }
}
