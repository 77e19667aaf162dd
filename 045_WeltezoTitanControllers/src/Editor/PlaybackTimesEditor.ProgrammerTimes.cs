/*
 * Keeps the programmer cue's timing menu properties in step with the playback model. Each menu
 * property has a getter and setter pair over its backing menu value, and a handler tied to it by
 * the name in its MenuPropertyChanged attribute. A handler acts only on a change whose author is
 * not Owner, and sends the new value to Playbacks on the selected programmer cue or programmer.
 * FillProgrammerProperties writes the release time with Owner as author, and a change raised with
 * that author fails the handler's guard, so filling the menu is not sent back to the model. The
 * cue handlers first get a transaction token from Session, then pass that same token to each
 * Playbacks call they make.
 */
using System;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using System.Diagnostics.CodeAnalysis;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Personality;

namespace Weltezo.Titan.Controllers.Editor
{
    public partial class PlaybackTimesEditor : CueEditorItem, IPlaybackSelectionClient
    {
        /// <summary>
        /// Loads the release time shown in the menu from the given state, using Owner credentials
        /// so that ProgrammerReleaseTime_ValueChanged drops the resulting change.
        /// </summary>
        protected void FillProgrammerProperties(PlaybackStateInfo info)
        {
            if (info.PlaybackInfo != null)
            {
                this.programmerReleaseTime.SetValue(info.PlaybackInfo.ReleaseTime, MenuPropertyAuthorCredentials.Owner);
            }
            else
            {
                // With no PlaybackInfo there is no release time to read, so the menu shows
                // AcwTimeSpan.Global instead.
                this.programmerReleaseTime.SetValue(AcwTimeSpan.Global, MenuPropertyAuthorCredentials.Owner);
            }
        }

        /// <summary>
        /// Reads and writes the menu property's Value directly; the attribute on the next handler
        /// binds its change event by this property's name.
        /// </summary>
        public AcwTimeSpan ProgrammerCueDelayInTime
        {
            get
            {
                return this.programmerCueDelayInTime.Value;
            }

            set
            {
                this.programmerCueDelayInTime.Value = value;
            }
        }

        /// <summary>
        /// Sends a delay-in edit made in the menu to the selected programmer cue.
        /// </summary>
        [MenuPropertyChanged("ProgrammerCueDelayInTime", "Set Programmer Delay In Time")]
        protected void ProgrammerCueDelayInTime_ValueChanged(object sender, System.EventArgs args)
        {
            // The as-cast gives null for any other EventArgs type, and the guard below then skips
            // that call.
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            // All three checks must pass: typed arguments, an author other than Owner, and a
            // non-null value, because the casts below would throw on null.
            if (actionArgs != null && actionArgs.Author != MenuPropertyAuthorCredentials.Owner && actionArgs.NewValue != null)
            {
                // The token is keyed by the cue's TitanId and the name "Delay", and it is passed
                // to every Playbacks call in this edit.
                AcwTransactionToken theToken = this.Session.CreatePropertyEditToken(this.SelectedProgrammerCue.TitanId, "Delay");

                // UseOther only switches DelaySource to PropertyOverride with the flag true; no
                // delay value is written in this case.
                if ((AcwTimeSpan)actionArgs.NewValue == AcwTimeSpan.UseOther)
                {
                    // Source Set to Other !
                    this.Playbacks.UpdateCueControlSource(theToken, "DelaySource", AcwControlSource.PropertyOverride, this.SelectedProgrammerCue, true);
                }
                else if ((AcwTimeSpan)actionArgs.NewValue == AcwTimeSpan.UseDefault)
                {
                    // Source Set to Default !
                    this.Playbacks.UpdateCueControlSource(theToken, "DelaySource", AcwControlSource.Recorded, this.SelectedProgrammerCue, false);
                }
                else
                {
                    // Specific value !
                    this.Playbacks.UpdateCueControlSource(theToken, "DelaySource", AcwControlSource.Recorded, this.SelectedProgrammerCue, false);
                    // For a specific value, DelaySource is first set back to Recorded and then the
                    // value is written, so a cue that was on PropertyOverride ends up using the
                    // new delay. For example, entering 2 seconds gives DelaySource Recorded, then
                    // Delay 2 s.
                    this.Playbacks.UpdatePlaybackCueProperty(theToken, this.SelectedProgrammerCue, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Delay, (AcwTimeSpan)actionArgs.NewValue));
                }
            }
        }

        public AcwTimeSpan ProgrammerCueFadeInTime
        {
            get
            {
                return this.programmerCueFadeInTime.Value;
            }

            set
            {
                this.programmerCueFadeInTime.Value = value;
            }
        }

        /// <summary>
        /// Same flow as the delay-in handler, for the cue's fade-in time.
        /// </summary>
        [MenuPropertyChanged("ProgrammerCueFadeInTime", "Set Programmer Fade In Time")]
        protected void ProgrammerCueFadeInTime_ValueChanged(object sender, System.EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            if (actionArgs != null && actionArgs.Author != MenuPropertyAuthorCredentials.Owner && actionArgs.NewValue != null)
            {
                // The token uses the name "Fade", and its control source is FadeSource.
                AcwTransactionToken theToken = this.Session.CreatePropertyEditToken(this.SelectedProgrammerCue.TitanId, "Fade");

                if ((AcwTimeSpan)actionArgs.NewValue == AcwTimeSpan.UseOther)
                {
                    // Source Set to Other !
                    this.Playbacks.UpdateCueControlSource(theToken, "FadeSource", AcwControlSource.PropertyOverride, this.SelectedProgrammerCue, true);
                }
                else if ((AcwTimeSpan)actionArgs.NewValue == AcwTimeSpan.UseDefault)
                {
                    // Source Set to default !
                    this.Playbacks.UpdateCueControlSource(theToken, "FadeSource", AcwControlSource.Recorded, this.SelectedProgrammerCue, false);
                }
                else
                {
                    // Specific value !
                    this.Playbacks.UpdateCueControlSource(theToken, "FadeSource", AcwControlSource.Recorded, this.SelectedProgrammerCue, false);
                    // The source is reset to Recorded before the fade value is written, as in the
                    // delay-in handler.
                    this.Playbacks.UpdatePlaybackCueProperty(theToken, this.SelectedProgrammerCue, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.Fade, (AcwTimeSpan)actionArgs.NewValue));
                }
            }
        }

        public AcwTimeSpan ProgrammerCueDelayOutTime
        {
            get
            {
                return this.programmerCueDelayOutTime.Value;
            }

            set
            {
                this.programmerCueDelayOutTime.Value = value;
            }
        }

        /// <summary>
        /// Same flow as the delay-in handler, for the cue's delay-out time.
        /// </summary>
        [MenuPropertyChanged("ProgrammerCueDelayOutTime", "Set Programmer Delay Out Time")]
        protected void ProgrammerCueDelayOutTime_ValueChanged(object sender, System.EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            if (actionArgs != null && actionArgs.Author != MenuPropertyAuthorCredentials.Owner && actionArgs.NewValue != null)
            {
                // The token uses the name "DelayOut", and the source changed is DelayOutSource.
                AcwTransactionToken theToken = this.Session.CreatePropertyEditToken(this.SelectedProgrammerCue.TitanId, "DelayOut");

                if ((AcwTimeSpan)actionArgs.NewValue == AcwTimeSpan.UseOther)
                {
                    // Source Set to Other !
                    this.Playbacks.UpdateCueControlSource(theToken, "DelayOutSource", AcwControlSource.PropertyOverride, this.SelectedProgrammerCue, true);
                }
                else if ((AcwTimeSpan)actionArgs.NewValue == AcwTimeSpan.UseDefault)
                {
                    // Source Set to Default !
                    this.Playbacks.UpdateCueControlSource(theToken, "DelayOutSource", AcwControlSource.Recorded, this.SelectedProgrammerCue, false);
                }
                else
                {
                    // Specific value !
                    this.Playbacks.UpdateCueControlSource(theToken, "DelayOutSource", AcwControlSource.Recorded, this.SelectedProgrammerCue, false);
                    // Only this branch writes the DelayOut value; the UseOther and UseDefault
                    // branches change only the source.
                    this.Playbacks.UpdatePlaybackCueProperty(theToken, this.SelectedProgrammerCue, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.DelayOut, (AcwTimeSpan)actionArgs.NewValue));
                }
            }
        }

        public AcwTimeSpan ProgrammerCueFadeOutTime
        {
            get
            {
                return this.programmerCueFadeOutTime.Value;
            }

            set
            {
                this.programmerCueFadeOutTime.Value = value;
            }
        }

        /// <summary>
        /// Same flow as the delay-in handler, for the cue's fade-out time.
        /// </summary>
        [MenuPropertyChanged("ProgrammerCueFadeOutTime", "Set Programmer Fade Out Time")]
        protected void ProgrammerCueFadeOutTime_ValueChanged(object sender, System.EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            if (actionArgs != null && actionArgs.Author != MenuPropertyAuthorCredentials.Owner && actionArgs.NewValue != null)
            {
                // The token uses the name "FadeOut", paired with FadeOutSource.
                AcwTransactionToken theToken = this.Session.CreatePropertyEditToken(this.SelectedProgrammerCue.TitanId, "FadeOut");

                if ((AcwTimeSpan)actionArgs.NewValue == AcwTimeSpan.UseOther)
                {
                    // Source Set to Other !
                    this.Playbacks.UpdateCueControlSource(theToken, "FadeOutSource", AcwControlSource.PropertyOverride, this.SelectedProgrammerCue, true);
                }
                else if ((AcwTimeSpan)actionArgs.NewValue == AcwTimeSpan.UseDefault)
                {
                    // Source Set to Default !
                    this.Playbacks.UpdateCueControlSource(theToken, "FadeOutSource", AcwControlSource.Recorded, this.SelectedProgrammerCue, false);
                }
                else
                {
                    // Specific value !
                    this.Playbacks.UpdateCueControlSource(theToken, "FadeOutSource", AcwControlSource.Recorded, this.SelectedProgrammerCue, false);
                    // The source is set to Recorded before FadeOut is written, so the new value is
                    // the one in use.
                    this.Playbacks.UpdatePlaybackCueProperty(theToken, this.SelectedProgrammerCue, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.FadeOut, (AcwTimeSpan)actionArgs.NewValue));
                }
            }
        }

        /// <summary>
        /// Unlike the times, the overlap is a float, and its handler matches plain numbers instead
        /// of AcwTimeSpan members.
        /// </summary>
        public float ProgrammerCueFixtureOverlap
        {
            get
            {
                return this.programmerCueFixtureOverlap.Value;
            }

            set
            {
                this.programmerCueFixtureOverlap.Value = value;
            }
        }

        /// <summary>
        /// Same flow as the time handlers, but NewValue is unboxed to float, so a value boxed as
        /// any other type throws InvalidCastException.
        /// </summary>
        [MenuPropertyChanged("ProgrammerCueFixtureOverlap", "Set Fixture Overlap")]
        protected void ProgrammerCueFixtureOverlap_ValueChanged(object sender, System.EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            if (actionArgs != null && actionArgs.Author != MenuPropertyAuthorCredentials.Owner && actionArgs.NewValue != null)
            {
                AcwTransactionToken theToken = this.Session.CreatePropertyEditToken(this.SelectedProgrammerCue.TitanId, "FixtureOverlap");

                // Exactly -5f takes the PropertyOverride branch with the flag true, and exactly
                // -6f takes the Recorded branch with no value written. These are exact float
                // equality tests, so a nearby value such as -5.0001f falls through to the
                // specific-value branch.
                if ((float)actionArgs.NewValue == -5f)
                {
                    // Source Set to Other !
                    this.Playbacks.UpdateCueControlSource(theToken, "FixtureOverlapSource", AcwControlSource.PropertyOverride, this.SelectedProgrammerCue, true);
                }
                else if ((float)actionArgs.NewValue == -6f)
                {
                    // Source Set to Default !
                    this.Playbacks.UpdateCueControlSource(theToken, "FixtureOverlapSource", AcwControlSource.Recorded, this.SelectedProgrammerCue, false);
                }
                else
                {
                    // Specific value !
                    this.Playbacks.UpdateCueControlSource(theToken, "FixtureOverlapSource", AcwControlSource.Recorded, this.SelectedProgrammerCue, false);
                    // Any other float, for example 50, resets FixtureOverlapSource to Recorded and
                    // then writes 50 as FixtureOverlap.
                    this.Playbacks.UpdatePlaybackCueProperty(theToken, this.SelectedProgrammerCue, new TitanProperty<PlaybackCueProperties>(PlaybackCueProperties.FixtureOverlap, (float)actionArgs.NewValue));
                }
            }
        }

        public AcwTimeSpan ProgrammerReleaseTime
        {
            get
            {
                return this.programmerReleaseTime.Value;
            }

            set
            {
                this.programmerReleaseTime.Value = value;
            }
        }

        /// <summary>
        /// Release time belongs to the programmer itself, not to its selected cue.
        /// </summary>
        [MenuPropertyChanged("ProgrammerReleaseTime", "Set Programmer Release Time")]
        protected void ProgrammerReleaseTime_ValueChanged(object sender, System.EventArgs args)
        {
            ActionParameterChangedEventArgs actionArgs = args as ActionParameterChangedEventArgs;

            // Same guard as the cue handlers, so the Owner-authored value from
            // FillProgrammerProperties is not sent back.
            if (actionArgs != null && actionArgs.Author != MenuPropertyAuthorCredentials.Owner && actionArgs.NewValue != null)
            {
                // No token is created and no source is chosen here; whatever AcwTimeSpan arrives,
                // including special members, is written as ReleaseTime on the selected programmer.
                this.Playbacks.UpdatePlaybackProperty(this.SelectedProgrammer, new TitanProperty<PlaybackProperties>(PlaybackProperties.ReleaseTime, (AcwTimeSpan)actionArgs.NewValue));
            }
        }


        private delegate void CuePropertyHandler(CueProperties property);
    }
}
