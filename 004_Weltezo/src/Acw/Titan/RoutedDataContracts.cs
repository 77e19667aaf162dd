/*
 * Defines the data-contract payloads that carry request arguments and returned results, so they
 * can be serialized with DataContractSerializer. Most classes only copy their constructor
 * arguments into properties marked [DataMember]. The two result types,
 * FixturesInCuesAboveLevelReturnInformation and ForwardTrackingResults, implement IMergable so
 * that several partial results can be folded into one object by calling Merge repeatedly on a
 * single destination. ForwardTrackingResults uses concurrent dictionaries with ignored byte values
 * as thread-tolerant sets and writes 0 as the value everywhere. DataContractSerializer does not
 * run constructors, so defaults set in constructors are absent on a deserialized instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Fixtures;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Holds the ids to clean up after a fixture-type load and the source-to-destination id map
    /// from the import. It implements IExtensibleDataObject so that members unknown to this
    /// contract survive a serialize and deserialize round trip.
    /// </summary>
    [DataContract]
    public class FixtureTypeLoadInformation : IExtensibleDataObject
    {
        #region Constructors

        /// <summary>
        /// Starts with empty collections so that callers can add ids straight away without null
        /// checks. This only applies to instances built in code, because deserialization skips the
        /// constructor.
        /// </summary>
        public FixtureTypeLoadInformation()
        {
            DummyFixtureIds = new List<int>();
            FixtureIds = new List<int>();
            ImportIds = new Dictionary<int, int>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The dummy fixture ids to delete when unloaded.
        /// </summary>
        [DataMember]
        public List<int> DummyFixtureIds { get; set; }

        /// <summary>
        /// The fixture ids to delete when unloaded.
        /// </summary>
        [DataMember]
        public List<int> FixtureIds { get; set; }

        /// <summary>
        /// The result of the import, which maps from source fixture object and dest scene object ids.
        /// </summary>
        [DataMember]
        public Dictionary<int, int> ImportIds { get; set; }

        /// <summary>
        /// The serializer fills this with data it did not recognise and writes it back out, so it
        /// must not be cleared if the object is forwarded.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        #endregion
    }

    /// <summary>
    /// Carries a shape fade-out request, with no parameterless constructor. Every value is fixed at
    /// construction, and properties can still be reassigned afterwards.
    /// </summary>
    [DataContract]
    public class FadeOutShapeInformation
    {
        #region Constructors

        /// <summary>
        /// ShapeIds and FixtureIds are stored as the references passed in, so a lazily evaluated
        /// ShapeIds sequence is enumerated again each time it is read or serialized.
        /// </summary>
        public FadeOutShapeInformation(IEnumerable<int> shapeIds, float fadeTime, float delayTime, TimeSpan currentTick, List<int> fixtureIds, AcwOutputStream stream, AcwPlaybackIdPair followProgressCue, AcwPlaybackFadeInformation? followProgressCueFadeState)
        {
            ShapeIds = shapeIds;
            FadeTime = fadeTime;
            DelayTime = delayTime;
            CurrentTick = currentTick;
            FixtureIds = fixtureIds;
            Stream = stream;

            FollowProgressCue = followProgressCue;
            FollowProgressCueFadeState = followProgressCueFadeState;
        }       

        #endregion

        #region Properties

        [DataMember]
        public IEnumerable<int> ShapeIds { get; set; }

        [DataMember]
        public float FadeTime { get; set; }

        [DataMember]
        public float DelayTime { get; set; }

        [DataMember]
        public List<int> FixtureIds { get; set; }

        [DataMember]
        public TimeSpan CurrentTick { get; set; }

        [DataMember]
        public AcwOutputStream Stream { get; set; } 


        [DataMember]
        public AcwPlaybackIdPair FollowProgressCue { get; set; }

        /// <summary>
        /// Null means no fade state accompanies the follow-progress cue. The nullable type lets the
        /// two cases be told apart.
        /// </summary>
        [DataMember]
        public AcwPlaybackFadeInformation? FollowProgressCueFadeState { get; set; }


        #endregion
    }

    /// <summary>
    /// Collects, per cue id, the set of fixture ids found above a level, and merges partial answers
    /// into one.
    /// </summary>
    [DataContract]
    public class FixturesInCuesAboveLevelReturnInformation : IMergable<FixturesInCuesAboveLevelReturnInformation>
    {
        #region Constructors

        /// <summary>
        /// Gives an empty map, used as the starting point that later results are merged into.
        /// </summary>
        public FixturesInCuesAboveLevelReturnInformation()
        {
            CueFixturesAboveLevel = new Dictionary<int, HashSet<int>>();
        }

        /// <summary>
        /// Pre-seeds one empty set per cue so that every requested cue appears in the result, even
        /// if no fixture qualifies. ToDictionary throws ArgumentException if cueIds contains the
        /// same id twice.
        /// </summary>
        public FixturesInCuesAboveLevelReturnInformation(IEnumerable<int> cueIds)
        {
            CueFixturesAboveLevel = cueIds.ToDictionary(id => id, id => new HashSet<int>());
        }

        #endregion


        #region Public Properties

        [DataMember]
        public Dictionary<int, HashSet<int>> CueFixturesAboveLevel { get; set; }

        /// <summary>
        /// Builds a new dictionary on every read. The values are the same HashSet instances viewed
        /// as IEnumerable, not copies, so later merges show through earlier reads.
        /// </summary>
        public Dictionary<int, IEnumerable<int>> Results => CueFixturesAboveLevel.ToDictionary(x => x.Key, y => y.Value.AsEnumerable());

        #endregion

        #region Public Methods

        /// <summary>
        /// Unions sets for cues present in both objects and adopts the source set for new cues. For
        /// example, this {1:{5}} merged with source {1:{6}, 2:{7}} gives {1:{5,6}, 2:{7}}. The
        /// adopted set for cue 2 is the source's own HashSet, so later unions into this object
        /// change the source as well. The destination dictionary itself is assumed to be non-null.
        /// </summary>
        public void Merge(FixturesInCuesAboveLevelReturnInformation source)
        {
            // A deserialized source whose map was never written is null here, and it is skipped
            // instead of throwing.
            if (source.CueFixturesAboveLevel != null)
            {
                foreach (var sourceEntry in source.CueFixturesAboveLevel)
                {
                    if (CueFixturesAboveLevel.ContainsKey(sourceEntry.Key))
                    {
                        CueFixturesAboveLevel[sourceEntry.Key].UnionWith(sourceEntry.Value);
                    }
                    else
                    {
                        CueFixturesAboveLevel[sourceEntry.Key] = sourceEntry.Value;
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Describes a forward-tracking request for one playback: global flags plus one entry per cue.
    /// </summary>
    [DataContract]
    public class ForwardTrackingInformation
    {
        #region Constructors

        public ForwardTrackingInformation()
        {
            CueInfo = new List<ForwardTrackingCueInformation>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so that CueInfo is never null for instances
        /// built in code.
        /// </summary>
        public ForwardTrackingInformation(int playbackId) : this()
        {
            PlaybackId = playbackId;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Appends a new cue entry without checking for an existing entry with the same cueId, so
        /// calling it twice for one cue gives two entries.
        /// </summary>
        public void Add(int cueId, AcwTrackingType trackingType, IEnumerable<int> fixtureIds, bool referenceCue, IEnumerable<int> blockedShapeIds)
        {
            CueInfo.Add(new ForwardTrackingCueInformation(cueId, trackingType, fixtureIds, referenceCue, blockedShapeIds));
        }

        #endregion

        #region Public Properties

        [DataMember]
        public int PlaybackId { get; set; }

        [DataMember]
        public bool GlobalForwardTracking { get; set; }

        [DataMember]
        public bool EffectTracking { get; set; }

        [DataMember]
        public List<ForwardTrackingCueInformation> CueInfo { get; set; }

        /// <summary>
        /// Has no [DataMember], so it is not serialized and reads as its default after a round
        /// trip.
        /// </summary>
        public TimeSpan TimeStamp { get; set; }

        #endregion
    }

    /// <summary>
    /// Describes tracking for one cue: which fixtures it applies to and which shapes are blocked.
    /// </summary>
    [DataContract]
    public class ForwardTrackingCueInformation
    {
        #region Constructors

        /// <summary>
        /// Empty defaults keep FixtureIds and BlockedShapeIds non-null for instances built in code.
        /// </summary>
        public ForwardTrackingCueInformation()
        {
            FixtureIds = Enumerable.Empty<int>();
            BlockedShapeIds = new HashSet<int>();
        }

        /// <summary>
        /// FixtureIds keeps the caller's sequence reference. BlockedShapeIds is copied into a new
        /// HashSet, which removes duplicate ids and detaches it from the caller's collection. The
        /// HashSet constructor throws ArgumentNullException if blockedShapeIds is null.
        /// </summary>
        public ForwardTrackingCueInformation(int cueId, AcwTrackingType trackingType, IEnumerable<int> fixtureIds, bool referenceCue, IEnumerable<int> blockedShapeIds)
        {
            CueId = cueId;
            TrackingType = trackingType;
            FixtureIds = fixtureIds;
            ReferenceCue = referenceCue;
            BlockedShapeIds = new HashSet<int>(blockedShapeIds);
        }

        
        #endregion

        #region Public Properties

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public AcwTrackingType TrackingType { get; set; }
        
        [DataMember]
        public IEnumerable<int> FixtureIds { get; set; }

        [DataMember]
        public bool ReferenceCue { get; set; }

        [DataMember]
        public HashSet<int> BlockedShapeIds { get; set; }

        #endregion
    }
    
    /// <summary>
    /// Accumulates forward-tracking output, possibly from parallel workers, and supports folding
    /// partial results together. Inner ConcurrentDictionary&lt;int, byte&gt; maps act as sets: only
    /// the keys matter, and the byte value is always written as 0.
    /// </summary>
    [DataContract]
    public class ForwardTrackingResults : IMergable<ForwardTrackingResults>
    {
        #region Constructors

        /// <summary>
        /// Creates every map empty so that workers can add entries concurrently without first
        /// checking for null.
        /// </summary>
        public ForwardTrackingResults()
        {
            CueShapes = new ConcurrentDictionary<int, ConcurrentDictionary<int, byte>>();
            FixtureToControlToCue = new ConcurrentDictionary<int, ConcurrentDictionary<int, int>>();
            CueFixtures = new ConcurrentDictionary<int, ConcurrentDictionary<int, byte>>();
            CueFadesToRemove = new ConcurrentDictionary<FixtureControlCueKey, byte>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Merges each of the four maps in turn. For cues or fixtures present on both sides, the
        /// source keys are added into the existing inner map; for new ones, the source's inner map
        /// reference is adopted as is. TryAdd never overwrites, so existing entries win.
        /// </summary>
        public void Merge(ForwardTrackingResults source)
        {
            if (source.CueShapes != null)
            {
                foreach (var sourceEntry in source.CueShapes)
                {
                    ConcurrentDictionary<int, byte> destEntry;
                    if (CueShapes.TryGetValue(sourceEntry.Key, out destEntry))
                    {
                        // Merge individual values.
                        foreach (var key in sourceEntry.Value.Keys)
                        {
                            // TryAdd returns false for a key already in the set, which makes
                            // merging the same shape twice harmless.
                            destEntry.TryAdd(key, 0);
                        }
                    }
                    else
                    {
                        // Dest doesn't contain source entry - simply copy entry.
                        CueShapes.TryAdd(sourceEntry.Key, sourceEntry.Value);
                    }
                }
            }

            // FixtureToControlToCue is marked IgnoreDataMember, so it is null on a deserialized
            // source; this check skips it in that case.
            if (source.FixtureToControlToCue != null)
            {
                foreach (var sourceEntry in source.FixtureToControlToCue)
                {
                    ConcurrentDictionary<int, int> destEntry;
                    if (FixtureToControlToCue.TryGetValue(sourceEntry.Key, out destEntry))
                    {
                        // Merge individual values.
                        foreach (var subEntry in sourceEntry.Value)
                        {
                            // When both sides map the same control to a cue, the destination's cue
                            // is kept. For example, dest {4→10} merged with source {4→11, 5→12}
                            // gives {4→10, 5→12}.
                            destEntry.TryAdd(subEntry.Key, subEntry.Value);
                        }
                    }
                    else
                    {
                        // Dest doesn't contain source entry - simply copy entry.
                        FixtureToControlToCue.TryAdd(sourceEntry.Key, sourceEntry.Value);
                    }
                }
            }

            if (source.CueFixtures != null)
            {
                foreach (var sourceEntry in source.CueFixtures)
                {
                    ConcurrentDictionary<int, byte> destEntry;
                    if (CueFixtures.TryGetValue(sourceEntry.Key, out destEntry))
                    {
                        // Merge individual values.
                        foreach (var key in sourceEntry.Value.Keys)
                        {
                            destEntry.TryAdd(key, 0);
                        }
                    }
                    else
                    {
                        // Dest doesn't contain source entry - simply copy entry.
                        CueFixtures.TryAdd(sourceEntry.Key, sourceEntry.Value);
                    }
                }
            }

            // CueFadesToRemove is also IgnoreDataMember, so a deserialized source brings none.
            // Otherwise its keys are unioned into this object's set.
            if (source.CueFadesToRemove != null)
            {
                foreach (var key in source.CueFadesToRemove.Keys)
                {
                    CueFadesToRemove.TryAdd(key, 0);
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Shapes, per cue, that have the tracking applied to.
        /// </summary>
        [DataMember]
        public ConcurrentDictionary<int, ConcurrentDictionary<int, byte>> CueShapes { get; set; }

        /// <summary>
        /// Ignores cueId and returns a fresh empty set. The signature fits the valueFactory
        /// parameter of ConcurrentDictionary.GetOrAdd on CueShapes.
        /// </summary>
        public static ConcurrentDictionary<int, byte> CreateEmptyCueShapesValue(int cueId)
        {
            return new ConcurrentDictionary<int, byte>();
        }


        /// <summary>
        /// Fixtures, per cue, that have the tracking applied to.
        /// </summary>
        [DataMember]
        public ConcurrentDictionary<int, ConcurrentDictionary<int, byte>> CueFixtures { get; set; }


        /// <summary>
        /// Cues, per fixture and control, to further forward track to.
        /// </summary>
        [IgnoreDataMember]
        public ConcurrentDictionary<int, ConcurrentDictionary<int, int>> FixtureToControlToCue { get; set; }

        /// <summary>
        /// List of cues, indexed by (fixtureId, controlId), that the cue fade is to be
        /// removed from. I.e. the cue is filling in for another cue.
        /// </summary>
        [IgnoreDataMember]
        public ConcurrentDictionary<FixtureControlCueKey, byte> CueFadesToRemove { get; set; }

        /// <summary>
        /// Uses the indexer rather than TryAdd, so adding the same fixture, control and cue twice
        /// simply overwrites the same entry instead of failing.
        /// </summary>
        public void AddCueFadeToRemove(int fixtureId, int controlId, int cueId)
        {
            CueFadesToRemove[new FixtureControlCueKey(fixtureId, controlId, cueId)] = 0;
        }

        /// <summary>
        /// Derives from Tuple, so equality and hash codes compare all three ids. Two keys built
        /// from (3, 7, 12) therefore match as the same dictionary entry.
        /// </summary>
        public class FixtureControlCueKey : Tuple<int, int, int>
        {
            /// <inheritdoc />
            public FixtureControlCueKey(int fixtureId, int controlId, int cueId) : base(fixtureId, controlId, cueId)
            {
            }

            public int FixtureId => Item1;

            public int ControlId => Item2;

            public int CueId => Item3;
        }

        #endregion
    }

    /// <summary>
    /// Identifies a palette pair and the fixture category to read cues from.
    /// </summary>
    [DataContract]
    public class GetPaletteCueInformation
    {
        #region Constructors

        public GetPaletteCueInformation(AcwPaletteIdPair paletteIds, AcwPaletteMode fixtureTypes)
        {
            PaletteIds = paletteIds;
            FixtureTypes = fixtureTypes;
        }

        #endregion

        #region Properties

        [DataMember]
        public AcwPaletteIdPair PaletteIds { get; set; }

        /// <summary>
        /// The type of fixtures to read from; channel, general, position etc.
        /// </summary>
        [DataMember]
        public AcwPaletteMode FixtureTypes { get; set; }

        #endregion
    }

    /// <summary>
    /// Requests palette references for one cue, limited to the given fixtures and attribute group.
    /// </summary>
    [DataContract]
    public class GetPlaybackCueFixtureControlPalettesInformation
    {
        #region Constructors

        /// <summary>
        /// The fixture list is stored by reference, so changes the caller makes before
        /// serialization are included.
        /// </summary>
        public GetPlaybackCueFixtureControlPalettesInformation(int cueId, List<int> fixtureIds, AcwRecordMask attributeGroup)
        {
            CueId = cueId;
            FixtureIds = fixtureIds;
            AttributeGroup = attributeGroup;
        }

        #endregion

        #region Properties

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public List<int> FixtureIds { get; set; }

        [DataMember]
        public AcwRecordMask AttributeGroup { get; set; }

        #endregion
    }

    /// <summary>
    /// Addresses one property value by shape, fixture and cue.
    /// </summary>
    [DataContract]
    public class GetShapeFixturePropertyValueInformation
    {
        #region Constructors

        /// <summary>
        /// The constructor parameter order (shape, fixture, cue, property) differs from the
        /// assignment order, but each value lands in its matching property.
        /// </summary>
        public GetShapeFixturePropertyValueInformation(int shapeId, int fixtureId, int cueId, AcwShapeFixtureProperty propertyId)
        {
            ShapeId = shapeId;
            PropertyId = propertyId;
            FixtureId = fixtureId;
            CueId = cueId;
        }

        #endregion

        #region Properties

        [DataMember]
        public int ShapeId { get; set; }

        [DataMember]
        public int FixtureId { get; set; }

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public AcwShapeFixtureProperty PropertyId { get; set; }

        #endregion
    }
    
    /// <summary>
    /// Carries a highlight or lowlight request for sets of fixtures.
    /// </summary>
    [DataContract]
    public class HighlightFixtureInformation
    {
        #region Constructors

       /// <summary>
       /// Enable is not set here and stays false until the caller assigns it.
       /// </summary>
       public HighlightFixtureInformation(IEnumerable<int> highlightFixtureIds, IEnumerable<int> lowlightFixtureIds, AcwPlaybackIdPair highlightPlayback, bool showOrientation, AcwInternalPaletteInformation paletteIds)
        {
            HighlightFixtureIds = highlightFixtureIds;
            LowlightFixtureIds = lowlightFixtureIds;
            HighlightPlayback = highlightPlayback;
            ShowOrientation = showOrientation;
            PaletteIds = paletteIds;
        }
        #endregion

        #region Properties

        [DataMember]
        public IEnumerable<int> HighlightFixtureIds { get; set; }

        [DataMember]
        public IEnumerable<int> LowlightFixtureIds { get; set; }

        [DataMember]
        public AcwPlaybackIdPair HighlightPlayback { get; set; }


        /// <summary>
        /// Is the highlight on or off?
        /// </summary>
        [DataMember]
        public bool Enable { get; set; }


        /// <summary>
        /// Whether to highlight the fixture orientation.
        /// </summary>
        [DataMember]
        public bool ShowOrientation { get; set; }


        /// <summary>
        /// The palettes to take the colour and position from.
        /// </summary>
        [DataMember]
        public AcwInternalPaletteInformation PaletteIds { get; set; }

        #endregion
    }

    /// <summary>
    /// Carries the maps needed to import cues and their shapes, and to patch imported fixtures into
    /// target spaces.
    /// </summary>
    [DataContract]
    public class ImportCuesInformation
    {
        #region Constructors

        /// <summary>
        /// Constructs a new instance of the class.
        /// </summary>
        /// <param name="cuesToLoad">The cue ids that we want to load the shapes for.</param>
        /// <param name="importedItemIds">Return parameter containing all the imported items.</param>
        /// <param name="shapesToLoad">All the shapes that need importing, for the given cues.</param>
        /// <param name="fixtureMappings">A mapping between patching space and the patching space to patch the fixtures to, for physical fixtures.</param>
        /// <param name="dummyFixtureMappings">A mapping between patching space and the patching space to patch the fixtures to, for dummy fixtures.</param>
        public
            ImportCuesInformation(int showFileVersion, Dictionary<int, int> cuesToLoad,
                Dictionary<int, int> importedItemIds, Dictionary<int, int> shapesToLoad,
                Dictionary<int, IEnumerable<int>> fixtureMappings, Dictionary<int, IEnumerable<int>> dummyFixtureMappings)
        {
            // All dictionaries are kept as the references passed in, so filling ImportedItemIds in
            // place changes the caller's dictionary. ShowFileVersion is stored without being
            // checked.
            ShowFileVersion = showFileVersion;
            CuesToLoad = cuesToLoad;
            ImportedItemIds = importedItemIds;
            ShapesToLoad = shapesToLoad;
            FixtureMappings = fixtureMappings;
            DummyFixtureMappings = dummyFixtureMappings;
        }

        #endregion

        #region Properties

        [DataMember]
        public int ShowFileVersion { get; set; }

        [DataMember]
        public Dictionary<int, int> CuesToLoad { get; set; }

        [DataMember]
        public Dictionary<int, int> ImportedItemIds { get; set; }

        [DataMember]
        public Dictionary<int, int> ShapesToLoad { get; set; }

        /// <summary>
        /// Maps from patching space to import fixtures into to a space to patch those fixtures into.
        /// </summary>
        [DataMember]
        public Dictionary<int, IEnumerable<int>> FixtureMappings { get; set; }

        /// <summary>
        /// Maps from patching space to import fixtures into to a space to patch those fixtures into.
        /// </summary>
        [DataMember]
        public Dictionary<int, IEnumerable<int>> DummyFixtureMappings { get; set; }


        #endregion
    }

    /// <summary>
    /// Carries everything needed to apply one encoder increment to a control across a set of
    /// fixtures, including the acceleration and fan settings.
    /// </summary>
    [DataContract]
    public class IncrementFixtureControlValueInformation
    {
        #region Constructors

        /// <summary>
        /// Several adjacent parameters share a type (userPanTime, userTiltTime and
        /// wheelTicksPerTurn are int; var_c, r_min and deltaT are double), so arguments passed in
        /// the wrong order still compile. Call sites must follow this order exactly.
        /// </summary>
        public IncrementFixtureControlValueInformation(TimeSpan timeStamp, List<AcwFixtureLocation> fixtures, int controlId, float increment, int revolutionsForFullRange, bool useAcceleration, int userPanTime, int userTiltTime, double var_c, double r_min, int wheelTicksPerTurn, double deltaT, float maxFixtureOrder, FanCurve fan, AcwProgrammerIdPair programmerIds, AcwControlSource source, int sceneId, List<FadeInformation> programmerFireInfo, AcwOutputStream stream)
        {
            TimeStamp = timeStamp;
            Fixtures = fixtures;
            ControlId = controlId;
            Increment = increment;
            RevolutionsForFullRange = revolutionsForFullRange;
            UseAcceleration = useAcceleration;
            UserPanTime = userPanTime;
            UserTiltTime = userTiltTime;
            Var_c = var_c;
            R_min = r_min;
            WheelTicksPerTurn = wheelTicksPerTurn;
            DeltaT = deltaT;
            MaxFixtureOrder = maxFixtureOrder;
            Fan = fan;
            ProgrammerIds = programmerIds;
            Source = source;
            SceneId = sceneId;
            ProgrammerFireInfo = programmerFireInfo;
            Stream = stream;
        }


        #endregion

        #region Properties

        /// <summary>
        /// The current time stamp, relative off of when the show was started.
        /// </summary>
        [DataMember]
        public TimeSpan TimeStamp { get; set; }

        [DataMember]
        public List<AcwFixtureLocation> Fixtures { get; set; }

        /// <summary>
        /// The id of the control to increment.
        /// </summary>
        [DataMember]
        public int ControlId { get; set; }

        /// <summary>
        /// The number of encoder ticks to increment by and also the starting point for the
        /// calculation.
        /// </summary>
        [DataMember]
        public float Increment { get; set; }

        [DataMember]
        public int RevolutionsForFullRange { get; set; }

        [DataMember]
        public bool UseAcceleration { get; set; }

        [DataMember]
        public int UserPanTime { get; set; }

        [DataMember]
        public int UserTiltTime { get; set; }

        [DataMember]
        public double Var_c { get; set; }

        [DataMember]
        public double R_min { get; set; }

        [DataMember]
        public int WheelTicksPerTurn { get; set; }

        [DataMember]
        public double DeltaT { get; set; }

        [DataMember]
        public float MaxFixtureOrder { get; set; }

        /// <summary>
        /// Fan is stored as given and is not checked against MaxFixtureOrder or the fixture list.
        /// </summary>
        [DataMember]
        public FanCurve Fan { get; set; }
        [DataMember]
        public AcwProgrammerIdPair ProgrammerIds { get; set; }

        [DataMember]
        public AcwControlSource Source { get; set; }

        [DataMember]
        public int SceneId { get; set; }

        /// <summary>
        /// The list reference is stored as is and not copied.
        /// </summary>
        [DataMember]
        public List<FadeInformation> ProgrammerFireInfo { get; set; }

        [DataMember]
        public AcwOutputStream Stream { get; set; }

        #endregion
    }
    /// <summary>
    /// Carries the fixtures and settings used to start a shape. Per-control details are added to
    /// ControlInformation after construction.
    /// </summary>
    [DataContract]
    public class InitialiseShapeFixtureInformation
    {
        #region Constructors

        /// <summary>
        /// ControlInformation starts empty so that callers can add entries keyed by control id.
        /// Mask is not set here and keeps its default until assigned.
        /// </summary>
        public InitialiseShapeFixtureInformation(IEnumerable<AcwFixtureLocation> fixtureIds, int shapeId, AcwProgrammerIdPair programmer, bool absolute, AcwShapeType shapeType, AcwRunShapeOnSubFixtures runOnSubFixtures, bool isTemplateShape)
        {
            FixtureIds = fixtureIds;
            ShapeId = shapeId;
            Programmer = programmer;
            ControlInformation = new Dictionary<int, InitialiseShapeFixtureControlInformation>();
            Absolute = absolute;
            ShapeType = shapeType;
            RunOnSubFixtures = runOnSubFixtures;
            IsTemplateShape = isTemplateShape;
        }

        #endregion

        #region Properties

        [DataMember]
        public IEnumerable<AcwFixtureLocation> FixtureIds { get; set; }

        [DataMember]
        public int ShapeId { get; set; }

        [DataMember]
        public AcwProgrammerIdPair Programmer { get; set; }

        [DataMember]
        public bool Absolute { get; set; }

        [DataMember]
        public AcwShapeType ShapeType { get; set; }

        /// <summary>
        /// Keys are control ids. Adding an existing key with Add throws, while the indexer replaces
        /// the entry.
        /// </summary>
        [DataMember]
        public Dictionary<int, InitialiseShapeFixtureControlInformation> ControlInformation { get; set; }

        /// <summary>
        /// Whether this shape is being used to target a template. Necessary for cue overlay times accuracy.
        /// </summary>
        [DataMember]
        public bool IsTemplateShape { get; set; }

        [DataMember]
        public AcwRunShapeOnSubFixtures RunOnSubFixtures { get; set; }

        /// <summary>
        /// If the shape hasn't been started before, this is the mask with which to start new output events.
        /// 
        /// If this is null, then the new events will be based off of the fade's current mask.
        /// </summary>
        [DataMember]
        public AcwRecordMask Mask { get; set; }
        #endregion
    }

    /// <summary>
    /// Describes one control of a shape: a file id, the control id and a phase value.
    /// </summary>
    [DataContract]
    public class InitialiseShapeFixtureControlInformation
    {
        #region Constructors

        public InitialiseShapeFixtureControlInformation(string fileId, int controlId, int controlPhase)
        {
            FileId = fileId;
            ControlId = controlId;
            ControlPhase = controlPhase;
        }

        #endregion

        #region Properties

        [DataMember]
        public string FileId { get; set; }

        [DataMember]
        public int ControlId { get; set; }

        [DataMember]
        public int ControlPhase { get; set; }

        #endregion
    }

    /// <summary>
    /// Asks whether a palette is referenced by a cue for the given fixtures.
    /// </summary>
    [DataContract]
    public class IsPaletteUsedInCueInformation
    {
        #region Constructors

        public IsPaletteUsedInCueInformation(IEnumerable<int> fixtureIds, int cueId, int paletteId)
        {
            FixtureIds = fixtureIds;
            CueId = cueId;
            PaletteId = paletteId;
        }

        #endregion

        #region Properties

        [DataMember]
        public IEnumerable<int> FixtureIds { get; set; }

        [DataMember]
        public int CueId { get; set; }

        [DataMember]
        public int PaletteId { get; set; }

        #endregion
    }

    /// <summary>
    /// Carries the parameters for killing or releasing a playback, including masks, fade time,
    /// timeline scrubbing and an optional dimmer fade cue.
    /// </summary>
    [DataContract]
    public class KillPlaybackInformation
    {
        #region Constructors

        /// <summary>
        /// Arguments are copied one-to-one into properties. playbackId and timelineId are both int,
        /// and fadeTime and previousLevel are both float, so the compiler does not catch swapped
        /// arguments of the same type.
        /// </summary>
        public KillPlaybackInformation(int playbackId, AcwRecordMask killMask, AcwReleaseOverride release, AcwRecordMask releaseMask, float fadeTime, ObvolinTimeStamp timeStamp, AcwInternalPaletteInformation paletteIds, AcwOutputStream stream, bool leaveLowerFades, float previousLevel, TimelineScrubbingType scrubbingType, int timelineId, int? dimmerFadeCue)
        {
            PlaybackId = playbackId;
            KillMask = killMask;
            Release = release;
            ReleaseMask = releaseMask;
            FadeTime = fadeTime;
            TimeStamp = timeStamp;
            PaletteIds = paletteIds;
            Stream = stream;
            LeaveLowerFades = leaveLowerFades;
            PreviousLevel = previousLevel;
            ScrubbingType = scrubbingType;
            TimelineId = timelineId;
            DimmerFadeCue = dimmerFadeCue;
        }

        #endregion

        #region Properties

        [DataMember]
        public int PlaybackId { get; set; }

        [DataMember]
        public AcwRecordMask KillMask { get; set; }

        [DataMember]
        public AcwReleaseOverride Release { get; set; }

        [DataMember]
        public AcwRecordMask ReleaseMask { get; set; }

        [DataMember]
        public float FadeTime { get; set; }

        [DataMember]
        public ObvolinTimeStamp TimeStamp { get; set; }

        [DataMember]
        public AcwInternalPaletteInformation PaletteIds { get; set; }

        [DataMember]
        public AcwOutputStream Stream { get; set; }

        [DataMember]
        public bool LeaveLowerFades { get; set; }

        [DataMember]
        public float PreviousLevel { get; set; }

        [DataMember]
        public TimelineScrubbingType ScrubbingType { get; set; }

        [DataMember]
        public int TimelineId { get; set; }

        /// <summary>
        /// The existing dimmer fade cue ID to use in the kill.
        /// </summary>
        [DataMember]
        public int? DimmerFadeCue { get; set; }

        #endregion
    }
}
