// Replacement for the ACN protocol library: streaming ACN (ANSI E1.31) data packets and the socket that receives
// them, only the members the ACN gateway (050) and 030 call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Acn.Packets.Dmp;
using Acn.Packets.sAcn;
using Acn.Sockets;

namespace Acn.Packets.Dmp
{
    /// <summary>
    /// The DMP layer of a data packet (E1.31 section 7): one set-property message whose values are the start code
    /// followed by up to 512 slots.
    /// </summary>
    public class StreamingAcnDmpPdu
    {
        public byte[] Data { get; set; } = new byte[1];
    }
}

namespace Acn.Packets.sAcn
{
    /// <summary>
    /// The E1.31 framing layer of a data packet (section 6).
    /// </summary>
    public class StreamingAcnFramingPdu
    {
        public const int VectorDataPacket = 2;

        public string SourceName { get; set; } = string.Empty;

        /// <summary>0 to 200; 100 by default.</summary>
        public byte Priority { get; set; } = 100;

        /// <summary>The universe whose synchronisation packet releases this data; 0 for none.</summary>
        public short SyncPacketAddress { get; set; }

        public byte SequenceNumber { get; set; }

        /// <summary>Bit 7 preview data, bit 6 stream terminated, bit 5 force synchronisation.</summary>
        public byte Options { get; set; }

        public short Universe { get; set; }
    }

    public class StreamingAcnDmxPacket
    {
        public AcnRootLayer Root { get; set; } = new AcnRootLayer { ProtocolId = AcnRootLayer.VectorE131Data };

        public StreamingAcnFramingPdu Framing { get; set; } = new StreamingAcnFramingPdu();

        public StreamingAcnDmpPdu Dmx { get; set; } = new StreamingAcnDmpPdu();

        public byte[] ToArray()
        {
            var stream = new MemoryStream();
            var writer = new AcnBinaryWriter(stream);
            Root.Write(writer);
            writer.WritePduStart();
            writer.WriteNetwork(StreamingAcnFramingPdu.VectorDataPacket);
            var name = new byte[64];
            Encoding.UTF8.GetBytes(Framing.SourceName, 0, Math.Min(Framing.SourceName.Length, 63), name, 0);
            writer.Write(name);
            writer.Write(Framing.Priority);
            writer.WriteNetwork(Framing.SyncPacketAddress);
            writer.Write(Framing.SequenceNumber);
            writer.Write(Framing.Options);
            writer.WriteNetwork(Framing.Universe);
            writer.WritePduStart();
            writer.Write((byte)0x02);                   // VECTOR_DMP_SET_PROPERTY
            writer.Write((byte)0xa1);                   // address and data type
            writer.WriteNetwork((short)0);              // first property address
            writer.WriteNetwork((short)1);              // address increment
            writer.WriteNetwork((short)Dmx.Data.Length);
            writer.Write(Dmx.Data);
            writer.EndPdu();
            writer.EndPdu();
            writer.EndPdu();
            return stream.ToArray();
        }

        /// <summary>
        /// Parses an E1.31 data packet; returns null for anything else (other vectors, malformed DMP layer). A root
        /// layer given replaces E1.31's: its packet identifier and protocol id are the ones expected.
        /// </summary>
        public static StreamingAcnDmxPacket Read(byte[] buffer, int length, AcnRootLayer rootLayer = null)
        {
            try
            {
                var reader = new AcnBinaryReader(new MemoryStream(buffer, 0, length));
                var root = AcnRootLayer.Read(reader, rootLayer);
                if (root == null || root.ProtocolId != (rootLayer == null ? AcnRootLayer.VectorE131Data : rootLayer.ProtocolId))
                    return null;
                reader.ReadPduLength();
                if (reader.ReadNetworkInt32() != StreamingAcnFramingPdu.VectorDataPacket)
                    return null;
                var framing = new StreamingAcnFramingPdu
                {
                    SourceName = Encoding.UTF8.GetString(reader.ReadBytes(64)).TrimEnd('\0'),
                    Priority = reader.ReadByte(),
                    SyncPacketAddress = reader.ReadNetworkInt16(),
                    SequenceNumber = reader.ReadByte(),
                    Options = reader.ReadByte(),
                    Universe = reader.ReadNetworkInt16(),
                };
                reader.ReadPduLength();
                if (reader.ReadByte() != 0x02 || reader.ReadByte() != 0xa1 || reader.ReadNetworkInt16() != 0 || reader.ReadNetworkInt16() != 1)
                    return null;
                int count = reader.ReadNetworkInt16();
                if (count < 1 || count > 513)
                    return null;
                var data = reader.ReadBytes(count);
                return data.Length == count ? new StreamingAcnDmxPacket { Root = root, Framing = framing, Dmx = new StreamingAcnDmpPdu { Data = data } } : null;
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }
    }
}

namespace Acn.Sockets
{
    /// <summary>
    /// The DMX512 start codes the gateway tells apart.
    /// </summary>
    public enum DmxStartCodes
    {
        NullStartCode = 0x00,
        Rdm = 0xcc,
        ChannelPriority = 0xdd,
    }

    /// <summary>
    /// Receives sACN on one local interface: joins the multicast group of each universe asked for
    /// (239.255.hi.lo, port 5568), and raises only the packets of those universes that are not out of sequence.
    /// A derived socket may take another port, multicast base and root layer.
    /// </summary>
    public class StreamingAcnSocket : IDisposable
    {
        public const int DefaultPort = 5568;

        readonly List<int> dmxUniverses = new List<int>();
        readonly Dictionary<Tuple<Guid, int>, byte> lastSequence = new Dictionary<Tuple<Guid, int>, byte>();
        Socket socket;
        AcnRootLayer rootLayer;

        /// <summary>
        /// The sender id would identify what the socket sends; here it only receives.
        /// </summary>
        public StreamingAcnSocket(Guid senderId, string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; private set; }

        public virtual int Port => DefaultPort;

        /// <summary>The first two bytes of each universe's multicast group.</summary>
        protected virtual byte[] GetBaseAddress() => new byte[] { 239, 255, 0, 0 };

        /// <summary>Whether packets carry <see cref="GetRootLayer"/> in place of E1.31's root layer.</summary>
        protected virtual bool OverrideRootLayer => false;

        protected virtual AcnRootLayer GetRootLayer() => new AcnRootLayer { ProtocolId = AcnRootLayer.VectorE131Data };

        public IPAddress LocalAddress { get; private set; }

        public event UnhandledExceptionEventHandler UnhandledException;

        public event EventHandler<NewPacketEventArgs<StreamingAcnDmxPacket>> NewPacket;

        public ReadOnlyCollection<int> DmxUniverses
        {
            get { lock (dmxUniverses) return dmxUniverses.ToList().AsReadOnly(); }
        }

        public static IPAddress GetUniverseAddress(int universe)
        {
            return new IPAddress(new byte[] { 239, 255, (byte)(universe >> 8), (byte)universe });
        }

        IPAddress GetGroupAddress(int universe)
        {
            var address = GetBaseAddress();
            return new IPAddress(new byte[] { address[0], address[1], (byte)(universe >> 8), (byte)universe });
        }

        /// <summary>
        /// Binds the sACN port (shared with other sockets) and takes multicast for this interface's address.
        /// </summary>
        public void Open(IPAddress localAddress)
        {
            LocalAddress = localAddress;
            rootLayer = OverrideRootLayer ? GetRootLayer() : null;
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(new IPEndPoint(IPAddress.Any, Port));
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localAddress.GetAddressBytes());
            var bound = socket;
            new Thread(() => Receive(bound)) { IsBackground = true, Name = "sACN " + localAddress }.Start();
        }

        public void JoinDmxUniverse(int universe)
        {
            lock (dmxUniverses)
            {
                if (dmxUniverses.Contains(universe))
                    throw new InvalidOperationException(string.Format("Universe {0} is already joined.", universe));
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(GetGroupAddress(universe), LocalAddress));
                dmxUniverses.Add(universe);
            }
        }

        public void DropDmxUniverse(int universe)
        {
            lock (dmxUniverses)
            {
                if (!dmxUniverses.Remove(universe))
                    throw new InvalidOperationException(string.Format("Universe {0} is not joined.", universe));
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(GetGroupAddress(universe), LocalAddress));
            }
        }

        void Receive(Socket socket)
        {
            var buffer = new byte[1144];
            while (true)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = socket.ReceiveFrom(buffer, ref remote);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    return;     // closed
                }
                try
                {
                    var packet = StreamingAcnDmxPacket.Read(buffer, length, rootLayer);
                    if (packet != null && IsWanted(packet))
                        RaiseNewPacket((IPEndPoint)remote, packet);
                }
                catch (Exception ex)
                {
                    UnhandledException?.Invoke(this, new UnhandledExceptionEventArgs(ex, false));
                }
            }
        }

        /// <summary>
        /// The universe must be joined; and per E1.31 section 6.7.2 a packet whose sequence number is behind the
        /// last one of its source and universe by less than 20 is out of order and is dropped.
        /// </summary>
        bool IsWanted(StreamingAcnDmxPacket packet)
        {
            lock (dmxUniverses)
                if (!dmxUniverses.Contains(packet.Framing.Universe))
                    return false;
            var key = Tuple.Create(packet.Root.SenderId, (int)packet.Framing.Universe);
            lock (lastSequence)
            {
                byte last;
                if (lastSequence.TryGetValue(key, out last))
                {
                    int difference = (sbyte)(packet.Framing.SequenceNumber - last);
                    if (difference <= 0 && difference > -20)
                        return false;
                }
                lastSequence[key] = packet.Framing.SequenceNumber;
            }
            return true;
        }

        protected virtual void RaiseNewPacket(IPEndPoint source, StreamingAcnDmxPacket newPacket)
        {
            NewPacket?.Invoke(this, new NewPacketEventArgs<StreamingAcnDmxPacket>(source, newPacket));
        }

        public void Dispose()
        {
            socket?.Close();
            socket = null;
        }
    }
}
