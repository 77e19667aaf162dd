/*
 * Shows a chase playback handle on a hardware fader. In crossfade mode the fader follows the
 * chase's crossfade value. Every other mode falls back to the playback renderer, which handles
 * level and effect speed and passes the rest further down.
 */
using System;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
    public class ChaseFaderHandleRenderer : PlaybackFaderHandleRenderer<ChaseHandle, ChaseStateInfo>
    {
        public ChaseFaderHandleRenderer(FaderHandleGroupView groupView, AcwHandleLocation location, ChaseHandle handle, HardwareOutputConnection outputRenderer)
            : base(groupView, location, handle, outputRenderer)
        {
        }

        protected override float? CalculateFaderLevel(HandleFaderMode mode)
        {
            switch (mode)
            {
                // Crossfade is the only mode this class handles itself.
                case HandleFaderMode.Crossfade:
                    return Info.ChaseInfo.XFade;
                default:
                    return base.CalculateFaderLevel(mode);
            }
        }
    }
}
