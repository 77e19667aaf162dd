// Stand-in for the console engine core (not in the repository): settings, database, start-up and the other
// engine classes that 023 and 038 name. Only the members they call, with minimal behaviour.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Managers;

namespace Weltezo.Titan
{
    public interface IFactorySettings
    {
        string DeviceId { get; }
        string DeviceLegend { get; }
        string TitanTempDirectory { get; }
        string FactoryFixtureLibraryPath { get; }
        string WcfUrlPrefix { get; }
        string WcfPortString { get; }
        AcwTitanNetDeviceInformation LocalDeviceInformation { get; }
    }

    public static class FactorySettings
    {
        public static IFactorySettings Settings { get; set; }
    }

    public interface IGroupMediaInfoCache
    {
        bool TryGetGroupInfo(int groupId, out GroupMediaInformation info);
        bool TryGetGroupLocations(int groupId, out AcwFixtureLocation[] locations);
    }

    public enum EntityType { Fixture }

    /// <summary>
    /// The desk types 038 names (the stand-in's own numbering; TitanMedia as AcwDeskType.TitanMediaEngine).
    /// </summary>
    public enum DeskType { TiMouse = 4, TitanMobile = 6, TitanMobile1 = 7, TitanMobile2 = 8, TitanMedia = 13 }

    [Flags]
    public enum ShowTraceSource { None = 0 }

    public static class ShowTrace
    {
        public static ShowTraceSource TraceSources { get; set; }
    }

    public class AutoReadWriteLock
    {
        readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public IDisposable AutoReadLock()
        {
            rwLock.EnterReadLock();
            return new Releaser(rwLock.ExitReadLock);
        }

        public IDisposable AutoWriteLock()
        {
            rwLock.EnterWriteLock();
            return new Releaser(rwLock.ExitWriteLock);
        }

        class Releaser : IDisposable
        {
            Action release;
            public Releaser(Action release) { this.release = release; }
            public void Dispose() { Interlocked.Exchange(ref release, null)?.Invoke(); }
        }
    }

    /// <summary>
    /// The engine's database (show and undo data).
    /// </summary>
    public abstract class DfeDatabase : IDatabaseManager, IDfeDatabaseManager
    {
        public static DfeDatabase Manager { get; private set; }

        public IDfeNodeFido Fido { get; set; }

        public void Initialise()
        {
            Manager = this;
        }

        public void New() { }

        public abstract string GetShowDbPath();
        protected abstract string GetUndoDbPath();
    }

    public class UndoManager : IUndoManager
    {
        public UndoManager(IDatabaseManager database) { }
    }

    public class SntpManager
    {
        public IDfeNodeFido Fido { get; set; }
        public void Initialise() { }
    }

    public class TitanNetDiscoveryManager : IDisposable
    {
        public Dfe.DfeEngineType EngineType { get; set; }
        public IDfeNodeFido Fido { get; set; }
        public void Initialise() { }
        public void Dispose() { }
    }

    /// <summary>
    /// Starts the console engine. The engine is not in the repository: its security check finds no licence here.
    /// </summary>
    public class TitanKickStarter
    {
        /// <summary>
        /// The result of the engine's security check; nonzero: not licensed.
        /// </summary>
        public const int NoLicence = 1;

        public static int CheckSecurity()
        {
            return NoLicence;
        }

        /// <summary>
        /// The check at start-up: it fails (SecurityException) unless the engine is licensed.
        /// </summary>
        public static Task CheckSecurity(bool showMessage)
        {
            var result = CheckSecurity();
            return result == 0 ? Task.CompletedTask : Task.FromException(new Security.SecurityException(string.Format("Security check returned {0}.", result)));
        }

        public void LoadFactorySettings(int deskType, string urlPrefix, int tcpPort, int deviceId, Guid acnGuid, string showPath, bool newShow) { }
        public void Start() { }
        public void Stop() { }
        public void RegisterDeviceInfoChangeHandler(EventHandler<AcwTitanNetServerInformation> handler) { }
        public void NotifyDeviceChange(IntPtr wParam, IntPtr lParam) { }
    }
}

namespace Weltezo.Titan.NetworkInfo
{
    public static class Info
    {
        public static List<AcwAdaptorSettings> GetAllAdapters()
        {
            return new List<AcwAdaptorSettings>();
        }
    }
}

namespace Weltezo.Titan.Dfe
{
    public enum DfeEngineType { TitanMediaNode }
}

namespace Weltezo.Titan.Security
{
    public class SecurityException : Exception
    {
        public SecurityException(string message) : base(message) { }
    }
}
