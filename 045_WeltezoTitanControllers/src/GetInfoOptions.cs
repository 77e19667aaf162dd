/*
 * Flag bits 1, 2, 4 and 8 that combine with bitwise OR; None is 0.
 */
using System;

namespace Weltezo.Titan.Controllers
{
    [Flags]
    public enum GetInfoOptions
    {
        None = 0,
        IgnoreForceAsyncUpdate = 1,
        GetOnStaleDoesNotTriggerAsyncUpdate = 2,
        ForceSyncUpdateOnStale = 4,
        ForceAsyncUpdate = 8
    }
}
