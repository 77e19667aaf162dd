/*
 * Programmer change event kinds, from Undo at 0 to KeyFrameSelect at 6.
 */
namespace Weltezo.Titan.Controllers
{
    public enum ProgrammerChangeEventTypes
    {
        Undo,
        Redo,
        Restore,
        Select,
        Blind,
        Initialise,
        KeyFrameSelect
    }
}
