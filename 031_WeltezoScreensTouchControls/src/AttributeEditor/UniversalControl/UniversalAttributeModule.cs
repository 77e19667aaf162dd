/*
 * Attribute editor module that offers a generic control for every fixture control it is given.
 * MatchControls wraps each control in its own option group with one narrow option. CreateViewModel
 * and SetMaximized accept only options that this module created. MaximisedControls keeps the
 * maximised state by control id, so it is reapplied the next time options are matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.UniversalControl
{
    public class UniversalAttributeEditorOption : AttributeEditorOption
    {
        public FixtureControlStateInfo ControlInfo { get; set; }
    }

    public class UniversalAttributeModule : IWpfAttributeModule
    {
        public UniversalAttributeModule()
        {
            MaximisedControls = new Wintellect.PowerCollections.Set<int>();
        }

        #region IAttributeModule Members


        public string Id { get { return "UniversalModule"; } }

        public string Name { get { return "Universal Attribute Control"; } }

        public string Version { get { return "1.0"; } }

        public string Description { get { return "The universal attribute module provides a generic control for any fixture attribute"; } }

        /// <summary>
        /// Gives one group per control, each with weight 1, covering only that control and placed
        /// in the bank derived from the control's wheel index.
        /// </summary>
        public List<AttributeEditorOptionGroup> MatchControls(ICollection<FixtureControlStateInfo> controls, IEnumerable<FixtureControlStateInfo> ghostControls)
        {
            var grouping = new List<AttributeEditorOptionGroup>();

            foreach (FixtureControlStateInfo control in controls)
            {
                UniversalAttributeEditorOption item = new UniversalAttributeEditorOption();
                item.ControlInfo = control;
                item.ModuleId = Id;
                item.Wide = false;
                item.Maximised = MaximisedControls.Contains(control.ControlInfo.Id);
                item.Label = control.ControlInfo.Name;

                AttributeEditorOptionGroup attributeEditorOptionGroup = new AttributeEditorOptionGroup();
                attributeEditorOptionGroup.Options.Add(item);
                attributeEditorOptionGroup.Weight = 1f;
                attributeEditorOptionGroup.CoveredControls.Add(control);
                attributeEditorOptionGroup.AttributeBank = AttributeGroup.WheelIndexToGroup(control.ControlInfo.Wheel);
                grouping.Add(attributeEditorOptionGroup);
            }

            return grouping;
        }

        #endregion IAttributeModule Members

        /// <summary>
        /// ControlSetter is assigned before ControlInfo because the ControlInfo setter uses it to
        /// resolve the attribute.
        /// </summary>
        public AttributeControlViewModel CreateViewModel(IAttributeEditorOption editorOption, IControlManipulation setter, Menus.ContextExecutor executor)
        {
            var o = ValidateOption(editorOption);
            return new UniversalAttributeControlViewModel { ControlSetter = setter, ControlInfo = o.ControlInfo };
        }

        /// <summary>
        /// Throws ArgumentException when the option is null, of another type, or carries a
        /// different module id.
        /// </summary>
        private UniversalAttributeEditorOption ValidateOption(IAttributeEditorOption editorOption)
        {
            UniversalAttributeEditorOption option = editorOption as UniversalAttributeEditorOption;
            if (!(editorOption is UniversalAttributeEditorOption))
            {
                throw new ArgumentException("Can't process option for null option or option of unexpected type");
            }
            if (option.ModuleId != Id)
            {
                throw new ArgumentException("Can't process option for a different module " + Id + " " + editorOption.ModuleId);
            }

            return option;
        }

        public Wintellect.PowerCollections.Set<int> MaximisedControls { get; set; }

        /// <summary>
        /// A control is kept maximised only if it has more than one function. Example:
        /// maximize=true on a control with one function removes its id, so the option ends up with
        /// Maximised false.
        /// </summary>
        public void SetMaximized(IAttributeEditorOption option, bool maximize)
        {
            UniversalAttributeEditorOption o = ValidateOption(option);

            if (maximize && o.ControlInfo.Functions.Count > 1)
                MaximisedControls.Add(o.ControlInfo.ControlInfo.Id);
            else
                MaximisedControls.Remove(o.ControlInfo.ControlInfo.Id);

            o.Maximised = MaximisedControls.Contains(o.ControlInfo.ControlInfo.Id);
        }
    }
}
