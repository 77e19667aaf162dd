/*
 * Console settings contract with settable IgnoreDrives and NewShowOptions, a read-only Automatable
 * flag, and Load and ResetToDefaults operations.
 */
using System.Collections.Generic;
using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers
{
    public interface IConsoleSettingsProvider
    {
        bool Automatable { get; }
        IList<string> IgnoreDrives { get; set; }
        AcwShowParts NewShowOptions { get; set; }
        void Load();
        void ResetToDefaults();
    }
}
