/*
 * Wraps a Java configuration class that exposes an enabled flag and a merchant id string, both
 * fetched from Java on every read. A static FromJson passes an org.json JSONObject to the Java
 * fromJson method and wraps the result. The virtual getters follow the same pattern as the other
 * wrappers: a lazily cached handler delegate plus an n_ callback lets Java reach a managed
 * override.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Belvitia.Api.Models {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='KountConfiguration']"
	[global::Android.Runtime.Register ("com/belvitia/api/models/KountConfiguration", DoNotGenerateAcw=true)]
	public partial class KountConfiguration : global::Java.Lang.Object {

		/// <summary>
		/// Cached callback delegates for the two getters; each is created on first request.
		/// </summary>
		static Delegate cb_isEnabled;
		static Delegate cb_getKountMerchantId;

		/// <summary>
		/// JNI class handle of the bound Java class, read from _members on each access.
		/// </summary>
		internal static new IntPtr class_ref {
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
		/// Wraps an existing Java object; transfer decides who owns the reference.
		/// </summary>
		protected KountConfiguration (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='KountConfiguration']/constructor[@name='KountConfiguration' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe KountConfiguration ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means the Java object exists, so construction stops
			// here.
			if (Handle != IntPtr.Zero)
				return;


			// Allocates the Java object, takes ownership of its reference, then runs the ()V
			// constructor, in that order.
			var __id = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__id.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Connector named by the IsEnabled getter's Register attribute; it is created once and
		/// cached.
		/// </summary>
		static Delegate GetIsEnabledHandler ()
		{
			if (cb_isEnabled == null)
				cb_isEnabled = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsEnabled);
			return cb_isEnabled;
		}

		/// <summary>
		/// Returns a plain bool to Java, so no JNI reference is created here.
		/// </summary>
		static bool n_IsEnabled (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Belvitia.Api.Models.KountConfiguration __this = global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.KountConfiguration> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsEnabled;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='KountConfiguration']/method[@name='isEnabled' and count(parameter)=0]"
		public virtual unsafe bool IsEnabled {
			[Register ("isEnabled", "()Z", "GetIsEnabledHandler")]
			get {
				const string __id = "isEnabled.()Z";
				// The Java boolean comes back directly as a bool, so there is no handle to wrap or
				// release.
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		/// <summary>
		/// Connector for the merchant id getter; it is created once and cached.
		/// </summary>
		static Delegate GetGetKountMerchantIdHandler ()
		{
			if (cb_getKountMerchantId == null)
				cb_getKountMerchantId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetKountMerchantId);
			return cb_getKountMerchantId;
		}

		/// <summary>
		/// Java callback that returns the managed KountMerchantId as a new Java string.
		/// </summary>
		static IntPtr n_GetKountMerchantId (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Belvitia.Api.Models.KountConfiguration __this = global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.KountConfiguration> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.KountMerchantId);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='KountConfiguration']/method[@name='getKountMerchantId' and count(parameter)=0]"
		public virtual unsafe string KountMerchantId {
			[Register ("getKountMerchantId", "()Ljava/lang/String;", "GetGetKountMerchantIdHandler")]
			get {
				// Each read calls into Java again and copies the returned string.
				const string __id = "getKountMerchantId.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='KountConfiguration']/method[@name='fromJson' and count(parameter)=1 and parameter[1][@type='org.json.JSONObject']]"
		[Register ("fromJson", "(Lorg/json/JSONObject;)Lcom/belvitia/api/models/KountConfiguration;", "")]
		public static unsafe global::Com.Belvitia.Api.Models.KountConfiguration FromJson (global::Org.Json.JSONObject json)
		{
			// The JSONObject's existing handle is passed as is, so unlike the string arguments no
			// local reference is created and no finally cleanup is needed. A null JSONObject
			// becomes a JNI null.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (json == null ? IntPtr.Zero : ((global::Java.Lang.Object) json).Handle);
			var __rm = _members.StaticMethods.InvokeObjectMethod ("fromJson.(Lorg/json/JSONObject;)Lcom/belvitia/api/models/KountConfiguration;", __args);
			// Wraps the returned object and takes over its local reference.
			return global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.KountConfiguration> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Shared JNI lookup table for this Java class; every call above resolves its methods
		/// through it.
		/// </summary>
		internal static readonly Android.Runtime.XAPeerMembers _members = new XAPeerMembers ("com/belvitia/api/models/KountConfiguration", typeof (KountConfiguration));
	}
}
