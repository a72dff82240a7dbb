/*
 * Managed binding of a Java listener interface. An invoker type relays the single callback from
 * Java implementations.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [global::Android.Runtime.Register("com/belvitia/api/interfaces/ConfigurationListener", "", "Com.Belvitia.Api.Interfaces.IConfigurationListenerInvoker")]
    public interface IConfigurationListener : global::Com.Belvitia.Api.Interfaces.IBraintreeListener, global::Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// Takes a Configuration model; the signature string must match the Java method for JNI
        /// dispatch to find it.
        /// </summary>
        [Register("onConfigurationFetched", "(Lcom/belvitia/api/models/Configuration;)V", "GetOnConfigurationFetched_Lcom_belvitia_api_models_Configuration_Handler:Com.Belvitia.Api.Interfaces.IConfigurationListenerInvoker, braintree")]
        void OnConfigurationFetched(global::Com.Belvitia.Api.Models.Configuration p0);
    }
}
