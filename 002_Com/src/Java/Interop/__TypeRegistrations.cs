using System;
using System.CodeDom.Compiler;
using Android.Runtime;
using Java.Interop;

namespace Java.Interop {
	[GeneratedCodeAttribute ("Java.Interop.Tools.TypeNameMappings", "1.0.0.0")]
	internal class __TypeRegistrations {
		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (
					new string[]{
					},
					new Converter<string, Type>[]{
					});
		}

		static Type Lookup (string[] mappings, string javaType)
		{
			var managedType = TypeManager.LookupTypeMapping (mappings, javaType);
			if (managedType == null) {
				return null;
			}
			return Type.GetType (managedType);
		}
	}
}
