/*
 * Handler signature for layout editor events that carry FixtureSelectionEventArgs.
 */
namespace Weltezo.Screens.Touch.Controls.LayoutEditor
{
    public delegate void FixtureSelectionEventHandler(object sender, FixtureSelectionEventArgs e);
}
