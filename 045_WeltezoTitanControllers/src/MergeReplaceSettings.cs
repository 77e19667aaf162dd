/*
 * Merge or replace settings valued 0 to 2.
 */
namespace Weltezo.Titan.Controllers
{
    public enum MergeReplaceSettings
    {
        AlwaysMerge,
        PalettesAlwaysMerge,
        AlwaysPrompt
    }
}
