// Replacement for the ACN protocol library: a set of streaming ACN sockets, one per local network adapter, for
// 030's live DMX; only the members 030 calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Acn.Packets.sAcn;

namespace Acn.Sockets
{
    /// <summary>
    /// Opens one socket from the factory on each adapter chosen, keeps every socket joined to the same universes and
    /// passes on what they raise.
    /// </summary>
    public class MultiStreamingAcnSocket<TSocket> : IDisposable where TSocket : StreamingAcnSocket
    {
        readonly Func<TSocket> createSocket;
        readonly List<IPAddress> adapters = new List<IPAddress>();
        readonly List<TSocket> sockets = new List<TSocket>();
        HashSet<int> universes = new HashSet<int>();

        public MultiStreamingAcnSocket(Func<TSocket> createSocket)
        {
            this.createSocket = createSocket;
        }

        /// <summary>Whether Start opens the sockets to receive; only then are universes joined.</summary>
        public bool OpenReceive { get; set; }

        public event UnhandledExceptionEventHandler UnhandledException;

        public event EventHandler<NewPacketEventArgs<StreamingAcnDmxPacket>> NewPacket;

        /// <summary>
        /// Chooses the IPv4 address of every adapter that is not down (Mono reads loopback as neither up nor down).
        /// </summary>
        public void SetAllNetworkAdapters()
        {
            adapters.Clear();
            adapters.AddRange(from adapter in NetworkInterface.GetAllNetworkInterfaces()
                              where adapter.OperationalStatus != OperationalStatus.Down
                              from address in adapter.GetIPProperties().UnicastAddresses
                              where address.Address.AddressFamily == AddressFamily.InterNetwork
                              select address.Address);
        }

        public void Start()
        {
            lock (sockets)
            {
                foreach (var address in adapters)
                {
                    var socket = createSocket();
                    socket.UnhandledException += (sender, e) => UnhandledException?.Invoke(sender, e);
                    socket.NewPacket += (sender, e) => NewPacket?.Invoke(sender, e);
                    if (OpenReceive)
                        socket.Open(address);
                    sockets.Add(socket);
                }
                Join();
            }
        }

        /// <summary>Joins the universes given on every socket and drops those no longer asked for.</summary>
        public void SetDmxUniverses(IEnumerable<int> dmxUniverses)
        {
            lock (sockets)
            {
                universes = new HashSet<int>(dmxUniverses);
                Join();
            }
        }

        void Join()
        {
            if (!OpenReceive)
                return;
            foreach (var socket in sockets)
            {
                foreach (int universe in socket.DmxUniverses.Except(universes))
                    socket.DropDmxUniverse(universe);
                foreach (int universe in universes.Except(socket.DmxUniverses))
                    socket.JoinDmxUniverse(universe);
            }
        }

        public void Stop()
        {
            lock (sockets)
            {
                foreach (var socket in sockets)
                    socket.Dispose();
                sockets.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
