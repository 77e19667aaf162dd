/*
 * Captures, for one playback cue, the control source of each of its seven timing values (fade,
 * delay, fade out, delay out, fixture overlap and the two move-in-dark times) and reports whether
 * each one comes from the programmer. The sources are read once at construction and kept with
 * private setters, so later changes to the cue information are not reflected. An optional second
 * snapshot built from blind cue information backs the IsBlind properties through Blind, which only
 * works on instances made with the two-argument constructor.
 */
using System;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Programmer
{
	internal class ProgrammerCueTimeSourceProperties
	{
		/// <summary>
		/// Snapshot of the blind cue information; null when the one-argument constructor was used.
		/// </summary>
		private readonly ProgrammerCueTimeSourceProperties blind;

		internal ProgrammerCueTimeSourceProperties(PlaybackCueInformation info, PlaybackCueInformation blindInfo)
		{
			// Built with the one-argument constructor, so the blind snapshot has no blind of its
			// own and its Blind-based properties would throw.
			this.blind = new ProgrammerCueTimeSourceProperties(blindInfo);
			this.ProgrammerFadeTimeSource = info.Fade.Source;
			this.ProgrammerDelayTimeSource = info.Delay.Source;
			this.ProgrammerFadeOutTimeSource = info.FadeOut.Source;
			this.ProgrammerDelayOutTimeSource = info.DelayOut.Source;
			this.ProgrammerFixtureOverlapSource = info.FixtureOverlap.Source;
			this.ProgrammerMoveInDarkFadeSource = info.MoveInDarkFade.Source;
			this.ProgrammerMoveInDarkDelaySource = info.MoveInDarkDelay.Source;
		}

		internal ProgrammerCueTimeSourceProperties(PlaybackCueInformation info)
		{
			// Without blind data, every Blind-based property on this instance throws
			// InvalidOperationException.
			this.blind = null;
			this.ProgrammerFadeTimeSource = info.Fade.Source;
			this.ProgrammerDelayTimeSource = info.Delay.Source;
			this.ProgrammerFadeOutTimeSource = info.FadeOut.Source;
			this.ProgrammerDelayOutTimeSource = info.DelayOut.Source;
			this.ProgrammerFixtureOverlapSource = info.FixtureOverlap.Source;
			this.ProgrammerMoveInDarkFadeSource = info.MoveInDarkFade.Source;
			this.ProgrammerMoveInDarkDelaySource = info.MoveInDarkDelay.Source;
		}

		internal bool IsPlaybackCueTimeInProgrammer
		{
			get
			{
				// The non-short-circuit | evaluates all seven flags, and the result is true when
				// any one timing value comes from the programmer. For example, if only delay out
				// is in the programmer, the result is still true.
				return
					this.IsFadeTimeInProgrammer |
					this.IsDelayTimeInProgrammer |
					this.IsFadeOutTimeInProgrammer |
					this.IsDelayOutTimeInProgrammer |
					this.IsFixtureOverlapInProgrammer |
					this.IsMoveInDarkFadeInProgrammer |
					this.IsMoveInDarkDelayInProgrammer;
			}
		}

		/// <summary>
		/// HasFlag tests for the Programmer bits, so a source that also carries other flags still
		/// counts as in the programmer.
		/// </summary>
		internal bool IsFadeTimeInProgrammer { get { return this.ProgrammerFadeTimeSource.HasFlag(AcwControlSource.Programmer); } }

		internal bool IsDelayTimeInProgrammer { get { return this.ProgrammerDelayTimeSource.HasFlag(AcwControlSource.Programmer); } }

		internal bool IsFadeOutTimeInProgrammer
		{
			get { return this.ProgrammerFadeOutTimeSource.HasFlag(AcwControlSource.Programmer); }
		}

		internal bool IsDelayOutTimeInProgrammer { get { return this.ProgrammerDelayOutTimeSource.HasFlag(AcwControlSource.Programmer); } }

		internal bool IsFixtureOverlapInProgrammer
		{
			get { return this.ProgrammerFixtureOverlapSource.HasFlag(AcwControlSource.Programmer); }
		}

		internal bool IsMoveInDarkFadeInProgrammer
		{
			get { return this.ProgrammerMoveInDarkFadeSource.HasFlag(AcwControlSource.Programmer); }
		}

		internal bool IsMoveInDarkDelayInProgrammer
		{
			get { return this.ProgrammerMoveInDarkDelaySource.HasFlag(AcwControlSource.Programmer); }
		}

		internal AcwControlSource ProgrammerFadeTimeSource { get; private set; }
		internal AcwControlSource ProgrammerDelayTimeSource { get; private set; }
		internal AcwControlSource ProgrammerFadeOutTimeSource { get; private set; }
		internal AcwControlSource ProgrammerDelayOutTimeSource { get; private set; }
		internal AcwControlSource ProgrammerFixtureOverlapSource { get; private set; }
		internal AcwControlSource ProgrammerMoveInDarkFadeSource { get; private set; }
		internal AcwControlSource ProgrammerMoveInDarkDelaySource { get; private set; }

		/// <summary>
		/// Each IsBlind property below runs the same check on the blind snapshot and throws if no
		/// blind snapshot was supplied.
		/// </summary>
		internal bool PlaybackCueTimeInBlindProgrammer { get { return this.Blind.IsPlaybackCueTimeInProgrammer; } }

		internal bool IsBlindFadeTimeInProgrammer { get { return this.Blind.IsFadeTimeInProgrammer; } }

		internal bool IsBlindDelayTimeInProgrammer { get { return this.Blind.IsDelayTimeInProgrammer; } }

		internal bool IsBlindFadeOutTimeInProgrammer { get { return this.Blind.IsFadeOutTimeInProgrammer; } }

		internal bool IsBlindDelayOutTimeInProgrammer { get { return this.Blind.IsDelayOutTimeInProgrammer; } }

		internal bool IsBlindFixtureOverlapInProgrammer { get { return this.Blind.IsFixtureOverlapInProgrammer; } }

		internal bool IsBlindMoveInDarkFadeInProgrammer { get { return this.Blind.IsMoveInDarkFadeInProgrammer; } }

		internal bool IsBlindMoveInDarkDelayInProgrammer { get { return this.Blind.IsMoveInDarkDelayInProgrammer; } }

		private ProgrammerCueTimeSourceProperties Blind
		{
			get
			{
				// Guards instances built with the one-argument constructor, turning a null
				// reference into a clear InvalidOperationException.
				if (this.blind == null) {
					throw new InvalidOperationException("Blind information is not set.");
				}
				return this.blind;
			}
		}
	}
}
