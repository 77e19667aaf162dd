namespace Weltezo.Titan.Controllers.Info
{
    using Weltezo.Titan.Controllers.Handles;
    using System;
    /// <summary>
    /// Interface for all state information classes
    /// </summary>
    public interface IStateInfo
    {

        /// <summary>
        /// Raised after the state has been refreshed, from whatever thread did the refresh.
        /// </summary>
        event EventHandler Updated;

        void OnUpdated();

        /// <remarks>
        /// Updated for local updates. IOs remote updates
        /// </remarks>
        event EventHandler<EventArgs<bool>> FaderUpdated;
    }
}
