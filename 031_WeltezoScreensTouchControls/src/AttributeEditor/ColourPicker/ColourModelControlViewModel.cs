/*
 * Drives a changing set of fixture colour controls from one HSI colour. Controls are registered
 * through Add, Remove or Clear. Each of these rebuilds a ColourModel that maps each control's id
 * to a colour component. ApplyColour then sets the model's target and writes the model's value for
 * each control back through ControlSetter, while ControlIdToHSI supplies the colour drawn as each
 * control's legend. The model is null whenever the list is empty, and every method that reads it
 * checks for that first.
 */
namespace Weltezo.Screens.Touch.Controls.AttributeEditor.ColourPicker
{
    using System;
    using System.Collections.Generic;
    using Weltezo.Acw.Titan;
    using Weltezo.General.Utilities.Colour;
    using General.WpfControlLibrary;
    using Titan.Controllers.Info;
    using System.Windows.Media;
    using HSI = Weltezo.General.Utilities.Colour.HSI;

    public class ColourModelControlViewModel : ColourControlViewModel
    {
        #region Fields (2) 

        /// <summary>
        /// Registered controls, each also subscribed to Updated; Add, Remove and Clear keep list
        /// membership and subscription in step.
        /// </summary>
        private List<FixtureControlStateInfo> colourControls = new List<FixtureControlStateInfo>();
        /// <summary>
        /// Rebuilt from colourControls by UpdateModel after every change to the list; null when no
        /// controls are registered.
        /// </summary>
        private ColourModel<FixtureControlId> model;

        #endregion Fields 

        #region Methods (15) 

        // Public Methods (9) 

		public override void ApplyColour(General.WpfControlLibrary.HSI hsi)
		{
			// With no registered controls there is no model, so applying a colour does nothing.
			if (this.model != null)
			{
				// Converts the WPF library's HSI into the utilities HSI that ColourModel works in,
				// copying hue, saturation and intensity one by one.
				this.model.Target = new Weltezo.General.Utilities.Colour.HSI(hsi.Hue, hsi.Saturation, hsi.Intensity);

				foreach (FixtureControlStateInfo info in this.colourControls)
				{
					// The model is indexed by each control's id to get that control's level for
					// the new target. The level is cast to float and written by control id and
					// programmer-level function id.
					ControlSetter.SetControlValueById(info.ControlInfo.Id, info.ControlInfo.ProgrammerLevel.FunctionId, (float)this.model[(FixtureControlId)info.ControlId]);
				}
			}
		}

        public override IEnumerable<FixtureControlStateInfo> ColourControls
        {
            get
            {
                // Returns the backing list itself, so callers see later Add, Remove and Clear
                // changes.
                return this.colourControls;
            }
        }

        protected override System.Windows.Media.Color GetControlLegendColour(FixtureControlStateInfo control)
        {
		   if (this.model != null)
		   {
			   // The legend colour depends on the control id alone; the model check only tells
			   // whether any controls are registered.
			   HSI c = this.ControlIdToHSI((FixtureControlId) control.ControlId);

			   // Each RGB component is multiplied by 255 and truncated to a byte, so a component
			   // of 0.5 gives 127.
			   return System.Windows.Media.Color.FromRgb((byte) (c.ToRGB().Red*255), (byte) (c.ToRGB().Green*255),
				   (byte) (c.ToRGB().Blue*255));
		   }
		   else
		   {
			   // Without a model the legend is transparent.
			   return Colors.Transparent;
		   }
        }

        /// <summary>
        /// Rebuilds the model from scratch, adding one component per recognised control id in list
        /// order; ids not matched by the switch get no component.
        /// </summary>
        private void UpdateModel()
        {
            if (this.colourControls.Count == 0)
            {
                this.model = null;
                return;
            }

            this.model = new ColourModel<FixtureControlId>();
            // Starts true and ends false if any warm or cold white control is registered, since no
            // case sets it back to true.
            this.model.OverSaturate = true;

            foreach (FixtureControlStateInfo info in this.colourControls)
            {
                switch ((FixtureControlId) info.ControlId)
                {
                    case FixtureControlId.Colour1Hue:
                        this.model.AddComponent((FixtureControlId) info.ControlId, HSI.HueComponent);
                        break;

                    case FixtureControlId.Colour1Saturation:
                        this.model.AddComponent((FixtureControlId) info.ControlId, HSI.SaturationComponent);
                        break;

                    case FixtureControlId.Colour1Intensity:
                        this.model.AddComponent((FixtureControlId) info.ControlId, HSI.IntensityComponent);
                        break;

                    // The Colour1 cyan, magenta and yellow ids add the subtractive form of their
                    // colour, while the ColourSubtractive ids further down add the plain colour.
                    case FixtureControlId.Colour1Cyan:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.Cyan.ToSubtractive());
                        break;

                    case FixtureControlId.Colour1Magenta:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.Magenta.ToSubtractive());
                        break;

                    case FixtureControlId.Colour1Yellow:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.Yellow.ToSubtractive());
                        break;

                    case FixtureControlId.ColourPlus1White:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.White);
                        break;

                    case FixtureControlId.ColourPlus2Warm:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.WarmWhite);
						this.model.OverSaturate = false;
                        break;

                    case FixtureControlId.ColourPlus3Cold:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.ColdWhite);
						this.model.OverSaturate = false;
                        break;

                    case FixtureControlId.ColourPlus4Amber:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.Amber);
                        break;

                    case FixtureControlId.ColourTheory1Red:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.Red);
                        break;

                    case FixtureControlId.ColourTheory2Green:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.Green);
                        break;

                    case FixtureControlId.ColourTheory3Blue:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.Blue);
                        break;

                    case FixtureControlId.ColourSubtractive1Cyan:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.Cyan);
                        break;

                    case FixtureControlId.ColourSubtractive2Magenta:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.Magenta);
                        break;

                    case FixtureControlId.ColourSubtractive3Yellow:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.Yellow);
                        break;

                    case FixtureControlId.Colour1Lime:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.Lime);
                        break;

                    case FixtureControlId.Colour1UV:
                        this.model.AddComponent((FixtureControlId) info.ControlId, Colours.UV);
                        break;
                }
            }
        }

	// Protected Methods (3) 

        protected HSI ControlIdToHSI(FixtureControlId controlId)
		{
			// Maps a control id to its legend colour. Unlike UpdateModel, the Colour1 cyan,
			// magenta and yellow ids return the plain colour here, and any id not listed falls
			// back to white.
			switch (controlId)
			{
				case FixtureControlId.Colour1Hue:
					return HSI.HueComponent;

				case FixtureControlId.Colour1Saturation:
					return HSI.SaturationComponent;

				case FixtureControlId.Colour1Intensity:
					return HSI.IntensityComponent;

				case FixtureControlId.Colour1Cyan:
					return Colours.Cyan;

				case FixtureControlId.Colour1Magenta:
					return Colours.Magenta;

				case FixtureControlId.Colour1Yellow:
					return Colours.Yellow;

				case FixtureControlId.ColourPlus1White:
					return Colours.White;

				case FixtureControlId.ColourPlus2Warm:
					return Colours.WarmWhite;

				case FixtureControlId.ColourPlus3Cold:
					return Colours.ColdWhite;

				case FixtureControlId.ColourPlus4Amber:
					return Colours.Amber;

				case FixtureControlId.ColourTheory1Red:
					return Colours.Red;

				case FixtureControlId.ColourTheory2Green:
					return Colours.Green;

				case FixtureControlId.ColourTheory3Blue:
					return Colours.Blue;

				case FixtureControlId.ColourSubtractive1Cyan:
					return  Colours.Cyan;

				case FixtureControlId.ColourSubtractive2Magenta:
					return Colours.Magenta;

				case FixtureControlId.ColourSubtractive3Yellow:
					return Colours.Yellow;

				case FixtureControlId.Colour1Lime:
					return Colours.Lime;

				case FixtureControlId.Colour1UV:
					return Colours.UV;

				default:
					return Colours.White;
			}
		}

        /// <summary>
        /// Subscribes, then adds, then rebuilds the model. Adding the same control twice lists it
        /// and subscribes it twice; each remove undoes one of each.
        /// </summary>
        public void AddColourControl(FixtureControlStateInfo control)
        {
            control.Updated += this.ColourControlsUpdated;
            this.colourControls.Add(control);

            this.UpdateModel();
        }

        /// <summary>
        /// Removing a control that is not in the list leaves the list as it is, but the model is
        /// still rebuilt.
        /// </summary>
        public void RemoveColourControl(FixtureControlStateInfo control)
        {
            control.Updated -= this.ColourControlsUpdated;
            this.colourControls.Remove(control);

            this.UpdateModel();
        }

        public void ClearColourControls()
        {
            // Unsubscribes every control before the list is emptied, so no control keeps this view
            // model alive through its Updated handler.
            foreach (var control in this.colourControls)
            {
                control.Updated -= this.ColourControlsUpdated;
            }

            this.colourControls.Clear();

            // The list is now empty, so this sets the model to null.
            this.UpdateModel();
        }

        private void ColourControlsUpdated(object sender, EventArgs e)
        {
            this.SetColourValuesFromControls();
        }

        internal void SetColourValuesFromControls()
        {
        }

	// Protected Methods (1) 

		protected override void OnDispose()
		{
			// Clearing first detaches the Updated handlers from all registered controls before the
			// base class disposes.
			this.ClearColourControls();

			base.OnDispose();
		}

        #endregion Methods 

    }
}
