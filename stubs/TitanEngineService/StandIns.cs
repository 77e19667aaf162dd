// Plain stand-ins for the console engine's services that nothing in the repo implements (active fixtures, DMX,
// icons, event log, physical information), served by TitanEngineHost beside the emulator's own. Only the members
// the CITP service calls do anything; they answer from the emulator's show. The others throw.
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Graphics;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Dmx;
using Weltezo.Acw.Titan.PhysicalInformation.Events;

namespace TitanEngineService
{
    /// <summary>
    /// The visualisers and media servers that hand their fixtures to the console, with those fixtures.
    /// </summary>
    class ActiveFixtureService : IActiveFixture
    {
        readonly Dictionary<string, ActiveFixtureDeviceInformation> devices = new Dictionary<string, ActiveFixtureDeviceInformation>();

        ActiveFixtureInformation Fixture(string fixtureId)
        {
            lock (devices)
                return devices.Values.SelectMany(device => device.Fixtures).First(fixture => fixture.Id == fixtureId);
        }

        public void NewDevice(ActiveFixtureDeviceInformation device)
        {
            lock (devices)
                devices[device.Id] = device;
        }

        public void ClearDeviceFixtures(string deviceId)
        {
            lock (devices)
                devices[deviceId].Fixtures.Clear();
        }

        /// <summary>The fixture's id begins with its device's id (DEVICE:INDEX...).</summary>
        public void NewDeviceFixture(ActiveFixtureInformation fixture)
        {
            lock (devices)
                devices.Values.First(device => fixture.Id.StartsWith(device.Id + ":")).Fixtures.Add(fixture);
        }

        public void UpdateFixtureLocation(string fixtureId, PhysicalFixtureInformation location) => Fixture(fixtureId).Location = location;

        public void UpdateFixturePersonalityLink(string fixtureId, string manufacturer, string model, string mode)
        {
            var fixture = Fixture(fixtureId);
            fixture.Manufacturer = manufacturer;
            fixture.Name = model;
            fixture.ModeName = mode;
        }

        public void RemoveDevice(string deviceId) => throw new NotImplementedException();
        public bool DoesDeviceExist(string deviceId) => throw new NotImplementedException();
        public IList<string> GetDeviceFixtures(string deviceId) => throw new NotImplementedException();
        public void RemoveFixture(string fixtureId) => throw new NotImplementedException();
        public void UpdateFixturePersonality(string fixtureId, string personality, string selectMode) => throw new NotImplementedException();
        public void UpdateSwatch(AcwTransactionToken token, ActiveFixtureSwatch swatch) => throw new NotImplementedException();
    }

    /// <summary>
    /// A console with no DMX nodes: its lines are the universes the show's fixtures are patched on.
    /// </summary>
    class DmxService : IDmx
    {
        readonly IFixtures fixtures;

        public DmxService(IFixtures fixtures)
        {
            this.fixtures = fixtures;
        }

        public List<AcwDfeNodeInformation> DfeNodes => new List<AcwDfeNodeInformation>();

        public List<AcwLineInformation> Lines => fixtures.Fixtures.Where(fixture => !fixture.DmxAddress.IsParked()).Select(fixture => fixture.DmxAddress.Universe).Distinct()
            .Select(universe => new AcwLineInformation { Assignment = new DmxAssignment(universe, 0) }).ToList();

        public List<DmxNodeInformation> GetDmxNodes(string dfeNodeId, AcwDmxNodeFilter filter) => new List<DmxNodeInformation>();

        public void RegisterForDfeUpdates(AcwClientId clientId) { }
        public void UnregisterForDfeUpdates(AcwClientId clientId) { }

        public int UniverseCount => throw new NotImplementedException();
        public List<DmxModuleInformation> GetModules(string dfeNodeId) => throw new NotImplementedException();
        public void SearchForNodes(string dfeNodeId, int moduleId) => throw new NotImplementedException();
        public DmxNodeInformation GetNode(string dfeNodeId, int moduleId, Guid nodeId) => throw new NotImplementedException();
        public DmxModuleInformation GetModule(string dfeNodeId, int moduleId) => throw new NotImplementedException();
        public void ConnectNode(string dfeNodeId, int moduleId, Guid nodeId, int dmxLine) => throw new NotImplementedException();
        public void CreateNode(string dfeNodeId, DmxNodeTypes nodeType, int titanLine, int numberOfLines, int outputLine) => throw new NotImplementedException();
        public void DisconnectNode(string dfeNodeId, int moduleId, Guid nodeId) => throw new NotImplementedException();
        public void SetModuleProperty(string dfeNodeId, int moduleId, TitanProperty<DmxModuleProperties> property) => throw new NotImplementedException();
        public void SetNodeProperty(string dfeNodeId, int moduleId, Guid nodeId, TitanProperty<DmxNodeProperties> property) => throw new NotImplementedException();
        public void ClearAllDmxNodeFaults() => throw new NotImplementedException();
        public void SaveSettings() => throw new NotImplementedException();
        public AcwDfeNodeInformation GetDfeNodeInfo(string nodeId) => throw new NotImplementedException();
        public bool AreAllActiveDfeNodesHealthy() => throw new NotImplementedException();
        public void RefreshDfeNode(string nodeId) => throw new NotImplementedException();
        public void ReleaseDfeNode(string nodeId, string deviceName) => throw new NotImplementedException();
        public string AssignLinesToDfeNode(List<int> lineNumbers, string deviceId, string deviceName, bool steal, bool addDefaultDmxOutputs) => throw new NotImplementedException();
        public void UnAssignLines(List<int> lineNumbers) => throw new NotImplementedException();
        public void FreezeDmx(AcwTransactionToken token, bool freeze) => throw new NotImplementedException();
        public void RefreshDmx(DmxNodeTypes moduleType) => throw new NotImplementedException();
        public void SubscribeLiveDmx(IEnumerable<int> lines) => throw new NotImplementedException();
        public void UnsubscribeLiveDmx(IEnumerable<int> lines) => throw new NotImplementedException();
        public byte[] GetDmxValues(int lineNumber) => throw new NotImplementedException();
        public IEnumerable<AcwVersion> GetAvailableSoftwareVersions(string dfeNodeId) => throw new NotImplementedException();
        public void UpdateSoftwareVersions(string dfeNodeId, AcwVersion version) => throw new NotImplementedException();
    }

    /// <summary>
    /// The icon library: an icon made from a visualiser's picture gets the next id.
    /// </summary>
    class IconsService : IIcons
    {
        readonly Dictionary<int, AcwGraphic> graphics = new Dictionary<int, AcwGraphic>();

        public int CreateIconFromGraphic(AcwTransactionToken token, AcwGraphic graphicData)
        {
            lock (graphics)
            {
                graphics.Add(graphics.Count + 1, graphicData);
                return graphics.Count;
            }
        }

        public bool Ping() => true;

        public Dictionary<int, AcwScribbleIcon> AllIcons => throw new NotImplementedException();
        public AcwScribbleIcon GetIcon(int id) => throw new NotImplementedException();
        public int SetIcon(AcwTransactionToken token, AcwScribbleIcon icon) => throw new NotImplementedException();
        public bool IconExists(int id) => throw new NotImplementedException();
        public void DeleteIcon(AcwTransactionToken token, int id) => throw new NotImplementedException();
        public AcwGraphic GetRenderedIcon(int id, int width, int height, AcwGraphicStretchMode stretch) => throw new NotImplementedException();
        public int GenerateColourIcon(AcwTransactionToken token, IEnumerable<AcwColour> colourList) => throw new NotImplementedException();
    }

    /// <summary>
    /// The event log keeps the entries it is given, each under a new id.
    /// </summary>
    class EventLogService : IEventLog
    {
        readonly Dictionary<Guid, AcwEventLogEntry> entries = new Dictionary<Guid, AcwEventLogEntry>();

        public Guid AddLogEntry(AcwEventLogEntry entry)
        {
            entry.Id = Guid.NewGuid();
            lock (entries)
                entries.Add(entry.Id, entry);
            Console.WriteLine("{0} {1}: {2}", entry.Severity, entry.Summary, entry.Detail);
            return entry.Id;
        }

        public List<Guid> LogEntryIds => throw new NotImplementedException();
        public AcwEventLogEntry GetLogEntry(Guid id) => throw new NotImplementedException();
        public List<AcwEventLogEntry> GetAllLogEntries() => throw new NotImplementedException();
        public List<AcwEventLogEntry> GetRegisteredLogMessages() => throw new NotImplementedException();
        public void ClearLog() => throw new NotImplementedException();
        public void RegisterForNotifications(AcwClientId clientId) => throw new NotImplementedException();
        public void UnRegisterForNotifications(AcwClientId clientId) => throw new NotImplementedException();
        public void AcknowledgeEvent(Guid id, string userId) => throw new NotImplementedException();
        public bool ExceptionLogToEventLog { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    }

    /// <summary>
    /// Where the show's fixtures and objects stand: none in an emulator show, those the visualisers store after.
    /// Subscriptions to its events are accepted; none is raised.
    /// </summary>
    class PhysicalInformationService : IPhysicalInformation, IPhysicalInformationEvents
    {
        readonly Dictionary<int, PhysicalInfo> information = new Dictionary<int, PhysicalInfo>();

        public IEnumerable<PhysicalInfo> GetAllPhysicalInformation()
        {
            lock (information)
                return information.Values.ToList();
        }

        public PhysicalInfo GetPhysicalInformation(int titanId)
        {
            lock (information)
                return information[titanId];
        }

        public int StoreInformation(AcwTransactionToken token, PhysicalInfo physicalInfo)
        {
            lock (information)
            {
                if (physicalInfo.Id == 0)
                    physicalInfo.Id = information.Keys.DefaultIfEmpty().Max() + 1;
                information[physicalInfo.Id] = physicalInfo;
                return physicalInfo.Id;
            }
        }

        public void Subscribe(PhysicalInformationEvents eventId, IAcwEventFilter filter, string clientId, bool masterClient) { }
        public void UnSubscribe(PhysicalInformationEvents eventId, string clientId) { }
        public void UnSubscribeAll(string clientId) { }

        public bool UpdatePhysicalInfoProperty(AcwTransactionToken token, int titanId, string propertyId, object value) => throw new NotImplementedException();
        public bool UpdatePhysicalInfoProperties(AcwTransactionToken token, IEnumerable<UpdateStoreInfoProperty> propertiesToUpdate) => throw new NotImplementedException();
        public bool DoesInformationExist(int titanId) => throw new NotImplementedException();
        public void DeleteInformation(AcwTransactionToken token, int titanId) => throw new NotImplementedException();
        public void DeleteAllInformation(AcwTransactionToken token) => throw new NotImplementedException();
        public AcwClientId LastClientUpdate => throw new NotImplementedException();
        public int EventFrequency { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public List<AcwEventDefinition<PhysicalInformationEvents>> AvailableEvents => throw new NotImplementedException();
    }
}
