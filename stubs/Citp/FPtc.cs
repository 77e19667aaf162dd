// Stand-in for the CITP protocol library: the FPTC layer (fixture patch): Ptch, UPtc and SPtc.
using System.Collections.Generic;

namespace Citp.Packets.FPtc
{
    /// <summary>FPTC layer header: the content type cookie and a content hint.</summary>
    public abstract class FPtcHeader : CitpCookieLayerPacket
    {
        protected FPtcHeader(string contentType) : base("FPTC", contentType) { }

        public uint ContentHint { get; set; }

        protected override void WriteLayerHeader(CitpWriter data)
        {
            base.WriteLayerHeader(data);
            data.Write(ContentHint);
        }

        internal static void RegisterPackets()
        {
            Register("FPTC", "Ptch", () => new FPtcPatch());
            Register("FPTC", "UPtc", () => new FPtcUnpatch());
            Register("FPTC", "SPtc", () => new FPtcSendPatch());
        }
    }

    public class FPtcPatch : FPtcHeader
    {
        public FPtcPatch() : base("Ptch") { }

        public ushort FixtureIdentifier { get; set; }

        public byte Universe { get; set; }

        public ushort Channel { get; set; }

        public ushort ChannelCount { get; set; }

        public string FixtureMake { get; set; }

        public string FixtureName { get; set; }

        protected override void WriteContent(CitpWriter data)
        {
            data.Write(FixtureIdentifier);
            data.Write(Universe);
            data.Write((byte)0);
            data.Write(Channel);
            data.Write(ChannelCount);
            data.WriteUcs1(FixtureMake);
            data.WriteUcs1(FixtureName);
        }

        protected override void ReadContent(CitpReader data)
        {
            FixtureIdentifier = data.ReadUInt16();
            Universe = data.ReadByte();
            data.ReadByte();
            Channel = data.ReadUInt16();
            ChannelCount = data.ReadUInt16();
            FixtureMake = data.ReadUcs1();
            FixtureName = data.ReadUcs1();
        }
    }

    /// <summary>A list of fixture identifiers (UPtc, SPtc); an empty list means every fixture.</summary>
    public abstract class FPtcFixtureList : FPtcHeader
    {
        protected FPtcFixtureList(string contentType) : base(contentType) { }

        public List<ushort> FixtureIdentifiers { get; } = new List<ushort>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((ushort)FixtureIdentifiers.Count);
            foreach (var id in FixtureIdentifiers)
                data.Write(id);
        }

        protected override void ReadContent(CitpReader data)
        {
            for (int count = data.ReadUInt16(); count > 0; count--)
                FixtureIdentifiers.Add(data.ReadUInt16());
        }
    }

    public class FPtcUnpatch : FPtcFixtureList
    {
        public FPtcUnpatch() : base("UPtc") { }
    }

    public class FPtcSendPatch : FPtcFixtureList
    {
        public FPtcSendPatch() : base("SPtc") { }
    }
}
