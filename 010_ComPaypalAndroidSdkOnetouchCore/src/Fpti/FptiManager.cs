/*
 * Managed binding for a Java class of an Android SDK. It exposes only the JNI peer data that
 * Xamarin.Android needs to wrap existing Java instances, and has no callable members.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Paypal.Android.Sdk.Onetouch.Core.Fpti
{
    [global::Android.Runtime.Register("com/paypal/android/sdk/onetouch/core/fpti/FptiManager", DoNotGenerateAcw = true)]
    public class FptiManager : global::Java.Lang.Object
    {
        internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers("com/paypal/android/sdk/onetouch/core/fpti/FptiManager", typeof(FptiManager));
        internal static IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;
        public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;
        protected override IntPtr ThresholdClass => class_ref;
        protected override global::System.Type ThresholdType => _members.ManagedPeerType;

        /// <summary>
        /// The runtime calls this when a Java object of this class crosses into managed code;
        /// transfer says who owns the JNI reference.
        /// </summary>
        protected FptiManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
