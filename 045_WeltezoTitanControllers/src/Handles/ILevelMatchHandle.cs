/*
 * Lets a handle carry a matched flag that can be read and set.
 */
namespace Weltezo.Titan.Controllers.Handles
{
    public interface ILevelMatchHandle
    {
        bool IsMatched { get; set; }
    }
}
