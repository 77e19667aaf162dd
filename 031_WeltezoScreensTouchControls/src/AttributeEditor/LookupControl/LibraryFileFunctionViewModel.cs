/*
 * Extends the lookup function view model with the function's swatch state, and replaces Fill so
 * that swatch info, and with it the rendered swatch image, is kept only when that state is Image.
 */
using Weltezo.Acw;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.LookupControl
{
    /// <summary>
    /// View model for displaying library files in a lookup control.
    /// </summary>
    public class LibraryFileFunctionViewModel : LookupControlFunctionViewModel
    {
        private AcwSwatchState swatchState;

        public LibraryFileFunctionViewModel() : base()
        {
        }

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        public override string LookupModelType
        {
            get
            {
                return "LibraryFile";
            }
        }

        public AcwSwatchState SwatchState
        {
            get { return swatchState; }
            set
            {
                if (swatchState != value)
                {
                    swatchState = value;
                    OnPropertyChanged("SwatchState");
                }
            }
        }

        /// <summary>
        /// Does not call base.Fill; it repeats the legend handling itself.
        /// </summary>
        public override void Fill(FixtureFunction function)
        {
            Function = function;

            if (Function != null)
            {
                Legend = Function.Name;

                // The state is stored before the check, so it is exposed even when the image is
                // dropped.
                SwatchState = Function.SwatchState;
                if (SwatchState == AcwSwatchState.Image)
                {
                    SwatchInfo = Function.SwatchInfo;
                }
                else
                {
                    // When a swatch was attached, setting null unhooks its Updated handler and
                    // clears the Swatch image in the base class.
                    SwatchInfo = null;
                }
            }
            else
            {
                // With no function, every displayed value is reset, including the swatch state to
                // Normal.
                Legend = string.Empty;
                SwatchState = AcwSwatchState.Normal;
                SwatchInfo = null;
            }
        }
    }
}
