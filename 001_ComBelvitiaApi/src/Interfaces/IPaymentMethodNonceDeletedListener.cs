/*
 * Managed binding of a Java listener interface that extends IBraintreeListener. An invoker type
 * relays the callback from Java implementations.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [global::Android.Runtime.Register("com/belvitia/api/interfaces/PaymentMethodNonceDeletedListener", "", "Com.Belvitia.Api.Interfaces.IPaymentMethodNonceDeletedListenerInvoker")]
    public interface IPaymentMethodNonceDeletedListener : global::Com.Belvitia.Api.Interfaces.IBraintreeListener, global::Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// The Java method onPaymentMethodNonceDeleted takes a single PaymentMethodNonce, as its
        /// JNI signature shows.
        /// </summary>
        [Register("onPaymentMethodNonceDeleted", "(Lcom/belvitia/api/models/PaymentMethodNonce;)V", "GetOnPaymentMethodNonceDeleted_Lcom_belvitia_api_models_PaymentMethodNonce_Handler:Com.Belvitia.Api.Interfaces.IPaymentMethodNonceDeletedListenerInvoker, braintree")]
        void OnPaymentMethodNonceDeleted(global::Com.Belvitia.Api.Models.PaymentMethodNonce p0);
    }
}
