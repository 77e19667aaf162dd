// Stand-in for the CITP protocol library: the SDMX layer (DMX transfer): capabilities, universe
// names, channel blocks, channel lists and external universe sources.
using System.Collections.Generic;

namespace Citp.Packets.SDmx
{
    /// <summary>SDMX capability codes (Capa): 1 channel lists, 2 external source, 3 external universe sources; 4 and 5 as this library numbers DMX output and input.</summary>
    public enum DmxCapabilities : ushort
    {
        DmxChannel_Changes = 1,
        Deprecated_External_Universe_Source = 2,
        External_Universe_Source = 3,
        DmxOutput = 4,
        DmxInput = 5
    }

    public abstract class SDmxHeader : CitpCookieLayerPacket
    {
        protected SDmxHeader(string contentType) : base("SDMX", contentType) { }

        internal static void RegisterPackets()
        {
            Register("SDMX", "Capa", () => new SDmxCapabilities());
            Register("SDMX", "UNam", () => new SDmxUniverseName());
            Register("SDMX", "ChBk", () => new SDmxChannelBlock());
            Register("SDMX", "ChLs", () => new SDmxChannelList());
            Register("SDMX", "SXUS", () => new SDmxSetExternalUniverseSource());
        }
    }

    public class SDmxCapabilities : SDmxHeader
    {
        public SDmxCapabilities() : base("Capa") { }

        public List<DmxCapabilities> Capabilities { get; } = new List<DmxCapabilities>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((ushort)Capabilities.Count);
            foreach (var capability in Capabilities)
                data.Write((ushort)capability);
        }

        protected override void ReadContent(CitpReader data)
        {
            for (int count = data.ReadUInt16(); count > 0; count--)
                Capabilities.Add((DmxCapabilities)data.ReadUInt16());
        }
    }

    public class SDmxUniverseName : SDmxHeader
    {
        public SDmxUniverseName() : base("UNam") { }

        public byte UniverseIndex { get; set; }

        public string UniverseName { get; set; }

        protected override void WriteContent(CitpWriter data)
        {
            data.Write(UniverseIndex);
            data.WriteUcs1(UniverseName);
        }

        protected override void ReadContent(CitpReader data)
        {
            UniverseIndex = data.ReadByte();
            UniverseName = data.ReadUcs1();
        }
    }

    /// <summary>A run of levels from one channel on (ChBk): blind flag, universe, first channel, count, levels.</summary>
    public class SDmxChannelBlock : SDmxHeader
    {
        public SDmxChannelBlock() : base("ChBk") { }

        public bool Blind { get; set; }

        public byte UniverseIndex { get; set; }

        public ushort FirstChannel { get; set; }

        public byte[] ChannelLevels { get; set; } = new byte[0];

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((byte)(Blind ? 1 : 0));
            data.Write(UniverseIndex);
            data.Write(FirstChannel);
            data.Write((ushort)ChannelLevels.Length);
            data.Write(ChannelLevels);
        }

        protected override void ReadContent(CitpReader data)
        {
            Blind = data.ReadByte() != 0;
            UniverseIndex = data.ReadByte();
            FirstChannel = data.ReadUInt16();
            ChannelLevels = data.ReadBytes(data.ReadUInt16());
        }
    }

    /// <summary>Single levels anywhere (ChLs): universe, channel and level each.</summary>
    public class SDmxChannelList : SDmxHeader
    {
        public SDmxChannelList() : base("ChLs") { }

        public struct ChannelLevel
        {
            public byte UniverseIndex;
            public ushort Channel;
            public byte Level;
        }

        public List<ChannelLevel> ChannelLevels { get; } = new List<ChannelLevel>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((ushort)ChannelLevels.Count);
            foreach (var level in ChannelLevels)
            {
                data.Write(level.UniverseIndex);
                data.Write(level.Channel);
                data.Write(level.Level);
            }
        }

        protected override void ReadContent(CitpReader data)
        {
            for (int count = data.ReadUInt16(); count > 0; count--)
                ChannelLevels.Add(new ChannelLevel { UniverseIndex = data.ReadByte(), Channel = data.ReadUInt16(), Level = data.ReadByte() });
        }
    }

    /// <summary>Where a universe's DMX comes from (SXUS), as a connection string such as "BSRE1.31/37/1"; empty for none.</summary>
    public class SDmxSetExternalUniverseSource : SDmxHeader
    {
        public SDmxSetExternalUniverseSource() : base("SXUS") { }

        public byte UniverseIndex { get; set; }

        public string ConnectionString { get; set; } = string.Empty;

        protected override void WriteContent(CitpWriter data)
        {
            data.Write(UniverseIndex);
            data.WriteUcs1(ConnectionString);
        }

        protected override void ReadContent(CitpReader data)
        {
            UniverseIndex = data.ReadByte();
            ConnectionString = data.ReadUcs1();
        }
    }
}
