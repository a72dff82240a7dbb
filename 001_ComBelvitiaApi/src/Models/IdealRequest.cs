/*
 * Wraps a Java request class so managed code can call it and Java can call managed overrides. Four
 * one-string methods each convert their argument to a JNI local reference, call the Java method of
 * the same name through the shared _members table, and wrap the returned Java object as an
 * IdealRequest; Build takes two strings and returns a string. Each virtual method also has a
 * static handler that creates and caches a delegate to an n_ callback. That callback turns Java's
 * arguments back into managed values and calls the managed member, so a managed subclass's
 * override is what Java reaches.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Belvitia.Api.Models {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealRequest']"
	[global::Android.Runtime.Register ("com/belvitia/api/models/IdealRequest", DoNotGenerateAcw=true)]
	public partial class IdealRequest : global::Java.Lang.Object {

		/// <summary>
		/// Cached callback delegates, one per overridable Java method. Each stays null until its
		/// handler method is first asked for it, and is then reused.
		/// </summary>
		static Delegate cb_amount_Ljava_lang_String_;
		static Delegate cb_build_Ljava_lang_String_Ljava_lang_String_;
		static Delegate cb_currency_Ljava_lang_String_;
		static Delegate cb_issuerId_Ljava_lang_String_;
		static Delegate cb_orderId_Ljava_lang_String_;

		/// <summary>
		/// Raw JNI handle of the bound Java class, read from _members on each access; 'new' hides
		/// the base Object's class_ref.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}
		/// <summary>
		/// ThresholdClass and ThresholdType give the base Java.Lang.Object this type's Java class
		/// and managed type, so it can compare them with the instance's actual type.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an already existing Java object; transfer says whether this wrapper takes over the
		/// given reference or leaves it with the caller.
		/// </summary>
		protected IdealRequest (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealRequest']/constructor[@name='IdealRequest' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe IdealRequest ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means the Java object already exists for this wrapper, so no
			// second Java instance is created.
			if (Handle != IntPtr.Zero)
				return;


			// StartCreateInstance allocates the Java object and SetHandle takes ownership of its
			// local reference. Only then does FinishCreateInstance run the ()V constructor; it
			// receives this, so the handle must already be bound.
			var __id = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__id.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Named as the connector in Amount's Register attribute, which is how the runtime finds
		/// it. The first call creates the marshalling delegate and later calls return the cached
		/// one.
		/// </summary>
		static Delegate GetAmount_Ljava_lang_String_Handler ()
		{
			if (cb_amount_Ljava_lang_String_ == null)
				cb_amount_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_Amount_Ljava_lang_String_);
			return cb_amount_Ljava_lang_String_;
		}

		/// <summary>
		/// Entry point when Java calls amount on an object whose managed type overrides it.
		/// DoNotTransfer leaves the this and argument references with the Java caller. The managed
		/// result goes back as a new local reference for Java to own.
		/// </summary>
		static IntPtr n_Amount_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_amount)
		{
			global::Com.Belvitia.Api.Models.IdealRequest __this = global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealRequest> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string amount = global::Android.Runtime.JNIEnv.GetString (native_amount, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Amount (amount));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealRequest']/method[@name='amount' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("amount", "(Ljava/lang/String;)Lcom/belvitia/api/models/IdealRequest;", "GetAmount_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Belvitia.Api.Models.IdealRequest Amount (string amount)
		{
			// NewString creates a local reference that the finally block deletes even if the Java
			// call throws. Without that, local references would accumulate until control returns
			// to Java.
			IntPtr native_amount = JNIEnv.NewString (amount);
			try {
				// The argument array lives on the stack only for this call, so there is no heap
				// allocation and nothing outlives the invoke.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_amount);
				// The lookup key is the Java method name plus its JNI signature, and it must match
				// the Java declaration exactly for the method to be found.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("amount.(Ljava/lang/String;)Lcom/belvitia/api/models/IdealRequest;", this, __args);
				// TransferLocalRef lets the wrapper take over and release the returned local
				// reference. The result is whatever object the Java method returns, which is not
				// necessarily this instance.
				return global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealRequest> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_amount);
			}
		}

		/// <summary>
		/// Connector for Build; like the others, it lazily creates the delegate once and then
		/// returns the cached one.
		/// </summary>
		static Delegate GetBuild_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_build_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_build_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_Build_Ljava_lang_String_Ljava_lang_String_);
			return cb_build_Ljava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-side entry for build. Both string arguments are copied into managed strings, the
		/// managed Build runs, and its string result becomes a new Java string returned to the
		/// caller.
		/// </summary>
		static IntPtr n_Build_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_redirectUrl, IntPtr native_routeId)
		{
			global::Com.Belvitia.Api.Models.IdealRequest __this = global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealRequest> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string redirectUrl = global::Android.Runtime.JNIEnv.GetString (native_redirectUrl, JniHandleOwnership.DoNotTransfer);
			string routeId = global::Android.Runtime.JNIEnv.GetString (native_routeId, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.NewString (__this.Build (redirectUrl, routeId));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealRequest']/method[@name='build' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[Register ("build", "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;", "GetBuild_Ljava_lang_String_Ljava_lang_String_Handler")]
		public virtual unsafe string Build (string redirectUrl, string routeId)
		{
			// Both arguments get local references before the try block, and each is deleted in the
			// finally block.
			IntPtr native_redirectUrl = JNIEnv.NewString (redirectUrl);
			IntPtr native_routeId = JNIEnv.NewString (routeId);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// Argument order follows the JNI signature: redirectUrl is in slot 0 and routeId
				// in slot 1.
				__args [0] = new JniArgumentValue (native_redirectUrl);
				__args [1] = new JniArgumentValue (native_routeId);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("build.(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;", this, __args);
				// GetString copies the returned Java string into a managed string, and
				// TransferLocalRef makes it free the local reference afterward.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_redirectUrl);
				JNIEnv.DeleteLocalRef (native_routeId);
			}
		}

		/// <summary>
		/// Connector for Currency, cached in the same way as the Amount handler.
		/// </summary>
		static Delegate GetCurrency_Ljava_lang_String_Handler ()
		{
			if (cb_currency_Ljava_lang_String_ == null)
				cb_currency_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_Currency_Ljava_lang_String_);
			return cb_currency_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-side entry for currency: it converts the argument, calls the managed Currency and
		/// returns its result as a new local reference.
		/// </summary>
		static IntPtr n_Currency_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_currency)
		{
			global::Com.Belvitia.Api.Models.IdealRequest __this = global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealRequest> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string currency = global::Android.Runtime.JNIEnv.GetString (native_currency, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Currency (currency));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealRequest']/method[@name='currency' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("currency", "(Ljava/lang/String;)Lcom/belvitia/api/models/IdealRequest;", "GetCurrency_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Belvitia.Api.Models.IdealRequest Currency (string currency)
		{
			// Same marshalling as Amount: the string becomes a local reference that is deleted in
			// the finally block after the call.
			IntPtr native_currency = JNIEnv.NewString (currency);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_currency);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("currency.(Ljava/lang/String;)Lcom/belvitia/api/models/IdealRequest;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealRequest> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_currency);
			}
		}

		/// <summary>
		/// Connector for IssuerId, created once and cached.
		/// </summary>
		static Delegate GetIssuerId_Ljava_lang_String_Handler ()
		{
			if (cb_issuerId_Ljava_lang_String_ == null)
				cb_issuerId_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_IssuerId_Ljava_lang_String_);
			return cb_issuerId_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-side entry for issuerId, built the same way as the amount callback.
		/// </summary>
		static IntPtr n_IssuerId_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_issuerId)
		{
			global::Com.Belvitia.Api.Models.IdealRequest __this = global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealRequest> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string issuerId = global::Android.Runtime.JNIEnv.GetString (native_issuerId, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.IssuerId (issuerId));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealRequest']/method[@name='issuerId' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("issuerId", "(Ljava/lang/String;)Lcom/belvitia/api/models/IdealRequest;", "GetIssuerId_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Belvitia.Api.Models.IdealRequest IssuerId (string issuerId)
		{
			// Same flow as Amount, but it targets the Java issuerId method.
			IntPtr native_issuerId = JNIEnv.NewString (issuerId);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_issuerId);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("issuerId.(Ljava/lang/String;)Lcom/belvitia/api/models/IdealRequest;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealRequest> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_issuerId);
			}
		}

		/// <summary>
		/// Connector for OrderId, created once and cached.
		/// </summary>
		static Delegate GetOrderId_Ljava_lang_String_Handler ()
		{
			if (cb_orderId_Ljava_lang_String_ == null)
				cb_orderId_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_OrderId_Ljava_lang_String_);
			return cb_orderId_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-side entry for orderId: it wraps this, copies the string and returns the managed
		/// result as a local reference.
		/// </summary>
		static IntPtr n_OrderId_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_orderId)
		{
			global::Com.Belvitia.Api.Models.IdealRequest __this = global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealRequest> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string orderId = global::Android.Runtime.JNIEnv.GetString (native_orderId, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.OrderId (orderId));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.belvitia.api.models']/class[@name='IdealRequest']/method[@name='orderId' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("orderId", "(Ljava/lang/String;)Lcom/belvitia/api/models/IdealRequest;", "GetOrderId_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Belvitia.Api.Models.IdealRequest OrderId (string orderId)
		{
			// Same flow as Amount, but it targets the Java orderId method.
			IntPtr native_orderId = JNIEnv.NewString (orderId);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_orderId);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("orderId.(Ljava/lang/String;)Lcom/belvitia/api/models/IdealRequest;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Belvitia.Api.Models.IdealRequest> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_orderId);
			}
		}

		/// <summary>
		/// Shared JNI lookup table for the Java class, built from its JNI name and this managed
		/// type. Every call above resolves and caches its method IDs through it.
		/// </summary>
		internal static readonly Android.Runtime.XAPeerMembers _members = new XAPeerMembers ("com/belvitia/api/models/IdealRequest", typeof (IdealRequest));
	}
}
