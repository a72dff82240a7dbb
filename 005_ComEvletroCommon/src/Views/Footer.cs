/*
 * Abstract base whose subclasses supply the footer's view by overriding GetView.
 */
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    public abstract class Footer
    {
        public abstract View GetView();
    }
}
