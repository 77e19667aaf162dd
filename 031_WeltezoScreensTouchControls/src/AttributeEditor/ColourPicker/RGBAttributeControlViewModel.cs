/*
 * Binds a colour picker to three separate red, green and blue fixture controls. ApplyColour pushes
 * a picked HSI colour out to those controls, and also as CMY to three controls addressed by fixed
 * ids. An Updated event from any of the three reads their scaled values back and publishes them as
 * HSI through SetHsi. The rgb field holds the latest colour in either direction and is what
 * ToString reports. Each control property manages its own Updated subscription, and disposal nulls
 * all three to release them.
 */
namespace Weltezo.Screens.Touch.Controls.AttributeEditor.ColourPicker
{
    using System;
    using System.Collections.Generic;
    using General.WpfControlLibrary;
    using System.Windows.Media;
    using Titan.Controllers.Info;

    public class RGBAttributeControlViewModel : ColourControlViewModel
    {
        #region Fields (4) 

        private FixtureControlStateInfo blueControl;
        private FixtureControlStateInfo greenControl;
        /// <summary>
        /// Latest colour: replaced by ApplyColour and overwritten field by field when the controls
        /// report an update.
        /// </summary>
        private RGB rgb = new RGB();
        private FixtureControlStateInfo redControl;

        #endregion Fields 

        #region Properties (7) 

        public override void ApplyColour(HSI hsi)
        {
            // Keeps the converted colour so ToString reports what was last applied.
            this.rgb = hsi.ToRGB();
            // Each channel is written as a float to its control by control id and programmer-level
            // function id.
            ControlSetter.SetControlValueById(this.RedControl.ControlInfo.Id, this.RedControl.ControlInfo.ProgrammerLevel.FunctionId, (float)this.rgb.Red);
            ControlSetter.SetControlValueById(this.GreenControl.ControlInfo.Id, this.GreenControl.ControlInfo.ProgrammerLevel.FunctionId, (float)this.rgb.Green);
            ControlSetter.SetControlValueById(this.BlueControl.ControlInfo.Id, this.BlueControl.ControlInfo.ProgrammerLevel.FunctionId, (float)this.rgb.Blue);

            // Dont let the non displayable values get left out of the calc
            CMY cmy = hsi.ToCMY();

            // These three writes use fixed control and function ids rather than the red, green and
            // blue properties.
            ControlSetter.SetControlValueById(64,1,(float)cmy.Cyan);
            ControlSetter.SetControlValueById(96,1,(float)cmy.Yellow);
            ControlSetter.SetControlValueById(80,1,(float)cmy.Magenta);
        }

        public override IEnumerable<FixtureControlStateInfo> ColourControls
        {
            get
            {
                // Builds a new list on every call, in red, green, blue order; an entry is null if
                // its property is unset.
                return new List<FixtureControlStateInfo>{this.RedControl, this.GreenControl, this.BlueControl};
            }
        }

	    protected override Color GetControlLegendColour(FixtureControlStateInfo control)
		{
			// Matches the control against the three properties in turn; a control that is none of
			// them gets a transparent legend.
			if (control == this.RedControl)
			{
				return System.Windows.Media.Colors.Red;
			}

			if (control == this.GreenControl)
			{
				return System.Windows.Media.Colors.Green;
			}

			if (control == this.BlueControl)
			{
				return System.Windows.Media.Colors.Blue;
			}

		    return Colors.Transparent;
		}

        /// <summary>
        /// Gets or sets the red control.
        /// </summary>
        /// <value>The red control.</value>
        public FixtureControlStateInfo RedControl
        {
            get
            {
                return this.redControl;
            }
            set
            {
                // The subscription moves only when the value changes: the old control is unhooked
                // and the new one hooked, so assigning the same control again does not subscribe
                // it twice. Null empties the slot.
                if (this.redControl != value)
                {
                    if (this.redControl != null)
                    {
                        this.redControl.Updated -= this.RgbColourControlsUpdated;
                    }

                    this.redControl = value;

                    if (this.redControl != null)
                    {
                        this.redControl.Updated += this.RgbColourControlsUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the green control.
        /// </summary>
        /// <value>The green control.</value>
        public FixtureControlStateInfo GreenControl
        {
            get
            {
                return this.greenControl;
            }
            set
            {
                // Same subscription handover as RedControl.
                if (this.greenControl != value)
                {
                    if (this.greenControl != null)
                    {
                        this.greenControl.Updated -= this.RgbColourControlsUpdated;
                    }

                    this.greenControl = value;

                    if (this.greenControl != null)
                    {
                        this.greenControl.Updated += this.RgbColourControlsUpdated;       
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the blue control.
        /// </summary>
        /// <value>The blue control.</value>
        public FixtureControlStateInfo BlueControl
        {
            get
            {
                return this.blueControl;
            }
            set
            {
                // Same subscription handover as RedControl.
                if (this.blueControl != value)
                {
                    if (this.blueControl != null)
                    {
                        this.blueControl.Updated -= this.RgbColourControlsUpdated;
                    }

                    this.blueControl = value;

                    if (this.blueControl != null)
                    {
                        this.blueControl.Updated += this.RgbColourControlsUpdated;
                    }
                }
            }
        }

        #endregion Properties 

        #region Methods (5) 

        // Public Methods (1) 

        public override string ToString()
        {
            // Formats each channel to two decimals; for example, a red of 0.5 prints as red=0.50.
            return string.Format("RGB Fixtures are set to red={0:0.00}, green={1:0.00}, blue={2:0.00}", this.rgb.Red, this.rgb.Green, this.rgb.Blue);
        }

        // Private Methods (1) 

        private void RgbColourControlsUpdated(Object sender, EventArgs e)
        {
            // Any of the three controls changing triggers a full read of all three.
            this.SetColourValuesFromControls();
        }

        // Internal Methods (1) 

        /// <summary>
        /// Sets the colour values from controls.
        /// </summary>
		internal void SetColourValuesFromControls()
		{
			// Reads back only when all three controls are set; otherwise the update is ignored.
			if ((this.RedControl != null) && (this.GreenControl != null) && (this.BlueControl != null))
			{
                // Overwrites the stored colour in place with each control's scaled
                // programmer-level value.
                this.rgb.Red = this.RedControl.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;
                this.rgb.Green = this.GreenControl.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;
                this.rgb.Blue = this.BlueControl.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;

                // The current Hsi is passed to ToHSI along with the new RGB, and the result is
                // published through SetHsi.
                this.SetHsi(this.rgb.ToHSI(this.Hsi));
            }
			
		}

        // Protected Methods (1) 

        protected override void OnDispose()
		{
			// Each null assignment runs the property setter, which unhooks that control's Updated
			// handler.
			this.GreenControl = null;
			this.BlueControl = null;
			this.RedControl = null;

			base.OnDispose();
		}

        #endregion Methods 
	}



}
