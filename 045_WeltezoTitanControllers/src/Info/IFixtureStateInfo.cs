using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Implemented by a specialised subtype for controls, which takes into account the differences between dimmers, lamps and gobos for
    /// example
    /// </summary>
    public interface IFixtureStateInfo : IStateInfo
    {
        /// <summary>
        /// The available control IDs
        /// </summary>
        IEnumerable<int> ControlIds { get; }

        /// <summary>
        /// The collection of available controls and their state information
        /// </summary>
        IEnumerable<IControlStateInfo> Controls { get; }

        /// <summary>
        /// The ID of this instance of the fixture within Titan. (This is unique for all fixture types)
        /// </summary>
        int FixtureId { get; }

        /// <summary>
        /// Returns state information for a particular control
        /// </summary>
        /// <param name="controlId"></param>
        /// <returns></returns>
        IControlStateInfo GetControl(int controlId);

        /// <summary>
        /// This will be called when a background refresh indicates 
        /// </summary>
        event EventHandler SelfUpdated;
    }
}
