/*
 * A load reporter that discards every entry it is given: the four report methods and Dispose do
 * nothing, and only the ShowFileVersion passed to the constructor is kept.
 */
namespace Weltezo.Data
{
    public class EmptyLoadReporter : ILoadReporter
    {
        public EmptyLoadReporter(int showFileVersion)
        {
            ShowFileVersion = showFileVersion;
        }

        public int ShowFileVersion { get; set; }

        public void CriticalError(LoadReporterEntry logEntry)
        {
        }

        public void Error(LoadReporterEntry logEntry)
        {
        }

        public void PropertyNotLoadedWarning(LoadReporterEntry logEntry)
        {
        }

        public void Warning(LoadReporterEntry logEntry)
        {
        }

        public void Dispose()
        {
        }
    }
}
