/*
 * Holds what the screen shows for one player and lets bound views refresh. Each setter stores the
 * new value and raises OnPropertyChanged only when it differs from the old one, so repeated
 * identical updates trigger no redraw. Lists are compared by reference, not by content, so the
 * caller must decide whether new data really differs before assigning it. Setting CurrentTime also
 * recomputes RemainingTime from TotalTime, so TotalTime should be set first when both change.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Info;
using LXProtocols.TCNet;
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.Controls
{
    public class PioneerCDJViewModel : ViewModelBase
    {
        private int cdjNumber = 0;
        /// <summary>
        /// Raw state object for this player. Unlike the other properties, replacing it raises no
        /// change notification, so bindings to Info are not refreshed when it changes.
        /// </summary>
        public PioneerDJPlayerStateInfo Info { get; set; }
        /// <summary>
        /// Player slot number, which the control also matches against its master player id to pick
        /// MasterCDJ.
        /// </summary>
        public int CDJNumber
        {
            get => cdjNumber;
            set
            {
                if (cdjNumber != value)
                {
                    cdjNumber = value;
                    OnPropertyChanged(nameof(CDJNumber));
                }
            }
        }
        private string trackName = "";
        public string TrackName
        {
            get => trackName;
            set
            {
                if (trackName != value)
                {
                    trackName = value;
                    OnPropertyChanged(nameof(TrackName));
                }
            }
        }
        private int bpm = 0;
        public int BPM
        {
            get => bpm;
            set
            {
                if (bpm != value)
                {
                    bpm = value;
                    OnPropertyChanged(nameof(BPM));
                }
            }
        }
        /// <summary>
        /// Starts as an empty array rather than null, so a bound view can enumerate it before any
        /// data arrives.
        /// </summary>
        private IList<byte> smallWaveform = new byte[] { };
        public IList<byte> SmallWaveform
        {
            get => smallWaveform;
            set
            {
                // This is a reference comparison: assigning a different list holding the same
                // bytes still raises a change.
                if (smallWaveform != value)
                {
                    smallWaveform = value;
                    OnPropertyChanged(nameof(SmallWaveform));
                }
            }
        }

        private IList<byte> bigWaveform = new byte[] { };
        public IList<byte> BigWaveform
        {
            get => bigWaveform;
            set
            {
                if (bigWaveform != value)
                {
                    bigWaveform = value;
                    OnPropertyChanged(nameof(BigWaveform));
                }
            }
        }


        /// <summary>
        /// Also starts empty; the control replaces it only when the incoming beat data differs in
        /// length or content.
        /// </summary>
        private IList<AcwBeatData> beatData = new AcwBeatData[] { };
        public IList<AcwBeatData> BeatData
        {
            get => beatData;
            set
            {
                if (beatData != value)
                {
                    beatData = value;
                    OnPropertyChanged(nameof(BeatData));
                }
            }
        }

        private TimeSpan currentTime = TimeSpan.Zero;
        public TimeSpan CurrentTime
        {
            get => currentTime;
            set
            {
                if (currentTime != value)
                {
                    currentTime = value;
                    // Uses whatever TotalTime holds at this moment, e.g. a total of 5:00 and a
                    // current time of 1:30 give 3:30. Changing TotalTime alone later does not
                    // recompute it. RemainingTime raises its own notification before CurrentTime
                    // does.
                    RemainingTime = TotalTime - currentTime;
                    OnPropertyChanged(nameof(CurrentTime));
                }
            }
        }

        private TimeSpan remainingTime = TimeSpan.Zero;
        public TimeSpan RemainingTime
        {
            get => remainingTime;
            set
            {
                if (remainingTime != value)
                {
                    remainingTime = value;
                    OnPropertyChanged(nameof(RemainingTime));
                }
            }
        }

        private TimeSpan totalTime = TimeSpan.Zero;
        public TimeSpan TotalTime
        {
            get => totalTime;
            set
            {
                if (totalTime != value)
                {
                    totalTime = value;
                    OnPropertyChanged(nameof(TotalTime));
                }
            }
        }

        private bool syncMaster = false;
        public bool SyncMaster
        {
            get => syncMaster;
            set
            {
                if (syncMaster != value)
                {
                    syncMaster = value;
                    OnPropertyChanged(nameof(SyncMaster));
                }
            }
        }

        /// <summary>
        /// Starts as Unknown, which is the same state the control's player filter drops.
        /// </summary>
        private DeckState deckState = DeckState.Unknown;
        public DeckState DeckState
        {
            get => deckState;
            set
            {
                if (deckState != value)
                {
                    deckState = value;
                OnPropertyChanged(nameof(DeckState));
                }
            }
        }
    }
}
