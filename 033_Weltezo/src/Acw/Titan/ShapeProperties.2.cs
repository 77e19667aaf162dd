using System;
using Weltezo.General.Utilities;
using System.Linq;
using System.Collections.Generic;
using Weltezo.Acw.Data;
using Weltezo.Acw.Data.Enums;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Known properties of shapes
    /// </summary>
    [DataContract]
    public class ShapeProperties : PropertyId<ShapeProperties>
    {
        /// <summary>
        /// Shape Id
        /// </summary>
        public const string Id = "Id";

        /// <summary>
        /// User legend associated with a shape
        /// </summary>
        public const string Legend = "Legend";

        /// <summary>
        /// Icon associated with a shape
        /// </summary>
        public const string Icon = "IconId";

        /// <summary>
        /// Halo user number associated with a shape
        /// </summary>
        public const string Halo = "Halo";

        /// <summary>
        /// User number
        /// </summary>
        public const string UserNumber = "UserNumber";

        /// <summary>
        /// Nothing, used as None
        /// </summary>
        public const string None = "None";

        /// <summary>
        /// Should a cue or effective level record a shape, which id would be used?
        /// </summary>
        public const string SuperId = "SuperId";

        /// <summary>
        /// Information about the layers used by this shape
        /// </summary>
        public const string Layers = "Layers";

        /// <summary>
        /// All layers in a shape
        /// </summary>
        public const string LayerIds = "LayerIds";

        /// <summary>
        /// Shape playback ids
        /// </summary>
        public const string PlaybackId = "PlaybackId";

        /// <summary>
        /// The target attributes of a shape
        /// </summary>
        public const string AttributeGroup = "AttributeGroup";

        /// <summary>
        /// Is a shape reversed
        /// </summary>
        public const string Reversed = "IsReversed";

        /// <summary>
        /// Does size control level on a fader?
        /// </summary>
        public const string SizeOnFader = "SizeOnFader";

        /// <summary>
        /// Does speed control level on a fader?
        /// </summary>
        public const string SpeedOnFader = "SpeedOnFader";

        /// <summary>
        /// Does the shape control the level, or does the level control the shape?
        /// </summary>
        public const string OutputOnFader = "OutputOnFader";

        /// <summary>
        /// Source shape (used when copying shapes and layers)
        /// </summary>
        public const string Source = "Source";

        /// <summary>
        /// Shape type
        /// </summary>
        public const string ShapeType = "ShapeType";

        /// <summary>
        /// Speed source
        /// </summary>
        public const string SpeedSource = "SpeedSource";

        /// <summary>
        /// Do we use absolute mapping when interpolating?
        /// </summary>
        public const string Absolute = "IsAbsolute";

        /// <summary>
        /// Tagged property collection
        /// </summary>
        public const string TaggedProperties = "TaggedProperties";

        /// <summary>
        /// Use a key scene as the pattern defining a shape
        /// </summary>
        public const string SceneId = "SceneId";

        /// <summary>
        /// Direction of shape
        /// </summary>
        public const string Direction = "Direction";

        /// <summary>
        /// Beats per cycle
        /// </summary>
        public const string BeatCount = "BeatsPerCycle";

        /// <summary>
        /// PhaseMaster used to measure shape
        /// </summary>
        public const string PhaseMaster = "PhaseMaster";

        /// <summary>
        /// Is shape off (already processed and off or masters off?)
        /// </summary>
        public const string Off = "IsOff";

        /// <summary>
        /// Shape Speed
        /// </summary>
        public const string Speed = "MasterSpeed";

        /// <summary>
        /// Shape Size
        /// </summary>
        public const string Size = "Size";

        /// <summary>
        /// Shape phase offset
        /// </summary>
        public const string PhaseOffset = "PhaseOffset";

        /// <summary>
        /// Shape Phase
        /// </summary>
        public const string Phase = "Phase";

        /// <summary>
        /// Fixture overlap / gap
        /// </summary>
        public const string Spread = "Spread";

        /// <summary>
        /// Ratio of adjacent fixtures to run at concurrently
        /// </summary>
        public const string FixtureOverlap = "FixtureOverlap";

        /// <summary>
        /// Playback type
        /// </summary>
        public const string PlaybackType = "PlaybackType";

        /// <summary>
        /// Id of palette to recall for speed
        /// </summary>
        public const string SpeedPalette = "SpeedPalette";

        /// <summary>
        /// Id of palette to recall for size
        /// </summary>
        public const string SizePalette = "SizePalette";

        /// <summary>
        /// Id of palette to recall for phase.
        /// </summary>
        public const string PhasePalette = "PhasePalette";

        /// <summary>
        /// Id of palette to recall for phase offset
        /// </summary>
        public const string PhaseOffsetPalette = "PhaseOffsetPalette";

        /// <summary>
        /// Id of palette to recall for pattern (lissajouse recall).
        /// </summary>
        public const string PatternPalette = "PatternPalette";

        /// <summary>
        /// Id of pattern to use when coec / pix shape
        /// </summary>
        public const string PatternId = "PatternId";

        /// <summary>
        /// Start time of keyframe in seconds
        /// </summary>
        public const string KeyFrameStartTime = "StartTime";

        /// <summary>
        /// Paused
        /// </summary>
        public const string Paused = "Paused";

        /// <summary>
        /// No output
        /// </summary>
        public const string NoOutput = "NoOutput";

        /// <summary>
        /// Fixture position
        /// </summary>
        public const string FixturePosition = "FixturePosition";

        /// <summary>
        /// Max fixture position
        /// </summary>
        public const string MaxFixturePosition = "MaxFixturePosition";

        /// <summary>
        /// Transition type
        /// </summary>
        public const string TransitionType = "TransitionType";

        /// <summary>
        /// Info about fixture groups contained in this shape
        /// </summary>
        public const string Groups = "Groups";

        /// <summary>
        /// Private constructor
        /// </summary>
        /// <param name="key">return value for this instance of PropertyId when coerced to a string</param>
        private ShapeProperties(String key) : base(key) { }

        /// <summary>
        /// Coerce this to a string
        /// </summary>
        /// <param name="a">ShapeProperties property id</param>
        /// <returns>name of property id</returns>
        public static implicit operator String(ShapeProperties a)
        {
            // Converts through the base type, so the string produced is the key given to the
            // private constructor, which is one of the constants above.
            return (PropertyId<ShapeProperties>)a;
        }

        /// <summary>
        /// One cached instance per known key. Each is created once, in the static constructor, and
        /// is never reassigned afterwards.
        /// </summary>
        private static ShapeProperties id, legend, icon, halo, userNumber, none, superId, layers, layerIds, playbackId, attributeGroup,
                                        reversed, sizeOnFader, speedOnFader, outputOnFader, source, shapeType, speedSource, absolute,
                                        taggedProperties, sceneId, direction, beatCount, phaseMaster, off, speed, size, phaseOffset,
                                        phase, spread, fixtureOverlap, playbackType, speedPalette, sizePalette, phasePalette,
                                        phaseOffsetPalette, patternPalette, patternId, keyFrameStartTime, paused, noOutput, fixturePosition,
                                        maxFixturePosition, transitionType, groups;

        /// <summary>
        /// Coerces a string to a ShapeProperty
        /// </summary>
        /// <param name="a">name of property id</param>
        /// <returns>converted ShapeProperty</returns>
        public static implicit operator ShapeProperties(String a)
        {
            // Converts through the base type and then narrows to ShapeProperties. Whether an
            // unknown string converts is decided by PropertyId, not by this class.
            return (ShapeProperties)(PropertyId<ShapeProperties>)a;
        }

        /// <summary>
        /// Static constructor
        /// </summary>
        static ShapeProperties()
        {
            // Every known key is registered here, before any member of the class is first used.
            // When adding a key, add the constant, the field and a line here together, or the new
            // key will have no instance.
            id = new ShapeProperties(Id);
            legend = new ShapeProperties(Legend);
            icon = new ShapeProperties(Icon);
            halo = new ShapeProperties(Halo);
            userNumber = new ShapeProperties(UserNumber);
            none = new ShapeProperties(None);
            superId = new ShapeProperties(SuperId);
            layers = new ShapeProperties(Layers);
            layerIds = new ShapeProperties(LayerIds);
            playbackId = new ShapeProperties(PlaybackId);
            attributeGroup = new ShapeProperties(AttributeGroup);
            reversed = new ShapeProperties(Reversed);
            sizeOnFader = new ShapeProperties(SizeOnFader);
            speedOnFader = new ShapeProperties(SpeedOnFader);
            outputOnFader = new ShapeProperties(OutputOnFader);
            source = new ShapeProperties(Source);
            shapeType = new ShapeProperties(ShapeType);
            speedSource = new ShapeProperties(SpeedSource);
            absolute = new ShapeProperties(Absolute);
            taggedProperties = new ShapeProperties(TaggedProperties);
            sceneId = new ShapeProperties(SceneId);
            // Each instance is built from the constant's value, not from its name. For example,
            // Reversed gives the key "IsReversed" and BeatCount gives "BeatsPerCycle".
            direction = new ShapeProperties(Direction);            
            beatCount = new ShapeProperties(BeatCount);
            phaseMaster = new ShapeProperties(PhaseMaster);
            off = new ShapeProperties(Off);
            speed = new ShapeProperties(Speed);
            size = new ShapeProperties(Size);
            phaseOffset = new ShapeProperties(PhaseOffset);
            phase = new ShapeProperties(Phase);
            spread = new ShapeProperties(Spread);
            fixtureOverlap = new ShapeProperties(FixtureOverlap);
            playbackType = new ShapeProperties(PlaybackType);
            speedPalette = new ShapeProperties(SpeedPalette);
            sizePalette = new ShapeProperties(SizePalette);
            phasePalette = new ShapeProperties(PhasePalette);
            phaseOffsetPalette = new ShapeProperties(PhaseOffsetPalette);
            patternPalette = new ShapeProperties(PatternPalette);
            patternId = new ShapeProperties(PatternId);
            keyFrameStartTime = new ShapeProperties(KeyFrameStartTime);
            paused = new ShapeProperties(Paused);
            noOutput = new ShapeProperties(NoOutput);
            fixturePosition = new ShapeProperties(FixturePosition);
            maxFixturePosition = new ShapeProperties(MaxFixturePosition);
            transitionType = new ShapeProperties(TransitionType);
            groups = new ShapeProperties(Groups);
        }
    }

    /// <summary>
    /// Shape properties for a single fixture
    /// </summary>
    [DataContract]
    public class ShapeFixtureInformation : IExtensibleDataObject
    {
        /// <summary>
        /// Id of shape this information applies to
        /// </summary>
        [DataMember]
        public int ShapeId
        {
            // This is the shape id copied from the fixture event, so every entry in a
            // ShapeInformation.Fixtures dictionary can carry its owning shape.
            get { return shapeId; }
            set { shapeId = value; }
        }
        private int shapeId;

        /// <summary>
        /// Id of fixture this information applies to
        /// </summary>
        [DataMember]
        public int FixtureId
        {
            // This is taken from data.Fixture.Id in Copy. Only the fixture's Id and GroupId are
            // kept, not the fixture object itself.
            get { return fixtureId; }
            set { fixtureId = value; }
        }
        private int fixtureId;

        /// <summary>
        /// Shape Size
        /// </summary>
        [DataMember]
        public float Size
        {
            get { return size; }
            set { size = value; }
        }
        private float size;

        /// <summary>
        /// Shape speed
        /// </summary>
        [DataMember]
        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }
        private float speed;

        /// <summary>
        /// Spread
        /// </summary>
        [DataMember]
        public int Spread
        {
            // Copy never sets Spread, so an instance built from shape fixture data keeps 0 here
            // until a caller assigns it.
            get { return spread; }
            set { spread = value; }
        }
        private int spread;

        /// <summary>
        /// Shape phase information (before offsets)
        /// </summary>
        [DataMember]
        public float Phase
        {
            // This is filled from data.FixturePhase, the fixture's own phase, while PhaseOffset is
            // kept as a separate value.
            get { return phase; }
            set { phase = value; }
        }
        private float phase;

        /// <summary>
        /// Phase offset
        /// </summary>
        [DataMember]
        public float PhaseOffset
        {
            get { return phaseOffset; }
            set { phaseOffset = value; }
        }
        private float phaseOffset;

        /// <summary>
        /// Fixture Order
        /// </summary>
        [DataMember]
        public int FixtureOrderNumber
        {
            // This is set only when the fixture's X position is zero or more, and then it is
            // truncated toward zero. For example, 3.7 gives 3. A negative X leaves the previous
            // value, which is 0 on a new instance.
            get { return fixtureOrderNumber; }
            set { fixtureOrderNumber = value; }
        }
        private int fixtureOrderNumber;

        /// <summary>
        /// Is the shape reversed
        /// </summary>
        [DataMember]
        public bool Reversed
        {
            get { return reversed; }
            set { reversed = value; }
        }
        private bool reversed;

        /// <summary>
        /// What properties are present in the programmer for this fixture relating to shapes.
        /// </summary>
        [DataMember]
        public AcwShapeTaggedProperty PropertiesInProgrammer
        {
            // This field is serialized as the enum value it holds.
            get { return propertiesInProgrammer; }
            set { propertiesInProgrammer = value; }
        }
        private AcwShapeTaggedProperty propertiesInProgrammer;

        /// <summary>
        /// Are we turned off?
        /// </summary>
        [DataMember]
        public bool Off
        {
            get { return off; }
            set { off = value; }
        }
        private bool off;

        /// <summary>
        /// Used to determine if the properies are time based or step based and the foreground renders the properties of a cue that is actively changing so is not RTR safe
        /// </summary>
        [DataMember]
        public AcwPlaybackType PlaybackType
        {
            // This defaults to the cue playback type, so an instance built with the blank
            // constructor, or deserialized without this member, reports cue.
            get { return playbackType; }
            set { playbackType = value; }
        }
        private AcwPlaybackType playbackType = AcwPlaybackType.PlaybackTypeCue;

        /// <summary>
        /// Group id of the fixture
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// Extension data for data contract serialization.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            // This holds members the data contract does not define, so they survive a round trip
            // to peers with a newer contract.
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        /// <summary>
        /// Blank constructor, needed for data contract
        /// </summary>
        public ShapeFixtureInformation()
        {
		}

        /// <summary>
        /// Shape fixture information based on a shape fixture event
        /// </summary>
        /// <param name="data">Shape Fixture Data</param>
        public ShapeFixtureInformation(Shapes.Events.ShapeFixtureData data)
        {
            // A null data argument throws from Copy, because Copy reads its members without a
            // check.
            Copy(data);
        }

        /// <summary>
        /// Copy values from shape fixture data
        /// </summary>
        /// <param name="data">Shape Fixture Data</param>
        public void Copy(Shapes.Events.ShapeFixtureData data)
        {
            // Every field is overwritten from data, so calling Copy again reuses the instance for
            // a new event. The one exception is FixtureOrderNumber, which keeps its old value when
            // X is negative.
            shapeId = data.ShapeId;
            fixtureId = data.Fixture.Id;
            size = data.Size;
            speed = data.Speed;
            phase = data.FixturePhase;
            phaseOffset = data.PhaseOffset;
            reversed = data.Reversed;
            propertiesInProgrammer = data.PropertiesInProgrammer;
            off = data.Off;
            playbackType = data.PlaybackType;
            // GroupId has no DataMember attribute, so it is not part of the data contract even
            // though Copy sets it.
            GroupId = data.Fixture.GroupId;

            // Fixture order is where the fixture is on the X axis.
            if (data.Fixture.XPosition >= 0)
                FixtureOrderNumber = (int)data.Fixture.XPosition;
        }
    }

    /// <summary>
    /// This type has no DataContract attribute, so the DataMember attributes on its properties may
    /// not be applied the way they are on the contract types around it.
    /// </summary>
    public class ShapeFixturePositionInfo : IExtensibleDataObject
    {
        public ShapeFixturePositionInfo()
        {
        }

        public ShapeFixturePositionInfo(float location, float maxXPosition)
        {
            Location = location;
            MaxXPosition = maxXPosition;
        }

        /// <summary>
        /// This copies both values from another instance, and a null source throws. MaxXPosition is
        /// the upper bound that Location is measured against.
        /// </summary>
        public ShapeFixturePositionInfo(ShapeFixturePositionInfo source)
        {
            Location = source.Location;
            MaxXPosition = source.MaxXPosition;
        }

        [DataMember]
        public float Location { get; set; }

        [DataMember]
        public float MaxXPosition { get; set; }

        public override string ToString()
        {
            // The doubled braces are escapes, so this produces text such as "{2, 8}".
            return string.Format("{{{0}, {1}}}", Location, MaxXPosition);
        }

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        { 
            get; 
            set; 
        }
    }

    /// <summary>
    /// Information about a shape in the programmer
    /// </summary>
    [DataContract]
    public class ShapeInformation : IExtensibleDataObject
    {
        /// <summary>
        /// Id of this shape
        /// </summary>
        [DataMember]
        public int Id
        {
            // This is a numeric id. AvailableShapeInformation.Id is a string, so comparing or
            // converting between the two needs care.
            get { return id; }
            set { id = value; }
        }
        private int id;

        [DataMember]
        public AcwPlaybackIdPair PlaybackIds
        {
            get
            {
                return this.playbackIds;
            }

            set
            {
                this.playbackIds = value;
            }
        }

        /// <summary>
        /// This starts as Empty rather than null, so readers can compare against
        /// AcwPlaybackIdPair.Empty without a null check.
        /// </summary>
        private AcwPlaybackIdPair playbackIds = AcwPlaybackIdPair.Empty;

        /// <summary>
        /// Name of this shape
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string name;

        /// <summary>
        /// Icon for this shape
        /// </summary>
        [DataMember]
        public string Icon
        {
            get { return icon; }
            set { icon = value; }
        }
        private string icon;

        /// <summary>
        /// Is the shape reversed by default?
        /// </summary>
        [DataMember]
        public bool Reversed
        {
            get { return reversed; }
            set { reversed = value; }
        }
        private bool reversed;

        /// <summary>
        /// Is the shape turned off by default?
        /// </summary>
        [DataMember]
        public bool Off
        {
            get { return off; }
            set { off = value; }
        }
        private bool off;

        /// <summary>
        /// List of fixtures and shape data
        /// </summary>
        [DataMember]
        public Dictionary<int, ShapeFixtureInformation> Fixtures
        {
            // The setter replaces the whole dictionary and may set it to null. Only the
            // initializer guarantees a non-null empty dictionary.
            get { return fixtures; }
            set { fixtures = value; }
        }
        /// <summary>
        /// The key is presumably the fixture id, but nothing in this class enforces that the key
        /// matches the value's FixtureId.
        /// </summary>
        private Dictionary<int, ShapeFixtureInformation> fixtures = new Dictionary<int, ShapeFixtureInformation>();

        /// <summary>
        /// Extension data for data contract serialization.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    }
}
