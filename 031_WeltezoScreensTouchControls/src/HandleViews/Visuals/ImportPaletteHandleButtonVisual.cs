/*
 * Renders exactly like a palette handle, adding nothing of its own.
 */
namespace Weltezo.Screens.Touch.Controls.HandleViews.Visuals
{
	internal class ImportPaletteHandleButtonVisual : PaletteHandleButtonVisual
	{
	}
}
