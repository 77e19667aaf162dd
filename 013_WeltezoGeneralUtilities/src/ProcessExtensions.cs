/*
 * Windows-only helpers for processes and threads. They find a parent process, wait on a process
 * handle alongside other wait handles, and move a started program's main window under a given
 * parent window. They also report bitness and image path, capture stack traces, and write
 * minidumps. Stack traces come from the current thread, from a suspended managed thread, or from
 * another process through a ClrMD DataTarget that is disposed when the trace is done. Dump paths
 * and dump types fall back to the Windows Error Reporting LocalDumps registry settings, first per
 * executable and then globally. The methods share no mutable state, only the P/Invoke
 * declarations, the access constant and the interop types at the bottom.
 */
using Microsoft.Diagnostics.Runtime;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Weltezo.General.Utilities;

public static class ProcessExtensions
{
    public static Process GetParentProcess(this Process process)
    {
        return Process.GetProcessById(process.GetParentProcessId());
    }

    public static bool TryGetParentProcess(this Process process, out Process parentProcess)
    {
        // Only ArgumentException, which GetProcessById raises when no process has the parent's ID,
        // becomes a false result; a Win32Exception from reading the handle still propagates.
        try { parentProcess = process.GetParentProcess(); }
        catch (ArgumentException) { parentProcess = null; }
        return parentProcess != null;
    }

    public static int GetParentProcessId(int processId) => GetParentProcessId(Process.GetProcessById(processId));

    public static int GetParentProcessId(this Process process)
    {
        // Information class 0 fills this PROCESS_BASIC_INFORMATION; its size is passed so the call
        // knows the buffer length, and the returned length is discarded.
        PROCESS_BASIC_INFORMATION pbi = default;
        var status = NtQueryInformationProcess(process.Handle, 0, ref pbi, pbi.Size, out _);
        // A nonzero status is thrown with the status value as the exception's error code.
        if (status != 0) { throw new Win32Exception(status); }
        return ((IntPtr)pbi.InheritedFromUniqueProcessId).ToInt32();
    }

    /// <summary>
    /// Yields null both for a null process and for one still running, so a caller cannot tell these
    /// cases apart.
    /// </summary>
    public static int? GetExitCode(this Process process) => process?.HasExited == true ? process.ExitCode : default(int?);

    public static int WaitForExit(this Process process, params WaitHandle[] waitHandles) => WaitForExit(process, -1, waitHandles);
    public static int WaitForExit(this Process process, int milliSecondsTimeout, params WaitHandle[] waitHandles)
    {
        // ownsHandle is false, so disposing this wrapper and the event below leaves Process.Handle
        // open for the Process object.
        using var processHandle = new SafeWaitHandle(process.Handle, false);
        if (processHandle.IsClosed || processHandle.IsInvalid)
        {
            // An unusable handle is reported as index 0, the same result as a process that has
            // exited.
            return 0;
        }

        // Slot 0 is reserved for the process, so the result is 0 for exit and i+1 for
        // waitHandles[i]. For example, WaitForExit(1000, h) returns 1 if h is signalled first and
        // WaitHandle.WaitTimeout if nothing is signalled within a second.
        var fullWaitHandles = new WaitHandle[waitHandles.Length + 1];

        using var handle = new ManualResetEvent(false) { SafeWaitHandle = processHandle };
        fullWaitHandles[0] = handle;
        Array.Copy(waitHandles, 0, fullWaitHandles, 1, waitHandles.Length);
        return WaitHandle.WaitAny(fullWaitHandles, milliSecondsTimeout);
    }

    public static bool WaitForExit(this Process process, CancellationToken cancellationToken)
    {
        // With an infinite timeout, this returns true once the process exits and false once the
        // token is cancelled.
        return process.WaitForExit(cancellationToken.WaitHandle) == 0;
    }

    public static Task<bool> StartAsChild(string fileName, IntPtr parentWindowHandle, out Process process, int timeout = 15000)
    {
        // The out process is assigned before starting, so the caller gets it even when the
        // returned task reports false.
        process = new Process { StartInfo = new ProcessStartInfo(fileName) };
        return process.StartAsChild(parentWindowHandle, timeout);
    }

    public static Task<bool> StartAsChild(this Process process, IntPtr parentWindowHandle, int timeout = 15000)
    {
        if (!process.Start())
        {
            return Task.FromResult(false);
        }

        return process.GrabChild(parentWindowHandle, timeout);
    }

    public static Task<bool> GrabChild(this Process process, IntPtr parentWindowHandle, int timeout = 15000)
    {
        return Task.Run(() =>
        {
            // Polls every 100 ms until a main window appears, the process exits or the timeout is
            // used up. The default 15000 allows about 150 polls, and Refresh is needed because
            // MainWindowHandle is otherwise cached.
            while (!process.HasExited && process.MainWindowHandle == IntPtr.Zero && timeout > 0)
            {
                Thread.Sleep(100);
                process.Refresh();
                timeout -= 100;
            }

            // True only if the process is still alive, time remains and SetParent returns a
            // nonzero previous parent. A window found in the same poll that brings the timeout to
            // 0 still yields false.
            return !process.HasExited && timeout > 0 && SetParent(process.MainWindowHandle, parentWindowHandle) != IntPtr.Zero;
        });
    }

    public static bool Is64BitProcess(this Process process)
    {
        if (!Environment.Is64BitOperatingSystem)
        {
            return false;
        }

        // On a 64-bit OS, a process that is not under WOW64 is 64-bit; a failed IsWow64Process
        // call also yields false.
        return IsWow64Process(process.Handle, out var wow64Process) && !wow64Process;
    }

    public static string GetFileName(this Process process) => GetFileName(process.Id);

    public static string GetFileName(int processId)
    {
        // Buffer size in characters. On success the call overwrites it with the length written,
        // and on a 122 error the loop doubles it and retries. For example, a 300-character path
        // fails at 256 and succeeds at 512.
        uint capacity = 256;
        StringBuilder builder = new StringBuilder();
        var processHandle = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, (uint)processId);
        if (processHandle == IntPtr.Zero)
        {
            return null;
        }

        bool success;

        do
        {
            builder.EnsureCapacity((int)capacity);
            success = QueryFullProcessImageName(processHandle, 0, builder, ref capacity);

            capacity <<= 1;
        }
        while (!success && Marshal.GetLastWin32Error() == 122);

        // Runs on both the success and failure paths, so the handle opened above is released
        // before any return past this point.
        CloseHandle(processHandle);

        if (!success)
        {
            return null;
        }

        return builder.ToString();
    }

    public static bool IsAnObvolinAssembly(this Process process)
    {
        // Any failure, including a null path from GetFileName when the process cannot be opened,
        // makes the result false.
        try
        {
            var fileName = process.GetFileName();
            var name = Path.GetFileName(fileName);
            return FileVersionInfo.GetVersionInfo(fileName).IsAnObvolinAssembly(fileName);
        }
        catch
        {
            return false;
        }
    }

    public static string GetStackTrace(this Thread thread)
    {
        // The current thread cannot suspend itself, so its trace is taken directly.
        if (thread.ManagedThreadId == Thread.CurrentThread.ManagedThreadId)
        {
            return new StackTrace(true)?.ToString();
        }

        var ready = new ManualResetEventSlim();

        // Watchdog thread: it signals ready, waits 200 ms, and resumes the target if the target is
        // still suspended and ready is still set. This keeps the target from staying suspended if
        // capturing the trace stalls.
        var resumeThread = new Thread(new ThreadStart(() =>
        {
            try
            {
                ready.Set();
                Thread.Sleep(200);
                if (ready.IsSet && thread.ThreadState == System.Threading.ThreadState.Suspended)
                {
                    thread.Resume();
                }
            }
            catch { }
        }));
        resumeThread.Start();

        // Suspending only after the watchdog has started guarantees that the watchdog is running
        // before the target is frozen.
        ready.Wait();
        thread.Suspend();
        try
        {
            return new StackTrace(thread, true)?.ToString();
        }
        finally
        {
            thread.Resume();
            // Resetting after Resume makes a watchdog that wakes later skip its own Resume call.
            ready.Reset();
        }
    }

    public static string GetStackTrace(this Process process, Thread thread, bool snapshot = true, int maxStackDepth = 25)
        => process.GetStackTrace(thread.ManagedThreadId, snapshot, maxStackDepth);

    public static string GetStackTrace(this Process process, int managedThreadId, bool snapshot = true, int maxStackDepth = 25)
    {
        // Disposing the DataTarget at the end of the block detaches from the process, so frames
        // are read only inside it. Returns null when no managed thread has the given ID.
        using (process.AttachAndGetRuntime(out ClrRuntime runtime, snapshot))
        {
            foreach (var thread in runtime.Threads)
            {
                if (thread.ManagedThreadId == managedThreadId)
                {
                    return string.Join(Environment.NewLine, thread.GetStackTrace(maxStackDepth));
                }
            }

            return null;
        }
    }

    public static IEnumerable<(int managedThreadId, string stackTrace)> GetStackTraces(this Process process, bool snapshot = true, int maxStackDepth = 25)
    {
        // As an iterator, this attaches only when enumeration starts and keeps the DataTarget
        // alive until enumeration finishes or the enumerator is disposed.
        using (process.AttachAndGetRuntime(out ClrRuntime runtime, snapshot))
        {
            foreach (var thread in runtime.Threads)
            {
                yield return (managedThreadId: thread.ManagedThreadId,
                    stackTrace: string.Join(Environment.NewLine, thread.GetStackTrace(maxStackDepth)));
            }
        }
    }

    private static DataTarget AttachAndGetRuntime(this Process process, out ClrRuntime runtime, bool snapshot = true)
    {
        // A snapshot attaches to a clone of the process, so the live process keeps running;
        // otherwise a passive attach with a 2000 ms timeout is used. The caller owns the returned
        // DataTarget and must dispose it.
        DataTarget dataTarget = snapshot
            ? DataTarget.CreateSnapshotAndAttach(process.Id)
            : DataTarget.AttachToProcess(process.Id, 2000, AttachFlag.Passive);
        // Only the first CLR loaded in the target is inspected.
        ClrInfo version = dataTarget.ClrVersions[0];
        runtime = version.CreateRuntime();
        return dataTarget;
    }

    private static IEnumerable<string> GetStackTrace(this ClrThread thread, int maxStackDepth = 25)
    {
        foreach (var item in thread.EnumerateStackTrace().Take(maxStackDepth))
        {
            // Frames without a resolvable method are listed as "<unknown>", and at most
            // maxStackDepth frames are returned.
            yield return item?.Method?.GetFullSignature() ?? "<unknown>";
        }
    }

    public static void DumpMemory(this Process process, string dumpFile = null, bool? fullDump = null)
    {
        if (!process.TryDumpMemory(dumpFile, fullDump))
        {
            // The exception is built from the last Win32 error left by the failed dump attempt.
            throw new Win32Exception();
        }
    }

    public static bool TryDumpMemory(this Process process, string dumpFile = null, bool? fullDump = null)
    {
        MiniDump flags = MiniDump.WithDataSegs
            | MiniDump.WithUnloadedModules
            | MiniDump.WithProcessThreadData;

        // The registry is read only for a value the caller left out; an explicit fullDump of false
        // skips the DumpType lookup.
        if (string.IsNullOrEmpty(dumpFile) || fullDump == null)
        {
            string appName = Path.GetFileName(process.GetFileName());
            if (string.IsNullOrEmpty(dumpFile))
            {
                // The folder comes from the per-executable LocalDumps key, then the global key,
                // then LocalApplicationData\CrashDumps. For example, app.exe with ID 1234 is
                // written as app.exe.1234.dmp.
                dumpFile = Path.Combine(
                    RegistryExtensions.GetValue<string>(RegistryHive.LocalMachine, Path.Combine(@"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps", appName), "DumpFolder", RegistryView.Registry64) ??
                    RegistryExtensions.GetValue<string>(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps", "DumpFolder", RegistryView.Registry64) ??
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CrashDumps"),
                    $"{appName}.{process.Id}.dmp");
            }

            if (fullDump == null)
            {
                // A missing DumpType counts as 1, which, like any value other than 0 or 2, keeps
                // the base flags.
                int dumpType =
                    RegistryExtensions.GetValue<int?>(RegistryHive.LocalMachine, Path.Combine(@"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps", appName), "DumpType", RegistryView.Registry64) ??
                    RegistryExtensions.GetValue<int?>(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps", "DumpType", RegistryView.Registry64) ??
                    1;
                switch (dumpType)
                {
                    case 0:
                        // Type 0 replaces the base flags with CustomDumpFlags, again per
                        // executable before global, and keeps the base flags if neither key holds
                        // a value.
                        flags =
                            RegistryExtensions.GetEnumValue<MiniDump>(RegistryHive.LocalMachine, Path.Combine(@"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps", appName), "CustomDumpFlags", RegistryView.Registry64) ??
                            RegistryExtensions.GetEnumValue<MiniDump>(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps", "CustomDumpFlags", RegistryView.Registry64) ?? flags;
                        break;

                    case 2:
                        fullDump = true;
                        break;
                }
            }
        }

        if (fullDump == true)
        {
            // A full dump keeps the chosen flags and adds full memory, handle data and memory
            // info, skipping memory that cannot be read.
            flags |= MiniDump.WithFullMemory
                | MiniDump.WithHandleData
                | MiniDump.WithFullMemoryInfo
                | MiniDump.IgnoreInaccessibleMemory;
        }

        // FileMode.Create overwrites an existing dump with the same name.
        using (var fileHandle = FileExtensions.CreateFile(FileMode.Create, dumpFile, FileAccess.ReadWrite, FileShare.ReadWrite, 0))
        {
            if (fileHandle == null || fileHandle.IsInvalid)
            {
                return false;
            }

            return MiniDumpWriteDump(
                process.Handle,
                (uint)process.Id,
                fileHandle, flags,
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }
    }

    /// <summary>
    /// Access right requested by OpenProcess in GetFileName.
    /// </summary>
    private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x00001000;

    [DllImport("user32.dll", SetLastError = true)] private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
    [DllImport("ntdll.dll")] private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);
    [DllImport("kernel32.dll", SetLastError = true)]private static extern IntPtr OpenProcess([In] uint dwDesiredAccess, [In] bool bInheritHandle, [In] uint dwProcessId);
    [DllImport("kernel32.dll", SetLastError = true)] private static extern bool IsWow64Process([In] IntPtr hProcess, out bool Wow64Process);
    [DllImport("kernel32.dll")]private static extern bool CloseHandle([In] IntPtr handle);
    [DllImport("kernel32.dll", SetLastError = true)] private static extern bool QueryFullProcessImageName([In] IntPtr hProcess, [In] uint dwFlags, [Out] StringBuilder lpExeName, [In, Out] ref uint lpdwSize);
    [DllImport("dbghelp.dll", SetLastError = true)] 
    private static extern bool MiniDumpWriteDump([In] IntPtr hProcess, [In] uint ProcessId, [In] SafeFileHandle hFile, [In] MiniDump DumpType, [In, Optional] IntPtr ExceptionParam, [In, Optional] IntPtr UserStreamParam, [In, Optional] IntPtr CallbackParam);
    /// <summary>
    /// The six pointer-sized fields must stay in this order so that NtQueryInformationProcess fills
    /// InheritedFromUniqueProcessId correctly.
    /// </summary>
    private struct PROCESS_BASIC_INFORMATION
    {
        public IntPtr ExitStatus;
        public IntPtr PebBaseAddress;
        public IntPtr AffinityMask;
        public IntPtr BasePriority;
        public IntPtr UniqueProcessId;
        public IntPtr InheritedFromUniqueProcessId;

        /// <summary>
        /// Computed from the marshalled layout, so it follows the pointer size of the running
        /// process.
        /// </summary>
        public int Size => Marshal.SizeOf(typeof(PROCESS_BASIC_INFORMATION));
    }

    [Flags]
    private enum MiniDump : uint
    {
        Normal = 0x00000000,
        WithDataSegs = 0x00000001,
        WithFullMemory = 0x00000002,
        WithHandleData = 0x00000004,
        FilterMemory = 0x00000008,
        ScanMemory = 0x00000010,
        WithUnloadedModules = 0x00000020,
        WithIndirectlyReferencedMemory = 0x00000040,
        FilterModulePaths = 0x00000080,
        WithProcessThreadData = 0x00000100,
        WithPrivateReadWriteMemory = 0x00000200,
        WithoutOptionalData = 0x00000400,
        WithFullMemoryInfo = 0x00000800,
        WithThreadInfo = 0x00001000,
        WithCodeSegs = 0x00002000,
        WithoutAuxiliaryState = 0x00004000,
        WithFullAuxiliaryState = 0x00008000,
        WithPrivateWriteCopyMemory = 0x00010000,
        IgnoreInaccessibleMemory = 0x00020000,
        WithTokenInformation = 0x00040000,
        WithModuleHeaders = 0x00080000,
        FilterTriage = 0x00100000,
        WithAvxXStateContext = 0x00200000,
        WithIptTrace = 0x00400000,
        ScanInaccessiblePartialPages = 0x00800000,
    }
}
