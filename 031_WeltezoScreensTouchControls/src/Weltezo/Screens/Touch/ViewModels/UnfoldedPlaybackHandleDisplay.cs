/*
 * View model for one unfolded playback step, read from UnfoldedPlaybackStepInfo. FillStateInfo
 * takes the cue number and legend from the playback part of the info's unfold pair, falling back
 * to the legend "Cue", and refreshes fade times. Those fade times use the pair's cue through
 * TimesDisplayCue. OnInfoUpdated copies the handle's Active flag before the base update runs.
 * CueNumber, FirstShapeName and CueProgress notify only on change, while SourceHandle sets its
 * field without notifying.
 */
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using System;

namespace Weltezo.Screens.Touch.ViewModels
{
    public class UnfoldedPlaybackHandleDisplay : PlaybackHandleViewModel
    {
        /// <summary>
        /// Legend used when the unfolded playback has no name.
        /// </summary>
        private const string DefaultLegendName = "Cue";
        private float cueNumber;
        private Handle sourceHandle;
        private int cueProgress;

        private string firstShapeName = "";
        public UnfoldedPlaybackHandleDisplay()
        {
            
        }

        public float CueNumber
        {
            get
            {
                return this.cueNumber;
            }
            set
            {
                if (this.cueNumber != value)
                {
                    this.cueNumber = value;
                    this.OnPropertyChanged("CueNumber");
                }
            }
        }

        public Handle SourceHandle
        {
            get { return this.sourceHandle; }
            set
            {
                // Sets the field without a change notification, so bindings to SourceHandle are
                // not refreshed.
                this.sourceHandle = value;
            }
        }

        public String FirstShapeName
        {
            get
            {
                return firstShapeName;
            }
            set
            {
                if (firstShapeName != value)
                {
                    firstShapeName = value;
                    this.OnPropertyChanged("FirstShapeName");
                }
            }
        }
        public int CueProgress
        {
            get
            {
                return this.cueProgress;
            }
            set
            {
                if (cueProgress != value)
                {
                    // Stored as given, with no clamping to 0..100 as
                    // SteppedPlaybackHandleViewModel does.
                    this.cueProgress = value;
                    this.OnPropertyChanged("CueProgress");
                }
            }
        }

        protected Weltezo.Titan.Controllers.Info.UnfoldedPlaybackStepInfo Info
        {
            get
            {
                // Null when the base info is not UnfoldedPlaybackStepInfo.
                return base.Info as UnfoldedPlaybackStepInfo;
            }
        }

        protected override void OnInfoUpdated()
        {
            // With no handle, Active keeps its previous value.
            if (Handle != null)
            {
                this.Active = Handle.Active;
            }
            base.OnInfoUpdated();
        }

        protected override PlaybackCueInformation TimesDisplayCue
        {
            get
            {
                // Null when there is no unfold pair.
                return this.Info.UnfoldInfoPair?.Cue;
            }
        }

        protected override void FillStateInfo()
        {
            PlaybackUnfoldedPairInformation unfoldedInformationPair = this.Info.UnfoldInfoPair;
            if (unfoldedInformationPair != null)
            {
                PlaybackUnfoldedInformation unfoldedPlaybackInformation = unfoldedInformationPair.Playback;
                if (unfoldedPlaybackInformation != null)
                {
                    this.CueNumber = unfoldedPlaybackInformation.CueNumber;

                    // A null or empty name gives the legend "Cue".
                    Legend = !string.IsNullOrEmpty(unfoldedPlaybackInformation.Name) ? unfoldedPlaybackInformation.Name : DefaultLegendName;
                }

                // Runs whenever the pair exists, even if its playback part is null; with no pair,
                // fade times are not refreshed.
                this.FillFadeTimes();
            }
            base.FillStateInfo();

        }

    }
}
