/*
 * Binds a Java callback with a check method and an action method. The interface itself sets no
 * order for calling them.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [global::Android.Runtime.Register("com/belvitia/api/interfaces/QueuedCallback", "", "Com.Belvitia.Api.Interfaces.IQueuedCallbackInvoker")]
    public interface IQueuedCallback : global::Android.Runtime.IJavaObject, IDisposable
    {
        [Register("run", "()V", "GetRunHandler:Com.Belvitia.Api.Interfaces.IQueuedCallbackInvoker, braintree")]
        void Run();
        /// <summary>
        /// Signature ()Z returns a Java boolean, which maps to a C# bool.
        /// </summary>
        [Register("shouldRun", "()Z", "GetShouldRunHandler:Com.Belvitia.Api.Interfaces.IQueuedCallbackInvoker, braintree")]
        bool ShouldRun();
    }
}
