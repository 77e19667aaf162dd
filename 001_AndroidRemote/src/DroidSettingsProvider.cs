using System;
using System.Collections.Generic;

using Weltezo.Acw.Titan.Show;
using Weltezo.Titan.Controllers;

namespace AndroidRemote
{
    /// <summary>
    /// Fixed settings for the tablet: nothing is loaded or saved, and the defaults are set here in
    /// code.
    /// </summary>
    class DroidSettingsProvider : IConsoleSettingsProvider
    {
        /// <summary>
        /// These defaults must match ResetToDefaults, which sets them again separately.
        /// </summary>
        AcwShowParts newShowOptions
            = AcwShowParts.SmartFixtureHandling |
              AcwShowParts.UserInterface |
              AcwShowParts.Director;

        #region Console Settings

        /// <summary>
        /// Roots of the A and B drives are hidden from browsing by default.
        /// </summary>
        IList<string> ignoreDrives = new List<string>(new string[] { "A:\\", "B:\\" });

        /// <summary>
        /// Specifies which options are used when creating new shows.
        /// </summary>
        public AcwShowParts NewShowOptions
        {
            get { return newShowOptions; }
            set
            {
                if (newShowOptions != value)
                {
                    newShowOptions = value;
                    OnConsoleSettingChanged();
                }
            }
        }

        /// <summary>
        /// Gets/sets the list of drives whose roots are denied access.
        /// </summary>
        public System.Collections.Generic.IList<string> IgnoreDrives
        {
            // Callers receive a read-only wrapper, so changes have to go through the setter; it is
            // a live view, not a copy.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<string>(this.ignoreDrives); }
            set
            {
                // Only a different list instance counts as a change; setting a list with the same
                // content still replaces it.
                if (this.ignoreDrives != value)
                {
                    this.ignoreDrives = value;
                    OnConsoleSettingChanged();
                }
            }
        }

        /// <summary>
        /// The console's default; the tablet has no UPS of its own.
        /// </summary>
        public int UpsPowerLossWarningDebouncePeriod { get; set; } = 4000;

        void OnConsoleSettingChanged()
        {
        }
        #endregion

        public void Load()
        {
        }

        public void ResetToDefaults()
        {
            this.ignoreDrives =
                new List<string>(new string[]{
                    "A:\\",
                    "B:\\"});

            this.newShowOptions =
                          AcwShowParts.SmartFixtureHandling
                          | AcwShowParts.UserInterface
                          | AcwShowParts.Director;
            this.OnConsoleSettingChanged();
        }

        /// <summary>
        /// The droid can't store settings file.
        /// </summary>
        public bool Automatable
        {
            // Always false: the settings are not kept in a file on this device.
            get { return false; }
        }
    }
}
