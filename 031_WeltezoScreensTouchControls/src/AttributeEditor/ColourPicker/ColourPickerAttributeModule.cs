/*
 * Matches a fixture's colour controls to one of three colour picker editors: CMY mix, RGB or a
 * general colour model. MatchControls sorts the controls into one option per kind, counts how many
 * each option covers, and returns at most one group, chosen by those counts. CreateViewModel then
 * picks the view model subclass from the option's type, copies the matched controls into it, and
 * gives it the executor and control setter.
 */
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.ColourPicker
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Weltezo.Acw.Titan;
    using Weltezo.Menus;

    using Titan.Controllers;

    public class ColourPickerAttributeModule : IWpfAttributeModule
    {
        public string Id
        {
            get { return "ColourPicker"; }
        }

        public string Name
        {
            get { return "Colour Picker"; }
        }

        public string Version
        {
            get { return "1.0"; }
        }

        public string Description
        {
            get { return "provides a graphical interface for controlling colour\n it uses the HSI model"; }
        }

        /// <summary>
        /// Each group starts with a weight of 3, 2 or 1, but at most one group is returned, and its
        /// weight is raised to 4.
        /// </summary>
        public List<AttributeEditorOptionGroup> MatchControls(ICollection<FixtureControlStateInfo> controls, IEnumerable<FixtureControlStateInfo> ghostControls)
        {
            ColourPickerForCMYEditorOption cmyOption = new ColourPickerForCMYEditorOption();
            ColourPickerForRGBEditorOption rgbOption = new ColourPickerForRGBEditorOption();
            ColourPickerForColourModelEditorOption modelOption = new ColourPickerForColourModelEditorOption();
            var cmyGroup = new AttributeEditorOptionGroup();
            var rgbGroup = new AttributeEditorOptionGroup();
            var modelGroup = new AttributeEditorOptionGroup();

            cmyOption.ModuleId = Id;
            rgbOption.ModuleId = Id;
            modelOption.ModuleId = Id;

            rgbOption.Label = "Colour Mix";
            cmyOption.Label = "Colour Mix";
            modelOption.Label = "Colour Mix";
            cmyOption.Wide = true;
            rgbOption.Wide = true;
            modelOption.Wide = true;
            cmyGroup.Options.Add(cmyOption);
            cmyGroup.Weight = 3;
            cmyGroup.AttributeBank = AttributeBankNames.Colour;
            rgbGroup.Options.Add(rgbOption);
            rgbGroup.Weight = 2;
            rgbGroup.AttributeBank = AttributeBankNames.Colour;
            modelGroup.Options.Add(modelOption);
            modelGroup.Weight = 1;
            modelGroup.AttributeBank = AttributeBankNames.Colour;

            // Controls the general colour model accepts. It includes the RGB and mix CMY ids, so
            // those controls count toward the model as well as toward their own option.
            HashSet<FixtureControlId> colourModelKnownControls = new HashSet<FixtureControlId>
            {
                FixtureControlId.ColourControlCMY_C, FixtureControlId.ColourControlCMY_M, FixtureControlId.ColourControlCMY_Y,
                FixtureControlId.ColourMixCyan, FixtureControlId.ColourMixMagenta, FixtureControlId.ColourMixYellow,
                FixtureControlId.Red, FixtureControlId.Green, FixtureControlId.Blue,
                FixtureControlId.Cyan, FixtureControlId.Magenta, FixtureControlId.Yellow,
                FixtureControlId.ColourControlRGB_R, FixtureControlId.ColourControlRGB_G, FixtureControlId.ColourControlRGB_B,
                FixtureControlId.ColourControlW, FixtureControlId.ColourControlA, FixtureControlId.ColourControlUV
            };
            int colourMixCount = 0;
            int rgbCount = 0;
            int modelCount = 0;
            // Only controls whose first function has a range are considered; each control needs at
            // least one function, because First throws on an empty sequence.
            IEnumerable<FixtureControlStateInfo> possColours = controls.Where(item => item.Functions.Values.First().HasRange);
            //primary colours
            foreach (FixtureControlStateInfo c in possColours)
            {
                // A control can be counted here for the model and again in the switch below.
                if (colourModelKnownControls.Contains((FixtureControlId)c.ControlId))
                {
                    modelOption.Colours.Add(c);
                    modelGroup.CoveredControls.Add(c);
                    modelCount++;
                }
                // A later control with the same id replaces the earlier one on the option, but it
                // is still added to the covered list and counted.
                switch ((FixtureControlId)c.ControlInfo.Id)
                {
                    case FixtureControlId.ColourMixCyan:
                        cmyOption.Cyan = c;
                        cmyGroup.CoveredControls.Add(c);
                        colourMixCount++;
                        break;
                    case FixtureControlId.ColourMixMagenta:
                        cmyOption.Magenta = c;
                        cmyGroup.CoveredControls.Add(c);
                        colourMixCount++;
                        break;
                    case FixtureControlId.ColourMixYellow:
                        cmyOption.Yellow = c;
                        cmyGroup.CoveredControls.Add(c);
                        colourMixCount++;
                        break;
                    case FixtureControlId.Red:
                        rgbOption.Red = c;
                        rgbGroup.CoveredControls.Add(c);
                        rgbCount++;
                        break;
                    case FixtureControlId.Green:
                        rgbOption.Green = c;
                        rgbGroup.CoveredControls.Add(c);
                        rgbCount++;
                        break;
                    case FixtureControlId.Blue:
                        rgbOption.Blue = c;
                        rgbGroup.CoveredControls.Add(c);
                        rgbCount++;
                        break;
                }
            }

            // Ghost controls with known colour ids are grouped per fixture; each group later
            // becomes one FixtureColourAsHSI.
            modelOption.GhostColourControls = ghostControls.Where(
                item => colourModelKnownControls.Contains((FixtureControlId)item.ControlId))
                .GroupBy(item => item.FixtureId);

            List<AttributeEditorOptionGroup> result = new List<AttributeEditorOptionGroup>();
            // if there are more model controls than CMY or RGB prefer the model controls
            if (modelCount > colourMixCount + rgbCount)
            {
                modelGroup.Weight = 4;
                result.Add(modelGroup);
            }
            else
            {
                // CMY needs more than two mix controls and is checked before RGB; if neither
                // reaches three and the model has no majority, the result is empty.
                if (colourMixCount > 2)
                {
                    cmyGroup.Weight = 4;
                    result.Add(cmyGroup);
                }
                else if (rgbCount > 2)
                {
                    rgbGroup.Weight = 4;
                    result.Add(rgbGroup);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when the option is none of the three picker types.
        /// </summary>
        public AttributeControlViewModel CreateViewModel(IAttributeEditorOption module, IControlManipulation setter, ContextExecutor executor)
        {
            ColourControlViewModel model = null;
            if (module is ColourPickerForCMYEditorOption)
            {
                ColourPickerForCMYEditorOption cmyOption = (ColourPickerForCMYEditorOption)module;
                model = new CMYControlViewModel
                {
                    CyanControl = cmyOption.Cyan,
                    MagentaControl = cmyOption.Magenta,
                    YellowControl = cmyOption.Yellow
                };
            }
            else if (module is ColourPickerForRGBEditorOption)
            {
                ColourPickerForRGBEditorOption rgbOption = (ColourPickerForRGBEditorOption)module;
                RGBAttributeControlViewModel rgbViewModel = new RGBAttributeControlViewModel
                {
                    RedControl = rgbOption.Red,
                    GreenControl = rgbOption.Green,
                    BlueControl = rgbOption.Blue
                };

                // set colour value of model from controls
                rgbViewModel.SetColourValuesFromControls();
                model = rgbViewModel;
            }
            else if (module is ColourPickerForColourModelEditorOption)
            {
                ColourPickerForColourModelEditorOption modelOption = (ColourPickerForColourModelEditorOption)module;
                ColourModelControlViewModel modelViewModel = new ColourModelControlViewModel();
                foreach (FixtureControlStateInfo c in modelOption.Colours)
                {
                    modelViewModel.AddColourControl(c);
                }

                // Builds one ghost model per fixture group; assigning them to GhostFixtureModels
                // subscribes to each model's colour changes.
                var ghostModels = new List<FixtureColourAsHSI>();
                foreach (var fixture in modelOption.GhostColourControls)
                {
                    var model2 = new FixtureColourAsHSI(fixture);
                    ghostModels.Add(model2);
                }
                modelViewModel.GhostFixtureModels = ghostModels;

                // set colour value of modelViewModel from controls
                modelViewModel.SetColourValuesFromControls();
                model = modelViewModel;
            }

            // The executor and setter are assigned only after the colour values have been read
            // from the controls above.
            if (model != null)
            {
                model.ContextExecutor = executor;
                model.ControlSetter = setter;
            }
            return model;
        }

        public void SetMaximized(IAttributeEditorOption option, bool maximize)
        {
        }
    }

    /// <summary>
    /// Holds the three mix controls found by MatchControls; any of them stays null if the fixture
    /// has no such control.
    /// </summary>
    public class ColourPickerForCMYEditorOption : AttributeEditorOption
    {
        private FixtureControlStateInfo cyan;
        private FixtureControlStateInfo magenta;
        private FixtureControlStateInfo yellow;

        public FixtureControlStateInfo Cyan
        {
            get { return cyan; }
            set { cyan = value; }
        }

        public FixtureControlStateInfo Magenta
        {
            get { return this.magenta; }
            set { this.magenta = value; }
        }

        public FixtureControlStateInfo Yellow
        {
            get { return this.yellow; }
            set { this.yellow = value; }
        }
    }

    /// <summary>
    /// Holds the red, green and blue controls found by MatchControls; any of them stays null if the
    /// fixture has no such control.
    /// </summary>
    public class ColourPickerForRGBEditorOption : AttributeEditorOption
    {
        private FixtureControlStateInfo red;
        private FixtureControlStateInfo green;
        private FixtureControlStateInfo blue;

        public FixtureControlStateInfo Red
        {
            get { return this.red; }
            set { this.red = value; }
        }

        public FixtureControlStateInfo Green
        {
            get { return this.green; }
            set { this.green = value; }
        }

        public FixtureControlStateInfo Blue
        {
            get { return this.blue; }
            set { this.blue = value; }
        }
    }

    /// <summary>
    /// Colours keeps every matched control in input order; GhostColourControls holds the ghost
    /// controls grouped by fixture id.
    /// </summary>
    public class ColourPickerForColourModelEditorOption : AttributeEditorOption
    {
        private List<FixtureControlStateInfo> colours = new List<FixtureControlStateInfo>();

        public List<FixtureControlStateInfo> Colours
        {
            get { return this.colours; }
        }

        public IEnumerable<IGrouping<int, FixtureControlStateInfo>> GhostColourControls { get; set; }
    }
}
