/*
 * Installs a Win32 message hook on a window's HwndSource. If the window has no handle yet,
 * installation waits until SourceInitialized.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;

namespace Weltezo.General.WpfControlLibrary;

public static class WindowExtensions
{
    public static IntPtr GetHandle(this Window window)
    {
        return new WindowInteropHelper(window).Handle;
    }

    public static IntPtr AddHook(this Window window, HwndSourceHook hookMethod, bool useSourceInitialized = true)
    {
        IntPtr handle = window.GetHandle();
        if (handle != IntPtr.Zero)
        {
            HwndSource? src = HwndSource.FromHwnd(handle);
            src?.AddHook(hookMethod);
        }
        else if (useSourceInitialized)
        {
            // The handler variable is declared first so the lambda can unsubscribe itself. The
            // retry passes false so it never defers again, and the method returns IntPtr.Zero on
            // this path.
            EventHandler onSourceInitialized = null;
            onSourceInitialized = (sender, e) =>
            {
                window.AddHook(hookMethod, false);
                window.SourceInitialized -= onSourceInitialized;
            };
            window.SourceInitialized += onSourceInitialized;
        }

        return handle;
    }
}
