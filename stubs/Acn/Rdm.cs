// Replacement for the ACN protocol library: RDM (ANSI E1.20) packets, their binary form and a message broker,
// only the members the ACN gateway (050) calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Acn.Rdm
{
    public enum RdmCommands : byte
    {
        GetCommand = 0x20,
        GetCommandResponse = 0x21,
        SetCommand = 0x30,
        SetCommandResponse = 0x31,
    }

    /// <summary>
    /// Parameter ids: E1.20 product information, and the gateway and endpoint PIDs of E1.37-7.
    /// </summary>
    public enum RdmParameters : ushort
    {
        ManufacturerLabel = 0x0081,
        DeviceLabel = 0x0082,
        EndpointList = 0x0900,
        EndpointListChange = 0x0901,
        IdentifyEndpoint = 0x0902,
        EndpointToUniverse = 0x0903,
        EndpointMode = 0x0904,
        EndpointLabel = 0x0905,
        RdmTrafficEnable = 0x0906,
        DiscoveryState = 0x0907,
        EndpointDevices = 0x090b,
        EndpointDevicesListChange = 0x090c,
    }

    public class RdmHeader
    {
        public UId DestinationId { get; set; } = UId.Empty;
        public UId SourceId { get; set; } = UId.Empty;
        public byte TransactionNumber { get; set; }
        public byte PortOrResponseType { get; set; }
        public byte MessageCount { get; set; }
        public short SubDevice { get; set; }
        public RdmCommands Command { get; set; }
        public RdmParameters ParameterId { get; set; }
    }

    public class RdmBinaryReader : AcnBinaryReader
    {
        public RdmBinaryReader(Stream input) : base(input) { }

        public UId ReadUId()
        {
            return new UId((ushort)ReadNetworkInt16(), (uint)ReadNetworkInt32());
        }

        public string ReadString()
        {
            return new string(ReadChars((int)(BaseStream.Length - BaseStream.Position)));
        }
    }

    public class RdmBinaryWriter : AcnBinaryWriter
    {
        public RdmBinaryWriter(Stream output) : base(output) { }

        public void WriteNetwork(UId id)
        {
            WriteNetwork((short)id.ManufacturerId);
            WriteNetwork((int)id.DeviceId);
        }

        /// <summary>RDM text: ASCII, at most 32 characters, no terminator.</summary>
        public void WriteText(string value)
        {
            Write(System.Text.Encoding.ASCII.GetBytes(value.Length > 32 ? value.Substring(0, 32) : value));
        }
    }

    /// <summary>
    /// An RDM message. The raw form (ReadPacketRaw, WritePacket) runs from the message length to the end of the
    /// parameter data: the start code, sub-start code and checksum are the transport's.
    /// </summary>
    public abstract class RdmPacket
    {
        static readonly Dictionary<Tuple<RdmCommands, RdmParameters>, Type> packetTypes = typeof(RdmPacket).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(RdmPacket)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
            .ToDictionary(t => { var p = (RdmPacket)Activator.CreateInstance(t); return Tuple.Create(p.Header.Command, p.Header.ParameterId); });

        protected RdmPacket(RdmCommands command, RdmParameters parameterId)
        {
            Header = new RdmHeader { Command = command, ParameterId = parameterId };
        }

        public RdmHeader Header { get; set; }

        protected virtual void ReadData(RdmBinaryReader data) { }

        protected virtual void WriteData(RdmBinaryWriter data) { }

        public static RdmPacket ReadPacketRaw(RdmBinaryReader reader)
        {
            reader.ReadByte();      // message length
            var header = new RdmHeader
            {
                DestinationId = reader.ReadUId(),
                SourceId = reader.ReadUId(),
                TransactionNumber = reader.ReadByte(),
                PortOrResponseType = reader.ReadByte(),
                MessageCount = reader.ReadByte(),
                SubDevice = reader.ReadNetworkInt16(),
                Command = (RdmCommands)reader.ReadByte(),
                ParameterId = (RdmParameters)reader.ReadNetworkInt16(),
            };
            int length = reader.ReadByte();
            var data = reader.ReadBytes(length);
            if (data.Length != length)
                throw new EndOfStreamException("The RDM parameter data is cut short.");

            Type type;
            RdmPacket packet = packetTypes.TryGetValue(Tuple.Create(header.Command, header.ParameterId), out type)
                ? (RdmPacket)Activator.CreateInstance(type)
                : new RdmRawPacket(header.Command, header.ParameterId);
            packet.Header = header;
            packet.ReadData(new RdmBinaryReader(new MemoryStream(data)));
            return packet;
        }

        public static void WritePacket(RdmPacket packet, RdmBinaryWriter writer)
        {
            var data = new MemoryStream();
            packet.WriteData(new RdmBinaryWriter(data));
            var header = packet.Header;
            writer.Write((byte)(24 + data.Length));
            writer.WriteNetwork(header.DestinationId);
            writer.WriteNetwork(header.SourceId);
            writer.Write(header.TransactionNumber);
            writer.Write(header.PortOrResponseType);
            writer.Write(header.MessageCount);
            writer.WriteNetwork(header.SubDevice);
            writer.Write((byte)header.Command);
            writer.WriteNetwork((short)header.ParameterId);
            writer.Write((byte)data.Length);
            writer.Write(data.ToArray());
        }

        /// <summary>The E1.20 checksum: the 16 bit sum of the bytes.</summary>
        public static short CalculateChecksum(byte[] data)
        {
            int sum = 0;
            foreach (byte value in data)
                sum += value;
            return (short)sum;
        }
    }

    /// <summary>A message whose parameter is not one of the known packets: its data is kept as it came.</summary>
    public class RdmRawPacket : RdmPacket
    {
        public RdmRawPacket(RdmCommands command, RdmParameters parameterId) : base(command, parameterId) { }

        public byte[] Data { get; set; } = new byte[0];

        protected override void ReadData(RdmBinaryReader data) { Data = data.ReadBytes((int)data.BaseStream.Length); }

        protected override void WriteData(RdmBinaryWriter data) { data.Write(Data); }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RdmMessageAttribute : Attribute
    {
        public RdmMessageAttribute(RdmCommands command, RdmParameters parameterId)
        {
            Command = command;
            ParameterId = parameterId;
        }

        public RdmCommands Command { get; private set; }

        public RdmParameters ParameterId { get; private set; }
    }
}

namespace Acn.Rdm.Broker
{
    /// <summary>
    /// Hands each RDM request to the method registered for its command and parameter, and addresses the reply.
    /// </summary>
    public class RdmMessageBroker
    {
        readonly Dictionary<Tuple<RdmCommands, RdmParameters>, Func<RdmPacket, RdmPacket>> handlers = new Dictionary<Tuple<RdmCommands, RdmParameters>, Func<RdmPacket, RdmPacket>>();

        /// <summary>Registers the methods of the target marked with <see cref="RdmMessageAttribute"/>.</summary>
        public void RegisterHandlers(object target)
        {
            foreach (var method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                foreach (RdmMessageAttribute message in method.GetCustomAttributes(typeof(RdmMessageAttribute), true))
                    handlers[Tuple.Create(message.Command, message.ParameterId)] = (Func<RdmPacket, RdmPacket>)Delegate.CreateDelegate(typeof(Func<RdmPacket, RdmPacket>), target, method);
        }

        /// <summary>The reply to the request, or null where nothing handles it or the handler has none.</summary>
        public virtual RdmPacket ProcessPacket(RdmPacket packet)
        {
            Func<RdmPacket, RdmPacket> handler;
            if (!handlers.TryGetValue(Tuple.Create(packet.Header.Command, packet.Header.ParameterId), out handler))
                return null;
            var reply = handler(packet);
            if (reply != null)
            {
                reply.Header.DestinationId = packet.Header.SourceId;
                reply.Header.TransactionNumber = packet.Header.TransactionNumber;
                reply.Header.SubDevice = packet.Header.SubDevice;
            }
            return reply;
        }
    }
}

namespace Acn.Sockets
{
    /// <summary>An RDMnet address: the IP end point, the endpoint (port) of the gateway, here "Universe", and the device's RDM id.</summary>
    public class RdmEndPoint : IPEndPoint
    {
        public RdmEndPoint(IPEndPoint endPoint) : base(endPoint.Address, endPoint.Port)
        {
            var rdmEndPoint = endPoint as RdmEndPoint;
            if (rdmEndPoint != null)
            {
                Universe = rdmEndPoint.Universe;
                Id = rdmEndPoint.Id;
            }
        }

        public RdmEndPoint(IPEndPoint endPoint, int universe) : base(endPoint.Address, endPoint.Port)
        {
            Universe = universe;
        }

        public int Universe { get; set; }

        /// <summary>The RDM id of the device at the address.</summary>
        public Rdm.UId Id { get; set; } = Rdm.UId.Empty;
    }
}
