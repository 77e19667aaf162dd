using System;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
    public class TimelineFaderHandleRenderer : FaderHandleRenderer<TimelineHandle, TimelineStateInfo>
    {
        public TimelineFaderHandleRenderer(FaderHandleGroupView groupView, AcwHandleLocation location, TimelineHandle handle, HardwareOutputConnection outputRenderer)
            : base(groupView, location, handle, outputRenderer)
        {
        }

        /// <summary>
        /// Playback mode shows the timeline's fader level unchanged, as HandleLevelQuery does. Any
        /// other mode falls back to the base renderer.
        /// </summary>
        protected override float? CalculateFaderLevel(HandleFaderMode mode)
        {
            switch (mode)
            {
                case HandleFaderMode.Level:
                    return Info.FaderLevel;
                default:
                    return base.CalculateFaderLevel(mode);
            }
        }
    }
}
