/*
 * Abstract wrapper over a Java Parcelable class; subclasses inherit the peer table, class
 * reference and threshold values from here, and the runtime wraps Java objects through the
 * protected constructor.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Belvitia.Api.Models
{
    [Register("com/belvitia/api/models/PaymentMethodNonce", DoNotGenerateAcw = true)]
    public abstract class PaymentMethodNonce : global::Java.Lang.Object, global::Android.OS.IParcelable
    {
        /// <summary>
        /// The one static table per type that the members below read.
        /// </summary>
        internal static readonly JniPeerMembers _members = new XAPeerMembers("com/belvitia/api/models/PaymentMethodNonce", typeof(PaymentMethodNonce));
        internal static IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;
        public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;
        protected override IntPtr ThresholdClass => class_ref;
        protected override global::System.Type ThresholdType => _members.ManagedPeerType;

        protected PaymentMethodNonce(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
