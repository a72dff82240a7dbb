/*
 * Managed binding of a Java listener interface. Register gives the Java name and the invoker type
 * used when a Java object implements it.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [global::Android.Runtime.Register("com/belvitia/api/interfaces/BraintreePaymentResultListener", "", "Com.Belvitia.Api.Interfaces.IBraintreePaymentResultListenerInvoker")]
    public interface IBraintreePaymentResultListener : global::Com.Belvitia.Api.Interfaces.IBraintreeListener, global::Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// Gets a BraintreePaymentResult model from Java; the JNI signature
        /// (Lcom/belvitia/api/models/BraintreePaymentResult;)V must match the Java method exactly.
        /// </summary>
        [Register("onBraintreePaymentResult", "(Lcom/belvitia/api/models/BraintreePaymentResult;)V", "GetOnBraintreePaymentResult_Lcom_belvitia_api_models_BraintreePaymentResult_Handler:Com.Belvitia.Api.Interfaces.IBraintreePaymentResultListenerInvoker, braintree")]
        void OnBraintreePaymentResult(global::Com.Belvitia.Api.Models.BraintreePaymentResult p0);
    }
}
