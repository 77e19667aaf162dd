namespace AndroidRemote
{
	/// <summary>
	/// The resource ids the code names that the generated Resource.designer.cs (an older resource set) lacks.
	/// aapt is not usable for a net48 build here, so they are written as aapt would number them, after the last
	/// id of each type there. The images, layouts and styles themselves are not in the repository.
	/// </summary>
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int bkg_button = 2130837559; // 0x7f020037
			public const int bkg_buttonhighlighted = 2130837560; // 0x7f020038
			public const int bkg_buttonpressed = 2130837561; // 0x7f020039
			public const int bkg_titanmain_connecting = 2130837562; // 0x7f02003a
			public const int bkg_titanmain_connecting_pressed = 2130837563; // 0x7f02003b
			public const int bkg_titanmain_running = 2130837564; // 0x7f02003c
			public const int bkg_titanmain_running_pressed = 2130837565; // 0x7f02003d
			public const int bkg_titanmain_starting = 2130837566; // 0x7f02003e
			public const int bkg_titanmain_starting_pressed = 2130837567; // 0x7f02003f
			public const int btn_remote_empty_pressed = 2130837568; // 0x7f020040
			public const int btn_remote_group_normal = 2130837569; // 0x7f020041
			public const int btn_remote_group_palette_selected = 2130837570; // 0x7f020042
			public const int btn_remote_group_pressed = 2130837571; // 0x7f020043
			public const int btn_remote_info = 2130837572; // 0x7f020044
			public const int btn_remote_normal = 2130837573; // 0x7f020045
			public const int btn_remote_palette_normal = 2130837574; // 0x7f020046
			public const int btn_remote_palette_pressed = 2130837575; // 0x7f020047
			public const int btn_remote_playback_normal = 2130837576; // 0x7f020048
			public const int btn_remote_playback_pressed = 2130837577; // 0x7f020049
			public const int btn_remote_pressed = 2130837578; // 0x7f02004a
			public const int btn_remote_programmer = 2130837579; // 0x7f02004b
			public const int ButtonBack = 2130837580; // 0x7f02004c
			public const int chklg_check = 2130837581; // 0x7f02004d
			public const int chklg_uncheck = 2130837582; // 0x7f02004e
			public const int Divider = 2130837583; // 0x7f02004f
			public const int droid_uniview_background = 2130837584; // 0x7f020050
			public const int droid_uniview_knurl = 2130837585; // 0x7f020051
			public const int droid_uniview_shading = 2130837586; // 0x7f020052
			public const int Eos = 2130837587; // 0x7f020053
			public const int HandleHighlightedBackground = 2130837588; // 0x7f020054
			public const int ListItemNormalBackground = 2130837589; // 0x7f020055
			public const int ListItemSelectedBackground = 2130837590; // 0x7f020056
			public const int softkeyButtonBack = 2130837591; // 0x7f020057
			public const int tn_arena = 2130837592; // 0x7f020058
			public const int tn_mobile = 2130837593; // 0x7f020059
			public const int tn_pearl = 2130837594; // 0x7f02005a
			public const int tn_quartz = 2130837595; // 0x7f02005b
			public const int tn_sapphire = 2130837596; // 0x7f02005c
			public const int tn_tiger = 2130837597; // 0x7f02005d
			public const int tn_tiger2 = 2130837598; // 0x7f02005e
			public const int tn_unknown = 2130837599; // 0x7f02005f
		}

		public partial class Id
		{
			public const int AttributeTitle = 2130968624; // 0x7f040030
			public const int BottomSectionLabel = 2130968625; // 0x7f040031
			public const int changingShowProgress = 2130968626; // 0x7f040032
			public const int changingShowProgressText = 2130968627; // 0x7f040033
			public const int content = 2130968628; // 0x7f040034
			public const int DmxAddressText = 2130968629; // 0x7f040035
			public const int footer = 2130968630; // 0x7f040036
			public const int HandleLabel = 2130968631; // 0x7f040037
			public const int HandleNumberText = 2130968632; // 0x7f040038
			public const int header = 2130968633; // 0x7f040039
			public const int icon = 2130968634; // 0x7f04003a
			public const int Image = 2130968635; // 0x7f04003b
			public const int imageView = 2130968636; // 0x7f04003c
			public const int ip_address = 2130968637; // 0x7f04003d
			public const int MidSectionLabel = 2130968638; // 0x7f04003e
			public const int network_name = 2130968639; // 0x7f04003f
			public const int PageLegend = 2130968640; // 0x7f040040
			public const int PageNumber = 2130968641; // 0x7f040041
			public const int pages = 2130968642; // 0x7f040042
			public const int PictureButton = 2130968643; // 0x7f040043
			public const int session_list = 2130968644; // 0x7f040044
			public const int slidingDrawer = 2130968645; // 0x7f040045
			public const int softkeyButton = 2130968646; // 0x7f040046
			public const int softkeyCaption = 2130968647; // 0x7f040047
			public const int subnet_value = 2130968648; // 0x7f040048
			public const int TextButton = 2130968649; // 0x7f040049
			public const int textEntryBox = 2130968650; // 0x7f04004a
			public const int TopSectionLabel = 2130968651; // 0x7f04004b
			public const int UserNumberText = 2130968652; // 0x7f04004c
			public const int viewFlipper = 2130968653; // 0x7f04004d
			public const int WheelArea = 2130968654; // 0x7f04004e
		}

		public partial class Layout
		{
			public const int AttributeEditorUniversalView = 2130903051; // 0x7f03000b
			public const int EmptyHandleView = 2130903052; // 0x7f03000c
			public const int FixtureHandleView = 2130903053; // 0x7f03000d
			public const int GroupHandleView = 2130903054; // 0x7f03000e
			public const int Handle = 2130903055; // 0x7f03000f
			public const int HandleGridControl = 2130903056; // 0x7f030010
			public const int LoadProgressControl = 2130903057; // 0x7f030011
			public const int PageListItem = 2130903058; // 0x7f030012
			public const int softkeymenubutton = 2130903059; // 0x7f030013
			public const int titanNetSessionListFooter = 2130903060; // 0x7f030014
			public const int title_net_session_browser = 2130903061; // 0x7f030015
		}

		public partial class Style
		{
			public const int Prompt = 2131230721; // 0x7f080001
		}
	}
}
