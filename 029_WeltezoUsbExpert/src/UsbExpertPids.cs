/*
 * USB product ids of the panels and devices. PanelSoftwareCatalogue compares the pids it is given
 * with these values and always reports UsbMidi as unsupported for updates.
 */
namespace Weltezo.UsbExpert
	{
	public enum UsbExpertPids
		{
		/// <summary>
		/// The trailing comments give the decimal value of each hex id.
		/// </summary>
		UsbMidi = 0x10,         //  16
		PresetFaderPanel = 0x100,
		MemoryFaderPanel = 0x110,
		ProgramPanel = 0x120,
		ScreenPanel = 0x130,
		MasterPanel = 0x140,
		DMXPanel = 0x160,
		BootPanel = 0x210,
		ShowSafeScreenPanel = 0x220,
		TouchPresetPanel = 0x230,
		TouchPlaybackPanel = 0x240,
		TouchProgramPanel = 0x250,
		ExpertTouchWingPanel = 0x260,
		MobilePanel = 0x290,
		QuartzPanel = 0x294,
		MediaServerController = 0x298,
		HidBootPanel = 0x2C0,       //  704
		SapphireBootPanel = 0x2C1,  //  705
		/// <summary>
		/// Declared out of numeric order; every member has an explicit value, so the order changes
		/// no value.
		/// </summary>
		SapphireMotorPanel = 0x2a0,   //  672		
		SapphireProgramPanel = 0x2B0,   //  688
		UpsPanel = 0x2D0,
		SecurityKey = 0x2E0,
		OneDmxPanel = 0x2E1,
		T1V2Panel = 0x2E2,
		SapphireDmxPanel = 0x2F0,
		InfinityEdidPanel = 0x300,
		InfinityDsbPanel = 0x310,
		MobileWing = 0x320,
		TigerIIProgramPanel  = 0x330,	// 816
		TigerTouchWing = 0x340,	// 832
		QuartzAuxiliary = 0x350,	// 848
		DCUps = 0x390,	// 912
		ArenaAuxiliary = 0x400,  //1024
		TNS = 0x410,  //1040
		AiQ3 = 0x430,  //1072
		T2 = 0x450,  //1104
		DiamondEncoderPanel= 0x460, //1120
		DiamondSoftkeys = 0x470, //1136
		DiamondMiniScreens = 0x480, //1152
		UPS24 = 0x490, // 1168
		DiamondFaderPanel = 0x500, // 1280
		DiamondProgramPanel = 0x510, // 1296
		DiamondProgramEdgePanel = 0x520, // 1312
		DiamondIO = 0x530, // 1328
		DiamondMST4P3 = 0x540, // 1344
		DiamondSideEncoders = 0x550, // 1360
		DiamondDMX = 0x560 // 1376
		}
	}
