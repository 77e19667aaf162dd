using Microsoft.Win32;

namespace Weltezo.Shell
{
    /// <summary>
    /// The console status that the shell shows on its panel: the console writes it under the
    /// shell's registry key (HKCU\Software\Weltezo\Shell), where the shell reads it, as it reads
    /// the virtual keyboard's text.
    /// </summary>
    public static class PanelStatusPropertyController
    {
        private const string ShellRegistryKey = @"Software\Weltezo\Shell";

        public static string ShowName
        {
            set { Write("ShowName", value ?? string.Empty); }
        }

        public static string SessionStatus
        {
            set { Write("SessionStatus", value ?? string.Empty); }
        }

        public static NetworkIcons NetworkIcon
        {
            set { Write("NetworkIcon", value.ToString()); }
        }

        private static void Write(string name, string value)
        {
            using (RegistryKey shellKey = Registry.CurrentUser.CreateSubKey(ShellRegistryKey))
            {
                shellKey.SetValue(name, value);
            }
        }
    }
}
