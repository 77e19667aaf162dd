using System;

namespace Weltezo.Titan.Controllers.Handles
{
    /// <summary>
    /// Assignment states.
    /// </summary>
    [Flags]
    public enum HandleAssignmentStates
    {
        /// <summary>
        /// The handle is not assigned.
        /// </summary>
        None = 0,
        /// <summary>
        /// The handle is assigned.
        /// </summary>
        Assigned = 1,
        /// <summary>
        /// The handle is unassigned.
        /// </summary>
        Unassigned = Assigned << 1,
        /// <summary>
        /// All assignment states.
        /// </summary>
        All = Assigned | Unassigned
    }
}
