using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Weltezo.General.Utilities
{
	/// <summary>
	/// The DPI members of ScreenManager, and DisplaySettings read from a DEVMODE.
	/// </summary>
	public static partial class ScreenManager
	{
		/// <summary>
		/// Dots per inch; 96 is 100 % scaling. Other values than the named ones are valid.
		/// </summary>
		public enum Dpi : uint
		{
			Scale100 = 96,
			Scale125 = 120,
			Scale150 = 144,
			Scale175 = 168,
			Scale200 = 192,
		}

		[DllImport("user32.dll")]
		private static extern uint GetDpiForSystem();

		/// <summary>
		/// Gets the system DPI.
		/// </summary>
		/// <param name="fromRegistry">If false, the DPI in use now, otherwise the one the registry holds for the next logon</param>
		public static Dpi GetDpiForSystem(bool fromRegistry)
		{
			if (!fromRegistry)
				return (Dpi)GetDpiForSystem();

			var logPixels = Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Desktop", "LogPixels", null);
			return logPixels is int value ? (Dpi)value : Dpi.Scale100;
		}

		/// <summary>
		/// "144 DPI", or as a scale when friendly: "150%".
		/// </summary>
		public static string ToString(Dpi dpi, bool friendly)
		{
			return friendly
				? string.Format("{0}%", (uint)dpi * 100 / (uint)Dpi.Scale100)
				: string.Format("{0} DPI", (uint)dpi);
		}

		public partial class DisplaySettings
		{
			internal DisplaySettings(DEVMODE devMode)
				: this(devMode.dmPelsWidth, devMode.dmPelsHeight, devMode.dmDisplayFrequency, devMode.dmBitsPerPel,
					  devMode.dmDisplayOrientation, devMode.dmPositionX, devMode.dmPositionY)
			{ }
		}
	}
}
