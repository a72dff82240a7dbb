/*
 * Binds the Java class com/paypal/android/sdk/onetouch/core/Result as a C# peer, and no Java
 * wrapper is generated for it. A static member table finds the Java class by that name and gives
 * the binding base its handle and managed type. The protected constructor only wraps an existing
 * Java reference.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Paypal.Android.Sdk.Onetouch.Core
{
    [global::Android.Runtime.Register("com/paypal/android/sdk/onetouch/core/Result", DoNotGenerateAcw = true)]
    public class Result : global::Java.Lang.Object
    {
        internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers("com/paypal/android/sdk/onetouch/core/Result", typeof(Result));
        internal static IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;
        public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;
        protected override IntPtr ThresholdClass => class_ref;
        protected override global::System.Type ThresholdType => _members.ManagedPeerType;

        protected Result(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
