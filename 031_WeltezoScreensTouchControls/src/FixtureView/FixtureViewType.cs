/*
 * Fixture view layouts: channel grid, dip switch, or personality view.
 */
namespace Weltezo.Screens.Touch.Controls.FixtureView
{
    public enum FixtureViewType
    {
        ChannelGridView = 0,
        DipSwitchView = 1,
        PersonalityView = 2
    }
}
