/*
 * Managed binding of a Java listener with one callback. Register names an invoker type that relays
 * calls made on Java implementations.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [global::Android.Runtime.Register("com/belvitia/api/interfaces/BraintreeCancelListener", "", "Com.Belvitia.Api.Interfaces.IBraintreeCancelListenerInvoker")]
    public interface IBraintreeCancelListener : global::Com.Belvitia.Api.Interfaces.IBraintreeListener, global::Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// Signature (I)V passes a Java int, which arrives as a C# int.
        /// </summary>
        [Register("onCancel", "(I)V", "GetOnCancel_IHandler:Com.Belvitia.Api.Interfaces.IBraintreeCancelListenerInvoker, braintree")]
        void OnCancel(int p0);
    }
}
