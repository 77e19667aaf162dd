/*
 * Shows a user macro tile with the macro's user number and its legend, or "Macro" when that legend
 * is null or empty.
 */
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

using System.Windows.Forms;

namespace Weltezo.Screens.Gdi.Hud
{
  public class UserMacroHandleRenderer : HandleRenderer
  {
    protected MacroHandle MacroHandle
    {
      get
      {
        return (MacroHandle)BoundHandle;
      }
    }

    public UserMacroHandleRenderer(Titan.Controllers.Handles.Handle handle, System.Windows.Forms.Control parentControl)
      :base(handle, parentControl)
    {
      normalBackgroundColor = GetColorFromConfig("UserMacroBackgroundColour", 50, 50, 50);
    }

    public override void UpdateStateInfo()
    {
      MacroStateInfo macroStateInfo = MacroHandle.Info;
      // With no state info, the previous legend and user number stay; only Enabled is updated.
      if (macroStateInfo != null)
      {
        if (string.IsNullOrEmpty(macroStateInfo.EntityInfo.Legend))
        {
          Legend = "Macro";
        }
        else
        {
          Legend = macroStateInfo.EntityInfo.Legend;
        }

        UserNumber = macroStateInfo.EntityInfo.UserNumber.ToString();
      }

      Enabled = BoundHandle.Enabled;
    }

  }
}
