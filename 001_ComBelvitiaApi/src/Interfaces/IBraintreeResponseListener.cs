/*
 * Binds a generic Java response listener. Java generics are erased, so the type parameter T is
 * kept only as metadata.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [global::Android.Runtime.Register("com/belvitia/api/interfaces/BraintreeResponseListener", "", "Com.Belvitia.Api.Interfaces.IBraintreeResponseListenerInvoker")]
    [global::Java.Interop.JavaTypeParameters(new[] { "T" })]
    public interface IBraintreeResponseListener : global::Android.Runtime.IJavaObject, IDisposable
    {
        // Because of erasure the argument is typed Java.Lang.Object, and handlers must cast it to
        // the expected type.
        [Register("onResponse", "(Ljava/lang/Object;)V", "GetOnResponse_Ljava_lang_Object_Handler:Com.Belvitia.Api.Interfaces.IBraintreeResponseListenerInvoker, braintree")]
        void OnResponse(global::Java.Lang.Object p0);
    }
}
