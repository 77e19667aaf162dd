using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Defines a step in a cuelist
    /// </summary>
    public class UnfoldedCueListStepStateInfo : UnfoldedPlaybackStepInfo
    {
    }
}
