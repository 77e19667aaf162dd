/*
 * Sets up the unfold variant of a chase handle. The constructor reads its own configured
 * background colours, falling back to the same green defaults as the chase renderer. All drawing
 * and state handling come from UnfoldPlaybackHandleRenderer.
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

    public class ChaseUnfoldHandleRenderer : UnfoldPlaybackHandleRenderer
    {
        public ChaseUnfoldHandleRenderer(Weltezo.Titan.Controllers.Handles.Handle handle, System.Windows.Forms.Control parentControl)
            : base(handle, parentControl)
        {
            normalBackgroundColor = GetColorFromConfig("ChaseUnfoldBackgroundColour", 17, 46, 19);
            activeBackgroundColour = GetColorFromConfig("ChaseUnfoldActiveBackgroundColour", 46, 113, 52);

            // Unlike the chase renderer, there is no check for an existing image, so this icon
            // replaces any the base set.
            SetBackgroundImage(Weltezo.Screens.Gdi.Properties.Resources.UnfoldChaseIcon);
        }
    }
}
