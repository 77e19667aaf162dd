/*
 * Captures the control source of each cue timing value from a PlaybackCueInformation: fade, delay,
 * fade out, delay out, fixture overlap, move-in-dark fade and move-in-dark delay. It then answers
 * whether each of these comes from the programmer. The two-argument constructor also builds a
 * nested instance from the blind information. The blind queries delegate to that instance and
 * throw InvalidOperationException when the object was built without blind information. Sources are
 * copied as enum values at construction, so later changes to the information objects are not seen.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Programmer
{
    internal class ProgrammerCueTimeSourceProperties
    {
        /// <summary>
        /// Null when built by the one-argument constructor; the Blind property guards every read of
        /// it.
        /// </summary>
        readonly ProgrammerCueTimeSourceProperties blind;

        internal ProgrammerCueTimeSourceProperties(PlaybackCueInformation info, PlaybackCueInformation blindInfo)
        {
            // The nested instance uses the one-argument constructor, so it has no blind of its own
            // and its own blind queries would throw.
            blind = new ProgrammerCueTimeSourceProperties(blindInfo);

            ProgrammerFadeTimeSource = info.Fade.Source;
            ProgrammerDelayTimeSource = info.Delay.Source;
            ProgrammerFadeOutTimeSource = info.FadeOut.Source;
            ProgrammerDelayOutTimeSource = info.DelayOut.Source;
            ProgrammerFixtureOverlapSource = info.FixtureOverlap.Source;
            ProgrammerMoveInDarkFadeSource = info.MoveInDarkFade.Source;
            ProgrammerMoveInDarkDelaySource = info.MoveInDarkDelay.Source;
        }

        internal ProgrammerCueTimeSourceProperties(PlaybackCueInformation info)
        {
            blind = null;

            ProgrammerFadeTimeSource = info.Fade.Source;
            ProgrammerDelayTimeSource = info.Delay.Source;
            ProgrammerFadeOutTimeSource = info.FadeOut.Source;
            ProgrammerDelayOutTimeSource = info.DelayOut.Source;
            ProgrammerFixtureOverlapSource = info.FixtureOverlap.Source;
            ProgrammerMoveInDarkFadeSource = info.MoveInDarkFade.Source;
            ProgrammerMoveInDarkDelaySource = info.MoveInDarkDelay.Source;
        }

        /// <summary>
        /// The non-short-circuit | evaluates all seven checks; the result is true if any one source
        /// has the programmer flag, e.g. only FixtureOverlap from the programmer still yields true.
        /// </summary>
        internal bool IsPlaybackCueTimeInProgrammer => IsFadeTimeInProgrammer | 
                                                       IsDelayTimeInProgrammer | 
                                                       IsFadeOutTimeInProgrammer | 
                                                       IsDelayOutTimeInProgrammer | 
                                                       IsFixtureOverlapInProgrammer | 
                                                       IsMoveInDarkFadeInProgrammer | 
                                                       IsMoveInDarkDelayInProgrammer;

        /// <summary>
        /// HasFlag checks only the SourceProgrammer bits, so a source that combines it with other
        /// flags still counts as in the programmer.
        /// </summary>
        internal bool IsFadeTimeInProgrammer => ProgrammerFadeTimeSource.HasFlag(AcwControlSource.SourceProgrammer);

        internal bool IsDelayTimeInProgrammer => ProgrammerDelayTimeSource.HasFlag(AcwControlSource.SourceProgrammer);

        internal bool IsFadeOutTimeInProgrammer => ProgrammerFadeOutTimeSource.HasFlag(AcwControlSource.SourceProgrammer);

        internal bool IsDelayOutTimeInProgrammer => ProgrammerDelayOutTimeSource.HasFlag(AcwControlSource.SourceProgrammer);

        internal bool IsFixtureOverlapInProgrammer => ProgrammerFixtureOverlapSource.HasFlag(AcwControlSource.SourceProgrammer);

        internal bool IsMoveInDarkFadeInProgrammer => ProgrammerMoveInDarkFadeSource.HasFlag(AcwControlSource.SourceProgrammer);

        internal bool IsMoveInDarkDelayInProgrammer => ProgrammerMoveInDarkDelaySource.HasFlag(AcwControlSource.SourceProgrammer);

        /// <summary>
        /// Set only in the constructors; the private setters keep the captured sources unchanged
        /// for the object's lifetime.
        /// </summary>
        internal AcwControlSource ProgrammerFadeTimeSource { get; private set; }

        internal AcwControlSource ProgrammerDelayTimeSource { get; private set; }

        internal AcwControlSource ProgrammerFadeOutTimeSource { get; private set; }

        internal AcwControlSource ProgrammerDelayOutTimeSource { get; private set; }

        internal AcwControlSource ProgrammerFixtureOverlapSource { get; private set; }

        internal AcwControlSource ProgrammerMoveInDarkFadeSource { get; private set; }

        internal AcwControlSource ProgrammerMoveInDarkDelaySource { get; private set; }

        /// <summary>
        /// Each blind query reads the nested instance through Blind, so on an object without blind
        /// information it throws rather than returning false.
        /// </summary>
        internal bool PlaybackCueTimeInBlindProgrammer => Blind.IsPlaybackCueTimeInProgrammer;

        internal bool IsBlindFadeTimeInProgrammer => Blind.IsFadeTimeInProgrammer;
        
        internal bool IsBlindDelayTimeInProgrammer => Blind.IsDelayTimeInProgrammer;
        
        internal bool IsBlindFadeOutTimeInProgrammer => Blind.IsFadeOutTimeInProgrammer;
        
        internal bool IsBlindDelayOutTimeInProgrammer => Blind.IsDelayOutTimeInProgrammer;

        internal bool IsBlindFixtureOverlapInProgrammer => Blind.IsFixtureOverlapInProgrammer;

        internal bool IsBlindMoveInDarkFadeInProgrammer => Blind.IsMoveInDarkFadeInProgrammer;
        
        internal bool IsBlindMoveInDarkDelayInProgrammer => Blind.IsMoveInDarkDelayInProgrammer;

        /// <summary>
        /// Turns a missing blind instance into InvalidOperationException with a clear message
        /// instead of a NullReferenceException at the caller.
        /// </summary>
        ProgrammerCueTimeSourceProperties Blind
        {
            get
            {
                if (blind == null)
                {
                    throw new System.InvalidOperationException("Blind information is not set.");
                }
                return blind;
            }
        }
    }
}
