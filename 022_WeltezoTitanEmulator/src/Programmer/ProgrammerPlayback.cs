/*
 * A Playback subtype that ProgrammerManager creates for each programmer pair.
 */
using Weltezo.TitanEmulator.Playbacks;

namespace Weltezo.TitanEmulator.Programmer
{
    class ProgrammerPlayback : Playback
    {
    }
}
