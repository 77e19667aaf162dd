using System.Collections.Generic;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Implemented by a specialised subtype for controls, which takes into account the differences between dimmers, lamps and gobos for
    /// example
    /// </summary>
    public interface IControlStateInfo : IStateInfo
    {
        /// <summary>
        /// Control details, with functions keyed by an integer ID.
        /// </summary>
        FixtureControlInformation ControlInfo { get; }
        Dictionary<int, FixtureControlFunctionInformation> Functions { get; }
    }
}
