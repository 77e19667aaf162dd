/*
 * Drives the intensity editor for one fixture: assigning Dimmer wires the Level slider to that
 * control, and Shutter is tracked alongside it so Locate and Align can act on both. The
 * IntensityControl buttons call Full, Off, Increment and Locate, and each does nothing until a
 * ControlSetter is present. Full and Off write through the setter directly, whereas Increment only
 * moves the slider and leaves sending the change to the slider itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.Intensity
{
    /// <summary>
    /// Provides and attribute editor view model specifically for dimmer fixture attributes.
    /// </summary>
    public class IntensityControlViewModel : AttributeControlViewModel
    {
        /// <summary>
        /// Replaced only through the Dimmer property so that the Level slider is re-attached.
        /// </summary>
        private FixtureControlStateInfo dimmer;
        private FixtureControlStateInfo shutter;

        /// <summary>
        /// Created once per instance; AttachControl reconfigures this same slider rather than
        /// replacing it.
        /// </summary>
        private SliderViewModel level = new SliderViewModel();

        public IntensityControlViewModel()
            : base()
        {
        }

        protected override void OnDispose()
        {
            // Going through the setters unhooks the shutter's Updated handler; a null Dimmer
            // leaves the slider as it is.
            Dimmer = null;
            Shutter = null;
            base.OnDispose();
        }

        /// <summary>
        /// Gets or sets the control state of the attribute the editor is intended for.
        /// </summary>
        public FixtureControlStateInfo Dimmer
        {
            get { return dimmer; }
            set
            {
                // Assigning the same instance again is ignored, so the slider is not reconfigured.
                if (dimmer != value)
                {
                    dimmer = value;
                    AttachControl(Level, dimmer);
                }
            }
        }

        /// <summary>
        /// Gets or sets the control state of the shutter fixture attribute the editor is intended for.
        /// </summary>
        public FixtureControlStateInfo Shutter
        {
            get
            {
                return shutter;
            }
            set
            {
                if (shutter != value)
                {
                    // Unhook the old shutter before replacing it so its updates no longer reach
                    // this instance.
                    if (shutter != null)
                    {
                        shutter.Updated -= shutter_Updated;
                    }

                    shutter = value;
                    
                    if (shutter != null)
                    {
                        shutter.Updated += shutter_Updated;
                    }
                }
            }
        }

        private void shutter_Updated(object sender, System.EventArgs e)
        {
        }

        private void AttachControl(SliderViewModel slider, FixtureControlStateInfo control)
        {
            if (control != null)
            {
                // Only a non-null control configures the slider: it gets the control id and the
                // shared setter, is made visible, and the editor takes the control's name.
                slider.ControlId = control.ControlInfo.Id;
                slider.ControlSetter = ControlSetter;
                slider.Visible = true;

                var attr = ControlSetter.GetFixtureAttribute(control);
                // Uses the attribute's first function, or null when the attribute lists none.
                slider.Function = attr.Functions.FirstOrDefault();
                Name = control.ControlInfo.Name;
            }

        }

        public SliderViewModel Level
        {
            get
            {
                return level;
            }
            set
            {
                if (level != value)
                {
                    level = value;
                    OnPropertyChanged("Level");
                }
            }
        }

        /// <summary>
        /// Static, so every IntensityControlViewModel shares one template.
        /// </summary>
        static DataTemplate template;
        protected override System.Type UserControlType { get { return typeof(IntensityControl); } }
        protected override DependencyProperty UserControlBindingProperty { get { return IntensityControl.IntensityViewModelProperty; } }
        protected override DataTemplate Template
        {
            get { return template; }
            set { template = value; }
        }

        /// <summary>
        /// Attempts to set the control value to full (1.0f).
        /// </summary>
        public void Full()
        {
            if (ControlSetter != null)
            {
                // Sends 1.0 against the function id held in the dimmer's programmer level.
                ControlSetter.SetControlValueById(Dimmer.ControlId,  Dimmer.ControlInfo.ProgrammerLevel.FunctionId, 1.0f);
            }
        }

        /// <summary>
        /// Attempts to alter the intensity by increments of the specified amount.
        /// </summary>
        /// <param name="delta">The size of the increment to alter the value by, a small value is recommended.</param>
        public void Increment(float delta)
        {
            if (ControlSetter != null)
            {
                // Moves the slider rather than calling the setter; e.g. delta 0.05 on a scaled
                // value of 0.40 gives 0.45, which the slider, holding the same setter, is left to
                // apply.
                Level.ScaledValue.ScaledValue += delta;
            }
        }

        /// <summary>
        /// Attempst to set the intensity to zero.
        /// </summary>
        public void Off()
        {
            if (ControlSetter != null)
            {
                ControlSetter.SetControlValueById(Dimmer.ControlId, Dimmer.ControlInfo.ProgrammerLevel.FunctionId, 0.0f);
            }
        }

        public void Locate()
        {
            if (ControlSetter != null)
            {
                // The dimmer id comes first, then the shutter id when a shutter is set, so the
                // list holds one or two ids.
                List<int> list = new List<int>();
                list.Add(Dimmer.ControlId);

                if (Shutter != null)
                {
                    list.Add(Shutter.ControlId);
                }

                ControlSetter.LocateControls(list);
            }
        }

        public void Align()
        {
            if (ControlSetter != null)
            {
                // Same id list as Locate, handed to AlignControls instead.
                List<int> list = new List<int>();
                list.Add(Dimmer.ControlId);

                if (Shutter != null)
                {
                    list.Add(Shutter.ControlId);
                }

                ControlSetter.AlignControls(list);
            }
        }
    }
}
