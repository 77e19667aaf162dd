using Weltezo.Screens.Touch.Controls.AttributeEditor;
using Weltezo.Screens.Touch.Controls.AttributeEditor.Intensity;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.Intensity
{
    /// <summary>
    /// Provides an attribute editor module that encapsulates a standard intensity attribute editor control.
    /// </summary>
    public class IntensityModule : IWpfAttributeModule
    {
        /// <summary>
        /// Only a control with this id can be matched as the dimmer.
        /// </summary>
        private const int DimmerControlId = 16;

        /// <summary>
        /// Gets the unique string id of the module.
        /// </summary>
        public string Id
        {
            get { return "IntensityModule"; }
        }

        /// <summary>
        /// Gets the human friendly name of the module.
        /// </summary>
        public string Name
        {
            get
            {
                return "Intensity Control";
            }
        }

        /// <summary>
        /// Gets the version of the module. This is purely arbitrary as the module structure is yet to be fully implemented.
        /// The value is intended to assist the user with technical support and feedback.
        /// </summary>
        public string Version
        {
            get
            {
                return "1.0";
            }
        }

        /// <summary>
        /// Gets a human friendly description of the module. This is purely arbitrary as the module structure is yet to be fully implemented.
        /// </summary>
        public string Description
        {
            get
            {
                return "Allows control of intensity using a fader.";
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="AttributeControlViewModel"/> for this 
        /// module using the specified editor option.
        /// </summary>
        /// <param name="option">The editor option to use when creating the view model.</param>
        /// <param name="setter">Access to the attribute set for creating derived data.</param>
        /// <returns>A created view model or <c>null</c> if the user control could not be created.</returns>
        public AttributeControlViewModel CreateViewModel(IAttributeEditorOption option, IControlManipulation setter, Menus.ContextExecutor executor)
        {
            // The option must be an IntensityEditorOption. Any other type makes the cast return
            // null, and the initialiser below then throws.
            var fourColourOption = option as IntensityEditorOption;
            // Object initialisers assign in order, and ControlSetter has to come first. The Dimmer
            // setter calls AttachControl, which reads ControlSetter.
            return new IntensityControlViewModel()
            {
                ControlSetter = setter,
                Dimmer = fourColourOption.Dimmer,
                Shutter = fourColourOption.Shutter
            };
        }

        /// <summary>
        /// Tests all the controls provided to determine how to match together and edit according to this module.
        /// Returns a list of option sets if matched and empty list if not matched.
        /// </summary>
        /// <param name="controls">The controls to match.</param>
        /// <returns>A list of editor options or an empty list if not matched.</returns>
        public List<AttributeEditorOptionGroup> MatchControls(ICollection<FixtureControlStateInfo> controls, IEnumerable<FixtureControlStateInfo> ghostControls)
        {
            // A control matches only if it has exactly one function and that function has a range.
            // A dimmer control with more than one function is not matched.
            Func<FixtureControlStateInfo, bool> hasSingleRange =
                item => item.Functions.Count == 1 && item.Functions.Values.First().HasRange;

            // If several controls match, the first one is used.
            var dimmer = controls.FirstOrDefault(item => item.ControlId == DimmerControlId && hasSingleRange(item));
            // This is never assigned here, so options from this module always carry a null
            // shutter.
            FixtureControlStateInfo shutter = null;
            var groups = new List<AttributeEditorOptionGroup>();

            if (dimmer != null)
            {
                // The module produces at most one group, and the dimmer is listed as the control
                // it covers.
                groups.Add(new AttributeEditorOptionGroup
                {
                    Weight = 2.0f,
                    AttributeBank = AttributeBankNames.Intensity,
                    Options =
                    {
                         new IntensityEditorOption()
                        {
                            Dimmer = dimmer,
                            Shutter = shutter,
                            ModuleId = this.Id,
                            OptionId = "Intensity",
                            Wide = false,
                            Maximised = false,
                            Label = "Intensity"
                        }
                    },
                    CoveredControls =
                    {
                        dimmer
                    }
                });
            }

            // The list is empty when no dimmer matched.
            return groups;
        }


        /// <summary>
        /// Changes the maximized state of the specified view model.
        /// </summary>
        /// <param name="option">The editor option to maximize or minimize.</param>
        /// <param name="maximize"><c>true</c> to maximize; otherwise, <c>false</c>.</param>
        public void SetMaximized(IAttributeEditorOption option, bool maximize)
        {
        }
    }
}
