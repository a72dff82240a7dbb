/*
 * Payload-free event with only a source and time; TimeObserver raises it when nothing is due.
 */
using Com.Evletro.Common.Navigation.Observer;

namespace Com.Evletro.Common.Navigation.Events
{
    public class EmptyUpdateEventArgs : NavigationEventArgs
    {
        public EmptyUpdateEventArgs(NavigationObserver source) : base(source)
        {
        }
    }
}
