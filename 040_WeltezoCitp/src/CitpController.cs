/*
 * Discovers CITP peers and keeps one broker per peer. OpenSockets opens a multicast socket on each
 * usable IPv4 address, and a timer announces this console on all of them about every two seconds.
 * Received packets are queued on a worker that exists only after the session first connects. A
 * peer-location packet that advertises a TCP port makes ProcessPeerLocation connect and register a
 * broker by endpoint, and later packets from that endpoint go to that broker. Start must run once;
 * Stop or Dispose releases everything, and a network address change rebuilds the sockets after a
 * five-second delay.
 */
using Weltezo.Citp.Brokers;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.Utilities.Threading;
using Citp.Packets;
using Citp.Packets.PInf;
using Citp.Sockets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Weltezo.Acw.Citp;
using System.ServiceModel;

namespace Weltezo.Citp
{
    public class CitpController : IDisposable
    {
        /// <summary>
        /// Created on the first Connected event and disposed only in Stop. While it is null,
        /// incoming packets, disconnects and show changes are ignored; broker creation, packet
        /// delivery and disconnect handling all run through it.
        /// </summary>
        protected General.Utilities.InvokeQueue worker;

        /// <summary>
        /// Holds one socket per usable IPv4 unicast address. A non-empty list is how Start and
        /// OpenSockets tell that the sockets are already open.
        /// </summary>
        private List<CitpMulticastSocket> multicastSockets = new List<CitpMulticastSocket>();
        /// <summary>
        /// Each arm fires PollPeerLocation once, and that method re-arms it for 2000 ms. Announcing
        /// repeats until CloseSockets or a send failure sets this to null.
        /// </summary>
        private Timer pollTimer;

        private Titan.IconManager icons = new Titan.IconManager();

        /// <summary>
        /// The same instance goes to the hub in StartAcw and to each visualiser broker, so both
        /// work on one selection.
        /// </summary>
        Titan.SelectionManager selection = new Titan.SelectionManager();

        private TitanSessionManager acw;

        /// <summary>
        /// Runs RebuildSockets after the delay below whenever an address change is reported.
        /// </summary>
        General.Utilities.Threading.DeferredTask networkAddressChangedDeferredTask;

        TimeSpan networkAddressChangedDeferredTask_Delay = TimeSpan.FromSeconds(5);

        AcwCitpHub acwCitpHub;

        /// <summary>
        /// Brokers keyed by the peer's remote endpoint; every read or change happens under
        /// lock(clients). While an endpoint has an entry, no new connection is attempted for it.
        /// </summary>
        Dictionary<IPEndPoint, CitpBroker> clients = new Dictionary<IPEndPoint, CitpBroker>();

        DmxFilter.TitanDmxFilter dmxFilter;

        ActiveFixture.PersonalityManager personalityLibrary = new ActiveFixture.PersonalityManager();

        public CitpController()
        {
            
            // Acw is assigned before the DMX filter is built, because the filter is constructed
            // from the session manager.
            this.Acw = new TitanSessionManager();

            this.DmxFilter = new DmxFilter.TitanDmxFilter(this.Acw);

            networkAddressChangedDeferredTask = new General.Utilities.Threading.DeferredTask();
            networkAddressChangedDeferredTask.Work = () => { RebuildSockets(); };
            // Logs any exception that escapes the rebuild work.
            networkAddressChangedDeferredTask.UnhandledException += (o, e) =>
                { ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error); };

        }

        protected virtual TitanSessionManager Acw
        {
            get { return acw; }

            // Moves the three event handlers from the old session to the new one, so a replaced
            // session no longer calls into this controller; assigning the same instance does
            // nothing.
            set
            {
                if (acw != value)
                {
                    if (acw != null)
                    {
                        acw.Connected -= acw_Connected;
                        acw.Disconnected -= acw_Disconnected;
                        acw.ShowConnectionChanged -= acw_ShowConnectionChanged;
                    }

                    acw = value;

                    if (acw != null)
                    {
                        acw.Connected += acw_Connected;
                        acw.Disconnected += acw_Disconnected;
                        acw.ShowConnectionChanged += acw_ShowConnectionChanged;
                    }
                }
            }
        }

        void acw_Connected(object sender, EventArgs e)
        {
            // Only the first connection creates the queue; later reconnects reuse it.
            if (worker == null)
                worker = new General.Utilities.InvokeQueue();
        }

        void acw_Disconnected(object sender, EventArgs e)
        {
            // Drops every broker when the session goes away, running on the worker like the other
            // broker work.
            if (worker != null)
                worker.Invoke(() => DisposeAllClients());
        }
    
        void acw_ShowConnectionChanged(object sender, EventArgs e)
        {
            if (worker != null)
            {
                // A show change sends an announce at once and restarts the 2000 ms timer from this
                // run.
                worker.Invoke(() => { PollPeerLocation(null); });
            }
        }

        public void Start()
        {
            ExceptionManager.Initialise();

            // Thrown outside the try, so this error reaches the caller while later failures are
            // only logged.
            if (this.multicastSockets.Count > 0)
                throw new InvalidOperationException("This controller has already been started!");

            // Order of startup: session, icons, address-change hook, sockets with the first
            // announce, then the hub. A failure is logged and leaves whatever already started
            // running.
            try
            {
                acw.Start();
                icons.Start();

                NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;

                OpenSockets();
                StartAcw();
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Critical);
            }
        }

        void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // The rebuild is not done inline; it is handed to the deferred task with a five-second
            // delay.
            networkAddressChangedDeferredTask.RunDefered(networkAddressChangedDeferredTask_Delay);
        }

        private void OpenSockets()
        {
            // Walks every interface that is Up. A SocketException skips the rest of that
            // interface's addresses but not the other interfaces, and the method ends by creating
            // the poll timer and sending the first announce directly.
            lock (this)
            {
                if (this.multicastSockets.Count > 0)
                    throw new InvalidOperationException("The sockets are already open. Need to close first.");

                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    try
                    {
                        if (networkInterface.OperationalStatus == OperationalStatus.Up)
                        {
                            for (int i = 0; i < networkInterface.GetIPProperties().UnicastAddresses.Count; i++)
                            {
                                UnicastIPAddressInformation unicastIPAddressInformation = networkInterface.GetIPProperties().UnicastAddresses[i];

                                // Keeps only IPv4 addresses that have a mask, are not loopback and
                                // are not IPAddress.None.
                                if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork &&
                                    unicastIPAddressInformation.IPv4Mask != null &&
                                    IPAddress.IsLoopback(unicastIPAddressInformation.Address) == false &&
                                    unicastIPAddressInformation.Address != IPAddress.None
                                    )
                                {
                                    CitpMulticastSocket newSocket = new CitpMulticastSocket();
                                    newSocket.NewPacket += newSocket_NewPacket;
                                    newSocket.Open(unicastIPAddressInformation.Address);

                                    this.multicastSockets.Add(newSocket);
                                }
                            }
                        }
                    }
                    catch (SocketException e)
                    {
                        ExceptionManager.LogException(e, TraceEventType.Warning);
                    }
                }

                // Created with no due time, so it does not fire on its own; the direct call below
                // sends the first announce and arms it for 2000 ms.
                this.pollTimer = new Timer(PollPeerLocation);
                this.PollPeerLocation(null);
            }
        }

        private void CloseSockets()
        {
            // Disarms and disposes the timer first, then disposes every socket and clears the list
            // so OpenSockets can run again.
            lock (this)
            {
                if (this.pollTimer != null)
                {
                    this.pollTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    this.pollTimer.Dispose();
                    this.pollTimer = null;
                }

                foreach (var socket in multicastSockets)
                {
                    socket.Dispose();
                }

                this.multicastSockets.Clear();
            }
        }

        private void RebuildSockets()
        {
            try
            {
                // Holds lock(this) across both steps so no other locked section runs between the
                // close and the reopen; the nested locks re-enter, since Monitor locks are
                // reentrant. Errors are logged, not thrown back into the deferred task.
                lock (this)
                {
                    CloseSockets();
                    OpenSockets();
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Critical);
            }
        }

        private void DisposeAllClients()
        {
            // Called from the worker when the session disconnects and directly from Stop. Clear
            // comes after the loop because the dictionary must not change while it is being
            // enumerated.
            lock (clients)
            {
                foreach (var client in clients.Values)
                {
                    client.Dispose();
                }

                clients.Clear();
            }
        }

        public void Stop()
        {
            // Tears down roughly in reverse of Start: hook, timer and sockets, brokers, worker,
            // icons, session. Each reference is set to null, so a second call (Dispose calls Stop
            // again) skips what is already released.
            try
            {
                NetworkChange.NetworkAddressChanged -= this.NetworkChange_NetworkAddressChanged;

                CloseSockets();

                DisposeAllClients();

                if (worker != null)
                {
                    worker.Dispose();
                    worker = null;
                }

                if (icons != null)
                {
                    icons.Stop();
                    icons = null;
                }

                if (acw != null)
                {
                    acw.Dispose();
                    acw = null;
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Critical);
            }
        }

        /// <summary>
        /// Runs last in Start; a bad configured address or a hosting failure reaches Start's catch
        /// and is logged.
        /// </summary>
        void StartAcw()
        {
            // The hub shares this controller's selection manager, and local clients reach it at
            // the address in the settings (a named pipe unless the config names another).
            acwCitpHub = new AcwCitpHub(selection);
            acwCitpHub.Start(new[]{
                new Uri(Properties.Settings.Default.CitpHubAddress)
            });
        }

        private void newSocket_NewPacket(object sender, CitpNewPacketEventArgs e)
        {
            // Runs on the socket's receive path and passes all work to the worker; with no worker,
            // before the first connection or after Stop, the packet is dropped. A peer-location
            // packet is queued for ProcessPeerLocation and is also delivered, like every packet,
            // to any broker already registered for its endpoint.
            if (worker != null)
            {
                if (e.Packet is CitpPInfPeerLocation)
                {
                    // Queued with the endpoint's hash code as the key, and the endpoint and packet
                    // passed as separate arguments.
                    worker.UniqueInvoke(e.RemoteEndPoint.GetHashCode(), new ProcessPeerLocationHandler(this.ProcessPeerLocation), e.RemoteEndPoint, (CitpPInfPeerLocation)e.Packet);
                }

                worker.Invoke(() =>
                {
                    lock (clients)
                    {
                        CitpBroker client = null;

                        // Packets from an endpoint with no broker are ignored. A broker exists
                        // only after a peer-location packet with a non-zero TCP port has been
                        // processed for that endpoint.
                        if (clients.TryGetValue(e.RemoteEndPoint, out client))
                        {
                            client.ProcessPacket(e.Packet);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// ProcessPeerLocation is always called from the worker thread.
        /// </summary>
        private void ProcessPeerLocation(IPEndPoint source, CitpPInfPeerLocation packet)
        {
            // Creates at most one broker per endpoint: a peer that advertises port 0, or one
            // already in clients, gets none. The connect and registration happen under
            // lock(clients), so packet delivery and disconnect handling can wait up to the
            // 10-second connect time. Starting and logging the broker happen after the lock is
            // released.
            try
            {
                CitpBroker broker = null;

                lock (clients)
                {
                    if (packet.ListeningTCPPort != 0 && clients.ContainsKey(source) == false)
                    {
                        try
                        {
                            TcpClient tcpClient = new TcpClient();

                            // A connect that does not finish within 10 seconds still registers a
                            // CitpUnreachableBroker, so that endpoint is not tried again while it
                            // stays in clients.
                            if (!tcpClient.ConnectAsync(source.Address, (int)packet.ListeningTCPPort).Wait(TimeSpan.FromSeconds(10)))
                                broker = new CitpUnreachableBroker(acw);
                            else
                            {
                                // Only Visualizer and MediaServer get brokers. Any other type has
                                // its connection closed and leaves broker null, so nothing is
                                // registered and that peer's next announce tries again.
                                switch (packet.Type)
                                {
                                    case "Visualizer":
                                        broker = new CitpVisualiserBroker(tcpClient, acw, icons, DmxFilter, PersonalityLibrary, selection);
                                        break;
                                    case "MediaServer":
                                        broker = new CitpMediaBroker(tcpClient, acw, icons, PersonalityLibrary);
                                        break;
                                    default:
                                        tcpClient.Close();
                                        break;
                                }
                            }
                        }
                        catch (SocketException)
                        {
                            // A socket failure, thrown directly or wrapped in an
                            // AggregateException by Wait, is handled like a timeout.
                            broker = new CitpUnreachableBroker(acw);
                        }
                        catch (AggregateException ex) when (ex.InnerException is SocketException)
                        {
                            broker = new CitpUnreachableBroker(acw);
                        }

                        if (broker != null)
                        {
                            // client_Disconnected uses Endpoint as the key when it removes the
                            // broker, so it must be set here.
                            broker.Endpoint = source;
                            broker.Disconnected += client_Disconnected;

                            clients.Add(source, broker);
                        }
                    }
                }
                // Outside the lock the broker gets the announce and is started. It is logged as a
                // warning if unreachable and as information otherwise; a SocketException from
                // these steps is swallowed by the outer catch.
                if (broker != null)
                {
                    broker.ProcessPeerInformation(packet);
                    broker.Start();
                    var clientInfo = string.Format("{0} {1} [{2}]", packet.Type, packet.Name, source.ToString());
                    if (broker is CitpUnreachableBroker)
                        broker.LogEventWarning(acw, "CITP Unreachable Device", clientInfo);
                    else
                        broker.LogEventInformation(acw, "CITP Device Connected", clientInfo);
                }
            }
            catch(SocketException)
            {
            }
        }

        private void client_Disconnected(object sender, EventArgs e)
        {
            // With no worker the event is ignored. Otherwise the broker is logged, removed by its
            // own Endpoint and disposed on the worker under lock(clients), and the next announce
            // from that endpoint creates a new broker.
            if (worker != null)
            {
                worker.Invoke(() =>
                {
                    lock (clients)
                    {
                        var client = sender as CitpBroker;
                        if (client != null)
                        {
                            client.LogEventInformation(acw, "CITP Device Disconnected", string.Format("{0} {1} [{2}]", client.TypeName, client.Name, client.Endpoint.ToString()));
                            clients.Remove(client.Endpoint);

                            client.Dispose();
                        }
                    }
                });
            }
        }

        private void PollPeerLocation(object state)
        {
            // Called by the timer, by OpenSockets and on show changes. A send failure is logged
            // and disposes the timer, which stops periodic announcing until the sockets are
            // rebuilt.
            try
            {
                SendPeerLocation();
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);

                lock (this)
                {
                    if (this.pollTimer != null)
                    {
                        this.pollTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        this.pollTimer.Dispose();
                        this.pollTimer = null;
                    }
                }
            }

            lock (this)
            {
                if (this.pollTimer != null)
                {
                    // Due time 2000 ms with no period: each run schedules the next, so the
                    // interval counts from the end of a send and timer-driven runs never overlap.
                    this.pollTimer.Change(2000, Timeout.Infinite);
                }
            }
        }

        protected void SendPeerLocation()
        {
            // Builds one announce that names this side as a LightingConsole with no TCP port and
            // calls BeginSend on each open socket; with no sockets nothing is sent.
            var packet = new CitpPInfPeerLocation();

            packet.ListeningTCPPort = 0; // We don't have a server
            packet.Type = "LightingConsole";
            packet.Name = "Weltezo Titan";
            packet.State = "Running";

            // Send to all networks so peers can identify us.
            foreach (var socket in multicastSockets)
            {
                socket.BeginSend(packet);
            }
        }

        /// <summary>
        /// Lets UniqueInvoke take ProcessPeerLocation together with its two arguments.
        /// </summary>
        delegate void ProcessPeerLocationHandler(IPEndPoint source, CitpPInfPeerLocation packet);
       
        /// <summary>
        /// Passed to each visualiser broker when it is created.
        /// </summary>
        internal DmxFilter.TitanDmxFilter DmxFilter
        {
            get { return dmxFilter; }
            set { dmxFilter = value; }
        }

        /// <summary>
        /// Passed to each visualiser and media broker when it is created.
        /// </summary>
        public ActiveFixture.PersonalityManager PersonalityLibrary
        {
            get { return personalityLibrary; }
            set { personalityLibrary = value; }
        }

        public void Dispose()
        {
            // Only calls Stop, so calling Dispose after Stop finds the worker, icons and session
            // already null and does not release them twice.
            this.Stop();
        }
    }
}
