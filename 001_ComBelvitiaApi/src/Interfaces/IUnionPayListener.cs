/*
 * Managed binding of a Java listener interface with two callbacks. It extends IBraintreeListener,
 * and an invoker relays calls from Java implementations.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [global::Android.Runtime.Register("com/belvitia/api/interfaces/UnionPayListener", "", "Com.Belvitia.Api.Interfaces.IUnionPayListenerInvoker")]
    public interface IUnionPayListener : global::Com.Belvitia.Api.Interfaces.IBraintreeListener, global::Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// Gets a UnionPayCapabilities model from Java.
        /// </summary>
        [Register("onCapabilitiesFetched", "(Lcom/belvitia/api/models/UnionPayCapabilities;)V", "GetOnCapabilitiesFetched_Lcom_belvitia_api_models_UnionPayCapabilities_Handler:Com.Belvitia.Api.Interfaces.IUnionPayListenerInvoker, braintree")]
        void OnCapabilitiesFetched(global::Com.Belvitia.Api.Models.UnionPayCapabilities p0);
        /// <summary>
        /// Signature (Ljava/lang/String;Z)V: a Java string arrives as a C# string and a Java
        /// boolean as a bool; the code assigns them no further meaning.
        /// </summary>
        [Register("onSmsCodeSent", "(Ljava/lang/String;Z)V", "GetOnSmsCodeSent_Ljava_lang_String_ZHandler:Com.Belvitia.Api.Interfaces.IUnionPayListenerInvoker, braintree")]
        void OnSmsCodeSent(string p0, bool p1);
    }
}
