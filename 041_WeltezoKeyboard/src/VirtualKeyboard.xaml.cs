namespace Weltezo.Keyboard
{
    using System;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Globalization;
    using Weltezo.General.ExceptionHandling;
    using System.Diagnostics;

    public class KeyConverter : IMultiValueConverter
    {
        
        /// <summary>
        /// Reused between calls, so Ctrl and Alt are reset when they are not supplied.
        /// </summary>
        byte[] keystate = new byte[256];

        /// <summary>
        /// values: [0] is a key name parsed as VK and [1] is a fixed label that wins when it is a
        /// string. [2] is Shift, [3] is Caps Lock, and optionally [4] is Ctrl and [5] is Alt.
        /// Returns the character the current keyboard layout produces, or empty for control
        /// characters or any failure.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values.Length > 1 && values[1] is string)
                {
                    return values[1];
                }
                if (values.Length > 3)
                {
                    string keyCode = values[0] as string;
                    if (keyCode != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        // 0x80 marks a key as held down; for Caps Lock the low bit means toggled
                        // on.
                        keystate[(int)System.Windows.Forms.Keys.ShiftKey] = (byte)((((bool)values[2]) ? 0x80 : 0x00));
                        keystate[(int)System.Windows.Forms.Keys.Capital] = (byte)((((bool)values[3]) ? 1 : 0));
                        if (values.Length > 5)
                        {
                            keystate[(int)System.Windows.Forms.Keys.ControlKey] = (byte)((((bool)values[4]) ? 0x80 : 0x00));
                            keystate[(int)System.Windows.Forms.Keys.Menu] = (byte)((((bool)values[5]) ? 0x80 : 0x00));
                        }
                        else
                        {
                            keystate[(int)System.Windows.Forms.Keys.ControlKey] = 0;
                            keystate[(int)System.Windows.Forms.Keys.Menu] = 0;
                        }
                        VK key = (VK)Enum.Parse(typeof(VK), keyCode);
                        NativeWin32.ToUnicodeEx((ushort)key, NativeWin32.MapVirtualKey((ushort)key, 0), keystate, sb, 5, 0, NativeWin32.GetKeyboardLayout(0));
                        var result = sb.ToString();
                        if ((result.Length > 0) && !Char.IsControl(result[0]))
                        {
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
            return String.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
