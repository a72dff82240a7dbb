/*
 * Wraps a Java result class that extends BraintreePaymentResult and exposes three string
 * properties. Each property is fetched from Java on every read. A static FromJson passes a JSON
 * string to the Java fromJson method and wraps what it returns, and Creator exposes the class's
 * Parcelable CREATOR field. Each property getter has a cached handler and an n_ callback, so Java
 * calls can reach a managed override.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Belvitia.Api.Models {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealResult']"
	[global::Android.Runtime.Register ("com/belvitia/api/models/IdealResult", DoNotGenerateAcw=true)]
	public partial class IdealResult : global::Com.Belvitia.Api.Models.BraintreePaymentResult {

		/// <summary>
		/// Cached callback delegates for the three getters; each is created on first request.
		/// </summary>
		static Delegate cb_getId;
		static Delegate cb_getShortId;
		static Delegate cb_getStatus;
		/// <summary>
		/// Reads the Java static field CREATOR on every access and wraps it; nothing is stored on
		/// the managed side.
		/// </summary>
		[Register ("CREATOR")]
		public static global::Android.OS.IParcelableCreator Creator {
			get {
				return global::Java.Lang.Object.GetObject<global::Android.OS.IParcelableCreator>(_members.StaticFields.GetObjectValue("CREATOR.Landroid/os/Parcelable$Creator;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// JNI class handle that comes from this class's own _members, not the base class's.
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
		protected IdealResult (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealResult']/constructor[@name='IdealResult' and count(parameter)=1 and parameter[1][@type='android.os.Parcel']]"
		[Register (".ctor", "(Landroid/os/Parcel;)V", "")]
		protected unsafe IdealResult (global::Android.OS.Parcel @in)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creating a Java object when this wrapper already has a handle.
			if (Handle != IntPtr.Zero)
				return;

			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null Parcel is passed to Java as a JNI null reference instead of failing here.
			__args [0] = new JniArgumentValue (@in == null ? IntPtr.Zero : ((global::Java.Lang.Object) @in).Handle);
			// Creates the Java object, binds its handle, then runs the Parcel constructor with the
			// same argument array.
			var __id = _members.InstanceMethods.StartCreateInstance ("(Landroid/os/Parcel;)V", GetType (), __args);
			SetHandle (__id.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Landroid/os/Parcel;)V", this, __args);
		}

		/// <summary>
		/// Connector named by the Register attribute on the Id getter; it is created once and
		/// cached.
		/// </summary>
		static Delegate GetGetIdHandler ()
		{
			if (cb_getId == null)
				cb_getId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetId);
			return cb_getId;
		}

		/// <summary>
		/// Java callback for getId: it reads the managed Id, which may be overridden, and returns
		/// it as a new Java string.
		/// </summary>
		static IntPtr n_GetId (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Belvitia.Api.Models.IdealResult __this = global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealResult> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.Id);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealResult']/method[@name='getId' and count(parameter)=0]"
		public virtual unsafe string Id {
			[Register ("getId", "()Ljava/lang/String;", "GetGetIdHandler")]
			get {
				// Each read crosses into Java and the value is not cached, so repeated reads
				// repeat the call.
				const string __id = "getId.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetShortIdHandler ()
		{
			if (cb_getShortId == null)
				cb_getShortId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetShortId);
			return cb_getShortId;
		}

		static IntPtr n_GetShortId (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Belvitia.Api.Models.IdealResult __this = global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealResult> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.ShortId);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealResult']/method[@name='getShortId' and count(parameter)=0]"
		public virtual unsafe string ShortId {
			[Register ("getShortId", "()Ljava/lang/String;", "GetGetShortIdHandler")]
			get {
				// Same pattern as Id, but it calls getShortId.
				const string __id = "getShortId.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate GetGetStatusHandler ()
		{
			if (cb_getStatus == null)
				cb_getStatus = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetStatus);
			return cb_getStatus;
		}

		static IntPtr n_GetStatus (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Belvitia.Api.Models.IdealResult __this = global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealResult> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.Status);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealResult']/method[@name='getStatus' and count(parameter)=0]"
		public virtual unsafe string Status {
			[Register ("getStatus", "()Ljava/lang/String;", "GetGetStatusHandler")]
			get {
				// Same pattern as Id, but it calls getStatus.
				const string __id = "getStatus.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealResult']/method[@name='fromJson' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("fromJson", "(Ljava/lang/String;)Lcom/belvitia/api/models/IdealResult;", "")]
		public static unsafe global::Com.Belvitia.Api.Models.IdealResult FromJson (string json)
		{
			// The Register attribute has an empty connector, so there is no managed override path.
			// The call goes through StaticMethods without any this reference.
			IntPtr native_json = JNIEnv.NewString (json);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_json);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("fromJson.(Ljava/lang/String;)Lcom/belvitia/api/models/IdealResult;", __args);
				return global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealResult> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Frees the local reference made for the JSON string, whether or not the call
				// threw.
				JNIEnv.DeleteLocalRef (native_json);
			}
		}

		/// <summary>
		/// 'new' hides the base class's _members so that calls declared here use this class's own
		/// Java class and method IDs.
		/// </summary>
		internal static new readonly Android.Runtime.XAPeerMembers _members = new XAPeerMembers ("com/belvitia/api/models/IdealResult", typeof (IdealResult));
	}
}
