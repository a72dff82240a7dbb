/*
 * Exposes a Java class to C# through JNI. The class's members are looked up via the shared
 * _members table. GetClientMetadataId converts its managed arguments into JNI references and calls
 * the static Java method by name and signature. It then turns the returned Java string into a
 * managed string and frees the temporary references it created.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Com.Paypal.Android.Sdk.Data.Collector {
	/// <summary>
	/// <para>This class is obsoleted in this android platform</para>
	/// </summary>
	/// <java-name>com/paypal/android/sdk/data/collector/SdkRiskComponent</java-name>
	[global::System.Obsolete ("This class is obsoleted in this android platform")]
	[global::Android.Runtime.Register ("com/paypal/android/sdk/data/collector/SdkRiskComponent", DoNotGenerateAcw=true)]
	public sealed class SdkRiskComponent : global::Java.Lang.Object {


		/// <summary>
		/// Caches JNI lookups for this Java class; the properties, constructor and static call
		/// below all resolve through it.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/paypal/android/sdk/data/collector/SdkRiskComponent", typeof (SdkRiskComponent));
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType report this binding's Java class and managed type to
		/// the Java.Lang.Object base.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer says whether this wrapper takes ownership of the
		/// reference.
		/// </summary>
		internal SdkRiskComponent (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[Register (".ctor", "()V", "")]
		public unsafe SdkRiskComponent () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means the Java object exists, so a second one is not
			// created.
			if (Handle != IntPtr.Zero)
				return;

			// StartCreateInstance allocates the Java object, SetHandle takes over its local
			// reference, then FinishCreateInstance runs the no-argument Java constructor on it.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.data.collector']/class[@name='SdkRiskComponent']/method[@name='getClientMetadataId' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String']]"
		[global::System.Obsolete ("deprecated")]
		[Register ("getClientMetadataId", "(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;", "")]
		public static unsafe string GetClientMetadataId (global::Android.Content.Context context, string applicationGuid, string pairingId)
		{
			// Method name plus JNI signature, used as the key for finding the static Java method.
			const string __id = "getClientMetadataId.(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;";
			IntPtr native_applicationGuid = JNIEnv.NewString (applicationGuid);
			IntPtr native_pairingId = JNIEnv.NewString (pairingId);
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [3];
				// A null context is passed to Java as a null reference.
				__args [0] = new global::Java.Interop.JniArgumentValue (context == null ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				__args [1] = new global::Java.Interop.JniArgumentValue (native_applicationGuid);
				__args [2] = new global::Java.Interop.JniArgumentValue (native_pairingId);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// TransferLocalRef makes GetString release the returned Java string's local
				// reference after copying it.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Runs even when the Java call throws, so the two strings created above never leak
				// local references.
				JNIEnv.DeleteLocalRef (native_applicationGuid);
				JNIEnv.DeleteLocalRef (native_pairingId);
			}
		}

	}
}
