/*
 * Kinds of show import item; None is 0, Fixture is 8.
 */
namespace Weltezo.Acw.Titan.Show
{
    public enum AcwImportItemType
    {
        None,

        Group,

        Palette,

        Cue,

        Chase,

        CueList,

        User,

        GenericEntity,

        Fixture
    }
}
