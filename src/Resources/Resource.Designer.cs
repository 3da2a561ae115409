#pragma warning disable 1591

namespace RPNCalculatorAndroid {
	
	
	/// <summary>
	///  AAPT generated file to provide access to all resources that are marked by 
	///  developer as publicly accessible using "public" tag in "values.xml" files
	///  under "Resource/Values" directory of the project.
	/// 
	///  This file will be regenerated every time you add/remove a resource file or
	///  clean/build your project in Xamarin Studio.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
		}


		/// <summary>
		/// Attributes
		/// </summary>
		public partial class Attribute {
			
			public const int font = 2130771975;

			public const int fontProviderAuthority = 2130771968;

			public const int fontProviderCerts = 2130771971;

			public const int fontProviderFetchStrategy = 2130771972;

			public const int fontProviderFetchTimeout = 2130771973;

			public const int fontProviderPackage = 2130771969;

			public const int fontProviderQuery = 2130771970;

			public const int fontStyle = 2130771974;

			public const int fontWeight = 2130771976;
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		/// <summary>
		/// Booleans
		/// </summary>
		public partial class Boolean {
			
			public const int abc_action_bar_embed_tabs = 2131296256;
			
			static Boolean() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Boolean() {
			}
		}
		
		/// <summary>
		/// Colors
		/// </summary>
		public partial class Color {
			
			public const int notification_action_color_filter = 2131099651;

			public const int notification_icon_bg_color = 2131099652;

			public const int notification_material_background_media_default_color = 2131099648;

			public const int primary_text_default_material_dark = 2131099649;

			public const int ripple_material_light = 2131099653;

			public const int secondary_text_default_material_dark = 2131099650;

			public const int secondary_text_default_material_light = 2131099654;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		/// <summary>
		/// Dimension
		/// </summary>
		public partial class Dimension {
			
			public const int compat_button_inset_horizontal_material = 2131361796;

			public const int compat_button_inset_vertical_material = 2131361797;

			public const int compat_button_padding_horizontal_material = 2131361798;

			public const int compat_button_padding_vertical_material = 2131361799;

			public const int compat_control_corner_material = 2131361800;

			public const int notification_action_icon_size = 2131361801;

			public const int notification_action_text_size = 2131361802;

			public const int notification_big_circle_margin = 2131361803;

			public const int notification_content_margin_start = 2131361793;

			public const int notification_large_icon_height = 2131361804;

			public const int notification_large_icon_width = 2131361805;

			public const int notification_main_column_padding_top = 2131361794;

			public const int notification_media_narrow_margin = 2131361795;

			public const int notification_right_icon_size = 2131361806;

			public const int notification_right_side_padding_top = 2131361792;

			public const int notification_small_icon_background_padding = 2131361807;

			public const int notification_small_icon_size_as_large = 2131361808;

			public const int notification_subtext_size = 2131361809;

			public const int notification_top_pad = 2131361810;

			public const int notification_top_pad_large_text = 2131361811;
			
			static Dimension() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension() {
			}
		}
		
		/// <summary>
		/// Drawables
		/// </summary>
		public partial class Drawable {
			
			public const int Icon = 2130837504;

			public const int Iconfree = 2130837505;

			public const int notification_action_background = 2130837506;

			public const int notification_bg = 2130837507;

			public const int notification_bg_low = 2130837508;

			public const int notification_bg_low_normal = 2130837509;

			public const int notification_bg_low_pressed = 2130837510;

			public const int notification_bg_normal = 2130837511;

			public const int notification_bg_normal_pressed = 2130837512;

			public const int notification_icon_background = 2130837513;

			public const int notification_template_icon_bg = 2130837516;

			public const int notification_template_icon_low_bg = 2130837517;

			public const int notification_tile_bg = 2130837514;

			public const int notify_panel_notification_icon_bg = 2130837515;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		/// <summary>
		/// IDs
		/// </summary>
		public partial class Id {
			
			public const int action0 = 2131427342;

			public const int action_container = 2131427339;

			public const int action_divider = 2131427346;

			public const int action_image = 2131427340;

			public const int action_text = 2131427341;

			public const int actions = 2131427356;

			public const int async = 2131427334;

			public const int blocking = 2131427335;

			public const int cancel_action = 2131427343;

			public const int chronometer = 2131427351;

			public const int end_padder = 2131427358;

			public const int forever = 2131427336;

			public const int icon = 2131427353;

			public const int icon_group = 2131427357;

			public const int info = 2131427352;

			public const int italic = 2131427337;

			public const int line1 = 2131427328;

			public const int line3 = 2131427329;

			public const int media_actions = 2131427345;

			public const int normal = 2131427338;

			public const int notification_background = 2131427355;

			public const int notification_main_column = 2131427348;

			public const int notification_main_column_container = 2131427347;

			public const int right_icon = 2131427354;

			public const int right_side = 2131427349;

			public const int status_bar_latest_event_content = 2131427344;

			public const int tag_transition_group = 2131427330;

			public const int text = 2131427331;

			public const int text2 = 2131427332;

			public const int time = 2131427350;

			public const int title = 2131427333;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		/// <summary>
		/// Integers
		/// </summary>
		public partial class Integer {
			
			public const int cancel_button_image_alpha = 2131165184;

			public const int status_bar_notification_info_maxnum = 2131165185;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		/// <summary>
		/// Layout
		/// </summary>
		public partial class Layout {
			
			public const int notification_action = 2130903040;

			public const int notification_action_tombstone = 2130903041;

			public const int notification_media_action = 2130903042;

			public const int notification_media_cancel_action = 2130903043;

			public const int notification_template_big_media = 2130903044;

			public const int notification_template_big_media_custom = 2130903045;

			public const int notification_template_big_media_narrow = 2130903046;

			public const int notification_template_big_media_narrow_custom = 2130903047;

			public const int notification_template_custom_big = 2130903048;

			public const int notification_template_icon_group = 2130903049;

			public const int notification_template_lines_media = 2130903050;

			public const int notification_template_media = 2130903051;

			public const int notification_template_media_custom = 2130903052;

			public const int notification_template_part_chronometer = 2130903053;

			public const int notification_template_part_time = 2130903054;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}

		/// <summary>
		/// String
		/// </summary>
		public partial class String {
			
			public const int ApplicationName = 2131230721;
			
			public const int status_bar_notification_info_overflow = 2131230720;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		/// <summary>
		/// Style
		/// </summary>
		public partial class Style {
			
			public const int TextAppearance_Compat_Notification = 2131034117;

			public const int TextAppearance_Compat_Notification_Info = 2131034118;

			public const int TextAppearance_Compat_Notification_Info_Media = 2131034112;

			public const int TextAppearance_Compat_Notification_Line2 = 2131034123;

			public const int TextAppearance_Compat_Notification_Line2_Media = 2131034116;

			public const int TextAppearance_Compat_Notification_Media = 2131034113;

			public const int TextAppearance_Compat_Notification_Time = 2131034119;

			public const int TextAppearance_Compat_Notification_Time_Media = 2131034114;

			public const int TextAppearance_Compat_Notification_Title = 2131034120;

			public const int TextAppearance_Compat_Notification_Title_Media = 2131034115;

			public const int Widget_Compat_NotificationActionContainer = 2131034121;

			public const int Widget_Compat_NotificationActionText = 2131034122;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		/// <summary>
		/// Xml
		/// </summary>
		public partial class Xml {
			
			public const int cache_path = 2130968576;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
		
		public partial class Styleable {
			
			public static int[] FontFamily = new int[] {
				2130771968,
				2130771969,
				2130771970,
				2130771971,
				2130771972,
				2130771973};
			
			// aapt resource value: 0
			public const int FontFamily_fontProviderAuthority = 0;
			
			// aapt resource value: 3
			public const int FontFamily_fontProviderCerts = 3;
			
			// aapt resource value: 4
			public const int FontFamily_fontProviderFetchStrategy = 4;
			
			// aapt resource value: 5
			public const int FontFamily_fontProviderFetchTimeout = 5;
			
			// aapt resource value: 1
			public const int FontFamily_fontProviderPackage = 1;
			
			// aapt resource value: 2
			public const int FontFamily_fontProviderQuery = 2;
			
			public static int[] FontFamilyFont = new int[] {
				16844082,
				16844083,
				16844095,
				2130771974,
				2130771975,
				2130771976};
			
			// aapt resource value: 0
			public const int FontFamilyFont_android_font = 0;
			
			// aapt resource value: 2
			public const int FontFamilyFont_android_fontStyle = 2;
			
			// aapt resource value: 1
			public const int FontFamilyFont_android_fontWeight = 1;
			
			// aapt resource value: 4
			public const int FontFamilyFont_font = 4;
			
			// aapt resource value: 3
			public const int FontFamilyFont_fontStyle = 3;
			
			// aapt resource value: 5
			public const int FontFamilyFont_fontWeight = 5;
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
