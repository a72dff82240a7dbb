/*
 * Managed binding of a Java listener interface that extends IBraintreeListener. Register links it
 * to an invoker that forwards Java calls.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [global::Android.Runtime.Register("com/belvitia/api/interfaces/PaymentMethodNonceCreatedListener", "", "Com.Belvitia.Api.Interfaces.IPaymentMethodNonceCreatedListenerInvoker")]
    public interface IPaymentMethodNonceCreatedListener : global::Com.Belvitia.Api.Interfaces.IBraintreeListener, global::Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// Receives a PaymentMethodNonce; this signature matches the deleted listener's, and only
        /// the Java method name differs.
        /// </summary>
        [Register("onPaymentMethodNonceCreated", "(Lcom/belvitia/api/models/PaymentMethodNonce;)V", "GetOnPaymentMethodNonceCreated_Lcom_belvitia_api_models_PaymentMethodNonce_Handler:Com.Belvitia.Api.Interfaces.IPaymentMethodNonceCreatedListenerInvoker, braintree")]
        void OnPaymentMethodNonceCreated(global::Com.Belvitia.Api.Models.PaymentMethodNonce p0);
    }
}
