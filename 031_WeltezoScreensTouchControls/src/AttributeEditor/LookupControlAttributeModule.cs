/*
 * Recognises a pair of controls with ids 907 and 908 and offers them as one wide lookup editor
 * option. MatchControls emits a group that covers both controls. CreateViewModel later turns that
 * option into a view model bound to both fixture attributes through the supplied setter and
 * executor. Requests to maximise are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Weltezo.General.IconLibrary;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Menus;
using Weltezo.Screens.Touch.Controls.AttributeEditor.LookupControl;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    /// <summary>
    /// Carries the two matched controls so that CreateViewModel can resolve them into fixture
    /// attributes.
    /// </summary>
    public class LookupControlEditorOption : AttributeEditorOption
    {
        private FixtureControlStateInfo parentControl;
        private FixtureControlStateInfo childControl;

        public FixtureControlStateInfo ParentControl
        {
            get { return parentControl; }
            set { parentControl = value; }
        }

        public FixtureControlStateInfo ChildControl
        {
            get { return childControl; }
            set { childControl = value; }
        }
    }

    public class LookupControlAttributeModule : IWpfAttributeModule
    {
        public string Id { get { return "LookupControl"; } }

        public string Name { get { return "Lookup Control"; } }

        public string Version { get { return "1.0"; } }

        public string Description { get { return "Provides a graphical interface for using two controls as a lookup"; } }

        public List<AttributeEditorOptionGroup> MatchControls(ICollection<FixtureControlStateInfo> controls, IEnumerable<FixtureControlStateInfo> ghostControls)
        {
            List<AttributeEditorOptionGroup> currentOptionGroups = new List<AttributeEditorOptionGroup>();

            foreach (var control in controls)
            {
                // Each control with id 907 pairs with the first control that has id 908. If there
                // is none, nothing is offered. Two 907 controls would both pair with the same 908
                // and produce overlapping groups, and the classifier keeps only one of them.
                if (control.ControlId == 907)
                {
                    FixtureControlStateInfo childControl = controls.FirstOrDefault((c) => c.ControlId == 908);
                    if (childControl != null)
                    {
                        // Weight 2 lets this group claim both controls ahead of any lower-weight
                        // group that covers either of them.
                        AttributeEditorOptionGroup currentOptionGroup = new AttributeEditorOptionGroup() { Weight = 2, AttributeBank = AttributeBankNames.Special };
                        // The label holds two lines separated by a newline.
                        currentOptionGroup.Options.Add(new LookupControlEditorOption() { ModuleId = this.Id, Label = "Media\nSelection", Wide = true, ParentControl = control, ChildControl = childControl });
                        currentOptionGroup.CoveredControls.Add(control);
                        currentOptionGroup.CoveredControls.Add(childControl);
                        currentOptionGroups.Add(currentOptionGroup);
                    }
                }
            }

            return currentOptionGroups;
        }

        /// <summary>
        /// Returns null when the option is not a LookupControlEditorOption or its parent control
        /// isn't id 907.
        /// </summary>
        public AttributeControlViewModel CreateViewModel(IAttributeEditorOption module, IControlManipulation setter, ContextExecutor executor)
        {
            if (module is LookupControlEditorOption)
            {
                LookupControlEditorOption option = (LookupControlEditorOption)module;

                LookupControlViewModel viewModel = null;

                if (option.ParentControl.ControlId == 907)
                {
                    viewModel = new LookupControlViewModel<LookupControlFunctionViewModel, LibraryFileFunctionViewModel>()
                    {
                        ControlSetter = setter,
                        ParentAttribute = setter.GetFixtureAttribute(option.ParentControl),
                        ChildAttribute = setter.GetFixtureAttribute(option.ChildControl),
                        ContextExecutor = executor
                    };
                    // Runs after the initialiser has set both attributes, so the names and
                    // function lists are filled from them.
                    viewModel.RefreshDisplayProperties();
                }

                return viewModel;
            }

            return null;
        }

        /// <summary>
        /// Left empty: maximising has no effect on lookup options.
        /// </summary>
        public void SetMaximized(IAttributeEditorOption option, bool maximize)
        {
        }
    }
}
