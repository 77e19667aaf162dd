/*
 * Shows a fixture handle on a hardware fader: in level mode the fader shows the fixture's preset
 * level, and other modes go to the base fader renderer's calculation.
 */
using System;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan.Handles;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
    public class FixtureFaderHandleRenderer : FaderHandleRenderer<FixtureHandle, FixtureStateInfo>
    {
        public FixtureFaderHandleRenderer(FaderHandleGroupView groupView, AcwHandleLocation location, FixtureHandle handle, HardwareOutputConnection outputRenderer)
            : base(groupView, location, handle, outputRenderer)
        {
        }

        protected override float? CalculateFaderLevel(HandleFaderMode mode)
        {
            switch (mode)
            {
                case HandleFaderMode.Level:
                    // This is the same value HandleLevelQuery returns for a fixture handle in
                    // level mode.
                    return Info.FixtureInfo.PresetLevel;
                default:
                    return base.CalculateFaderLevel(mode);
            }
        }
    }
}
