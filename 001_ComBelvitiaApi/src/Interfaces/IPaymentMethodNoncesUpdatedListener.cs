/*
 * Binds a Java listener whose callback carries a collection. It extends IBraintreeListener and
 * relays calls through an invoker type.
 */
using System;
using Android.Runtime;
using Java.Interop;
using System.Collections.Generic;
namespace Com.Belvitia.Api.Interfaces
{
    [global::Android.Runtime.Register("com/belvitia/api/interfaces/PaymentMethodNoncesUpdatedListener", "", "Com.Belvitia.Api.Interfaces.IPaymentMethodNoncesUpdatedListenerInvoker")]
    public interface IPaymentMethodNoncesUpdatedListener : global::Com.Belvitia.Api.Interfaces.IBraintreeListener, global::Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// The Java signature takes java.util.List. The binding exposes it as
        /// IList&lt;PaymentMethodNonce&gt;, so the element type is fixed on the managed side.
        /// </summary>
        [Register("onPaymentMethodNoncesUpdated", "(Ljava/util/List;)V", "GetOnPaymentMethodNoncesUpdated_Ljava_util_List_Handler:Com.Belvitia.Api.Interfaces.IPaymentMethodNoncesUpdatedListenerInvoker, braintree")]
        void OnPaymentMethodNoncesUpdated(global::System.Collections.Generic.IList<global::Com.Belvitia.Api.Models.PaymentMethodNonce> p0);
    }
}
