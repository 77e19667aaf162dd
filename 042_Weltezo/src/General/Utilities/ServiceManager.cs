/*
 * Creates and deletes Windows services by running sc.exe as a hidden child process and checking
 * its exit code. Each public method has an overload that writes progress and the tool's output to
 * a TextWriter, and one that discards it through TextWriter.Null. Run does the launching, output
 * capture and timeout, and returns -1 instead of throwing, so a failed create or delete surfaces
 * as an InvalidOperationException.
 */
namespace Weltezo.General.Utilities
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using Microsoft.Win32;

	/// <summary>
	/// A class to interact with windows services
	/// </summary>
	static class ServiceManager
	{
		/// <summary>
		/// The supplied service name is used by Service Control Manager (SCM)
		/// to uniquely identify the service. This name will be used in various
		/// SC queries. It is also the only way to specify the service while using sc.exe.
		/// </summary>
		public static void CreateService(string serviceName, string executableFile)
		{
			CreateService(serviceName, executableFile, TextWriter.Null);
		}
		public static void CreateService(string serviceName, string executableFile, TextWriter log)
		{
			log.WriteLine("Creating service: {0}", serviceName);
			// sc.exe expects a space after binPath=, and quotes are stripped from both values so
			// an embedded quote cannot end the quoted argument early.
			System.Diagnostics.ProcessStartInfo startInfo = new ProcessStartInfo("sc.exe")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true,
				Arguments = string.Format("create \"{0}\" binPath= \"{1}\"", StripQuotes(serviceName), StripQuotes(executableFile))
			};
			int exitCode = Run(startInfo, log);
			if (exitCode != 0)
				throw new InvalidOperationException(string.Format("Creating service {0} failed with exit code {1}.", serviceName, exitCode));
		}

		public static void DeleteService(string serviceName)
		{
			DeleteService(serviceName, TextWriter.Null);
		}
		public static void DeleteService(string serviceName, TextWriter log)
		{
			log.WriteLine("Deleting service: {0}", serviceName);
			System.Diagnostics.ProcessStartInfo startInfo = new ProcessStartInfo("sc.exe")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true,
				Arguments = string.Format("stop \"{0}\"", StripQuotes(serviceName))
			};

			// The stop result is ignored, so deletion goes ahead even when the service was already
			// stopped or the stop failed.
			Run(startInfo, log);

			// Reuses the same start info with only the arguments changed.
			startInfo.Arguments = string.Format("delete \"{0}\"", StripQuotes(serviceName));
			int exitCode = Run(startInfo, log);
			if (exitCode != 0)
				throw new InvalidOperationException(string.Format("Deleting service {0} failed with exit code {1}.", serviceName, exitCode));
		}
		/// <summary>
		/// Removes every double quote; for example my"svc becomes mysvc, and null stays null.
		/// </summary>
		private static string StripQuotes(string value)
		{
			return value == null ? null : value.Replace("\"", string.Empty);
		}
		/// <summary>
		/// Returns the process exit code, or -1 when the process cannot be started, throws, or runs
		/// past the timeout.
		/// </summary>
		private static int Run(ProcessStartInfo startInfo, TextWriter log)
		{
			log.WriteLine("Running \"{0}\" {1}...", startInfo.FileName, startInfo.Arguments);
			try
			{
				using (Process process = Process.Start(startInfo))
				{
					// Output and error lines are logged as they arrive, joined by non-breaking
					// spaces instead of line breaks; the final null Data at end of stream writes
					// only the separator.
					process.OutputDataReceived += (s, e) => log.Write("{0}\u00A0", e.Data);
					process.ErrorDataReceived += (s, e) => log.Write("{0}\u00A0", e.Data);
					process.BeginOutputReadLine();
					process.BeginErrorReadLine();

					// After 10 seconds the process is killed; the TimeoutException is caught just
					// below, so the message is logged and the caller gets -1.
					if (!process.WaitForExit(10000))
					{
						process.Kill();
						throw new TimeoutException("Timed out after waiting 10 seconds.");
					}
					log.WriteLine("{0}... Returned: {1}", log.NewLine, process.ExitCode);
					return process.ExitCode;
				}
			}
			catch (Exception ex)
			{
				log.WriteLine("{0}... Failed: {1}", log.NewLine, ex.Message);
				return -1;
			}
		}
	}
}
