/*
 * Wraps a Java class as a managed peer so .NET code can create and hold instances of it through
 * JNI. One static JniPeerMembers object supplies the Java class handle and the managed type to
 * every property, and the parameterless constructor uses it to build the Java object.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Internal {
    [Register ("com/belvitia/api/internal/AnalyticsSender", DoNotGenerateAcw=true)]
    public class AnalyticsSender : global::Java.Lang.Object {
        internal static IntPtr class_ref {
            get {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        public override global::Java.Interop.JniPeerMembers JniPeerMembers {
            get { return _members; }
        }

        protected override IntPtr ThresholdClass {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// The runtime uses this to wrap an existing Java object, and transfer decides whether this
        /// peer takes ownership of the JNI reference.
        /// </summary>
        protected AnalyticsSender (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

        internal static readonly JniPeerMembers _members =  new XAPeerMembers ("com/belvitia/api/internal/AnalyticsSender", typeof (AnalyticsSender));
        [global::Android.Runtime.Register (".ctor", "()V", "")]
        public unsafe AnalyticsSender () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A non-zero handle means a Java object is already bound, so no second instance is
            // created.
            if (Handle != IntPtr.Zero)
                return;

            var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
            // This peer must own the new local reference before FinishCreateInstance completes
            // creation for it.
            SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance ("()V", this, null);
        }

    }
}
