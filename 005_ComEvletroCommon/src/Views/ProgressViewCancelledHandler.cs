/*
 * Delegate type passed to ShowPleaseWait, taking only the sender.
 */
namespace Com.Evletro.Common.Views
{
    public delegate void ProgressViewCancelledHandler(object sender);
}
