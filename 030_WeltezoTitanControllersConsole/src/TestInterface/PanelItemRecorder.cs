using Weltezo.Acw.Panel;
using Weltezo.Menus;
using Weltezo.Menus.Macros;

namespace Weltezo.Titan.Controllers.Console.TestInterface
{
    /// <summary>
    /// Records the panel input the menu system takes, item selections and the user's property
    /// changes, as a macro recorder does, and tells the client the script of each step.
    /// </summary>
    public class PanelItemRecorder
    {
        private readonly MacroRecorder recorder;

        public PanelItemRecorder(MenuManager menus, UserMacroController userMacros, IActionScriptClientNotify client)
        {
            recorder = new MacroRecorder(menus);
            recorder.MessageCallback += (sender, step) => client.OnActionRecorded(new ActionScriptInformation { Id = step.Script });
        }

        public void StartCapture()
        {
            recorder.Start("RemoteCapture", "Remote input capture", string.Empty, true);
        }

        public void StopCapture()
        {
            recorder.Stop();
        }
    }
}
