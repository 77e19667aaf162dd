// Stand-in for the CITP protocol library: the CAEX layer (capture extensions): show state, patch
// lists, selection, live view, cue recording and the transformation space.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Citp.Packets.CaEx
{
    public enum FixtureChanges : byte
    {
        All = 0,
        Added = 1,
        Changed = 2
    }

    /// <summary>Identifier types in a fixture's link list: Atla Base type and mode ids, the visualiser's instance id.</summary>
    public enum FixtureLinkType : byte
    {
        FixtureIdentifier = 0,
        ModeIdentifier = 1,
        UniqueIdentifier = 2
    }

    public enum NackReason : uint
    {
        Unknown = 0,
        UnknownRequest = 1,
        IncorrectlyFormedMessage = 2,
        InternalError = 3
    }

    public enum LiveViewAvailability : byte
    {
        None = 0
    }

    public enum LiveViewImageFormat : byte
    {
        JPEG = 1
    }

    public enum RecorderClearingAvailability : byte
    {
        Everything = 1
    }

    public enum TransformSpaces : byte
    {
        World = 0
    }

    public struct Coordinate
    {
        public float X;
        public float Y;
        public float Z;
    }

    /// <summary>One identifier of a fixture: its type and data (16 bytes for the GUID types).</summary>
    public class FixtureLink
    {
        public FixtureLink(FixtureLinkType type, Guid value) : this(type, value.ToByteArray()) { }

        public FixtureLink(FixtureLinkType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        public FixtureLinkType Type { get; }

        public byte[] Data { get; }

        public Guid ValueAsGuid() => new Guid(Data);
    }

    /// <summary>Where a fixture is: patch, labels and position, as fixture lists and modifications carry them.</summary>
    public abstract class FixturePlacement
    {
        protected bool patched;
        public byte DMXUniverse;
        public ushort DMXAddress;
        public string Unit;
        public ushort Channel;
        public string Circuit;
        public string Note;
        public Coordinate Position;
        public Coordinate Angle;

        internal void Write(CitpWriter data)
        {
            data.Write(patched);
            data.Write(DMXUniverse);
            data.Write(DMXAddress);
            data.WriteUcs2(Unit);
            data.Write(Channel);
            data.WriteUcs2(Circuit);
            data.WriteUcs2(Note);
            foreach (var c in new[] { Position, Angle })
            {
                data.Write(c.X);
                data.Write(c.Y);
                data.Write(c.Z);
            }
        }

        internal void Read(CitpReader data)
        {
            patched = data.ReadBoolean();
            DMXUniverse = data.ReadByte();
            DMXAddress = data.ReadUInt16();
            Unit = data.ReadUcs2();
            Channel = data.ReadUInt16();
            Circuit = data.ReadUcs2();
            Note = data.ReadUcs2();
            Position = new Coordinate { X = data.ReadSingle(), Y = data.ReadSingle(), Z = data.ReadSingle() };
            Angle = new Coordinate { X = data.ReadSingle(), Y = data.ReadSingle(), Z = data.ReadSingle() };
        }
    }

    /// <summary>A recording option as the console offers it: name, choices and help text.</summary>
    public struct CueRecordingOption
    {
        public string Name;
        public List<string> Choices;
        public string Help;
    }

    /// <summary>A recording option as the visualiser chose it.</summary>
    public struct RecordCueOption
    {
        public string Name;
        public string Value;
    }

    /// <summary>CAEX layer header: a 32-bit content code.</summary>
    public abstract class CaExHeader : CitpPacket
    {
        protected CaExHeader(uint contentCode) : base("CAEX")
        {
            ContentCode = contentCode;
        }

        public uint ContentCode { get; }

        protected override void WriteLayerHeader(CitpWriter data) => data.Write(ContentCode);

        protected override void WriteContent(CitpWriter data) { }

        protected override void ReadContent(CitpReader data) { }

        protected static void WriteIds(CitpWriter data, List<uint> ids)
        {
            data.Write((ushort)ids.Count);
            ids.ForEach(data.Write);
        }

        protected static List<uint> ReadIds(CitpReader data)
        {
            var ids = new List<uint>();
            for (int count = data.ReadUInt16(); count > 0; count--)
                ids.Add(data.ReadUInt32());
            return ids;
        }

        internal static void RegisterPackets()
        {
            foreach (var create in new Func<CaExHeader>[]
            {
                () => new CaExNack(), () => new CaExEnterShow(), () => new CaExLeaveShow(),
                () => new CaExFixtureListRequest(), () => new CaExFixtureList(), () => new CaExFixtureRemove(),
                () => new CaExFixtureIdentify(), () => new CaExFixtureModify(), () => new CaExFixtureSelection(),
                () => new CaExFixtureConsoleStatus(), () => new CaExGetLiveViewStatus(), () => new CaExLiveViewStatus(),
                () => new CaExGetLiveViewImage(), () => new CaExLiveViewImage(), () => new CaExSetCueRecordingCapabilities(),
                () => new CaExRecordCue(), () => new CaExSetRecorderClearingCapabilities(), () => new CaExClearRecorder(),
                () => new CaExSetFixtureTransformationSpace()
            })
            {
                Register("CAEX", create().ContentCode.ToString("X8"), create);
            }
        }
    }

    public class CaExNack : CaExHeader
    {
        public CaExNack() : base(0xFFFFFFFF) { }

        public NackReason Reason { get; set; }

        protected override void WriteContent(CitpWriter data) => data.Write((uint)Reason);

        protected override void ReadContent(CitpReader data) => Reason = (NackReason)data.ReadUInt32();
    }

    public class CaExEnterShow : CaExHeader
    {
        public CaExEnterShow() : base(0x00010100) { }

        public string Name { get; set; }

        protected override void WriteContent(CitpWriter data) => data.WriteUcs2(Name);

        protected override void ReadContent(CitpReader data) => Name = data.ReadUcs2();
    }

    public class CaExLeaveShow : CaExHeader
    {
        public CaExLeaveShow() : base(0x00010200) { }
    }

    public class CaExFixtureListRequest : CaExHeader
    {
        public CaExFixtureListRequest() : base(0x00020100) { }
    }

    /// <summary>A patch list: the whole patch, new fixtures or exchanged fixtures.</summary>
    public class CaExFixtureList : CaExHeader
    {
        public CaExFixtureList() : base(0x00020101) { }

        public class FixtureInformation : FixturePlacement
        {
            public uint FixtureId;
            public string ManufacturerName;
            public string FixtureName;
            public string ModeName;
            public ushort ChannelCount;
            public bool IsDimmer;
            public List<FixtureLink> Links = new List<FixtureLink>();

            public bool IsPatched
            {
                get => patched;
                set => patched = value;
            }
        }

        public FixtureChanges Type { get; set; }

        public List<FixtureInformation> Fixtures { get; } = new List<FixtureInformation>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((byte)Type);
            data.Write((ushort)Fixtures.Count);
            foreach (var fixture in Fixtures)
            {
                data.Write(fixture.FixtureId);
                data.WriteUcs2(fixture.ManufacturerName);
                data.WriteUcs2(fixture.FixtureName);
                data.WriteUcs2(fixture.ModeName);
                data.Write(fixture.ChannelCount);
                data.Write(fixture.IsDimmer);
                data.Write((byte)fixture.Links.Count);
                foreach (var link in fixture.Links)
                {
                    data.Write((byte)link.Type);
                    data.Write((ushort)link.Data.Length);
                    data.Write(link.Data);
                }
                fixture.Write(data);
            }
        }

        protected override void ReadContent(CitpReader data)
        {
            Type = (FixtureChanges)data.ReadByte();
            for (int count = data.ReadUInt16(); count > 0; count--)
            {
                var fixture = new FixtureInformation
                {
                    FixtureId = data.ReadUInt32(),
                    ManufacturerName = data.ReadUcs2(),
                    FixtureName = data.ReadUcs2(),
                    ModeName = data.ReadUcs2(),
                    ChannelCount = data.ReadUInt16(),
                    IsDimmer = data.ReadBoolean()
                };
                for (int links = data.ReadByte(); links > 0; links--)
                {
                    var type = (FixtureLinkType)data.ReadByte();
                    fixture.Links.Add(new FixtureLink(type, data.ReadBytes(data.ReadUInt16())));
                }
                fixture.Read(data);
                Fixtures.Add(fixture);
            }
        }
    }

    public class CaExFixtureRemove : CaExHeader
    {
        public CaExFixtureRemove() : base(0x00020102) { }

        public List<uint> FixtureIds { get; set; } = new List<uint>();

        protected override void WriteContent(CitpWriter data) => WriteIds(data, FixtureIds);

        protected override void ReadContent(CitpReader data) => FixtureIds = ReadIds(data);
    }

    /// <summary>Links the visualiser's fixture instances to console fixture ids.</summary>
    public class CaExFixtureIdentify : CaExHeader
    {
        public CaExFixtureIdentify() : base(0x00020103) { }

        public class CaptureToFixtureLink
        {
            public Guid CaptureInstanceId;
            public int FixtureId;
        }

        public List<CaptureToFixtureLink> FixtureLinks { get; } = new List<CaptureToFixtureLink>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((ushort)FixtureLinks.Count);
            foreach (var link in FixtureLinks)
            {
                data.Write(link.CaptureInstanceId);
                data.Write(link.FixtureId);
            }
        }

        protected override void ReadContent(CitpReader data)
        {
            for (int count = data.ReadUInt16(); count > 0; count--)
                FixtureLinks.Add(new CaptureToFixtureLink { CaptureInstanceId = data.ReadGuid(), FixtureId = data.ReadInt32() });
        }
    }

    public class CaExFixtureModify : CaExHeader
    {
        public CaExFixtureModify() : base(0x00020104) { }

        [Flags]
        public enum Modification : byte
        {
            None = 0,
            Patch = 1,
            Unit = 2,
            Channel = 4,
            Circuit = 8,
            Note = 16,
            Position = 32
        }

        public class FixtureChange : FixturePlacement
        {
            public uint FixtureId;
            public Modification ChangedFields;

            public bool Patched
            {
                get => patched;
                set => patched = value;
            }
        }

        public List<FixtureChange> Fixtures { get; } = new List<FixtureChange>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((ushort)Fixtures.Count);
            foreach (var fixture in Fixtures)
            {
                data.Write(fixture.FixtureId);
                data.Write((byte)fixture.ChangedFields);
                fixture.Write(data);
            }
        }

        protected override void ReadContent(CitpReader data)
        {
            for (int count = data.ReadUInt16(); count > 0; count--)
            {
                var fixture = new FixtureChange { FixtureId = data.ReadUInt32(), ChangedFields = (Modification)data.ReadByte() };
                fixture.Read(data);
                Fixtures.Add(fixture);
            }
        }
    }

    public class CaExFixtureSelection : CaExHeader
    {
        public CaExFixtureSelection() : base(0x00030100) { }

        public List<uint> FixtureIds { get; set; } = new List<uint>();

        protected override void WriteContent(CitpWriter data) => WriteIds(data, FixtureIds);

        protected override void ReadContent(CitpReader data) => FixtureIds = ReadIds(data);
    }

    public class CaExFixtureConsoleStatus : CaExHeader
    {
        public CaExFixtureConsoleStatus() : base(0x00030101) { }

        public class FixtureStatus
        {
            public uint FixtureId;
            public bool Locked;
            public bool Clearable;
        }

        public List<FixtureStatus> Fixtures { get; } = new List<FixtureStatus>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((ushort)Fixtures.Count);
            foreach (var fixture in Fixtures)
            {
                data.Write(fixture.FixtureId);
                data.Write(fixture.Locked);
                data.Write(fixture.Clearable);
            }
        }

        protected override void ReadContent(CitpReader data)
        {
            for (int count = data.ReadUInt16(); count > 0; count--)
                Fixtures.Add(new FixtureStatus { FixtureId = data.ReadUInt32(), Locked = data.ReadBoolean(), Clearable = data.ReadBoolean() });
        }
    }

    public class CaExGetLiveViewStatus : CaExHeader
    {
        public CaExGetLiveViewStatus() : base(0x00040100) { }
    }

    /// <summary>A packet that carries the visualiser's camera position and focus.</summary>
    public abstract class CaExCameraHeader : CaExHeader
    {
        protected CaExCameraHeader(uint contentCode) : base(contentCode) { }

        public float CameraPositionX { get; set; }
        public float CameraPositionY { get; set; }
        public float CameraPositionZ { get; set; }
        public float CameraFocusX { get; set; }
        public float CameraFocusY { get; set; }
        public float CameraFocusZ { get; set; }

        protected void WriteCamera(CitpWriter data)
        {
            foreach (var value in new[] { CameraPositionX, CameraPositionY, CameraPositionZ, CameraFocusX, CameraFocusY, CameraFocusZ })
                data.Write(value);
        }

        protected void ReadCamera(CitpReader data)
        {
            CameraPositionX = data.ReadSingle();
            CameraPositionY = data.ReadSingle();
            CameraPositionZ = data.ReadSingle();
            CameraFocusX = data.ReadSingle();
            CameraFocusY = data.ReadSingle();
            CameraFocusZ = data.ReadSingle();
        }
    }

    public class CaExLiveViewStatus : CaExCameraHeader
    {
        public CaExLiveViewStatus() : base(0x00040101) { }

        public LiveViewAvailability Availability { get; set; }

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((byte)Availability);
            WriteCamera(data);
        }

        protected override void ReadContent(CitpReader data)
        {
            Availability = (LiveViewAvailability)data.ReadByte();
            ReadCamera(data);
        }
    }

    public class CaExGetLiveViewImage : CaExCameraHeader
    {
        public CaExGetLiveViewImage() : base(0x00040200) { }

        public LiveViewImageFormat Format { get; set; }
        public ushort Width { get; set; }
        public ushort Height { get; set; }

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((byte)Format);
            data.Write(Width);
            data.Write(Height);
            WriteCamera(data);
        }

        protected override void ReadContent(CitpReader data)
        {
            Format = (LiveViewImageFormat)data.ReadByte();
            Width = data.ReadUInt16();
            Height = data.ReadUInt16();
            ReadCamera(data);
        }
    }

    public class CaExLiveViewImage : CaExHeader
    {
        public CaExLiveViewImage() : base(0x00040201) { }

        public LiveViewImageFormat Format { get; set; }

        public byte[] Data { get; set; } = new byte[0];

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((byte)Format);
            data.Write((uint)Data.Length);
            data.Write(Data);
        }

        protected override void ReadContent(CitpReader data)
        {
            Format = (LiveViewImageFormat)data.ReadByte();
            Data = data.ReadBytes((int)data.ReadUInt32());
        }
    }

    /// <summary>The console's recording options; each option's choices travel tab-separated.</summary>
    public class CaExSetCueRecordingCapabilities : CaExHeader
    {
        public CaExSetCueRecordingCapabilities() : base(0x00050100) { }

        public bool Availability { get; set; }

        public List<CueRecordingOption> Options { get; } = new List<CueRecordingOption>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write(Availability);
            data.Write((byte)Options.Count);
            foreach (var option in Options)
            {
                data.WriteUcs2(option.Name);
                data.WriteUcs2(string.Join("\t", option.Choices ?? new List<string>()));
                data.WriteUcs2(option.Help);
            }
        }

        protected override void ReadContent(CitpReader data)
        {
            Availability = data.ReadBoolean();
            for (int count = data.ReadByte(); count > 0; count--)
            {
                var option = new CueRecordingOption { Name = data.ReadUcs2() };
                option.Choices = data.ReadUcs2().Split('\t').ToList();
                option.Help = data.ReadUcs2();
                Options.Add(option);
            }
        }
    }

    public class CaExRecordCue : CaExHeader
    {
        public CaExRecordCue() : base(0x00050200) { }

        public List<RecordCueOption> Options { get; } = new List<RecordCueOption>();

        protected override void WriteContent(CitpWriter data)
        {
            data.Write((byte)Options.Count);
            foreach (var option in Options)
            {
                data.WriteUcs2(option.Name);
                data.WriteUcs2(option.Value);
            }
        }

        protected override void ReadContent(CitpReader data)
        {
            for (int count = data.ReadByte(); count > 0; count--)
                Options.Add(new RecordCueOption { Name = data.ReadUcs2(), Value = data.ReadUcs2() });
        }
    }

    public class CaExSetRecorderClearingCapabilities : CaExHeader
    {
        public CaExSetRecorderClearingCapabilities() : base(0x00050300) { }

        public RecorderClearingAvailability Availability { get; set; }

        protected override void WriteContent(CitpWriter data) => data.Write((byte)Availability);

        protected override void ReadContent(CitpReader data) => Availability = (RecorderClearingAvailability)data.ReadByte();
    }

    public class CaExClearRecorder : CaExHeader
    {
        public CaExClearRecorder() : base(0x00050400) { }
    }

    public class CaExSetFixtureTransformationSpace : CaExHeader
    {
        public CaExSetFixtureTransformationSpace() : base(0x00060100) { }

        public TransformSpaces TransformationSpace { get; set; }

        protected override void WriteContent(CitpWriter data) => data.Write((byte)TransformationSpace);

        protected override void ReadContent(CitpReader data) => TransformationSpace = (TransformSpaces)data.ReadByte();
    }
}
