/*
 * Sets up the unfold variant of a cue list handle. The constructor reads its own configured
 * background colours, defaulting to the same values as the cue list renderer, and always installs
 * the unfold cue list icon. Drawing and state updates are inherited from
 * UnfoldPlaybackHandleRenderer.
 */
namespace Weltezo.Screens.Gdi.Hud
{
    using System.Windows.Forms;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.HandleObserver;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Screens.Layout;
    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Screens.Layout.Gdi;
    using Weltezo.General.ExceptionHandling;

    public class CueListUnfoldHandleRenderer : UnfoldPlaybackHandleRenderer
    {
        public CueListUnfoldHandleRenderer(Weltezo.Titan.Controllers.Handles.Handle handle, System.Windows.Forms.Control parentControl)
            : base(handle, parentControl)
        {
            normalBackgroundColor = GetColorFromConfig("CueListUnfoldBackgroundColour", 17, 46, 33);
            activeBackgroundColour = GetColorFromConfig("CueListUnfoldActiveBackgroundColour", 46, 113, 84);

            SetBackgroundImage(Weltezo.Screens.Gdi.Properties.Resources.UnfoldCueListIcon);
        }
    }
}
