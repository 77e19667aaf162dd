/*
 * Wraps a handle group page as a header that always forces a break in a wrapping group list.
 * FillLocation builds the location text from the handle's group.
 */
using Weltezo.Screens.Touch.ViewModels;
using System;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Screens.Touch.Controls;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Touch.ViewModels
{
    internal class HandleGroupPageHeaderViewModel: HandleViewModel, IWrappingGroupHeader
    {
        public bool IsBreak => true;
        public override void FillLocation()
        {
            // Without a controller, Location is left unchanged.
            if(Controller == null)
            {
                return;
            }
            if(Handle == null)
            {
                Location = "-";
                return;
            }

            if(UnassignedHandleGroup.IsAnyUnassignedGroup(Handle.Group))
            {
                // Only the group named exactly "Unassigned" is formatted from its group id; other
                // unassigned groups use GroupName.
                if(Handle.Group == "Unassigned")
                {
                    Location = UppserCasePattern.Replace(Handle.Group, " $1").Trim();
                }
                else
                {
                    Location = UppserCasePattern.Replace(Handle.GroupName, " $1").Trim();
                }
            }
            else
            {
                // Puts a space before each UppserCasePattern match, then trims the ends.
                var groupName = UppserCasePattern.Replace(Handle.GroupName, " $1").Trim();
                // The page name comes from the interlaced parent group and uses the legend if one
                // is set, otherwise the label.
                var pageName = Controller.GetInterlacedGroupParent(Handle.Group).GetPageName(Handle, HandleGroup.PageNameFormat.LegendIfSetLabelOtherwise);
                Location = $"{groupName}: Page {pageName}";
            }
            
        }
    }
}
