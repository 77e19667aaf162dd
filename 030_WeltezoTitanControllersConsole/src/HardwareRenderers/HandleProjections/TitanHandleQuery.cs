/*
 * Dispatches a query on a handle's runtime type: Run tests the handle against each concrete handle
 * type in turn and calls the matching abstract method with the handle, its Info and the caller's
 * parameter. Subclasses supply one method per handle type and share this single routing switch. A
 * handle type with no case here reaches the NotSupportedException, and a null handle throws
 * ArgumentNullException.
 */
using System;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.HandleProjections
{
    /// <summary>
    /// A class for obtaining a value from a <see cref="Handle"/> based on the type of the handle
    /// </summary>
    /// <typeparam name="TReturn"> The return type of the handle query </typeparam>
    /// <typeparam name="TQueryParameter"> The type of the data object to pass into the method </typeparam>
    public abstract class TitanHandleQuery<TReturn, TQueryParameter>
    {
        /// <summary>
        /// Called for HandleReference; it is the only branch that gets no state info.
        /// </summary>
        protected abstract TReturn RunEmptyHandle(HandleReference handle, TQueryParameter data);

        protected abstract TReturn RunFixtureHandle(FixtureHandle handle, FixtureStateInfo information, TQueryParameter data);

        protected abstract TReturn RunGroupHandle(GroupHandle handle, GroupStateInfo information, TQueryParameter data);

        protected abstract TReturn RunMasterHandle(MasterHandle handle, MastersStateInfo information, TQueryParameter data);

        protected abstract TReturn RunTimelineHandle(TimelineHandle handle, TimelineStateInfo information, TQueryParameter data);

        protected abstract TReturn RunPlaybackHandle(PlaybackHandle handle, PlaybackStateInfo information, TQueryParameter data);

        protected abstract TReturn RunMemoryHandle(MemoryHandle handle, MemoryStateInfo information, TQueryParameter data);

        protected abstract TReturn RunChaseHandle(ChaseHandle handle, ChaseStateInfo information, TQueryParameter data);

        protected abstract TReturn RunCueListHandle(CueListHandle handle, CueListStateInfo information, TQueryParameter data);

        protected abstract TReturn RunKeyframeHandle(KeyFrameHandle handle, KeyFrameStateInfo info, TQueryParameter data);

        /// <summary>
        /// Virtual, so a subclass can intercept a call before the type switch.
        /// </summary>
        public virtual TReturn Run(Handle handle, TQueryParameter data)
        {
            switch (handle)
            {
                case HandleReference emptyHandle:
                    return RunEmptyHandle(emptyHandle, data);
                case FixtureHandle fixtureHandle:
                    // Each branch passes the handle's own typed Info, so every implementation
                    // receives state that matches its handle type.
                    return RunFixtureHandle(fixtureHandle, fixtureHandle.Info, data);
                case GroupHandle groupHandle:
                    return RunGroupHandle(groupHandle, groupHandle.Info, data);
                case MasterHandle masterHandle:
                    return RunMasterHandle(masterHandle, masterHandle.Info, data);
                case TimelineHandle timelineHandle:
                    return RunTimelineHandle(timelineHandle, timelineHandle.Info, data);
                // Memory, chase and cue list handles are PlaybackHandle subtypes, since their
                // handles reach RunPlaybackHandle and GetRenderer as PlaybackHandle. Their cases
                // must therefore stay above the PlaybackHandle case, because the first matching
                // pattern wins.
                case MemoryHandle memoryHandle:
                    return RunMemoryHandle(memoryHandle, memoryHandle.Info, data);
                case ChaseHandle chaseHandle:
                    return RunChaseHandle(chaseHandle, chaseHandle.Info, data);
                case CueListHandle cueListHandle:
                    return RunCueListHandle(cueListHandle, cueListHandle.Info, data);
                case PlaybackHandle playbackHandle:
                    return RunPlaybackHandle(playbackHandle, playbackHandle.Info, data);
                case KeyFrameHandle keyframeHandle:
                    return RunKeyframeHandle(keyframeHandle, keyframeHandle.Info, data);
                // Type patterns never match null, so a null handle passes every case above and
                // reaches this one.
                case null:
                    throw new ArgumentNullException(nameof(handle));
                default:
                    throw new NotSupportedException("Unknown handle type " + handle.GetType().Name + "; cannot dispatch HandleQuery");
            }
        }
    }
}
