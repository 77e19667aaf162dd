/*
 * Base view model that binds fixture controls to the parts of a blade or keystone editor, keyed by
 * the part type ElementT. SetControls drops the old bindings and maps each control to a part
 * through MapControl. AttachControl stores each control, seeds the part's range from the selected
 * function and subscribes to its Updated event. Values move in both directions: UpdateValues
 * copies controller values into each part's RangeValue, and OnRangeValueChanged sends user changes
 * back through ControlSetter. The updating flag keeps these two paths from echoing each other. The
 * Reset and Straighten buttons and the attributes assigned to the wheels are released on dispose.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
    public abstract class BladeAndKeystoneBaseViewModel<ElementT> : AttributeControlViewModel
        where ElementT : struct
    {
        /// <summary>
        /// A single handler instance is used for every Updated subscription and unsubscription.
        /// </summary>
        protected EventHandler controlUpdatedHandler;

        /// <summary>
        /// Holds at most one control per part, because adding a second control for the same part
        /// throws.
        /// </summary>
        protected Dictionary<ElementT, FixtureControlStateInfo> boundControls = new Dictionary<ElementT, FixtureControlStateInfo>();
        private SliderViewModel xSlider = new SliderViewModel();        
        private SliderViewModel ySlider = new SliderViewModel();

        private const string ValuePropertyName = "Value";
        private bool bladeMode;
        private System.Collections.ObjectModel.ObservableCollection<ButtonViewModel> buttons = new System.Collections.ObjectModel.ObservableCollection<ButtonViewModel>();
        private LocateButtonViewModel locateButton = new LocateButtonViewModel() { Label = "Reset" };
        private StraightenButtonViewModel<ElementT> straightenButton = new StraightenButtonViewModel<ElementT>() { Label = "Straighten" };
        /// <summary>
        /// Filled by AssignWheelsFromParts, selected on ControlSetter, and deselected and disposed
        /// by ClearAssignedAttribtues.
        /// </summary>
        protected List<IFixtureAttribute> AssignedWheelAttributes = new List<IFixtureAttribute>();
        /// <summary>
        /// True while values are written from controls into range values, so OnRangeValueChanged
        /// does not send them back to the controller.
        /// </summary>
        protected bool updating;

        /// <summary>
        /// Buttons holds Reset first and Straighten second, and the Straighten button gets this
        /// view model as its Parent.
        /// </summary>
        public BladeAndKeystoneBaseViewModel()
        {
            controlUpdatedHandler = new EventHandler(control_Updated);
            this.Buttons.Add(LocateButton);
            StraightenButton.Parent = this;
            this.Buttons.Add(StraightenButton);
        }

        public override IControlManipulation ControlSetter
        {
            get
            {
                return base.ControlSetter;
            }
            set
            {
                // The setter is passed on to the Reset button and both sliders only when it is
                // assigned.
                base.ControlSetter = value;
                this.LocateButton.ControlSetter = this.ControlSetter;
                this.XSlider.ControlSetter = this.ControlSetter;
                this.YSlider.ControlSetter = this.ControlSetter;
            }
        }

        public void SetControls(IEnumerable<FixtureControlStateInfo> controls)
        {
            // Unsubscribes the previously bound controls, so their Updated events no longer
            // refresh this view model.
            ClearBoundControls();

            foreach (var control in controls)
            {
                var kernel = (FixtureControlId)control.ControlInfo.Id;
                var elementType = MapControl(kernel);
                AttachControl(elementType, control);

            }

            // The Reset button gets the ids of all the controls passed in.
            this.LocateButton.ControlIds = controls.Select(p => p.ControlInfo.Id);
            // Loads the current controller values into the range values of the newly bound parts.
            UpdateValues();
        }

        protected abstract ElementT MapControl(FixtureControlId controlId);

        protected virtual void AttachControl(ElementT controlPart, FixtureControlStateInfo control)
        {
            try
            {
                // Guards the StartValue and EndValue writes below, so they do not reach
                // OnRangeValueChanged as user edits.
                this.updating = true;
                // Dictionary.Add throws ArgumentException for a part that is already bound. That
                // exception is rethrown as ObvolinExpertPanelException.
                this.boundControls.Add(controlPart, control);

                var rangeValue = this.GetRangeValue(controlPart);

                if (rangeValue != null)
                {
                    using (var attribute = this.ControlSetter.GetFixtureAttribute(control))
                    {
                        rangeValue.StartValue = ((RangeAttributeFunction)attribute.SelectedFunction).MinValue;
                        rangeValue.EndValue = ((RangeAttributeFunction)attribute.SelectedFunction).MaxValue;
                    }
                }
            }
            catch (ArgumentException ex)
            {
                throw new ObvolinExpertPanelException("Attempt to attach a control that is already bound", ex);
            }
            finally
            {
                this.updating = false;
            }

            // Subscribes only when the binding succeeded, and also when the part has no
            // RangeValue.
            control.Updated += controlUpdatedHandler;
        }

        protected virtual void DetachControl(ElementT controlPart)
        {
            // The dictionary indexer throws KeyNotFoundException when the part is not bound.
            this.boundControls[controlPart].Updated -= controlUpdatedHandler;
            this.boundControls.Remove(controlPart);
        }

        private void control_Updated(object sender, EventArgs e)
        {
            // Controller updates are ignored while UserDrag is set, so they do not overwrite the
            // value being dragged.
            if (!UserDrag)
            {
                UpdateValues();
            }
        }

        /// <summary>
        /// Copies each bound control's ProgrammerLevel ScaledValue into its part's RangeValue and
        /// skips parts whose RangeValue is null. The finally block resets updating even when an
        /// exception is thrown.
        /// </summary>
        protected void UpdateValues()
        {
            try
            {
                this.updating = true;
                foreach (var boundControl in this.boundControls)
                {
                    var rangeValue = this.GetRangeValue(boundControl.Key);

                    if (rangeValue != null)
                    {
                        rangeValue.ScaledValue = boundControl.Value.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;
                    }
                }
            }
            finally
            {
                this.updating = false;
            }
        }

        /// <summary>
        /// Order of release: the base class, the sliders, the control bindings, the buttons, and
        /// finally the wheel attributes.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            this.XSlider.Dispose();
            this.YSlider.Dispose();
            ClearBoundControls();

            foreach (var button in this.Buttons)
            {
                button.Dispose();
            }
            this.Buttons.Clear();

            this.ClearAssignedAttribtues();
        }

        private void ClearBoundControls()
        {
            // The keys are copied first because DetachControl removes entries, which would
            // invalidate a live enumerator over the dictionary.
            foreach (var part in new List<ElementT>(this.boundControls.Keys))
            {
                this.DetachControl(part);
            }

            this.boundControls.Clear();
        }

        /// <summary>
        /// May return null for a part that has no range value, and every caller skips such parts.
        /// </summary>
        protected abstract RangeValue GetRangeValue(ElementT part);

        protected virtual void OnRangeValueChanged(PropertyChangedEventArgs e, ElementT part, RangeValue value)
        {
            // Only changes to the Value property are sent, and only when they do not come from
            // UpdateValues or AttachControl. The scaled value is narrowed to float and written
            // with the control's programmer-level function id.
            if (!this.updating && e.PropertyName == ValuePropertyName)
            {
                var controlInfo = this.boundControls[part];

                this.ControlSetter.SetControlValueById(controlInfo.ControlInfo.Id, controlInfo.ControlInfo.ProgrammerLevel.FunctionId, (float)value.ScaledValue);
            }
        }

        public bool BladeMode
        {
            get
            {
                return this.bladeMode;
            }
            set
            {
                if (this.bladeMode != value)
                {
                    this.bladeMode = value;
                    this.OnPropertyChanged("BladeMode");
                }
            }
        }

        public SliderViewModel XSlider
        {
            get { return this.xSlider; }
            set
            {
                if (this.xSlider != value)
                {
                    this.xSlider = value;
                    OnPropertyChanged("XSlider");
                }
            }
        }

        public SliderViewModel YSlider
        {
            get { return this.ySlider; }
            set
            {
                if (this.ySlider != value)
                {
                    this.ySlider = value;
                    OnPropertyChanged("YSlider");
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ButtonViewModel> Buttons 
        { 
            get
            {
                return this.buttons;
            }
            set
            {
                if(this.buttons != value)
                {
                    this.buttons = value;
                    OnPropertyChanged("Buttons");
                }
            }
        }
        protected LocateButtonViewModel LocateButton 
        {
            get
            {
                return this.locateButton;
            }
            set
            {
                if (this.locateButton != value)
                {
                    this.locateButton = value;                    
                }
            }
        }
        protected StraightenButtonViewModel<ElementT> StraightenButton 
        {
            get
            {
                return this.straightenButton;
            }
            set
            {
                if (this.straightenButton != value)
                {
                    this.straightenButton = value;
                }
            }
        }

        public abstract void Straighten();

        /// <summary>
        /// Releases the previous selection, then collects one attribute per bound part and skips
        /// unbound parts. For example, if parts A and B are passed and only A is bound, a single
        /// attribute is selected.
        /// </summary>
        protected void AssignWheelsFromParts(params ElementT[] parts)
        {
            ClearAssignedAttribtues();

            foreach (var part in parts)
            {
                FixtureControlStateInfo control = null;
                if (this.boundControls.TryGetValue(part, out control))
                {
                    AssignedWheelAttributes.Add(this.ControlSetter.GetFixtureAttribute(control));
                }
            }

            this.ControlSetter.SelectControls(this.AssignedWheelAttributes);
        }

        private void ClearAssignedAttribtues()
        {
            // The attributes are deselected before they are disposed. An empty list is passed
            // through unchanged.
            this.ControlSetter.DeSelectControls(this.AssignedWheelAttributes);
            foreach (var attribute in this.AssignedWheelAttributes)
            {
                attribute.Dispose();
            }

            this.AssignedWheelAttributes.Clear();
        }
    }
}
