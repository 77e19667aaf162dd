using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Defines a step in a chase
    /// </summary>
    public class UnfoldedChaseStepStateInfo : UnfoldedPlaybackStepInfo
    {
    }
}
