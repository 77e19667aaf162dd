/*
 * Offers a pan and tilt editor whenever the controls include both a pan and a tilt that each have
 * exactly one ranged function. MatchControls packs the two controls and the grouped ghost controls
 * into a PositionEditorOption inside an option group. CreateViewModel then unpacks that option
 * into a PositionControlViewModel wired to the given control setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.Position
{
    public class PositionModule : IWpfAttributeModule
    {
        public string Id
        {
            get
            {
                return "PositionModule";
            }
        }

        public string Name
        {
            get
            {
                return "Pan and Tilt Control";
            }
        }

        public string Version
        {
            get
            {
                return "1.0";
            }
        }

        public string Description
        {
            get
            {
                return "Allows the control of Pan and Tilt through a visual interface.";
            }
        }

        public List<AttributeEditorOptionGroup> MatchControls(ICollection<FixtureControlStateInfo> controls, IEnumerable<FixtureControlStateInfo> ghostControls)
        {
            // True only for a control with exactly one function that has a range; a control with
            // two ranged functions is not matched.
            Func<FixtureControlStateInfo, bool> hasSingleRange = item => item.Functions.Count == 1 && item.Functions.Values.First().HasRange;

            // Ids 32 and 48 select the pan and tilt controls; when several qualify, the first in
            // the collection is taken.
            var panControl = (from item in controls where item.ControlId == 32 && hasSingleRange(item) select item).FirstOrDefault();
            var tiltControl = (from item in controls where item.ControlId == 48 && hasSingleRange(item) select item).FirstOrDefault();

            var matches = new List<AttributeEditorOptionGroup>();
            // If either control is missing, the empty list is returned, never null.
            if (panControl != null && tiltControl != null)
            {
                var option = new PositionEditorOption
                {
                    Pan = panControl,
                    Tilt = tiltControl,
                    ModuleId = Id,
                    OptionId = "PanTilt",
                    Wide = true,
                    Maximised = false,
                    Label = "Position"
                };
                // A deferred query: ghost controls with either id are grouped by FixtureId each
                // time the view model enumerates it.
                option.GhostPanTilts = from item in ghostControls where item.ControlId == 32 || item.ControlId == 48 group item by item.FixtureId;

                var group = new AttributeEditorOptionGroup 
                { 
                    Weight = 2f,
                    AttributeBank = AttributeBankNames.Position
                };
                group.Options.Add(option);
                // Lists both controls as handled by this group.
                group.CoveredControls.Add(panControl);
                group.CoveredControls.Add(tiltControl);

                matches.Add(group);
            }
            return matches;
        }

        public AttributeControlViewModel CreateViewModel(IAttributeEditorOption option, IControlManipulation setter, ContextExecutor executor)
        {
            var pos = option as PositionEditorOption;
            // Pan, Tilt and GhostPanTilts are assigned before ControlSetter, so the levels they
            // copy into PositionX and PositionY are not sent back out; the option is expected to
            // be a PositionEditorOption as MatchControls builds.
            return new PositionControlViewModel
            {
                Pan = pos.Pan,
                Tilt = pos.Tilt,
                GhostPanTilts = pos.GhostPanTilts,
                ControlSetter = setter,
            };
        }

        public void SetMaximized(IAttributeEditorOption option, bool maximize)
        {
            //Not used
        }
    }
}
