/*
 * Binds a Java callback with a failure path and a success path. It does not extend
 * IBraintreeListener, and the invoker type relays calls from Java objects.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [global::Android.Runtime.Register("com/belvitia/api/interfaces/PaymentMethodNonceCallback", "", "Com.Belvitia.Api.Interfaces.IPaymentMethodNonceCallbackInvoker")]
    public interface IPaymentMethodNonceCallback : global::Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// Gets a Java exception wrapped as Java.Lang.Exception.
        /// </summary>
        [Register("failure", "(Ljava/lang/Exception;)V", "GetFailure_Ljava_lang_Exception_Handler:Com.Belvitia.Api.Interfaces.IPaymentMethodNonceCallbackInvoker, braintree")]
        void Failure(global::Java.Lang.Exception p0);
        /// <summary>
        /// Gets a PaymentMethodNonce model, which the signature names by its Java class path.
        /// </summary>
        [Register("success", "(Lcom/belvitia/api/models/PaymentMethodNonce;)V", "GetSuccess_Lcom_belvitia_api_models_PaymentMethodNonce_Handler:Com.Belvitia.Api.Interfaces.IPaymentMethodNonceCallbackInvoker, braintree")]
        void Success(global::Com.Belvitia.Api.Models.PaymentMethodNonce p0);
    }
}
