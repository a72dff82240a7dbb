/*
 * Binds a Java error listener interface. Its invoker type relays the callback from Java
 * implementations to managed code.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [global::Android.Runtime.Register("com/belvitia/api/interfaces/BraintreeErrorListener", "", "Com.Belvitia.Api.Interfaces.IBraintreeErrorListenerInvoker")]
    public interface IBraintreeErrorListener : global::Com.Belvitia.Api.Interfaces.IBraintreeListener, global::Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// The argument is a Java.Lang.Exception that wraps a Java throwable, not a
        /// System.Exception.
        /// </summary>
        [Register("onError", "(Ljava/lang/Exception;)V", "GetOnError_Ljava_lang_Exception_Handler:Com.Belvitia.Api.Interfaces.IBraintreeErrorListenerInvoker, braintree")]
        void OnError(global::Java.Lang.Exception p0);
    }
}
