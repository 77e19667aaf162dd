/*
 * Hosts the gateway as a single-instance WCF service on a local named pipe. It opens one RDMNet
 * device socket for each IPv4 unicast address on the ACN interfaces and advertises the gateway
 * over mDNS. Incoming RDMNet packets and queued background messages from DmxBridge are handled one
 * at a time on rdmNetQueue. Network address changes queue a full Stop and Start on a separate
 * worker queue. Start loads the bridge settings from isolated storage and Stop saves them there.
 * gatewayLock serialises Start, Stop and Restart, and socketsLock guards the socket list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;

using Weltezo.Acn.Gateway.Setting;
using Weltezo.Acw;
using Weltezo.Acw.AcnGateway;
using Weltezo.Acw.UsbExpert;
using Weltezo.Acw.UsbExpert.Dmx;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Shell;

using Acn;
using Acn.Sockets;
using Acn.RdmNet.Sockets;
using Acn.Slp;
using Acn.Rdm;
using Microsoft.Win32;

using Mono.Zeroconf;

namespace Weltezo.Acn.Gateway
{
    /// <summary>
    /// InstanceContextMode.Single is needed because the host is built around this existing
    /// instance. ConcurrencyMode.Multiple lets service calls overlap, so shared state is guarded by
    /// the locks below.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                    ConcurrencyMode = ConcurrencyMode.Multiple,
                    UseSynchronizationContext = false)]
    public class GatewayController : IAcnGateway
    {
        ServiceHost service = null;

        /// <summary>
        /// Created in each Start and disposed and cleared in Stop.
        /// </summary>
        RegisterService mDNSService;

        List<SlpServiceAgent> slpServices = new List<SlpServiceAgent>();

        /// <summary>
        /// One entry for each bound IPv4 address. Entries are only added after the socket opens
        /// successfully.
        /// </summary>
        List<RdmNetDeviceSocket> rdmNetSockets = new List<RdmNetDeviceSocket>();

        /// <summary>
        /// Runs the queued Restart calls that network changes trigger. It is started in the
        /// constructor and only disposed in Dispose, so it outlives Stop and Start.
        /// </summary>
        InvokeQueue worker = new InvokeQueue();
        /// <summary>
        /// Processes RDMNet packets and queued bridge messages one at a time. It is started in
        /// Start and stopped in Stop.
        /// </summary>
        InvokeQueue rdmNetQueue = new InvokeQueue();

        /// <summary>
        /// Monitor locks are re-entrant, so Restart can hold this lock while calling Stop and
        /// Start, which take it again.
        /// </summary>
        object gatewayLock = new object();

        object socketsLock = new object();

        public GatewayController()
        {
            worker.UnhandledException += new UnhandledExceptionEventHandler(worker_UnhandledException);
            worker.Start();

            // DmxBridge is created here and never replaced, so Stop and Dispose can use it without
            // a null check.
            DmxBridge = new StreamingAcnToUsbExpert();
            DmxBridge.NewRdmQueuedMessage += new EventHandler<NewPacketEventArgs<RdmPacket>>(DmxBridge_NewRdmQueuedMessage);

            rdmNetQueue.UnhandledException += new UnhandledExceptionEventHandler(rdmNetQueue_UnhandledException);

            // Unsubscribed in Dispose so a disposed controller no longer queues restarts.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
        }

        void worker_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Error);
        }

        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            try
            {
                // Restart runs on the worker thread rather than on the thread that raised the
                // network notification.
                worker.UniqueInvoke(1, new Action(Restart));
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        void rdmNetQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Error);
        }

        /// <summary>
        /// UId.Empty marks that no id has been resolved yet.
        /// </summary>
        UId acnId = UId.Empty;

        public UId AcnId
        {
            get
            {
                // The id is resolved on first use and cached, so a generated temporary id stays
                // the same for the rest of the process.
                if (acnId == UId.Empty)
                {
                    var key = Registry.LocalMachine.OpenSubKey(@"Software\Weltezo\Titan");

                    object value;

                    // Only a string value is parsed. A missing key, a missing value or any other
                    // value type falls through to a generated id.
                    if (key != null && ((value = key.GetValue("DeviceId")) is string))
                    {
                        acnId = UId.Parse((string)value);
                    }
                    else
                    {
                        acnId = UId.NewUId(0x4D56);

                        ExceptionManager.LogException(
                                new ApplicationException(String.Format("Unable to locate system Device ID. Generating temporary ID {0}", acnId)),
                                System.Diagnostics.TraceEventType.Warning);
                    }
                }

                return acnId;
            }
        }

        /// <summary>
        /// Restart uses this to decide whether to restart, so address changes before Start or after
        /// Stop have no effect.
        /// </summary>
        public bool Started { get; set; }

        /// <summary>
        /// The order matters. Settings are loaded only after the bridge has started and the
        /// two-second pause has passed, and the sockets and mDNS record are set up last.
        /// </summary>
        public void Start()
        {
            lock (gatewayLock)
            {
                // Set first so that a Restart queued while Start is running still sees the gateway
                // as started.
                Started = true;

                //  Start rdmNetQueue
                rdmNetQueue.Start();

                //  Start DmxBridge 2
                DmxBridge.Start();
                // Blocks the calling thread, with gatewayLock held, for two seconds after the
                // bridge starts.
                Thread.Sleep(2000);

                //  Load configuration
                Load();

                //  Create service host
                if (service == null)
                {
                    // Because of the null check the host is opened once, and is reopened only
                    // after Stop has closed it and cleared the field.
                    service = new ServiceHost(this, new Uri("net.pipe://localhost/Acn/Gateway"));
                    service.Open();
                }

                //  Setup listeners
                foreach (var networkInterface in StreamingAcnToUsbExpert.AcnInterfaces())
                {
                    // Each IPv4 address with a subnet mask gets its own socket. IPv6 addresses are
                    // skipped.
                    for (int i = 0; i < networkInterface.GetIPProperties().UnicastAddresses.Count; i++)
                    {
                        var address = networkInterface.GetIPProperties().UnicastAddresses[i];

                        if (address.Address.AddressFamily == AddressFamily.InterNetwork && address.IPv4Mask != null)
                            this.BindNetworkAdapter(address.Address);
                    }
                }

                //  Setup service
                mDNSService = new RegisterService();
                mDNSService.Name = String.Format(TitanDevice.Label + " RDMNet Gateway");
                mDNSService.RegType = "_rdmnet._udp";
                mDNSService.ReplyDomain = "local";
                // Advertised as _rdmnet._udp in the local domain with this fixed port.
                mDNSService.Port = 5569;

                var rdmNetPropertyTxt = new TxtRecord();

                // Publishes the device id from AcnId, which may be a generated temporary one, in
                // the TXT record under "id".
                rdmNetPropertyTxt.Add("id", AcnId.ToString());

                mDNSService.TxtRecord = rdmNetPropertyTxt;
                mDNSService.Register();

            }
        }

        /// <summary>
        /// Runs on the worker queue after address changes so that sockets are rebuilt for the
        /// current set of addresses.
        /// </summary>
        public void Restart()
        {
            lock (gatewayLock)
            {
                if (Started)
                {
                    Stop();
                    // A one-second pause between tearing down and rebuilding, held under
                    // gatewayLock.
                    Thread.Sleep(1000);
                    Start();
                }
            }
        }

        void BindNetworkAdapter(IPAddress address)
        {
            try
            {
                // Every socket shares the same device id but gets a new Guid.
                RdmNetDeviceSocket socket = new RdmNetDeviceSocket(AcnId, Guid.NewGuid(), @"Weltezo RDMNet Gateway");

                socket.UnhandledException += new UnhandledExceptionEventHandler(rdmNetSocket_UnhandledException);
                socket.NewRdmPacket += new EventHandler<NewPacketEventArgs<RdmPacket>>(rdmNetSocket_NewRdmPacket);

                // If Open throws, the socket is not added to the list and the error is logged.
                // Start carries on with the other addresses.
                socket.Open(address);

                lock (socketsLock)
                    rdmNetSockets.Add(socket);
            }
            catch (SocketException ex)
            {
                // Socket failures are logged with the address that could not be opened.
                ExceptionManager.LogException(new ApplicationException(String.Format("Failed to open interface '{0}' for RdmNet.", address), ex), System.Diagnostics.TraceEventType.Error);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
            }
        }

        void rdmNetSocket_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Error);
        }

        void rdmNetSocket_NewRdmPacket(object sender, NewPacketEventArgs<RdmPacket> e)
        {
            // Handing the packet to rdmNetQueue means packets from every socket are processed one
            // at a time, not on the socket's own event thread.
            rdmNetQueue.Invoke(new EventHandler<NewPacketEventArgs<RdmPacket>>(ProcessRdmNetPacket), sender, e);
        }

        void ProcessRdmNetPacket(object sender, NewPacketEventArgs<RdmPacket> e)
        {
            if (DmxBridge != null)
            {
                // The bridge's reply is sent back on the socket that received the request, to the
                // same endpoint. A null reply sends nothing.
                var packet = DmxBridge.ProcessPacket((RdmEndPoint)e.Source, e.Packet);

                var rdmNetSocket = sender as RdmNetSocket;

                if (packet != null)
                {
                    // When the reply has an empty source id, the overload without an explicit
                    // source is used. Otherwise the reply's own source id is passed through.
                    if (packet.Header.SourceId.Equals(UId.Empty))
                        rdmNetSocket.SendRdm(packet, new RdmEndPoint(e.Source), e.Packet.Header.SourceId);
                    else
                        rdmNetSocket.SendRdm(packet, new RdmEndPoint(e.Source), e.Packet.Header.SourceId, packet.Header.SourceId);
                }
            }
        }

        /// <summary>
        /// Queued bridge messages go through the same rdmNetQueue as incoming requests, so the two
        /// are never handled at the same time.
        /// </summary>
        void DmxBridge_NewRdmQueuedMessage(object sender, NewPacketEventArgs<RdmPacket> e)
        {
            rdmNetQueue.Invoke(new Action<RdmPacket>(ProcessQueuedMessage), e.Packet);
        }

        void ProcessQueuedMessage(RdmPacket packet)
        {
            // Holding socketsLock stops Stop from disposing or clearing sockets while a message is
            // being broadcast.
            lock (socketsLock)
            {
                foreach (var rdmnetSocket in rdmNetSockets)
                {
                    // Sent as a background message on every socket with a live TCP connection.
                    // Other sockets are skipped.
                    if (rdmnetSocket.IsTcpConnectionAlive())
                    {
                        rdmnetSocket.SendBackgroundRdm(packet);
                    }
                }
            }
        }

        /// <summary>
        /// Also called from Restart and Dispose. It leaves the worker queue running.
        /// </summary>
        public void Stop()
        {
            lock (gatewayLock)
            {
                // Settings are saved before the bridge is stopped, so the saved configuration is
                // the bridge's current one.
                Save();

                Started = false;

                if (service != null)
                {
                    service.Close();
                    service = null;
                }

                // The bridge is stopped before the discovery services and sockets are torn down.
                // rdmNetQueue is stopped last.
                DmxBridge.Stop();

                foreach (var slpService in slpServices)
                    slpService.Dispose();

                slpServices.Clear();

                if (mDNSService != null)
                {
                    mDNSService.Dispose();
                    mDNSService = null;
                }

                lock (socketsLock)
                {
                    foreach (var rdmNetSocket in rdmNetSockets)
                        rdmNetSocket.Dispose();

                    rdmNetSockets.Clear();
                }

                rdmNetQueue.Stop();
            }
        }

        public void Dispose()
        {
            // Unsubscribed before Stop so that no restart can be queued during teardown.
            NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
            Stop();
            DmxBridge.Dispose();
            worker.Dispose();
        }

        public StreamingAcnToUsbExpert DmxBridge { get; protected set; }

        /// <summary>
        /// Forwards to the bridge's LastStream.
        /// </summary>
        public StreamInformation DmxStreams
        {
            get { return DmxBridge.LastStream; }
        }

        /// <summary>
        /// Forwards to the bridge's FirstPort.
        /// </summary>
        public PortInformation DmxPorts
        {
            get { return DmxBridge.FirstPort; }
        }

        /// <summary>
        /// Bridge changes are made in memory and only written to storage by the next Stop.
        /// </summary>
        public void CreateDmxBridge(int sAcnUniverse, int usbPortIndex)
        {
            DmxBridge.CreateBridge(sAcnUniverse, usbPortIndex);
        }

        public void ClearDmxBridge(int sAcnUniverse)
        {
            DmxBridge.ClearBridge(sAcnUniverse);
        }

        public void ClearAllDmxBridges()
        {
            DmxBridge.ClearAllBridges();
        }

        protected void Save()
        {
            try
            {
                // Storage is isolated per user and assembly, so a different account or assembly
                // reads a different settings file.
                var store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

                // Any existing file is deleted, and then a new one is created that holds only the
                // current bridge configuration.
                if (store.FileExists(@"GatewaySettings.xml"))
                {
                    store.DeleteFile(@"GatewaySettings.xml");
                }

                using (var file = new IsolatedStorageFileStream(@"GatewaySettings.xml", System.IO.FileMode.Create, store))
                using (var writer = XmlWriter.Create(file))
                {
                    writer.WriteStartDocument();

                    // The bridge writes its own elements between the document start and end.
                    DmxBridge.SaveXml(writer);

                    writer.WriteEndDocument();
                }
            }
            catch(FileNotFoundException ex)
            {
                //This isn't actually a serious error, if the file is not found, there are
                //no settings to save.
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Warning);
            }
        }

        protected void Load()
        {
            try
            {
                var store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

                // When no settings file exists, nothing is loaded and the bridge keeps its current
                // configuration.
                if (store.FileExists(@"GatewaySettings.xml"))
                {
                    using (var file = new IsolatedStorageFileStream(@"GatewaySettings.xml", System.IO.FileMode.Open, store))
                    {
                        try
                        {
                            // Malformed or empty XML is ignored, so a blank file does not stop
                            // Start.
                            DmxBridge.LoadXml(XmlReader.Create(file));
                        }
                        catch (System.Xml.XmlException)
                        {
                            //Ignore blank setting.
                        }
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                //This isn't actually a serious error, if the file is not found, there are
                //no settings to load.
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Warning);
            }
        }
    }
}
