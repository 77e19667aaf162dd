/*
 * Kinds of show item an import can handle; None is the default 0.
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
