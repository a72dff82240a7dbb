/*
 * A managed wrapper over the Java activity class
 * com/paypal/android/sdk/onetouch/core/PayPalOneTouchActivity, so .NET code can create instances
 * of it or refer to existing ones through JNI. One static member table, keyed by the Java class
 * name, supplies the class handle, the threshold properties and the constructor call. The (IntPtr,
 * JniHandleOwnership) constructor wraps a Java object that already exists. The parameterless
 * constructor creates a new Java instance and binds it to this object.
 */
using System;
using Android.App;
using Com.Paypal.Android.Sdk.Onetouch.Core;
using Com.Paypal.Android.Sdk.Onetouch.Core.Fpti;
using Com.Paypal.Android.Sdk.Onetouch.Core.Sdk;
using Android.Runtime;
using Android.Content;

namespace Com.Paypal.Android.Sdk.Onetouch.Core
{
    // Metadata.xml XPath class reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core']/class[@name='PayPalOneTouchActivity']"
    [global::Android.Runtime.Register("com/paypal/android/sdk/onetouch/core/PayPalOneTouchActivity", DoNotGenerateAcw = true)]
    [Obsolete("This class is obsoleted in this android platform")]
	public class PayPalOneTouchActivity : global::Android.App.Activity
	{
        /// <summary>
        /// Shared by all instances. It holds the Java class lookup and the cached method IDs that
        /// every member below reads, so the class name string must match the Java class exactly.
        /// </summary>
        internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers("com/paypal/android/sdk/onetouch/core/PayPalOneTouchActivity", typeof(PayPalOneTouchActivity));

        internal static IntPtr class_ref
        {
            get
            {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        public override global::Java.Interop.JniPeerMembers JniPeerMembers
        {
            get
            {
                return _members;
            }
        }

        protected override IntPtr ThresholdClass
        {
            get
            {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        protected override global::System.Type ThresholdType
        {
            get
            {
                return _members.ManagedPeerType;
            }
        }

        protected PayPalOneTouchActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core']/class[@name='PayPalOneTouchActivity']/constructor[@name='PayPalOneTouchActivity' and count(parameter)=0]"
        [global::Android.Runtime.Register(".ctor", "()V", "")]
        public unsafe PayPalOneTouchActivity() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A handle may already be set during base construction, for example when Java created
            // the object first. In that case no second Java instance is made.
            if (Handle != IntPtr.Zero)
                return;

            global::Java.Interop.JniObjectReference o;
            // The runtime type is passed rather than this class, so a derived managed type can be
            // instantiated as its own Java class.
            o = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
            // Ownership of the new local reference is taken before the Java "()V" constructor runs
            // in FinishCreateInstance. This lets that constructor call back into an already bound
            // managed object.
            SetHandle(o.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance("()V", this, null);
        }

    }
}
