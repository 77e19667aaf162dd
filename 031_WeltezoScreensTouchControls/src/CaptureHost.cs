/*
 * Embeds a native capture visualiser window for one camera inside WPF. When WPF builds the host,
 * BuildWindowCore asks the controller to create the visualiser under the WPF parent handle. It
 * then detaches the input queues of the parent's thread and the visualiser window's thread before
 * handing the handle back.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Weltezo.Titan.Controllers.Console.CaptureVisualiser;

namespace Weltezo.Screens.Touch.Controls
{
  public class CaptureHost : HwndHost
  {
    AvailableCameras cameraIndex;

    public CaptureHost(AvailableCameras camera, CaptureVisualiserController captureController)
    {
      CameraIndex = camera;
      Controller = captureController;
    }

    public AvailableCameras CameraIndex
    {
      get { return cameraIndex; }
      set
      {
        cameraIndex = value;
      }
    }

    public CaptureVisualiserController Controller { get; set; }

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern int AttachThreadInput(int thread1, int thread2, bool attach);

    protected override HandleRef BuildWindowCore(HandleRef hwndParent)
    {
      int dummyProcessId;

      // Thread id of the WPF parent window; the process id output is not used.
      int threadIdWPF = GetWindowThreadProcessId(hwndParent.Handle, out dummyProcessId);

      HandleRef windowHandleRef = Controller.HostVisualiser(CameraIndex, hwndParent.Handle);
      int threadIdHost = GetWindowThreadProcessId(windowHandleRef.Handle, out dummyProcessId);
      // AttachThreadInput with false detaches input processing between the two threads, and it is
      // called in both directions.
      AttachThreadInput(threadIdWPF, threadIdHost, false);
      AttachThreadInput(threadIdHost, threadIdWPF, false);
      return windowHandleRef;
    }

    protected override void DestroyWindowCore(HandleRef hwnd)
    {
    }
  }
}
