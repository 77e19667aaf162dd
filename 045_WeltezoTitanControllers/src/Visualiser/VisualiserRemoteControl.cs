/*
 * Remote-controls another application's window through custom window messages. The constructor
 * registers each message name, and the process that owns the window has to register the same names
 * to receive them. Queries use SendMessageTimeout with abort-if-hung and a one-second limit, and
 * fall back to a default when the call fails. Most commands are posted and return at once, while
 * Import and Export wait up to ten seconds for the window to handle them. Enum values travel as
 * plain integers in wParam, so their order must match what the receiver expects.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
namespace Weltezo.Titan.Controllers.Visualiser
{

  public class VisualiserRemoteControl
  {

    /// <summary>
    /// Standard Win32 values: WM_CLOSE asks a window to close, and SMTO_ABORTIFHUNG makes the send
    /// return early if the target is not responding.
    /// </summary>
    const uint WM_CLOSE = 0x10;
    const uint SMTO_ABORTIFHUNG = 0x2;

    public enum VisualiserModes
    {
      Run,
      Design
    }

    public enum VisualiserViews
    {
      Plan,
      Side,
      Front,
      User1,
      User2,
      User3,
      User4,
      User5,
      User6
    }

    private readonly IntPtr windowHandle;
    private readonly uint getMode;
    private readonly uint setMode;
    private readonly uint getView;
    private readonly uint setView;
    private readonly uint fileNew;
    private readonly uint fileOpen;
    private readonly uint fileSaveAs;
    private readonly uint import;
    private readonly uint export;
    private readonly uint editUndo;
    private readonly uint editRedo;
    private readonly uint deleteFixture;
    private readonly uint newTheatre;
    private readonly uint isRenderingEnabled;
    private readonly uint enableRendering;
    private readonly uint selectFixture;

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern uint SendMessageTimeout(IntPtr hWnd, uint Msg, uint wParam, uint lParam,
       uint flags, uint timeout, out UIntPtr result);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern bool PostMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam);

    [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern uint RegisterWindowMessage(string lpString);

    public VisualiserRemoteControl(IntPtr windowHandle)
    {
      Debug.Assert(windowHandle != IntPtr.Zero);
      // The last-error checks before and after the registrations run only in debug builds. They
      // flag a registration that set a Win32 error.
      Debug.Assert(Marshal.GetLastWin32Error() == 0);
      this.windowHandle = windowHandle;
      // RegisterWindowMessage gives the same id for the same string in every process, which is how
      // both sides agree on these messages.
      getMode = RegisterWindowMessage("Weltezo.Visualiser.GetMode");
      setMode = RegisterWindowMessage("Weltezo.Visualiser.SetMode");
      getView = RegisterWindowMessage("Weltezo.Visualiser.GetView");
      setView = RegisterWindowMessage("Weltezo.Visualiser.SetView");
      fileNew = RegisterWindowMessage("Weltezo.Visualiser.FileNew");
      fileOpen = RegisterWindowMessage("Weltezo.Visualiser.FileOpen");
      fileSaveAs = RegisterWindowMessage("Weltezo.Visualiser.FileSaveAs");
      import = RegisterWindowMessage("Weltezo.Visualiser.Import");
      export = RegisterWindowMessage("Weltezo.Visualiser.Export");
      editUndo = RegisterWindowMessage("Weltezo.Visualiser.EditUndo");
      editRedo = RegisterWindowMessage("Weltezo.Visualiser.EditRedo");
      deleteFixture = RegisterWindowMessage("Weltezo.Visualiser.DeleteFixture");
      newTheatre = RegisterWindowMessage("Weltezo.Visualiser.NewTheatre");
      isRenderingEnabled = RegisterWindowMessage("Weltezo.Visualiser.IsRenderingEnabled");
      enableRendering = RegisterWindowMessage("Weltezo.Visualiser.EnableRendering");
      selectFixture = RegisterWindowMessage("Weltezo.Visualiser.SelectFixture");
      Debug.Assert(Marshal.GetLastWin32Error() == 0);
    }

    public VisualiserModes Mode
    {
      get    
      { 
        UIntPtr result;
        // The out result carries the mode; on timeout or failure the getter reads as Run.
        return SendMessageTimeout(windowHandle, getMode, 0, 0, SMTO_ABORTIFHUNG, 1000, out result) != 0 ? (VisualiserModes)result.ToUInt32() : VisualiserModes.Run; 
      }
      // Posted without waiting, so reading Mode right after setting it may still return the old
      // value. Run is 0 and Design is 1.
      set    { PostMessage(windowHandle, setMode, (uint)value, 0); }
    }

    public VisualiserViews TheatreView
    {
      get
      {
        UIntPtr result;
        // A timeout or failure reads as Plan. The reply maps by enum position, with Plan as 0
        // through User6 as 8.
        return SendMessageTimeout(windowHandle, getView, 0, 0, SMTO_ABORTIFHUNG, 1000, out result) != 0 ? (VisualiserViews)result.ToUInt32() : VisualiserViews.Plan;
      }
      set { PostMessage(windowHandle, setView, (uint)value, 0); }

    }

    public void FileNew()
    {
      PostMessage(windowHandle, fileNew, 0, 0);
    }

    public void FileOpen()
    {
      PostMessage(windowHandle, fileOpen, 0, 0);
    }

    public void FileSaveAs()
    {
      PostMessage(windowHandle, fileSaveAs, 0, 0);
    }

    public void Import()
    {
      UIntPtr result;
      // Blocks the caller until the window has handled the message or ten seconds pass. The
      // outcome is not returned.
      SendMessageTimeout(windowHandle, import, 0, 0, SMTO_ABORTIFHUNG, 10000, out result);
    }

    public void Export()
    {
      UIntPtr result;
      SendMessageTimeout(windowHandle, export, 0, 0, SMTO_ABORTIFHUNG, 10000, out result);
    }

    public void EditUndo()
    {
      PostMessage(windowHandle, editUndo, 0, 0);
    }

    public void EditRedo()
    {
      PostMessage(windowHandle, editRedo, 0, 0);
    }

    public void DeleteFixture(int id)
    {
      // The id goes in lParam. A negative id is cast to uint, so -1 becomes 0xFFFFFFFF.
      PostMessage(windowHandle, deleteFixture, 0, (uint)id);
    }

    public void NewTheatre()
    {
      PostMessage(windowHandle, newTheatre, 0, 0);
    }

    public void Close()
    {
      // Sends the standard close request, so the window handles it as if the user had closed it.
      PostMessage(windowHandle, WM_CLOSE, 0, 0);
    }

    public bool RenderingEnabled
    {
      get    
      { 
        UIntPtr result;
        // True only if the send succeeds and the reply is non-zero. A hung or absent window reads
        // as disabled.
        return SendMessageTimeout(windowHandle, isRenderingEnabled, 0, 0, SMTO_ABORTIFHUNG, 1000, out result) != 0 && result.ToUInt32() != 0; 
      }
      // Sends 1 to enable and 0 to disable in wParam, without waiting for a reply.
      set { PostMessage(windowHandle, enableRendering, (uint)(value ? 1 : 0), 0); }
    }

  }
}
