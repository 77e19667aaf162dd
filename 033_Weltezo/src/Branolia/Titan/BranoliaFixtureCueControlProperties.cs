/*
 * Indexes the fixture cue control properties, numbered 0 to 5 from Function through Source.
 */
namespace Weltezo.Branolia.Titan
{
    #region BranoliaFixtureCueControlProperties

    public enum BranoliaFixtureCueControlProperties
    {
        Function    = 0,
        FunctionRange   = 1,
        Delay       = 2,
        Fade        = 3,
        PaletteId   = 4,
        Source      = 5,
    }

    #endregion
}
