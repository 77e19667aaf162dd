using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.Intensity
{
    /// <summary>
    /// Provides the data required to create a <see cref="IntensityControl"/>.
    /// </summary>
    public class IntensityEditorOption : AttributeEditorOption
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="IntensityEditorOption"/> class.
        /// </summary>
        public IntensityEditorOption()
            : base()
        {
            // This editor has no maximised layout, and IntensityModule.SetMaximized does nothing.
            MaximiseAllowed = false;
        }

        /// <summary>
        /// Gets or sets the dimmer attribute of the fixture.
        /// </summary>
        public FixtureControlStateInfo Dimmer
        {
            // IntensityModule.CreateViewModel copies this into the view model.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the shutter attribute of the fixture.
        /// </summary>
        public FixtureControlStateInfo Shutter
        {
            // This may be null, in which case Locate and Align send the dimmer alone.
            get;
            set;
        }
    }
}
