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
    using System.Collections.Generic;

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
    /// <summary>
    /// Sends the on-screen keyboard's keys, named as VK members, to the program that has the focus
    /// (the keyboard window never takes it). A key pressed and held (Shift, Ctrl, Alt) stays down
    /// until the next key is pressed and released, or until ReleaseStickyKeys. CapsLock is the
    /// system's Caps Lock; with AutoShift the window sets it from the text being edited.
    /// </summary>
    public class VirtualKeyboard
    {
        private readonly List<VK> stickyKeys = new List<VK>();
        private readonly KeyConverter keyConverter = new KeyConverter();

        public bool AutoShift { get; set; } = true;

        public bool CapsLock
        {
            get { return (NativeWin32.GetKeyState((int)VK.CAPITAL) & 1) != 0; }
            set
            {
                if (value != CapsLock)
                {
                    NativeWin32.SendKey(VK.CAPITAL, true);
                    NativeWin32.SendKey(VK.CAPITAL, false);
                }
            }
        }

        public void PressAndRelease(string key)
        {
            VK code = (VK)Enum.Parse(typeof(VK), key);
            NativeWin32.SendKey(code, true);
            NativeWin32.SendKey(code, false);
            ReleaseStickyKeys();
        }

        /// <summary>
        /// Presses a key that stays down; pressed again, it comes up.
        /// </summary>
        public void PressAndHold(string key)
        {
            VK code = (VK)Enum.Parse(typeof(VK), key);
            bool wasDown = stickyKeys.Remove(code);
            if (!wasDown)
            {
                stickyKeys.Add(code);
            }
            NativeWin32.SendKey(code, !wasDown);
        }

        public void ReleaseStickyKeys()
        {
            foreach (var code in stickyKeys)
            {
                NativeWin32.SendKey(code, false);
            }
            stickyKeys.Clear();
        }

        /// <summary>
        /// The Caps Lock key: it turns auto-shift on and off with Caps Lock.
        /// </summary>
        public void ToggleCapsLockAndAutoShift()
        {
            // GetKeyState shows the new state only once the window has read the key messages.
            bool on = !CapsLock;
            CapsLock = on;
            AutoShift = on;
        }

        /// <summary>
        /// The character the key types with the keys now held and Caps Lock.
        /// </summary>
        public string GetKeyCharacter(string key)
        {
            return (string)keyConverter.Convert(new object[] { key, null, stickyKeys.Contains(VK.SHIFT), CapsLock, stickyKeys.Contains(VK.CONTROL), stickyKeys.Contains(VK.MENU) }, typeof(string), null, CultureInfo.CurrentCulture);
        }
    }
}
