/*
 * Exposes timeline items as start-time providers, with an event raised when the item set changes.
 */
namespace Weltezo.Titan.PixelMapper.Info
{
    using System;
    using System.Collections.Generic;

    public interface ITimeLineCollection
    {
        IEnumerable<IStartTimeProvider> TimelineItems { get; }

        event EventHandler TimelineItemsChanged;
    }
}
