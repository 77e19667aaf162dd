/*
 * Tells whether a select-if came from a handle or the command line.
 */
namespace Weltezo.Titan.Controllers.Editor.Selection
{
    internal enum SelectIfTriggers
    {
        Handle,
        CommandLine
    }
}
