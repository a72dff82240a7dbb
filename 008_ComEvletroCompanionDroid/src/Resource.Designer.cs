#pragma warning disable 1591

namespace Com.Evletro.Companion.Droid {
	
	
	/// <summary>
	///  Flat lookup class for accessing platform specific resources
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f080000
			public const int icon_navigation = 2131230720;

			// aapt resource value: 0x7f080001
			public const int icon_push_notification = 2131230721;

			// aapt resource value: 0x7f080002
			public const int rounded_rect_draggable = 2131230722;

			// aapt resource value: 0x7f080003
			public const int rounded_rect_draggable_edit_mode = 2131230723;

			// aapt resource value: 0x7f080004
			public const int rounded_rect_draggable_selected = 2131230724;

			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f0a0000
			public const int arrow_left = 2131361792;

			// aapt resource value: 0x7f0a0001
			public const int arrow_right = 2131361793;

			// aapt resource value: 0x7f0a0002
			public const int departure_list_item_departure_delay_time = 2131361794;

			// aapt resource value: 0x7f0a0003
			public const int departure_list_item_departure_line_icon = 2131361795;

			// aapt resource value: 0x7f0a0004
			public const int departure_list_item_departure_line_text = 2131361796;

			// aapt resource value: 0x7f0a0005
			public const int departure_list_item_departure_time = 2131361797;

			// aapt resource value: 0x7f0a0006
			public const int departure_list_item_direction_text = 2131361798;

			// aapt resource value: 0x7f0a0007
			public const int departures_list_view = 2131361799;

			// aapt resource value: 0x7f0a0008
			public const int draggable_odv_icon = 2131361800;

			// aapt resource value: 0x7f0a0009
			public const int draggable_odv_name = 2131361801;

			// aapt resource value: 0x7f0a000a
			public const int footer_lastupdate = 2131361802;

			// aapt resource value: 0x7f0a000b
			public const int footer_lastupdate_label = 2131361803;

			// aapt resource value: 0x7f0a000c
			public const int footer_layout = 2131361804;

			// aapt resource value: 0x7f0a000d
			public const int header_destination_label = 2131361805;

			// aapt resource value: 0x7f0a000e
			public const int header_destination_name = 2131361806;

			// aapt resource value: 0x7f0a000f
			public const int header_layout = 2131361807;

			// aapt resource value: 0x7f0a0010
			public const int header_origin_label = 2131361808;

			// aapt resource value: 0x7f0a0011
			public const int header_origin_name = 2131361809;

			// aapt resource value: 0x7f0a0012
			public const int header_refresh_button = 2131361810;

			// aapt resource value: 0x7f0a0013
			public const int header_settings_button = 2131361811;

			// aapt resource value: 0x7f0a0014
			public const int header_stop_name = 2131361812;

			// aapt resource value: 0x7f0a0015
			public const int header_swap_button = 2131361813;

			// aapt resource value: 0x7f0a0016
			public const int info_text_view = 2131361814;

			// aapt resource value: 0x7f0a0017
			public const int navigation_distance = 2131361815;

			// aapt resource value: 0x7f0a0018
			public const int navigation_layout = 2131361816;

			// aapt resource value: 0x7f0a0019
			public const int navigation_stop_name = 2131361817;

			// aapt resource value: 0x7f0a001a
			public const int toolbar = 2131361818;

			// aapt resource value: 0x7f0a001b
			public const int trip_list_duration_view = 2131361819;

			// aapt resource value: 0x7f0a001c
			public const int trip_list_item_arrivaldelay = 2131361820;

			// aapt resource value: 0x7f0a001d
			public const int trip_list_item_arrivaltime = 2131361821;

			// aapt resource value: 0x7f0a001e
			public const int trip_list_item_departuredelay = 2131361822;

			// aapt resource value: 0x7f0a001f
			public const int trip_list_item_departuretime = 2131361823;

			// aapt resource value: 0x7f0a0020
			public const int trip_list_item_main_linear = 2131361824;

			// aapt resource value: 0x7f0a0021
			public const int trip_list_item_mots_layout = 2131361825;

			// aapt resource value: 0x7f0a0022
			public const int trip_list_item_notify_icon = 2131361826;

			// aapt resource value: 0x7f0a0023
			public const int trip_list_mot_item_mot_icon = 2131361827;

			// aapt resource value: 0x7f0a0024
			public const int trip_list_mot_item_mot_name = 2131361828;

			// aapt resource value: 0x7f0a0025
			public const int trip_list_mot_item_platform = 2131361829;

			// aapt resource value: 0x7f0a0026
			public const int trip_list_mot_item_separator = 2131361830;

			// aapt resource value: 0x7f0a0027
			public const int trips_list_view = 2131361831;

			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0c0000
			public const int fragment_networkplandetails = 2131492864;

			// aapt resource value: 0x7f0c0001
			public const int toolbar = 2131492865;

			// aapt resource value: 0x7f0c0002
			public const int view_draggable_odv = 2131492866;

			// aapt resource value: 0x7f0c0003
			public const int widget_departure = 2131492867;

			// aapt resource value: 0x7f0c0004
			public const int widget_departure_list_item = 2131492868;

			// aapt resource value: 0x7f0c0005
			public const int widget_trip = 2131492869;

			// aapt resource value: 0x7f0c0006
			public const int widget_trip_list_item = 2131492870;

			// aapt resource value: 0x7f0c0007
			public const int widget_trip_list_item_mot_item = 2131492871;

			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
	}
}
#pragma warning restore 1591
