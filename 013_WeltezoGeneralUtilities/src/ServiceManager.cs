using System;
using System.Diagnostics;
using System.IO;


namespace Weltezo.General.Utilities
{
    /// <summary>
    ///     Manages Windows services.
    /// </summary>
    public static class ServiceManager
    {
        /// <summary>
        ///     Creates a new windows service; does not start it.
        /// </summary>
        /// <param name="serviceName">the service's name</param>
        /// <param name="executableFile">the full path to the service's executable file</param>
        public static void CreateService(string serviceName, string executableFile)
        {
            // TextWriter.Null discards the log messages, so callers can omit the writer.
            CreateService(serviceName, executableFile, TextWriter.Null);
        }

        /// <summary>
        ///     Creates a new windows service; does not start it. Sends log messages to the specified writer.
        /// </summary>
        /// <param name="serviceName">the service's name</param>
        /// <param name="executableFile">the full path to the service's executable file</param>
        /// <param name="log">where are log messages sent</param>
        public static void CreateService(string serviceName, string executableFile, TextWriter log)
        {
            log.WriteLine("Creating service: {0}", serviceName);
            ProcessStartInfo startInfo = new ProcessStartInfo("sc.exe")
                                             {
                                                 UseShellExecute = false,
                                                 RedirectStandardOutput = true,
                                                 RedirectStandardError = true,
                                                 CreateNoWindow = true,
                                                 Arguments = String.Format("create \"{0}\" binPath= \"{1}\"", Quote(serviceName),
                                                                           Quote(executableFile))
                                             };

            int exitCode = Run(startInfo, log);
            if (exitCode != 0)
                throw new InvalidOperationException(String.Format("Creating service {0} failed with exit code {1}.", serviceName, exitCode));
        }

        /// <summary>
        ///     Deletes a Windows service.
        /// </summary>
        /// <param name="serviceName">the service to be deleted</param>
        public static void DeleteService(string serviceName)
        {
            DeleteService(serviceName, TextWriter.Null);
        }

        /// <summary>
        ///     Deletes a Windows service. Sends log messages to the specified writer.
        /// </summary>
        /// <param name="serviceName">the service to be deleted</param>
        /// <param name="log">where are log messages sent to</param>
        public static void DeleteService(string serviceName, TextWriter log)
        {
            log.WriteLine("Deleting service: {0}", serviceName);
            ProcessStartInfo startInfo = new ProcessStartInfo("sc.exe")
                                             {
                                                 UseShellExecute = false,
                                                 RedirectStandardOutput = true,
                                                 RedirectStandardError = true,
                                                 CreateNoWindow = true,
                                                 Arguments = String.Format("stop \"{0}\"", Quote(serviceName))
                                             };
            // The stop step's exit code is ignored, so delete still runs when the service is
            // already stopped or stop fails.
            Run(startInfo, log);
            startInfo.Arguments = String.Format("delete \"{0}\"", Quote(serviceName));
            int exitCode = Run(startInfo, log);
            if (exitCode != 0)
                throw new InvalidOperationException(String.Format("Deleting service {0} failed with exit code {1}.", serviceName, exitCode));
        }

        private static string Quote(string value)
        {
            // Embedded double quotes are stripped rather than escaped because the callers wrap the
            // value in quotes themselves. For example, a"b becomes "ab". A null value becomes an
            // empty quoted argument.
            return (value ?? String.Empty).Replace("\"", String.Empty);
        }

        private static int Run(ProcessStartInfo startInfo, TextWriter log)
        {
            log.WriteLine("Running \"{0}\" {1}...", startInfo.FileName, startInfo.Arguments);
            try
            {
                using (Process myProcess = Process.Start(startInfo))
                {
                    // Each line is followed by a non-breaking space instead of a newline, which
                    // keeps the tool's output on one log line.
                    myProcess.OutputDataReceived += (s, e) => log.Write("{0}\u00A0", e.Data);
                    myProcess.ErrorDataReceived += (s, e) => log.Write("{0}\u00A0", e.Data);
                    myProcess.BeginOutputReadLine();
                    myProcess.BeginErrorReadLine();

                    // Both output streams are read asynchronously, so the child cannot block on a
                    // full pipe buffer while this thread waits. After 10000 ms the process is
                    // killed, and the resulting TimeoutException is caught below.
                    if (!myProcess.WaitForExit(10000))
                    {
                        myProcess.Kill();
                        throw new TimeoutException("Timed out after waiting 10 seconds.");
                    }

                    log.WriteLine(log.NewLine + "... Returned: {0}", myProcess.ExitCode);

                    return myProcess.ExitCode;
                }
            }
            catch (Exception ex)
            {
                log.WriteLine(log.NewLine + "... Failed: {0}", ex.Message);
                return -1;
            }
        }
    }
}
