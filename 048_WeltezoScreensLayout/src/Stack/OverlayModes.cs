namespace Weltezo.Screens.Layout.Stack
{
    /// <summary>
    /// Values count up by one, not powers of two, so they cannot combine as flags.
    /// </summary>
    public enum OverlayModes
    {
        None = 0,
        LayoutOverlayMode = 1,
        OpenOverlayMode = 2,
        ContextOverlayMode = 3,
        AppearanceOverlayMode = 4,
        ModalWarningMode = 5,
        GroupOverlay = 6,
        // the names the WPF back end and the touch controls use
        Normal = None,
        Close = None,
        Layout = LayoutOverlayMode,
        OPENOVERLAY = OpenOverlayMode,
        ContextOverlay = ContextOverlayMode,
        MODALWARNING = ModalWarningMode,
    }
}
