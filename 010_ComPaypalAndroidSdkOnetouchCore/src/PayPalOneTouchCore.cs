/*
 * Exposes the static methods of the Java class PayPalOneTouchCore to .NET, along with a managed
 * wrapper for creating or wrapping its instances. Each static method packs its arguments into a
 * stack-allocated JNI argument array. It then calls the Java method named by a "name.signature"
 * key through the shared _members table. Null managed arguments are sent as a zero handle, that
 * is, Java null, and the Java side decides what that means. Returned object references are
 * converted or wrapped with TransferLocalRef, so the managed side takes over each local reference
 * and releases it. The stack array and the argument handles live only for the duration of the
 * call.
 */
using System;
using Android.Content;
using Com.Paypal.Android.Sdk.Onetouch.Core.Fpti;
using Com.Paypal.Android.Sdk.Onetouch.Core.Sdk;
using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace Com.Paypal.Android.Sdk.Onetouch.Core
{
    // Metadata.xml XPath class reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core']/class[@name='PayPalOneTouchCore']"
    [global::Android.Runtime.Register("com/paypal/android/sdk/onetouch/core/PayPalOneTouchCore", DoNotGenerateAcw = true)]
    public class PayPalOneTouchCore : global::Java.Lang.Object
    {
        /// <summary>
        /// Static and shared by every wrapper and static call in this class. It resolves the Java
        /// class once and caches method IDs by the "name.signature" keys below.
        /// </summary>
        internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers("com/paypal/android/sdk/onetouch/core/PayPalOneTouchCore", typeof(PayPalOneTouchCore));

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

        protected PayPalOneTouchCore(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core']/class[@name='PayPalOneTouchCore']/constructor[@name='PayPalOneTouchCore' and count(parameter)=0]"
        [global::Android.Runtime.Register(".ctor", "()V", "")]
        public unsafe PayPalOneTouchCore() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A handle is already present when Java created the object or a base constructor bound
            // it. Then no new Java instance is made.
            if (Handle != IntPtr.Zero)
                return;

            global::Java.Interop.JniObjectReference o;
            // The runtime type is used so that a derived managed type maps to its own Java class.
            // The local reference is owned before FinishCreateInstance runs the Java constructor.
            o = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
            SetHandle(o.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance("()V", this, null);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core']/class[@name='PayPalOneTouchCore']/method[@name='getClientMetadataId' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
        [Register("getClientMetadataId", "(Landroid/content/Context;)Ljava/lang/String;", "")]
        public static unsafe string GetClientMetadataId(Context context)
        {
            // The key must match the Java method name and JNI signature exactly, or the method
            // lookup fails when called. The two GetClientMetadataId overloads differ only in this
            // signature.
            const string __id = "getClientMetadataId.(Landroid/content/Context;)Ljava/lang/String;";
            JniArgumentValue* __args = stackalloc JniArgumentValue[1];
            // The Context is cast to reach its Java handle. A null context becomes IntPtr.Zero,
            // which Java receives as null.
            __args[0] = new JniArgumentValue(context == null ? IntPtr.Zero : ((Java.Lang.Object)context).Handle);
            var __rm = _members.StaticMethods.InvokeObjectMethod(__id, __args);
            // The returned Java string is copied into a .NET string, and the local reference is
            // released as part of the conversion.
            return JNIEnv.GetString(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core']/class[@name='PayPalOneTouchCore']/method[@name='getClientMetadataId' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String']]"
        [Register("getClientMetadataId", "(Landroid/content/Context;Ljava/lang/String;)Ljava/lang/String;", "")]
        public static unsafe string GetClientMetadataId(Context context, string pairingId)
        {
            const string __id = "getClientMetadataId.(Landroid/content/Context;Ljava/lang/String;)Ljava/lang/String;";
            // NewString creates a Java string local reference that this method owns. The finally
            // block below is what frees it.
            IntPtr native_pairingId = JNIEnv.NewString(pairingId);
            try
            {
                JniArgumentValue* __args = stackalloc JniArgumentValue[2];
                __args[0] = new JniArgumentValue(context == null ? IntPtr.Zero : ((Java.Lang.Object)context).Handle);
                __args[1] = new JniArgumentValue(native_pairingId);
                // The argument order must follow the signature: the context first, then the
                // pairingId string.
                var __rm = _members.StaticMethods.InvokeObjectMethod(__id, __args);
                return JNIEnv.GetString(__rm.Handle, JniHandleOwnership.TransferLocalRef);
            }
            finally
            {
                // Runs even when the Java call throws. This keeps repeated calls from leaving Java
                // string local references behind in the thread's limited local reference table.
                JNIEnv.DeleteLocalRef(native_pairingId);
            }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core']/class[@name='PayPalOneTouchCore']/method[@name='getFptiManager' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
        [Register("getFptiManager", "(Landroid/content/Context;)Lcom/paypal/android/sdk/onetouch/core/fpti/FptiManager;", "")]
        public static unsafe FptiManager GetFptiManager(Context context)
        {
            const string __id = "getFptiManager.(Landroid/content/Context;)Lcom/paypal/android/sdk/onetouch/core/fpti/FptiManager;";
            JniArgumentValue* __args = stackalloc JniArgumentValue[1];
            // Same null-to-zero-handle mapping as the other methods. The context is the only
            // argument.
            __args[0] = new JniArgumentValue(context == null ? IntPtr.Zero : ((Java.Lang.Object)context).Handle);
            var __rm = _members.StaticMethods.InvokeObjectMethod(__id, __args);
            // Returns an FptiManager wrapper for the Java object. An existing managed wrapper for
            // that same Java object is returned if one is registered. A null Java result gives
            // null.
            return global::Java.Lang.Object.GetObject<global::Com.Paypal.Android.Sdk.Onetouch.Core.Fpti.FptiManager>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core']/class[@name='PayPalOneTouchCore']/method[@name='getStartIntent' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='com.paypal.android.sdk.onetouch.core.Request']]"
        [Register("getStartIntent", "(Landroid/content/Context;Lcom/paypal/android/sdk/onetouch/core/Request;)Lcom/paypal/android/sdk/onetouch/core/sdk/PendingRequest;", "")]
        public static unsafe PendingRequest GetStartIntent(Context context, Request request)
        {
            const string __id = "getStartIntent.(Landroid/content/Context;Lcom/paypal/android/sdk/onetouch/core/Request;)Lcom/paypal/android/sdk/onetouch/core/sdk/PendingRequest;";
            JniArgumentValue* __args = stackalloc JniArgumentValue[2];
            // Context and Request are both passed as raw handles, in the same order as the JNI
            // signature.
            __args[0] = new JniArgumentValue(context == null ? IntPtr.Zero : ((Java.Lang.Object)context).Handle);
            __args[1] = new JniArgumentValue(request == null ? IntPtr.Zero : ((Java.Lang.Object)request).Handle);
            var __rm = _members.StaticMethods.InvokeObjectMethod(__id, __args);
            // The Java method returns a PendingRequest, not an Intent. It is wrapped here with
            // ownership of the local reference transferred.
            return global::Java.Lang.Object.GetObject<global::Com.Paypal.Android.Sdk.Onetouch.Core.Sdk.PendingRequest>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core']/class[@name='PayPalOneTouchCore']/method[@name='isWalletAppInstalled' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
        [Register("isWalletAppInstalled", "(Landroid/content/Context;)Z", "")]
        public static unsafe bool IsWalletAppInstalled(Context context)
        {
            const string __id = "isWalletAppInstalled.(Landroid/content/Context;)Z";
            JniArgumentValue* __args = stackalloc JniArgumentValue[1];
            __args[0] = new JniArgumentValue(context == null ? IntPtr.Zero : ((Java.Lang.Object)context).Handle);
            // A Java boolean comes back as a bool. No reference is created, so nothing needs
            // releasing.
            var __rm = _members.StaticMethods.InvokeBooleanMethod(__id, __args);
            return __rm;
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core']/class[@name='PayPalOneTouchCore']/method[@name='parseResponse' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='com.paypal.android.sdk.onetouch.core.Request'] and parameter[3][@type='android.content.Intent']]"
        [Register("parseResponse", "(Landroid/content/Context;Lcom/paypal/android/sdk/onetouch/core/Request;Landroid/content/Intent;)Lcom/paypal/android/sdk/onetouch/core/Result;", "")]
        public static unsafe Result ParseResponse(Context context, Request request, global::Android.Content.Intent data)
        {
            const string __id = "parseResponse.(Landroid/content/Context;Lcom/paypal/android/sdk/onetouch/core/Request;Landroid/content/Intent;)Lcom/paypal/android/sdk/onetouch/core/Result;";
            JniArgumentValue* __args = stackalloc JniArgumentValue[3];
            // All three arguments follow the same pattern. Any of them may be null, which is
            // passed on as Java null.
            __args[0] = new JniArgumentValue(context == null ? IntPtr.Zero : ((Java.Lang.Object)context).Handle);
            __args[1] = new JniArgumentValue(request == null ? IntPtr.Zero : ((Java.Lang.Object)request).Handle);
            __args[2] = new JniArgumentValue(data == null ? IntPtr.Zero : ((Java.Lang.Object)data).Handle);
            var __rm = _members.StaticMethods.InvokeObjectMethod(__id, __args);
            // The Java Result is wrapped as a managed Result. The caller does not free the
            // reference, because TransferLocalRef hands it to the wrapper.
            return global::Java.Lang.Object.GetObject<global::Com.Paypal.Android.Sdk.Onetouch.Core.Result>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core']/class[@name='PayPalOneTouchCore']/method[@name='useHardcodedConfig' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='boolean']]"
        [Register("useHardcodedConfig", "(Landroid/content/Context;Z)V", "")]
        public static unsafe void UseHardcodedConfig(Context context, bool useHardcodedConfig)
        {
            const string __id = "useHardcodedConfig.(Landroid/content/Context;Z)V";
            JniArgumentValue* __args = stackalloc JniArgumentValue[2];
            // The context handle goes first, matching the "(Landroid/content/Context;Z)V"
            // signature.
            __args[0] = new JniArgumentValue(context == null ? IntPtr.Zero : ((Java.Lang.Object)context).Handle);
            // The bool is sent as a JNI boolean value, with no handle or reference involved.
            __args[1] = new JniArgumentValue(useHardcodedConfig);
            // A void Java method, so nothing comes back. Any Java exception it throws surfaces as
            // a managed exception from this call.
            _members.StaticMethods.InvokeVoidMethod(__id, __args);
        }

    }
}
