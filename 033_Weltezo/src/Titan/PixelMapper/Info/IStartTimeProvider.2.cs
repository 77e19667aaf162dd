/*
 * Supplies a read-only start time as a double, with an event for its changes.
 */
namespace Weltezo.Titan.PixelMapper.Info
{
    using System;

    public interface IStartTimeProvider
    {
        double StartTime { get; }

        event EventHandler StartTimeChanged;
    }
}
