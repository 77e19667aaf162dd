using System;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Implemented by the top level state information tracking object 
    /// </summary>
    public interface IStateInfo
    {
        /// <summary>
        /// This will be called when the state information has refreshed from Titan
        /// </summary>
        event EventHandler Updated;

        /// <summary>
        /// Raises Updated once a refresh from Titan has completed.
        /// </summary>
        void OnUpdated();

        /// <summary>
        /// Set when the held state may no longer reflect Titan.
        /// </summary>
        bool Stale { get; set; }

        void SignalInitialised();
    }
}
