/*
 * Wraps one fixture handle as event data. The public setter lets a receiver read the handle and
 * also replace it after construction.
 */
using System;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers
{
    public class FixtureHandleEventArgs : EventArgs
    {
        private FixtureHandle fixtureHandle;

        public FixtureHandle FixtureHandle
        {
            get { return fixtureHandle; }
            set { fixtureHandle = value; }
        }

        public FixtureHandleEventArgs(FixtureHandle fixtureHandle)
        {
            // No null check is made, so a null handle is stored as given.
            FixtureHandle = fixtureHandle;
        }
    }
}
