/*
 * Data contracts for messages that carry fade, cue, master, shape and personality-dummy changes
 * across the service boundary. Only members marked DataMember are serialized, and the constructors
 * just assign their arguments. Several members are left at their defaults for the caller to fill
 * in afterwards. Lists, dictionaries and objects passed to constructors are stored by reference,
 * so a caller that changes a list after building a message changes the message too. The shape fade
 * property copy constructor is shallow, while the shape fire copy constructor clones its shape
 * info and rebuilds its position entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class SetCueControlEffectBlockedInformation
    {
        public SetCueControlEffectBlockedInformation()
        {
            
        }

        /// <summary>
        /// Sets every member except TimeStamp and ProgrammerFireInfo, which stay at TimeSpan.Zero
        /// and null until assigned; the parameterless constructor above leaves all members at their
        /// defaults.
        /// </summary>
        public SetCueControlEffectBlockedInformation(AcwPlaybackIdPair playbackCueId, AcwPlaybackType playbackType,
            List<int> fixtureIds, int controlId, bool block)
        {
            PlaybackCueId = playbackCueId;
            PlaybackType = playbackType;
            FixtureIds = fixtureIds;
            ControlId = controlId;
            Block = block;
        }

        [DataMember]
        public AcwPlaybackIdPair PlaybackCueId { get; set; }

        [DataMember]
        public AcwPlaybackType PlaybackType { get; set; }

        [DataMember]
        public List<int> FixtureIds { get; set; }

        [DataMember]
        public int ControlId { get; set; }

        [DataMember]
        public bool Block { get; set; }

        [DataMember]
        public TimeSpan TimeStamp { get; set; }

        [DataMember]
        public List<FadeInformation> ProgrammerFireInfo { get; set; }
    }

    [DataContract]
    public class SetCueControlInformation
    {
        /// <summary>
        /// Only CueControl, Source and PlaybackType are set here; LinkedCueIds stays null, SceneId
        /// stays 0 and PlaybackStream keeps its type's default until assigned.
        /// </summary>
        public SetCueControlInformation(PlaybackCueControlInformation cueControl, AcwControlSource source, AcwPlaybackType playbackType)
        {
            CueControl = cueControl;
            Source = source;
            PlaybackType = playbackType;
        }

        [DataMember]
        public PlaybackCueControlInformation CueControl { get; set; }

        [DataMember]
        public AcwControlSource Source { get; set; }

        [DataMember]
        public AcwPlaybackType PlaybackType { get; set; }

        [DataMember]
        public IEnumerable<int> LinkedCueIds { get; set; }

        [DataMember]
        public int SceneId { get; set; }

        [DataMember]
        public AcwOutputStream PlaybackStream { get; set; }
    }

    [DataContract]
    public class SetFixtureControlCurrentFunctionValueInformation
    {
        /// <summary>
        /// Assigns every member but Delta, which keeps its type's default unless the caller sets
        /// it; fixtureIds is kept as the given sequence, so a lazily evaluated query is only
        /// enumerated when it is read or serialized.
        /// </summary>
        public SetFixtureControlCurrentFunctionValueInformation(TimeSpan timeStamp, int playbackId, int cueId,
                IEnumerable<int> fixtureIds, int controlId, AcwRangeValue value, AcwControlSource source, 
                int sceneId, List<FadeInformation> programmerFireInfo, AcwOutputStream stream)
        {
            FixtureIds = fixtureIds;
            TimeStamp = timeStamp;
            PlaybackId = playbackId;
            CueId = cueId;
            ControlId = controlId;
            Value = value;
            Source = source;
            SceneId = sceneId;
            ProgrammerFireInfo = programmerFireInfo;
            Stream = stream;
        }

        [DataMember]
        public IEnumerable<int> FixtureIds { get; set; }

        [DataMember]
        public TimeSpan TimeStamp { get; set; }

        [DataMember]
        public int PlaybackId { get; set; }

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public int ControlId { get; set; }

        [DataMember]
        public AcwRangeValue Value { get; set; }

        [DataMember]
        public Weltezo.Menus.Maths.LevelAdjust Delta { get; set; }

        [DataMember]
        public AcwControlSource Source { get; set; }

        [DataMember]
        public int SceneId { get; set; }

        [DataMember]
        public List<FadeInformation> ProgrammerFireInfo { get; set; }

        [DataMember]
        public AcwOutputStream Stream { get; set; }
    }

    /// <summary>
    /// Has no constructor, so all five flags start false and the producer sets only the ones that
    /// apply.
    /// </summary>
    [DataContract]
    public class SetFixtureLevelIfMatchedReturnInformation
    {
        [DataMember]
        public bool FunctionSuccess { get; set; }

        [DataMember]
        public bool ZeroedSinceClear { get; set; }

        [DataMember]
        public bool SetProgrammerLevel { get; set; }

        [DataMember]
        public bool DimmerIsLocated { get; set; }

        [DataMember]
        public bool SetPresetLevel { get; set; }
    }

    [DataContract]
    public class SetMasterLevelInformation
    {
        /// <summary>
        /// Leaves CycleZeroTimeStamp at TimeSpan.Zero; the five-argument overload below is the only
        /// constructor that sets it.
        /// </summary>
        public SetMasterLevelInformation(AcwMaster master, float level, double multiplier, bool inMultiplierMode)
        {
            Master = master;
            Level = level;
            Multiplier = multiplier;
            InMultiplierMode = inMultiplierMode;
        }

        public SetMasterLevelInformation(AcwMaster master, float level, double multiplier, bool inMultiplierMode, TimeSpan cycleZerotimeStamp)
        {
            Master = master;
            Level = level;
            Multiplier = multiplier;
            InMultiplierMode = inMultiplierMode;
            CycleZeroTimeStamp = cycleZerotimeStamp;
        }

        [DataMember]
        public AcwMaster Master { get; set; }

        [DataMember]
        public float Level { get; set; }

        [DataMember]
        public double Multiplier { get; set; }

        [DataMember]
        public bool InMultiplierMode { get; set; }

        [DataMember]
        public TimeSpan CycleZeroTimeStamp { get; set; }
    }

    /// <summary>
    /// Value and UpdateIndividualDelta are typed as object, so the serializer cannot infer their
    /// concrete types from the declaration; the KnownType attributes name the non-primitive types
    /// it will accept in those members.
    /// </summary>
    [DataContract]
    [KnownType(typeof(AcwShapeSizePlaybackOption))]
    [KnownType(typeof(Weltezo.Titan.PixelMapper.Info.Shapes.SizeOnFaderOption))]
    [KnownType(typeof(AcwControlSource))]
    [KnownType(typeof(AcwSpeedSource))]
    [KnownType(typeof(AcwShapeTaggedProperty))]
    [KnownType(typeof(AcwRunShapeOnSubFixtures))]
    [KnownType(typeof(AcwBeatCount))]
    [KnownType(typeof(AcwMaster))]
    [KnownType(typeof(AcwPlaybackIdPair))]
    public class SetShapeFadePropertyValueInformation
    {
        /// <summary>
        /// Sets FixtureIds to null explicitly, so a message built this way carries no fixture list;
        /// UpdateIndividualDelta and ClearIndividual stay null and false.
        /// </summary>
        public SetShapeFadePropertyValueInformation(int shapeId, int cueId, ShapeProperties propertyId, object value, bool active, AcwOutputStream stream)
        {
            ShapeId = shapeId;
            CueId = cueId;
            PropertyId = propertyId;
            Value = value;
            FixtureIds = null;
            Active = active;
            Stream = stream;
        }

        /// <summary>
        /// Same as the overload above, except that the given fixture list is stored by reference
        /// instead of null.
        /// </summary>
        public SetShapeFadePropertyValueInformation(int shapeId, List<int> fixtureIds, int cueId,
                ShapeProperties propertyId, object value, bool active, AcwOutputStream stream)
        {
            ShapeId = shapeId;
            PropertyId = propertyId;
            Value = value;
            FixtureIds = fixtureIds;
            CueId = cueId;
            Active = active;
            Stream = stream;
        }

        /// <summary>
        /// Shallow copy of all nine members: FixtureIds, Value and UpdateIndividualDelta share
        /// their references with info, so changing the list through either instance affects both;
        /// passing null throws NullReferenceException on the first read.
        /// </summary>
        public SetShapeFadePropertyValueInformation(SetShapeFadePropertyValueInformation info)
        {
            ShapeId = info.ShapeId;
            PropertyId = info.PropertyId;
            Value = info.Value;
            FixtureIds = info.FixtureIds;
            CueId = info.CueId;
            Active = info.Active;
            UpdateIndividualDelta = info.UpdateIndividualDelta;
            ClearIndividual = info.ClearIndividual;
            Stream = info.Stream;
        }

        [DataMember]
        public int ShapeId { get; set; }

        [DataMember]
        public List<int> FixtureIds { get; set; }

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public ShapeProperties PropertyId { get; set; }

        [DataMember]
        public object Value { get; set; }

        [DataMember]
        public bool Active { get; set; }

        [DataMember]
        public object UpdateIndividualDelta { get; set; }

        [DataMember]
        public bool ClearIndividual { get; set; }

        [DataMember]
        public AcwOutputStream Stream { get; set; }
    }

    [DataContract]
    public class SetShapeFixturePositionsInformation
    {
        /// <summary>
        /// Stores the dictionary passed in, not a copy, so later edits by the caller show up in
        /// this message.
        /// </summary>
        public SetShapeFixturePositionsInformation(int shapeId, int cueId, Dictionary<int, float> fixturePositions, float maxXPosition, AcwShapeType shapeType)
        {
            ShapeId = shapeId;
            CueId = cueId;
            FixturePositions = fixturePositions;
            MaxXPosition = maxXPosition; 
            ShapeType = shapeType;
        }

        [DataMember]
        public int ShapeId { get; set; }

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public Dictionary<int, float> FixturePositions { get; set; }

        [DataMember]
        public float MaxXPosition { get; set; }

        [DataMember]
        public AcwShapeType ShapeType { get; set; }
    }

    [DataContract]
    public class SetShapeFixturePropertyValueInformation
    {
        /// <summary>
        /// ValueIsDelta is set here but BaseValueForDelta is not; it stays null until the caller
        /// assigns it.
        /// </summary>
        public SetShapeFixturePropertyValueInformation(int shapeId, IEnumerable<int> fixtureIds, int cueId,
                AcwShapeFixtureProperty propertyId, object value, bool valueIsDelta)
        {
            ShapeId = shapeId;
            PropertyId = propertyId;
            Value = value;
            FixtureIds = fixtureIds;
            CueId = cueId;
            ValueIsDelta = valueIsDelta;
        }

        [DataMember]
        public int ShapeId { get; set; }

        [DataMember]
        public IEnumerable<int> FixtureIds { get; set; }

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public AcwShapeFixtureProperty PropertyId { get; set; }

        [DataMember]
        public object Value { get; set; }

        [DataMember]
        public bool ValueIsDelta { get; set; }

        [DataMember]
        public object BaseValueForDelta { get; set; }
    }

    [DataContract]
    public class ShapeFireInformation
    {
        /// <summary>
        /// Leaves all three members null; the copy constructor below reads all of them, so they
        /// must be set before an instance built this way is copied.
        /// </summary>
        public ShapeFireInformation()
        {

        }

        /// <summary>
        /// ShapeInfo is passed through EffectInfoFactory.Clone and KeyFrameCueIds becomes a new
        /// dictionary with the same int pairs, so adding or removing keys on the copy leaves the
        /// source alone; source and both of its dictionaries must be non-null, because the
        /// Dictionary constructor throws ArgumentNullException and the foreach throws
        /// NullReferenceException otherwise.
        /// </summary>
        public ShapeFireInformation(ShapeFireInformation source)
        {
            ShapeInfo = Weltezo.Titan.PixelMapper.Info.EffectInfoFactory.Clone(source.ShapeInfo);
            KeyFrameCueIds = new Dictionary<int, int>(source.KeyFrameCueIds);
            ShapeFixtureLocations = new Dictionary<int, ShapeFixturePositionInfo>();
            // Each entry gets a new ShapeFixturePositionInfo built from only Location and
            // MaxXPosition, so the copy's entries are separate objects from the source's entries.
            foreach (KeyValuePair<int, ShapeFixturePositionInfo> kvp in source.ShapeFixtureLocations)
            {
                ShapeFixtureLocations.Add(
                    kvp.Key,
                    new ShapeFixturePositionInfo(kvp.Value.Location, kvp.Value.MaxXPosition));
            }
        }

        [DataMember]
        public Weltezo.Titan.PixelMapper.Info.Shapes.ShapeInfoBase ShapeInfo { get; set; }

        [DataMember]
        public Dictionary<int, int> KeyFrameCueIds { get; set; }

        [DataMember]
        public Dictionary<int, ShapeFixturePositionInfo> ShapeFixtureLocations { get; set; }
    }

    [DataContract]
    public class ShapeFixtureControlPositionInformation
    {
        public ShapeFixtureControlPositionInformation() { }

        public ShapeFixtureControlPositionInformation(int controlId, int shapeId, double shapePosition, TimeSpan timeStamp)
        {
            ControlId = controlId;
            ShapeId = shapeId;
            ShapePosition = shapePosition;
            TimeStamp = timeStamp;
        }

        [DataMember]
        public int ControlId { get; set; }

        [DataMember]
        public int ShapeId { get; set; }

        [DataMember]
        public double ShapePosition { get; set; }

        [DataMember]
        public TimeSpan TimeStamp { get; set; }
    } 

    [DataContract]
    public class StopShapeInformation
    {
        /// <summary>
        /// The parameters take shape ids first and fixture ids second, although the assignments run
        /// in the opposite order; both lists are stored by reference.
        /// </summary>
        public StopShapeInformation(List<int> shapeIds, List<int> fixtureIds, AcwOutputStream stream)
        {
            FixtureIds = fixtureIds;
            ShapeIds = shapeIds;
            Stream = stream;
        }

        [DataMember]
        public List<int> ShapeIds { get; set; }

        [DataMember]
        public List<int> FixtureIds { get; set; }

        [DataMember]
        public AcwOutputStream Stream { get; set; }
    }

    [DataContract]
    public class SwopPlaybackInformation
    {
        /// <summary>
        /// Both swap dictionaries map an int key to an AcwPlaybackIdPair and are stored by
        /// reference; nothing here checks them, so either may be null if the caller passes null.
        /// </summary>
        public SwopPlaybackInformation(IEnumerable<int> fixtureIds, int playbackId, bool enable,
            Dictionary<int, AcwPlaybackIdPair> shapesToSwopOut, Dictionary<int, AcwPlaybackIdPair> shapesToSwopIn,
            AcwOutputStream stream)
        {
            FixtureIds = fixtureIds;
            PlaybackId = playbackId;
            Enable = enable;
            ShapesToSwopOut = shapesToSwopOut;
            ShapesToSwopIn = shapesToSwopIn;
            Stream = stream;
        }

        [DataMember]
        public IEnumerable<int> FixtureIds { get; set; }

        [DataMember]
        public int PlaybackId { get; set; }

        [DataMember]
        public bool Enable { get; set; }

        [DataMember]
        public Dictionary<int, AcwPlaybackIdPair> ShapesToSwopOut { get; set; }

        [DataMember]
        public Dictionary<int, AcwPlaybackIdPair> ShapesToSwopIn { get; set; }

        [DataMember]
        public AcwOutputStream Stream { get; set; }
    }

    [DataContract]
    public class ToggleShapeReverseInformation
    {
        public ToggleShapeReverseInformation(int shapeId, List<int> fixtureIds, int cueId)
        {
            ShapeId = shapeId;
            FixtureIds = fixtureIds;
            CueId = cueId;
        }

        [DataMember]
        public int ShapeId { get; set; }

        [DataMember]
        public List<int> FixtureIds { get; set; }

        [DataMember]
        public int CueId { get; set; }
    }

    [DataContract]
    public class UpdateActiveCueSpeedInformation
    {
        /// <summary>
        /// Each timing value arrives twice, the new one in Delay and Fade and the previous one in
        /// OldDelay and OldFade, together with the cue position and a timestamp, so old and new
        /// values reach the receiver in a single message.
        /// </summary>
        public UpdateActiveCueSpeedInformation(int cueId, float cuePosition, float delay, float oldDelay, float fade, float oldFade, TimeSpan timeStamp)
        {
            CueId = cueId;
            CuePosition = cuePosition; 
            Delay = delay;
            OldDelay = oldDelay;
            Fade = fade;
            OldFade = oldFade;
            TimeStamp = timeStamp;
        }

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public float CuePosition { get; set; }

        [DataMember]
        public float Delay { get; set; }

        [DataMember]
        public float OldDelay { get; set; }

        [DataMember]
        public float Fade { get; set; }

        [DataMember]
        public float OldFade { get; set; }

        [DataMember]
        public TimeSpan TimeStamp { get; set; }
    }

    [DataContract]
    public class UpdateKeyFrameStartPositionsInfo
    {
        /// <summary>
        /// KeyFrameOrder maps an int key to a float position and is stored by reference;
        /// UpdateRunningFades is passed through as given.
        /// </summary>
        public UpdateKeyFrameStartPositionsInfo(int shapeId, AcwProgrammerIdPair keyFrameShapeProgrammer, Dictionary<int, float> keyFrameOrder, bool updateRunningFades)
        {
            ShapeId = shapeId;
            KeyFrameShapeProgrammer = keyFrameShapeProgrammer;
            KeyFrameOrder = keyFrameOrder;
            UpdateRunningFades = updateRunningFades;
        }

        [DataMember]
        public int ShapeId { get; set; }

        [DataMember]
        public AcwProgrammerIdPair KeyFrameShapeProgrammer { get; set; }

        [DataMember]
        public Dictionary<int, float> KeyFrameOrder { get; set; }

        [DataMember]
        public bool UpdateRunningFades { get; set; }
    }

    [DataContract]
    public class UpdatePersonalityDummyFixtureMap : IEnumerable<UpdatePersonalityDummyFixtureInformation>
    {
        /// <summary>
        /// The private list itself is the DataMember, so the entries are serialized even though no
        /// public property exposes them; both MapDummy overloads append without checking for an
        /// existing entry, so mapping the same dummy twice leaves two entries.
        /// </summary>
        [DataMember]
        private List<UpdatePersonalityDummyFixtureInformation> dummys = new List<UpdatePersonalityDummyFixtureInformation>();

        public void MapDummy(int oldDummyId, string oldDummyModeName, int newDummyId, string newDummyModeName, int newDummyPersonalityVersion)
        {
            dummys.Add(new UpdatePersonalityDummyFixtureInformation
            {
                OldDummyId = oldDummyId,
                OldDummyModeName = oldDummyModeName,
                NewDummyId = newDummyId,
                NewDummyModeName = newDummyModeName,
                NewDummyPersonalityVersion = newDummyPersonalityVersion
            });
        }

        /// <summary>
        /// Records an entry whose old and new id and mode are the same, so only the personality
        /// version differs; for example, MapDummy(7, mode, 3) gives OldDummyId 7, NewDummyId 7,
        /// both mode names equal to mode, and NewDummyPersonalityVersion 3.
        /// </summary>
        public void MapDummy(int dummyId, string modeName, int personalityVersion)
        {
            dummys.Add(new UpdatePersonalityDummyFixtureInformation
            {
                OldDummyId = dummyId,
                OldDummyModeName = modeName,
                NewDummyId = dummyId,
                NewDummyModeName = modeName,
                NewDummyPersonalityVersion = personalityVersion
            });
        }

        /// <summary>
        /// Enumerates the entries in insertion order; calling MapDummy while an enumeration is
        /// running makes the List enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator<UpdatePersonalityDummyFixtureInformation> GetEnumerator()
        {
            return dummys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return dummys.GetEnumerator();
        }
    }

    [DataContract]
    public class UpdatePersonalityDummyFixtureInformation
    {
        [DataMember]
        public int OldDummyId { get; set; }

        [DataMember]
        public int NewDummyId { get; set; }

        [DataMember]
        public string OldDummyModeName { get; set; }

        [DataMember]
        public string NewDummyModeName { get; set; }

        [DataMember]
        public int NewDummyPersonalityVersion { get; set; }
    }

    [DataContract]
    public class UpdateShapeGroupInformation
    {
        /// <summary>
        /// Starts all four collections empty rather than null, so producers can Add to them
        /// straight away without null checks.
        /// </summary>
        public UpdateShapeGroupInformation()
        {
            Alignments = new List<AlignFixturesInformation>();
            ShapeFixtureFireInfo = new Dictionary<int, Dictionary<int, ShapeFixturePositionInfo>>();
            RemovedFixtures = new List<DeleteShapeFixtureInformation>();
            RunOnSubFixtureUpdates = new Dictionary<int, Tuple<IEnumerable<AcwFixtureLocation>, AcwPlaybackIdPair>>();
        }

        [DataMember]
        public List<AlignFixturesInformation> Alignments { get; set; }

        [DataMember]
        public List<DeleteShapeFixtureInformation> RemovedFixtures { get; set; }

        /// <summary>
        /// Nested dictionary in which the outer int key selects an inner dictionary that maps an
        /// int key to a ShapeFixturePositionInfo, the same layout ShapeFireInformation uses for
        /// ShapeFixtureLocations.
        /// </summary>
        [DataMember]
        public Dictionary<int, Dictionary<int, ShapeFixturePositionInfo>> ShapeFixtureFireInfo { get; set; }

        [DataMember]
        public Dictionary<int, Tuple<IEnumerable<AcwFixtureLocation>, AcwPlaybackIdPair>> RunOnSubFixtureUpdates { get; set; }

        /// <summary>
        /// The true default comes from the property initializer, which runs only when the
        /// constructor runs; a serializer that skips constructors leaves whatever value was carried
        /// in the message.
        /// </summary>
        [DataMember]
        public bool SubfixturesMaskSuperfixture { get; set; } = true;
    }

    [DataContract]
    public class AlignInformation
    {
        /// <summary>
        /// All six arguments are stored as given, with the source and destination fixture lists
        /// kept by reference.
        /// </summary>
        public AlignInformation(AcwPlaybackIdPair playbackId, List<AcwFixtureLocation> sourceFixtures, List<AcwFixtureLocation> destFixtures, AlignOptions options, int firstShapeId, AcwClientId clientId)
        {
            PlaybackId = playbackId;
            SourceFixtures = sourceFixtures;
            DestFixtures = destFixtures;
            Options = options;
            FirstShapeId = firstShapeId;
            ClientId = clientId;
        }

        /// <summary>
        /// Declared as AcwIdPair but assigned from an AcwPlaybackIdPair. If the runtime
        /// type is a subclass, it has to be resolvable by the serializer at the receiving end.
        /// </summary>
        [DataMember]
        public AcwIdPair PlaybackId { get; set; }

        [DataMember]
        public List<AcwFixtureLocation> SourceFixtures { get; set; }

        [DataMember]
        public List<AcwFixtureLocation> DestFixtures { get; set; }

        [DataMember]
        public AlignOptions Options { get; set; }

        [DataMember]
        public int FirstShapeId { get; set; }

        [DataMember]
        public AcwClientId ClientId { get; set; }
    }
}
