/*
 * Shows one unfolded playback step. The legend is the playback name above its cue name, and the
 * user number reads "Step: " followed by the cue number.
 */
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

using System.Windows.Forms;

namespace Weltezo.Screens.Gdi.Hud
{
  public class UnfoldPlaybackHandleRenderer : MemoryHandleRenderer
  {
    /// <summary>
    /// A proportion of 1 gives the longer "Step: n" text the whole width instead of the base's
    /// share.
    /// </summary>
    protected override float UserNumberWidthProportion
    {
      get
      {
        return 1;
      }
    }


    public UnfoldPlaybackHandleRenderer(Handle handle, Control parentControl)
      : base(handle, parentControl)
    {
    }


    protected UnfoldedPlaybackStepHandle Handle
    {
      get
      {
        return BoundHandle as UnfoldedPlaybackStepHandle;
      }
    }

    public override void UpdateStateInfo()
    {
      var unfoldedPlaybackInfo = Handle.Info;
      if (unfoldedPlaybackInfo != null && unfoldedPlaybackInfo.UnfoldInfoPair.Playback != null)
      {
        Legend = unfoldedPlaybackInfo.UnfoldInfoPair.Playback.Name + "\n" +
          unfoldedPlaybackInfo.UnfoldInfoPair.Playback.CueName;
        UserNumber = "Step: " + unfoldedPlaybackInfo.UnfoldInfoPair.Playback.CueNumber;
      }
      else
      {
        // Only the legend is cleared here; UserNumber keeps its last value.
        Legend = "";
      }

      Enabled = BoundHandle.Enabled;
    }
  }
}
