// Stand-in for the JNI peer runtime of Mono.Android (Java.Interop, Android.Runtime): no JVM; every
// Java reference is a handle in one process-wide table that maps it to its managed peer, a string or
// a class. Objects can be built, their fields set and read, and methods called; a Java method that
// has no managed side answers its default (null, false, 0).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Java.Interop
{
	public interface IJavaPeerable : IDisposable { }

	public enum JniObjectReferenceType { Invalid, Local, Global, WeakGlobal }

	public struct JniObjectReference
	{
		/// <summary>
		/// The reference type is ignored and not kept, unlike Java.Interop, where
		/// JniObjectReference exposes it as Type.
		/// </summary>
		public JniObjectReference(IntPtr handle, JniObjectReferenceType type = JniObjectReferenceType.Local) { Handle = handle; }
		public IntPtr Handle { get; }
	}

	public struct JniArgumentValue
	{
		readonly long value;
		public JniArgumentValue(IntPtr value) { this.value = (long)value; }
		public JniArgumentValue(bool value) { this.value = value ? 1 : 0; }
		public override string ToString() => value.ToString();
	}

	public class JniType
	{
		public JniType(string name) { PeerReference = new JniObjectReference(JniHandles.ClassHandle(name), JniObjectReferenceType.Global); }
		public JniObjectReference PeerReference { get; }
	}

	/// <summary>The member table of one bound Java class. Fields are kept per object (or per class for
	/// static ones) in the handle table; methods of a Java class that isn't here answer the default.</summary>
	public class JniPeerMembers
	{
		public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
		{
			ManagedPeerType = managedPeerType;
			JniPeerType = new JniType(jniPeerTypeName);
			InstanceMethods = new JniInstanceMethods();
			StaticMethods = new JniStaticMethods();
			InstanceFields = new JniInstanceFields();
			StaticFields = new JniStaticFields(this);
		}

		public Type ManagedPeerType { get; }
		public JniType JniPeerType { get; }
		public JniInstanceMethods InstanceMethods { get; }
		public JniStaticMethods StaticMethods { get; }
		public JniInstanceFields InstanceFields { get; }
		public JniStaticFields StaticFields { get; }

		public sealed unsafe class JniInstanceMethods
		{
			/// <summary>
			/// No Java object is built: the constructor signature and arguments are ignored and the
			/// handle starts empty, and FinishCreateInstance does nothing.
			/// </summary>
			public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
				=> new JniObjectReference(JniHandles.Add(null));
			public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters) { }
			/// <summary>
			/// These calls reach no Java method: object calls give an invalid reference, boolean
			/// calls false, int calls 0, and void calls do nothing.
			/// </summary>
			public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => default;
			public bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => false;
			public int InvokeVirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => 0;
			public void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) { }
		}

		public sealed unsafe class JniStaticMethods
		{
			public JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) => default;
			public bool InvokeBooleanMethod(string encodedMember, JniArgumentValue* parameters) => false;
			public void InvokeVoidMethod(string encodedMember, JniArgumentValue* parameters) { }
		}

		public sealed class JniInstanceFields
		{
			public JniObjectReference GetObjectValue(string encodedMember, IJavaPeerable self)
				=> new JniObjectReference(JniHandles.GetField(Android.Runtime.JNIEnv.HandleOf(self), encodedMember));
			public void SetValue(string encodedMember, IJavaPeerable self, JniObjectReference value)
				=> JniHandles.SetField(Android.Runtime.JNIEnv.HandleOf(self), encodedMember, value.Handle);
		}

		public sealed class JniStaticFields
		{
			readonly JniPeerMembers members;
			internal JniStaticFields(JniPeerMembers members) { this.members = members; }
			public JniObjectReference GetObjectValue(string encodedMember)
				=> new JniObjectReference(JniHandles.GetField(members.JniPeerType.PeerReference.Handle, encodedMember));
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class JavaTypeParametersAttribute : Attribute
	{
		public JavaTypeParametersAttribute(string[] typeParameters) { TypeParameters = typeParameters; }
		public string[] TypeParameters { get; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	/// <summary>The handle table: each handle names a peer object, a string, a class or nothing yet.</summary>
	public static class JniHandles
	{
		static readonly ConcurrentDictionary<IntPtr, object> values = new ConcurrentDictionary<IntPtr, object>();
		static readonly ConcurrentDictionary<string, IntPtr> classes = new ConcurrentDictionary<string, IntPtr>();
		static readonly ConcurrentDictionary<(IntPtr, string), object> fields = new ConcurrentDictionary<(IntPtr, string), object>();
		static long next = 0x1000;
		static readonly object Empty = new object();

		public static IntPtr Add(object value)
		{
			var handle = (IntPtr)System.Threading.Interlocked.Add(ref next, 4);
			values[handle] = value ?? Empty;
			return handle;
		}

		public static void Set(IntPtr handle, object value) { if (handle != IntPtr.Zero) values[handle] = value ?? Empty; }
		public static object Get(IntPtr handle) => handle != IntPtr.Zero && values.TryGetValue(handle, out var v) && v != Empty ? v : null;
		public static bool Contains(IntPtr handle) => values.ContainsKey(handle);
		public static void Remove(IntPtr handle) => values.TryRemove(handle, out _);
		public static IntPtr ClassHandle(string name) => classes.GetOrAdd(name, n => Add("class:" + n));
		/// <summary>A field keeps the object a reference names, as Java does; reading it gives a new reference.</summary>
		public static IntPtr GetField(IntPtr owner, string name)
			=> !fields.TryGetValue((owner, name), out var v) || v == null ? IntPtr.Zero : v is Android.Runtime.IJavaObject o ? o.Handle : Add(v);
		public static void SetField(IntPtr owner, string name, IntPtr value) => fields[(owner, name)] = Get(value);
		public static void SetField(IntPtr owner, string name, object value) => fields[(owner, name)] = value;
	}

	public static class TypeManager
	{
		static readonly List<(string[] packages, Converter<string, Type>[] lookups)> registered = new List<(string[], Converter<string, Type>[])>();

		public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups) { lock (registered) registered.Add((packages, lookups)); }

		/// <summary>Mappings are "java/type:Managed.Type, Assembly" lines.</summary>
		public static string LookupTypeMapping(string[] mappings, string javaType)
			=> mappings.Where(m => m.StartsWith(javaType + ":", StringComparison.Ordinal)).Select(m => m.Substring(javaType.Length + 1)).FirstOrDefault();
	}
}

namespace Android.Runtime
{
	using Java.Interop;

	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

	public struct JValue
	{
		readonly long value;
		public JValue(IntPtr value) { this.value = (long)value; }
	}

	public class XAPeerMembers : JniPeerMembers
	{
		public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
	}

	public static class JNIEnv
	{
		internal static IntPtr HandleOf(object value) => value is IJavaObject o ? o.Handle : IntPtr.Zero;

		public static IntPtr NewString(string text) => text == null ? IntPtr.Zero : JniHandles.Add(text);

		public static string GetString(IntPtr value, JniHandleOwnership transfer)
		{
			var text = JniHandles.Get(value)?.ToString();
			// Frees the handle only when it held a string; Mono.Android deletes the passed
			// reference on any transfer of ownership.
			if (transfer != JniHandleOwnership.DoNotTransfer && JniHandles.Get(value) is string)
				JniHandles.Remove(value);
			return text;
		}

		/// <summary>
		/// Deletes only string handles; a handle of any other value stays in the table.
		/// </summary>
		public static void DeleteLocalRef(IntPtr jobject) { if (JniHandles.Get(jobject) is string) JniHandles.Remove(jobject); }
		/// <summary>
		/// Returns the peer's own handle rather than a new local reference as Mono.Android does.
		/// </summary>
		public static IntPtr ToLocalJniHandle(IJavaObject value) => value == null ? IntPtr.Zero : value.Handle;
		public static IntPtr StartCreateInstance(string jniClassName, string constructorSignature, params JValue[] constructorParameters) => JniHandles.Add(null);
		public static void FinishCreateInstance(IntPtr instance, string constructorSignature, params JValue[] constructorParameters) { }
		public static IntPtr FindClass(Type type) => JniHandles.ClassHandle(type.FullName);
		/// <summary>
		/// The field id comes from name and signature alone and ignores the class, so same-named
		/// fields of two classes share an id.
		/// </summary>
		public static IntPtr GetFieldID(IntPtr jclass, string name, string sig) => JniHandles.ClassHandle(name + "." + sig);
		public static void SetField(IntPtr jobject, IntPtr jfieldID, int val) => JniHandles.SetField(jobject, jfieldID.ToString(), (object)val);
	}

	public static class JNINativeWrapper
	{
		/// <summary>
		/// Returns the delegate unchanged; Mono.Android wraps it so managed exceptions are caught
		/// at the native boundary.
		/// </summary>
		public static Delegate CreateDelegate(Delegate dlg) => dlg;
	}

	/// <summary>Library resource ids are final here: there is nothing to renumber.</summary>
	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }
		public RegisterAttribute(string name, string signature, string connector) { Name = name; Signature = signature; Connector = connector; }
		public string Name { get; }
		public string Signature { get; }
		public string Connector { get; }
		public bool DoNotGenerateAcw { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AnnotationAttribute : Attribute
	{
		public AnnotationAttribute(string javaName) { JavaName = javaName; }
		public string JavaName { get; }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }
}
