/*
 * Reflects palette state as bindable properties: attribute mask, mode flags with a compact letter
 * string, and relevance to the current selection. OnInfoUpdated copies all three from
 * PaletteStateInfo only when both PaletteInfo and Cue are present, then runs the base update.
 * Relevance is also kept current between full updates by an event subscription that is added and
 * removed together with the base info handlers. FillUserNumber takes the user number from
 * PaletteInfo.
 */
namespace Weltezo.Screens.Touch.ViewModels
{
    using System;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Entities;
    using Weltezo.Titan.Controllers.Info;

    /// <summary>
    /// Palette Handle View Model.
    /// </summary>
    public class PaletteHandleViewModel : HandleViewModel
    {
        #region Private Fields

        /// <summary>
        /// Copied from the cue's AttributeGroups on each full info update.
        /// </summary>
        private AcwRecordMask attributeMask;
        private string paletteMode = string.Empty;
        private AcwPaletteMode mode;
        /// <summary>
        /// Three states: null until a value arrives, then true or false from RelevantToSelection.
        /// </summary>
        private bool? relevant;

        #endregion Private Fields

        #region Properties

        /// <summary>
        /// Gets or sets the attribute mask.
        /// </summary>
        public AcwRecordMask AttributeMask
        {
            get => this.attributeMask;
            set
            {
                if (this.attributeMask != value)
                {
                    this.attributeMask = value;
                    this.OnPropertyChanged(nameof(this.AttributeMask));
                }
            }
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        public AcwPaletteMode Mode
        {
            get => this.mode;
            set
            {
                // PaletteMode is rebuilt only when the flags actually change, so setting the same
                // mode twice raises nothing.
                if (this.mode != value)
                {
                    this.mode = value;

                    // Letters are appended in a fixed order: Intensity, then Position, then
                    // Colour. For example, Intensity|Colour gives "GN", and no matching flags
                    // gives an empty string.
                    var paletteString = string.Empty;

                    // Tests that every bit of the flag is set, not just any bit.
                    if ((this.mode & AcwPaletteMode.Intensity) == AcwPaletteMode.Intensity)
                    {
                        paletteString += "G";
                    }

                    if ((this.mode & AcwPaletteMode.Position) == AcwPaletteMode.Position)
                    {
                        paletteString += "S";
                    }

                    if ((this.mode & AcwPaletteMode.Colour) == AcwPaletteMode.Colour)
                    {
                        paletteString += "N";
                    }

                    this.PaletteMode = paletteString;
                }
            }
        }

        /// <summary>
        /// Gets or sets the palette mode.
        /// </summary>
        public string PaletteMode
        {
            get => this.paletteMode;
            set
            {
                if (this.paletteMode != value)
                {
                    this.paletteMode = value;
                    this.OnPropertyChanged(nameof(this.PaletteMode));
                }
            }
        }

        /// <summary>
        /// Gets or sets values indicating whether the palette is relevant to the current selection.
        /// </summary>
        public bool? Relevant
        {
            get => this.relevant;
            set
            {
                if (this.relevant != value)
                {
                    this.relevant = value;
                    this.OnPropertyChanged(nameof(this.Relevant));
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Add event handlers to read updates from info.
        /// </summary>
        protected override void AddInfoEventHandlers()
        {
            // Precondition: Info must be a PaletteStateInfo when handlers are added, or the cast
            // throws. Remove uses the same cast.
            base.AddInfoEventHandlers();
            ((PaletteStateInfo)this.Info).RelevantToSelectionChanged += this.PaletteHandleViewModel_RelevantToSelectionChanged;
        }

        /// <summary>
        /// Remove event handlers to read updates from info.
        /// </summary>
        protected override void RemoveInfoEventHandlers()
        {
            base.RemoveInfoEventHandlers();
            ((PaletteStateInfo)this.Info).RelevantToSelectionChanged -= this.PaletteHandleViewModel_RelevantToSelectionChanged;
        }

        private void PaletteHandleViewModel_RelevantToSelectionChanged(object sender, EventArgs e)
        {
            // Pattern match instead of a cast, so an event arriving after Info has changed type is
            // ignored.
            if (this.Info is PaletteStateInfo info)
            {
                this.Relevant = info.RelevantToSelection;
            }
        }

        /// <summary>
        /// Updates local properties when information has changed.
        /// </summary>
        protected override void OnInfoUpdated()
        {
            // If PaletteInfo or Cue is missing, all three properties keep their old values, but
            // the base update still runs.
            if (this.Info is PaletteStateInfo state && state.PaletteInfo != null && state.Cue != null)
            {
                this.AttributeMask = state.Cue.AttributeGroups;
                this.Mode = state.PaletteInfo.PaletteMode;
                this.Relevant = state.RelevantToSelection;
            }

            base.OnInfoUpdated();
        }

        /// <summary>
        /// Updates the user number.
        /// </summary>
        protected override void FillUserNumber()
        {
            // Has no else: without PaletteInfo, UserNumber is left unchanged, and the base user
            // number logic is not called.
            if (this.Info is PaletteStateInfo info && info.PaletteInfo != null)
            {
                this.UserNumber = info.PaletteInfo.UserNumber;
            }
        }

        #endregion Methods
    }
}
