#pragma warning disable 1591

namespace AndroidRemote {
	
	
	/// <summary>
	///  Fallback class for resources.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
		}
		
		public partial class Attribute {
			
			// aapt resource value: 0x7f010003
			public const int allowSingleTap = 2130771971;
			
			// aapt resource value: 0x7f010004
			public const int animateOnClick = 2130771972;
			
			// aapt resource value: 0x7f010001
			public const int bottomOffset = 2130771969;
			
			// aapt resource value: 0x7f010000
			public const int direction = 2130771968;
			
			// aapt resource value: 0x7f010002
			public const int topOffset = 2130771970;
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f070000
			public const int defaultforegroundcolor = 2131165184;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Dimension {
			
			// aapt resource value: 0x7f050000
			public const int color_picker_size = 2131034112;
			
			// aapt resource value: 0x7f050008
			public const int handlebuttonmargin = 2131034120;
			
			// aapt resource value: 0x7f050003
			public const int handlebuttonminsize = 2131034115;
			
			// aapt resource value: 0x7f050001
			public const int handlebuttonnumberfontsize = 2131034113;
			
			// aapt resource value: 0x7f050002
			public const int handlebuttonnumberlegendsize = 2131034114;
			
			// aapt resource value: 0x7f050006
			public const int handlebuttonpaddingbottom = 2131034118;
			
			// aapt resource value: 0x7f050004
			public const int handlebuttonpaddingleft = 2131034116;
			
			// aapt resource value: 0x7f050005
			public const int handlebuttonpaddingright = 2131034117;
			
			// aapt resource value: 0x7f050007
			public const int handlebuttonpaddingtop = 2131034119;
			
			static Dimension() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int arena = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int avowatermark = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int buttonbackground = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int buttonbackground_highlight = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int buttonbackground_pressed = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int buttonbackground_red = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int cutinborder_fivepxradius = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int darkinnershadow = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int defaultButtonSelector = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int divider = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int drawer_pattern = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int emptyhandlebackground = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int fixturehandlebackground = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int fixturehandlebackground_inprogrammer = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int fixturehandlebackground_pressed = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int fixturehandlebackground_selected = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int greenprogress = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int grouphandlebackground = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int grouphandlebackground_pressed = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int grouphandlebackground_selected = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int handlebackground_highlighted = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int ic_launcher = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int Icon = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int pagebutton = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int pagebutton_selected = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int pagesdrawer = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int pagesthumb = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int palettehandlebackground = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int palettehandlebackground_pressed = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int pattern1 = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int pearlexpert = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int playbackhandlebackground = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int playbackhandlebackground_pressed = 2130837536;
			
			// aapt resource value: 0x7f020021
			public const int quartz = 2130837537;
			
			// aapt resource value: 0x7f020022
			public const int redButtonSelector = 2130837538;
			
			// aapt resource value: 0x7f020023
			public const int sapphiretouch = 2130837539;
			
			// aapt resource value: 0x7f020024
			public const int singleknurl = 2130837540;
			
			// aapt resource value: 0x7f020025
			public const int sliding_drawer_handle_bottom = 2130837541;
			
			// aapt resource value: 0x7f020026
			public const int ThinBorder = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int tigertouch = 2130837543;
			
			// aapt resource value: 0x7f020028
			public const int tigertouchII = 2130837544;
			
			// aapt resource value: 0x7f020029
			public const int titanmobile = 2130837545;
			
			// aapt resource value: 0x7f02002a
			public const int titlebargreen = 2130837546;
			
			// aapt resource value: 0x7f02002b
			public const int titlebargreen_pressed = 2130837547;
			
			// aapt resource value: 0x7f02002c
			public const int titlebargrey = 2130837548;
			
			// aapt resource value: 0x7f02002d
			public const int titlebargrey_pressed = 2130837549;
			
			// aapt resource value: 0x7f02002e
			public const int titlebarred = 2130837550;
			
			// aapt resource value: 0x7f02002f
			public const int titlebarred_pressed = 2130837551;
			
			// aapt resource value: 0x7f020030
			public const int transparentListSelector = 2130837552;
			
			// aapt resource value: 0x7f020031
			public const int unknownDevice = 2130837553;
			
			// aapt resource value: 0x7f020032
			public const int VerticalLedOff = 2130837554;
			
			// aapt resource value: 0x7f020033
			public const int VerticalLedOn = 2130837555;
			
			// aapt resource value: 0x7f020034
			public const int wheelbackground = 2130837556;
			
			// aapt resource value: 0x7f020035
			public const int wheelhighlight = 2130837557;
			
			// aapt resource value: 0x7f020036
			public const int whiteinnershadow = 2130837558;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f040014
			public const int LoadProgress_ProgressBar = 2130968596;
			
			// aapt resource value: 0x7f040013
			public const int LoadProgress_statustext = 2130968595;
			
			// aapt resource value: 0x7f040015
			public const int MyButton = 2130968597;
			
			// aapt resource value: 0x7f04002f
			public const int bottomSection = 2130968623;
			
			// aapt resource value: 0x7f040001
			public const int bottomToTop = 2130968577;
			
			// aapt resource value: 0x7f040005
			public const int emptyhandlebutton_handlenumber = 2130968581;
			
			// aapt resource value: 0x7f040004
			public const int emptyhandlebutton_relativelayout = 2130968580;
			
			// aapt resource value: 0x7f040006
			public const int fixturehandlebutton_relativelayout = 2130968582;
			
			// aapt resource value: 0x7f04000b
			public const int grouphandlebutton_relativelayout = 2130968587;
			
			// aapt resource value: 0x7f040007
			public const int handleButton_ImageView = 2130968583;
			
			// aapt resource value: 0x7f040010
			public const int handleGrid_SlidingDrawer = 2130968592;
			
			// aapt resource value: 0x7f04000f
			public const int handleGrid_grid = 2130968591;
			
			// aapt resource value: 0x7f040012
			public const int handleGrid_pagesList = 2130968594;
			
			// aapt resource value: 0x7f040011
			public const int handleGrid_slideHandleButton = 2130968593;
			
			// aapt resource value: 0x7f040009
			public const int handlebutton_address = 2130968585;
			
			// aapt resource value: 0x7f04000a
			public const int handlebutton_legend = 2130968586;
			
			// aapt resource value: 0x7f040008
			public const int handlebutton_usernumber = 2130968584;
			
			// aapt resource value: 0x7f040002
			public const int leftToRight = 2130968578;
			
			// aapt resource value: 0x7f04002c
			public const int linearLayout1 = 2130968620;
			
			// aapt resource value: 0x7f04002e
			public const int midSection = 2130968622;
			
			// aapt resource value: 0x7f04000d
			public const int pagebutton_index = 2130968589;
			
			// aapt resource value: 0x7f04000e
			public const int pagebutton_legend = 2130968590;
			
			// aapt resource value: 0x7f04000c
			public const int pagebutton_relativelayout = 2130968588;
			
			// aapt resource value: 0x7f040000
			public const int rightToLeft = 2130968576;
			
			// aapt resource value: 0x7f04001b
			public const int softkeymenubutton_PictureButton = 2130968603;
			
			// aapt resource value: 0x7f04001a
			public const int softkeymenubutton_TextButton = 2130968602;
			
			// aapt resource value: 0x7f040018
			public const int softkeymenubutton_button = 2130968600;
			
			// aapt resource value: 0x7f040017
			public const int softkeymenubutton_captiontext = 2130968599;
			
			// aapt resource value: 0x7f04001d
			public const int softkeymenubutton_iconView = 2130968605;
			
			// aapt resource value: 0x7f040016
			public const int softkeymenubutton_relativelayout = 2130968598;
			
			// aapt resource value: 0x7f04001c
			public const int softkeymenubutton_textentry = 2130968604;
			
			// aapt resource value: 0x7f040019
			public const int softkeymenubutton_viewFlipper = 2130968601;
			
			// aapt resource value: 0x7f040025
			public const int titanNetBrowser_AddressLabel = 2130968613;
			
			// aapt resource value: 0x7f040029
			public const int titanNetBrowser_AddressLabelContent = 2130968617;
			
			// aapt resource value: 0x7f040022
			public const int titanNetBrowser_NetworkBlock = 2130968610;
			
			// aapt resource value: 0x7f040024
			public const int titanNetBrowser_NetworkLabel = 2130968612;
			
			// aapt resource value: 0x7f040028
			public const int titanNetBrowser_NetworkLabelContent = 2130968616;
			
			// aapt resource value: 0x7f040023
			public const int titanNetBrowser_NetworkSettingsLabel = 2130968611;
			
			// aapt resource value: 0x7f040021
			public const int titanNetBrowser_SelectLabel = 2130968609;
			
			// aapt resource value: 0x7f04002a
			public const int titanNetBrowser_ServerList = 2130968618;
			
			// aapt resource value: 0x7f040026
			public const int titanNetBrowser_SubnetLabel = 2130968614;
			
			// aapt resource value: 0x7f040027
			public const int titanNetBrowser_SubnetLabelContent = 2130968615;
			
			// aapt resource value: 0x7f04001e
			public const int titanNetItem_consoleImage = 2130968606;
			
			// aapt resource value: 0x7f040020
			public const int titanNetItem_consoleIp = 2130968608;
			
			// aapt resource value: 0x7f04001f
			public const int titanNetItem_consoleName = 2130968607;
			
			// aapt resource value: 0x7f04002b
			public const int title = 2130968619;
			
			// aapt resource value: 0x7f04002d
			public const int topSection = 2130968621;
			
			// aapt resource value: 0x7f040003
			public const int topToBottom = 2130968579;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public const int EmptyHandleButtonLayout = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int FixtureHandleButtonLayout = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int GroupHandleButtonLayout = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int HandleGrid_PageItem = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int HandleGridLayout = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int LoadProgressLayout = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int Main = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int SoftkeyMenuButtonLayout = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int TitanNetBrowser_ServerItemLayout = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int TitanNetBrowserLayout = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int UniversalAttributeEditor = 2130903050;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f060007
			public const int ApplicationName = 2131099655;
			
			// aapt resource value: 0x7f060006
			public const int Hello = 2131099654;
			
			// aapt resource value: 0x7f060000
			public const int app_name = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int close = 2131099649;
			
			// aapt resource value: 0x7f060002
			public const int open = 2131099650;
			
			// aapt resource value: 0x7f060003
			public const int option1 = 2131099651;
			
			// aapt resource value: 0x7f060004
			public const int option2 = 2131099652;
			
			// aapt resource value: 0x7f060005
			public const int option3 = 2131099653;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Style {
			
			// aapt resource value: 0x7f080000
			public const int PromptText = 2131230720;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public partial class Styleable {
			
			public static int[] MultiDirectionSlidingDrawer = new int[] {
					16843354,
					16843355,
					2130771968,
					2130771969,
					2130771970,
					2130771971,
					2130771972};
			
			// aapt resource value: 5
			public const int MultiDirectionSlidingDrawer_allowSingleTap = 5;
			
			// aapt resource value: 1
			public const int MultiDirectionSlidingDrawer_android_content = 1;
			
			// aapt resource value: 0
			public const int MultiDirectionSlidingDrawer_android_handle = 0;
			
			// aapt resource value: 6
			public const int MultiDirectionSlidingDrawer_animateOnClick = 6;
			
			// aapt resource value: 3
			public const int MultiDirectionSlidingDrawer_bottomOffset = 3;
			
			// aapt resource value: 2
			public const int MultiDirectionSlidingDrawer_direction = 2;
			
			// aapt resource value: 4
			public const int MultiDirectionSlidingDrawer_topOffset = 4;
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
