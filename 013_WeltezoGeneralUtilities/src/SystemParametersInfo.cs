/*
 * Changes Windows user-interface metrics for the current user. These are the caption, menu, status
 * and message font heights, the window border, caption, menu and scrollbar sizes, the icon title
 * font height and, optionally, the accessibility text scale factor. A console type number is
 * mapped to a MetricsLevel, whose negative integer value doubles as a font height at 96 DPI and is
 * scaled to the system DPI. Each setter reads the current structure at the system DPI, overwrites
 * some fields and writes it back so the change persists and is broadcast. Icon metrics and text
 * scaling follow the non-client metrics when their flags are set.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Weltezo.General.Utilities
{
    public static class SystemParametersInfo
    {
        #region DllImports

        /// <summary>
        /// The getters bind to SystemParametersInfoForDpi so values come back scaled for the given
        /// DPI, while the setters bind to plain SystemParametersInfo; SetLastError lets a
        /// parameterless Win32Exception pick up the native error code after a false return.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SystemParametersInfoForDpi")]
        private static extern bool GetNonClientMetrics(SPI uiAction, int uiParam, ref NONCLIENTMETRICS pvParam, SPIF fWinIni, ScreenManager.Dpi dpi);
        
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SystemParametersInfo")]
        private static extern bool SetNonClientMetrics(SPI uiAction, int uiParam, ref NONCLIENTMETRICS pvParam, SPIF fWinIni);
        
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SystemParametersInfoForDpi")]
        private static extern bool GetIconMetrics(SPI uiAction, int uiParam, ref ICONMETRICS pvParam, SPIF fWinIni, ScreenManager.Dpi dpi);
        
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SystemParametersInfo")]
        private static extern bool SetIconMetrics(SPI uiAction, int uiParam, ref ICONMETRICS pvParam, SPIF fWinIni);

        #endregion
        #region Enums/Structs

        private enum SPI
        {
            GETNONCLIENTMETRICS = 41,
            SETNONCLIENTMETRICS = 42,
            GETICONMETRICS      = 45,
            SETICONMETRICS      = 46,
        }
        
        /// <summary>
        /// UPDATEINIFILE writes the setting to the user profile and SENDCHANGE broadcasts the
        /// change; SENDWININICHANGE shares SENDCHANGE's bit, so UPDATEINIFILE | SENDWININICHANGE is
        /// 0x03.
        /// </summary>
        [Flags] private enum SPIF
        {
            UPDATEINIFILE   = 0x01,
            SENDCHANGE      = 0x02,
            SENDWININICHANGE = SENDCHANGE,
        }
        
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] private struct LOGFONT
        {
            /// <summary>
            /// Assigns every field, as a struct constructor must, leaving all but the face name
            /// zero.
            /// </summary>
            public LOGFONT (string lfFaceName)                      // For convenience
            {
                this.lfFaceName = lfFaceName;
                lfHeight = lfWidth = lfEscapement = lfOrientation = lfWeight = 0;
                lfItalic = lfUnderline = lfStrikeOut = lfCharSet = lfOutPrecision = lfClipPrecision = lfQuality = lfPitchAndFamily = 0;
            }

            public int    lfHeight;
            public int    lfWidth;
            public int    lfEscapement;
            public int    lfOrientation;
            public int    lfWeight;
            public byte   lfItalic;
            public byte   lfUnderline;
            public byte   lfStrikeOut;
            public byte   lfCharSet;
            public byte   lfOutPrecision;
            public byte   lfClipPrecision;
            public byte   lfQuality;
            public byte   lfPitchAndFamily;
            /// <summary>
            /// Fixed 32-character inline buffer, so the marshalled size of every LOGFONT, and of
            /// the structures embedding it, stays constant.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string lfFaceName;

            public override string ToString ()
            {
                return String.Format("Name = {0}, Height = {1}, Weight = {2}", lfFaceName, lfHeight, lfWeight);
            }
        }
        
        /// <summary>
        /// Field order must match the native structure exactly, including the trailing
        /// iPaddedBorderWidth, because cbSize is computed from this layout and tells the native
        /// call how much to fill.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NONCLIENTMETRICS
        {
            public int cbSize;
            public int iBorderWidth;
            public int iScrollWidth;
            public int iScrollHeight;
            public int iCaptionWidth;
            public int iCaptionHeight;
            public LOGFONT lfCaptionFont;
            public int iSMCaptionWidth;
            public int iSMCaptionHeight;
            public LOGFONT lfSMCaptionFont;
            public int iMenuWidth;
            public int iMenuHeight;
            public LOGFONT lfMenuFont;
            public LOGFONT lfStatusFont;
            public LOGFONT lfMessageFont;
            public int iPaddedBorderWidth;
        }
        
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ICONMETRICS
        {
            public int cbSize;
            public int iHorzSpacing;
            public int iVertSpacing;
            public int iTitleWrap;
            public LOGFONT lfFont;
        }

        #endregion
        /// <summary>
        /// Convenience overload: maps the console type to a level, then applies it.
        /// </summary>
        public static void SetNonClientMetrics (int consoleType, bool setIconMetrics = false, bool setTextScaleFactor = false)
        {
            SetNonClientMetrics(GetMetricsLevelForConsoleType(consoleType), setIconMetrics, setTextScaleFactor);
        }

        public static void SetNonClientMetrics (this MetricsLevel level, bool setIconMetrics = false, bool setTextScaleFactor = false)
        {
            // Only negative levels are accepted, because the level's value becomes the font height
            // and a negative LOGFONT height selects character height rather than cell height.
            if (level >= 0) throw new ArgumentOutOfRangeException("level", "Metrics level should be less than zero.");
            var dpi = ScreenManager.GetDpiForSystem(false);
            // cbSize must be set before the call; it is also passed as uiParam. The get call
            // passes zero flags, so reading changes nothing.
            var nc  = new NONCLIENTMETRICS {cbSize = Marshal.SizeOf(new NONCLIENTMETRICS())};
            if (!GetNonClientMetrics(SPI.GETNONCLIENTMETRICS, nc.cbSize, ref nc, 0, dpi))
            {
                // Created first only to capture the last Win32 error and its message, which are
                // then folded into a more descriptive exception.
                var w = new Win32Exception();
                throw new Win32Exception(w.NativeErrorCode, String.Format("Failed to get non-client metrics. Error: {0}. {1}", w.NativeErrorCode, w.Message));
            }

            // For a level whose value is -12 at 144 DPI: -12 * (144 / 96.0) = -18 logical units.
            var size = GetFontSize(level, dpi);
            // Only the menu font's previous height is logged as the "from" value, though five
            // fonts are changed.
            Trace.WriteLine(String.Format("Changing non-client metrics size from {0} to {1}. Level: {2}. Scale: {3}.", 
                nc.lfMenuFont.lfHeight, size, level, ScreenManager.ToString(dpi, friendly: true)));
            
            // All five fonts get the same height; face, weight and other attributes keep the
            // values just read.
            nc.lfCaptionFont.lfHeight = size;
            nc.lfMenuFont.lfHeight = size;
            nc.lfMessageFont.lfHeight = size;
            nc.lfSMCaptionFont.lfHeight = size;
            nc.lfStatusFont.lfHeight = size;

            // These sizes are fixed and not scaled by DPI like the fonts; a level matching none of
            // the cases keeps the dimensions that were read.
            switch (level)
            {
                case MetricsLevel.Normal:
                    nc.iBorderWidth = 2;
                    nc.iPaddedBorderWidth = 4;
                    nc.iCaptionWidth = 40;
                    nc.iCaptionHeight = 27;
                    nc.iMenuHeight = nc.iMenuWidth = 24;
                    nc.iScrollHeight = nc.iScrollWidth = 23;
                    nc.iSMCaptionWidth = nc.iSMCaptionHeight = 27;
                    break;
                    
                case MetricsLevel.Scaled:
                    nc.iBorderWidth = 1;
                    nc.iPaddedBorderWidth = 4;
                    nc.iCaptionWidth = 41;
                    nc.iCaptionHeight = 25;
                    nc.iMenuHeight = nc.iMenuWidth = 24;
                    nc.iScrollHeight = nc.iScrollWidth = 34;
                    nc.iSMCaptionWidth = nc.iSMCaptionHeight = 27;
                    break;
                    
                case MetricsLevel.Default:
                    nc.iBorderWidth = 1;
                    nc.iPaddedBorderWidth = 4;
                    nc.iCaptionWidth = 22;
                    nc.iCaptionHeight = 22;
                    nc.iMenuHeight = nc.iMenuWidth = 19;
                    nc.iScrollHeight = nc.iScrollWidth = 17;
                    nc.iSMCaptionHeight = nc.iSMCaptionWidth = 22;
                    break;
            }

            // Written back with UPDATEINIFILE | SENDWININICHANGE so the change outlasts the
            // session and running windows are notified.
            if (!SetNonClientMetrics(SPI.SETNONCLIENTMETRICS, nc.cbSize, ref nc, SPIF.UPDATEINIFILE | SPIF.SENDWININICHANGE))
            {
                var w = new Win32Exception();
                throw new Win32Exception(w.NativeErrorCode, String.Format("Failed to set non-client metrics. Error: {0}. {1}", w.NativeErrorCode, w.Message));
            }

            // Runs only after the non-client metrics succeeded, since any failure above throws
            // first.
            if (setIconMetrics) SetIconMetrics(level);
            // Scaled sets the text scale to 110%; any other level passes null, which deletes the
            // stored value.
            if (setTextScaleFactor) SetTextScaleFactor(level == MetricsLevel.Scaled ? (int?) 110 : null);
        }

        public static void SetIconMetrics (this MetricsLevel level)
        {
            // Same negative-level rule and read-modify-write sequence as the non-client setter,
            // limited to the icon title font height.
            if (level >= 0) throw new ArgumentOutOfRangeException("level", "Metrics level should be less than zero.");
            var dpi  = ScreenManager.GetDpiForSystem(false);
            var icon = new ICONMETRICS {cbSize = Marshal.SizeOf(new ICONMETRICS())};
            if (!GetIconMetrics(SPI.GETICONMETRICS, icon.cbSize, ref icon, 0, dpi))
            {
                var w = new Win32Exception();
                throw new Win32Exception(w.NativeErrorCode, String.Format("Failed to get icon metrics. Error: {0}. {1}", w.NativeErrorCode, w.Message));
            }

            var size = GetFontSize(level, dpi);
            Trace.WriteLine(String.Format("Changing icon metrics size from {0} to {1}. Level: {2}. Scale: {3}.", 
                icon.lfFont.lfHeight, size, level, ScreenManager.ToString(dpi, friendly: true)));
            icon.lfFont.lfHeight = size;
            
            if (!SetIconMetrics(SPI.SETICONMETRICS, icon.cbSize, ref icon, SPIF.UPDATEINIFILE | SPIF.SENDWININICHANGE))
            {
                var w = new Win32Exception();
                throw new Win32Exception(w.NativeErrorCode, String.Format("Failed to set icon metrics. Error: {0}. {1}", w.NativeErrorCode, w.Message));
            }
        }

        // https://stackoverflow.com/a/26189419
        public static void SetTextScaleFactor (int? scaleFactor)
        {
            // A null argument passes this check, because lifted comparisons with null are false;
            // null means remove the setting.
            if (scaleFactor < 100 || scaleFactor > 225) throw new ArgumentOutOfRangeException("scaleFactor", "Text scale factor should be between 100% and 225%.");
            // Opened writable; if the key does not exist the method returns without changing
            // anything.
            using (var subkey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Accessibility", true))
            {
                if (subkey == null) return;
                if (scaleFactor != null)
                {
                    Trace.WriteLine(String.Format("Changing text scale factor from {0}% to {1}%.", subkey.GetValue("TextScaleFactor") ?? "<null>", scaleFactor));
                    // Stored as a DWORD percentage, for example 110 for 110%.
                    subkey.SetValue("TextScaleFactor", scaleFactor, RegistryValueKind.DWord);
                    return;
                }

                // Read first so the deletion is logged only when a value actually exists.
                var value = subkey.GetValue("TextScaleFactor");
                if (value != null)
                {
                    Trace.WriteLine(String.Format("Deleting the text scale factor of {0}%.", value));
                    subkey.DeleteValue("TextScaleFactor", throwOnMissingValue: false);
                }
            }
        }

        public static MetricsLevel GetMetricsLevelForConsoleType (int consoleType)
        {
            switch (consoleType)
            {
                // 16 and 17 map to Scaled; any negative console type maps to Default, and
                // everything else maps to Normal.
                case 16:
                case 17:
                    return MetricsLevel.Scaled;
                
                case int n when n < 0:
                    return MetricsLevel.Default;
            }

            return MetricsLevel.Normal;
        }

        private static int GetFontSize (this MetricsLevel level, ScreenManager.Dpi dpi)
        {
            // Scales the level's value by dpi / 96.0 and rounds to the nearest integer; the result
            // stays negative because the level is negative.
            return (int) Math.Round((int) level * ((uint) dpi / 96.0));
        }
    }
}
