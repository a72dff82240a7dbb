/*
 * Binds the Java class com/belvitia/api/VisaCheckout to managed code as a Java.Lang.Object peer.
 * One static JniPeerMembers table, built from the JNI class name and the managed type, supplies
 * the class handle, the threshold class and type, and the JNI calls that the public constructor
 * makes.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Belvitia.Api {
	[global::Android.Runtime.Register ("com/belvitia/api/VisaCheckout", DoNotGenerateAcw=true)]
	public class VisaCheckout : global::Java.Lang.Object {
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected VisaCheckout (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe VisaCheckout () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already attached means a Java object exists, so no second one is
			// created.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// Runs the Java no-argument constructor, adopts its local reference as this peer's
			// handle, then finishes construction.
			var reference = _members.InstanceMethods.StartCreateInstance ("()V", ((object) this).GetType (), null);
			SetHandle (reference.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/belvitia/api/VisaCheckout", typeof (VisaCheckout));
	}
}
