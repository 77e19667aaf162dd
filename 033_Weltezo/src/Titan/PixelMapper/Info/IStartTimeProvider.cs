/*
 * Supplies a start time as a double plus a StartTimeChanged event for listeners.
 */
using System;

namespace Weltezo.Titan.PixelMapper.Info
{
    public interface IStartTimeProvider
    {
        double StartTime { get; }

        event EventHandler StartTimeChanged;
    }
}
