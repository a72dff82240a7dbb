/*
 * Gives .NET a typed wrapper over an existing Java model object that counts as a Parcelable;
 * DoNotGenerateAcw means no Java class is generated for this type, because the Java class already
 * exists.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Belvitia.Api.Models
{
    [Register("com/belvitia/api/models/AmericanExpressRewardsBalance", DoNotGenerateAcw = true)]
    public class AmericanExpressRewardsBalance : global::Java.Lang.Object, global::Android.OS.IParcelable
    {
        internal static readonly JniPeerMembers _members = new XAPeerMembers("com/belvitia/api/models/AmericanExpressRewardsBalance", typeof(AmericanExpressRewardsBalance));
        internal static IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;
        public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;
        protected override IntPtr ThresholdClass => class_ref;
        protected override global::System.Type ThresholdType => _members.ManagedPeerType;

        /// <summary>
        /// The runtime calls this to wrap a Java instance it hands to .NET.
        /// </summary>
        protected AmericanExpressRewardsBalance(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
