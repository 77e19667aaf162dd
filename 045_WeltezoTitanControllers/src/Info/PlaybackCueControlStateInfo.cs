/*
 * Holds a playback cue control's information plus value, delay and fade palette references. Each
 * palette setter moves the PaletteCueUpdated subscription from the old palette to the new one, so
 * cue updates from the palettes currently assigned are re-raised as PaletteUpdated with this item
 * as sender. ControlInfo is a read-only view of PlaybackCueControlInfo for IControlStateInfo.
 */
namespace Weltezo.Titan.Controllers.Info
{
    using System;
    using System.Collections.Generic;
    using Weltezo.Acw.Titan;

    public class PlaybackCueControlStateInfo : BasePlaybackStateInfo, IControlStateInfo
    {
        private Weltezo.Acw.Titan.PlaybackCueControlInformation playbackCueControlInfo;
        private PaletteStateInfo valuePalette;
        private PaletteStateInfo delayPalette;
        private PaletteStateInfo fadePalette;
        /// <summary>
        /// Not initialised, so Functions is null until a caller assigns it.
        /// </summary>
        private Dictionary<int, Weltezo.Acw.Titan.FixtureControlFunctionInformation> functions;

        public Weltezo.Acw.Titan.PlaybackCueControlInformation PlaybackCueControlInfo
        {
            get { return playbackCueControlInfo; }
            set
            {
                this.playbackCueControlInfo = value;
            }
        }

        public PaletteStateInfo ValuePalette
        {
            get { return this.valuePalette; }
            set
            {
                // Unsubscribing before replacing stops a removed palette from still raising
                // updates into this item. One palette placed in two slots is subscribed twice, and
                // each of its updates is forwarded twice.
                if (this.valuePalette != null)
                {
                    this.valuePalette.PaletteCueUpdated -= OnPaletteUpdated;
                }

                this.valuePalette = value;

                if (this.valuePalette != null)
                {
                    this.valuePalette.PaletteCueUpdated += OnPaletteUpdated;
                }
            }
        }

        public PaletteStateInfo DelayPalette
        {
            get { return this.delayPalette; }
            set
            {
                if (this.delayPalette != null)
                {
                    this.delayPalette.PaletteCueUpdated -= OnPaletteUpdated;
                }

                this.delayPalette = value;

                if (this.delayPalette != null)
                {
                    this.delayPalette.PaletteCueUpdated += OnPaletteUpdated;
                }
            }
        }

        public PaletteStateInfo FadePalette
        {
            get { return this.fadePalette; }
            set
            {
                if (this.fadePalette != null)
                {
                    this.fadePalette.PaletteCueUpdated -= OnPaletteUpdated;
                }

                this.fadePalette = value;

                if (this.fadePalette != null)
                {
                    this.fadePalette.PaletteCueUpdated += OnPaletteUpdated;
                }
            }

        }

        public event EventHandler<PlaybackCueStateInfo.CueUpdatedEventArgs> PaletteUpdated;

        /// <summary>
        /// Swaps the sender for this item and passes the cue arguments on unchanged.
        /// </summary>
        private void OnPaletteUpdated(object sender, PlaybackCueStateInfo.CueUpdatedEventArgs args)
        {
            if (PaletteUpdated != null)
            {
                PaletteUpdated(this, args);
            }
        }

        #region IControlStateInfo members

        public Weltezo.Acw.Titan.FixtureControlInformation ControlInfo 
        { 
            // Has no setter; changing it means assigning PlaybackCueControlInfo.
            get { return this.PlaybackCueControlInfo; } 
        }

        public Dictionary<int, FixtureControlFunctionInformation> Functions
        {
            get { return this.functions; }
            set
            {
                this.functions = value;
            }
        }
        #endregion IControlStateInfo members
    }
}
