/*
 * Sorts a fixture's keystone and blade controls into up to four editor option groups, then builds
 * the view model for any option it produced. MatchControls files each control by its
 * FixtureControlId into one of six dictionaries or three single slots. It creates a group only
 * where a complete set of ids is present. Every option carries this module's Id and one of the
 * four option id constants. CreateViewModel switches on that same option id to choose a quad or
 * edge-rotate view model and to decide whether it runs in blade mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
    class BladeAndKeystoneModule : IWpfAttributeModule
    {

        /// <summary>
        /// These four ids link the options made in MatchControls to the cases in CreateViewModel;
        /// an option id outside them makes CreateViewModel throw.
        /// </summary>
        const string OptionIdKeystoneCorner = "KeystoneCorner";
        const string OptionIdKeystoneEdge = "KeystoneEdge";
        const string OptionIdBladeCorner = "BladeCorner";
        const string OptionIdBladeEdge = "BladeEdge";
        /// <summary>
        /// Stamped onto every option as its ModuleId in MatchControls.
        /// </summary>
        public string Id
        {
            get
            {
                return "KeystoneModule";
            }
        }

        public string Name
        {
            get
            {
                return "Keystone and Blade Control";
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
                return "The keystone/blade module provides a quad editor for fixtures with related controls";
            }
        }

        /// <summary>
        /// Returns zero to four groups, in the order keystone corners, keystone edges, blade
        /// corners, blade edges. Each dictionary is keyed by control id, so a duplicate id in
        /// controls keeps only the last control seen. Each count threshold below is met only when
        /// every id of its set is present.
        /// </summary>
        public List<AttributeEditorOptionGroup> MatchControls(ICollection<FixtureControlStateInfo> controls, IEnumerable<FixtureControlStateInfo> ghostControls)
        {
            Dictionary<FixtureControlId, FixtureControlStateInfo> keyStoneCorners = new Dictionary<FixtureControlId, FixtureControlStateInfo>();
            Dictionary<FixtureControlId, FixtureControlStateInfo> bladeCorners = new Dictionary<FixtureControlId, FixtureControlStateInfo>();
            Dictionary<FixtureControlId, FixtureControlStateInfo> keyStoneEdges = new Dictionary<FixtureControlId, FixtureControlStateInfo>();
            Dictionary<FixtureControlId, FixtureControlStateInfo> keyStoneEdgeRotates = new Dictionary<FixtureControlId, FixtureControlStateInfo>();
            Dictionary<FixtureControlId, FixtureControlStateInfo> bladeEdges = new Dictionary<FixtureControlId, FixtureControlStateInfo>();
            Dictionary<FixtureControlId, FixtureControlStateInfo> bladeEdgeRotates = new Dictionary<FixtureControlId, FixtureControlStateInfo>();

            FixtureControlStateInfo keyStoneZoom = null;
            FixtureControlStateInfo keyStoneHorizontal = null;


            FixtureControlStateInfo bladeHorizontal = null;


            // Ids matched by no case are ignored, since the switch has no default.
            foreach (FixtureControlStateInfo control in controls)
            {
                switch ((FixtureControlId)control.ControlInfo.Id)
                {
                    // Corner and plain edge keystone ids share keyStoneCorners, so at most these
                    // eight keys can enter it.
                    case FixtureControlId.KeystoneTopLeft:
                    case FixtureControlId.KeystoneTopRight:
                    case FixtureControlId.KeystoneBottomLeft:
                    case FixtureControlId.KeystoneBottomRight:

                    case FixtureControlId.KeystoneEdgeTop:
                    case FixtureControlId.KeystoneEdgeBottom:
                    case FixtureControlId.KeystoneEdgeLeft:
                    case FixtureControlId.KeystoneEdgeRight:

                        keyStoneCorners[(FixtureControlId)control.ControlInfo.Id] = control;

                        break;

                    // The four keystone edge-rotate ids go into keyStoneEdges, which later
                    // supplies the edge option and its label.
                    case FixtureControlId.KeystoneEdgeTopRotate:
                    case FixtureControlId.KeystoneEdgeBottomRotate:
                    case FixtureControlId.KeystoneEdgeLeftRotate:
                    case FixtureControlId.KeystoneEdgeRightRotate:
                        keyStoneEdges[(FixtureControlId)control.ControlInfo.Id] = control;

                        break;

                    // Keystone corner-rotate ids are added only to the keystone edge option, and
                    // only when all four are present.
                    case FixtureControlId.KeystoneRotateTopLeft:
                    case FixtureControlId.KeystoneRotateTopRight:
                    case FixtureControlId.KeystoneRotateBottomLeft:
                    case FixtureControlId.KeystoneRotateBottomRight:

                        keyStoneEdgeRotates[(FixtureControlId)control.ControlInfo.Id] = control;
                        break;

                    // Blade corners and plain blade edges share bladeCorners, the same layout the
                    // keystone ids use.
                    case FixtureControlId.BladeTopLeft:
                    case FixtureControlId.BladeTopRight:
                    case FixtureControlId.BladeBottomLeft:
                    case FixtureControlId.BladeBottomRight:

                    case FixtureControlId.BladeEdgeBottom:
                    case FixtureControlId.BladeEdgeLeft:
                    case FixtureControlId.BladeEdgeRight:
                    case FixtureControlId.BladeEdgeTop:

                        bladeCorners[(FixtureControlId)control.ControlInfo.Id] = control;
                        break;

                    // Tilt and pan ids fill bladeEdgeRotates, the optional extras for the blade
                    // edge option; all four are needed before any is used.
                    case FixtureControlId.BladeTilt:
                    case FixtureControlId.BladePan:
                    case FixtureControlId.BladeEdgeBottomTilt:
                    case FixtureControlId.BladeEdgeTopTilt:
                       
                        bladeEdgeRotates[(FixtureControlId)control.ControlInfo.Id] = control;
                        break;
                    case FixtureControlId.BladeEdgeBottomRotate:
                    case FixtureControlId.BladeEdgeLeftRotate:
                    case FixtureControlId.BladeEdgeRightRotate:
                    case FixtureControlId.BladeEdgeTopRotate:
                        bladeEdges[(FixtureControlId)control.ControlInfo.Id] = control;
                        break;

                    // Single controls held aside and appended to the keystone or blade options
                    // that get built; if an id appears twice, the last one wins.
                    case FixtureControlId.KeystoneZoom:
                        keyStoneZoom = control;
                        break;
                    case FixtureControlId.KeystoneHorizontal:
                        keyStoneHorizontal = control;
                        break;
                    case FixtureControlId.BladeHorizontal:
                        bladeHorizontal = control;
                        break;

                }
            }

            List<AttributeEditorOptionGroup> result = new List<AttributeEditorOptionGroup>();
            // Eight distinct ids can land here, so this branch runs only when every keystone
            // corner and plain edge is present. With all eight plus zoom and horizontal, the
            // option holds ten controls and the group weight is 10. With only seven of the eight,
            // no keystone corner group is made.
            if (keyStoneCorners.Count >= 8)
            {
                var option = new BladeAndKeystoneEditorOption();

                option.Controls = keyStoneCorners;
                if (keyStoneZoom != null)
                {
                    option.Controls[FixtureControlId.KeystoneZoom] = keyStoneZoom;
                }
                if (keyStoneHorizontal != null)
                {
                    option.Controls[FixtureControlId.KeystoneHorizontal] = keyStoneHorizontal;
                }
                option.ModuleId = this.Id;
                option.OptionId = OptionIdKeystoneCorner;
                option.Wide = true;
                option.Maximised = false;
                option.Label = "Keystone";
                var group = new AttributeEditorOptionGroup();
                group.Options.Add(option);
                // The weight counts every control in the option, extras included, so the same set
                // scores higher when zoom or horizontal controls exist; the other groups follow
                // the same rule.
                group.Weight = option.Controls.Count;
                group.CoveredControls.AddRange(option.Controls.Values);
                group.AttributeBank = AttributeBankNames.Shutter;
                result.Add(group);
                

            }
            // Only four distinct ids can land in keyStoneEdges, so this needs all four edge-rotate
            // controls.
            if (keyStoneEdges.Count >= 4)
            {
                var option = new BladeAndKeystoneEditorOption();

                option.Controls = keyStoneEdges;
                // Rotates are all-or-nothing. With fewer than four corner-rotate controls, none
                // are added and HasRotates is not set here. CreateViewModel passes HasRotates on
                // as HasBladeRotate.
                if (keyStoneEdgeRotates.Count >= 4)
                {
                    foreach(var kvp in keyStoneEdgeRotates)
                    {
                        option.Controls[kvp.Key] = kvp.Value;
                    }
                    option.HasRotates = true;
                }
                if (keyStoneZoom != null)
                {
                    option.Controls[FixtureControlId.KeystoneZoom] = keyStoneZoom;
                }
                if (keyStoneHorizontal != null)
                {
                    option.Controls[FixtureControlId.KeystoneHorizontal] = keyStoneHorizontal;
                }
                option.ModuleId = this.Id;
                option.OptionId = OptionIdKeystoneEdge;
                option.Wide = true;
                option.Maximised = false;
                // The label is the first word of the top edge-rotate control's name, e.g. "Edge
                // Top Rotate" gives "Edge". The key must exist because the count check above needs
                // all four edge-rotate ids.
                option.Label = $"{keyStoneEdges[FixtureControlId.KeystoneEdgeTopRotate].ControlInfo.Name.Split(' ').First()}";
                var group = new AttributeEditorOptionGroup();
                group.Options.Add(option);
                group.Weight = option.Controls.Count;
                group.CoveredControls.AddRange(option.Controls.Values);
                group.AttributeBank = AttributeBankNames.Shutter;
                result.Add(group);
            }
            // All eight blade corner and plain edge ids must be present. Blade options receive
            // only the blade horizontal control as an extra, never the keystone zoom or
            // horizontal.
            if (bladeCorners.Count >= 8)
            {
                var option = new BladeAndKeystoneEditorOption();

                option.Controls = bladeCorners;
                if (bladeHorizontal != null)
                {
                    option.Controls[FixtureControlId.BladeHorizontal] = bladeHorizontal;
                }
                
                option.ModuleId = this.Id;
                option.OptionId = OptionIdBladeCorner;
                option.Wide = true;
                option.Maximised = false;
                // The label is the first word of the bottom-left blade control's name with an s
                // appended, so a first word "Blade" yields "Blades". The key exists because all
                // eight ids passed the count check.
                option.Label = $"{bladeCorners[FixtureControlId.BladeBottomLeft].ControlInfo.Name.Split(' ').First()}s";
                var group = new AttributeEditorOptionGroup();
                group.Options.Add(option);
                group.Weight = option.Controls.Count;
                group.CoveredControls.AddRange(option.Controls.Values);
                group.AttributeBank = AttributeBankNames.Shutter;
                result.Add(group);
            }
            // Needs all four blade edge-rotate ids; the tilt and pan controls join only when all
            // four of those are present as well.
            if (bladeEdges.Count >= 4)
            {
                var option = new BladeAndKeystoneEditorOption();

                option.Controls = bladeEdges;
                if (bladeEdgeRotates.Count >= 4)
                {
                    foreach (var kvp in bladeEdgeRotates)
                    {
                        option.Controls[kvp.Key] = kvp.Value;
                    }
                    option.HasRotates = true;
                }
                
                if (bladeHorizontal != null)
                {
                    option.Controls[FixtureControlId.BladeHorizontal] = bladeHorizontal;
                }
                option.ModuleId = this.Id;
                option.OptionId = OptionIdBladeEdge;
                option.Wide = true;
                option.Maximised = false;
                // Same label rule as the blade corners, taken from the bottom edge-rotate control,
                // which the count check guarantees is present.
                option.Label = $"{bladeEdges[FixtureControlId.BladeEdgeBottomRotate].ControlInfo.Name.Split(' ').First()}s";
                var group = new AttributeEditorOptionGroup();
                group.Options.Add(option);
                group.Weight = option.Controls.Count;
                group.CoveredControls.AddRange(option.Controls.Values);
                group.AttributeBank = AttributeBankNames.Shutter;
                result.Add(group);
            }

            return result;
        }

        /// <summary>
        /// Builds the view model for an option made by MatchControls; the cast throws
        /// InvalidCastException for any other option type. Corner options get a
        /// QuadControlViewModel and edge options an EdgeRotateControlViewModel. BladeMode is true
        /// only for the two blade ids. Each view model gets the setter before its controls.
        /// </summary>
        public AttributeControlViewModel CreateViewModel(IAttributeEditorOption option, IControlManipulation setter, ContextExecutor executor)
        {
            switch (option.OptionId)
            {
                case OptionIdKeystoneCorner:
                    QuadControlViewModel keystoneCornerViewModel = new QuadControlViewModel();
                    keystoneCornerViewModel.ControlSetter = setter;

                    var keystoneOption = (BladeAndKeystoneEditorOption)option;

                    keystoneCornerViewModel.SetControls(keystoneOption.Controls.Values);

                    keystoneCornerViewModel.BladeMode = false;
                    return keystoneCornerViewModel;
                case OptionIdKeystoneEdge:
                    EdgeRotateControlViewModel keystoneEdgeViewModel = new EdgeRotateControlViewModel();
                    keystoneEdgeViewModel.ControlSetter = setter;

                    var keystoneEdgeOption = (BladeAndKeystoneEditorOption)option;

                    keystoneEdgeViewModel.SetControls(keystoneEdgeOption.Controls.Values);
                    keystoneEdgeViewModel.HasBladeRotate = keystoneEdgeOption.HasRotates;
                    keystoneEdgeViewModel.BladeMode = false;
                    return keystoneEdgeViewModel;
                case OptionIdBladeCorner:
                    QuadControlViewModel bladeCornerViewModel = new QuadControlViewModel();
                    bladeCornerViewModel.ControlSetter = setter;

                    var bladeOption = (BladeAndKeystoneEditorOption)option;

                    bladeCornerViewModel.SetControls(bladeOption.Controls.Values);

                    bladeCornerViewModel.BladeMode = true;
                    return bladeCornerViewModel;
                case OptionIdBladeEdge:
                    EdgeRotateControlViewModel bladeEdgeViewModel = new EdgeRotateControlViewModel();
                    bladeEdgeViewModel.ControlSetter = setter;

                    var bladeEdgeOption = (BladeAndKeystoneEditorOption)option;

                    bladeEdgeViewModel.SetControls(bladeEdgeOption.Controls.Values);
                    bladeEdgeViewModel.HasBladeRotate = bladeEdgeOption.HasRotates;
                    bladeEdgeViewModel.BladeMode = true;
                    return bladeEdgeViewModel;
                // Any option id outside the four constants ends here with an exception.
                default:
                    throw new ObvolinExpertPanelException("Unknown option id");
            }


        }


        public void SetMaximized(IAttributeEditorOption option, bool maximize)
        {
        }
    }
}
