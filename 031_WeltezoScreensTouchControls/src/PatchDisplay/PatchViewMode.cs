/*
 * Grids the patch display can show: fixtures, personalities, RDM, exchange mappings, curves.
 */
namespace Weltezo.Screens.Touch.Controls.PatchDisplay
{
    public enum PatchViewMode
    {
        PatchedFixturesGrid = 0,
        PersonalityGrid = 1,
        RdmGrid = 2,
        ExchangeMappingGrid = 3,
        CurvesGrid = 4
    }
}
