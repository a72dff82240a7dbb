/*
 * Binds the Java class com/paypal/android/sdk/onetouch/core/Request as an abstract C# peer, and no
 * Java wrapper is generated for it. A static member table finds the Java class by that name and
 * gives the binding base its handle and managed type. The one constructor wraps an existing Java
 * reference.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Paypal.Android.Sdk.Onetouch.Core
{
    [global::Android.Runtime.Register("com/paypal/android/sdk/onetouch/core/Request", DoNotGenerateAcw = true)]
    public abstract class Request : global::Java.Lang.Object
    {
        internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers("com/paypal/android/sdk/onetouch/core/Request", typeof(Request));
        internal static IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;
        public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;
        protected override IntPtr ThresholdClass => class_ref;
        protected override global::System.Type ThresholdType => _members.ManagedPeerType;

        protected Request(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
