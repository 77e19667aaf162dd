namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// Palette handle view model with support for mapping counts.
    /// </summary>
    public class ImportPaletteHandleViewModel : PaletteHandleViewModel
    {
        private int totalFixtures;
        private int mappedFixtures;
        private string mappingDisplay;

        /// <summary>
        /// Gets or sets the total fixture count.
        /// </summary>
        public int TotalFixtures
        {
            get => this.totalFixtures;
            set
            {
                // There is no equality check, so every assignment recomputes MappingDisplay.
                // MappingDisplay raises a change only when its text differs.
                this.totalFixtures = value;
                this.UpdateMappingDisplay();
            }
        }

        /// <summary>
        /// Gets or sets the mapped fixture count.
        /// </summary>
        public int MappedFixtures
        {
            get => this.mappedFixtures;
            set
            {
                this.mappedFixtures = value;
                this.UpdateMappingDisplay();
            }
        }

        /// <summary>
        /// Gets or sets the mapped display string.
        /// </summary>
        public string MappingDisplay
        {
            get => this.mappingDisplay;
            set
            {
                if (this.mappingDisplay != value)
                {
                    this.mappingDisplay = value;
                    this.OnPropertyChanged(nameof(this.MappingDisplay));
                }
            }
        }

        private void UpdateMappingDisplay()
        {
            // A zero total hides the count. Otherwise 3 mapped out of 12 shows "3 of 12".
            if (this.TotalFixtures != 0)
            {
                this.MappingDisplay = string.Format("{0} of {1}", this.MappedFixtures, this.TotalFixtures);
            }
            else
            {
                this.MappingDisplay = string.Empty;
            }
        }
    }
}
