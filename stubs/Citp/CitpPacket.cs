// Stand-in for the CITP protocol library: the CITP base header, the reader and writer of its
// field types, and the table that turns a received message into its packet class.
// Written from the callers in 040 and the published CITP layout (little-endian fields).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Citp.Packets
{
    /// <summary>
    /// One CITP message: the 20-byte base header (cookie "CITP", version 1.0, request index,
    /// message size, part count, part, layer cookie), the layer header, then the content.
    /// </summary>
    public abstract class CitpPacket
    {
        protected CitpPacket(string layerType)
        {
            LayerType = layerType;
        }

        public string LayerType { get; }

        public ushort RequestIndex { get; set; }

        /// <summary>The layer header after the base header (its content type and any version fields).</summary>
        protected abstract void WriteLayerHeader(CitpWriter data);

        protected abstract void WriteContent(CitpWriter data);

        protected abstract void ReadContent(CitpReader data);

        public byte[] ToArray()
        {
            var stream = new MemoryStream();
            var data = new CitpWriter(stream);
            data.WriteCookie("CITP");
            data.Write((byte)1);
            data.Write((byte)0);
            data.Write(RequestIndex);
            data.Write((uint)0); // message size, filled in below
            data.Write((ushort)1);
            data.Write((ushort)0);
            data.WriteCookie(LayerType);
            WriteLayerHeader(data);
            WriteContent(data);
            data.Flush();
            var bytes = stream.ToArray();
            BitConverter.GetBytes((uint)bytes.Length).CopyTo(bytes, 8);
            return bytes;
        }

        public const int HeaderSize = 20;

        /// <summary>The total size of a message from its base header, or -1 when it is no CITP header.</summary>
        public static int ReadMessageSize(byte[] header)
        {
            if (header.Length < HeaderSize || Encoding.ASCII.GetString(header, 0, 4) != "CITP")
                return -1;
            return (int)BitConverter.ToUInt32(header, 8);
        }

        static readonly Dictionary<string, Func<CitpPacket>> packets = new Dictionary<string, Func<CitpPacket>>();

        /// <summary>Each layer names its packet classes by layer cookie and content type.</summary>
        internal static void Register(string layer, string contentType, Func<CitpPacket> create)
        {
            packets[layer + "/" + contentType] = create;
        }

        static CitpPacket()
        {
            PInf.CitpPInfHeader.RegisterPackets();
            SDmx.SDmxHeader.RegisterPackets();
            FPtc.FPtcHeader.RegisterPackets();
            Msex.CitpMsexHeader.RegisterPackets();
            CaEx.CaExHeader.RegisterPackets();
        }

        /// <summary>
        /// Builds the packet a whole message holds; null for a message of a layer or content type
        /// not known here.
        /// </summary>
        public static CitpPacket Parse(byte[] message, int length)
        {
            var data = new CitpReader(new MemoryStream(message, 0, length));
            if (data.ReadCookie() != "CITP")
                return null;
            data.ReadBytes(2);
            var requestIndex = data.ReadUInt16();
            data.ReadBytes(8);
            var layer = data.ReadCookie();
            var version = (layer == "MSEX") ? new Version(data.ReadByte(), data.ReadByte()) : null;
            var contentType = (layer == "CAEX") ? data.ReadUInt32().ToString("X8") : data.ReadCookie();
            if (layer == "FPTC")
                data.ReadUInt32(); // content hint

            if (!packets.TryGetValue(layer + "/" + contentType, out var create))
                return null;

            var packet = create();
            packet.RequestIndex = requestIndex;
            if (packet is Msex.CitpMsexHeader msex)
                msex.MsexVersion = version;
            packet.ReadContent(data);
            return packet;
        }
    }

    /// <summary>A layer whose header is the content type cookie (PINF, SDMX; FPTC adds a hint).</summary>
    public abstract class CitpCookieLayerPacket : CitpPacket
    {
        protected CitpCookieLayerPacket(string layerType, string contentType) : base(layerType)
        {
            ContentType = contentType;
        }

        public string ContentType { get; }

        protected override void WriteLayerHeader(CitpWriter data) => data.WriteCookie(ContentType);
    }

    /// <summary>Reads CITP fields: ucs1 (null-terminated ASCII) and ucs2 (null-terminated UTF-16) text, cookies, GUIDs.</summary>
    public class CitpReader : BinaryReader
    {
        public CitpReader(Stream input) : base(input) { }

        public string ReadCookie() => Encoding.ASCII.GetString(ReadBytes(4));

        public string ReadUcs1()
        {
            var bytes = new List<byte>();
            for (byte b = ReadByte(); b != 0; b = ReadByte())
                bytes.Add(b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        public string ReadUcs2()
        {
            var text = new StringBuilder();
            for (char c = (char)ReadUInt16(); c != 0; c = (char)ReadUInt16())
                text.Append(c);
            return text.ToString();
        }

        public Guid ReadGuid() => new Guid(ReadBytes(16));
    }

    public class CitpWriter : BinaryWriter
    {
        public CitpWriter(Stream output) : base(output) { }

        public void WriteCookie(string cookie) => Write(Encoding.ASCII.GetBytes(cookie.PadRight(4).Substring(0, 4)));

        public void WriteUcs1(string text)
        {
            Write(Encoding.UTF8.GetBytes(text ?? string.Empty));
            Write((byte)0);
        }

        public void WriteUcs2(string text)
        {
            foreach (char c in text ?? string.Empty)
                Write((ushort)c);
            Write((ushort)0);
        }

        public void Write(Guid value) => Write(value.ToByteArray());
    }
}
