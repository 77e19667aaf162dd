/*
 * Addresses in the panel memory map that hex record addresses are matched against; the board and
 * version fields lie inside the EEPROM range.
 */
namespace Weltezo.UsbExpert.Firmware
	{
	public enum PanelMemoryAddresses
		{
		ProgramStart = 0x00000800,
		ProgramEnd = 0x00007FFF,

		EEPROMStart = 0x00F00000,
		EEPROMEnd = 0x00F000FF,

		BoardType = 0x00F00000,
		BoardId = 0x00F00001,
		BoardPid = 0x00F00010,
		SoftwareVersion = 0x00f00020,
		HardwareVersion = 0x00F00040,
		BootVersion = 0x00F000D0,

		BootModeFlag = 0x00F000FF,
		}
	}
