// Stand-in for the CITP protocol library: the MSEX layer (media server extensions) in versions
// 1.0, 1.1 and 1.2: client and server information, layer status, element libraries, media
// elements and thumbnails.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Citp.Packets.Msex
{
    public static class CitpMsexVersions
    {
        public static readonly Version Msex10Version = new Version(1, 0);
        public static readonly Version Msex11Version = new Version(1, 1);
        public static readonly Version Msex12Version = new Version(1, 2);

        public static readonly Version[] AllVersions = { Msex10Version, Msex11Version, Msex12Version };
    }

    /// <summary>
    /// Only Media is named in this stub, while the MSEX protocol also numbers other library types
    /// (effects, cues, masks and more); a received value for one of those still casts to
    /// MsexElementType here, but as an unnamed number.
    /// </summary>
    public enum MsexElementType : byte
    {
        Media = 1
    }

    [Flags]
    public enum ThumbnailOptions : byte
    {
        PreserveAspectRatio = 1
    }

    /// <summary>
    /// A library's place in the tree (MSEX 1.1 on): its level (0 the root) and its number on
    /// each level; MSEX 1.0 numbers libraries on one level only. Written "Level.L1.L2.L3".
    /// </summary>
    public class CitpMsexLibraryId
    {
        public CitpMsexLibraryId(byte level, byte level1, byte level2, byte level3)
        {
            Level = level;
            Level1 = level1;
            Level2 = level2;
            Level3 = level3;
        }

        public byte Level { get; }
        public byte Level1 { get; }
        public byte Level2 { get; }
        public byte Level3 { get; }

        /// <summary>The library's number on its own level.</summary>
        public byte Number => Level == 0 ? (byte)0 : Level == 1 ? Level1 : Level == 2 ? Level2 : Level3;

        public uint ToNumber() => (uint)(Level << 24 | Level1 << 16 | Level2 << 8 | Level3);

        public override string ToString() => $"{Level}.{Level1}.{Level2}.{Level3}";

        public static CitpMsexLibraryId Parse(string value)
        {
            var parts = value.Split('.').Select(byte.Parse).ToArray();
            if (parts.Length != 4)
                throw new FormatException($"'{value}' is not a library id of the form Level.L1.L2.L3.");
            return new CitpMsexLibraryId(parts[0], parts[1], parts[2], parts[3]);
        }

        public override bool Equals(object obj) => obj is CitpMsexLibraryId other && other.ToNumber() == ToNumber();

        public override int GetHashCode() => (int)ToNumber();

        public static bool operator ==(CitpMsexLibraryId a, CitpMsexLibraryId b) => Equals(a, b);

        public static bool operator !=(CitpMsexLibraryId a, CitpMsexLibraryId b) => !Equals(a, b);
    }

    public class CitpMsexLibraryIdComparer : IEqualityComparer<CitpMsexLibraryId>
    {
        public bool Equals(CitpMsexLibraryId x, CitpMsexLibraryId y) => x == y;

        public int GetHashCode(CitpMsexLibraryId obj) => obj.GetHashCode();
    }

    /// <summary>
    /// A layer's DMX source as MSEX server information gives it: "ArtNet/net/universe/channel",
    /// "BSRE1.31/universe/channel" or "ETCNet2/channel", with an optional "/PersonalityID={guid}".
    /// Universe is -1 where the text names none.
    /// </summary>
    public class DmxLayer
    {
        public string ConnectionString { get; set; } = string.Empty;

        public int Universe { get; set; } = -1;

        public int Channel { get; set; }

        public Guid PersonalityID { get; set; }

        public static DmxLayer Parse(string connectionString)
        {
            var layer = new DmxLayer { ConnectionString = connectionString };
            var parts = connectionString.Split('/').ToList();
            var personality = parts.FirstOrDefault(p => p.StartsWith("PersonalityID="));
            if (personality != null)
            {
                layer.PersonalityID = Guid.Parse(personality.Substring("PersonalityID=".Length));
                parts.Remove(personality);
            }
            var numbers = parts.Skip(1).Select(p => int.TryParse(p, out int n) ? n : 0).ToArray();
            switch (parts[0])
            {
                case "ArtNet" when numbers.Length == 3:
                    layer.Universe = numbers[0] * 16 + numbers[1];
                    layer.Channel = numbers[2];
                    break;
                case "BSRE1.31" when numbers.Length == 2:
                    layer.Universe = numbers[0];
                    layer.Channel = numbers[1];
                    break;
                case "ETCNet2" when numbers.Length == 1:
                    layer.Channel = numbers[0];
                    break;
            }
            return layer;
        }
    }

    /// <summary>
    /// MSEX layer header: the MSEX version and the content type. Library ids and counts are
    /// read and written in the form of that version.
    /// </summary>
    public abstract class CitpMsexHeader : CitpPacket
    {
        protected CitpMsexHeader(string contentType) : base("MSEX")
        {
            ContentType = contentType;
        }

        public string ContentType { get; }

        public Version MsexVersion { get; set; } = CitpMsexVersions.Msex10Version;

        protected override void WriteLayerHeader(CitpWriter data)
        {
            data.Write((byte)MsexVersion.Major);
            data.Write((byte)MsexVersion.Minor);
            data.WriteCookie(ContentType);
        }

        bool V10 => MsexVersion < CitpMsexVersions.Msex11Version;

        bool V12 => MsexVersion >= CitpMsexVersions.Msex12Version;

        protected CitpMsexLibraryId ReadLibraryId(CitpReader data) =>
            V10 ? new CitpMsexLibraryId(1, data.ReadByte(), 0, 0) : new CitpMsexLibraryId(data.ReadByte(), data.ReadByte(), data.ReadByte(), data.ReadByte());

        protected void WriteLibraryId(CitpWriter data, CitpMsexLibraryId id)
        {
            if (V10)
                data.Write(id.Number);
            else
                data.Write(new[] { id.Level, id.Level1, id.Level2, id.Level3 });
        }

        /// <summary>Element and library counts: one byte before MSEX 1.2, two from it.</summary>
        protected int ReadCount(CitpReader data) => V12 ? data.ReadUInt16() : data.ReadByte();

        protected void WriteCount(CitpWriter data, int count)
        {
            if (V12)
                data.Write((ushort)count);
            else
                data.Write((byte)count);
        }

        protected uint ReadSerial(CitpReader data) => V12 ? data.ReadUInt32() : 0;

        protected void WriteSerial(CitpWriter data, uint serial)
        {
            if (V12)
                data.Write(serial);
        }

        protected bool IsVersion12 => V12;

        protected static List<Version> ReadVersions(CitpReader data)
        {
            var versions = new List<Version>();
            for (int count = data.ReadByte(); count > 0; count--)
            {
                var value = data.ReadUInt16();
                versions.Add(new Version(value >> 8, value & 0xff));
            }
            return versions;
        }

        protected static void WriteVersions(CitpWriter data, List<Version> versions)
        {
            data.Write((byte)versions.Count);
            foreach (var version in versions)
                data.Write((ushort)(version.Major << 8 | version.Minor));
        }

        internal static void RegisterPackets()
        {
            Register("MSEX", "CInf", () => new CitpMsexClientInformation());
            Register("MSEX", "SInf", () => new CitpMsexServerInformation());
            Register("MSEX", "LSta", () => new CitpMsexLayerStatus());
            Register("MSEX", "GELI", () => new CitpMsexGetElementLibraryInformation());
            Register("MSEX", "ELIn", () => new CitpMsexElementLibraryInformation());
            Register("MSEX", "ELUp", () => new CitpMsexElementLibraryUpdated());
            Register("MSEX", "GEIn", () => new CitpMsexGetElementInformation());
            Register("MSEX", "MEIn", () => new CitpMsexMediaElementInformation());
            Register("MSEX", "GETh", () => new CitpMsexGetElementThumbnail());
            Register("MSEX", "EThn", () => new CitpMsexElementThumbnail());
        }
    }

    public class CitpMsexClientInformation : CitpMsexHeader
    {
        public CitpMsexClientInformation() : base("CInf") { }

        public List<Version> SupportedMSEXVersions { get; } = new List<Version>();

        protected override void WriteContent(CitpWriter data) => WriteVersions(data, SupportedMSEXVersions);

        protected override void ReadContent(CitpReader data) => SupportedMSEXVersions.AddRange(ReadVersions(data));
    }

    /// <summary>
    /// The server's product, versions and DMX layers. From MSEX 1.2 it also carries a UUID, the
    /// supported library types and the thumbnail and stream formats.
    /// </summary>
    public class CitpMsexServerInformation : CitpMsexHeader
    {
        public CitpMsexServerInformation() : base("SInf") { }

        public Guid Uuid { get; set; }

        public string ProductName { get; set; }

        public byte ProductVersionMajor { get; set; }

        public byte ProductVersionMinor { get; set; }

        public byte ProductVersionBugfix { get; set; }

        public List<Version> SupportedMsexVersions { get; } = new List<Version>();

        public ushort SupportedLibraryTypes { get; set; }

        public List<string> ThumbnailFormats { get; } = new List<string>();

        public List<string> StreamFormats { get; } = new List<string>();

        public List<DmxLayer> DmxLayers { get; } = new List<DmxLayer>();

        protected override void WriteContent(CitpWriter data)
        {
            if (IsVersion12)
            {
                data.Write(System.Text.Encoding.ASCII.GetBytes(Uuid.ToString("D")));
                data.WriteUcs2(ProductName);
                data.Write(ProductVersionMajor);
                data.Write(ProductVersionMinor);
                data.Write(ProductVersionBugfix);
                WriteVersions(data, SupportedMsexVersions);
                data.Write(SupportedLibraryTypes);
                data.Write((byte)ThumbnailFormats.Count);
                ThumbnailFormats.ForEach(data.WriteCookie);
                data.Write((byte)StreamFormats.Count);
                StreamFormats.ForEach(data.WriteCookie);
            }
            else
            {
                data.WriteUcs2(ProductName);
                data.Write(ProductVersionMajor);
                data.Write(ProductVersionMinor);
            }
            data.Write((byte)DmxLayers.Count);
            foreach (var layer in DmxLayers)
                data.WriteUcs1(layer.ConnectionString);
        }

        protected override void ReadContent(CitpReader data)
        {
            if (IsVersion12)
            {
                Uuid = Guid.Parse(System.Text.Encoding.ASCII.GetString(data.ReadBytes(36)));
                ProductName = data.ReadUcs2();
                ProductVersionMajor = data.ReadByte();
                ProductVersionMinor = data.ReadByte();
                ProductVersionBugfix = data.ReadByte();
                SupportedMsexVersions.AddRange(ReadVersions(data));
                SupportedLibraryTypes = data.ReadUInt16();
                for (int count = data.ReadByte(); count > 0; count--)
                    ThumbnailFormats.Add(data.ReadCookie());
                for (int count = data.ReadByte(); count > 0; count--)
                    StreamFormats.Add(data.ReadCookie());
            }
            else
            {
                ProductName = data.ReadUcs2();
                ProductVersionMajor = data.ReadByte();
                ProductVersionMinor = data.ReadByte();
            }
            for (int count = data.ReadByte(); count > 0; count--)
                DmxLayers.Add(DmxLayer.Parse(data.ReadUcs1()));
        }
    }

    public class CitpMsexLayerStatus : CitpMsexHeader
    {
        public CitpMsexLayerStatus() : base("LSta") { }

        public class LayerStatus
        {
            public byte LayerNumber;
            public byte PhysicalOutput;
            public CitpMsexLibraryId MediaLibraryId = new CitpMsexLibraryId(0, 0, 0, 0);
            public byte MediaNumber;
            public string MediaName;
            public uint MediaPosition;
            public uint MediaLength;
            public byte MediaFPS;
            public uint LayerStatusFlags;
        }

        public List<LayerStatus> Layers { get; } = new List<LayerStatus>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((byte)Layers.Count);
            foreach (var layer in Layers)
            {
                data.Write(layer.LayerNumber);
                data.Write(layer.PhysicalOutput);
                // For MSEX 1.2 the stub always writes the library type byte as Media and throws it
                // away on reading, so LayerStatus keeps no library type, whereas the protocol
                // sends each layer's own type here.
                if (IsVersion12)
                    data.Write((byte)MsexElementType.Media);
                WriteLibraryId(data, layer.MediaLibraryId);
                data.Write(layer.MediaNumber);
                data.WriteUcs2(layer.MediaName);
                data.Write(layer.MediaPosition);
                data.Write(layer.MediaLength);
                data.Write(layer.MediaFPS);
                data.Write(layer.LayerStatusFlags);
            }
        }

        protected override void ReadContent(CitpReader data)
        {
            for (int count = data.ReadByte(); count > 0; count--)
            {
                var layer = new LayerStatus { LayerNumber = data.ReadByte(), PhysicalOutput = data.ReadByte() };
                if (IsVersion12)
                    data.ReadByte();
                layer.MediaLibraryId = ReadLibraryId(data);
                layer.MediaNumber = data.ReadByte();
                layer.MediaName = data.ReadUcs2();
                layer.MediaPosition = data.ReadUInt32();
                layer.MediaLength = data.ReadUInt32();
                layer.MediaFPS = data.ReadByte();
                layer.LayerStatusFlags = data.ReadUInt32();
                Layers.Add(layer);
            }
        }
    }

    /// <summary>Asks for the libraries under a parent (all of them when no numbers are given).</summary>
    public class CitpMsexGetElementLibraryInformation : CitpMsexHeader
    {
        public CitpMsexGetElementLibraryInformation() : base("GELI") { }

        public MsexElementType LibraryType { get; set; }

        public CitpMsexLibraryId LibraryParentId { get; set; } = new CitpMsexLibraryId(0, 0, 0, 0);

        public List<byte> LibraryNumbers { get; } = new List<byte>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((byte)LibraryType);
            if (MsexVersion > CitpMsexVersions.Msex10Version)
                WriteLibraryId(data, LibraryParentId);
            WriteCount(data, LibraryNumbers.Count);
            data.Write(LibraryNumbers.ToArray());
        }

        protected override void ReadContent(CitpReader data)
        {
            LibraryType = (MsexElementType)data.ReadByte();
            if (MsexVersion > CitpMsexVersions.Msex10Version)
                LibraryParentId = ReadLibraryId(data);
            LibraryNumbers.AddRange(data.ReadBytes(ReadCount(data)));
        }
    }

    public class CitpMsexElementLibraryInformation : CitpMsexHeader
    {
        public CitpMsexElementLibraryInformation() : base("ELIn") { }

        public class ElementLibrary
        {
            public CitpMsexLibraryId LibraryId;
            public uint SerialNumber;
            public byte DmxRangeMin;
            public byte DmxRangeMax;
            public string Name;
            public int LibraryCount;
            public int ElementCount;

            public byte LibraryNumber => LibraryId.Number;
        }

        public MsexElementType LibraryType { get; set; }

        public List<ElementLibrary> Libraries { get; } = new List<ElementLibrary>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((byte)LibraryType);
            WriteCount(data, Libraries.Count);
            foreach (var library in Libraries)
            {
                WriteLibraryId(data, library.LibraryId);
                WriteSerial(data, library.SerialNumber);
                data.Write(library.DmxRangeMin);
                data.Write(library.DmxRangeMax);
                data.WriteUcs2(library.Name);
                if (MsexVersion > CitpMsexVersions.Msex10Version)
                    WriteCount(data, library.LibraryCount);
                WriteCount(data, library.ElementCount);
            }
        }

        protected override void ReadContent(CitpReader data)
        {
            LibraryType = (MsexElementType)data.ReadByte();
            for (int count = ReadCount(data); count > 0; count--)
            {
                var library = new ElementLibrary { LibraryId = ReadLibraryId(data), SerialNumber = ReadSerial(data) };
                library.DmxRangeMin = data.ReadByte();
                library.DmxRangeMax = data.ReadByte();
                library.Name = data.ReadUcs2();
                if (MsexVersion > CitpMsexVersions.Msex10Version)
                    library.LibraryCount = ReadCount(data);
                library.ElementCount = ReadCount(data);
                Libraries.Add(library);
            }
        }
    }

    public class CitpMsexElementLibraryUpdated : CitpMsexHeader
    {
        public CitpMsexElementLibraryUpdated() : base("ELUp") { }

        public MsexElementType LibraryType { get; set; }

        public CitpMsexLibraryId LibraryId { get; set; }

        public byte UpdateFlags { get; set; }

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((byte)LibraryType);
            WriteLibraryId(data, LibraryId);
            data.Write(UpdateFlags);
            if (IsVersion12)
                data.Write(new byte[64]); // affected elements and sub-libraries: none marked
        }

        /// <summary>
        /// For MSEX 1.2 the stub stops after UpdateFlags, while the protocol follows them with two
        /// 256-bit fields marking the affected elements and sub-libraries. Those fields stay unread
        /// here, and WriteContent sends both as 64 zero bytes, so no element or sub-library is ever
        /// marked.
        /// </summary>
        protected override void ReadContent(CitpReader data)
        {
            LibraryType = (MsexElementType)data.ReadByte();
            LibraryId = ReadLibraryId(data);
            UpdateFlags = data.ReadByte();
        }
    }

    /// <summary>Asks for the elements of one library (all of them when no numbers are given).</summary>
    public class CitpMsexGetElementInformation : CitpMsexHeader
    {
        public CitpMsexGetElementInformation() : base("GEIn") { }

        public MsexElementType LibraryType { get; set; }

        public CitpMsexLibraryId LibraryId { get; set; }

        public List<byte> ElementNumbers { get; } = new List<byte>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((byte)LibraryType);
            WriteLibraryId(data, LibraryId);
            WriteCount(data, ElementNumbers.Count);
            data.Write(ElementNumbers.ToArray());
        }

        protected override void ReadContent(CitpReader data)
        {
            LibraryType = (MsexElementType)data.ReadByte();
            LibraryId = ReadLibraryId(data);
            ElementNumbers.AddRange(data.ReadBytes(ReadCount(data)));
        }
    }

    public class CitpMsexMediaElementInformation : CitpMsexHeader
    {
        public CitpMsexMediaElementInformation() : base("MEIn") { }

        public class MediaInformation
        {
            public byte Number;
            public uint SerialNumber;
            public byte DmxRangeMin;
            public byte DmxRangeMax;
            public string MediaName;
            public ulong MediaVersionTimestamp;
            public ushort MediaWidth;
            public ushort MediaHeight;
            public uint MediaLength;
            public byte MediaFPS;
        }

        public CitpMsexLibraryId LibraryId { get; set; }

        public byte LibraryNumber => LibraryId.Number;

        public List<MediaInformation> Elements { get; } = new List<MediaInformation>();

        protected override void WriteContent(CitpWriter data)
        {
            WriteLibraryId(data, LibraryId);
            WriteCount(data, Elements.Count);
            foreach (var element in Elements)
            {
                data.Write(element.Number);
                WriteSerial(data, element.SerialNumber);
                data.Write(element.DmxRangeMin);
                data.Write(element.DmxRangeMax);
                data.WriteUcs2(element.MediaName);
                data.Write(element.MediaVersionTimestamp);
                data.Write(element.MediaWidth);
                data.Write(element.MediaHeight);
                data.Write(element.MediaLength);
                data.Write(element.MediaFPS);
            }
        }

        protected override void ReadContent(CitpReader data)
        {
            LibraryId = ReadLibraryId(data);
            for (int count = ReadCount(data); count > 0; count--)
            {
                Elements.Add(new MediaInformation
                {
                    Number = data.ReadByte(),
                    SerialNumber = ReadSerial(data),
                    DmxRangeMin = data.ReadByte(),
                    DmxRangeMax = data.ReadByte(),
                    MediaName = data.ReadUcs2(),
                    MediaVersionTimestamp = data.ReadUInt64(),
                    MediaWidth = data.ReadUInt16(),
                    MediaHeight = data.ReadUInt16(),
                    MediaLength = data.ReadUInt32(),
                    MediaFPS = data.ReadByte()
                });
            }
        }
    }

    public class CitpMsexGetElementThumbnail : CitpMsexHeader
    {
        public CitpMsexGetElementThumbnail() : base("GETh") { }

        /// <summary>Format cookie: "JPEG", "PNG " or "BMP ".</summary>
        public string ThumbnailFormat { get; set; }

        public ushort ThumbnailWidth { get; set; }

        public ushort ThumbnailHeight { get; set; }

        public ThumbnailOptions ThumbnailFlags { get; set; }

        public MsexElementType LibraryType { get; set; }

        public CitpMsexLibraryId LibraryId { get; set; }

        public List<byte> ElementNumbers { get; } = new List<byte>();

        protected override void WriteContent(CitpWriter data)
        {
            data.WriteCookie(ThumbnailFormat);
            data.Write(ThumbnailWidth);
            data.Write(ThumbnailHeight);
            data.Write((byte)ThumbnailFlags);
            data.Write((byte)LibraryType);
            WriteLibraryId(data, LibraryId);
            WriteCount(data, ElementNumbers.Count);
            data.Write(ElementNumbers.ToArray());
        }

        protected override void ReadContent(CitpReader data)
        {
            ThumbnailFormat = data.ReadCookie();
            ThumbnailWidth = data.ReadUInt16();
            ThumbnailHeight = data.ReadUInt16();
            ThumbnailFlags = (ThumbnailOptions)data.ReadByte();
            LibraryType = (MsexElementType)data.ReadByte();
            LibraryId = ReadLibraryId(data);
            ElementNumbers.AddRange(data.ReadBytes(ReadCount(data)));
        }
    }

    public class CitpMsexElementThumbnail : CitpMsexHeader
    {
        public CitpMsexElementThumbnail() : base("EThn") { }

        public string ThumbnailFormat { get; set; }

        public ushort ThumbnailWidth { get; set; }

        public ushort ThumbnailHeight { get; set; }

        public MsexElementType LibraryType { get; set; }

        public CitpMsexLibraryId LibraryId { get; set; }

        public byte ElementNumber { get; set; }

        public byte[] ThumbnailBuffer { get; set; } = new byte[0];

        protected override void WriteContent(CitpWriter data)
        {
            data.WriteCookie(ThumbnailFormat);
            data.Write(ThumbnailWidth);
            data.Write(ThumbnailHeight);
            data.Write((byte)LibraryType);
            WriteLibraryId(data, LibraryId);
            data.Write(ElementNumber);
            data.Write((ushort)ThumbnailBuffer.Length);
            data.Write(ThumbnailBuffer);
        }

        protected override void ReadContent(CitpReader data)
        {
            ThumbnailFormat = data.ReadCookie();
            ThumbnailWidth = data.ReadUInt16();
            ThumbnailHeight = data.ReadUInt16();
            LibraryType = (MsexElementType)data.ReadByte();
            LibraryId = ReadLibraryId(data);
            ElementNumber = data.ReadByte();
            ThumbnailBuffer = data.ReadBytes(data.ReadUInt16());
        }
    }
}
