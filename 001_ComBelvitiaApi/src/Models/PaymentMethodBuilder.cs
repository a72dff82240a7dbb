/*
 * Abstract wrapper over a Java builder class: each concrete subclass must supply two strings and a
 * Build step over two JSON objects, while the JNI plumbing is shared from this base.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Belvitia.Api.Models
{
    [Register("com/belvitia/api/models/PaymentMethodBuilder", DoNotGenerateAcw = true)]
    public abstract class PaymentMethodBuilder : global::Java.Lang.Object
    {
        internal static readonly JniPeerMembers _members = new XAPeerMembers("com/belvitia/api/models/PaymentMethodBuilder", typeof(PaymentMethodBuilder));
        internal static IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;
        public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;
        protected override IntPtr ThresholdClass => class_ref;
        protected override global::System.Type ThresholdType => _members.ManagedPeerType;

        protected PaymentMethodBuilder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Abstract getters: every subclass decides the value, and no default exists here.
        /// </summary>
        public abstract string ApiPath { get; }

        public abstract string ResponsePaymentMethodType { get; }

        /// <summary>
        /// Protected, so only the class and its subclasses can call it.
        /// </summary>
        protected abstract void Build(global::Org.Json.JSONObject json, global::Org.Json.JSONObject paymentMethodNonceJson);
    }
}
