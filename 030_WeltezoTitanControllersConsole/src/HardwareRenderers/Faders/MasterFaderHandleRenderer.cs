/*
 * Shows a master handle on a hardware fader. In level mode it shows the master's fader level,
 * flipped when the handle is set to inverted, and other modes go to the base renderer.
 */
using System;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
    public class MasterFaderHandleRenderer : FaderHandleRenderer<MasterHandle, MastersStateInfo>
    {
        public MasterFaderHandleRenderer(FaderHandleGroupView groupView, AcwHandleLocation location, MasterHandle handle, HardwareOutputConnection outputRenderer)
            : base(groupView, location, handle, outputRenderer)
        {
        }

        protected override float? CalculateFaderLevel(HandleFaderMode mode)
        {
            switch (mode)
            {
                case HandleFaderMode.Level:
                    // Inversion mirrors the 0 to 1 range: a fader level of 0.25 is shown as 0.75.
                    return BoundHandleT.MasterLevelInverted ? 1f - Info.FaderLevel : Info.FaderLevel;
                default:
                    return base.CalculateFaderLevel(mode);
            }
        }
    }
}
