using System;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers.Programmer
{
    /// <summary>
    /// Tracks the current and key frame programmers and reports changes.
    /// </summary>
    public interface IProgrammerProvider
    {
        AcwProgrammerIdPair CurrentProgrammerIds { get; }

        AcwProgrammerIdPair KeyFrameProgrammerIds { get; }

        event EventHandler<ProgrammerChangedEventArgs> ProgrammerChanged;

        /// <summary>
        /// Return the programmer output stream.
        /// </summary>
        /// <returns></returns>
        AcwOutputStream ABOutputStream { get; }

        /// <summary>
        /// True while programmer changes are made blind.
        /// </summary>
        bool BlindActive { get; }
        
        /// <summary>
        /// Get the current programmer cue handle 
        /// </summary>
        /// <returns></returns>
        PlaybackCueHandle GetProgrammerCueHandle();

        bool IsCurrentProgrammerValid();

        /// <summary>
        /// The copySelectionType says how the selection carries over to the new programmer.
        /// </summary>
        void SetCurrentProgrammer(AcwProgrammerIdPair programmerId, CopySelectionType copySelectionType);
        void SetCurrentProgrammer(ProgrammerChangeEventTypes ChangeEvent, AcwProgrammerIdPair ProgrammerIds, CopySelectionType copySelectionType);
        /// <summary>
        /// Create clear options for the current programmer
        /// </summary>
        /// <returns></returns>
        ClearOptions CreateClearOptionsForCurrentProgrammer();
    }
}
