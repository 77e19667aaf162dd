/*
 * Relays sACN DMX heard on the network to output ports on a USB DMX hub, and answers RDM gateway
 * queries about those ports. Start opens the hub and the Dmx link, then opens one
 * StreamingAcnSocket per IPv4 address. Each packet updates the table of heard streams and goes to
 * BridgeDmx, which merges the data into every port bridged to that universe. The bridge map (port
 * endpoint ID to universe) decides which universes the sockets join and drop: CreateBridge joins a
 * universe, and ClearPortBridges drops it once no port uses it, so bridges made before Start reach
 * no socket. Hub events rebuild the port list through UpdateDmxPorts, and SaveXml and LoadXml
 * persist port settings and bridges.
 */
namespace Weltezo.Acn.Gateway
{
    using global::Acn;
    using global::Acn.Packets.sAcn;
    using global::Acn.Rdm;
    using global::Acn.Rdm.Broker;
    using global::Acn.Sockets;
    using Weltezo.Acw.AcnGateway;
    using Weltezo.Acw.UsbExpert;
    using Weltezo.Acw.UsbExpert.Contracts;
    using Weltezo.Acw.UsbExpert.Dmx;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.Acn.Gateway.Setting;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.Contracts;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using global::Acn.Packets.Dmp;
    using System.ServiceModel;
    using global::Acn.Rdm.Packets.Net;

    /// <summary>
    /// Listens to Streaming Acn and relays it to the Usbexpert dongle.
    /// </summary>
    public class StreamingAcnToUsbExpert : RdmMessageBroker
    {
        /// <summary>
        /// Source id handed to every socket opened in Start, so all sockets of one instance share a
        /// single id created at construction.
        /// </summary>
        Guid dmxStreamId = Guid.NewGuid();

        /// <summary>
        /// Created by Start and set to null by Stop; UpdateDmxPorts treats a null or dead hub as
        /// having no panels.
        /// </summary>
        private Hub usbHub;

        private Dmx usbDmx;

        /// <summary>
        /// Maps a port endpoint ID to the sACN universe it outputs: one universe per port, while
        /// one universe may feed many ports. The dictionary is also the lock for every bridge
        /// change and for BridgeDmx.
        /// </summary>
        Dictionary<int, int> dmxPortBridges = new Dictionary<int, int>();

        /// <summary>
        /// Every port ever seen, including unavailable ones and ones restored by LoadXml; ports are
        /// marked unavailable but never removed. The list is its own lock object, and readers get
        /// copies through OutputPorts and AvailablePorts.
        /// </summary>
        List<DmxPort> outputPorts = new List<DmxPort>();
        /// <summary>
        /// Raised by UpdateDmxPorts on each port change and reported by GetEndpointListChange.
        /// </summary>
        private int endpointChangeNumber;
        /// <summary>
        /// Incremented on each device library change and reported in EndpointDeviceListChange
        /// replies.
        /// </summary>
        private int endpointDeviceListChangeNumber;
        private RdmDeviceLibrary deviceLibrary;

        /// <summary>
        /// List of streaming Acn sockets, one for each bound interface.
        /// </summary>
        List<StreamingAcnSocket> streamingAcn = new List<StreamingAcnSocket>();

        public StreamingAcnToUsbExpert()
        {
            RegisterHandlers(this);

            // Assigning through the property, not the field, wires the library's Changed event to
            // deviceLibrary_Changed.
            this.DeviceLibrary = new RdmDeviceLibrary();
        }

        /// <summary>
        /// Starts listening for usb and acn packets.
        /// </summary>
        public void Start()
        {
            // Started is judged by the Dmx link or any open socket; Stop clears both, so Start can
            // run again after Stop.
            if (this.UsbDmx != null || this.StreamingAcn.Count > 0)
            {
                throw new InvalidOperationException("SAcnToUsbExpert is already started!");
            }

            // All four hub events lead to a full UpdateDmxPorts, whichever panel or channel
            // changed.
            usbHub = new global::Weltezo.Acw.UsbExpert.Hub();
            usbHub.ChannelConnected += usbHub_ChannelConnected;
            usbHub.ChannelDisconnected += usbHub_ChannelDisconnected;
            usbHub.OnPanelConnected += usbHub_OnPanelConnected;
            usbHub.OnPanelDisconnected += usbHub_OnPanelDisconnected;

            // The property setter also subscribes NewRdmDeviceFound on the new Dmx.
            this.UsbDmx = new Dmx();
            UsbDmx.Connect();
            usbHub.Connect();

            foreach (NetworkInterface netInterface in AcnInterfaces())
            {
                // Each IPv4 unicast address with a mask gets its own socket, so an interface with
                // two IPv4 addresses yields two sockets; other address families are skipped.
                for (int i = 0; i < netInterface.GetIPProperties().UnicastAddresses.Count; i++)
                {
                    var netAddress = netInterface.GetIPProperties().UnicastAddresses[i];
                    // A failure on one address is logged and the loop moves on, so Start completes
                    // with whatever sockets opened, possibly none.
                    try
                    {
                        if (netAddress.Address.AddressFamily == AddressFamily.InterNetwork && netAddress.IPv4Mask != null)
                        {
                            StreamingAcnSocket newSocket = new StreamingAcnSocket(this.dmxStreamId, "Weltezo ACN Bridge");
                            newSocket.UnhandledException += newSocket_UnhandledException;
                            newSocket.NewPacket += this.StreamingAcn_NewPacket;
                            newSocket.Open(netAddress.Address);
                            StreamingAcn.Add(newSocket);
                        }
                    }
                    catch (Exception exception)
                    {
                        ExceptionManager.LogException(new ApplicationException(string.Format("Failed to open interface '{0}' for streaming ACN.", netAddress.Address), exception), System.Diagnostics.TraceEventType.Error);
                    }
                }
            }

            // Builds the port list from the panels the hub reports now, then raises
            // OutputPortsChanged and queues an endpoint list message.
            UpdateDmxPorts();
        }

        /// <summary>
        /// The interfaces the gateway listens on: the one the AcnInterface setting names, or else every interface
        /// that is up.
        /// </summary>
        public static IEnumerable<NetworkInterface> AcnInterfaces()
        {
            string name = System.Configuration.ConfigurationManager.AppSettings["AcnInterface"];
            // When the AcnInterface setting is set, the name must match exactly and operational
            // status is ignored; a name that matches nothing yields no interfaces, and Start then
            // opens no sockets.
            return NetworkInterface.GetAllNetworkInterfaces().Where(item => string.IsNullOrEmpty(name) ? item.OperationalStatus == OperationalStatus.Up : item.Name == name);
        }

        /// <summary>
        /// Errors a socket raises on its own are only logged; the socket stays in the list.
        /// </summary>
        void newSocket_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Error);
        }

        /// <summary>
        /// Stops listening for usb and acn packets.
        /// </summary>
        public void Stop()
        {
            // Ports are kept but marked unavailable and detached from the Dmx link, so BridgeDmx
            // skips them; the bridge map itself is left as it is.
            foreach (DmxPort outputPort in this.OutputPorts)
            {
                outputPort.Available = false;
                outputPort.UsbDmx = null;
            }
            // Setting the hub and UsbDmx to null lets Start run again; the UsbDmx setter also
            // unsubscribes NewRdmDeviceFound.
            if (this.usbHub != null)
            {
                this.usbHub.Disconnect();
                this.usbHub = null;
            }
            if (this.UsbDmx != null)
            {
                this.UsbDmx.Disconnect();
                this.UsbDmx = null;
            }
            // If one Dispose throws, the sockets after it in the list are not disposed, but the
            // finally block still empties the list.
            try
            {
                foreach (StreamingAcnSocket socket in StreamingAcn)
                {
                    socket.Dispose();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
            finally
            {
                StreamingAcn.Clear();
            }
        }

        /// <summary>
        /// Does the same as Stop.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
        }

        /// <summary>
        /// Replaces any bridge the port already has, then joins the new universe on the sockets.
        /// For example, with port 3 on universe 1, CreateBridge(7, 3) removes port 3's entry, drops
        /// universe 1 if no other port uses it, sets port 3 to 7, and asks each socket to join 7.
        /// </summary>
        public void CreateBridge(int sAcnUniverse, int portIndex)
        {
            lock (dmxPortBridges)
            {
                // ClearPortBridges takes the same lock again, which is allowed because Monitor
                // locks are reentrant on one thread.
                ClearPortBridges(portIndex);
                // Set the bridge
                dmxPortBridges[portIndex] = sAcnUniverse;
            }

            // Joining happens outside the bridge lock. An InvalidOperationException from one
            // socket ends the loop, so sockets after it in the list are not asked to join.
            try
            {
                // Make sure the universe is bound by one of the sockets so that we receive it
                foreach (StreamingAcnSocket socket in this.StreamingAcn)
                {
                    socket.JoinDmxUniverse(sAcnUniverse);
                }
            }
            catch (InvalidOperationException)
            {
                // One of the bound sockets is already listening for this universe
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// True only when the port is bridged to exactly this universe; SetPortToUniverse uses this
        /// to skip rebuilding an identical bridge.
        /// </summary>
        public bool DoesBridgeExist(int sAcnUniverse, int portIndex)
        {
            int bridgeUniverse;
            return dmxPortBridges.TryGetValue(portIndex, out bridgeUniverse) && bridgeUniverse == sAcnUniverse;
        }

        /// <summary>
        /// Unbridges every port fed by the universe. The keys are copied with ToList first, because
        /// ClearPortBridges removes entries and a live enumeration would throw.
        /// </summary>
        public void ClearBridge(int sAcnUniverse)
        {
            lock (dmxPortBridges)
            {
                foreach (int portIndex in dmxPortBridges.Where(item => item.Value == sAcnUniverse).Select(item => item.Key).ToList())
                {
                    ClearPortBridges(portIndex);
                }
            }
        }

        /// <summary>
        /// Removes the port's bridge and drops its universe from the sockets only when no other
        /// port still uses it. For example, with ports 1 and 2 on universe 5, clearing port 1 keeps
        /// 5 joined, and clearing port 2 then drops it. An unbridged port is a no-op.
        /// </summary>
        public void ClearPortBridges(int port)
        {
            lock (dmxPortBridges)
            {
                int universe;
                if (dmxPortBridges.TryGetValue(port, out universe))
                {
                    dmxPortBridges.Remove(port);

                    try
                    {
                        // Universe 0 is never dropped from the sockets.
                        if (universe != 0 && !dmxPortBridges.Values.Any(u => u == universe))
                        {
                            // Make sure the universe is released from one of the sockets
                            foreach (StreamingAcnSocket socket in this.StreamingAcn)
                            {
                                // Only sockets that list the universe are asked to drop it.
                                if (socket.DmxUniverses.Contains(universe))
                                {
                                    socket.DropDmxUniverse(universe);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                    }
                }
            }
        }

        public void ClearAllBridges()
        {
            lock (dmxPortBridges)
            {
                // A copy of the keys again, since each ClearPortBridges call removes an entry.
                foreach (int portIndex in dmxPortBridges.Keys.ToList())
                {
                    ClearPortBridges(portIndex);
                }
            }
        }

        /// <summary>
        /// The first byte of data is the start code and the rest is slot data; every available port
        /// bridged to the universe receives the frame. An empty array throws at data[0].
        /// </summary>
        void BridgeDmx(Guid streamId, int sAcnUniverse, byte[] data, int priority, int syncUniverse)
        {
            lock (dmxPortBridges)
            {
                byte startCode = data[0];

                foreach (KeyValuePair<int, int> kvp in dmxPortBridges.Where(b => b.Value == sAcnUniverse))
                {
                    int portIndex = kvp.Key;

                    // The port is found by endpoint ID in a fresh copy of the port list; a bridge
                    // to a missing or unavailable port is skipped.
                    DmxPort port = OutputPorts.Where(p => p.EndpointID == portIndex).FirstOrDefault();

                    if (port != null && port.Available)
                    {
                        // A new zeroed 512-slot buffer for each port, so short frames are padded.
                        // For example, a 25-byte packet fills slots 0 to 23 and leaves the rest at
                        // zero, and anything past 513 bytes is cut off.
                        byte[] outputData = new byte[512];
                        // drop the start code
                        Array.Copy(data, 1, outputData, 0, Math.Min(data.Length - 1, 512));

                        // Only null start code and channel priority frames are passed on; other
                        // start codes are ignored.
                        switch ((DmxStartCodes)startCode)
                        {
                            case DmxStartCodes.NullStartCode:
                                UsbDmx.MergeDmx(port.Settings.PanelId, port.Settings.PortId, streamId, 1, outputData, priority);
                                // A frame is pulsed at once unless it names a sync universe other
                                // than its own. For example, universe 5 with sync 0 or sync 5 is
                                // pulsed here, while universe 5 with sync 9 is only merged.
                                if (syncUniverse != 0 && sAcnUniverse != syncUniverse)
                                {
                                    // synchronised data is not pulsed as soon as it arrives.
                                    break;
                                }

                                // The pulse time is the current UTC tick count wrapped in a
                                // TimeSpan.
                                UsbDmx.PulseDmx(port.Settings.PanelId, new int[] { port.Settings.PortId }, streamId, TimeSpan.FromTicks(DateTime.UtcNow.Ticks));
                                break;

                            case DmxStartCodes.ChannelPriority:
                                // Per-channel priority data is merged for this stream but never
                                // pulsed.
                                UsbDmx.MergeDmxChannelPriority(port.Settings.PanelId, port.Settings.PortId, streamId, outputData);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The setter moves the NewRdmDeviceFound subscription from the old Dmx to the new one;
        /// assigning the same instance does nothing.
        /// </summary>
        public Dmx UsbDmx
        {
            get
            {
                return usbDmx;
            }
            set
            {
                if (usbDmx != value)
                {
                    if (usbDmx != null)
                    {
                        usbDmx.NewRdmDeviceFound -= usbDmx_NewRdmDeviceFound;
                    }

                    usbDmx = value;

                    if (usbDmx != null)
                    {
                        usbDmx.NewRdmDeviceFound += usbDmx_NewRdmDeviceFound;
                    }
                }
            }
        }

        /// <summary>
        /// Each reported device is matched to an available port by panel ID and port ID and
        /// recorded under that port's endpoint ID. Devices on unknown or unavailable ports are
        /// ignored.
        /// </summary>
        private void usbDmx_NewRdmDeviceFound(List<RdmDeviceValue> values)
        {
            foreach (RdmDeviceValue device in values)
            {
                DmxPort port = AvailablePorts.FirstOrDefault(item => item.Settings.PanelId == device.PanelId && item.Settings.PortId == device.ItemId);

                if (port != null)
                {
                    ProcessNewDevice(new UId(device.RdmDeviceManufacturer, device.RdmDeviceId), port.EndpointID);
                }
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while UpdateDmxPorts or
        /// LoadXml change the list.
        /// </summary>
        protected List<DmxPort> OutputPorts
        {
            get
            {
                lock (outputPorts)
                    return outputPorts.ToList();
            }
        }

        /// <summary>
        /// A copy of only the ports marked available, taken under the same lock.
        /// </summary>
        protected IEnumerable<DmxPort> AvailablePorts
        {
            get
            {
                lock (outputPorts)
                    return outputPorts.Where(item => item.Available).ToList();
            }
        }

        public int EndpointChangeNumber
        {
            get
            {
                return endpointChangeNumber;
            }
            set
            {
                endpointChangeNumber = value;
            }
        }

        public int EndpointDeviceListChangeNumber
        {
            get { return endpointDeviceListChangeNumber; }
            set { endpointDeviceListChangeNumber = value; }
        }

        /// <summary>
        /// Raised from UpdateDmxPorts while it holds the outputPorts lock, so handlers run inside
        /// that lock.
        /// </summary>
        public event EventHandler OutputPortsChanged;

        /// <summary>
        /// Rebuilds the port list by mark and sweep. Every known port starts as a candidate; each
        /// port the hub reports is found or created, removed from the candidates, reattached and
        /// marked available; any candidates left over are marked unavailable and detached.
        /// </summary>
        private void UpdateDmxPorts()
        {
            lock (outputPorts)
            {
                bool changed = false;

                // If the hub is missing or not alive, every port goes unavailable and changed is
                // forced to true, so each such call raises the event and bumps the change number.
                if (usbHub != null && usbHub.IsAlive())
                {
                    List<DmxPort> availablePorts = new List<DmxPort>(outputPorts);

                    foreach (PanelInformation panel in usbHub.GetPanelsByRole(PanelRoles.Dmx))
                    {
                        foreach (DmxPortInformation dmxPort in panel.DmxPorts)
                        {
                            // Ports are identified by panel ID plus port item ID, and this is how
                            // placeholders from LoadXml are picked up once their panel appears.
                            DmxPort port = outputPorts.FirstOrDefault(item => item.Settings.PanelId == panel.PanelId && item.Settings.PortId == dmxPort.ItemId);

                            if (port == null)
                            {
                                // Only newly created or vanished ports set changed; finding a
                                // known port again and refreshing its settings does not.
                                port = new DmxPort(this.UsbDmx);
                                outputPorts.Add(port);
                                changed = true;
                            }

                            availablePorts.Remove(port);
                            port.UsbDmx = this.UsbDmx;
                            port.Available = true;
                            port.Settings.PanelId = panel.PanelId;
                            port.Settings.PanelIndex = panel.Index;
                            port.Settings.PortId = dmxPort.ItemId;
                            port.Settings.PortCount = panel.DmxPortCount;
                            port.Settings.RdmEnabled = true;
                        }
                    }

                    foreach (DmxPort item in availablePorts)
                    {
                        item.Available = false;
                        item.Settings.RdmEnabled = false;
                        item.UsbDmx = null;
                        changed = true;
                    }

                    // Sort key example: panel 2, port 3 gives (2 << 8) + 3 = 515, and panel 1,
                    // port 255 gives 511, so ports sort by panel and then by port as long as
                    // PortId stays below 256. The list is sorted in place, as it is the lock object.
                    outputPorts.Sort((a, b) => ((a.Settings.PanelId << 8) + a.Settings.PortId).CompareTo((b.Settings.PanelId << 8) + b.Settings.PortId));
                }
                else
                {
                    foreach (DmxPort item in outputPorts)
                    {
                        item.Available = false;
                    }

                    changed = true;
                }

                if (changed)
                {
                    if (OutputPortsChanged != null)
                        OutputPortsChanged(this, EventArgs.Empty);

                    // Wraps to 0 instead of overflowing: int.MaxValue becomes 0, and any other
                    // value n becomes n + 1.
                    EndpointChangeNumber = (EndpointChangeNumber != int.MaxValue) ? EndpointChangeNumber + 1 : 0;
                    // Pushes the current list of available endpoints as an unsolicited message,
                    // built by the same handler that answers GET EndpointList.
                    RaiseRdmQueuedMessage(GetEndpointList(null));
                }
            }
        }

        /// <summary>
        /// Adds an unknown UID to the library under the endpoint; for a known UID it only moves the
        /// device to the endpoint.
        /// </summary>
        void ProcessNewDevice(UId id, int endpointId)
        {
            // process the id
            RdmDeviceIdentity device;

            if (!deviceLibrary.TryGetValue(id, out device))
            {
                device = new RdmDeviceIdentity(id)
                {
                    EndpointId = endpointId
                };
                this.DeviceLibrary.AddDevice(device);
            }
            else
            {
                device.EndpointId = endpointId;
            }
        }

        /// <summary>
        /// Like the other three hub handlers, this ignores the event details and resyncs every
        /// port.
        /// </summary>
        private void usbHub_ChannelConnected(object sender, EventArgs e)
        {
            this.UpdateDmxPorts();
        }

        private void usbHub_ChannelDisconnected(object sender, EventArgs e)
        {
            this.UpdateDmxPorts();
        }

        private void usbHub_OnPanelDisconnected(PanelInformation value)
        {
            this.UpdateDmxPorts();
        }

        private void usbHub_OnPanelConnected(PanelInformation value)
        {
            this.UpdateDmxPorts();
        }

        /// <summary>
        /// The live list rather than a copy: Start adds to it, Stop disposes and clears it.
        /// </summary>
        public List<StreamingAcnSocket> StreamingAcn
        {
            get
            {
                return this.streamingAcn;
            }
        }

        /// <summary>
        /// The sACN streams heard, by source and universe.
        /// </summary>
        Dictionary<Tuple<Guid, int>, StreamInformation> dmxStreams = new Dictionary<Tuple<Guid, int>, StreamInformation>();

        /// <summary>
        /// The stream heard last, or null before any.
        /// </summary>
        public StreamInformation LastStream
        {
            // Entries are never removed, so this picks the newest LastHeard among every stream
            // ever heard, including ones that have since stopped.
            get
            {
                lock (dmxStreams)
                    return dmxStreams.Values.OrderByDescending(item => item.LastHeard).FirstOrDefault();
            }
        }

        /// <summary>
        /// The first output port, with the universe bridged to it (0 for none), or null when there is no port.
        /// </summary>
        public PortInformation FirstPort
        {
            // The first port in the sorted list, which may be unavailable. An unbridged port
            // reports universe 0, because TryGetValue leaves the default in its out value.
            get
            {
                DmxPort port = OutputPorts.FirstOrDefault();
                if (port == null)
                    return null;

                int universe;
                dmxPortBridges.TryGetValue(port.EndpointID, out universe);

                return new PortInformation
                {
                    Index = port.EndpointID,
                    Label = port.Settings.GetLabelOrDefault(port.EndpointID),
                    PanelId = port.Settings.PanelId,
                    PortId = port.Settings.PortId,
                    BridgeUniverse = universe
                };
            }
        }

        /// <summary>
        /// Updates the heard-stream record under the dmxStreams lock, which is separate from the
        /// bridge lock, then bridges the data. USB timeouts and communication failures trigger a
        /// port resync, and any other exception leaves this handler.
        /// </summary>
        private void StreamingAcn_NewPacket(object sender, NewPacketEventArgs<StreamingAcnDmxPacket> e)
        {
            lock (dmxStreams)
            {
                StreamInformation stream;
                // Keyed by sender id plus universe, so one sender on two universes gives two
                // entries; name and priority follow the latest packet.
                var key = Tuple.Create(e.Packet.Root.SenderId, (int)e.Packet.Framing.Universe);
                if (!dmxStreams.TryGetValue(key, out stream))
                    dmxStreams[key] = stream = new StreamInformation { Id = e.Packet.Root.SenderId, Universe = e.Packet.Framing.Universe };
                stream.SourceName = e.Packet.Framing.SourceName;
                stream.Priority = e.Packet.Framing.Priority;
                stream.LastHeard = DateTime.UtcNow;
            }

            try
            {
                // The packet's sync address is passed as the sync universe that BridgeDmx checks
                // before pulsing.
                BridgeDmx(e.Packet.Root.SenderId, e.Packet.Framing.Universe, e.Packet.Dmx.Data, e.Packet.Framing.Priority, e.Packet.Framing.SyncPacketAddress);
            }
            catch (TimeoutException)
            {
                this.UpdateDmxPorts();
            }
            catch (CommunicationException)
            {
                this.UpdateDmxPorts();
            }
        }

        /// <summary>
        /// Fires when new messages are to be sent to the queue.
        /// </summary>
        public event EventHandler<NewPacketEventArgs<RdmPacket>> NewRdmQueuedMessage;

        /// <summary>
        /// Places a new packet into the queue.
        /// </summary>
        /// <param name="packet"></param>
        protected void RaiseRdmQueuedMessage(RdmPacket packet)
        {
            if (NewRdmQueuedMessage != null)
            {
                // Give null as the endpoint so anyone watching knows the destination is the message queue.
                NewRdmQueuedMessage(this, new NewPacketEventArgs<RdmPacket>(null, packet));
            }
        }

        public RdmDeviceLibrary DeviceLibrary
        {
            get { return deviceLibrary; }
            // The setter moves the Changed subscription from the old library to the new one.
            protected set
            {
                if (deviceLibrary != value)
                {
                    if (deviceLibrary != null)
                    {
                        deviceLibrary.Changed -= deviceLibrary_Changed;
                    }

                    deviceLibrary = value;

                    if (deviceLibrary != null)
                    {
                        deviceLibrary.Changed += deviceLibrary_Changed;
                    }
                }
            }
        }

        /// <summary>
        /// Each library change bumps the device list counter and queues a reply that carries the
        /// changed device's endpoint and the new count.
        /// </summary>
        void deviceLibrary_Changed(object sender, RdmDeviceLibraryChangedEventArgs e)
        {
            this.EndpointDeviceListChangeNumber++;
            global::Acn.Rdm.Packets.Net.EndpointDeviceListChange.Reply reply = new global::Acn.Rdm.Packets.Net.EndpointDeviceListChange.Reply();
            reply.EndpointID = (short)e.Device.EndpointId;
            reply.ListChangeNumber = this.EndpointDeviceListChangeNumber;
            this.RaiseRdmQueuedMessage(reply);
        }

        #region Proxy Methods

        /// <summary>
        /// Processes an Rdm packet and tries to send it to the real RDM device.
        /// </summary>
        /// <param name="endpoint">The endpoint port the packet is coming from.</param>
        /// <param name="packet">The packet to handle.</param>
        public RdmPacket ProcessPacket(RdmEndPoint endpoint, RdmPacket packet)
        {
            // Universe 0 means the gateway itself and is answered by the broker's own
            // ProcessPacket overload; any other value is taken as a port endpoint ID, and an
            // unknown ID gets null.
            if (endpoint.Universe == 0)
            {
                return ProcessPacket(packet);
            }
            else
            {
                DmxPort port;

                if (this.TryGetPortFromEndpointID(endpoint.Universe, out port))
                {
                    return port.ProcessPacket(packet);
                }
            }

            return null;
        }

        /// <summary>
        /// Endpoint IDs of zero or below never match a port.
        /// </summary>
        public bool TryGetPortFromEndpointID(int endpointId, out DmxPort port)
        {
            if (endpointId > 0)
            {
                port = this.OutputPorts
                    .FirstOrDefault(item => item.EndpointID == endpointId);

                return port != null;
            }
            else
            {
                port = null;
                return false;
            }
        }
        #endregion

        #region Rdm Controller Responder

        [RdmMessage(RdmCommands.GetCommand, RdmParameters.ManufacturerLabel)]
        RdmPacket GetManufacturerLabel(RdmPacket packet)
        {
            // Fixed manufacturer label reply; the request content is not read.
            return new global::Acn.Rdm.Packets.Product.ManufacturerLabel.GetReply() { Label = "Weltezo ACN Gateway" };
        }

        [RdmMessage(RdmCommands.GetCommand, RdmParameters.DeviceLabel)]
        RdmPacket GetDeviceLabel(RdmPacket packet)
        {
            return new global::Acn.Rdm.Packets.Product.DeviceLabel.GetReply() { Label = Weltezo.Shell.TitanDevice.Label };
        }

        /// <summary>
        /// Ignores the request and lists only available ports, with IDs cast to short.
        /// UpdateDmxPorts also calls it with null.
        /// </summary>
        [RdmMessage(RdmCommands.GetCommand, RdmParameters.EndpointList)]
        RdmPacket GetEndpointList(RdmPacket packet)
        {
            global::Acn.Rdm.Packets.Net.EndpointList.Reply reply = new global::Acn.Rdm.Packets.Net.EndpointList.Reply();

            foreach (DmxPort port in this.AvailablePorts)
            {
                reply.EndpointIDs.Add((short)port.EndpointID);
            }

            return reply;
        }

        [RdmMessage(RdmCommands.GetCommand, RdmParameters.EndpointListChange)]
        RdmPacket GetEndpointListChange(RdmPacket packet)
        {
            // Reports the counter that UpdateDmxPorts advances.
            return new global::Acn.Rdm.Packets.Net.EndpointListChange.Reply() { ListChangeNumber = this.EndpointChangeNumber };
        }

        [RdmMessage(RdmCommands.GetCommand, RdmParameters.EndpointDevices)]
        RdmPacket GetEndpointDevices(RdmPacket packet)
        {
            // Returns null unless the packet is an EndpointDevices Get; otherwise lists the
            // library's devices for the requested endpoint.
            global::Acn.Rdm.Packets.Net.EndpointDevices.Get get = packet as global::Acn.Rdm.Packets.Net.EndpointDevices.Get;

            if (get != null)
            {
                global::Acn.Rdm.Packets.Net.EndpointDevices.Reply reply = new global::Acn.Rdm.Packets.Net.EndpointDevices.Reply();
                reply.EndpointID = get.EndpointID;

                foreach (RdmDeviceIdentity device in this.deviceLibrary.GetEndpointDevices(get.EndpointID))
                {
                    reply.DeviceIds.Add(device.Id);
                }

                return reply;
            }

            return null;
        }

        [RdmMessage(RdmCommands.GetCommand, RdmParameters.EndpointDevicesListChange)]
        RdmPacket GetEndpointDeviceListChange(RdmPacket packet)
        {
            // Returns the single gateway-wide counter whatever endpoint is asked for, echoing that
            // endpoint back.
            global::Acn.Rdm.Packets.Net.EndpointDeviceListChange.Get request = packet as global::Acn.Rdm.Packets.Net.EndpointDeviceListChange.Get;

            if (request != null)
            {

                return new global::Acn.Rdm.Packets.Net.EndpointDeviceListChange.Reply()
                {
                    EndpointID = request.EndpointID,
                    ListChangeNumber = this.EndpointDeviceListChangeNumber
                };
            }

            return null;
        }

        [RdmMessage(RdmCommands.GetCommand, RdmParameters.DiscoveryState)]
        RdmPacket GetDiscoveryState(RdmPacket packet)
        {
            return null;
        }

        [RdmMessage(RdmCommands.GetCommand, RdmParameters.EndpointToUniverse)]
        RdmPacket GetPortToUniverse(RdmPacket packet)
        {
            // Every endpoint is reported as a physical output; an unbridged or unknown endpoint
            // reports universe 0.
            global::Acn.Rdm.Packets.Net.EndpointToUniverse.Get get = packet as global::Acn.Rdm.Packets.Net.EndpointToUniverse.Get;

            if (get == null)
                return null;

            global::Acn.Rdm.Packets.Net.EndpointToUniverse.GetReply reply = new global::Acn.Rdm.Packets.Net.EndpointToUniverse.GetReply()
            {
                EndpointType = global::Acn.Rdm.Packets.Net.EndpointToUniverse.EndpointTypes.Physical,
                EndpointMode = global::Acn.Rdm.Packets.Net.EndpointToUniverse.UniverseMode.OutputMode,
                EndpointID = get.EndpointID,
            };

            int universe = 0;

            this.dmxPortBridges.TryGetValue(get.EndpointID, out universe);

            reply.UniverseNumber = (short)universe;

            return reply;
        }

        [RdmMessage(RdmCommands.SetCommand, RdmParameters.EndpointToUniverse)]
        RdmPacket SetPortToUniverse(RdmPacket packet)
        {
            // Universe 0 clears the port's bridge; any other universe creates the bridge unless it
            // already exists. For example, Set(endpoint 2, universe 4) twice joins once. A
            // SetReply is returned even when no port has that endpoint ID.
            global::Acn.Rdm.Packets.Net.EndpointToUniverse.Set set = packet as global::Acn.Rdm.Packets.Net.EndpointToUniverse.Set;

            if (set != null)
            {
                if (set.UniverseNumber == 0)
                {
                    this.ClearPortBridges(set.EndpointID);
                }
                else
                {
                    if (!DoesBridgeExist(set.UniverseNumber, set.EndpointID))
                    {
                        this.CreateBridge(set.UniverseNumber, set.EndpointID);
                    }
                }
                return new global::Acn.Rdm.Packets.Net.EndpointToUniverse.SetReply();
            }

            return null;
        }

        [RdmMessage(RdmCommands.GetCommand, RdmParameters.EndpointMode)]
        RdmPacket GetEndpointMode(RdmPacket packet)
        {
            DmxPort port;

            // Null for a non-Get packet or an unknown endpoint; otherwise the mode stored in the
            // port's settings.
            global::Acn.Rdm.Packets.Net.EndpointMode.Get get = packet as global::Acn.Rdm.Packets.Net.EndpointMode.Get;

            if (get != null && this.TryGetPortFromEndpointID(get.EndpointID, out port))
            {
                return new global::Acn.Rdm.Packets.Net.EndpointMode.GetReply()
                {
                    EndpointID = get.EndpointID,
                    EndpointMode = port.Settings.Mode
                };
            }
            return null;
        }

        [RdmMessage(RdmCommands.SetCommand, RdmParameters.EndpointMode)]
        RdmPacket SetEndpointMode(RdmPacket packet)
        {
            DmxPort port;

            var set = packet as global::Acn.Rdm.Packets.Net.EndpointMode.Set;

            // Only the stored setting changes; nothing else in this class reads Mode when sending
            // data.
            if (set != null && this.TryGetPortFromEndpointID(set.EndpointID, out port))
            {
                port.Settings.Mode = set.EndpointMode;
                return new global::Acn.Rdm.Packets.Net.EndpointMode.SetReply();
            }

            return null;
        }

        [RdmMessage(RdmCommands.GetCommand, RdmParameters.EndpointLabel)]
        RdmPacket GetEndpointLabel(RdmPacket packet)
        {
            DmxPort port;

            var get = packet as global::Acn.Rdm.Packets.Net.EndpointLabel.Get;

            // Returns the stored label, or the default label for that endpoint ID.
            if (get != null && this.TryGetPortFromEndpointID(get.EndpointID, out port))
            {
                return new global::Acn.Rdm.Packets.Net.EndpointLabel.GetReply()
                {
                    EndpointID = get.EndpointID,
                    Label = port.Settings.GetLabelOrDefault(get.EndpointID)
                };
            }

            return null;
        }

        [RdmMessage(RdmCommands.SetCommand, RdmParameters.EndpointLabel)]
        RdmPacket SetEndpointLabel(RdmPacket packet)
        {
            return null;
        }

        [RdmMessage(RdmCommands.GetCommand, RdmParameters.IdentifyEndpoint)]
        RdmPacket GetIdentifyEndpoint(RdmPacket packet)
        {
            return null;
        }

        [RdmMessage(RdmCommands.GetCommand, RdmParameters.RdmTrafficEnable)]
        RdmPacket GetRdmTrafficEnable(RdmPacket packet)
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Saves every port, including unavailable ones, together with the bridge map as endpoint
        /// to universe pairs.
        /// </summary>
        public void SaveXml(System.Xml.XmlWriter xml)
        {
            GatewaySettings settings = new GatewaySettings();
            settings.Ports.AddRange(OutputPorts.Select(item => item.Settings));
            foreach (var pair in dmxPortBridges)
                settings.Bridges.Add(pair.Key, pair.Value);

            System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(GatewaySettings));
            serializer.WriteObject(xml, settings);
        }

        /// <summary>
        /// Merges saved settings into the port list, then recreates the bridges. Serialization
        /// errors are only written to the console; other exceptions propagate.
        /// </summary>
        public void LoadXml(System.Xml.XmlReader reader)
        {
            try
            {
                System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(GatewaySettings));

                GatewaySettings settings = serializer.ReadObject(reader) as GatewaySettings;

                if (settings != null)
                {
                    foreach (DmxPortSettings portSettings in settings.Ports)
                    {
                        // Entries with panel ID 0 are skipped.
                        if (portSettings.PanelId != 0)
                        {
                            lock (outputPorts)
                            {
                                bool isMatched = false;

                                // A port already known by panel and port ID takes the saved RDM
                                // flag, mode and label.
                                foreach (DmxPort item in outputPorts.Where(item => item.Settings.PanelId == portSettings.PanelId && item.Settings.PortId == portSettings.PortId))
                                {
                                    item.Settings.RdmEnabled = portSettings.RdmEnabled;
                                    item.Settings.Mode = portSettings.Mode;
                                    item.Settings.Label = portSettings.Label;
                                    isMatched = true;
                                }

                                if (!isMatched)
                                {
                                    // An unmatched entry becomes an unavailable placeholder with
                                    // no Dmx link. It is appended unsorted and without an
                                    // OutputPortsChanged event until UpdateDmxPorts finds its
                                    // panel.
                                    DmxPort port = new DmxPort(null);
                                    port.Available = false;
                                    port.Settings.PanelId = portSettings.PanelId;
                                    port.Settings.PanelIndex = portSettings.PanelIndex;
                                    port.Settings.PortId = portSettings.PortId;
                                    port.Settings.PortCount = portSettings.PortCount;
                                    port.Settings.RdmEnabled = portSettings.RdmEnabled;
                                    port.Settings.Mode = portSettings.Mode;
                                    port.Settings.Label = portSettings.Label;
                                    outputPorts.Add(port);
                                }
                            }
                        }
                    }

                    foreach (var bridge in settings.Bridges)
                    {
                        // Keys are endpoint IDs and values are universes, hence the swapped
                        // argument order; with no open sockets the bridges are stored but no
                        // universe is joined.
                        CreateBridge(bridge.Value, bridge.Key);
                    }
                }
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
