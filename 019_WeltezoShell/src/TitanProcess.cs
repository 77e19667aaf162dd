/*
 * Launches and supervises the external program registered under "Titan" in ShellManager.Programs,
 * and in the two Diamond software modes first starts an ObvolinUsbProcess detector and blocks
 * until it runs. Start creates one ProcessEx per run and hooks onExited to it. When that process
 * exits, the handler stops the detector, caches the exit code, disposes the process, and may run a
 * driver setup. It restarts the program if Stop asked for that. The same file holds touch screen
 * description types that serialize to XML.
 */
using System;
using System.Windows.Forms;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using System.Threading;

namespace Weltezo.Shell
{
    public class TitanProcess
    {
        /// <summary>
        /// Null before the first Start and again after onExited disposes it, so each run after an
        /// exit gets a fresh ProcessEx.
        /// </summary>
        private ProcessEx _titanProcess = null;
        /// <summary>
        /// Created on the first Start in a Diamond mode and reused for later starts; onExited stops
        /// it whenever it is still running.
        /// </summary>
        private ObvolinUsbProcess _ObvolinUsb = null;
        /// <summary>
        /// Set by Stop and read by onExited, which restarts with _ParentWindowHandle and empty
        /// arguments, then clears the flag.
        /// </summary>
        private bool _RestartOnShutdown = false;
        private IntPtr _ParentWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Cached copy of the exit code, so ExitCode can still answer after onExited has disposed
        /// and nulled _titanProcess; each Start resets it to null.
        /// </summary>
        private int? exitCode;


        public TitanProcess()
        {
        }

        /// <summary>
        /// Steps run in this order: the detector is stopped first, then the exit code is read
        /// before Dispose because a disposed process can no longer be queried. The detector stop
        /// and the registry check each catch and log their own failures, so an error in one does
        /// not skip the later steps.
        /// </summary>
        private void onExited(object sender, EventArgs e)
        {

            try
            {
                if ((_ObvolinUsb != null)&&(!_ObvolinUsb.HasExited()))
                {
                    _ObvolinUsb.Stop();
                    Thread.Sleep(3000);                 // Give it a moment to shut down.
                }
            }
            catch (Exception caughtException)
            {
                ExceptionManager.LogException(caughtException, TraceEventType.Error);
            }

            if (_titanProcess != null)
            {
                // After this, HasExited reports true and ExitCode returns this cached value.
                exitCode = _titanProcess.ExitCode;
                _titanProcess.Dispose();
                _titanProcess = null;
            }

            try
            {
                RegistryKey logicalDisplayKey =
                    Registry.LocalMachine.OpenSubKey("SOFTWARE\\Weltezo\\Titan", false);
                // A missing value defaults to an empty string and so does not match. Lowercasing
                // has no effect on the literal, which contains no letters.
                if ((logicalDisplayKey != null) &&
                    (logicalDisplayKey.GetValue("DDError", string.Empty).ToString().ToLower() == "92 (0)"))
                {
                    RunDongleDriverSetup();                    
                }
            }
            catch (Exception caughtException)
            {
                ExceptionManager.LogException(caughtException, TraceEventType.Warning);
            }

            if (_RestartOnShutdown)
            {
                // _titanProcess is null at this point, so Start builds a new ProcessEx and
                // attaches this handler again. The flag is cleared even when Start returns false
                // because no path is registered.
                Start(_ParentWindowHandle, string.Empty);
                _RestartOnShutdown = false;
            }
        }

        #region Win32 API

        [ DllImport( "user32.dll", CharSet = CharSet.Auto )]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam );

        private const uint WM_CLOSE = 0x0010;
        /// <summary>
        /// Posted with wParam 1, which tells the window the session is ending.
        /// </summary>
        private const uint WM_ENDSESSION = 0x0016;

        #endregion
        const string ProgramName = "Titan";

        /// <summary>
        /// Blocks while the detector starts, even when no Titan path is found. Returns false only
        /// when ShellManager.Programs has no path for Titan. A zero handle starts the process
        /// normally; any other handle goes to StartAsChild.
        /// </summary>
        public bool Start(IntPtr parentWindowHandle, string arguments)
        {
            // For Diamond we need to startup a custom detector exe
            if ((ShellManager.SoftwareMode == SoftwareMode.Diamond4Vision)||
                (ShellManager.SoftwareMode == SoftwareMode.Diamond4Elite))
            {
                if (_ObvolinUsb == null)
                {
                    _ObvolinUsb = new ObvolinUsbProcess();
                }

                _ObvolinUsb.Start(parentWindowHandle);

                // There is no timeout here. The wait ends when the detector reports that it is
                // running or when its process has exited.
                while (!_ObvolinUsb.IsRunning() && !_ObvolinUsb.HasExited())
                {
                    System.Threading.Thread.Sleep(3000);        // Give it a moment to startup.                                  
                }
            }


            string executableFile = string.Empty;
            if (ShellManager.Programs.TryGetPath(ProgramName, out executableFile))
            {

                if (_titanProcess == null)  // If not run before create a new TitanProcess.
                {
                    _titanProcess = new ProcessEx();
                    // Attached once per process object, before it starts, so a quick exit is seen.
                    _titanProcess.Exited += new EventHandler(this.onExited);
                }

                // Without this reset, ExitCode could report the previous run's code for the new
                // run.
                exitCode = null;
                _titanProcess.EnableRaisingEvents = true;
                _titanProcess.StartInfo.FileName = executableFile;
                _titanProcess.StartInfo.Arguments = arguments;

                if (parentWindowHandle == System.IntPtr.Zero)
                {                
                    _titanProcess.Start();
                }
                else
                {
                    _titanProcess.StartAsChild( parentWindowHandle );
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a new Titan programme and does not return until that programme completes.
        /// </summary>
        /// <param name="arguments">The arguments to pass to the Titan application</param>
        /// <param name="timeout">The maximum time in seconds to wait for Titan to complete</param>
        /// <returns></returns>
        public int StartAndWait(string arguments, int timeout = Timeout.Infinite)
        {
            // new IntPtr() equals IntPtr.Zero, so the program starts without a parent window. The
            // result is -1 when no path is registered, and -2 when the wait ends with the process
            // still running because ExitCode is then null.
            if (Start(new IntPtr(), arguments))
            {
                WaitForExit(timeout);
                return ExitCode ?? -2;
            }
            return -1;
        }

        /// <summary>
        /// Returns true at once when nothing is running, including when Start was never called.
        /// Otherwise it waits 60000 ms, posts WM_ENDSESSION a second time, and waits another 240000
        /// ms, for five minutes in total. It then returns false without killing the process. Any
        /// restart happens later in onExited, not here.
        /// </summary>
        public bool Stop( bool restart, IntPtr parentWindowHandle )
        {
            _RestartOnShutdown = restart;
            _ParentWindowHandle = parentWindowHandle;


            #region Titan Process

            if (!HasExited())
            {
                PostMessage(_titanProcess.MainWindowHandle, WM_ENDSESSION, 1, 1);

                if (!_titanProcess.WaitForExit(60000))
                {
                    // Log a warning.
                    ExceptionManager.LogException(new ApplicationException("Titan process failed to close after one minute. Retrying."), TraceEventType.Warning);
                    PostMessage(_titanProcess.MainWindowHandle, WM_ENDSESSION, 1, 1);

                    if (!_titanProcess.WaitForExit(240000))
                    {
                        // Log an error.
                        ExceptionManager.LogException(new ApplicationException("Titan process failed to close after a total of five minutes. Giving up."), TraceEventType.Error);
                        return false;
                    }
                }
            }

            #endregion Titan Process

            return true;
        }

        public bool HasExited()
        {
            // A missing process object counts as exited.
            return (_titanProcess?.HasExited ?? true);
        }

        public int? WaitForExit(int timeout = Timeout.Infinite)
        {
            // Does nothing when there is no process object; the result is null if the timeout
            // elapsed first.
            _titanProcess?.WaitForExit(timeout);

            return ExitCode;
        }

        /// <summary>
        /// Returns the exit code for the process, or null if Titan is still running
        /// </summary>
        public int? ExitCode
        {
            get {
                // With no process object, hasExited is null and the cached value is returned. A
                // running process yields null. An exited one has its live code read and stored in
                // the cache.
                bool? hasExited = _titanProcess?.HasExited;
                if (!hasExited.HasValue)
                {
                    return exitCode;
                }
                return hasExited.Value ? exitCode = _titanProcess?.ExitCode ?? exitCode : null;
            }
        }

        /// <summary>
        /// Static: it reads the version from the registered file path and needs no running process.
        /// It returns null when no path is registered.
        /// </summary>
        public static FileVersionInfo GetFileVersion()
        {
            string executableFile;

            if (ShellManager.Programs.TryGetPath(ProgramName, out executableFile))
            {
                return FileVersionInfo.GetVersionInfo(executableFile);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Zero when no process has been started or the last one has exited and been cleared.
        /// </summary>
        public IntPtr GetHandle()
        {            
            if (_titanProcess != null)
            { 
                return _titanProcess.MainWindowHandle;
            }
            else
            {
                return System.IntPtr.Zero;
            }
        }

        internal void ShowObvolinUsb()
        {
            if ((_ObvolinUsb != null) && (!_ObvolinUsb.HasExited()))
            {
                _ObvolinUsb.Maximize(); 
            }
        }


        /// <summary>
        /// The path is built by plain concatenation, so BaseDir must end in a path separator to
        /// land inside that directory. A missing BaseDir leaves the relative path
        /// "Drivers\setupdrv.exe". The 2-second wait only bounds how long this method blocks; the
        /// setup may keep running afterwards.
        /// </summary>
        private void RunDongleDriverSetup()
        {           
            RegistryKey factorySettingsKey =
               Registry.LocalMachine.OpenSubKey("SOFTWARE\\Weltezo\\Desk\\FactorySettings");

            if (factorySettingsKey == null)
            {
                return;
            }

            string baseProgramPath = factorySettingsKey.GetValue("BaseDir", "").ToString();
            string baseProgramFile = "Drivers\\setupdrv.exe";
            string fullPath = baseProgramPath + baseProgramFile;
            if (File.Exists(fullPath))
            {
                try
                {
                    var driverSetupProcess = Process.Start(fullPath, "/q");
                    driverSetupProcess?.WaitForExit(2000);  // Give it 2 seconds to run

                }
                catch (Exception caughtException)
                {
                    ExceptionManager.LogException(caughtException, TraceEventType.Warning);
                }
            }
        }
    }


    /// <summary>
    /// A touch screen description stored as XML. Members marked XmlIgnore are computed or hold
    /// runtime state and are not written out.
    /// </summary>
    [Serializable]
    public class TouchScreenInfo
    {
        public Guid Guid { get; set; }
        public string HardwareId { get; set; }
        public string DisplayName { get; set; }
        public string ConfigurationUtilityPath { get; set; }
        public string ConfigurationUtilityArguments { get; set; }

        /// <summary>
        /// Checks the file system on every read, so the result can change between calls.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool ConfigurationUtilityExists { get { return System.IO.File.Exists(ConfigurationUtilityPath); } }

        /// <summary>
        /// args fill the {0}, {1} placeholders in ConfigurationUtilityArguments through
        /// string.Format. For example, "/port {0}" with args 3 gives "/port 3". When the utility
        /// file is absent, startInfo stays null and the result is false.
        /// </summary>
        public bool TryGetConfigurationUtilityStartInfo(out ProcessStartInfo startInfo, params object[] args)
        {
            startInfo = null;
            if (ConfigurationUtilityExists)
            {
                startInfo = new ProcessStartInfo(ConfigurationUtilityPath);
                if (!string.IsNullOrEmpty(ConfigurationUtilityArguments))
                    startInfo.Arguments = string.Format(ConfigurationUtilityArguments, args);
                
                return true;
            }

            return false;
        }

        public object Icon { get; set; }

        /// <summary>
        /// Runtime connection state; it starts false after deserialization because it is never
        /// written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsConnected { get; set; } = false;

        /// <summary>
        /// A DisplayName of "Panel" with HardwareId "HID1" gives "Panel (HID1)".
        /// </summary>
        public override string ToString()
        {
            return $"{DisplayName} ({HardwareId})";
        }
    }

    /// <summary>
    /// Named list type so that a whole collection of descriptions can be serialized as one object.
    /// </summary>
    [Serializable]
    public class TouchScreenInfoList : System.Collections.Generic.List<TouchScreenInfo>
    {
    }
}
