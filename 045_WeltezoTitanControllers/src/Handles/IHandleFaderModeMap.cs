/*
 * Maps a handle offset, or a coordinate within given dimensions, to its fader mode, with
 * RaiseOnChanged raising the OnChanged event.
 */
using Weltezo.Acw.Titan.Handles;

using System;

namespace Weltezo.Titan.Controllers.Handles
{
    public interface IHandleFaderModeMap
    {
        event EventHandler OnChanged;

        void RaiseOnChanged();

        HandleFaderMode GetFaderMode(AcwHandleDimensions dimensions, (int, int) coordinate);

        HandleFaderMode GetFaderMode(int offset);

        HandleFaderMode this[int offset] { get; }
    }
}
