/*
 * Bridges a Java-side listener callback to a .NET event. The constructor creates the matching Java
 * peer object through JNI and keeps the sender. Each OnResponse call wraps its argument in
 * BraintreeResponseEventArgs and invokes Handler with that sender. __IsEmpty reports whether any
 * handler is attached.
 */
using System;
using Com.Belvitia.Api.Exceptions;
using Com.Belvitia.Api.Interfaces;

namespace Com.Belvitia.Api.Interfaces {
    public class BraintreeResponseEventArgs : System.EventArgs {
        Java.Lang.Object p0;
        public BraintreeResponseEventArgs (Java.Lang.Object p0)
        {
            this.p0 = p0;
        }

        public Java.Lang.Object P0 {
            get {
                return this.p0;
            }
        }
    }
    
    [Android.Runtime.RegisterAttribute("mono/com/belvitia/api/interfaces/BraintreeResponseListenerImplementor")]
    internal sealed class IBraintreeResponseListenerImplementor : Java.Lang.Object, IBraintreeResponseListener {
        object sender;
        
        public IBraintreeResponseListenerImplementor (object sender) : base (
            Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/belvitia/api/interfaces/BraintreeResponseListenerImplementor", "()V"),
            Android.Runtime.JniHandleOwnership.TransferLocalRef) { 
            // The base constructor received the newly allocated Java object; the no-argument "()V"
            // constructor runs on that handle only here.
            Android.Runtime.JNIEnv.FinishCreateInstance (((Java.Lang.Object) this).Handle, "()V");
            this.sender = sender;
        }

        public System.EventHandler<BraintreeResponseEventArgs> Handler;
        public void OnResponse (Java.Lang.Object p0)
        {
            // Copying Handler to a local first means a concurrent unsubscribe between the null
            // check and the call cannot cause a null invocation.
            System.EventHandler<BraintreeResponseEventArgs> handler = this.Handler;
            if (handler != null) {
                handler (this.sender, new BraintreeResponseEventArgs (p0));
            }
        }
        internal static bool
		__IsEmpty (IBraintreeResponseListenerImplementor value)
		{
			// Returns true when no delegate is attached.
			return value.Handler == null;
		}
    }
}
