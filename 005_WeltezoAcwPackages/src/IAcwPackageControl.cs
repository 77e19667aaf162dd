/*
 * Startup and shutdown hooks that AcwPackageManager runs on a worker task, waiting at most
 * ControlTimeout.
 */
namespace Weltezo.Acw.Packages
{
    public interface IAcwPackageControl
    {
        void Startup();
        void Shutdown();
    }
}
