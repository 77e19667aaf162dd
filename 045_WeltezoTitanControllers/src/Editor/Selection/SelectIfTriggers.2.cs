/*
 * Internal enum of two select-if trigger sources: Handle (0) and CommandLine (1).
 */
namespace Weltezo.Titan.Controllers.Editor.Selection
{
    internal enum SelectIfTriggers
    {
        Handle,
        CommandLine
    }
}
