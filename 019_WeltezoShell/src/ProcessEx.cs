using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Weltezo.Shell
{
    /// <summary>
    /// A Process that can also run with its main window inside a window of the shell.
    /// </summary>
    public class ProcessEx : Process
    {
        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        public bool StartAsChild(IntPtr parentWindowHandle)
        {
            bool started = Start();
            // The main window exists once the program waits for input.
            WaitForInputIdle();
            SetParent(MainWindowHandle, parentWindowHandle);
            return started;
        }
    }

    /// <summary>
    /// The USB detector that the Diamond modes run before Titan ("Obvolin USB" in the program list).
    /// </summary>
    public class ObvolinUsbProcess
    {
        const string ProgramName = "Obvolin USB";
        private const int SW_MAXIMIZE = 3;
        private ProcessEx process;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public bool Start(IntPtr parentWindowHandle)
        {
            string executableFile;
            if (IsRunning() || !ShellManager.Programs.TryGetPath(ProgramName, out executableFile))
            {
                return false;
            }
            process = new ProcessEx();
            process.StartInfo.FileName = executableFile;
            return (parentWindowHandle == IntPtr.Zero) ? process.Start() : process.StartAsChild(parentWindowHandle);
        }

        public bool IsRunning()
        {
            return !HasExited();
        }

        public bool HasExited()
        {
            return process?.HasExited ?? true;
        }

        /// <summary>
        /// Asks the detector to close; a detector without a window is ended.
        /// </summary>
        public void Stop()
        {
            if (!HasExited() && !process.CloseMainWindow())
            {
                process.Kill();
            }
        }

        public void Maximize()
        {
            ShowWindow(process.MainWindowHandle, SW_MAXIMIZE);
        }
    }
}
