/*
 * Wraps an existing Java exception class as a Java.Lang.Exception; the only constructor is
 * protected and takes a JNI handle, so instances come from Java references, not from new.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Belvitia.Api.Exceptions
{
    /// <summary>
    /// Binds the base Java exception of the API; the specific exceptions derive from it.
    /// </summary>
    [Register("com/belvitia/api/exceptions/BraintreeException", DoNotGenerateAcw = true)]
    public class BraintreeException : global::Java.Lang.Exception
    {
        /// <summary>
        /// class_ref and both Threshold overrides read from this one static table, so they always
        /// name the same Java class.
        /// </summary>
        internal static readonly JniPeerMembers _members = new XAPeerMembers("com/belvitia/api/exceptions/BraintreeException", typeof(BraintreeException));
        internal static IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;
        public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;
        protected override IntPtr ThresholdClass => class_ref;
        protected override global::System.Type ThresholdType => _members.ManagedPeerType;

        protected BraintreeException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
