/*
 * Maps a Java exception class onto a managed type, so one managed object wraps one Java exception
 * object. The static _members holds the JNI lookup data for the Java class, and the peer overrides
 * hand it to the runtime. The string constructor creates the Java exception itself through JNI.
 * The protected IntPtr constructor wraps a Java reference that already exists.
 */
using System;
using Android.Runtime;
using Java.Interop;
namespace Com.Belvitia.Api.Exceptions
{
    [Register("com/belvitia/api/exceptions/VisaCheckoutNotAvailableException",
             DoNotGenerateAcw = true)]
    public class VisaCheckoutNotAvailableException : BraintreeException
    {
        /// <summary>
        /// Uses new so that this type's Java class is reported, not the one from
        /// BraintreeException.
        /// </summary>
        internal static new IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;

        public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;

        protected override IntPtr ThresholdClass => class_ref;

        protected override global::System.Type ThresholdType => _members.ManagedPeerType;

        /// <summary>
        /// The runtime uses this to wrap a Java object made elsewhere; transfer decides who owns
        /// javaReference.
        /// </summary>
        protected VisaCheckoutNotAvailableException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        /// <summary>
        /// Binds to Java's (String) constructor. The base call passes IntPtr.Zero with
        /// DoNotTransfer, so this body must create the Java object.
        /// </summary>
        [Register(".ctor", "(Ljava/lang/String;)V", "")]
        public unsafe VisaCheckoutNotAvailableException(string message) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // Returns at once if a Java peer is already attached, so no second Java object is
            // made.
            if (Handle != IntPtr.Zero)
                return;
            // Creates a Java string from message as a local reference, which is released in
            // finally.
            var native_message = JNIEnv.NewString(message);
            const string __id = "(Ljava/lang/String;)V";
            try
            {
                var __jniArgs = stackalloc JniArgumentValue[1];
                __jniArgs[0] = new JniArgumentValue(native_message);
                // Creation runs in two steps around SetHandle. GetType() lets a subclass create
                // its own Java class, and the wrapper owns the local reference before
                // FinishCreateInstance completes the constructor.
                var __r = _members.InstanceMethods.StartCreateInstance(__id, GetType(), __jniArgs);
                SetHandle(__r.Handle, JniHandleOwnership.TransferLocalRef);
                _members.InstanceMethods.FinishCreateInstance(__id, this, __jniArgs);
            }
            finally
            {
                // Frees the temporary Java string reference even when creation throws.
                global::Android.Runtime.JNIEnv.DeleteLocalRef(native_message);
            }
        }
        /// <summary>
        /// Static lookup data shared by all instances; new hides the base class's _members.
        /// </summary>
        internal static new readonly JniPeerMembers _members = new XAPeerMembers("com/belvitia/api/exceptions/VisaCheckoutNotAvailableException", typeof(VisaCheckoutNotAvailableException));
    }
}
