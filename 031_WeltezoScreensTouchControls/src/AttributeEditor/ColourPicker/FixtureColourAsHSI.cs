/*
 * Derives a single HSI colour from a set of fixture colour controls. Setting ColourControls moves
 * Updated subscriptions from the old set to the new one. It then rebuilds a ColourModelInverse
 * keyed by control id, registering each recognised control with the colour it contributes. When
 * any control updates, every current scaled value is written into the model and its Target becomes
 * Colour. ColourChanged is raised only when that value differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Weltezo.Acw.Titan;
using Weltezo.General.Utilities.Colour;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.ColourPicker
{
    /// <summary>
    /// Class to map colour control values to a perceived colour
    /// </summary>
    public class FixtureColourAsHSI
    {
        public FixtureColourAsHSI(IEnumerable<FixtureControlStateInfo> controls)
        {
            // Going through the property sets up subscriptions and the model immediately.
            this.ColourControls = controls;
        }

        IEnumerable<FixtureControlStateInfo> colourControls;

        public IEnumerable<FixtureControlStateInfo> ColourControls
        {
            get
            {
                return colourControls;
            }
            set
            {
                // A reference comparison, so assigning the same enumerable again does nothing and
                // handlers are not added twice. The sequence is enumerated again on every
                // unsubscribe, update and rebuild, so it should yield the same controls each time.
                if (this.colourControls != value)
                {
                    if (this.colourControls != null)
                    {
                        foreach (FixtureControlStateInfo control in colourControls)
                        {
                            control.Updated -= control_Updated;
                        }
                    }
                    this.colourControls = value;
                    if (this.colourControls != null)
                    {
                        foreach (FixtureControlStateInfo control in colourControls)
                        {
                            control.Updated += control_Updated;
                        }
                    }
                    // Colour is not recomputed here; it changes only on the next control update.
                    UpdateModel();
                }
            }
        }

        /// <summary>
        /// Any single control's update recomputes the colour from all controls, not just the
        /// sender.
        /// </summary>
        void control_Updated(object sender, EventArgs e)
        {
            UpdateValue();
        }


        /// <summary>
        /// Null when there are no controls; otherwise replaced by UpdateModel for each new control
        /// set.
        /// </summary>
        ColourModelInverse<FixtureControlId> inverseModel = null;

        private void UpdateValue()
        {
            foreach (FixtureControlStateInfo control in this.ColourControls)
            {
                // Uses the same FixtureControlId keys under which UpdateModel registered the
                // components.
                inverseModel[(FixtureControlId)control.ControlId] = control.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue;
            }

            // Assigning through the property means ColourChanged fires only if the target differs
            // from the previous colour.
            Colour = inverseModel.Target;
        }

        public event EventHandler ColourChanged;
        public HSI colour;

        public HSI Colour
        {
            get
            {
                return colour;
            }
            set
            {
                // HSI values are compared with !=, so setting an equal colour raises no event.
                if (this.colour != value)
                {
                    this.colour = value;
                    if (this.ColourChanged != null)
                    {
                        this.ColourChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        private void UpdateModel()
        {
            // Count() enumerates the sequence; a null or empty set clears the model.
            if (ColourControls == null || ColourControls.Count() == 0)
            {
                inverseModel = null;
                return;
            }

            inverseModel = new ColourModelInverse<FixtureControlId>();
            // OverSaturate starts true on every rebuild and is switched off if a GreenR or GreenB
            // control is present. Later controls in the same set never switch it back on.
            inverseModel.OverSaturate = true;

            foreach (FixtureControlStateInfo control in this.ColourControls)
            {
                switch ((FixtureControlId)control.ControlId)
                {
                    // Hue, saturation and intensity controls register HSI's own component markers
                    // rather than a fixed colour.
                    case FixtureControlId.HueCoarse:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, HSI.HueComponent);
                        break;

                    case FixtureControlId.Saturation:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, HSI.SaturationComponent);
                        break;

                    case FixtureControlId.IntensityColourMixer:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, HSI.IntensityComponent);
                        break;

                    // Coarse and fine variants of cyan, magenta and yellow register the same
                    // colour, each under its own id.
                    case FixtureControlId.CyanCoarse:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, Colours.Cyan);
                        break;

                    case FixtureControlId.MagentaCoarse:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, Colours.Magenta);
                        break;
                        
                    case FixtureControlId.YellowCoarse:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, Colours.Yellow);
                        break;

                    // These controls register fixed HSI values given directly in code.
                    case FixtureControlId.Rcolour:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, new HSI(0, 0, 1));
                        break;

                    case FixtureControlId.GreenR:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, new HSI(28, 0.569f, 1));
                        inverseModel.OverSaturate = false;
                        break;

                    case FixtureControlId.GreenB:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, new HSI(27, 0.1924f, 1));
                        inverseModel.OverSaturate = false;
                        break;

                    case FixtureControlId.BlueColour:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, new HSI(24, 0.1924f, 1));
                        break;
                    // Red, green and blue coarse register values 120 apart in the first argument
                    // (0, 120, 240), with the other two arguments at 1.
                    case FixtureControlId.RedCoarse:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, new HSI(0, 1, 1));
                        break;

                    case FixtureControlId.GreenCoarse:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, new HSI(120, 1, 1));
                        break;

                    case FixtureControlId.BlueCoarse:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, new HSI(240, 1, 1));
                        break;

                    case FixtureControlId.CyanFine:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, Colours.Cyan);
                        break;

                    case FixtureControlId.MagentaFine:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, Colours.Magenta);
                        break;

                    case FixtureControlId.YellowFine:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, Colours.Yellow);
                        break;

                    // Lime and UV use library colour constants; controls with ids not listed are
                    // not registered as components.
                    case FixtureControlId.Lime:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, Colours.Lime);
                        break;

                    case FixtureControlId.UltraViolet:
                        inverseModel.AddComponent((FixtureControlId)control.ControlId, Colours.UV);
                        break;

                }
            }
        }
    }
}
