// Stand-in for the console engine core (not in the repository): the manager set ("kennel") a DFE node hands its
// services. Only the members that 023 calls; the manager interfaces that 023 only names are empty.
using System.Collections;
using System.Collections.Generic;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Managers;

namespace Weltezo.Titan
{
    public interface IKennel
    {
        Notifications.INotificationManager Notifications { get; }
        IDatabaseManager Database { get; }
    }

    public interface IDfeNodeFido
    {
        Notifications.IDfeNotificationManager Notifications { get; }
        IDfeNodeDmx DmxManager { get; }
        IDfeDatabaseManager Database { get; }
        IFactorySettings FactorySettings { get; }
        Fixtures.FixtureStore FixtureStore { get; }
    }

    public interface IDatabaseManager { }
    public interface IUndoManager { }
}

namespace Weltezo.Titan.Managers
{
    public interface IDmxConfigNegotiator { }
    public interface IGraphicManager { }
    public interface IEntityManager { }
    public interface IEventLogger { }
    public interface IDistributedPropertyManager { }
    public interface IBackupManager { }
    public interface IFixtureManager { }
    public interface IShowManager { }
    public interface IPlaybackManager { }
    public interface IMasterManager { }
    public interface IShowEvents { }
    public interface IShapeManager { }
    public interface IPixelMapManager { }
    public interface IEditor { }
    public interface IMediaServerManager { }
    public interface IActiveFixtureManager { }
    public interface IPhysicalInformationManager { }
    public interface IManagerHub { }
    public interface IDfeNodeHub { }
    public interface IPanelShowSectionManager { }
    public class FileDatabaseManager { }
}

namespace Weltezo.Titan
{
    public interface IDfeDatabaseManager { }
    public interface ITitanIdSource { }
    public class DfeShapeStore { }
    /// <summary>
    /// The masters' levels as the engine last had them; the stand-in has no playbacks, so every master is at full.
    /// </summary>
    public class FadeEnginePlaybackInfoCache
    {
        public float GetMasterLevel(AcwMaster master) { return 1f; }
        public float GetRateGrandMasterLevel() { return 1f; }
        public float GetRoundedRateGrandMasterLevel() { return 1f; }
        public float GetBpmMasterMultiplier(AcwMaster master) { return 1f; }
        public bool GetBpmMasterMultiplerMode(AcwMaster master) { return false; }
    }

    /// <summary>
    /// Reusable objects, so that each frame does not allocate new ones.
    /// </summary>
    public static class ObjectPools
    {
        public static ObjectPool<Weltezo.Acw.Dfe.FadeProcessing.EffectFixtureClock> EffectFixtureClocks { get; } = new ObjectPool<Weltezo.Acw.Dfe.FadeProcessing.EffectFixtureClock>();
    }

    public class ObjectPool<T> where T : new()
    {
        readonly System.Collections.Concurrent.ConcurrentBag<T> items = new System.Collections.Concurrent.ConcurrentBag<T>();

        public T Get() { return items.TryTake(out var item) ? item : new T(); }
        public void Return(T item) { items.Add(item); }
    }
    public class CurveLibrary
    {
        public static CurveLibrary Library { get; } = new CurveLibrary();
    }
}

namespace Weltezo.Titan.Notifications
{
    using Weltezo.Acw.Titan;
    public interface INotificationManager { }
    public interface IDfeNotificationManager
    {
        void OnMediaNotification(Weltezo.Acw.Titan.Media.Events.AcwMediaEngineChangeType updateType, int surfaceId, int layerId, int bankIndex, int mediaIndex, string deviceId);
    }
    public interface IPanelNotifications { }
    public class DfeNotificationManager : AcwFadeEngineEventsBase, IDfeNotificationManager
    {
        public void OnMediaNotification(Weltezo.Acw.Titan.Media.Events.AcwMediaEngineChangeType updateType, int surfaceId, int layerId, int bankIndex, int mediaIndex, string deviceId) { }
    }
}

namespace Weltezo.Titan.Handles { public interface IHandleManager { } }
namespace Weltezo.Titan.Users { public interface IUserManager { } }
namespace Weltezo.Titan.Devices { public interface IClientManager { } }
namespace Weltezo.Titan.Groups { public interface IGroupManager { } }
namespace Weltezo.Titan.Show { public interface IImportManager { } public interface IShowSettingsManager { } }
namespace Weltezo.Titan.PersonalityLibrary { public interface IPersonalityLibraryManager { } }
namespace Weltezo.Titan.Timecode { public interface ITimecodeManager { } }
namespace Weltezo.Titan.Render { public interface IRenderManager { } }
namespace Weltezo.Titan.Timeline { public interface ITimelineManager { } }

namespace Weltezo.Titan.Time
{
    public interface ITimeLord { }
    /// <summary>
    /// The engine's clock.
    /// </summary>
    public class TimeLord : ITimeLord
    {
        readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        public static TimeLord TheDoctor { get; } = new TimeLord();

        public System.TimeSpan GetGlobalTickCount() { return clock.Elapsed; }
    }
}

namespace Weltezo.Titan.Fixtures
{
    /// <summary>
    /// A patched fixture (on a media node: a surface layer).
    /// </summary>
    public class Fixture
    {
        public int Id { get; set; }
        public SurfaceLayerKey SurfaceLayerKey { get; set; }
        public bool IsDummyFix { get; set; }
        public AcwMaster SpeedSource { get; set; } = AcwMaster.None;

        readonly Dictionary<int, FixtureControl> controls = new Dictionary<int, FixtureControl>();

        public FixtureControl GetControl(int controlId)
        {
            controls.TryGetValue(controlId, out var control);
            return control;
        }

        /// <summary>
        /// The controls that go with the given one (e.g. a layer resource's parameters); none in the stand-in.
        /// </summary>
        public bool GetRelatedControls(int controlId, out IEnumerable<int> related)
        {
            related = new int[0];
            return false;
        }
    }

    public enum ControlNotificationType { LiveUpdate }

    public class FixtureControl
    {
        public void SendNotification(ControlNotificationType type) { }
    }

    /// <summary>
    /// Ids of the controls the engine gives a media layer (the stand-in's own numbering).
    /// </summary>
    public static class CommandControlIds
    {
        public const int SwatchLibrary = 1;
        public const int SwatchLibraryColours = 2;
        public const int LayerResourceOne = 3;
        public const int LayerResourceTwo = 4;
    }

    public class FixtureStore : IEnumerable<Fixture>
    {
        readonly Dictionary<int, Fixture> fixtures = new Dictionary<int, Fixture>();

        public Fixture GetFixture(int id)
        {
            fixtures.TryGetValue(id, out var fixture);
            return fixture;
        }

        public IEnumerator<Fixture> GetEnumerator() { return fixtures.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
    public class FixtureManager { }
    public interface IFixtureControlFunctionLegendMapper
    {
        void ClearLookupMap();
    }
    public interface IFixtureCueDataWritebackManager { }
    public class FixtureCueDataWritebackManager : IFixtureCueDataWritebackManager { }
}
