// Replacement for the ACN protocol library: the RDM parameter messages the ACN gateway (050) answers or sends and
// 030's RDMnet output discovery asks, each a class holding its requests and replies,
// with their parameter data as E1.20 and E1.37-7 lay it out (endpoint ids and universes 16 bit, change numbers 32 bit).
using System.Collections.Generic;
using Acn.Rdm;

namespace Acn.Rdm.Packets.Product
{
    /// <summary>A reply whose parameter data is a text label.</summary>
    public abstract class LabelReply : RdmPacket
    {
        protected LabelReply(RdmParameters parameterId) : base(RdmCommands.GetCommandResponse, parameterId) { }
        public string Label { get; set; } = string.Empty;
        protected override void ReadData(RdmBinaryReader data) { Label = data.ReadString(); }
        protected override void WriteData(RdmBinaryWriter data) { data.WriteText(Label); }
    }

    public class ManufacturerLabel
    {
        public class Get : RdmPacket
        {
            public Get() : base(RdmCommands.GetCommand, RdmParameters.ManufacturerLabel) { }
        }

        public class GetReply : LabelReply
        {
            public GetReply() : base(RdmParameters.ManufacturerLabel) { }
        }
    }
}

namespace Acn.Rdm.Packets.Product
{
    public class DeviceLabel
    {
        public class Get : RdmPacket
        {
            public Get() : base(RdmCommands.GetCommand, RdmParameters.DeviceLabel) { }
        }

        public class GetReply : LabelReply
        {
            public GetReply() : base(RdmParameters.DeviceLabel) { }
        }
    }
}

namespace Acn.Rdm.Packets.Net
{
    /// <summary>A request or reply whose parameter data starts with the endpoint id.</summary>
    public abstract class EndpointPacket : RdmPacket
    {
        protected EndpointPacket(RdmCommands command, RdmParameters parameterId) : base(command, parameterId) { }
        public short EndpointID { get; set; }
        protected override void ReadData(RdmBinaryReader data) { EndpointID = data.ReadNetworkInt16(); }
        protected override void WriteData(RdmBinaryWriter data) { data.WriteNetwork(EndpointID); }
    }
}

namespace Acn.Rdm.Packets.Net
{
    public class EndpointList
    {
        public class Get : RdmPacket
        {
            public Get() : base(RdmCommands.GetCommand, RdmParameters.EndpointList) { }
        }

        public class Reply : RdmPacket
        {
            public Reply() : base(RdmCommands.GetCommandResponse, RdmParameters.EndpointList) { }
            public List<short> EndpointIDs { get; } = new List<short>();
            protected override void ReadData(RdmBinaryReader data)
            {
                while (data.BaseStream.Position < data.BaseStream.Length)
                    EndpointIDs.Add(data.ReadNetworkInt16());
            }
            protected override void WriteData(RdmBinaryWriter data) { EndpointIDs.ForEach(data.WriteNetwork); }
        }
    }
}

namespace Acn.Rdm.Packets.Net
{
    public class EndpointListChange
    {
        public class Reply : RdmPacket
        {
            public Reply() : base(RdmCommands.GetCommandResponse, RdmParameters.EndpointListChange) { }
            public int ListChangeNumber { get; set; }
            protected override void WriteData(RdmBinaryWriter data) { data.WriteNetwork(ListChangeNumber); }
        }
    }
}

namespace Acn.Rdm.Packets.Net
{
    public class EndpointDevices
    {
        public class Get : EndpointPacket
        {
            public Get() : base(RdmCommands.GetCommand, RdmParameters.EndpointDevices) { }
        }

        public class Reply : EndpointPacket
        {
            public Reply() : base(RdmCommands.GetCommandResponse, RdmParameters.EndpointDevices) { }
            public List<UId> DeviceIds { get; } = new List<UId>();
            protected override void WriteData(RdmBinaryWriter data)
            {
                base.WriteData(data);
                DeviceIds.ForEach(data.WriteNetwork);
            }
        }
    }
}

namespace Acn.Rdm.Packets.Net
{
    public class EndpointDeviceListChange
    {
        public class Get : EndpointPacket
        {
            public Get() : base(RdmCommands.GetCommand, RdmParameters.EndpointDevicesListChange) { }
        }

        public class Reply : EndpointPacket
        {
            public Reply() : base(RdmCommands.GetCommandResponse, RdmParameters.EndpointDevicesListChange) { }
            public int ListChangeNumber { get; set; }
            protected override void WriteData(RdmBinaryWriter data) { base.WriteData(data); data.WriteNetwork(ListChangeNumber); }
        }
    }
}

namespace Acn.Rdm.Packets.Net
{
    public class EndpointToUniverse
    {
        public enum EndpointTypes : byte
        {
            Virtual = 0,
            Physical = 1,
        }

        public enum UniverseMode : byte
        {
            InputMode = 0,
            OutputMode = 1,
        }

        public class Get : EndpointPacket
        {
            public Get() : base(RdmCommands.GetCommand, RdmParameters.EndpointToUniverse) { }
        }

        public class GetReply : EndpointPacket
        {
            public GetReply() : base(RdmCommands.GetCommandResponse, RdmParameters.EndpointToUniverse) { }
            public short UniverseNumber { get; set; }
            public EndpointTypes EndpointType { get; set; }
            public UniverseMode EndpointMode { get; set; }
            protected override void ReadData(RdmBinaryReader data)
            {
                base.ReadData(data);
                UniverseNumber = data.ReadNetworkInt16();
                EndpointType = (EndpointTypes)data.ReadByte();
                EndpointMode = (UniverseMode)data.ReadByte();
            }
            protected override void WriteData(RdmBinaryWriter data)
            {
                base.WriteData(data);
                data.WriteNetwork(UniverseNumber);
                data.Write((byte)EndpointType);
                data.Write((byte)EndpointMode);
            }
        }

        public class Set : EndpointPacket
        {
            public Set() : base(RdmCommands.SetCommand, RdmParameters.EndpointToUniverse) { }
            public short UniverseNumber { get; set; }
            protected override void ReadData(RdmBinaryReader data) { base.ReadData(data); UniverseNumber = data.ReadNetworkInt16(); }
            protected override void WriteData(RdmBinaryWriter data) { base.WriteData(data); data.WriteNetwork(UniverseNumber); }
        }

        public class SetReply : RdmPacket
        {
            public SetReply() : base(RdmCommands.SetCommandResponse, RdmParameters.EndpointToUniverse) { }
        }
    }
}

namespace Acn.Rdm.Packets.Net
{
    public class EndpointMode
    {
        public enum EndpointModes : byte
        {
            Disabled = 0,
            Input = 1,
            Output = 2,
        }

        public class Get : EndpointPacket
        {
            public Get() : base(RdmCommands.GetCommand, RdmParameters.EndpointMode) { }
        }

        public abstract class ModePacket : EndpointPacket
        {
            protected ModePacket(RdmCommands command) : base(command, RdmParameters.EndpointMode) { }
            public EndpointModes EndpointMode { get; set; }
            protected override void ReadData(RdmBinaryReader data) { base.ReadData(data); EndpointMode = (EndpointModes)data.ReadByte(); }
            protected override void WriteData(RdmBinaryWriter data) { base.WriteData(data); data.Write((byte)EndpointMode); }
        }

        public class GetReply : ModePacket
        {
            public GetReply() : base(RdmCommands.GetCommandResponse) { }
        }

        public class Set : ModePacket
        {
            public Set() : base(RdmCommands.SetCommand) { }
        }

        public class SetReply : RdmPacket
        {
            public SetReply() : base(RdmCommands.SetCommandResponse, RdmParameters.EndpointMode) { }
        }
    }
}

namespace Acn.Rdm.Packets.Net
{
    public class EndpointLabel
    {
        public class Get : EndpointPacket
        {
            public Get() : base(RdmCommands.GetCommand, RdmParameters.EndpointLabel) { }
        }

        public abstract class LabelPacket : EndpointPacket
        {
            protected LabelPacket(RdmCommands command) : base(command, RdmParameters.EndpointLabel) { }
            public string Label { get; set; } = string.Empty;
            protected override void ReadData(RdmBinaryReader data) { base.ReadData(data); Label = data.ReadString(); }
            protected override void WriteData(RdmBinaryWriter data) { base.WriteData(data); data.WriteText(Label); }
        }

        public class GetReply : LabelPacket
        {
            public GetReply() : base(RdmCommands.GetCommandResponse) { }
        }

        public class Set : LabelPacket
        {
            public Set() : base(RdmCommands.SetCommand) { }
        }
    }
}
