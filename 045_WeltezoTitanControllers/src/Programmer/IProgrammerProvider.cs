/*
 * Exposes the current programmer to callers: the ID pairs of the current and key-frame
 * programmers, two output streams, whether blind is active, the programmer's cue handle and a
 * factory for clear options. It also offers two ways to set the current programmer and events for
 * programmer and output-stream changes.
 */
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles.Custom;

using System;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers.Programmer
{
    public interface IProgrammerProvider
    {
        AcwProgrammerIdPair CurrentProgrammerIds { get; }

        AcwProgrammerIdPair KeyFrameProgrammerIds { get; }

        AcwOutputStream ABOutputStream { get; }

        AcwOutputStream OutputStream { get; }

        event EventHandler<AcwOutputStream> OutputStreamChanged;

        bool BlindActive { get; }

        PlaybackCueHandle GetProgrammerCueHandle();

        bool IsCurrentProgrammerValid();

        ClearOptions CreateClearOptionsForCurrentProgrammer();

        event EventHandler<ProgrammerChangedEventArgs> ProgrammerChanged;

        void SetCurrentProgrammer(AcwProgrammerIdPair programmerId, CopySelectionType copySelectionType);

        void SetCurrentProgrammer(ProgrammerChangeEventTypes ChangeEvent, AcwProgrammerIdPair ProgrammerIds, CopySelectionType copySelectionType);
    }
}
