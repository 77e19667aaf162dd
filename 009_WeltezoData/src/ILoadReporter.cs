/*
 * Receives load problems at four levels, from critical errors down to properties that were not
 * loaded, and is disposable.
 */
using System;

namespace Weltezo.Data
{
    public interface ILoadReporter: IDisposable
    {
        void CriticalError(LoadReporterEntry logEntry);
        void Error(LoadReporterEntry logEntry);
        void Warning(LoadReporterEntry logEntry);
        void PropertyNotLoadedWarning(LoadReporterEntry logEntry);

        int ShowFileVersion { get; set; }
    }
}
