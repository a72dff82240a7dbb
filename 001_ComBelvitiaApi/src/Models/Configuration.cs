/*
 * Wraps an existing Java object of this class for .NET; it is built only around a JNI reference
 * and, unlike the models beside it, declares no Parcelable interface.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Belvitia.Api.Models
{
    [Register("com/belvitia/api/models/Configuration", DoNotGenerateAcw = true)]
    public class Configuration : global::Java.Lang.Object
    {
        /// <summary>
        /// Resolved by JNI class name; the members below all read from it.
        /// </summary>
        internal static readonly JniPeerMembers _members = new XAPeerMembers("com/belvitia/api/models/Configuration", typeof(Configuration));
        internal static IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;
        public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;
        protected override IntPtr ThresholdClass => class_ref;
        protected override global::System.Type ThresholdType => _members.ManagedPeerType;

        protected Configuration(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
