#pragma warning disable 1591

namespace ElbeZa.Droid {
	
	
	/// <summary>
	///  Flat lookup class for accessing platform specific resources
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f080100
			public const int map_veloc_0 = 2131230976;

			// aapt resource value: 0x7f080101
			public const int map_veloc_10 = 2131230977;

			// aapt resource value: 0x7f080102
			public const int map_veloc_4 = 2131230978;

			// aapt resource value: 0x7f080103
			public const int map_veloc_5 = 2131230979;

			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Font {
			
			// aapt resource value: 0x7f090000
			public const int ubuntu_b = 2131296256;

			// aapt resource value: 0x7f090001
			public const int ubuntu_l = 2131296257;

			static Font() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Font() {
			}
		}
	}
}
#pragma warning restore 1591
