// Replacement for the ACN protocol library (E1.17 root layer, E1.31 sACN, E1.20 RDM, RDMnet): only the members
// the ACN gateway (050) calls, written from its callers and the published standards.
using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace Acn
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

    /// <summary>
    /// The ACN root layer (E1.17 and E1.31 section 5): preamble, packet identifier, vector and the sender's CID.
    /// </summary>
    public class AcnRootLayer
    {
        public const int VectorE131Data = 4;
        public const int VectorRdmNet = 5;

        static readonly byte[] packetIdentifier = { 0x41, 0x53, 0x43, 0x2d, 0x45, 0x31, 0x2e, 0x31, 0x37, 0x00, 0x00, 0x00 };

        public int Vector { get; set; }

        public Guid SenderId { get; set; }

        /// <summary>
        /// Writes the layer; the length of the PDU is patched by <see cref="EndPdu"/> once the inner layers are written.
        /// </summary>
        public void Write(AcnBinaryWriter writer)
        {
            writer.WriteNetwork((short)0x0010);
            writer.WriteNetwork((short)0);
            writer.Write(packetIdentifier);
            writer.WritePduStart();
            writer.WriteNetwork(Vector);
            writer.Write(ToNetworkBytes(SenderId));
        }

        /// <summary>
        /// Reads the layer, or returns null where the preamble is not that of an ACN packet.
        /// </summary>
        public static AcnRootLayer Read(AcnBinaryReader reader)
        {
            if (reader.ReadNetworkInt16() != 0x0010 || reader.ReadNetworkInt16() != 0)
                return null;
            var identifier = reader.ReadBytes(packetIdentifier.Length);
            for (int i = 0; i < packetIdentifier.Length; i++)
                if (identifier[i] != packetIdentifier[i])
                    return null;
            reader.ReadPduLength();
            return new AcnRootLayer { Vector = reader.ReadNetworkInt32(), SenderId = FromNetworkBytes(reader.ReadBytes(16)) };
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
    public class UId : IEquatable<UId>
    {
        public static readonly UId Empty = new UId(0, 0);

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
