/*
 * Managed view of a Java listener interface. Register maps it to its Java name and to an invoker
 * type that forwards calls when a Java object implements it.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [Register("com/belvitia/api/interfaces/AmericanExpressListener", "", "Com.Belvitia.Api.Interfaces.IAmericanExpressListenerInvoker")]
    public interface IAmericanExpressListener : global::Com.Belvitia.Api.Interfaces.IBraintreeListener, global::Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// The JNI signature links this to Java's onRewardsBalanceFetched, which takes an
        /// AmericanExpressRewardsBalance.
        /// </summary>
        [Register("onRewardsBalanceFetched", "(Lcom/belvitia/api/models/AmericanExpressRewardsBalance;)V", "GetOnRewardsBalanceFetched_Lcom_belvitia_api_models_AmericanExpressRewardsBalance_Handler:Com.Belvitia.Api.Interfaces.IAmericanExpressListenerInvoker, braintree")]
        void OnRewardsBalanceFetched(global::Com.Belvitia.Api.Models.AmericanExpressRewardsBalance p0);
    }
}
