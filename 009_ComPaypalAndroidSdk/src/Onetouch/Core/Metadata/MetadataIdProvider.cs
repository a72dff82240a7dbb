/*
 * Declares the C# side of a Java interface, so Java objects implementing it can be called from C#
 * and C# classes can implement it for Java. Each member's Register attribute pairs a Java method
 * name and JNI signature with a handler on IMetadataIdProviderInvoker. That invoker is the type
 * named at interface level for wrapping Java instances. Every member that returns a value returns
 * a Java string. Init's string-keyed dictionary crosses to Java as a java.util.Map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Com.Paypal.Android.Sdk.Onetouch.Core.Metadata {


	// Metadata.xml XPath interface reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core.metadata']/interface[@name='MetadataIdProvider']"
	[Register ("com/paypal/android/sdk/onetouch/core/metadata/MetadataIdProvider", "", "Com.Paypal.Android.Sdk.Onetouch.Core.Metadata.IMetadataIdProviderInvoker")]
	public interface IMetadataIdProvider : IJavaObject, IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core.metadata']/interface[@name='MetadataIdProvider']/method[@name='flush' and count(parameter)=0]"
		[Register ("flush", "()V", "GetFlushHandler:Com.Paypal.Android.Sdk.Onetouch.Core.Metadata.IMetadataIdProviderInvoker, paypal.datacollector")]
		void Flush ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core.metadata']/interface[@name='MetadataIdProvider']/method[@name='generatePairingId' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("generatePairingId", "(Ljava/lang/String;)Ljava/lang/String;", "GetGeneratePairingId_Ljava_lang_String_Handler:Com.Paypal.Android.Sdk.Onetouch.Core.Metadata.IMetadataIdProviderInvoker, paypal.datacollector")]
		string GeneratePairingId (string p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core.metadata']/interface[@name='MetadataIdProvider']/method[@name='init' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.util.Map']]"
		[Register ("init", "(Landroid/content/Context;Ljava/lang/String;Ljava/util/Map;)Ljava/lang/String;", "GetInit_Landroid_content_Context_Ljava_lang_String_Ljava_util_Map_Handler:Com.Paypal.Android.Sdk.Onetouch.Core.Metadata.IMetadataIdProviderInvoker, paypal.datacollector")]
		string Init (global::Android.Content.Context p0, string p1, global::System.Collections.Generic.IDictionary<string, global::Java.Lang.Object> p2);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.paypal.android.sdk.onetouch.core.metadata']/interface[@name='MetadataIdProvider']/method[@name='getLibraryVersion' and count(parameter)=0]"
		string LibraryVersion {
			// The Java getter getLibraryVersion is bound to a read-only property. The third
			// Register argument names the handler on IMetadataIdProviderInvoker, in assembly
			// paypal.datacollector, through which Java calls reach a managed implementation.
			[Register ("getLibraryVersion", "()Ljava/lang/String;", "GetGetLibraryVersionHandler:Com.Paypal.Android.Sdk.Onetouch.Core.Metadata.IMetadataIdProviderInvoker, paypal.datacollector")]
			get;
		}

	}
}
