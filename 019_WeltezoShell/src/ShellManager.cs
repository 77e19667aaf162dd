using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Weltezo.Shell
{
    /// <summary>
    /// The shell's state that its launchers read: the software mode the console runs in and the
    /// programs it knows how to find.
    /// </summary>
    public static class ShellManager
    {
        private static ProgramDefinitionList programs;

        /// <summary>
        /// Set by the shell at start-up; the Diamond modes need the USB detector before Titan.
        /// </summary>
        public static SoftwareMode SoftwareMode { get; set; }

        /// <summary>
        /// The program list from the shell's settings, unless the shell hands in another.
        /// </summary>
        public static ProgramDefinitionList Programs
        {
            get { return programs ?? (programs = Properties.Settings.Default.programList ?? new ProgramDefinitionList()); }
            set { programs = value; }
        }
    }

    public enum SoftwareMode
    {
        None,
        Diamond4Vision,
        Diamond4Elite,
    }

    /// <summary>
    /// Where one program is installed: a registry value under Key (LocalMachine, in RegistryView)
    /// holds its folder, or with no Filename the file itself. A key named ...\Versions holds one
    /// subkey per installed version, and the newest is read. Without a Key, Filename is the path
    /// (environment variables expanded; relative to the shell's folder).
    /// </summary>
    [Serializable]
    public class ProgramDefinition
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public RegistryView RegistryView { get; set; }
        public string Filename { get; set; }

        public bool TryGetPath(out string path)
        {
            path = null;
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            if (!string.IsNullOrEmpty(Key))
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView))
                using (var key = baseKey.OpenSubKey(Key))
                {
                    var newest = key?.GetSubKeyNames().Where(name => Version.TryParse(name, out _)).OrderBy(name => Version.Parse(name)).LastOrDefault();
                    using (var versionKey = (Key.EndsWith("Versions", StringComparison.OrdinalIgnoreCase) && newest != null) ? key.OpenSubKey(newest) : null)
                    {
                        folder = (versionKey ?? key)?.GetValue(Value ?? string.Empty) as string;
                    }
                }
                if (string.IsNullOrEmpty(folder))
                {
                    return false;
                }
            }
            path = string.IsNullOrEmpty(Filename) ? folder : Path.Combine(folder, Environment.ExpandEnvironmentVariables(Filename));
            return File.Exists(path);
        }
    }

    [Serializable]
    public class ProgramDefinitionList : System.Collections.Generic.List<ProgramDefinition>
    {
        /// <summary>
        /// The first program of that name that is installed here.
        /// </summary>
        public bool TryGetPath(string name, out string path)
        {
            path = null;
            foreach (var program in this.Where(item => item.Name == name))
            {
                if (program.TryGetPath(out path))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
