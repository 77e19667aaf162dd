using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Weltezo.General.Utilities
{
    public static class FileExtensions
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateFileW")]
        private static extern SafeFileHandle CreateFileNative(string lpFileName, uint dwDesiredAccess, FileShare dwShareMode,
            IntPtr lpSecurityAttributes, FileMode dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// Opens a Win32 file handle. FileMode CreateNew..Truncate have the Win32 creation
        /// disposition values; the handle is invalid when the call fails (see the last Win32 error).
        /// </summary>
        public static SafeFileHandle CreateFile(FileMode mode, string fileName, FileAccess access, FileShare share, int flagsAndAttributes)
        {
            uint desiredAccess = ((access & FileAccess.Read) != 0 ? GENERIC_READ : 0)
                | ((access & FileAccess.Write) != 0 ? GENERIC_WRITE : 0);
            return CreateFileNative(fileName, desiredAccess, share, IntPtr.Zero, mode, flagsAndAttributes, IntPtr.Zero);
        }

        /// <summary>
        /// True when the file's version resource names Obvolin as its company.
        /// </summary>
        public static bool IsAnObvolinAssembly(this FileVersionInfo versionInfo, string fileName)
        {
            return versionInfo.CompanyName?.IndexOf("Obvolin", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
