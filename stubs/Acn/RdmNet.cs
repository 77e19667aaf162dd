// Replacement for the ACN protocol library: RDM carried over the network (RDMnet) for the ACN gateway (050).
// Requests and replies travel as UDP datagrams on port 5569: the ACN root layer (vector RDMnet), a framing layer
// naming the gateway endpoint, and the RDM message from its start code to its checksum. Background (queued) messages
// go to the controllers that hold a TCP connection to the same port, in the same form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Acn.Rdm;
using Acn.Sockets;

namespace Acn.RdmNet.Sockets
{
    public class RdmNetSocket : IDisposable
    {
        public const int RdmNetPort = 5569;
        const int VectorRdmNetData = 0xcc;

        UdpClient udp;
        int sequence;

        public RdmNetSocket(UId rdmId, Guid senderId, string sourceName)
        {
            RdmId = rdmId;
            SenderId = senderId;
            SourceName = sourceName;
        }

        public UId RdmId { get; private set; }

        public Guid SenderId { get; private set; }

        public string SourceName { get; private set; }

        public event UnhandledExceptionEventHandler UnhandledException;

        /// <summary>A request has come in; its source is an <see cref="RdmEndPoint"/> whose Universe is the endpoint.</summary>
        public event EventHandler<NewPacketEventArgs<RdmPacket>> NewRdmPacket;

        public virtual void Open(IPAddress localAddress)
        {
            Open(new IPEndPoint(localAddress, RdmNetPort));
        }

        /// <summary>Binds the given local end point; a controller takes port 0 (any free port) for its requests.</summary>
        public void Open(IPEndPoint localEndPoint)
        {
            udp = new UdpClient(localEndPoint);
            var bound = udp;
            new Thread(() => Receive(bound)) { IsBackground = true, Name = "RDMnet " + localEndPoint }.Start();
        }

        void Receive(UdpClient client)
        {
            while (true)
            {
                var remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram;
                try
                {
                    datagram = client.Receive(ref remote);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    return;     // closed
                }
                try
                {
                    int endpoint;
                    var packet = ReadPacket(datagram, out endpoint);
                    if (packet != null)
                        NewRdmPacket?.Invoke(this, new NewPacketEventArgs<RdmPacket>(new RdmEndPoint(remote, endpoint), packet));
                }
                catch (Exception ex)
                {
                    RaiseUnhandledException(ex);
                }
            }
        }

        protected void RaiseUnhandledException(Exception ex)
        {
            UnhandledException?.Invoke(this, new UnhandledExceptionEventArgs(ex, false));
        }

        /// <summary>The RDM message of a datagram, or null where it is not RDMnet or its checksum is wrong.</summary>
        static RdmPacket ReadPacket(byte[] datagram, out int endpoint)
        {
            endpoint = 0;
            var reader = new RdmBinaryReader(new MemoryStream(datagram));
            var root = AcnRootLayer.Read(reader);
            if (root == null || root.ProtocolId != AcnRootLayer.VectorRdmNet)
                return null;
            reader.ReadPduLength();
            if (reader.ReadNetworkInt32() != VectorRdmNetData)
                return null;
            reader.ReadBytes(64 + 4);       // source name, sequence
            endpoint = (ushort)reader.ReadNetworkInt16();
            reader.ReadPduLength();
            long start = reader.BaseStream.Position;
            if (reader.ReadByte() != 0xcc || reader.ReadByte() != 0x01)
                return null;
            var packet = RdmPacket.ReadPacketRaw(reader);
            int length = (int)(reader.BaseStream.Position - start);
            short checksum = reader.ReadNetworkInt16();
            return RdmPacket.CalculateChecksum(datagram.Skip((int)start).Take(length).ToArray()) == checksum ? packet : null;
        }

        protected byte[] WritePacket(RdmPacket packet, int endpoint)
        {
            var stream = new MemoryStream();
            var writer = new RdmBinaryWriter(stream);
            new AcnRootLayer { ProtocolId = AcnRootLayer.VectorRdmNet, SenderId = SenderId }.Write(writer);
            writer.WritePduStart();
            writer.WriteNetwork(VectorRdmNetData);
            var name = new byte[64];
            Encoding.UTF8.GetBytes(SourceName, 0, Math.Min(SourceName.Length, 63), name, 0);
            writer.Write(name);
            writer.WriteNetwork(Interlocked.Increment(ref sequence));
            writer.WriteNetwork((short)endpoint);
            writer.WritePduStart();
            long start = stream.Position;
            writer.Write((byte)0xcc);
            writer.Write((byte)0x01);
            RdmPacket.WritePacket(packet, writer);
            writer.Flush();
            writer.WriteNetwork(RdmPacket.CalculateChecksum(stream.ToArray().Skip((int)start).ToArray()));
            writer.EndPdu();
            writer.EndPdu();
            writer.EndPdu();
            return stream.ToArray();
        }

        public void SendRdm(RdmPacket packet, RdmEndPoint target, UId targetId)
        {
            SendRdm(packet, target, targetId, RdmId);
        }

        /// <summary>Sends the message to the target's endpoint, addressed from sourceId to targetId.</summary>
        public void SendRdm(RdmPacket packet, RdmEndPoint target, UId targetId, UId sourceId)
        {
            packet.Header.DestinationId = targetId;
            packet.Header.SourceId = sourceId;
            var datagram = WritePacket(packet, target.Universe);
            udp.Send(datagram, datagram.Length, target);
        }

        public virtual void Dispose()
        {
            udp?.Close();
            udp = null;
        }
    }

    /// <summary>
    /// The device side: answers controllers over UDP, and keeps the TCP connections controllers open to it for the
    /// background queue.
    /// </summary>
    public class RdmNetDeviceSocket : RdmNetSocket
    {
        readonly List<TcpClient> controllers = new List<TcpClient>();
        TcpListener listener;

        public RdmNetDeviceSocket(UId rdmId, Guid senderId, string sourceName) : base(rdmId, senderId, sourceName) { }

        public override void Open(IPAddress localAddress)
        {
            base.Open(localAddress);
            listener = new TcpListener(localAddress, RdmNetPort);
            listener.Start();
            var bound = listener;
            new Thread(() => Accept(bound)) { IsBackground = true, Name = "RDMnet TCP " + localAddress }.Start();
        }

        void Accept(TcpListener bound)
        {
            while (true)
            {
                try
                {
                    var client = bound.AcceptTcpClient();
                    lock (controllers)
                        controllers.Add(client);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;     // stopped
                }
            }
        }

        public bool IsTcpConnectionAlive()
        {
            lock (controllers)
            {
                controllers.RemoveAll(c => !c.Connected);
                return controllers.Count > 0;
            }
        }

        /// <summary>Sends a queued message to every connected controller (endpoint 0, the gateway itself).</summary>
        public void SendBackgroundRdm(RdmPacket packet)
        {
            packet.Header.SourceId = RdmId;
            var data = WritePacket(packet, 0);
            lock (controllers)
            {
                foreach (var controller in controllers.ToList())
                {
                    try
                    {
                        controller.GetStream().Write(data, 0, data.Length);
                    }
                    catch (IOException ex)
                    {
                        controllers.Remove(controller);
                        RaiseUnhandledException(ex);
                    }
                }
            }
        }

        public override void Dispose()
        {
            listener?.Stop();
            listener = null;
            lock (controllers)
            {
                controllers.ForEach(c => c.Close());
                controllers.Clear();
            }
            base.Dispose();
        }
    }
}

namespace Acn.Slp
{
    /// <summary>
    /// An SLP (RFC 2608) service agent advertising one service. The gateway keeps a list of them and disposes them on
    /// stop; it creates none, so only that is here.
    /// </summary>
    public class SlpServiceAgent : IDisposable
    {
        public void Dispose() { }
    }
}
