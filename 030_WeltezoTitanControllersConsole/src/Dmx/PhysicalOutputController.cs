/*
 * Finds RDMnet devices on the local network with DNS-SD, keeps one RdmNetSocket per local subnet,
 * and asks each device for its list of endpoints. Each endpoint gets a state item keyed by device
 * and endpoint id. The item is refreshed by polling with RDM GET requests, and the replies, which
 * come back on socket events, update its label, direction and universe. Menu actions give
 * endpoints sACN universes and DMX lines through DmxController. Start begins browsing and Stop
 * tears it down. The socket map is shared between the discovery callbacks and the poller under its
 * own lock.
 */
using System;
using Weltezo.Menus;
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using System.Linq;
using Weltezo.Titan.Controllers;
using Weltezo.Shell;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Console.Info;
using Mono.Zeroconf;
using System.Net.NetworkInformation;
using System.Net;
using Weltezo.General.Utilities;
using Acn;
using Acn.Rdm.Packets.Product;
using Acn.Rdm.Packets.Net;
using Acn.Sockets;
using Acn.RdmNet.Sockets;
using Acn.Rdm;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw.Titan.Clients;
using System.ServiceModel;



namespace Weltezo.Titan.Controllers.Console.Dmx
{
    /// <summary>
    /// Lists each discovered RDMnet endpoint under the Outputs menu. Its items hold the socket and
    /// remote address needed to talk to the device, which are filled in once the device's endpoint
    /// list reply arrives.
    /// </summary>
    [MenuProvider("Outputs")]
    public class PhysicalOutputController : InfoController<PhysicalOutputKey>
    {
        public DeviceInformationController DeviceController { get; set; }
        public TitanEngineController EngineController { get; set; }
        public DmxController DmxController { get; set; }

        /// <summary>
        /// Created in Start and disposed in Stop or Dispose. It stays null until Start has run.
        /// </summary>
        ServiceBrowser dnsSD;
        /// <summary>
        /// Keyed by the subnet's network address rather than the local host address, so every local
        /// address on one subnet shares a single socket. It is always accessed under a lock on
        /// itself, because DNS-SD resolve callbacks and Stop/Start can touch it from different
        /// threads.
        /// </summary>
        private Dictionary<IPAddress, RdmNetSocket> acnSockets = new Dictionary<IPAddress, RdmNetSocket>();

        private readonly TimeSpan pollTime = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Generated once per controller and handed to every socket it opens, so all sockets from
        /// this instance use the same source identity.
        /// </summary>
        private readonly Guid sourceId = Guid.NewGuid();

        /// <summary>
        /// Registers with the menu provider and starts polling straight away. Items without a
        /// socket are skipped by the update code until discovery attaches one.
        /// </summary>
        public PhysicalOutputController() : base(true)
        {
            RegisterInterfaces();
            StartPollTimer();
        }

        protected override bool PollRequired => true;
        protected override TimeSpan PollTime => pollTime;

        /// <summary>
        /// Each poll, every PollTime (10 seconds), only queues an asynchronous update for the key
        /// and does not wait for it.
        /// </summary>
        protected override void PollUpdateInfoItem(PhysicalOutputKey id)
        {
            UpdateInfoItemAsync(id);
        }

        protected override StateInfo CreateInfoItem()
        {
            return new PhysicalOutputStateInfo();
        }

        /// <summary>
        /// Only the device and endpoint ids are known at creation. Socket and Endpoint stay unset
        /// until ProcessEndpointList attaches them from an endpoint list reply.
        /// </summary>
        protected override StateInfo CreateInfoItem(PhysicalOutputKey id)
        {
            return new PhysicalOutputStateInfo()
            {
                Key = id,
                Info = new RdmNetEndpointInformation()
                {
                    DeviceId = id.DeviceId,
                    EndpointId = id.EndpointId
                }
            };
        }

        /// <summary>
        /// Sends five RDM GETs (manufacturer label, device label, endpoint label, mode and
        /// universe) and returns without waiting. The replies arrive later through
        /// acnSocket_NewRdmPacket, which writes them into the item. Items with no socket or remote
        /// endpoint, such as those cleared by Stop, are skipped silently.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(PhysicalOutputKey targetId, StateInfo info)
        {
            if (info is PhysicalOutputStateInfo physinfo && physinfo.Socket != null && physinfo.Endpoint != null)
            {
                try
                {
                    RdmNetSocket sock = physinfo.Socket;
                    IPEndPoint endpoint = physinfo.Endpoint;
                    UId deviceId = targetId.DeviceId;

                    var manufacturerLabelGet = new ManufacturerLabel.Get();
                    sock.SendRdm(manufacturerLabelGet, new RdmEndPoint(endpoint), deviceId);

                    var deviceLabelGet = new DeviceLabel.Get();
                    sock.SendRdm(deviceLabelGet, new RdmEndPoint(endpoint), deviceId);

                    // The key's int endpoint id is narrowed to short for the packet. Ids above
                    // 32767 would wrap.
                    var endpointLabelGet = new EndpointLabel.Get()
                    {
                        EndpointID = (short)targetId.EndpointId
                    };
                    sock.SendRdm(endpointLabelGet, new RdmEndPoint(endpoint), deviceId);

                    var endpointModeGet = new EndpointMode.Get()
                    {
                        EndpointID = (short)targetId.EndpointId
                    };
                    sock.SendRdm(endpointModeGet, new RdmEndPoint(endpoint), deviceId);

                    var endpointUniverseGet = new EndpointToUniverse.Get()
                    {
                        EndpointID = (short)targetId.EndpointId
                    };
                    sock.SendRdm(endpointUniverseGet, new RdmEndPoint(endpoint), deviceId);
                }
                catch (ObjectDisposedException)
                {
                    // The socket was closed by Stop, Start or Dispose. Dropping the reference
                    // makes later polls skip this item until a new endpoint list reply attaches a
                    // fresh socket.
                    physinfo.Socket = null;
                }
            }
        }

        public void Register(Object client, PhysicalOutputKey key)
        {
            RegisterInfoClient(client, key);
        }

        public void Deregister(Object client, PhysicalOutputKey key)
        {
            DeRegisterInfoClient(client, key);
        }

        public override string XmlNodeName => "physicalOutputController";

        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Outputs.Controller", this);
            Provider.RegisterProvider(this);
        }

        public event EventHandler NewEndpointFound;

        /// <summary>
        /// Disposes any sockets left from an earlier run before browsing again, so each restart
        /// builds its per-subnet sockets from scratch. Any exception is logged and not rethrown, so
        /// a failed start leaves the controller idle rather than crashing.
        /// </summary>
        public void Start()
        {
            try
            {
                lock (acnSockets)
                {
                    foreach (RdmNetSocket sock in acnSockets.Values)
                    {
                        sock.NewRdmPacket -= acnSocket_NewRdmPacket;
                        sock.Dispose();
                    }
                    acnSockets.Clear();
                }

                DmxController.UpdateDfeNodes();

                dnsSD = new ServiceBrowser();

                dnsSD.ServiceAdded += dnsSD_ServiceAdded;

                // Browses for RDMnet over UDP in the local domain. Each service found raises
                // dnsSD_ServiceAdded.
                dnsSD.Browse("_rdmnet._udp", "local");
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e);
            }
        }

        /// <summary>
        /// Unhooks and disposes every socket under the map lock before disposing the browser and
        /// the base controller.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (acnSockets)
                {
                    foreach (RdmNetSocket sock in acnSockets.Values)
                    {
                        sock.NewRdmPacket -= acnSocket_NewRdmPacket;
                        sock.Dispose();
                    }
                    acnSockets.Clear();
                }

                if (dnsSD != null)
                    dnsSD.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Attaches the Resolved handler first and only then starts resolution. The handler does
        /// the real work once the host addresses are known.
        /// </summary>
        void dnsSD_ServiceAdded(object o, ServiceBrowseEventArgs args)
        {
            args.Service.Resolved += (sender, e) =>
            {
                IResolvableService s = e.Service;

                // For each remote address, looks only at the network interface whose IPv4 index
                // matches the interface the service was seen on. It then uses the first local
                // unicast address on that interface that shares a subnet with the remote address.
                foreach (IPAddress remoteAddress in s.HostEntry.AddressList)
                {
                    //Check there is a suitable local NIC on the correct subnet
                    //Even if the service is local to the current machine
                    foreach (NetworkInterface dnsSDInterface in from a in NetworkInterface.GetAllNetworkInterfaces()
                                                                let b = a.GetIPProperties()
                                                                let c = b.GetIPv4Properties()
                                                                where c != null && c.Index == e.Service.NetworkInterface
                                                                select a)
                    {
                        IPInterfaceProperties properties = dnsSDInterface.GetIPProperties();
                        foreach (UnicastIPAddressInformation localUnicastAddress in from a in properties.UnicastAddresses where a.Address.IsInSameSubnet(remoteAddress, a.IPv4Mask) select a)
                        {
                            var sock = GetSocket(localUnicastAddress);
                            // The remote port is always RdmNetSocket.RdmNetPort, and the device
                            // UId is parsed from the service's "id" TXT record.
                            var ep = new RdmEndPoint(new IPEndPoint(remoteAddress, RdmNetSocket.RdmNetPort))
                            {
                                Id = UId.ParseUrl(s.TxtRecord["id"].ValueString)
                            };
                            DiscoverEndpoints(ep, sock);

                            // At most one local address is used per remote address, so the same
                            // device is not asked twice through one interface.
                            break;
                        }
                        // This leaves after the first matching interface, whether or not a
                        // same-subnet address was found on it.
                        break;
                    }
                }
            };
            args.Service.Resolve();
        }

        /// <summary>
        /// The lookup and the insert happen under the same lock, so two services resolving at once
        /// on one subnet cannot both open a socket for it. A new socket binds to the local address
        /// with port 0, which lets the OS pick a free port. It is subscribed to packet and
        /// exception events before it is added.
        /// </summary>
        private RdmNetSocket GetSocket(UnicastIPAddressInformation localUnicastAddress)
        {
            lock (acnSockets)
            {
                // The same masked network address is used as the key on both lookup and insert.
                IPAddress address = localUnicastAddress.Address.GetNetworkAddress(localUnicastAddress.IPv4Mask);

                RdmNetSocket sock;
                if (!acnSockets.TryGetValue(address, out sock))
                {
                    sock = new RdmNetSocket(UId.Parse(EngineController.LocalDeviceRdmId), sourceId, "Titan RDM Endpoint Discovery");
                    sock.NewRdmPacket += acnSocket_NewRdmPacket;

                    sock.UnhandledException += acnSocket_UnhandledException;

                    sock.Open(new IPEndPoint(localUnicastAddress.Address, 0));
                    
                    acnSockets.Add(localUnicastAddress.Address.GetNetworkAddress(localUnicastAddress.IPv4Mask), sock);
                }
                return sock;
            }
        }

        /// <summary>
        /// Exceptions raised on a socket's own thread are only logged. The socket is not closed or
        /// removed.
        /// </summary>
        void acnSocket_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Each reply type is checked separately and dispatched. Only the endpoint list handler
        /// needs the receiving socket, because it attaches that socket to the new items.
        /// </summary>
        void acnSocket_NewRdmPacket(object sender, NewPacketEventArgs<RdmPacket> e)
        {
            RdmNetSocket sock = sender as RdmNetSocket;

            if (e.Packet is ManufacturerLabel.GetReply)
                ProcessManufacturerLabel(e.Source, e.Packet);

            if (e.Packet is DeviceLabel.GetReply)
                ProcessDeviceLabel(e.Source, e.Packet);

            if (e.Packet is EndpointLabel.GetReply)
                ProcessEndpointLabel(e.Source, e.Packet);

            if (e.Packet is EndpointMode.GetReply)
                ProcessEndpointMode(e.Source, e.Packet);

            if (e.Packet is EndpointToUniverse.GetReply)
                ProcessEndpointUniverse(e.Source, e.Packet);

            if (e.Packet is EndpointList.Reply)
                ProcessEndpointList(e.Source, e.Packet, sock);
        }

        /// <summary>
        /// Sends the endpoint list request that starts discovery for one device. The reply is
        /// handled by ProcessEndpointList.
        /// </summary>
        private void DiscoverEndpoints(global::Acn.Sockets.RdmEndPoint endpoint, RdmNetSocket acnSocket)
        {
            EndpointList.Get endpointListGet = new EndpointList.Get();

            //Send it to device, not the root endpoint
            endpointListGet.Header.DestinationId = endpoint.Id;

            acnSocket.SendRdm(endpointListGet, endpoint, endpoint.Id);
        }

        /// <summary>
        /// Disposes the browser first, then clears every item's socket, then disposes the sockets.
        /// Clearing the items before the sockets close keeps polls from picking up a socket that is
        /// about to be disposed.
        /// </summary>
        public void Stop()
        {
            if (dnsSD != null)
            {
                dnsSD.Dispose();
                dnsSD = null;
            }

            lock (itemMapLock)
            {
                // Casts every map value to PhysicalOutputStateInfo, which holds as long as the map
                // is filled only through the CreateInfoItem overrides above.
                foreach (PhysicalOutputStateInfo info in from PhysicalOutputStateInfo i in infoMap.Values select i)
                {
                    //Invalidate the socket reference, so that we don't confuse items added when we restart vs ones connected last time.
                    info.Socket = null;
                }
            }
            lock (acnSockets)
            {
                //Shut down our ACN endpoint
                foreach (RdmNetSocket sock in acnSockets.Values)
                {
                    sock.NewRdmPacket -= acnSocket_NewRdmPacket;
                    sock.Dispose();
                }
                acnSockets.Clear();
            }
        }

        /// <summary>
        /// Returns without sending if the item is missing or not yet connected. After the SET it
        /// queues an update so the GET reads back the value the device actually accepted.
        /// </summary>
        private void SetEndpointMode(PhysicalOutputKey id, global::Acn.Rdm.Packets.Net.EndpointMode.EndpointModes mode)
        {
            EndpointMode.Set endpointModeSet = new EndpointMode.Set();
            endpointModeSet.EndpointID = (short)id.EndpointId;

            var info = GetInfoItem(id) as PhysicalOutputStateInfo;
            if (info == null || info.Socket == null || info.Endpoint == null)
                return;

            var acnEndpoint = new RdmEndPoint(info.Endpoint);
            endpointModeSet.EndpointMode = mode;

            info.Socket.SendRdm(endpointModeSet, acnEndpoint, id.DeviceId);

            UpdateInfoItemAsync(id);
        }

        /// <summary>
        /// Same guard and read-back as SetEndpointMode. The universe is narrowed to short, and 0 is
        /// the value DeleteAcnLines writes.
        /// </summary>
        private void SetEndpointUniverse(PhysicalOutputKey id, int acnUniverse)
        {
            EndpointToUniverse.Set endpointUniverseSet = new EndpointToUniverse.Set();
            endpointUniverseSet.EndpointID = (short)id.EndpointId;
            endpointUniverseSet.UniverseNumber = (short)acnUniverse;

            var info = GetInfoItem(id) as PhysicalOutputStateInfo;
            if (info == null || info.Socket == null || info.Endpoint == null)
                return;

            var acnEndpoint = new RdmEndPoint(info.Endpoint);

            info.Socket.SendRdm(endpointUniverseSet, acnEndpoint, id.DeviceId);

            UpdateInfoItemAsync(id);
        }

        private void SetEndpointLabel(PhysicalOutputKey id, string label)
        {
            EndpointLabel.Set endpointLabelSet = new EndpointLabel.Set();
            endpointLabelSet.EndpointID = (short)id.EndpointId;
            endpointLabelSet.Label = label;

            var info = GetInfoItem(id) as PhysicalOutputStateInfo;

            var acnEndpoint = new RdmEndPoint(info.Endpoint);

            info.Socket.SendRdm(endpointLabelSet, acnEndpoint, id.DeviceId);

            UpdateInfoItemAsync(id);
        }

        /// <summary>
        /// Device-level labels are stored against the replying device's UId string, not against a
        /// single endpoint.
        /// </summary>
        private void ProcessManufacturerLabel(IPEndPoint endpoint, RdmPacket packet)
        {
            if (packet is ManufacturerLabel.GetReply mLabel)
            {
                DeviceController.SetManufacturerLabel(packet.Header.SourceId.ToString(), mLabel.Label);
            }
        }

        private void ProcessDeviceLabel(IPEndPoint endpoint, RdmPacket packet)
        {
            if (packet is DeviceLabel.GetReply dLabel)
            {
                DeviceController.SetDeviceLegend(packet.Header.SourceId.ToString(), dLabel.Label);
            }
        }

        /// <summary>
        /// Outcome of a dry-run assignment. AcnConflict means another line already has a connected
        /// sACN output for the universe. TnpConflict means the device's node is owned by some other
        /// device.
        /// </summary>
        private enum TestAssignLineResult
        {
            Ok,
            AcnConflict,
            TnpConflict
        };

        /// <summary>
        /// Writes the label and raises OnUpdated only when it changed, so repeated polls with the
        /// same reply do not notify clients.
        /// </summary>
        private void ProcessEndpointLabel(IPEndPoint endpoint, RdmPacket packet)
        {
            if (packet is EndpointLabel.GetReply eLabel)
            {
                var output1 = GetInfoItem(new PhysicalOutputKey(packet.Header.SourceId, eLabel.EndpointID)) as PhysicalOutputStateInfo;
                if (output1.Info.Label != eLabel.Label)
                {
                    output1.Info.Label = eLabel.Label;
                    output1.OnUpdated();
                }
            }
        }

        /// <summary>
        /// Same change-only rule as the label, applied to the endpoint's input or output mode.
        /// </summary>
        private void ProcessEndpointMode(IPEndPoint endpoint, RdmPacket packet)
        {
            if (packet is EndpointMode.GetReply eMode)
            {
                var output1 = GetInfoItem(new PhysicalOutputKey(packet.Header.SourceId, eMode.EndpointID)) as PhysicalOutputStateInfo;
                if (output1.Info.Direction != eMode.EndpointMode)
                {
                    output1.Info.Direction = eMode.EndpointMode;
                    output1.OnUpdated();
                }
            }
        }

        /// <summary>
        /// Same change-only rule, for the universe number reported by the device.
        /// </summary>
        private void ProcessEndpointUniverse(IPEndPoint endpoint, RdmPacket packet)
        {
            if (packet is EndpointToUniverse.GetReply eUniverse)
            {
                var output1 = GetInfoItem(new PhysicalOutputKey(packet.Header.SourceId, eUniverse.EndpointID)) as PhysicalOutputStateInfo;
                if (output1.Info.AcnUniverse != eUniverse.UniverseNumber)
                {
                    output1.Info.AcnUniverse = eUniverse.UniverseNumber;
                    output1.OnUpdated();
                }
            }
        }

        /// <summary>
        /// For each endpoint id in the reply, ties the item to the remote address and socket the
        /// reply came in on, and registers the output with the device controller. It raises
        /// NewEndpointFound once per endpoint and then runs a synchronous update, which sends the
        /// GETs at once. Node information is pushed once after all endpoints are handled.
        /// </summary>
        private void ProcessEndpointList(IPEndPoint endpoint, RdmPacket packet, RdmNetSocket acnSocket)
        {
            if (packet is EndpointList.Reply eList)
            {
                string sourceId = packet.Header.SourceId.ToString();


                // Endpoint ids arrive as short in the packet and are widened to int to match
                // PhysicalOutputKey.
                foreach (int endpointId in from short endpointId in eList.EndpointIDs select (int)endpointId)
                {
                    var key = new PhysicalOutputKey(packet.Header.SourceId, endpointId);

                    PhysicalOutputStateInfo output = GetInfoItem(key) as PhysicalOutputStateInfo;
                    output.Endpoint = endpoint;
                    output.Socket = acnSocket;

                    DeviceController.AddDmxOutput(sourceId, endpointId);

                    //Notify that we need to update
                    if (NewEndpointFound != null)
                        NewEndpointFound(this, EventArgs.Empty);

                    UpdateInfoItem(key);
                }

                try
                {
                    // A service fault while reading DMX nodes is swallowed. A later call to this
                    // or SetDmxOutput sends the node information again.
                    DeviceController.SetDmxNodeInformation(sourceId, DmxController.Dmx.GetDmxNodes(sourceId, AcwDmxNodeFilter.DfeNodes));
                }
                catch (FaultException)
                {
                    //Continue on and send what we have, it will update later
                }
            }

        }

        public PhysicalOutputStateInfo GetOutputInfo(PhysicalOutputKey physicalOutputKey)
        {
            return GetInfoItem(physicalOutputKey) as PhysicalOutputStateInfo;
        }

        /// <summary>
        /// Gives the outputs consecutive universes from startLine in enumeration order, and
        /// switches each one to Output mode. For example, three outputs with startLine 5 get 5, 6
        /// and 7.
        /// </summary>
        [MenuAction("SetAcnLines", typeof(Action<IEnumerable<PhysicalOutputKey>, int>))]
        public void SetAcnLines(IEnumerable<PhysicalOutputKey> outputs, int startLine)
        {
            foreach (PhysicalOutputKey output in outputs)
            {
                SetEndpointUniverse(output, startLine);
                SetEndpointMode(output, global::Acn.Rdm.Packets.Net.EndpointMode.EndpointModes.Output);

                startLine++;
            }
        }

        /// <summary>
        /// Writes universe 0 to each output and leaves its mode unchanged.
        /// </summary>
        [MenuAction("DeleteAcnLines", typeof(Action<IEnumerable<PhysicalOutputKey>>))]
        public void DeleteAcnLines(IEnumerable<PhysicalOutputKey> outputs)
        {
            foreach (PhysicalOutputKey output in outputs)
            {
                SetEndpointUniverse(output, 0);
            }
        }

        /// <summary>
        /// Runs in two passes. Without force, a dry run walks the same line sequence first:
        /// AcnConflict returns false before anything is changed, and TnpConflict returns true after
        /// raising Dmx.NodeUsed, again without assigning. The second pass assigns the lines for
        /// real. Node information is then pushed once per distinct device. The method returns false
        /// only for an ACN conflict. With force the dry run is skipped entirely.
        /// </summary>
        [MenuAction("SetDmxOutput", typeof(Func<IEnumerable<PhysicalOutputKey>, int, bool, bool>))]
        public bool SetDmxOutput(IEnumerable<PhysicalOutputKey> outputs, int startLine, bool force)
        {
            DmxController.UpdateDfeNodes();

            int i = startLine;

            if (!force)
            {
                foreach (PhysicalOutputKey output in outputs)
                {
                    TestAssignLineResult result = SetEndpointTitanUniverse(output, i, test: true, force: false);

                    if (result == TestAssignLineResult.AcnConflict)
                        return false;
                    if (result == TestAssignLineResult.TnpConflict)
                        return true;

                    i++;
                }
            }

            HashSet<UId> devices = new HashSet<UId>();

            i = startLine;
            foreach (PhysicalOutputKey output in outputs)
            {
                //Doesn't matter now
                SetEndpointTitanUniverse(output, i, test: false, force: force);

                i++;

                devices.Add(output.DeviceId);
            }

            foreach (UId device in devices)
            {
                string id = device.ToString();
                DeviceController.SetDmxNodeInformation(id, DmxController.Dmx.GetDmxNodes(id, AcwDmxNodeFilter.DfeNodes));
            }
            return true;
        }

        private TestAssignLineResult SetEndpointTitanUniverse(PhysicalOutputKey key, int startLine, bool test, bool force)
        {
            //Check if the node is even joined to us
            if (DmxController.Dmx.GetDfeNodeInfo(key.DeviceId.ToString()) != null)
            {
                if (test)
                {
                    var nodeinfo = DmxController.Dmx.GetDfeNodeInfo(key.DeviceId.ToString());
                    // A node with an owner other than this engine is reported, and the method
                    // returns before any line lookup.
                    if (!string.IsNullOrEmpty(nodeinfo.Owner) && nodeinfo.Owner != EngineController.DeviceInfo.Id)
                    {
                        Provider.FireEvent("Dmx.NodeUsed", new ActionParameter("Owner", nodeinfo.OwnerName));
                        return TestAssignLineResult.TnpConflict;
                    }
                }
                else
                {
                    // Only reached when the device is joined as a DFE node and this is not a dry
                    // run.
                    DmxController.AssignLinesToProcessingNode(new List<int> { startLine - 1 }, key.DeviceId.ToString(), false, force);
                }
            }

            //Find the DMX node, which was created when we allocated the card
            List<DmxNodeInformation> nodes = DmxController.Dmx.GetDmxNodes(key.DeviceId.ToString(), AcwDmxNodeFilter.DfeNodes);
            if (nodes != null)
            {
                // The existing endpoint node is reused only if the line is unassigned, assigned to
                // the local device, or already assigned to this device.
                AcwLineInformation line = DmxController.DfeLines.FirstOrDefault(l => l.Number == (startLine - 1));
                if (line == null || line.AssignedNodeId == "LocalDevice" || line.AssignedNodeId == key.DeviceId.ToString())
                {
                    // The node's RdmEndpoint property is zero-based, while the key's endpoint id
                    // is one-based. A property value of 0 matches EndpointId 1.
                    var existingOutput = nodes.FirstOrDefault(n => n.Type == DmxNodeTypes.RdmNetEndpoint && (int)n.Properties.First(p => p.PropertyId == DmxNodeProperties.RdmEndpoint).Value + 1 == key.EndpointId);
                    if (existingOutput != null)
                    {
                        if (test)
                            return TestAssignLineResult.Ok;

                        //Disconnect if needed
                        if (existingOutput.IsConnected())
                        {
                            DmxController.Dmx.DisconnectNode(existingOutput.DfeNodeId, existingOutput.ModuleId, existingOutput.Id);
                        }
                        DmxController.Dmx.ConnectNode(existingOutput.DfeNodeId, existingOutput.ModuleId, existingOutput.Id, startLine - 1);
                        return TestAssignLineResult.Ok;
                    }
                }
            }

            //Check if it's in use now
            var otherPhysicalOutput = DmxController.Dmx.GetDmxNodes("LocalDevice", AcwDmxNodeFilter.ProcessingNodes)
                                       .FirstOrDefault(n => n.IsConnected()
                                       && n.Type == DmxNodeTypes.SacnOutput
                                       && (int)n.Properties.First(p => p.PropertyId == DmxNodeProperties.RdmEndpoint).Value == startLine);

            // Looks for a connected local sACN output whose RdmEndpoint property equals startLine.
            // If there is none, a new one is created for line startLine - 1 and universe
            // startLine, except during a dry run.
            if (otherPhysicalOutput == null)
            {
                if (!test)
                    DmxController.Dmx.CreateNode("LocalDevice", DmxNodeTypes.SacnOutput, (startLine - 1), 1, startLine);
            }
            else if (otherPhysicalOutput.DmxLine != startLine - 1)
            {
                // The universe is already in use on a different line. With force, that node is
                // disconnected and a new output is created. Without force, it is reported as an
                // ACN conflict.
                if (force)
                {
                    DmxController.Dmx.DisconnectNode(otherPhysicalOutput.DfeNodeId, otherPhysicalOutput.ModuleId, otherPhysicalOutput.Id);
                    DmxController.Dmx.CreateNode("LocalDevice", DmxNodeTypes.SacnOutput, (startLine - 1), 1, startLine);
                }
                else
                {
                    return TestAssignLineResult.AcnConflict;
                }
            }

            // Reached only when no existing endpoint node was connected earlier, so the universe
            // SET is sent only on this path.
            if (!test)
            {
                SetEndpointUniverse(key, startLine);
            }

            return TestAssignLineResult.Ok;
        }
    }

    class RdmNetDeviceInformation : AcwTitanNetDeviceInformation
    {
    }


    /// <summary>
    /// Holds the values read back from one endpoint's GET replies, together with the device and
    /// endpoint ids it was created for.
    /// </summary>
    public class RdmNetEndpointInformation
    {
        public string Label { get; set; }
        public global::Acn.Rdm.Packets.Net.EndpointMode.EndpointModes Direction { get; set; }
        /// <summary>
        /// Stored as short, as sent in the RDM packet. DeleteAcnLines writes 0 here through the
        /// device.
        /// </summary>
        public short AcnUniverse { get; set; }
        public int EndpointId { get; set; }
        public UId DeviceId { get; set; }
    }
}
