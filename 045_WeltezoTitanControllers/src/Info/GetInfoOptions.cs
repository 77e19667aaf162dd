using System;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Options for using Get Info
    /// </summary>
    [Flags]
    public enum GetInfoOptions
    {
        /// <summary>
        /// On stale trigger a sync update, so the returned info is valid.
        /// This will take a little more time
        /// </summary>
        ForceSyncUpdateOnStale = 1,

        /// <summary>
        /// Always trigger an async update and don't wait for the info to be initialised
        /// </summary>
        ForceAsyncUpdate = 2,

        /// <summary>
        /// On stale the info is returned without triggering an async update
        /// </summary>
        GetOnStaleDoesNotTriggerAsyncUpdate = 4,

        /// <summary>
        /// On stale trigger an async update - so it doesn't matter if the update fails.
        /// This will return quicker but could return older information.
        /// </summary>
        GetOnStaleTriggersAsyncUpdate = 8,

        /// <summary>
        /// Ignores the force async update flag
        /// </summary>
        IgnoreForceAsyncUpdate = 16
    }
}
