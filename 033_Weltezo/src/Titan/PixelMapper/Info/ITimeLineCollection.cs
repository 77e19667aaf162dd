/*
 * Exposes IStartTimeProvider items as an IEnumerable, plus a TimelineItemsChanged event for
 * subscribers.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.Titan.PixelMapper.Info
{
    public interface ITimeLineCollection
    {
        IEnumerable<IStartTimeProvider> TimelineItems { get; }
            
        event EventHandler TimelineItemsChanged; 
    }
}
