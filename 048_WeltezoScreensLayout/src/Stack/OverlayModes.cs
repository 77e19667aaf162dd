/*
 * Seven overlay modes numbered in sequence, with None as the zero default; they are not bit flags,
 * since 3 equals 1 | 2.
 */
namespace Weltezo.Screens.Layout.Stack
{
    public enum OverlayModes
    {
        None = 0,
        LayoutOverlayMode = 1,
        OpenOverlayMode = 2,
        ContextOverlayMode = 3,
        AppearanceOverlayMode = 4,
        ModalWarningMode = 5,
        GroupOverlay = 6,
    }
}
