/*
 * Base for playback tiles. On each update it sets the legend to the bound playback's name, or to
 * the handle description when the name is empty, and copies the live level when there is one. It
 * refreshes the enabled flag on every update.
 */
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

using System.Windows.Forms;

namespace Weltezo.Screens.Gdi.Hud
{

  public abstract class PlaybackHandleRenderer : HandleRenderer
  {
    protected PlaybackHandle Handle
    {
      get
      {
        // Uses as, so a bound handle of another type yields null here.
        return BoundHandle as PlaybackHandle;
      }
    }

	  private bool linkedCopy = false;

		public bool LinkedCopy
		{
			get
			{
				return linkedCopy;
			}
			set
			{
				linkedCopy = value;
			}
		}

    public PlaybackHandleRenderer(Handle handle, Control parentControl)
      : base(handle, parentControl)
    {
    }

    public override void UpdateStateInfo()
    {
      var playbackInfo = Handle.Info;
      if (playbackInfo != null && playbackInfo.PlaybackInfo != null)
      {
        if (playbackInfo.PlaybackInfo.Name != "")
        {
          Legend = playbackInfo.PlaybackInfo.Name;
        }
        else
        {
          Legend = BoundHandle.Description;
        }

        // Without live info the level keeps its previous value.
        if (playbackInfo.LivePlaybackInfo != null)
        {
          Level = playbackInfo.LivePlaybackInfo.Level;
        }
      }
      else
      {
        // Missing info clears the legend but leaves the level untouched.
        Legend = "";
      }

      Enabled = BoundHandle.Enabled;
    }

  }
}
