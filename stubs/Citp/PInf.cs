// Stand-in for the CITP protocol library: the PINF layer (peer information), PNam and PLoc.
using System;

namespace Citp.Packets.PInf
{
    /// <summary>PINF layer header: the content type cookie.</summary>
    public abstract class CitpPInfHeader : CitpCookieLayerPacket
    {
        protected CitpPInfHeader(string contentType) : base("PINF", contentType) { }

        internal static void RegisterPackets()
        {
            Register("PINF", "PNam", () => new CitpPInfPeerName());
            Register("PINF", "PLoc", () => new CitpPInfPeerLocation());
        }
    }

    public class CitpPInfPeerName : CitpPInfHeader
    {
        public CitpPInfPeerName() : base("PNam") { }

        public string Name { get; set; }

        protected override void WriteContent(CitpWriter data) => data.WriteUcs1(Name);

        protected override void ReadContent(CitpReader data) => Name = data.ReadUcs1();
    }

    /// <summary>
    /// A peer's announcement: its TCP listening port (0 when it has no server), type
    /// ("LightingConsole", "MediaServer", "Visualizer"), name and state.
    /// </summary>
    public class CitpPInfPeerLocation : CitpPInfHeader
    {
        public CitpPInfPeerLocation() : base("PLoc") { }

        public ushort ListeningTCPPort { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public string State { get; set; }

        protected override void WriteContent(CitpWriter data)
        {
            data.Write(ListeningTCPPort);
            data.WriteUcs1(Type);
            data.WriteUcs1(Name);
            data.WriteUcs1(State);
        }

        protected override void ReadContent(CitpReader data)
        {
            ListeningTCPPort = data.ReadUInt16();
            Type = data.ReadUcs1();
            Name = data.ReadUcs1();
            State = data.ReadUcs1();
        }
    }
}
