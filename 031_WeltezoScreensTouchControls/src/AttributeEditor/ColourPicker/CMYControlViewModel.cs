/*
 * Keeps a CMY colour in step with three fixture controls for cyan, magenta and yellow, and with
 * the HSI colour held by the base view model. Assigning a control property moves the InfoUpdated
 * subscription from the old control to the new one. It then copies the new control's scaled
 * programmer value into the cmy field and pushes the converted HSI through SetHsi. When any
 * subscribed control raises Updated, all three channels are re-read. ApplyColour works in the
 * other direction: it converts an HSI to CMY and writes it to the controls through ControlSetter,
 * along with the matching RGB values.
 */
using System;
using System.Collections.Generic;

using System.Windows.Media;

using Weltezo.General.WpfControlLibrary;

using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.ColourPicker
{
    /// <summary>
    /// CMY Controls
    /// </summary>
    public class CMYControlViewModel : ColourControlViewModel
    {
        /// <summary>
        /// Most recent CMY value, whether read from the controls or produced by ApplyColour;
        /// ToString reports it.
        /// </summary>
        private CMY cmy = new CMY();

        public CMYControlViewModel()
            : base()
        {
        }

        /// <summary>
        /// Stores the converted CMY and writes each channel to its control's programmer-level
        /// function, so all three control properties must be assigned before this is called.
        /// </summary>
        public override void ApplyColour(HSI hsi)
        {
            this.cmy = hsi.ToCMY();

            ControlSetter.SetControlValueById(cyanControl.ControlInfo.Id, cyanControl.ControlInfo.ProgrammerLevel.FunctionId, (float)cmy.Cyan);
            ControlSetter.SetControlValueById(magentaControl.ControlInfo.Id, magentaControl.ControlInfo.ProgrammerLevel.FunctionId, (float)cmy.Magenta);
            ControlSetter.SetControlValueById(yellowControl.ControlInfo.Id, yellowControl.ControlInfo.ProgrammerLevel.FunctionId, (float)cmy.Yellow);

            // Update the conventional RGB
            RGB rgb = hsi.ToRGB();
            // Red, green and blue are written by fixed control id with function id 1, so this view
            // model does not need to hold those controls.
            ControlSetter.SetControlValueById((ushort)FixtureControlId.RedCoarse, 1, (float)rgb.Red);
            ControlSetter.SetControlValueById((ushort)FixtureControlId.GreenCoarse, 1, (float)rgb.Green);
            ControlSetter.SetControlValueById((ushort)FixtureControlId.BlueCoarse, 1, (float)rgb.Blue);
        }

        /// <summary>
        /// Builds a new list on every read, in cyan, magenta, yellow order; any entry whose
        /// property is unassigned is null.
        /// </summary>
        public override IEnumerable<Titan.Controllers.Info.FixtureControlStateInfo> ColourControls
        {
            get
            {
                return new List<FixtureControlStateInfo>()
                {
                    this.CyanControl, this.MagentaControl, this.YellowControl
                };
            }
        }

        #region Properties

        private CMY Cmy
        {
            get { return cmy; }
            set
            {
                cmy = value;
            }
        }

        FixtureControlStateInfo cyanControl = null;

        /// <summary>
        /// The setter detaches the previous control first, so a replaced control no longer drives
        /// InfoUpdated, and assigning null only detaches. A non-null control's current value is
        /// copied at once, so the picker reflects the fixture without waiting for an update.
        /// </summary>
        public FixtureControlStateInfo CyanControl
        {
            get
            {
                return cyanControl;
            }
            set
            {
                if (this.cyanControl != null)
                {
                    cyanControl.Updated -= InfoUpdated;
                }
                this.cyanControl = value;

                if (this.cyanControl != null)
                {
                    this.cyanControl.Updated += InfoUpdated;
                    this.cmy.Cyan = this.cyanControl.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;
                    // Only the cyan channel is refreshed here; magenta and yellow keep whatever
                    // cmy already held.
                    this.SetHsi(cmy.ToHSI(this.Hsi));
                }
            }
        }

        FixtureControlStateInfo magentaControl = null;

        /// <summary>
        /// Same pattern as CyanControl, feeding the magenta channel.
        /// </summary>
        public FixtureControlStateInfo MagentaControl
        {
            get
            {
                return magentaControl;
            }
            set
            {
                if (this.magentaControl != null)
                {
                    magentaControl.Updated -= InfoUpdated;
                }
                this.magentaControl = value;

                if (this.magentaControl != null)
                {
                    this.magentaControl.Updated += InfoUpdated;
                    this.cmy.Magenta = this.magentaControl.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;
                    this.SetHsi(cmy.ToHSI(this.Hsi));
                }
            }
        }

        FixtureControlStateInfo yellowControl = null;

        /// <summary>
        /// Same pattern as CyanControl, feeding the yellow channel.
        /// </summary>
        public FixtureControlStateInfo YellowControl
        {
            get
            {
                return yellowControl;
            }
            set
            {
                if (this.yellowControl != null)
                {
                    yellowControl.Updated -= InfoUpdated;
                }
                this.yellowControl = value;

                if (this.yellowControl != null)
                {
                    this.yellowControl.Updated += InfoUpdated;
                    this.cmy.Yellow = this.yellowControl.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;
                    this.SetHsi(cmy.ToHSI(this.Hsi));
                }
            }
        }



        #endregion

        /// <summary>
        /// Shared handler for all three controls. It re-reads every channel rather than just the
        /// sender, and it does nothing until all three are assigned, so no HSI is derived from a
        /// partly set up view model.
        /// </summary>
        void InfoUpdated(object sender, EventArgs e)
        {
            if (this.cyanControl != null && this.magentaControl != null && this.yellowControl != null)
            {
                this.cmy.Cyan = this.cyanControl.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;
                this.cmy.Magenta = this.magentaControl.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;
                this.cmy.Yellow = this.yellowControl.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;

                this.SetHsi(cmy.ToHSI(this.Hsi));
            }
        }

        protected override void OnDispose()
        {
            // Clearing through the properties rather than the fields makes each setter unsubscribe
            // InfoUpdated before base disposal runs.
            this.CyanControl = null;
            this.MagentaControl = null;
            this.YellowControl = null;

            base.OnDispose();
        }

        protected override Color GetControlLegendColour(FixtureControlStateInfo control)
        {
            // Matches by reference; a control that is none of the three gets Transparent.
            if (control == this.CyanControl)
            {
                return Colors.Cyan;
            }
            else if (control == this.MagentaControl)
            {
                return Colors.Magenta;
            }
            else if (control == this.YellowControl)
            {
                return Colors.Yellow;
            }
            return Colors.Transparent;
        }

        public override string ToString()
        {
            // The "0.00" format gives two decimals, e.g. a cyan of 0.5 prints as "cyan=0.50".
            return string.Format("CMY Fixtures set to cyan={0:0.00}, magenta={1:0.00}, yellow={2:0.00}", cmy.Cyan, cmy.Magenta, cmy.Yellow);
        }
    }
}
