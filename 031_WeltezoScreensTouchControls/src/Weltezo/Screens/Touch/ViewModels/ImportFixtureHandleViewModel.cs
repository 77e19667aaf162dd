using System;
using System.Linq;

namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// Fixture patch view model for show import that shows whether the fixture is mapped and the
    /// user numbers it maps to.
    /// </summary>
    public class ImportFixtureHandleViewModel : FixtureGenericPatchViewModel
    {
        private bool mapped;
        private string mappedUserNumbers = string.Empty;

        public ImportFixtureHandleViewModel()
        {

        }

        /// <summary>
        /// Updates local properties when information has changed.
        /// </summary>
        public void OnImportMappingUpdated(object sender, System.EventArgs e)
        {
            // Nothing is updated when there is no handle.
            if (this.ImportFixtureHandle != null)
            {
                this.Mapped = this.ImportFixtureHandle.IsMapped;
                if (this.Mapped)
                {
                    var mappedUserNosString = string.Empty;
                    // A null or empty list gives an empty string. Otherwise the numbers are sorted
                    // ascending and joined with commas and no spaces.
                    if (this.ImportFixtureHandle.MappedUserNumbers != null && this.ImportFixtureHandle.MappedUserNumbers.Count > 0)
                    {
                        mappedUserNosString = string.Join(",", this.ImportFixtureHandle.MappedUserNumbers.OrderBy(n => n));
                    }
                    this.MappedUserNumbers = mappedUserNosString;
                }
                else
                {
                    this.MappedUserNumbers = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the fixture is mapped.
        /// </summary>
        public bool Mapped
        {
            get => this.mapped;
            set
            {
                if (this.mapped != value)
                {
                    this.mapped = value;
                    this.OnPropertyChanged(nameof(this.Mapped));
                }
            }
        }

        /// <summary>
        /// Gets or sets the string list of mapped fixture user numbers.
        /// </summary>
        public string MappedUserNumbers
        {
            get => this.mappedUserNumbers;
            set
            {
                if (this.mappedUserNumbers != value)
                {
                    this.mappedUserNumbers = value;
                    this.OnPropertyChanged(nameof(this.MappedUserNumbers));
                }
            }
        }

        /// <summary>
        /// This is a direct cast, so it throws if Handle is some other type and yields null when
        /// Handle is null.
        /// </summary>
        private Titan.Controllers.Handles.Custom.ImportFixtureHandle ImportFixtureHandle => (Titan.Controllers.Handles.Custom.ImportFixtureHandle)this.Handle;

        /// <summary>
        /// Add event handlers to read updates from info.
        /// </summary>
        protected override void AddInfoEventHandlers()
        {
            base.AddInfoEventHandlers();
            // Added and removed together with the info handlers, so the handle stops calling this
            // view model once the handlers are removed.
            this.ImportFixtureHandle.ImportMappingChanged += this.OnImportMappingUpdated;
        }

        /// <summary>
        /// Remove event handlers to read updates from info.
        /// </summary>
        protected override void RemoveInfoEventHandlers()
        {
            base.RemoveInfoEventHandlers();
            this.ImportFixtureHandle.ImportMappingChanged -= this.OnImportMappingUpdated;
        }
    }
}
