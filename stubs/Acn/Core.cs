// Replacement for the ACN protocol library (E1.17 root layer, E1.31 sACN, E1.20 RDM, RDMnet): only the members
// the ACN gateway (050) calls, written from its callers and the published standards.
using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace Acn.Sockets
{
    public class NewPacketEventArgs<TPacket> : EventArgs
    {
        public NewPacketEventArgs(IPEndPoint source, TPacket packet)
        {
            Source = source;
            Packet = packet;
        }

        public IPEndPoint Source { get; private set; }

        public TPacket Packet { get; private set; }
    }
}

namespace Acn
{
    /// <summary>
    /// The ACN root layer (E1.17 and E1.31 section 5): preamble (its size, the post-amble size and the packet
    /// identifier), then the root PDU with its vector (the protocol id) and the sender's CID.
    /// </summary>
    public class AcnRootLayer
    {
        public const int VectorE131Data = 4;
        public const int VectorRdmNet = 5;

        readonly byte[] packetIdentifier;

        /// <summary>The E1.17 root layer, packet identifier "ASC-E1.17".</summary>
        public AcnRootLayer() : this("ASC-E1.17") { }

        /// <summary>A root layer under another packet identifier: ASCII, null padded to at least 12 bytes.</summary>
        public AcnRootLayer(string packetId)
        {
            packetIdentifier = new byte[Math.Max(12, packetId.Length)];
            System.Text.Encoding.ASCII.GetBytes(packetId, 0, packetId.Length, packetIdentifier, 0);
        }

        public int ProtocolId { get; set; }

        public Guid SenderId { get; set; }

        /// <summary>
        /// Writes the layer; the length of the PDU is patched by <see cref="AcnBinaryWriter.EndPdu"/> once the inner
        /// layers are written.
        /// </summary>
        public void Write(AcnBinaryWriter writer)
        {
            writer.WriteNetwork((short)(4 + packetIdentifier.Length));
            writer.WriteNetwork((short)0);
            writer.Write(packetIdentifier);
            writer.WritePduStart();
            writer.WriteNetwork(ProtocolId);
            writer.Write(ToNetworkBytes(SenderId));
        }

        /// <summary>
        /// Reads the layer, or returns null where the preamble is not that of the expected layer (by default E1.17's).
        /// </summary>
        public static AcnRootLayer Read(AcnBinaryReader reader, AcnRootLayer expected = null)
        {
            var identifier = (expected ?? new AcnRootLayer()).packetIdentifier;
            if (reader.ReadNetworkInt16() != 4 + identifier.Length || reader.ReadNetworkInt16() != 0)
                return null;
            var read = reader.ReadBytes(identifier.Length);
            for (int i = 0; i < identifier.Length; i++)
                if (read[i] != identifier[i])
                    return null;
            reader.ReadPduLength();
            var root = expected == null ? new AcnRootLayer() : (AcnRootLayer)expected.MemberwiseClone();
            root.ProtocolId = reader.ReadNetworkInt32();
            root.SenderId = FromNetworkBytes(reader.ReadBytes(16));
            return root;
        }

        /// <summary>
        /// A CID goes on the wire in UUID (network) byte order; Guid keeps its first three fields little-endian.
        /// </summary>
        static byte[] ToNetworkBytes(Guid id)
        {
            var bytes = id.ToByteArray();
            Array.Reverse(bytes, 0, 4);
            Array.Reverse(bytes, 4, 2);
            Array.Reverse(bytes, 6, 2);
            return bytes;
        }

        static Guid FromNetworkBytes(byte[] bytes)
        {
            return new Guid(ToNetworkBytes(new Guid(bytes)));
        }
    }

    /// <summary>
    /// Big-endian writer with the PDU flags and length fields of ACN (0x7 flags, 12 bit length).
    /// </summary>
    public class AcnBinaryWriter : BinaryWriter
    {
        readonly System.Collections.Generic.Stack<long> pduStarts = new System.Collections.Generic.Stack<long>();

        public AcnBinaryWriter(Stream output) : base(output) { }

        public void WriteNetwork(short value)
        {
            Write(IPAddress.HostToNetworkOrder(value));
        }

        public void WriteNetwork(int value)
        {
            Write(IPAddress.HostToNetworkOrder(value));
        }

        public void WritePduStart()
        {
            pduStarts.Push(BaseStream.Position);
            WriteNetwork((short)0);
        }

        /// <summary>
        /// Ends the innermost open PDU: its flags and length cover everything written since its start.
        /// </summary>
        public void EndPdu()
        {
            long start = pduStarts.Pop(), end = BaseStream.Position;
            BaseStream.Position = start;
            WriteNetwork((short)(0x7000 | (int)(end - start)));
            BaseStream.Position = end;
        }
    }

    public class AcnBinaryReader : BinaryReader
    {
        public AcnBinaryReader(Stream input) : base(input) { }

        public short ReadNetworkInt16()
        {
            return IPAddress.NetworkToHostOrder(ReadInt16());
        }

        public int ReadNetworkInt32()
        {
            return IPAddress.NetworkToHostOrder(ReadInt32());
        }

        public int ReadPduLength()
        {
            return ReadNetworkInt16() & 0x0fff;
        }
    }
}

namespace Acn.Rdm
{
    /// <summary>
    /// An RDM unique id: the 16 bit ESTA manufacturer id and a 32 bit device id, written "MMMM:DDDDDDDD" in hex.
    /// </summary>
    public class UId : IEquatable<UId>, IComparable<UId>
    {
        public static readonly UId Empty = new UId(0, 0);

        /// <summary>The empty id.</summary>
        public UId() { }

        public UId(UId source) : this(source.ManufacturerId, source.DeviceId) { }

        static readonly Random random = new Random();

        public UId(ushort manufacturerId, uint deviceId)
        {
            ManufacturerId = manufacturerId;
            DeviceId = deviceId;
        }

        public ushort ManufacturerId { get; private set; }

        public uint DeviceId { get; private set; }

        /// <summary>
        /// A new id for the given manufacturer with a random device id.
        /// </summary>
        public static UId NewUId(ushort manufacturerId)
        {
            lock (random)
                return new UId(manufacturerId, (uint)random.Next(1, int.MaxValue));
        }

        public static UId Parse(string value)
        {
            var parts = value.Split(':');
            if (parts.Length != 2)
                throw new FormatException(string.Format("'{0}' is not an RDM id of the form MMMM:DDDDDDDD.", value));
            return new UId(ushort.Parse(parts[0], NumberStyles.HexNumber), uint.Parse(parts[1], NumberStyles.HexNumber));
        }

        /// <summary>
        /// An id as a URL or a DNS-SD TXT record carries it: an optional scheme and path ("rdm://", "rdmnet:") before
        /// "MMMM:DDDDDDDD", or the twelve hex digits without the colon.
        /// </summary>
        public static UId ParseUrl(string url)
        {
            var id = url.Substring(url.LastIndexOf('/') + 1);
            int colon = id.IndexOf(':');
            if (colon >= 0 && id.Length - colon - 1 != 8)
                id = id.Substring(colon + 1);       // a scheme before the id
            return Parse(id.Contains(":") ? id : id.Insert(Math.Max(0, id.Length - 8), ":"));
        }

        /// <summary>Orders by manufacturer, then device.</summary>
        public int CompareTo(UId other)
        {
            return ManufacturerId != other.ManufacturerId ? ManufacturerId.CompareTo(other.ManufacturerId) : DeviceId.CompareTo(other.DeviceId);
        }

        public bool Equals(UId other)
        {
            return !ReferenceEquals(other, null) && other.ManufacturerId == ManufacturerId && other.DeviceId == DeviceId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UId);
        }

        public override int GetHashCode()
        {
            return ManufacturerId.GetHashCode() ^ DeviceId.GetHashCode();
        }

        public static bool operator ==(UId a, UId b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(UId a, UId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format("{0:X4}:{1:X8}", ManufacturerId, DeviceId);
        }
    }
}
