/*
 * Declares a sealed class that has no fields and whose constructor does nothing.
 */
namespace DE.Evveria.Gardano.Android.Lib.UI.View.Produktreadyview
{
    public sealed class DirectPaymentsAdapter
    {
        public DirectPaymentsAdapter()
        {
        }
    }
}
