/*
 * Binds a Java callback with two outcomes. It does not extend IBraintreeListener, unlike the
 * listener interfaces here.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Interfaces
{
    [Register("com/belvitia/api/interfaces/PayPalApprovalCallback", "", "Com.Belvitia.Api.Interfaces.IPayPalApprovalCallbackInvoker")]
    public interface IPayPalApprovalCallback : global::Android.Runtime.IJavaObject, IDisposable
    {
        /// <summary>
        /// Takes no arguments, with signature ()V.
        /// </summary>
        [Register("onCancel", "()V", "GetOnCancelHandler:Com.Belvitia.Api.Interfaces.IPayPalApprovalCallbackInvoker, braintree")]
        void OnCancel();
        /// <summary>
        /// Receives an Android Intent, passed as an Android.Content.Intent wrapper.
        /// </summary>
        [Register("onComplete", "(Landroid/content/Intent;)V", "GetOnComplete_Landroid_content_Intent_Handler:Com.Belvitia.Api.Interfaces.IPayPalApprovalCallbackInvoker, braintree")]
        void OnComplete(global::Android.Content.Intent p0);
    }
}
