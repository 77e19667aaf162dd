/*
 * Data contracts exchanged by the playback, shape and palette code to describe copy, delete, fade
 * and palette requests and their results. Each type is marked with DataContractAttribute, so a
 * data-contract serializer writes only the properties that carry DataMemberAttribute. Unmarked
 * properties such as UpdateOnly, Global, Results, XFadeClone and IsFixtureOnInCue stay inside the
 * process. Two types implement IMergable so partial results can be folded together:
 * CueMinMaxTimeInformation widens timing ranges, and DeleteShapeFixtureReturnInformation unions
 * fixture sets per cue. CopyKeyFrameInformation and AcwPlaybackCueKey override equality and
 * hashing so they can serve as dictionary keys, and several types implement IExtensibleDataObject
 * so unknown members survive a round trip.
 */
namespace Weltezo.Acw.Titan {
    using Weltezo.Acw;
    using System.Collections.Generic;
    using System.Linq;
    
    /// <summary>
    /// Request to copy cues for one playback type, given as a sequence of source and destination
    /// playback and cue pairs.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CopyPlaybackCuesInformation {
        
        /// <summary>
        /// The sequence is stored as passed and is not copied. A deferred LINQ query therefore runs
        /// again on each enumeration, including when the object is serialized, and later changes to
        /// a source collection are seen through this object.
        /// </summary>
        public CopyPlaybackCuesInformation(IEnumerable<KeyValuePair<AcwPlaybackIdPair, AcwPlaybackIdPair>> sourceTodestinationCueIds, AcwPlaybackType playbackType) {
            this.SourceToDestinationCueIds = sourceTodestinationCueIds;
            this.PlaybackType = playbackType;
        }
        
        /// <summary>
        /// This is kept as a sequence of pairs rather than a dictionary, so nothing here rejects
        /// two entries that share the same source pair.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<AcwPlaybackIdPair, AcwPlaybackIdPair>> SourceToDestinationCueIds {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwPlaybackType PlaybackType {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Describes copying one shape's data for a set of fixtures from a source shape and cue to a
    /// target shape and cue. It also carries a mapping between keyframe and cue pairs, the target's
    /// playback type, the shape type and the tracking options.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CopyShapeFixtureInformation {
        
        /// <summary>
        /// Arguments are stored as given, so FixtureIds and KeyFrames are the caller's own
        /// collections, not copies. TrackingOptions is always reset to None here, so callers that
        /// need tracking must set it after construction.
        /// </summary>
        public CopyShapeFixtureInformation(int sourceShapeId, int targetShapeId, IEnumerable<int> fixtureIds, AcwPlaybackIdPair sourceShapeCue, AcwPlaybackIdPair targetShapeCue, AcwPlaybackType targetShapePlaybackType, Dictionary<CopyKeyFrameInformation, CopyKeyFrameInformation> keyFrames, int superShapeId, bool outputControl, AcwShapeType shapeType) {
            this.SourceShapeId = sourceShapeId;
            this.TargetShapeId = targetShapeId;
            this.FixtureIds = fixtureIds;
            this.SourceShapeCue = sourceShapeCue;
            this.TargetShapeCue = targetShapeCue;
            this.TargetShapePlaybackType = targetShapePlaybackType;
            this.KeyFrames = keyFrames;
            this.SuperShapeId = superShapeId;
            this.OutputControl = outputControl;
            this.ShapeType = shapeType;
            // DataContractSerializer does not run constructors when it deserializes. This None
            // default therefore applies only to objects built in code; a received object gets the
            // serialized value, or the enum's zero value if the member is absent.
            this.TrackingOptions = CopyShapeTrackingOptions.None;
        }
        
        /// <summary>
        /// Leaves every property at its type default: zero ids, null collections and false flags.
        /// Unlike the full constructor, it does not assign TrackingOptions. The
        /// CopyPaletteShapeFixtureInformation constructor chains here implicitly.
        /// </summary>
        public CopyShapeFixtureInformation() {
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SourceShapeId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TargetShapeId {
            get;
            set;
        }
        
        /// <summary>
        /// This is null on an object created with the parameterless constructor until it is set, so
        /// consumers that enumerate it need a value assigned first.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public IEnumerable<int> FixtureIds {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwPlaybackIdPair SourceShapeCue {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwPlaybackIdPair TargetShapeCue {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwPlaybackType TargetShapePlaybackType {
            get;
            set;
        }
        
        /// <summary>
        /// Lookups use the Equals and GetHashCode overrides of CopyKeyFrameInformation. A
        /// separately built key with the same KeyFrameId and KeyFrameCueId therefore finds the same
        /// entry. Changing a key's ids after insertion makes its entry unreachable.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Dictionary<CopyKeyFrameInformation, CopyKeyFrameInformation> KeyFrames {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SuperShapeId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool OutputControl {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwShapeType ShapeType {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CopyShapeTrackingOptions TrackingOptions {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Identifies a keyframe together with a cue and compares by those two ids rather than by
    /// reference. This is what lets it act as a key in CopyShapeFixtureInformation.KeyFrames.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CopyKeyFrameInformation {
        
        /// <summary>
        /// This is the only constructor and it requires both ids; with no parameterless
        /// constructor, instances built in code always start with explicit ids.
        /// </summary>
        public CopyKeyFrameInformation(int keyFrameId, int keyFrameCueId) {
            this.KeyFrameId = keyFrameId;
            this.KeyFrameCueId = keyFrameCueId;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int KeyFrameId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int KeyFrameCueId {
            get;
            set;
        }

        /// <summary>
        /// Null, and any object that is not a CopyKeyFrameInformation, compare unequal. The type
        /// test also accepts subclasses, which are then compared by the same two ids.
        /// </summary>
        public override bool Equals(object obj) {
            if ((obj == null) || (!(obj is CopyKeyFrameInformation))) {
                return false;
            }

            return this.Equals((CopyKeyFrameInformation)obj);
        }

        /// <summary>
        /// Both ids must match. The null check is a reference comparison because the class defines
        /// no == operator.
        /// </summary>
        public bool Equals(CopyKeyFrameInformation other) {
            if (other == null) {
                return false;
            }

            return (other.KeyFrameId == this.KeyFrameId) && (other.KeyFrameCueId == this.KeyFrameCueId);
        }

        public override int GetHashCode() {
            // KeyFrameId is XORed with KeyFrameCueId shifted 16 bits left. For example, ids 5 and
            // 3 give 5 ^ 196608 = 196613. Bits shifted past 32 are discarded without an exception,
            // and large ids can overlap and collide. Equals still decides identity, and because
            // the hash uses the same two ids, equal objects always hash equally.
            return this.KeyFrameId ^ (this.KeyFrameCueId << 16);
        }
    }
    
    /// <summary>
    /// Extends a shape fixture copy with a set of shape property values. UpdateOnly and Global have
    /// no DataMemberAttribute, so data-contract serialization drops them and a received instance
    /// sees false.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CopyPaletteShapeFixtureInformation : CopyShapeFixtureInformation {
        
        /// <summary>
        /// The values are typed object, so the serializer must be able to resolve each value's
        /// runtime type for this dictionary to serialize.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Dictionary<ShapeProperties, object> GlobalShapeProperties {
            get;
            set;
        }
        
        /// <summary>
        /// This is not a data member, so it is only set and read in the process that built the
        /// object.
        /// </summary>
        public bool UpdateOnly {
            get;
            set;
        }
        
        public bool Global {
            get;
            set;
        }

        /// <summary>
        /// Chains implicitly to the base parameterless constructor. All inherited members,
        /// TrackingOptions included, start at their defaults, and GlobalShapeProperties starts
        /// null.
        /// </summary>
        public CopyPaletteShapeFixtureInformation() {
        }
    }
    
    /// <summary>
    /// Groups the per-fixture copy descriptions of a shape copy with an integer id mapping that
    /// covers the whole operation.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CopyShapeInformation {
        
        /// <summary>
        /// Both collections are kept by reference, so the caller and this object share the same
        /// list and dictionary.
        /// </summary>
        public CopyShapeInformation(List<CopyShapeFixtureInformation> fixtureInfo, Dictionary<int, int> allIdChanges) {
            this.FixtureInfo = fixtureInfo;
            this.AllIdChanges = allIdChanges;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<CopyShapeFixtureInformation> FixtureInfo {
            get;
            set;

        }
        
        /// <summary>
        /// Dictionary keys are unique, so an id appears at most once on the key side, although the
        /// same value may appear under several keys.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<int, int> AllIdChanges {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Flat record of palette attributes: ids, name, legend, page and index, fixture type and mode,
    /// cue, palette mode, colour, icon and a time. The strings are null on an instance built with
    /// the parameterless constructor until they are set.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CreatedPresetPaletteInformation {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DummyFixtureId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PaletteName {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Legend {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Page {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Index {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FixtureTypeId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FixtureMode {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CueId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwPaletteMode PaletteMode {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwColour Colour {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IconId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.TimeSpan Time {
            get;
            set;
        }

        /// <summary>
        /// Leaves every member at its default; callers fill in the properties they need through
        /// initialisers or setters.
        /// </summary>
        public CreatedPresetPaletteInformation() {
        }
    }
    
    /// <summary>
    /// Tracks the smallest and largest delay and fade times, and the largest total time, across
    /// several inputs. A field counts as unset when its HasValue is false. The merge methods fill
    /// an unset field from the first value that has one and otherwise only widen the range.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CueMinMaxTimeInformation : IMergable<CueMinMaxTimeInformation> {

        /// <summary>
        /// Chains to the single-value constructor with AcwTimeSpan.Global, so all five fields start
        /// as that value.
        /// </summary>
        public CueMinMaxTimeInformation() 
            : this(AcwTimeSpan.Global) {
        }

        /// <summary>
        /// All five fields get the same value. If that value has no HasValue, the first merged
        /// value replaces it; otherwise merges can only widen the range outward from it.
        /// </summary>
        public CueMinMaxTimeInformation(AcwTimeSpan defaultValue) {
            this.MinDelayTime = defaultValue;
            this.MinFadeTime = defaultValue;
            this.MaxDelayTime = defaultValue;
            this.MaxFadeTime = defaultValue;
            this.MaxTotalTime = defaultValue;
        }

        /// <summary>
        /// Builds the range of a single cue: minimum and maximum equal the given times, and the
        /// total is their sum. For example, a 2 s delay and a 3 s fade give MinDelayTime and
        /// MaxDelayTime of 2 s, MinFadeTime and MaxFadeTime of 3 s, and MaxTotalTime of 5 s.
        /// </summary>
        public CueMinMaxTimeInformation(System.TimeSpan delayTime, System.TimeSpan fadeTime) {
            this.MinDelayTime = (AcwTimeSpan)delayTime;
            this.MinFadeTime = (AcwTimeSpan)fadeTime;
            this.MaxDelayTime = (AcwTimeSpan)delayTime;
            this.MaxFadeTime = (AcwTimeSpan)fadeTime;
            this.MaxTotalTime = (AcwTimeSpan)(delayTime + fadeTime);
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwTimeSpan MinDelayTime {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwTimeSpan MinFadeTime {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwTimeSpan MaxDelayTime {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwTimeSpan MaxFadeTime {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwTimeSpan MaxTotalTime {
            get;
            set;
        }

        /// <summary>
        /// Folds another range into this one field by field. A source field that has a value
        /// replaces this field when this field is unset, or when it is smaller for a Min field or
        /// larger for a Max field; source fields without a value change nothing. For example,
        /// MinDelayTime 2 s and MaxDelayTime 4 s merged with a source of 1 s and 3 s become 1 s and
        /// 4 s. The source must not be null, and comparisons use AcwTimeSpan's own operators.
        /// </summary>
        public void Merge(CueMinMaxTimeInformation source) {
            if (source.MinDelayTime.HasValue) {
                if ((!this.MinDelayTime.HasValue) || (source.MinDelayTime < this.MinDelayTime)) {
                    this.MinDelayTime = source.MinDelayTime;
                }
            }

            if (source.MinFadeTime.HasValue) {
                if ((!this.MinFadeTime.HasValue) || (source.MinFadeTime < this.MinFadeTime)) {
                    this.MinFadeTime = source.MinFadeTime;
                }
            }

            // Max fields use the opposite comparison, so a merge never narrows the range.
            if (source.MaxDelayTime.HasValue) {
                if ((!this.MaxDelayTime.HasValue) || (source.MaxDelayTime > this.MaxDelayTime)) {
                    this.MaxDelayTime = source.MaxDelayTime;
                }
            }

            if (source.MaxFadeTime.HasValue) {
                if ((!this.MaxFadeTime.HasValue) || (source.MaxFadeTime > this.MaxFadeTime)) {
                    this.MaxFadeTime = source.MaxFadeTime;
                }
            }

            // There is no minimum total; only the largest total is kept.
            if (source.MaxTotalTime.HasValue) {
                if ((!this.MaxTotalTime.HasValue) || (source.MaxTotalTime > this.MaxTotalTime)) {
                    this.MaxTotalTime = source.MaxTotalTime;
                }
            }
        }

        /// <summary>
        /// A single fade time feeds both ends of the fade range. With MinFadeTime 2 s and
        /// MaxFadeTime 4 s, a 5 s fade leaves the minimum at 2 s and raises the maximum to 5 s. On
        /// a record whose fade fields are unset, the first value becomes both minimum and maximum.
        /// A fade time without a value is ignored, and MaxTotalTime is left for MergeTotalTime.
        /// </summary>
        public void MergeFadeTime(AcwTimeSpan fadeTime) {
            if (fadeTime.HasValue) {
                if ((!this.MinFadeTime.HasValue) || (fadeTime < this.MinFadeTime)) {
                    this.MinFadeTime = fadeTime;
                }
            }

            if (fadeTime.HasValue) {
                if ((!this.MaxFadeTime.HasValue) || (fadeTime > this.MaxFadeTime)) {
                    this.MaxFadeTime = fadeTime;
                }
            }
        }
        
        /// <summary>
        /// Applies the same rules as MergeFadeTime to the delay range; MaxTotalTime is again left
        /// for MergeTotalTime.
        /// </summary>
        public void MergeDelayTime(AcwTimeSpan delayTime) {
            if (delayTime.HasValue) {
                if ((!this.MinDelayTime.HasValue) || (delayTime < this.MinDelayTime)) {
                    this.MinDelayTime = delayTime;
                }
            }

            if (delayTime.HasValue) {
                if ((!this.MaxDelayTime.HasValue) || (delayTime > this.MaxDelayTime)) {
                    this.MaxDelayTime = delayTime;
                }
            }
        }

        /// <summary>
        /// Only raises MaxTotalTime, or sets it when it is unset; a smaller total, or one without a
        /// value, changes nothing.
        /// </summary>
        public void MergeTotalTime(AcwTimeSpan totalTime) {
            if (totalTime.HasValue) {
                if ((!this.MaxTotalTime.HasValue) || (totalTime > this.MaxTotalTime)) {
                    this.MaxTotalTime = totalTime;
                }
            }
        }
    }
    
    /// <summary>
    /// Request to remove one shape's data for a set of fixtures in a given cue, together with the
    /// RemoveFades flag.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class DeleteShapeFixtureInformation {
        
        /// <summary>
        /// FixtureIds is stored as given, without copying or enumerating it.
        /// </summary>
        public DeleteShapeFixtureInformation(int shapeId, int cueId, IEnumerable<int> fixtureIds, bool removeFades) {
            this.FixtureIds = fixtureIds;
            this.ShapeId = shapeId;
            this.CueId = cueId;
            this.RemoveFades = removeFades;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ShapeId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CueId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public IEnumerable<int> FixtureIds {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool RemoveFades {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Result of deleting shape fixtures, mapping each cue id to a set of fixture ids. Partial
    /// results from several deletions are combined with Merge.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class DeleteShapeFixtureReturnInformation : IMergable<DeleteShapeFixtureReturnInformation> {
        
        public DeleteShapeFixtureReturnInformation() {
            // Starts with an empty dictionary so Merge can add to it directly. Merge null-checks
            // only the source's dictionary, not this one.
            this.EmptyCueFixtures = new Dictionary<int, HashSet<int>>();
        }
        
        /// <summary>
        /// Within each cue, the HashSet holds each fixture id once, however many results report it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Dictionary<int, HashSet<int>> EmptyCueFixtures {
            get;
            set;
        }
        
        /// <summary>
        /// This is not a data member, and it builds a new dictionary on every call. The values are
        /// the same HashSet objects viewed as sequences, since AsEnumerable does not copy. Fixtures
        /// that a later Merge adds to an existing cue therefore show through a dictionary obtained
        /// earlier, but new cues do not.
        /// </summary>
        public Dictionary<int, IEnumerable<int>> Results {
            get {
                return EmptyCueFixtures.ToDictionary(x => x.Key, y => y.Value.AsEnumerable());
            }
        }

        /// <summary>
        /// Combines another result into this one: a cue already present has its fixture sets
        /// unioned, otherwise the cue is added. For example, {7: {1, 2}} merged with {7: {2, 3}, 9:
        /// {4}} gives {7: {1, 2, 3}, 9: {4}}. A null source dictionary is skipped, but the source
        /// argument itself must not be null.
        /// </summary>
        public void Merge(DeleteShapeFixtureReturnInformation source) {
            if (source.EmptyCueFixtures != null) {
                foreach (var kvp in source.EmptyCueFixtures) {
                    int cueId = kvp.Key;
                    HashSet<int> fixtures = kvp.Value;
                    if (this.EmptyCueFixtures.ContainsKey(cueId)) {
                        this.EmptyCueFixtures[cueId].UnionWith(fixtures);
                    } else {
                        // The source's set object itself is inserted, not a copy. Both results
                        // then share it, so a later union into this result also changes the
                        // source's set.
                        this.EmptyCueFixtures.Add(cueId, fixtures);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Request to delete one shape in a cue, with an integer mapping for its keyframes and the
    /// shape type.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class DeleteShapeInformation {
        
        /// <summary>
        /// The keyframe dictionary is kept by reference.
        /// </summary>
        public DeleteShapeInformation(int shapeId, int cueId, Dictionary<int, int> keyFrameIdCueIds, AcwShapeType shapeType) {
            this.ShapeId = shapeId;
            this.CueId = cueId;
            this.KeyFrameIdCueIds = keyFrameIdCueIds;
            this.ShapeType = shapeType;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ShapeId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CueId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Dictionary<int, int> KeyFrameIdCueIds {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwShapeType ShapeType {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Fade and firing parameters for one cue on one playback: timings, priority, crossfade and
    /// tracking flags, control source, curve, masters, output stream, fire flags, level and
    /// position, speed, and the shapes involved. Members this contract does not define are kept in
    /// ExtensionData and written back when the object is serialized again.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class FadeInformation : System.Runtime.Serialization.IExtensibleDataObject {

        /// <summary>
        /// Backing cache for XFadeClone. It is not serialized, so a received object builds its own
        /// clone on first use.
        /// </summary>
        private FadeInformation xFadeClone;

        /// <summary>
        /// Copies each argument to the property of the same name. PlaybackFade is built from
        /// playbackLevel and cuePosition, with the position converted to milliseconds as a float,
        /// so 1.5 s becomes 1500. CuePositionComplete stays 0, and ShapeIds keeps the caller's
        /// sequence without copying it.
        /// </summary>
        public FadeInformation(int playbackId, AcwPlaybackType playbackType, int cueId, System.TimeSpan delayIn, System.TimeSpan fadeIn, System.TimeSpan delayOut, System.TimeSpan fadeOut, int priority, bool skipIntensity, AcwXFadeType xFadeMode, bool forwardTrack, bool xFadingOut, bool timedPalette, int fixtureOverlap, int fixtureOverlapCount, AcwFireCueType controlType, AcwControlSource controlSource, AcwCueMode mode, int curveId, int programmerPlaybackId, ObvolinTimeStamp timeStamp, int waitForCueId, AcwCueListFaderControl faderControl, bool removeFromFadeStack, AcwMaster speedSource, AcwMaster sizeSource, bool shapeLTP, bool shapesAreSwopped, bool isLoaded, AcwOutputStream stream, FireFlags fireFlags, bool setPlaybackInfo, float playbackLevel, System.TimeSpan cuePosition, double speedMultiplier, IEnumerable<int> shapeIds, int timelineId) {
            this.PlaybackId = playbackId;
            this.PlaybackType = playbackType;
            this.CueId = cueId;
            this.DelayIn = delayIn;
            this.FadeIn = fadeIn;
            this.DelayOut = delayOut;
            this.FadeOut = fadeOut;
            this.Priority = priority;
            this.SkipIntensity = skipIntensity;
            this.XFadeMode = xFadeMode;
            this.ForwardTrack = forwardTrack;
            this.XFadingOut = xFadingOut;
            this.TimedPalette = timedPalette;
            this.FixtureOverlap = fixtureOverlap;
            this.FixtureOverlapCount = fixtureOverlapCount;
            this.ControlType = controlType;
            this.ControlSource = controlSource;
            this.Mode = mode;
            this.CurveId = curveId;
            this.ProgrammerPlaybackId = programmerPlaybackId;
            this.TimeStamp = timeStamp;
            this.WaitForCueId = waitForCueId;
            this.FaderControl = faderControl;
            this.RemoveFromFadeStack = removeFromFadeStack;
            this.SpeedSource = speedSource;
            this.SizeSource = sizeSource;
            this.ShapeLTP = shapeLTP;
            this.ShapesAreSwopped = shapesAreSwopped;
            this.IsLoaded = isLoaded;
            this.Stream = stream;
            this.FireFlags = fireFlags;
            this.SetPlaybackInfo = setPlaybackInfo;
            this.PlaybackFade = new AcwPlaybackFadeInformation() { PlaybackLevel = playbackLevel, CuePosition = (float)cuePosition.TotalMilliseconds};
            this.SpeedMultiplier = speedMultiplier;
            this.ShapeIds = shapeIds;
            this.TimelineId = timelineId;
        }

        /// <summary>
        /// Member-by-member copy, also used by XFadeClone. ShapeIds is copied into a new List so
        /// the copy's shape list is independent, but the List constructor throws when
        /// source.ShapeIds is null. PlaybackFade is a struct and is copied by value, while
        /// ExtensionData and the cached clone are not copied.
        /// </summary>
        public FadeInformation(FadeInformation source) {
            this.PlaybackId = source.PlaybackId;
            this.PlaybackType = source.PlaybackType;
            this.CueId = source.CueId;
            this.DelayIn = source.DelayIn;
            this.FadeIn = source.FadeIn;
            this.DelayOut = source.DelayOut;
            this.FadeOut = source.FadeOut;
            this.Priority = source.Priority;
            this.SkipIntensity = source.SkipIntensity;
            this.XFadeMode = source.XFadeMode;
            this.ForwardTrack = source.ForwardTrack;
            this.XFadingOut = source.XFadingOut;
            this.TimedPalette = source.TimedPalette;
            this.FixtureOverlap = source.FixtureOverlap;
            this.FixtureOverlapCount = source.FixtureOverlapCount;
            this.ControlType = source.ControlType;
            this.ControlSource = source.ControlSource;
            this.Mode = source.Mode;
            this.CurveId = source.CurveId;
            this.ProgrammerPlaybackId = source.ProgrammerPlaybackId;
            this.TimeStamp = source.TimeStamp;
            this.WaitForCueId = source.WaitForCueId;
            this.FaderControl = source.FaderControl;
            this.RemoveFromFadeStack = source.RemoveFromFadeStack;
            this.SpeedSource = source.SpeedSource;
            this.SizeSource = source.SizeSource;
            this.ShapeLTP = source.ShapeLTP;
            this.ShapesAreSwopped = source.ShapesAreSwopped;
            this.IsLoaded = source.IsLoaded;
            this.Stream = source.Stream;
            this.FireFlags = source.FireFlags;
            this.SetPlaybackInfo = source.SetPlaybackInfo;
            this.PlaybackFade = source.PlaybackFade;
            this.SpeedMultiplier = source.SpeedMultiplier;
            this.ShapeIds = new List<int>(source.ShapeIds);
            this.TimelineId = source.TimelineId;
        }

        /// <summary>
        /// Sets Priority to 50 and ControlType to FireCueHtpAndLtp and leaves everything else at
        /// defaults, including a null ShapeIds. XFadeClone on such an object therefore needs
        /// ShapeIds set first. The other constructors do not apply these two defaults; the full
        /// constructor takes both from its arguments.
        /// </summary>
        public FadeInformation() {
            this.Priority = 50;
            this.ControlType = AcwFireCueType.FireCueHtpAndLtp;
        }

        /// <summary>
        /// Created on first access from the object's state at that moment, then reused. Later
        /// changes to this object do not reach the clone, and changes made through the clone stay
        /// on the clone.
        /// </summary>
        public FadeInformation XFadeClone {
            get {
                if(xFadeClone == null) {
                    xFadeClone = new FadeInformation(this);
                }
                return xFadeClone;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PlaybackId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwPlaybackType PlaybackType {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CueId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.TimeSpan DelayIn {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.TimeSpan FadeIn {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.TimeSpan DelayOut {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.TimeSpan FadeOut {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Priority {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SkipIntensity {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwXFadeType XFadeMode {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ForwardTrack {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool XFadingOut {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool TimedPalette {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FixtureOverlap {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FixtureOverlapCount {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwFireCueType ControlType {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwControlSource ControlSource {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwCueMode Mode {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CurveId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ProgrammerPlaybackId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ObvolinTimeStamp TimeStamp {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int WaitForCueId {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwCueListFaderControl FaderControl {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool RemoveFromFadeStack {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwMaster SpeedSource {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwMaster SizeSource {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShapeLTP {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShapesAreSwopped {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsLoaded {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwOutputStream Stream {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FireFlags FireFlags {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SetPlaybackInfo {
            get;
            set;
        }
        
        /// <summary>
        /// PlaybackFade is a struct, so reading this property returns a copy. To change one of its
        /// fields, assign a whole new value back to the property.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwPlaybackFadeInformation PlaybackFade {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double SpeedMultiplier {
            get;
            set;
        }
        
        /// <summary>
        /// This can be any sequence: the copy constructor materialises it into a list, but the full
        /// constructor does not.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public IEnumerable<int> ShapeIds {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TimelineId {
            get;
            set;
        }
        
        /// <summary>
        /// The serializer fills this with members the contract does not define, so they survive a
        /// read and write cycle.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Per-fixture timing within a fade: fixture id, delay, fade and FixtureOverlapPosition. Unlike
    /// FadeInformation, the times are stored as floats.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class AcwFixtureFadeInformation : System.Runtime.Serialization.IExtensibleDataObject {
        
        /// <summary>
        /// Stores the floats unchanged. The TimeSpan overload stores seconds, so the two overloads
        /// agree only when these values are given in seconds.
        /// </summary>
        public AcwFixtureFadeInformation(int fixtureId, float delay, float fade, int fixtureOverlapPosition) {
            this.FixtureId = fixtureId;
            this.Delay = delay;
            this.Fade = fade;
            this.FixtureOverlapPosition = fixtureOverlapPosition;
        }
        
        /// <summary>
        /// Converts to seconds as a float, so 1500 ms becomes 1.5; any precision beyond what a
        /// float holds is lost.
        /// </summary>
        public AcwFixtureFadeInformation(int fixtureId, System.TimeSpan delay, System.TimeSpan fade, int fixtureOverlapPosition) {
            this.FixtureId = fixtureId;
            this.Delay = (float)delay.TotalSeconds;
            this.Fade = (float)fade.TotalSeconds;
            this.FixtureOverlapPosition = fixtureOverlapPosition;
        }
        
        /// <summary>
        /// Copies the four data members only. IsFixtureOnInCue and ExtensionData are not copied, so
        /// the copy's IsFixtureOnInCue is null.
        /// </summary>
        public AcwFixtureFadeInformation(AcwFixtureFadeInformation source) {
            this.FixtureId = source.FixtureId;
            this.Delay = source.Delay;
            this.Fade = source.Fade;
            this.FixtureOverlapPosition = source.FixtureOverlapPosition;
        }
        
        public AcwFixtureFadeInformation() {
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FixtureId {
            get;
            set;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public float Delay {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float Fade {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FixtureOverlapPosition {
            get;
            set;
        }
        
        /// <summary>
        /// This is not a data member and is null until set, so it exists only in the process that
        /// assigned it. Null, true and false are three distinct states.
        /// </summary>
        public bool? IsFixtureOnInCue {
            get;
            set;
        }
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Value-type key that identifies a cue on a playback for one output stream. Equality and
    /// hashing use all three fields, so it can key dictionaries and sets.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public struct AcwPlaybackCueKey : System.IEquatable<AcwPlaybackCueKey> {

        private int _playbackId;
        
        private int _cueId;
        
        private AcwOutputStream _stream;

        /// <summary>
        /// Takes the playback and cue ids from the pair; the pair itself is not kept.
        /// </summary>
        public AcwPlaybackCueKey(AcwPlaybackIdPair cue, AcwOutputStream stream) {
            this._playbackId = cue.PlaybackId;
            this._cueId = cue.CueId;
            this._stream = stream;
        }

        public AcwPlaybackCueKey(int playbackId, int cueId, AcwOutputStream stream) {
            this._playbackId = playbackId;
            this._cueId = cueId;
            this._stream = stream;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PlaybackId {
            get {
                return this._playbackId;
            }
            set {
                this._playbackId = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CueId {
            get {
                return this._cueId;
            }
            set {
                this._cueId = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwOutputStream Stream {
            get {
                return this._stream;
            }
            set {
                this._stream = value;
            }
        }
        
        /// <summary>
        /// Mixes the three fields by XOR at different shifts. For playback 3, cue 2 and stream
        /// value 1: 2 &lt;&lt; 14 is 32768, 1 &lt;&lt; 28 is 268435456, and 3 ^ 32768 ^ 268435456
        /// is 268468227. Larger ids overlap the shifted bits and collide more often, but Equals
        /// still tells them apart, and equal keys always hash equally.
        /// </summary>
        public override int GetHashCode() {
            return this.PlaybackId ^ (this.CueId << 14) ^ ((int)this.Stream << 28);
        }

        /// <summary>
        /// A boxed AcwPlaybackCueKey goes through the field comparison. Anything else, including
        /// null, falls through to ValueType.Equals, which returns false for a different type.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is AcwPlaybackCueKey) {
                AcwPlaybackCueKey other = (AcwPlaybackCueKey)obj;
                return this.Equals(other);
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// This typed IEquatable overload avoids boxing when collections compare keys; playback,
        /// cue and stream must all match.
        /// </summary>
        public bool Equals(AcwPlaybackCueKey key) {
            return (key.PlaybackId == this.PlaybackId) && (key.CueId == this.CueId) && (key.Stream == this.Stream);
        }
    }
    
    /// <summary>
    /// Value-type key made of a playback id and an output stream, without a cue. It does not
    /// implement IEquatable, so collections compare it through the object Equals override.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public struct AcwPlaybackKey {

        private int _playbackId;

        private AcwOutputStream _stream;

        public AcwPlaybackKey(int playbackId, AcwOutputStream stream) {
            this._playbackId = playbackId;
            this._stream = stream;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PlaybackId {
            get {
                return this._playbackId;
            }
            set {
                this._playbackId = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwOutputStream Stream {
            get {
                return this._stream;
            }
            set {
                this._stream = value;
            }
        }

        /// <summary>
        /// Same scheme as AcwPlaybackCueKey without the cue term; playback 3 with stream value 1
        /// gives 3 ^ 268435456 = 268435459.
        /// </summary>
        public override int GetHashCode() {
            return this.PlaybackId ^ ((int)this.Stream << 28);
        }

        public override bool Equals(object obj) {
            if (obj is AcwPlaybackCueKey) {
                return ((AcwPlaybackCueKey)obj).PlaybackId == this.PlaybackId;
            }

            return base.Equals(obj);
        }
    }
    
    /// <summary>
    /// Level and cue position of a playback fade, copied by value wherever it is passed. When the
    /// full FadeInformation constructor builds it, CuePosition holds milliseconds and
    /// CuePositionComplete is 0.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public struct AcwPlaybackFadeInformation : System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float PlaybackLevel {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float CuePosition {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float CuePositionComplete {
            get;
            set;
        }
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Pairs a playback cue key with its fade state. Both are structs, so the values are copied in
    /// and later changes to the caller's variables do not affect this object.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class SetPlaybackFadeInformation {
        
        public SetPlaybackFadeInformation(AcwPlaybackCueKey playbackCueKey, AcwPlaybackFadeInformation playbackCueInfo) {
            this.PlaybackCueKey = playbackCueKey;
            this.PlaybackCueInfo = playbackCueInfo;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwPlaybackCueKey PlaybackCueKey {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwPlaybackFadeInformation PlaybackCueInfo {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Palette data held as two raw byte buffers, shared and global, each with its own flag.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class SharedPaletteInformation : System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DummyFixtureId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CueId {
            get;
            set;
        }
        
        /// <summary>
        /// This flag is set independently of SharedCueData; nothing here keeps the flag and the
        /// buffer in step.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasSharedInfo {
            get;
            set;
        }
        
        /// <summary>
        /// The array is held by reference, so writes through the caller's array show up here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] SharedCueData {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasGlobalInfo {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] GlobalCueData {
            get;
            set;
        }
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get;
            set;
        }

        public SharedPaletteInformation() {
        }
    }
    
    /// <summary>
    /// Value of one control and function pair as an AcwRangeValue, with ExtensionData for members
    /// this contract does not define.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ControlValues : System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ControlId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FunctionId {
            get;
            set;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcwRangeValue RangeValue {
            get;
            set;
        }
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get;
            set;
        }

        public ControlValues() {
        }
    }
}
