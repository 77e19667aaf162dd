/*
 * Callback that passes a group string and a float value.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void RollerPlaybackPageHandler(string group, float value);
}
