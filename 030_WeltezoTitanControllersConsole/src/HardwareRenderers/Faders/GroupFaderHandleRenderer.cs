/*
 * Shows a group handle on a hardware fader, turning the group's level into a fader position in
 * level mode and deferring other modes to the base renderer.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
    public class GroupFaderHandleRenderer : FaderHandleRenderer<GroupHandle, GroupStateInfo>
    {
        public GroupFaderHandleRenderer(FaderHandleGroupView groupView, AcwHandleLocation location, GroupHandle handle, HardwareOutputConnection outputRenderer)
            : base(groupView, location, handle, outputRenderer)
        {
        }

        protected override float? CalculateFaderLevel(HandleFaderMode mode)
        {
            switch (mode)
            {
                case HandleFaderMode.Level:
                    // When the group's master is a handle, the level is divided by its scale: a
                    // level of 0.4 with scale 0.5 shows as 0.8. Other master types divide by 1 and
                    // leave the level unchanged.
                    return Info.Level / (Info.GroupInfo.MasterInfo.Type == AcwGroupMasterType.Handle ? Info.GroupInfo.MasterInfo.Scale : 1f);
                default:
                    return base.CalculateFaderLevel(mode);
            }
        }
    }
}
