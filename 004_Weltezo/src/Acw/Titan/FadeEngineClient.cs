/*
 * Forwards every IFadeEngine operation to a remote service over a duplex channel. Each public
 * method hands its arguments unchanged to the matching operation on base.Channel and returns that
 * operation's result, with no validation, caching, retrying or conversion in between. Calls that
 * the service makes back to the client are delivered to the talkback object given to the
 * constructor. The class declares no fields, so any required call order is kept by callers and by
 * the service: transaction tokens, timestamps, manual-timer stepping and prepare-then-remove
 * sequences. Exceptions from the channel reach the caller unchanged.
 */
namespace Weltezo.Acw.Titan
{
    using System.Collections.Generic;
    using Weltezo.Acw;
    using Weltezo.Acw.Ai;
    using Weltezo.Acw.Dfe.Database;
    using Weltezo.Acw.Titan.Timeline;
    using Weltezo.Acw.Titan.TrackingData;
    using Weltezo.Menus.Maths;
    using Weltezo.Titan.PixelMapper.Info.Shapes;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using System.Xml;

    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these one-line forwarders instead of
    /// stopping inside them when stepping into a call.
    /// </summary>
    [DebuggerStepThrough]
    public class FadeEngineClient : AcwDuplexClientBase<IFadeEngine>, IFadeEngine, IDfeUndo, IAcwServiceKeepAlive
    {
        
        /// <summary>
        /// The talkback object is wrapped in a fresh InstanceContext, which is what lets the
        /// service call back into it over the duplex channel. The configuration name and address go
        /// to the base unchanged and are not checked here. Because each construction makes a new
        /// InstanceContext, two clients built from the same talkback object get separate contexts.
        /// </summary>
        public FadeEngineClient(IFadeEngineTalkback engineUpdate, string endpointConfigurationName, string address) : 
                base(new InstanceContext(engineUpdate), endpointConfigurationName, address) {
        }
        
        /// <summary>
        /// Added and removed ids travel together in one call. Neither sequence is enumerated or
        /// checked here, so empty, overlapping or duplicate ids reach the service exactly as given.
        /// </summary>
        public Task SendFixtureControlSubscriptionChange(IEnumerable<int> addedFixtures, IEnumerable<int> removedFixtures) {
            return base.Channel.SendFixtureControlSubscriptionChange(addedFixtures, removedFixtures);
        }
        
        /// <summary>
        /// Subscribe to titan fixture control changes.
        /// </summary>
        public Task DistributeSubscribedFixtures(HashSet<int> allSubscribedFixtures) {
            // Sends the whole subscribed set rather than the add/remove delta that
            // SendFixtureControlSubscriptionChange sends. The set object is passed straight to the
            // channel.
            return base.Channel.DistributeSubscribedFixtures(allSubscribedFixtures);
        }
        
        /// <summary>
        /// This and the other existence checks below are synchronous. The calling thread waits
        /// until the channel call returns its bool.
        /// </summary>
        public bool DoesFixtureExist(int fixtureId) {
            return base.Channel.DoesFixtureExist(fixtureId);
        }
        
        /// <summary>
        /// The ids are forwarded in fixture-then-cue order. Both are plain ints, so swapped
        /// arguments still compile.
        /// </summary>
        public bool DoesFixtureCueExist(int fixtureId, int cueId) {
            return base.Channel.DoesFixtureCueExist(fixtureId, cueId);
        }
        
        /// <summary>
        /// Extends the fixture/cue key of DoesFixtureCueExist with a control id, forwarded in
        /// fixture, cue, control order.
        /// </summary>
        public bool DoesFixtureCueControlExist(int fixtureId, int cueId, int controlId) {
            return base.Channel.DoesFixtureCueControlExist(fixtureId, cueId, controlId);
        }
        
        /// <summary>
        /// Adds a playback id and an output stream to the key used by the other existence checks.
        /// All five values are forwarded unchanged.
        /// </summary>
        public bool DoesFadeExist(int fixtureId, int playbackId, int cueId, int controlId, AcwOutputStream stream) {
            return base.Channel.DoesFadeExist(fixtureId, playbackId, cueId, controlId, stream);
        }
        
        /// <summary>
        /// The method is not async and returns the channel's Task directly. An exception thrown
        /// while the channel starts the call therefore surfaces here, synchronously, rather than
        /// inside the returned Task. The same holds for every Task-returning forwarder in this
        /// class.
        /// </summary>
        public Task FireCueAsync(List<FadeInformation> fadeInfoList) {
            return base.Channel.FireCueAsync(fadeInfoList);
        }
        
        /// <summary>
        /// The Task's list is whatever the service sends back. This client does not compare it with
        /// the fixtures list that was passed in.
        /// </summary>
        public Task<List<int>> PreloadCue(FadeInformation fade, List<int> fixtures) {
            return base.Channel.PreloadCue(fade, fixtures);
        }
        
        /// <summary>
        /// Synchronous query. The caller blocks until the list of control fades for this fixture
        /// and control comes back.
        /// </summary>
        public List<ControlFadeInformation> GetControlFades(int fixtureId, int controlId) {
            return base.Channel.GetControlFades(fixtureId, controlId);
        }
        
        /// <summary>
        /// The position map is keyed by int with float values. No range or key check happens here
        /// before forwarding.
        /// </summary>
        public Task FirePaletteAsync(FadeInformation fadeInfo, Dictionary<int, float> fixturePositions) {
            return base.Channel.FirePaletteAsync(fadeInfo, fixturePositions);
        }
        
        /// <summary>
        /// Takes and returns the same TitanProperty&lt;FixtureProperties&gt; type. The returned
        /// value is the service's reply, not the item argument.
        /// </summary>
        public TitanProperty<FixtureProperties> GetFixtureProperty(int fixtureId, TitanProperty<FixtureProperties> item) {
            return base.Channel.GetFixtureProperty(fixtureId, item);
        }
        
        /// <summary>
        /// Synchronous, token-carrying write counterpart to GetFixtureProperty. It returns nothing,
        /// so the caller learns the outcome only through later reads or callbacks.
        /// </summary>
        public void SetFixtureProperty(AcwTransactionToken token, int fixtureId, TitanProperty<FixtureProperties> value) {
            base.Channel.SetFixtureProperty(token, fixtureId, value);
        }
        
        /// <summary>
        /// How the record mask narrows the returned control ids is decided by the service. The mask
        /// is not inspected here.
        /// </summary>
        public IEnumerable<int> GetFixtureControls(IEnumerable<int> fixtureIds, AcwRecordMask mask) {
            return base.Channel.GetFixtureControls(fixtureIds, mask);
        }
        
        /// <summary>
        /// This method is also used by IDFE.
        /// </summary>
        public bool GetFixtureControlFrozen(int fixtureId, int controlId) {
            // Synchronous single-pair read. SetFixtureControlFreeze and FreezeFixtures are the
            // asynchronous writes.
            return base.Channel.GetFixtureControlFrozen(fixtureId, controlId);
        }
        
        /// <summary>
        /// Freezes or unfreezes one control across a list of fixtures under the given token, and
        /// yields the service's transaction data.
        /// </summary>
        public Task<AcwTransactionData> SetFixtureControlFreeze(AcwTransactionToken token, List<int> fixtureIds, int controlId, bool frozen) {
            return base.Channel.SetFixtureControlFreeze(token, fixtureIds, controlId, frozen);
        }
        
        /// <summary>
        /// Freeze fixtures in one go. This is used when freezing all fixtures.
        /// </summary>
        public Task<AcwTransactionData> FreezeFixtures(IEnumerable<int> fixtureIds, bool frozen) {
            // Takes neither a token nor a control id, unlike SetFixtureControlFreeze. One flag is
            // applied to every listed fixture.
            return base.Channel.FreezeFixtures(fixtureIds, frozen);
        }
        
        /// <summary>
        /// Returns invert status for single control for single fixture.
        /// </summary>
        public bool GetFixtureControlInvert(int fixtureId, int controlId) {
            // Synchronous read that pairs with SetFixtureControlInvertAsync below.
            return base.Channel.GetFixtureControlInvert(fixtureId, controlId);
        }
        
        /// <summary>
        /// Set invert status for single control for multiple fixtures. Also works for dimmer control 
        /// and master fader, which aren't really "AcwFixtureControl"s.
        /// </summary>
        public Task<AcwTransactionData> SetFixtureControlInvertAsync(AcwTransactionToken token, IEnumerable<int> fixtureIds, int controlId, bool invert) {
            // The fixture sequence is not enumerated in this method. A lazily built sequence is
            // evaluated wherever the channel enumerates it, which applies to every IEnumerable
            // argument in this class.
            return base.Channel.SetFixtureControlInvertAsync(token, fixtureIds, controlId, invert);
        }
        
        /// <summary>
        /// Returns the programmer level for the specified control
        /// </summary>
        public ControlValue GetFixtureControlLevel(int fixtureId, int controlId, AcwOutputStream stream) {
            // The output stream is part of the query, so the same fixture and control can be asked
            // about per stream. The call is synchronous.
            return base.Channel.GetFixtureControlLevel(fixtureId, controlId, stream);
        }
        
        /// <summary>
        /// The filterByCondition flag is forwarded as given. Its effect on which functions come
        /// back is decided by the service.
        /// </summary>
        public List<FixtureControlFunctionInformation> GetFixtureControlFunctions(int fixtureId, int controlId, bool filterByCondition) {
            return base.Channel.GetFixtureControlFunctions(fixtureId, controlId, filterByCondition);
        }
        
        /// <summary>
        /// Single-function lookup keyed by fixture, control and function id, returned
        /// synchronously.
        /// </summary>
        public FixtureControlFunctionInformation GetFixtureControlFunction(int fixtureId, int controlId, int functionId) {
            return base.Channel.GetFixtureControlFunction(fixtureId, controlId, functionId);
        }
        
        /// <summary>
        /// Applies a batch of transforms in one call. GetFixtureControlTransforms reads them back
        /// per fixture, control and stream.
        /// </summary>
        public Task ApplyFixtureControlTransformsAsync(IEnumerable<AcwControlTransform> transforms) {
            return base.Channel.ApplyFixtureControlTransformsAsync(transforms);
        }
        
        /// <summary>
        /// Synchronous read of the transforms for one fixture control in one output stream.
        /// </summary>
        public List<AcwControlTransform> GetFixtureControlTransforms(int fixtureId, int controlId, AcwOutputStream stream) {
            return base.Channel.GetFixtureControlTransforms(fixtureId, controlId, stream);
        }
        
        /// <summary>
        /// Argument order starts with cueId, unlike GetFixtureControlLevel which starts with
        /// fixtureId. All three ids are ints, so a swapped order compiles and goes to the service
        /// unnoticed.
        /// </summary>
        public ControlValue GetFixtureControlCueLevel(int cueId, int fixtureId, int controlId, AcwOutputStream stream) {
            return base.Channel.GetFixtureControlCueLevel(cueId, fixtureId, controlId, stream);
        }
        
        /// <summary>
        /// Updates the cue info for the specified fixture
        /// </summary>
        public Task SetProgrammerCueControlLevelAsync(SetCueControlLevelInformation info) {
            // Takes no transaction token, unlike SetCueControlLevelAsync just below, which takes
            // the same info type together with a token.
            return base.Channel.SetProgrammerCueControlLevelAsync(info);
        }
        
        /// <summary>
        /// Token-carrying variant of SetProgrammerCueControlLevelAsync. It uses the same
        /// SetCueControlLevelInformation payload.
        /// </summary>
        public Task SetCueControlLevelAsync(AcwTransactionToken token, SetCueControlLevelInformation info) {
            return base.Channel.SetCueControlLevelAsync(token, info);
        }
        
        /// <summary>
        /// Set the programmer control level using limit and offset methods
        /// </summary>
        public Task SetProgrammerControlLevelAsync(SetProgrammerControlLevelInformation options) {
            // The options object is forwarded whole. No transaction token is involved in this
            // call.
            return base.Channel.SetProgrammerControlLevelAsync(options);
        }
        
        /// <summary>
        /// Sets all 'Cue Tracked' and/or 'Calculated Cue Tracked' control properties to 'Absolute Tracking' (all control values will appear in all cues, regardless of the cue followed).
        /// Only changes tracking from 'Absolute' to 'Cue Tracked' and/or 'Calculated Cue Tracked' not visa versus. Flags now stored within each playback.
        /// </summary>
        /// <param name="controls">a list of cue controls to update.</param>
        /// <returns>All fixture IDs affected.</returns>
        public Task<ICollection<int>> SetCueControlTrackingMode(AcwTransactionToken token, IEnumerable<CueControlLink> controls, AcwTrackingType trackingMode) {
            // The token is forwarded first. The Task's collection of fixture ids is the service's
            // result, returned unchanged.
            return base.Channel.SetCueControlTrackingMode(token, controls, trackingMode);
        }
        
        /// <summary>
        /// Ids are forwarded in fixture, cue, control order. Note that this differs from
        /// GetCueControlInformation, which takes the cue id first.
        /// </summary>
        public TitanProperty<AcwFixtureCueControlProperties> GetFixtureCueControlProperty(int fixtureId, int cueId, int controlId, TitanProperty<AcwFixtureCueControlProperties> item) {
            return base.Channel.GetFixtureCueControlProperty(fixtureId, cueId, controlId, item);
        }
        
        /// <summary>
        /// This returns all fixture control IDs in the cue for the specified fixtures.
        /// </summary>
        public Task<IEnumerable<int>> GetCueFixtureControls(IEnumerable<int> fixtureIds, int cueId) {
            // Control ids for several fixtures come back as one sequence. This client does not
            // group them by fixture.
            return base.Channel.GetCueFixtureControls(fixtureIds, cueId);
        }
        
        /// <summary>
        /// Returns the service's attribute-group mask for the cue. It is the same AcwRecordMask
        /// type that other calls here take as a filter.
        /// </summary>
        public Task<AcwRecordMask> GetCueAttributeGroups(int cueId) {
            return base.Channel.GetCueAttributeGroups(cueId);
        }
        
        /// <summary>
        /// Synchronous list of cell ids for one fixture.
        /// </summary>
        public List<int> GetFixtureCells(int fixtureId) {
            return base.Channel.GetFixtureCells(fixtureId);
        }
        
        /// <summary>
        /// Recording needs a token. The whole RecordInformation object and the RecordedCueResults
        /// reply pass through unchanged.
        /// </summary>
        public Task<RecordedCueResults> RecordCue(AcwTransactionToken token, RecordInformation recordInfo) {
            return base.Channel.RecordCue(token, recordInfo);
        }
        
        /// <summary>
        /// Shares its argument and result types with ClearFixtureCueMask. The two methods differ
        /// only in the service operation they call.
        /// </summary>
        public Task<ClearResultInformation> ClearFixtureCueControls(ClearInformation info) {
            return base.Channel.ClearFixtureCueControls(info);
        }
        
        /// <summary>
        /// Clear masked control data from the cue for the specified fixtures
        /// </summary>
        public Task<ClearResultInformation> ClearFixtureCueMask(ClearInformation info) {
            // Same ClearInformation in and ClearResultInformation out as ClearFixtureCueControls.
            return base.Channel.ClearFixtureCueMask(info);
        }
        
        /// <summary>
        /// Fires the macro for the specified fixtures
        /// </summary>
        public Task LocateFixturesAsync(LocateFixtureInformation options) {
            // The LocateFixtureInformation options are forwarded whole, and the returned Task
            // carries no result.
            return base.Channel.LocateFixturesAsync(options);
        }
        
        /// <summary>
        /// Per-fixture default values. GetGlobalFixtureControlDefaultValues is the counterpart
        /// keyed only by control id.
        /// </summary>
        public ControlDefaultValues GetFixtureControlDefaultValues(int fixtureId, int controlId) {
            return base.Channel.GetFixtureControlDefaultValues(fixtureId, controlId);
        }
        
        /// <summary>
        /// Global counterpart of GetFixtureControlDefaultValues. It needs no fixture id.
        /// </summary>
        public ControlDefaultValues GetGlobalFixtureControlDefaultValues(int controlId) {
            return base.Channel.GetGlobalFixtureControlDefaultValues(controlId);
        }
        
        /// <summary>
        /// The cue's own delay and fade times are supplied by the caller rather than looked up
        /// here. The service combines them with the fixtures and cue to produce the min/max result.
        /// </summary>
        public Task<CueMinMaxTimeInformation> GetMinMaxFadeTimesAsync(IEnumerable<int> fixtures, int cueId, TimeSpan cueDelayTime, TimeSpan cueFadeTime) {
            return base.Channel.GetMinMaxFadeTimesAsync(fixtures, cueId, cueDelayTime, cueFadeTime);
        }
        
        /// <summary>
        /// The KillPlaybackInformation payload carries everything the service needs. Nothing is
        /// added here.
        /// </summary>
        public Task KillPlaybackAllFixturesAsync(KillPlaybackInformation info) {
            return base.Channel.KillPlaybackAllFixturesAsync(info);
        }
        
        /// <summary>
        /// Prepares to remove all forward tracked controls for the collection of fixtures.
        /// </summary>
        public Task PrepareForwardTrackedControlsForDeletion(AcwTransactionToken token, IEnumerable<int> fixtureIds, int CueId) {
            // Nothing in this class ties this call to RemoveCue or makes one follow the other. Any
            // required prepare-then-remove order is kept by the caller.
            return base.Channel.PrepareForwardTrackedControlsForDeletion(token, fixtureIds, CueId);
        }
        
        /// <summary>
        /// Takes the same nested Dictionary&lt;int, Dictionary&lt;int, List&lt;int&gt;&gt;&gt;
        /// shape and onlyRedundant flag as RemoveCueControls. Both are forwarded unchanged.
        /// </summary>
        public Task PrepareForwardTrackedCueControlsForDeletion(AcwTransactionToken token, Dictionary<int, Dictionary<int, List<int>>> cueControlLookup, bool onlyRedundant) {
            return base.Channel.PrepareForwardTrackedCueControlsForDeletion(token, cueControlLookup, onlyRedundant);
        }
        
        /// <summary>
        /// Prepares to remove all forward tracked controls for all fixtures.
        /// </summary>
        public Task PrepareForwardTrackedControlsForDeletionAllFixtures(AcwTransactionToken token, int CueId) {
            // All-fixture variant of PrepareForwardTrackedControlsForDeletion. It drops the
            // fixture list and keeps the token and cue id.
            return base.Channel.PrepareForwardTrackedControlsForDeletionAllFixtures(token, CueId);
        }
        
        /// <summary>
        /// Carries both a token and a timestamp. deleteCue is forwarded as a separate flag from the
        /// fixture list and cue id.
        /// </summary>
        public Task RemoveCue(AcwTransactionToken token, TimeSpan timeStamp, IEnumerable<int> fixtureIds, int cueId, bool deleteCue) {
            return base.Channel.RemoveCue(token, timeStamp, fixtureIds, cueId, deleteCue);
        }
        
        /// <summary>
        /// The three-level map is sent as built by the caller. Empty inner lists or maps are not
        /// pruned here.
        /// </summary>
        public Task RemoveCueControls(AcwTransactionToken token, TimeSpan timeStamp, Dictionary<int, Dictionary<int, List<int>>> cueControlsToDelete, bool onlyRedundant) {
            return base.Channel.RemoveCueControls(token, timeStamp, cueControlsToDelete, onlyRedundant);
        }
        
        /// <summary>
        /// All-fixture variant of RemoveCue. It keeps the token, timestamp, cue id and deleteCue
        /// flag.
        /// </summary>
        public Task RemoveCueAllFixtures(AcwTransactionToken token, TimeSpan timeStamp, int cueId, bool deleteCue) {
            return base.Channel.RemoveCueAllFixtures(token, timeStamp, cueId, deleteCue);
        }
        
        /// <summary>
        /// Removes several cues in one call. The removingAllPlaybackCues flag is forwarded for the
        /// service to act on.
        /// </summary>
        public Task RemoveCuesAllFixtures(AcwTransactionToken token, TimeSpan timeStamp, IEnumerable<int> cueIds, bool removingAllPlaybackCues) {
            return base.Channel.RemoveCuesAllFixtures(token, timeStamp, cueIds, removingAllPlaybackCues);
        }
        
        /// <summary>
        /// The increment information is forwarded whole. There is no token or timestamp argument
        /// here.
        /// </summary>
        public Task IncrementFixtureControlValueAsync(IncrementFixtureControlValueInformation info) {
            return base.Channel.IncrementFixtureControlValueAsync(info);
        }
        
        /// <summary>
        /// Sets a single master level at the given timestamp. SetMasterLevels sends several levels
        /// sharing one timestamp.
        /// </summary>
        public Task SetMasterLevel(TimeSpan timeStamp, SetMasterLevelInformation level) {
            return base.Channel.SetMasterLevel(timeStamp, level);
        }
        
        /// <summary>
        /// The multiplier value and the multiplier mode are set through separate calls, so one can
        /// change without the other.
        /// </summary>
        public Task SetBpmMasterMultiplier(AcwMaster master, float multiplier) {
            return base.Channel.SetBpmMasterMultiplier(master, multiplier);
        }
        
        /// <summary>
        /// Companion to SetBpmMasterMultiplier. It switches the mode flag only and leaves the
        /// multiplier value to that method.
        /// </summary>
        public Task SetBpmMasterMultiplierMode(AcwMaster master, bool inMultiplierMode) {
            return base.Channel.SetBpmMasterMultiplierMode(master, inMultiplierMode);
        }
        
        /// <summary>
        /// Batch form of SetMasterLevel. Every level in the sequence goes out with the one
        /// timestamp given.
        /// </summary>
        public Task SetMasterLevels(TimeSpan timeStamp, IEnumerable<SetMasterLevelInformation> levels) {
            return base.Channel.SetMasterLevels(timeStamp, levels);
        }
        
        /// <summary>
        /// This multiplier is a double, while SetBpmMasterMultiplier takes a float.
        /// </summary>
        public Task UpdateCueEffectSpeedMultiplier(int cueId, double multiplier) {
            return base.Channel.UpdateCueEffectSpeedMultiplier(cueId, multiplier);
        }
        
        /// <summary>
        /// This takes an ObvolinTimeStamp, not a TimeSpan like most other timed calls here.
        /// </summary>
        public Task MoveFadeToTopOfStack(int playbackId, int cueId, ObvolinTimeStamp timeStamp) {
            // The playback and cue ids come before the timestamp in the argument list.
            return base.Channel.MoveFadeToTopOfStack(playbackId, cueId, timeStamp);
        }
        
        public Task UpdateCueSourceAllFixtures(int playbackId, int cueId, AcwControlSource source, bool remove, TimeSpan timeStamp, Nullable<int> newTimelineId) {
            // A null newTimelineId is forwarded as null. The remove flag and source are passed
            // along with it unchanged.
            return base.Channel.UpdateCueSourceAllFixtures(playbackId, cueId, source, remove, timeStamp, newTimelineId);
        }
        
        public Task UpdateTimelineTimerId(int timelineId, int timerId, Nullable<TimeSpan> updateTicksCurrentTimestamp) {
            // A null updateTicksCurrentTimestamp is forwarded as null. What the service does in
            // that case is decided remotely.
            return base.Channel.UpdateTimelineTimerId(timelineId, timerId, updateTicksCurrentTimestamp);
        }
        
        /// <summary>
        /// This and the following five calls (StartUpdateFade, SetManualTimer, AdvanceFade,
        /// AdvanceTime, ProcessNotifications) are synchronous and keep no state in this client. Any
        /// stepping sequence among them is the caller's to keep.
        /// </summary>
        public void StopUpdateFade() {
            base.Channel.StopUpdateFade();
        }
        
        /// <summary>
        /// Synchronous counterpart of StopUpdateFade, with no arguments.
        /// </summary>
        public void StartUpdateFade() {
            base.Channel.StartUpdateFade();
        }
        
        /// <summary>
        /// Passes the enable flag together with a server tick. Both values are forwarded even when
        /// enable is false.
        /// </summary>
        public void SetManualTimer(bool enable, TimeSpan serverTick) {
            base.Channel.SetManualTimer(enable, serverTick);
        }
        
        /// <summary>
        /// Takes no arguments, unlike AdvanceTime, which is given an explicit duration.
        /// </summary>
        public void AdvanceFade() {
            base.Channel.AdvanceFade();
        }
        
        /// <summary>
        /// The duration is forwarded unchanged, and a zero or negative TimeSpan is not rejected
        /// here.
        /// </summary>
        public void AdvanceTime(TimeSpan time) {
            base.Channel.AdvanceTime(time);
        }
        
        /// <summary>
        /// Synchronous and argument-free. The caller blocks until the channel call returns.
        /// </summary>
        public void ProcessNotifications() {
            base.Channel.ProcessNotifications();
        }
        
        /// <summary>
        /// Shares its PlaybackIdCueIdTimeInformation payload type with
        /// ContinueFadeAllFixturesAsync.
        /// </summary>
        public Task PauseFadeAllFixturesAsync(PlaybackIdCueIdTimeInformation info) {
            return base.Channel.PauseFadeAllFixturesAsync(info);
        }
        
        /// <summary>
        /// Counterpart of PauseFadeAllFixturesAsync, built from the same payload type.
        /// </summary>
        public Task ContinueFadeAllFixturesAsync(PlaybackIdCueIdTimeInformation info) {
            return base.Channel.ContinueFadeAllFixturesAsync(info);
        }
        
        /// <summary>
        /// This method is only used directly by test o tron.
        /// </summary>
        public AcwColour GetFixtureLiveColour(int programmerCueId, int fixtureId) {
            // The programmer cue id comes first and the fixture id second.
            return base.Channel.GetFixtureLiveColour(programmerCueId, fixtureId);
        }
        
        /// <summary>
        /// Remote method also used in AcwTitanEngineProxy 
        /// </summary>
        public AcwColour GetFixtureCueColour(int cueId, int fixtureId) {
            // Takes cueId then fixtureId, the reverse of GetFixtureCueColourCached further down.
            // Both are ints, so a swap compiles.
            return base.Channel.GetFixtureCueColour(cueId, fixtureId);
        }
        
        public Task SetPlaybackFadeInfoAsync(SetPlaybackFadeInformation info) {
            // The playback fade information is forwarded whole as an asynchronous call.
            return base.Channel.SetPlaybackFadeInfoAsync(info);
        }
        
        public Task SetPlaybackFlashLevelCache(int playbackId, float flashLevel, AcwOutputStream stream) {
            // The flash level is a float tied to one playback and output stream. No range check is
            // made here.
            return base.Channel.SetPlaybackFlashLevelCache(playbackId, flashLevel, stream);
        }
        
        public Task SetCueFixtureOrder(int cueId, IEnumerable<FixtureLocationLite> fixtureOrder) {
            // Sets the fixture order for a single cue. SetCueFixtureOrders sends many cues at
            // once.
            return base.Channel.SetCueFixtureOrder(cueId, fixtureOrder);
        }
        
        public Task SetCueFixtureOrders(IEnumerable<Tuple<int, IEnumerable<FixtureLocationLite>>> cueFixtureOrderMap) {
            // Each tuple pairs an int with a fixture order, the same two values SetCueFixtureOrder
            // takes as separate parameters.
            return base.Channel.SetCueFixtureOrders(cueFixtureOrderMap);
        }
        
        public Task LoadGlobalSharedFile(int showFileVersion) {
            // Only the show file version is sent. No file name is passed, unlike LoadFixtureFile.
            return base.Channel.LoadGlobalSharedFile(showFileVersion);
        }
        
        public Task<AcwTransactionData> LoadFixtureFile(string fileName, int showFileVersion) {
            // Forwards the file name and show file version, and yields the service's transaction
            // data.
            return base.Channel.LoadFixtureFile(fileName, showFileVersion);
        }
        
        public Task<AcwTransactionData> LoadOldFixtureCueData(int showFileVersion) {
            // Takes only the show file version and yields transaction data like LoadFixtureFile.
            return base.Channel.LoadOldFixtureCueData(showFileVersion);
        }
        
        public Task<Dictionary<int, List<int>>> ImportGlobalSharedFile(ImportCuesInformation importInfo) {
            // This and the other cue imports return a Dictionary<int, List<int>> built by the
            // service.
            return base.Channel.ImportGlobalSharedFile(importInfo);
        }
        
        public Task<Dictionary<int, List<int>>> ImportFixtureFile(string fileName, ImportCuesInformation importInfo) {
            // Same result type as ImportGlobalSharedFile, plus a file name argument.
            return base.Channel.ImportFixtureFile(fileName, importInfo);
        }
        
        public Task<AcwTransactionData> ImportFixtureControlBehaviour(string fileName, int showFileVersion, Dictionary<int, int> fixtureMappings) {
            // The fixture mapping dictionary is forwarded unchanged. This client does not check
            // its keys against existing fixtures.
            return base.Channel.ImportFixtureControlBehaviour(fileName, showFileVersion, fixtureMappings);
        }
        
        public Task<Dictionary<int, List<int>>> ImportOldFixtureCueData(ImportCuesInformation importInfo) {
            // Same import result shape as the other cue imports, driven only by the
            // ImportCuesInformation payload.
            return base.Channel.ImportOldFixtureCueData(importInfo);
        }
        
        public Task<AddPaletteToCueReturnInformation> AddPaletteToCueAsync(AcwTransactionToken token, AddPaletteToCueInformation info) {
            // Requires a token. Both the request and the AddPaletteToCueReturnInformation reply
            // pass through unchanged.
            return base.Channel.AddPaletteToCueAsync(token, info);
        }
        
        public Task<Dictionary<int, AcwRecordMask>> GetFixturesCueTimeGroupsAsync(List<int> fixtureIds, int cueId) {
            // The result maps ints to record masks for the requested fixtures and cue, exactly as
            // returned.
            return base.Channel.GetFixturesCueTimeGroupsAsync(fixtureIds, cueId);
        }
        
        public Task UpdateActiveCueSpeedAllFixturesAsync(UpdateActiveCueSpeedInformation info) {
            // The speed update information is forwarded whole. The call has no result.
            return base.Channel.UpdateActiveCueSpeedAllFixturesAsync(info);
        }
        
        public Task HighlightFixturesAsync(HighlightFixtureInformation info) {
            // The highlight payload is forwarded as is, with no token or timestamp.
            return base.Channel.HighlightFixturesAsync(info);
        }
        
        public Task AddHighlightOrientationCellControlsAsync(AcwTransactionToken token, AcwPaletteIdPair paletteIds) {
            // Forwards the token and palette id pair. Nothing else is added.
            return base.Channel.AddHighlightOrientationCellControlsAsync(token, paletteIds);
        }
        
        /// <summary>
        /// Forward track cues. Should be called after performing cue edits that require tracks values to be re-calculated or updated. Will typically include 
        /// a new cue and/or removed/updated tacking tags.
        /// </summary>
        /// <returns>returns number of processed steps (fixture/cue combinations from start cue).</returns>
        public Task<ForwardTrackingResults> ForwardTrackCues(ForwardTrackingInformation trackingInfo) {
            // The ForwardTrackingInformation object is forwarded whole, and the result object is
            // returned unchanged.
            return base.Channel.ForwardTrackCues(trackingInfo);
        }
        
        /// <summary>
        /// Re-calculate cue tracking flags for subsequent cues (manually stored updates are not effected).
        /// </summary>
        public Task UpdateCueCalculatedTrackingFlags(ForwardTrackingInformation trackingInfo) {
            // Uses the same ForwardTrackingInformation type as ForwardTrackCues, so one payload
            // can drive both calls.
            return base.Channel.UpdateCueCalculatedTrackingFlags(trackingInfo);
        }
        
        public Task SwopPlayback(AcwTransactionToken token, SwopPlaybackInformation info) {
            // Token-carrying swop that takes a single info object, unlike SwopPlaybacksOut's
            // explicit argument list.
            return base.Channel.SwopPlayback(token, info);
        }
        
        /// <summary>
        /// This method is also called by Test O' Tron. 
        /// </summary>
        public Task<List<int>> SwopPlaybacksOut(TimeSpan timeStamp, List<int> fixtures, int PlaybackId, int CueId, AcwOutputStream stream) {
            // Parameter names PlaybackId and CueId are capitalised. Their order after the fixtures
            // list matches the service call.
            return base.Channel.SwopPlaybacksOut(timeStamp, fixtures, PlaybackId, CueId, stream);
        }
        
        public Task UpdateFadeProperties(int playbackId, int cueId, IEnumerable<TitanProperty<PlaybackCueProperties>> properties, int timelineId) {
            // Sends a sequence of playback cue properties for one playback, cue and timeline.
            return base.Channel.UpdateFadeProperties(playbackId, cueId, properties, timelineId);
        }
        
        public FixtureRoleInformation GetFixtureRoles(List<int> fixtureIds) {
            // Synchronous. The caller waits for the role information of all listed fixtures at
            // once.
            return base.Channel.GetFixtureRoles(fixtureIds);
        }
        
        public List<int> GetFixtureControlsRelated(int fixtureId, int controlId) {
            // Synchronous list of related control ids for one fixture control.
            return base.Channel.GetFixtureControlsRelated(fixtureId, controlId);
        }
        
        public List<int> GetAllFixtures() {
            // Synchronous and argument-free. It returns the service's full fixture id list.
            return base.Channel.GetAllFixtures();
        }
        
        public Task<List<int>> CopyCueAsync(AcwTransactionToken token, CopyCueInformation info) {
            // Token-carrying copy of one cue. The Task's list of ints is the service's reply.
            return base.Channel.CopyCueAsync(token, info);
        }
        
        public Task CopyCuesAsync(AcwTransactionToken token, IEnumerable<KeyValuePair<int, int>> sourceTodestinationCueIds, AcwOverwriteMode overwriteMode, bool copyTrackedValues, IEnumerable<int> previousCueIds, AcwPlaybackType destPlaybackType) {
            // Each pair maps a source cue id to a destination cue id. The previousCueIds sequence
            // and the flags go along unchanged.
            return base.Channel.CopyCuesAsync(token, sourceTodestinationCueIds, overwriteMode, copyTrackedValues, previousCueIds, destPlaybackType);
        }
        
        public Task CopyPlaybackCuesFixtureDataAsync(AcwTransactionToken token, CopyPlaybackCuesInformation info) {
            // Copy of playback cue fixture data under a token, with no result value.
            return base.Channel.CopyPlaybackCuesFixtureDataAsync(token, info);
        }
        
        public void CopyCueAllFixtures(AcwTransactionToken token, int SourceCueId, int DestCueId, AcwOverwriteMode Mode, AcwPlaybackType DestPlaybackType) {
            // Synchronous and void, unlike the asynchronous copy calls above. The source and
            // destination cue ids are ints in that order.
            base.Channel.CopyCueAllFixtures(token, SourceCueId, DestCueId, Mode, DestPlaybackType);
        }
        
        public Task<AcwPaletteMode> GuessRecordPaletteMode(IEnumerable<int> fixtureIds, AcwProgrammerIdPair programmerIds, AcwRecordMask mask, AcwRecordMask forceGroups, AcwRecordMask aliasControlsGroups) {
            // Takes three separate AcwRecordMask arguments in a row (mask, forceGroups,
            // aliasControlsGroups). A swap among them compiles.
            return base.Channel.GuessRecordPaletteMode(fixtureIds, programmerIds, mask, forceGroups, aliasControlsGroups);
        }
        
        /// <summary>
        /// Adds the control to the cues.
        /// </summary>
        /// <param name="fixtureId">The fixture identifier.</param>
        /// <param name="CueId">The cue identifier.</param>
        /// <param name="ControlId">The control identifier.</param>
        /// <param name="FunctionId">The function identifier.</param>
        /// <param name="fRange">The f range.</param>
        /// <param name="paletteIds">The palette identifiers.</param>
        /// <param name="Source">The source.</param>
        /// <param name="playbackType">Type of the playback.</param>
        public void AddFixtureControlToCue(AcwTransactionToken token, int fixtureId, int CueId, int ControlId, int FunctionId, float fRange, AcwPaletteIdPair paletteIds, AcwControlSource Source, AcwPlaybackType playbackType) {
            // Synchronous and void. All nine arguments are forwarded in the declared order.
            base.Channel.AddFixtureControlToCue(token, fixtureId, CueId, ControlId, FunctionId, fRange, paletteIds, Source, playbackType);
        }
        
        public Task<List<int>> IsPaletteUsedOnFixturesAsync(IEnumerable<int> fixtureId, int nPaletteId, int nProgrammerCueId, bool bCheckPlaybacks) {
            // The first parameter is named fixtureId but is a sequence of ids. The Task's list is
            // the service's answer.
            return base.Channel.IsPaletteUsedOnFixturesAsync(fixtureId, nPaletteId, nProgrammerCueId, bCheckPlaybacks);
        }
        
        public Task<bool> IsPaletteUsedInCueAsync(IsPaletteUsedInCueInformation info) {
            // The info object is forwarded whole and a Task<bool> is returned.
            return base.Channel.IsPaletteUsedInCueAsync(info);
        }
        
        public bool FireMacro(List<int> fixtureIds, string strMacroName, TimeSpan timeStamp) {
            // Synchronous. The macro name string is forwarded as is, and the service's bool is
            // returned unchanged.
            return base.Channel.FireMacro(fixtureIds, strMacroName, timeStamp);
        }
        
        public Task<Dictionary<int, string>> GetAllFixtureControlsInProgrammerAsync(AcwProgrammerIdPair programmerIds, IEnumerable<int> fixtureIds, AcwRecordMask mask) {
            // The result maps ints to strings for the given programmer, fixtures and mask.
            return base.Channel.GetAllFixtureControlsInProgrammerAsync(programmerIds, fixtureIds, mask);
        }
        
        public bool IsFixtureUsed(int fixtureId, int cueId) {
            // Synchronous check for one fixture in one cue.
            return base.Channel.IsFixtureUsed(fixtureId, cueId);
        }
        
        public Task SetFixtureControlCurrentFunctionValueAsync(AcwTransactionToken token, SetFixtureControlCurrentFunctionValueInformation info) {
            // Token-carrying write with the information object forwarded whole.
            return base.Channel.SetFixtureControlCurrentFunctionValueAsync(token, info);
        }
        
        /// <summary>
        /// Set the level using the specified parameters
        /// </summary>
        public SetFixtureLevelIfMatchedReturnInformation IsFixtureLevelMatched(bool zeroedSinceClear, int fixtureId, LevelAdjust level, bool presetOnly, int programmerCueId, int presetCueId, int sceneId, AcwOutputStream stream) {
            // zeroedSinceClear comes first, ahead of fixtureId. All eight arguments are forwarded
            // in order and the call is synchronous.
            return base.Channel.IsFixtureLevelMatched(zeroedSinceClear, fixtureId, level, presetOnly, programmerCueId, presetCueId, sceneId, stream);
        }
        
        public Task AssignGroupMasterToFixtures(IEnumerable<int> fixtureIds, GroupMasterInfo info) {
            // Takes an IEnumerable of fixtures, while SetGroupMasterType, SetGroupMasterScale and
            // RemoveGroupMasterFromFixtures take a List.
            return base.Channel.AssignGroupMasterToFixtures(fixtureIds, info);
        }
        
        public Task ClearGroupMasterTakeOver(IEnumerable<int> fixtureIds, AcwOutputStream stream) {
            // Scoped by output stream. No group id is passed, unlike the other group master calls.
            return base.Channel.ClearGroupMasterTakeOver(fixtureIds, stream);
        }
        
        public Task SetGroupMasterType(List<int> fixtureIds, int groupId, AcwGroupMasterType masterType) {
            // The master type is applied for the given group id across the listed fixtures.
            return base.Channel.SetGroupMasterType(fixtureIds, groupId, masterType);
        }
        
        public Task SetGroupMasterScale(List<int> fixtureIds, int groupId, float scale) {
            // The scale is a float. No range check is made here.
            return base.Channel.SetGroupMasterScale(fixtureIds, groupId, scale);
        }
        
        public Task RemoveGroupMasterFromFixtures(List<int> fixtureIds, int groupId) {
            // Removes one group id from the listed fixtures.
            return base.Channel.RemoveGroupMasterFromFixtures(fixtureIds, groupId);
        }
        
        public void SetFadeTimeOfControl(AcwTransactionToken token, int fixtureId, int playbackId, int cueId, int controlId, AcwTimeSpan fadeTime, AcwOutputStream stream, AcwControlSource Source) {
            // Synchronous. Its parameter list matches SetDelayTimeOfControl except for the time
            // value passed.
            base.Channel.SetFadeTimeOfControl(token, fixtureId, playbackId, cueId, controlId, fadeTime, stream, Source);
        }
        
        public void SetDelayTimeOfControl(AcwTransactionToken token, int fixtureId, int playbackId, int cueId, int controlId, AcwTimeSpan delayTime, AcwOutputStream stream, AcwControlSource Source) {
            // Same shape as SetFadeTimeOfControl, with the delay time in place of the fade time.
            base.Channel.SetDelayTimeOfControl(token, fixtureId, playbackId, cueId, controlId, delayTime, stream, Source);
        }
        
        public Task<IEnumerable<int>> GetFixturesByLevel(float level, AcwComparison comparison, bool allMustPass, AcwOutputStream stream, IEnumerable<int> fixtureIds, IEnumerable<int> cueIds) {
            // The comparison, threshold level and allMustPass flag are forwarded together. How
            // they combine is decided by the service.
            return base.Channel.GetFixturesByLevel(level, comparison, allMustPass, stream, fixtureIds, cueIds);
        }
        
        /// <summary>
        /// This method is also called by Test O' Tron. 
        /// </summary>
        public List<int> GetFixtureDmxChans(int fixtureId, int controlId, bool includeOffsets) {
            // includeOffsets is forwarded as given. The list of DMX channels is returned
            // synchronously.
            return base.Channel.GetFixtureDmxChans(fixtureId, controlId, includeOffsets);
        }
        
        public AttributeTimes GetFixtureControlGroupAttributeTime(int cueId, int fixtureId, AcwRecordMask group) {
            // Takes the cue first, then the fixture and a record mask naming the group.
            return base.Channel.GetFixtureControlGroupAttributeTime(cueId, fixtureId, group);
        }
        
        public bool IsParentFixture(int fixtureId) {
            // Synchronous single-fixture query.
            return base.Channel.IsParentFixture(fixtureId);
        }
        
        /// <summary>
        /// Flip the value of the pan and tilt controls.
        /// </summary>
        public void FlipFixturePanTilt(AcwTransactionToken token, TimeSpan timeStamp, IEnumerable<int> fixtureIds, AcwProgrammerIdPair programmerIds, AcwOutputStream outputStream, int sceneId) {
            // Synchronous and void, carrying a token, a timestamp, the programmer ids, an output
            // stream and a scene id.
            base.Channel.FlipFixturePanTilt(token, timeStamp, fixtureIds, programmerIds, outputStream, sceneId);
        }
        
        public void RemoveDmxFromFixtureControl(AcwTransactionToken token, int fixtureId, int controlId, int dmxAddr) {
            // Removes one DMX address from a fixture control under a token.
            base.Channel.RemoveDmxFromFixtureControl(token, fixtureId, controlId, dmxAddr);
        }
        
        public Task<HashSet<int>> RemovePaletteFromFixtureCues(AcwTransactionToken token, int paletteCueId) {
            // Returns the set of ints the service reports for the removed palette cue.
            return base.Channel.RemovePaletteFromFixtureCues(token, paletteCueId);
        }
        
        public Task RemoveUnusedPalettesFromFixtureCues(HashSet<int> allPaletteCueIds) {
            // The full set of palette cue ids is forwarded. The service decides which palettes
            // count as unused.
            return base.Channel.RemoveUnusedPalettesFromFixtureCues(allPaletteCueIds);
        }
        
        public List<int> GetFixtureCues(int fixtureId) {
            // Synchronous list of cue ids for one fixture.
            return base.Channel.GetFixtureCues(fixtureId);
        }
        
        public Task<List<int>> GetFixturesInCue(int cueId, AcwRecordMask mask) {
            // Asynchronous. It returns the service's fixture list filtered by the mask.
            return base.Channel.GetFixturesInCue(cueId, mask);
        }
        
        public Task<List<int>> GetFixturesInCueAboveLevel(int cueId, AcwRecordMask mask, float level) {
            // Adds a float level threshold to GetFixturesInCue's cue and mask.
            return base.Channel.GetFixturesInCueAboveLevel(cueId, mask, level);
        }
        
        public Task<FixturesInCuesAboveLevelReturnInformation> GetFixturesInCuesAboveLevel(IEnumerable<int> cueIds, AcwRecordMask mask, float level, bool forMoveInDark) {
            // Multi-cue form of GetFixturesInCueAboveLevel, with an extra forMoveInDark flag
            // forwarded as given.
            return base.Channel.GetFixturesInCuesAboveLevel(cueIds, mask, level, forMoveInDark);
        }
        
        public Task<CleanShowFromOldVersionResult> CleanShowFromOldVersion(CleanShowFromOldVersionInformation info) {
            // The info object is forwarded whole. The CleanShowFromOldVersionResult is returned
            // unchanged.
            return base.Channel.CleanShowFromOldVersion(info);
        }
        
        public Task RemoveUnknownGraphicReferences(IEnumerable<int> validgraphicIds, IEnumerable<int> fixturesToCheck, IEnumerable<int> fixtureTypesToCheck, int showFileVersion) {
            // Sends four arguments: valid graphic ids, fixtures to check, fixture types to check
            // and the show file version.
            return base.Channel.RemoveUnknownGraphicReferences(validgraphicIds, fixturesToCheck, fixtureTypesToCheck, showFileVersion);
        }
        
        public Task<IEnumerable<int>> IncludeFixtures(RecordInformation recordInfo) {
            // Takes the same RecordInformation type as RecordCue, but needs no token.
            return base.Channel.IncludeFixtures(recordInfo);
        }
        
        /// <summary>
        /// This method is also called by Test O' Tron. 
        /// </summary>
        public Task<IEnumerable<KeyValuePair<int, AcwPlaybackType>>> SwitchOffCueFixturesMask(AcwTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, AcwRecordMask Mask, AcwPlaybackType playbackType, int sceneId, AcwOutputStream stream) {
            // Switch-off by record mask. SwitchOffCueFixturesControlProperty is the per-control
            // counterpart.
            return base.Channel.SwitchOffCueFixturesMask(token, timeStamp, playbackId, cueId, fixtures, Mask, playbackType, sceneId, stream);
        }
        
        public Task<IEnumerable<KeyValuePair<int, AcwPlaybackType>>> SwitchOffCueFixturesControlProperty(AcwTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, int controlId, CueControlLink.AcwCueControlProperty cueControlPropertyToOff, AcwPlaybackType playbackType, int sceneId, bool setOff, AcwOutputStream stream) {
            // Per-control switch-off. The setOff flag is forwarded alongside the property to
            // change.
            return base.Channel.SwitchOffCueFixturesControlProperty(token, timeStamp, playbackId, cueId, fixtures, controlId, cueControlPropertyToOff, playbackType, sceneId, setOff, stream);
        }
        
        public Task<IEnumerable<KeyValuePair<int, AcwPlaybackType>>> SwitchOnCueFixturesMask(AcwTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, AcwRecordMask onMask, AcwPlaybackType playbackType, int sceneId, AcwOutputStream stream) {
            // Mirrors SwitchOffCueFixturesMask, with onMask in place of the off mask.
            return base.Channel.SwitchOnCueFixturesMask(token, timeStamp, playbackId, cueId, fixtures, onMask, playbackType, sceneId, stream);
        }
        
        public Task<IEnumerable<KeyValuePair<int, AcwPlaybackType>>> SwitchOnCueFixturesControlProperty(AcwTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, int controlId, CueControlLink.AcwCueControlProperty cueControlPropertyToOn, AcwPlaybackType playbackType, int sceneId, bool setOn, AcwOutputStream stream) {
            // Mirrors SwitchOffCueFixturesControlProperty, with setOn and the property to switch
            // on.
            return base.Channel.SwitchOnCueFixturesControlProperty(token, timeStamp, playbackId, cueId, fixtures, controlId, cueControlPropertyToOn, playbackType, sceneId, setOn, stream);
        }
        
        public IEnumerable<KeyValuePair<int, AcwPlaybackType>> SetFixtureControlInformation(AcwTransactionToken token, TimeSpan timeStamp, IEnumerable<SetCueControlInformation> controlUpdates, AcwOutputStream currentOutputStream) {
            // Returns the same pair type as the Switch calls above, but synchronously instead of
            // through a Task.
            return base.Channel.SetFixtureControlInformation(token, timeStamp, controlUpdates, currentOutputStream);
        }
        
        /// <summary>
        /// This method is only called by the HardSet Subscription Service. 
        /// </summary>
        public Task<bool> SetCueControlHardValue(AcwTransactionToken token, int cueId, IEnumerable<int> fixtureIds, int controlId, bool addPowerOnValues, AcwPlaybackType playbackType) {
            // Passes the addPowerOnValues flag and the playback type with the cue, fixtures and
            // control. The service's bool is returned unchanged.
            return base.Channel.SetCueControlHardValue(token, cueId, fixtureIds, controlId, addPowerOnValues, playbackType);
        }
        
        /// <summary>
        /// Returns all the fixture control cue infos that are available for update
        /// from the programmer cue
        /// </summary>
        public Task<List<FixtureControlPlaybackCueInformation>> GetAvailableUpdates(IEnumerable<int> fixtures, AcwRecordMask mask) {
            // Its result list has the same element type that PerformCueUpdate takes. The list can
            // be filtered by the caller and then passed back.
            return base.Channel.GetAvailableUpdates(fixtures, mask);
        }
        
        /// <summary>
        /// Performs an update on the cues using the specified control values
        /// </summary>
        public void PerformCueUpdate(AcwTransactionToken token, int ProgrammerCueId, List<FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask) {
            // Synchronous and void. The programmer cue id comes right after the token.
            base.Channel.PerformCueUpdate(token, ProgrammerCueId, fixtureControlCues, mask);
        }
        
        /// <summary>
        /// Set attribute group fade and delay times for a control in a cue.
        /// </summary>
        public void SetFixtureControlTimes(AcwTransactionToken token, IEnumerable<AttributeTimes> times, AcwOutputStream stream, AcwControlSource Source) {
            // Sends a batch of AttributeTimes together with a stream and a source, under one
            // token.
            base.Channel.SetFixtureControlTimes(token, times, stream, Source);
        }
        
        public SharedPaletteInformation CreateSharedPalette(AcwTransactionToken token, TimeSpan timeStamp, AcwProgrammerIdPair programmerIds, int nMasterFixId, AcwPlaybackIdPair paletteIds, AcwRecordMask ControlGroup, AcwRecordMask ControlGroupMask, AcwRecordMask aliasControlsGroups, bool bAutoUpdatePlaybackPalettes, bool recordPlaybackCueReferences, AcwOverwriteMode overwriteMode, bool recordPaletteReference, int sceneId, bool overwriteGlobal, List<CopyPaletteShapeFixtureInformation> shapeList) {
            // Fifteen arguments are forwarded in order. Three adjacent AcwRecordMask values and
            // four bools spread through the list mean a swapped argument still compiles.
            return base.Channel.CreateSharedPalette(token, timeStamp, programmerIds, nMasterFixId, paletteIds, ControlGroup, ControlGroupMask, aliasControlsGroups, bAutoUpdatePlaybackPalettes, recordPlaybackCueReferences, overwriteMode, recordPaletteReference, sceneId, overwriteGlobal, shapeList);
        }
        
        public Task MergePaletteShapes(AcwTransactionToken token, List<CopyPaletteShapeFixtureInformation> shapeInfo) {
            // Token-carrying merge of a list of palette shape fixture entries.
            return base.Channel.MergePaletteShapes(token, shapeInfo);
        }
        
        /// <summary>
        /// Returns all 'Dummy' fixtures. (Used for Global Palettes (and potentially shared global palettes) files).
        /// </summary>
        public List<int> GetDummyFixtures() {
            // Synchronous and argument-free. It returns the service's list.
            return base.Channel.GetDummyFixtures();
        }
        
        public Task UpdateSharedAndGlobalPalettes(AcwTransactionToken token, TimeSpan timeStamp, IEnumerable<SharedPaletteInformation> shared) {
            // Takes SharedPaletteInformation items, the same type CreateSharedPalette returns,
            // along with a token and timestamp.
            return base.Channel.UpdateSharedAndGlobalPalettes(token, timeStamp, shared);
        }
        
        public List<ControlValues> GetCurrentControlValues(int fixtureId, AcwRecordMask Mask, int programmerCueId) {
            // Synchronous read of current values for one fixture, record mask and programmer cue.
            return base.Channel.GetCurrentControlValues(fixtureId, Mask, programmerCueId);
        }
        
        public void PerformPaletteUpdate(AcwTransactionToken token, List<FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask, int TempCueId, int nProgramCueId) {
            // Synchronous and void. TempCueId and nProgramCueId are both ints, so their order
            // matters.
            base.Channel.PerformPaletteUpdate(token, fixtureControlCues, mask, TempCueId, nProgramCueId);
        }
        
        /// <summary>
        /// Deletes the specified fixtures and all their subfixtures if specified.
        /// </summary>
        public void DeleteFixtures(AcwTransactionToken token, List<int> fixtureIds, bool deleteSubFixtures, bool checkForTypesOnAllNodes, bool retainType) {
            // Synchronous and void. Its three bool flags are adjacent and forwarded in order.
            base.Channel.DeleteFixtures(token, fixtureIds, deleteSubFixtures, checkForTypesOnAllNodes, retainType);
        }
        
        public void RemoveSharedCue(AcwTransactionToken token, TimeSpan timeStamp, int cueId) {
            // Synchronous and void, keyed by a single cue id under a token and timestamp.
            base.Channel.RemoveSharedCue(token, timeStamp, cueId);
        }
        
        /// <summary>
        /// This method is only used by trackerData diag box.
        /// </summary>
        public FixtureInformation GetGlobalFixtureInformation() {
            // Synchronous and argument-free.
            return base.Channel.GetGlobalFixtureInformation();
        }
        
        public Task CopyPresetLevels(AcwTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, int presetCueId, IEnumerable<int> fixtures) {
            // Copies from presetCueId into the given playback and cue for the listed fixtures.
            return base.Channel.CopyPresetLevels(token, timeStamp, playbackId, cueId, presetCueId, fixtures);
        }
        
        public Task LocateFixtureControl(int programmerCueId, AcwPaletteIdPair locatePaletteIds, List<int> fixtures, List<int> controls, int sceneId, AcwOutputStream stream) {
            // Sends a programmer cue, locate palette ids, fixture and control lists, a scene id
            // and a stream.
            return base.Channel.LocateFixtureControl(programmerCueId, locatePaletteIds, fixtures, controls, sceneId, stream);
        }
        
        public List<int> GetSharedPaletteFixtures(AcwPaletteIdPair paletteIds) {
            // Synchronous list of fixtures for a palette id pair.
            return base.Channel.GetSharedPaletteFixtures(paletteIds);
        }
        
        /// <summary>
        /// This method returns whether or not the specified palette has n global components
        /// </summary>
        public bool DoesPaletteHaveGlobalInformation(AcwPaletteIdPair paletteIds) {
            // Synchronous bool answer for the palette id pair.
            return base.Channel.DoesPaletteHaveGlobalInformation(paletteIds);
        }
        
        public List<int> GetNormalPaletteFixtures(AcwPaletteIdPair paletteIds) {
            // Synchronous counterpart of GetSharedPaletteFixtures for normal palettes.
            return base.Channel.GetNormalPaletteFixtures(paletteIds);
        }
        
        public Task<PaletteCueInformation> GetPaletteCueInformationAsync(GetPaletteCueInformation info, bool isLocalNode) {
            // The isLocalNode flag is forwarded next to the info object and is not derived here.
            return base.Channel.GetPaletteCueInformationAsync(info, isLocalNode);
        }
        
        /// <summary>
        /// Returns the fixture controls based on the specified control mask.
        /// </summary>
        public List<FixtureControlInformation> GetFixtureControlsInformation(int fixtureId, AcwRecordMask group) {
            // Synchronous. The group mask is forwarded as given.
            return base.Channel.GetFixtureControlsInformation(fixtureId, group);
        }
        
        /// <summary>
        /// Returns the global fixture controls based on the specified control mask.
        /// </summary>
        public List<FixtureControlInformation> GetGlobalFixtureControlsInformation(AcwRecordMask group) {
            // Global counterpart of GetFixtureControlsInformation. No fixture id is passed.
            return base.Channel.GetGlobalFixtureControlsInformation(group);
        }
        
        /// <summary>
        /// Returns the specific control for a fixture.
        /// </summary>
        public FixtureControlInformation GetFixtureControlInformation(int fixtureId, int controlId) {
            // Synchronous single-control lookup.
            return base.Channel.GetFixtureControlInformation(fixtureId, controlId);
        }
        
        /// <summary>
        /// Returns the specified global control information.
        /// </summary>
        public FixtureControlInformation GetGlobalFixtureControlInformation(int controlId) {
            // Global counterpart of GetFixtureControlInformation.
            return base.Channel.GetGlobalFixtureControlInformation(controlId);
        }
        
        public List<SharedPaletteInformation> ExchangeDummyFixtures(IEnumerable<int> sourceDummyIds, int targetDummyId, Dictionary<AcwExchangeNameInformation, string> mappingFiles) {
            // Synchronous. It returns a list of SharedPaletteInformation built by the service.
            return base.Channel.ExchangeDummyFixtures(sourceDummyIds, targetDummyId, mappingFiles);
        }
        
        public Task<IEnumerable<int>> UpdateExchangeCues(IEnumerable<int> fixtureIds, AcwExchangeNameInformation exchange, string mappingFileXml) {
            // The mapping file is sent as an XML string. It is not parsed or checked here.
            return base.Channel.UpdateExchangeCues(fixtureIds, exchange, mappingFileXml);
        }
        
        public Task<AcwTransactionData<AcwExchangesFixedPoints>> ExchangeFixtures(IEnumerable<ExchangeFixtureInformation> fixtures, int destinationTypeId, int destinationDummyId, Dictionary<AcwExchangeNameInformation, string> mappingFiles) {
            // Returns a generic AcwTransactionData carrying AcwExchangesFixedPoints. Note that no
            // token is taken.
            return base.Channel.ExchangeFixtures(fixtures, destinationTypeId, destinationDummyId, mappingFiles);
        }
        
        public Task ExchangeCue(List<ImportExchangeFixtureInformation> importInfo) {
            // The import exchange list is forwarded whole.
            return base.Channel.ExchangeCue(importInfo);
        }
        
        /// <summary>
        /// Allows changing the Node and DMX address of a fixture - touches as little as possible. 
        /// REMEMBER TO CALL 'SAFE GET' after you have made changes. 
        /// </summary>
        public int SetFixtureId(AcwTransactionToken token, int originalFixtureId, int newFixtureId) {
            // Synchronous. It returns the int reported by the service.
            return base.Channel.SetFixtureId(token, originalFixtureId, newFixtureId);
        }
        
        public Task<AcwTransactionData> UpdatePersonality(AcwTransactionToken token, int fixtureTypeId, string newPersonalityXmlString, UpdatePersonalityDummyFixtureMap dummyFixtureIds, IEnumerable<ExchangeFixtureInformation> fixtures, AcwInternalPaletteInformation paletteIds) {
            // The new personality is sent as an XML string under a token, along with dummy fixture
            // mapping, fixtures and palette ids.
            return base.Channel.UpdatePersonality(token, fixtureTypeId, newPersonalityXmlString, dummyFixtureIds, fixtures, paletteIds);
        }
        
        public Task RefreshAllFixturesDMX() {
            // Argument-free form of RefreshFixturesDMX.
            return base.Channel.RefreshAllFixturesDMX();
        }
        
        public Task RefreshFixturesDMX(IEnumerable<int> fixturesToRefresh) {
            // Refreshes only the listed fixtures.
            return base.Channel.RefreshFixturesDMX(fixturesToRefresh);
        }
        
        /// <summary>
        /// This method is also called by Test O' Tron. 
        /// </summary>
        public Task<List<PlaybackCueControlInformation>> GetCueControlInformationForFixtures(int cueId, IEnumerable<int> fixtureIds, AcwRecordMask attributeGroup) {
            // Takes the cue first, then the fixtures and an attribute group mask.
            return base.Channel.GetCueControlInformationForFixtures(cueId, fixtureIds, attributeGroup);
        }
        
        public Task<Dictionary<int, List<ControlTrackingInformation>>> GetCueControlTrackingInformation(IEnumerable<int> cueIds, IEnumerable<int> fixtureIds) {
            // The result maps ints to lists of tracking information across the given cues and
            // fixtures.
            return base.Channel.GetCueControlTrackingInformation(cueIds, fixtureIds);
        }
        
        public Task<List<PlaybackCueControlPalettes>> GetCueControlPalettesForFixtures(int cueId, IEnumerable<int> fixtureIds) {
            // Palette references per control for the given cue and fixtures.
            return base.Channel.GetCueControlPalettesForFixtures(cueId, fixtureIds);
        }
        
        public PlaybackCueControlInformation GetCueControlInformation(int cueId, int fixtureId, int controlId) {
            // Synchronous. It takes the cue first, then the fixture and the control.
            return base.Channel.GetCueControlInformation(cueId, fixtureId, controlId);
        }
        
        public AcwTrackingType GetCueControlTrackingMode(int cueId, int fixtureId, int controlId, bool calculatedMode) {
            // calculatedMode is forwarded as given. The call is synchronous.
            return base.Channel.GetCueControlTrackingMode(cueId, fixtureId, controlId, calculatedMode);
        }
        
        public bool DoesCueControlHaveValue(int cueId, int fixtureId, int controlId) {
            // Synchronous bool for one cue, fixture and control.
            return base.Channel.DoesCueControlHaveValue(cueId, fixtureId, controlId);
        }
        
        public List<FixtureControlFunctionsList> GetFixtureControlFunctionsAll(int FixtureId, bool UseCurrentControlCondition) {
            // Synchronous. It returns the functions of all controls of one fixture.
            return base.Channel.GetFixtureControlFunctionsAll(FixtureId, UseCurrentControlCondition);
        }
        
        public Dictionary<int, AcwFixtureLocation> GetFixtureCellLocations(int fixtureId, float parentAngle) {
            // parentAngle is a float forwarded unchanged. The result maps ints to locations.
            return base.Channel.GetFixtureCellLocations(fixtureId, parentAngle);
        }
        
        public void SetCueId(AcwTransactionToken token, int playbackId, int oldId, int newId) {
            // Synchronous and void. The old and new cue ids are both ints, so their order matters.
            base.Channel.SetCueId(token, playbackId, oldId, newId);
        }
        
        public List<AttributeTimes> GetFixtureControlTimesAll(int cueId, IEnumerable<int> fixtures, int controlId) {
            // Synchronous. It returns times for one control across several fixtures in one cue.
            return base.Channel.GetFixtureControlTimesAll(cueId, fixtures, controlId);
        }
        
        /// <summary>
        /// Set a particular fader curve for one control on a specific fixture(s)
        /// </summary>
        public Task<AcwTransactionData> SetFixtureControlCurve(List<int> fixtureIds, int controlId, string curve) {
            // The curve is passed as a string and not checked here.
            return base.Channel.SetFixtureControlCurve(fixtureIds, controlId, curve);
        }
        
        /// <summary>
        /// Set a limit (upper or lower) for a control. Works only for continuous controls.
        /// </summary>
        /// <param name="upperLimit">Set the upper limit</param>
        public Task<AcwTransactionData> SetFixtureControlLimitToCurrent(List<int> fixtureIds, int controlId, bool upperLimit) {
            // No limit value is sent. The service derives the limit from the current value.
            return base.Channel.SetFixtureControlLimitToCurrent(fixtureIds, controlId, upperLimit);
        }
        
        /// <summary>
        /// Set a limit (upper or lower) for a control. Works only for continuous controls.
        /// </summary>
        /// <param name="upperLimit">Set the upper limit</param>
        /// <param name="limitValue">The value for the limit</param>
        public Task<AcwTransactionData> SetFixtureControlLimit(List<int> fixtureIds, int controlId, bool upperLimit, float limitValue) {
            // Like SetFixtureControlLimitToCurrent, but the limit value is supplied explicitly.
            return base.Channel.SetFixtureControlLimit(fixtureIds, controlId, upperLimit, limitValue);
        }
        
        /// <summary>
        /// Removes a Limit (upper or lower) from a control for one or several fixtures. 
        /// </summary>
        public Task<AcwTransactionData> RemoveFixtureControlLimit(List<int> fixtureIds, int controlId, bool upperLimit) {
            // upperLimit selects which of the two limits is removed.
            return base.Channel.RemoveFixtureControlLimit(fixtureIds, controlId, upperLimit);
        }
        
        public Task<AcwTransactionData> SetControlOffsetToDifferenceFromCueControls(TimeSpan timeStamp, IEnumerable<int> fixtureIds, IEnumerable<int> controlIds, AcwPaletteIdPair paletteIds, AcwProgrammerIdPair programmerIds, int sceneId, AcwOutputStream stream) {
            // Yields transaction data without a token argument. It takes timestamp, fixtures,
            // controls, palette ids, programmer ids, scene id and stream.
            return base.Channel.SetControlOffsetToDifferenceFromCueControls(timeStamp, fixtureIds, controlIds, paletteIds, programmerIds, sceneId, stream);
        }
        
        /// <summary>
        /// Set an offset value for a fixture control.
        /// </summary>
        /// <param name="fixtureIds">The fixture numbers</param>
        /// <param name="controlId">The control to offset</param>
        /// <param name="offsetValue">The offset value to set</param>
        public Task<AcwTransactionData> SetControlOffset(List<int> fixtureIds, int controlId, float offsetValue) {
            // The offset is a float. No range check is made here.
            return base.Channel.SetControlOffset(fixtureIds, controlId, offsetValue);
        }
        
        /// <summary>
        /// Removes a control offset from one or several fixtures. 
        /// </summary>
        /// <param name="fixtureIds">The fixture numbers</param>
        /// <param name="controlId">The control to offset</param>
        public Task<AcwTransactionData> RemoveControlOffset(List<int> fixtureIds, int controlId) {
            // Counterpart of SetControlOffset for the same fixtures and control.
            return base.Channel.RemoveControlOffset(fixtureIds, controlId);
        }
        
        public Task<List<FixtureBehaviour>> GetFixturesBehaviour(List<int> fixtureIds) {
            // Returns one FixtureBehaviour entry list from the service for the listed fixtures.
            return base.Channel.GetFixturesBehaviour(fixtureIds);
        }
        
        public virtual Task<AcwTransactionData> ResetFixturesBehaviour(List<int> fixtureIds, bool rootBehaviour, AcwRecordMask controlMask) {
            // Virtual, so a subclass can override this call. Most other forwarders here are not
            // virtual.
            return base.Channel.ResetFixturesBehaviour(fixtureIds, rootBehaviour, controlMask);
        }
        
        public Task LoadCurvesAsync(Stream curveXml) {
            // The stream is passed straight to the channel. This method neither reads nor disposes
            // it, so the caller keeps ownership.
            return base.Channel.LoadCurvesAsync(curveXml);
        }
        
        public virtual Task UpdateCachedPaletteReferencePropertyAsync(CueIdsBoolData info) {
            // Virtual forwarder taking a CueIdsBoolData payload.
            return base.Channel.UpdateCachedPaletteReferencePropertyAsync(info);
        }
        
        public virtual Task ReleaseBetweenCuesAsync(ReleaseCueInformation info) {
            // Virtual forwarder. The release payload is forwarded whole.
            return base.Channel.ReleaseBetweenCuesAsync(info);
        }
        
        /// <summary>
        /// Create a preset palette file with the information needed.
        /// </summary>
        /// <param name="token">The transaction token to use for the operation.</param>
        /// <param name="fixtureTypeId">The fixture type file.</param>
        /// <param name="dummyFixtureId">The dummy fixture id.</param>
        /// <param name="paletteGroup">The palette group.</param>
        /// <param name="presetPaletteId">The palette id to match the cues to.</param>
        /// <param name="cueId">The preset cues id.</param>
        /// <returns>The created preset palette information.</returns>
        public virtual CreatedPresetPaletteInformation CreatePresetPaletteInformation(AcwTransactionToken token, int fixtureTypeId, int dummyFixtureId, string paletteGroup, int presetPaletteId, int cueId) {
            // Virtual and synchronous, unlike most token-carrying calls here, which return Tasks.
            return base.Channel.CreatePresetPaletteInformation(token, fixtureTypeId, dummyFixtureId, paletteGroup, presetPaletteId, cueId);
        }
        
        /// <summary>
        /// Returns all the current performance numbers from the fader engine.
        /// </summary>
        public List<AcwDfePerformanceEntry> GetPerformanceCounters() {
            // Synchronous and argument-free.
            return base.Channel.GetPerformanceCounters();
        }
        
        /// <summary>
        /// Gets all the fixture types in the programmer that are not handled by the supplied fixture ids.
        /// </summary>
        /// <param name="fixtureIds">The fixture ids to exclude from the query.</param>
        /// <returns>A list containing the fixture types of all fixtures in the programmer that fall outside the given ids or empty list if no fixtures found.</returns>
        public Task<List<AcwSharedPaletteFixtureTypeInformation>> GetSharedPaletteFixtureTypesAsync(IEnumerable<int> fixtureIds, int programmerCueId) {
            // programmerCueId is forwarded with the fixture ids to exclude.
            return base.Channel.GetSharedPaletteFixtureTypesAsync(fixtureIds, programmerCueId);
        }
        
        public Task<Dictionary<int, AcwColour>> GetFixtureColoursAsync(int programmerCueId, List<int> fixtureIds) {
            // The result maps ints to colours for the given programmer cue and fixtures.
            return base.Channel.GetFixtureColoursAsync(programmerCueId, fixtureIds);
        }
        
        public Task<Dictionary<int, List<int>>> InitialiseShapeFixturesAsync(InitialiseShapeFixtureInformation info) {
            // The result maps ints to lists of ints built by the service.
            return base.Channel.InitialiseShapeFixturesAsync(info);
        }
        
        public Task LoadOldShapeFixturesAsync(List<LoadShapeFixtureInformation> shapeFixtureInfo) {
            // The list of old shape fixture load entries is forwarded whole.
            return base.Channel.LoadOldShapeFixturesAsync(shapeFixtureInfo);
        }
        
        public Task RemoveNonExistingShapes(HashSet<int> shapeIds) {
            // The set of shape ids is forwarded as given.
            return base.Channel.RemoveNonExistingShapes(shapeIds);
        }
        
        /// <summary>
        /// Returns a list of old show shape fixtures and the fixture property values for all cues.
        /// </summary>
        /// <param name="shapes">shape to load fixtures from</param>
        /// <returns>Dictionary of CueId (Key) and a list of cue fixtures and values (Value).</returns>
        public Task<Dictionary<int, LoadShapeFromFixtureOldShowInformation>> GetLoadOldShowShapeFixtureProperties(HashSet<int> shapes) {
            // The shape id set is forwarded unchanged.
            return base.Channel.GetLoadOldShowShapeFixtureProperties(shapes);
        }
        
        /// <summary>
        /// Returns fixtures/control data for fixtures that the cue would align.
        /// </summary>
        public Task<Dictionary<int, string>> GetAlignDataAsync(GetAlignDataInformation info) {
            // The info object is forwarded whole. The result maps ints to strings.
            return base.Channel.GetAlignDataAsync(info);
        }
        
        /// <summary>
        /// Applys an alignment to programmer.
        /// </summary>
        public Task AlignFixturesAsync(AcwTransactionToken token, AlignFixturesInformation info) {
            // Token-carrying call with the alignment payload forwarded whole.
            return base.Channel.AlignFixturesAsync(token, info);
        }
        
        public Task<List<ShapeFixtureControlPositionInformation>> GetFixtureShapePositionAsync(int fixtureId, int cueId, int shapeId) {
            // Takes fixture, cue and shape ids in that order.
            return base.Channel.GetFixtureShapePositionAsync(fixtureId, cueId, shapeId);
        }
        
        public Task SetFixtureShapePositionAsync(IEnumerable<int> fixtureIds, int cueId, List<ShapeFixtureControlPositionInformation> shapePositionInfo) {
            // Applies one list of positions to every listed fixture in the cue.
            return base.Channel.SetFixtureShapePositionAsync(fixtureIds, cueId, shapePositionInfo);
        }
        
        public Task<HashSet<int>> CopyShapeFixturesAsync(AcwTransactionToken token, CopyShapeInformation info) {
            // Token-carrying copy. It returns the set of ints the service reports.
            return base.Channel.CopyShapeFixturesAsync(token, info);
        }
        
        public Task RemoveKeyFramesFromLibraryAsync(Dictionary<int, List<int>> shapeKeyFramesToRemove) {
            // The map of shape ids to key frame lists is forwarded as built.
            return base.Channel.RemoveKeyFramesFromLibraryAsync(shapeKeyFramesToRemove);
        }
        
        public Task StopShapeAsync(StopShapeInformation info) {
            // Stop payload forwarded whole. FadeOutShapeAsync is the fading counterpart.
            return base.Channel.StopShapeAsync(info);
        }
        
        public Task FadeOutShapeAsync(FadeOutShapeInformation info) {
            // Fade-out payload forwarded whole.
            return base.Channel.FadeOutShapeAsync(info);
        }
        
        public Task SynchronizeKeyFrameTransitions(IEnumerable<System.Tuple<int, KeyFrameTransitionInfo>> transitions) {
            // Each tuple pairs an int with a key frame transition and is forwarded as given.
            return base.Channel.SynchronizeKeyFrameTransitions(transitions);
        }
        
        public Task CacheFireShapeInformation(Dictionary<int, ShapeFireInformation> shapeFireInfo) {
            // Caches shape fire information keyed by int.
            return base.Channel.CacheFireShapeInformation(shapeFireInfo);
        }
        
        public Task CacheFireShapeFixtureInformation(Dictionary<int, Dictionary<int, ShapeFixturePositionInfo>> shapeFixtureInfo) {
            // Two-level map of shape fixture position info, forwarded unchanged.
            return base.Channel.CacheFireShapeFixtureInformation(shapeFixtureInfo);
        }
        
        public Task<Dictionary<int, List<int>>> GetShapeFixtures(AcwShapeType shapeType) {
            // Filtered by shape type. The result maps ints to lists of ints.
            return base.Channel.GetShapeFixtures(shapeType);
        }
        
        public Task<DeleteShapeFixtureReturnInformation> UpdateShapeGroupFixtures(AcwTransactionToken token, UpdateShapeGroupInformation updateInfo, TimeSpan timeStamp) {
            // Shares its DeleteShapeFixtureReturnInformation result type with DeleteShapeFixtures.
            return base.Channel.UpdateShapeGroupFixtures(token, updateInfo, timeStamp);
        }
        
        public Task<DeleteShapeFixtureReturnInformation> DeleteShapeFixtures(AcwTransactionToken token, DeleteShapeFixtureInformation info, TimeSpan timeStamp) {
            // Same result type as UpdateShapeGroupFixtures, with a delete info payload.
            return base.Channel.DeleteShapeFixtures(token, info, timeStamp);
        }
        
        public Task DeleteShapes(AcwTransactionToken token, IEnumerable<DeleteShapeInformation> deleteShapeFixtureInfo, TimeSpan timeStamp, bool removeFades, bool removeFixtureData) {
            // removeFades and removeFixtureData are adjacent bools forwarded in that order.
            return base.Channel.DeleteShapes(token, deleteShapeFixtureInfo, timeStamp, removeFades, removeFixtureData);
        }
        
        public Task DeleteKeyFrameFixtureInformationAsync(AcwTransactionToken token, DeleteShapeInformation info, TimeSpan timeStamp) {
            // Token, delete info and timestamp are forwarded together.
            return base.Channel.DeleteKeyFrameFixtureInformationAsync(token, info, timeStamp);
        }
        
        public void LoadShapeFile() {
            // Synchronous, void and argument-free.
            base.Channel.LoadShapeFile();
        }
        
        public Task SetShapeFadePropertyValueAsync(AcwTransactionToken token, SetShapeFadePropertyValueInformation info) {
            // Token-carrying call that sets one shape fade property value.
            return base.Channel.SetShapeFadePropertyValueAsync(token, info);
        }
        
        public Task SetShapeFixturePropertyValueAsync(AcwTransactionToken token, List<SetShapeFixturePropertyValueInformation> info) {
            // Takes a list of property value entries under one token.
            return base.Channel.SetShapeFixturePropertyValueAsync(token, info);
        }
        
        public Task SetShapeKeyFrameFixturePropertyValue(AcwTransactionToken token, int shapeId, int keyFrameId, IEnumerable<int> fixtureIds, AcwPlaybackIdPair playbackId, ShapeProperties propertyId, object propertyValue) {
            // propertyValue is an object forwarded without conversion. Its expected type depends
            // on propertyId on the service side.
            return base.Channel.SetShapeKeyFrameFixturePropertyValue(token, shapeId, keyFrameId, fixtureIds, playbackId, propertyId, propertyValue);
        }
        
        public Task ChangeShapeId(AcwTransactionToken token, IEnumerable<int> fixtureIds, AcwPlaybackIdPair playbackId, int originalShapeId, int newShapeId) {
            // Moves fixtures from originalShapeId to newShapeId on a playback. Both are ints.
            return base.Channel.ChangeShapeId(token, fixtureIds, playbackId, originalShapeId, newShapeId);
        }
        
        public Task SetShapeFixturePropertyOff(int shapeId, IEnumerable<int> fixtureIds, int cueId, AcwShapeTaggedProperty shapeProperty, bool on) {
            // Despite the method name, the final bool is named on and is forwarded as given.
            return base.Channel.SetShapeFixturePropertyOff(shapeId, fixtureIds, cueId, shapeProperty, on);
        }
        
        public object GetShapeFixturePropertyValue(GetShapeFixturePropertyValueInformation info) {
            // Returns an object. Callers must cast it, because this client performs no conversion.
            return base.Channel.GetShapeFixturePropertyValue(info);
        }
        
        public Task ToggleShapeReverseAsync(AcwTransactionToken token, ToggleShapeReverseInformation info) {
            // Token-carrying toggle with the info object forwarded whole.
            return base.Channel.ToggleShapeReverseAsync(token, info);
        }
        
        public ShapeFixtureInformation GetShapeFixtureInformation(int shapeId, int cueId, int fixtureId) {
            // Synchronous. It takes shape, cue and fixture ids in that order.
            return base.Channel.GetShapeFixtureInformation(shapeId, cueId, fixtureId);
        }
        
        public Task<IEnumerable<ShapeFixtureInformation>> GetShapeFixturesInformation(int shapeId, int cueId, IEnumerable<int> fixtureIds) {
            // Multi-fixture, asynchronous form of GetShapeFixtureInformation.
            return base.Channel.GetShapeFixturesInformation(shapeId, cueId, fixtureIds);
        }
        
        public List<int> GetFixtureShapeControls(int shapeId, int cueId, int fixtureId) {
            // Synchronous list of control ids for one shape, cue and fixture.
            return base.Channel.GetFixtureShapeControls(shapeId, cueId, fixtureId);
        }
        
        public Task<RecordKeyFrameReturnInformation> RecordKeyFrameAsync(AcwTransactionToken token, RecordKeyFrameInformation info) {
            // Returns the same RecordKeyFrameReturnInformation type as
            // RecordQuickBuildKeyFrameAsync.
            return base.Channel.RecordKeyFrameAsync(token, info);
        }
        
        public Task<RecordKeyFrameReturnInformation> RecordQuickBuildKeyFrameAsync(AcwTransactionToken token, RecordQuickBuildKeyFrameInformation info) {
            // Quick-build variant sharing RecordKeyFrameAsync's result type.
            return base.Channel.RecordQuickBuildKeyFrameAsync(token, info);
        }
        
        public Task UpdateKeyFrameStartPositionsAsync(UpdateKeyFrameStartPositionsInfo info) {
            // Key frame start positions payload forwarded whole.
            return base.Channel.UpdateKeyFrameStartPositionsAsync(info);
        }
        
        public Task SetShapeFixturePositionsAsync(SetShapeFixturePositionsInformation info) {
            // Position payload forwarded whole. There is no token argument.
            return base.Channel.SetShapeFixturePositionsAsync(info);
        }
        
        public void Undo(AcwTransactionToken token, Guid transactionId) {
            // Synchronous undo of the transaction identified by the Guid, under the given token.
            base.Channel.Undo(token, transactionId);
        }
        
        public Task SetCueControlEffectBlockedAsync(AcwTransactionToken token, SetCueControlEffectBlockedInformation info) {
            // Token-carrying call with the blocked-effect payload forwarded whole.
            return base.Channel.SetCueControlEffectBlockedAsync(token, info);
        }
        
        public Task SetPlaybackSourceFadesToDestinationOfOtherPlayback(AcwPlaybackIdPair destinationPlaybackIds, AcwOutputStream destinationStream, AcwPlaybackIdPair sourcePlaybackIds, AcwOutputStream sourceStream) {
            // The destination pair and stream come first, then the source pair and stream. The two
            // pairs have the same types, so a swap compiles.
            return base.Channel.SetPlaybackSourceFadesToDestinationOfOtherPlayback(destinationPlaybackIds, destinationStream, sourcePlaybackIds, sourceStream);
        }
        
        public Task CopyOutputStream(AcwOutputStream source, AcwOutputStream dest) {
            // Source stream first, destination second.
            return base.Channel.CopyOutputStream(source, dest);
        }
        
        public Task SetCuePlaybackType(AcwTransactionToken token, IEnumerable<int> cueId, AcwPlaybackType type) {
            // The parameter named cueId is a sequence of cue ids.
            return base.Channel.SetCuePlaybackType(token, cueId, type);
        }
        
        /// <summary>
        /// Only used by shape manager.
        /// </summary>
        public Task<List<int>> GetShapeFixturesFromNodes(int shapeId) {
            return base.Channel.GetShapeFixturesFromNodes(shapeId);
        }
        
        public Task CreateFixtureType(int typeId, string personality, string modelName) {
            // Has the same three parameters as EnsureFixtureTypeExists.
            return base.Channel.CreateFixtureType(typeId, personality, modelName);
        }
        
        public Task EnsureFixtureTypeExists(int typeId, string personality, string modelName) {
            // Same arguments as CreateFixtureType, forwarded to a different operation.
            return base.Channel.EnsureFixtureTypeExists(typeId, personality, modelName);
        }
        
        /// <summary>
        /// Creates or updates a fixture both in database and fixture cache
        /// </summary>
        public Task PatchDummyFixture(int typeId, string mode, int dummyFixtureId, int personalityVersion, AcwInternalPaletteInformation sharedPaletteInformation) {
            // Five arguments, including the personality version and shared palette information,
            // are forwarded in order.
            return base.Channel.PatchDummyFixture(typeId, mode, dummyFixtureId, personalityVersion, sharedPaletteInformation);
        }
        
        /// <summary>
        /// Creates or updates fixtures both in database and fixture cache
        /// </summary>
        public Task PatchFixtures(IEnumerable<PatchFixtureInformation> stuffToPatch, AcwInternalPaletteInformation sharedPaletteInformation) {
            // Batch counterpart of PatchDummyFixture, with one shared palette information
            // argument.
            return base.Channel.PatchFixtures(stuffToPatch, sharedPaletteInformation);
        }
        
        /// <summary>
        /// Attaches the transferred database.
        /// </summary>
        public void AttachTransferredDatabase() {
            // Synchronous, void and argument-free.
            base.Channel.AttachTransferredDatabase();
        }
        
        /// <summary>
        /// Loads the cached fixture cue database.
        /// </summary>
        public Task<IEnumerable<int>> LoadDatabase(AcwInternalPaletteInformation sharedPaletteInformation, DatabaseSyncMode syncMode, string ownerId) {
            // The ownerId string and sync mode are forwarded as given.
            return base.Channel.LoadDatabase(sharedPaletteInformation, syncMode, ownerId);
        }
        
        /// <summary>
        /// Returns the fixture cue database grid change count.
        /// </summary>
        public long GetFixtureCueDatabaseChangeCount(bool server) {
            // The server flag is forwarded, and the count is returned synchronously as a long.
            return base.Channel.GetFixtureCueDatabaseChangeCount(server);
        }
        
        public void SetProcessingLines(IEnumerable<DmxLineKey> lines, string ownerDeviceId) {
            // Synchronous and void. The DMX line keys and owner device id go out together.
            base.Channel.SetProcessingLines(lines, ownerDeviceId);
        }
        
        /// <summary>
        /// Repatches all fixtures for the given moves.
        /// </summary>
        /// <returns>Fixtures that were moved.</returns>
        public Task<IEnumerable<int>> Repatch(Dictionary<int, DmxAssignment> allMoves, bool movingFixtures, AcwInternalPaletteInformation sharedPaletteInformation) {
            // Moves are keyed by int. The movingFixtures flag is forwarded alongside them.
            return base.Channel.Repatch(allMoves, movingFixtures, sharedPaletteInformation);
        }
        
        /// <summary>
        /// Copies fixtures and all their cues.
        /// </summary>
        public Task CopyFixtures(IEnumerable<Tuple<int, DmxLineKey>> newFixtures, AcwInternalPaletteInformation sharedPaletteInformation) {
            // Each tuple pairs an int with a DMX line key.
            return base.Channel.CopyFixtures(newFixtures, sharedPaletteInformation);
        }
        
        /// <summary>
        /// Creates the internal palettes for patch.
        /// </summary>
        public Task CreateInternalPalettes(TimeSpan timeStamp, AcwInternalPaletteInformation paletteIds) {
            // Only a timestamp and palette ids are sent.
            return base.Channel.CreateInternalPalettes(timeStamp, paletteIds);
        }
        
        /// <summary>
        /// Kills any active cue fades that do not appear in the active cues collection.
        /// </summary>
        public Task KillInactiveCueFades(TimeSpan timeStamp, HashSet<int> activeCueIds) {
            // The caller supplies the full set of active cue ids. This client does not compute it.
            return base.Channel.KillInactiveCueFades(timeStamp, activeCueIds);
        }
        
        public void LogTestOTronState(int fixtureId, int controlId) {
            // Synchronous and void, for one fixture and control.
            base.Channel.LogTestOTronState(fixtureId, controlId);
        }
        
        public Task AddPersonalityVersion(int fixtureTypeId, string newPersonalityXmlString) {
            // The new personality is sent as an XML string for the given fixture type.
            return base.Channel.AddPersonalityVersion(fixtureTypeId, newPersonalityXmlString);
        }

        public AcwColour GetFixtureCueColourCached(int fixtureId, int cueId)
        {
            // Takes fixtureId then cueId, the reverse of GetFixtureCueColour above.
            return base.Channel.GetFixtureCueColourCached(fixtureId, cueId);
        }

        public Task RemoveABModeState() {
            // Argument-free asynchronous call.
            return base.Channel.RemoveABModeState();
        }
        
        /// <summary>
        /// Wait for fade engine to be updated with a timestamp. 
        /// This is really only used by TOT.
        /// </summary>
        public Task WaitForFadeEngineUpdate(TimeSpan timeStamp) {
            // Completes when the service's Task completes. No timeout is added here.
            return base.Channel.WaitForFadeEngineUpdate(timeStamp);
        }
        
        public string GetCueXmlString(int fixtureId, int cueId, XmlWriterSettings settings) {
            // The XmlWriterSettings instance is forwarded as is. The XML string is returned
            // synchronously.
            return base.Channel.GetCueXmlString(fixtureId, cueId, settings);
        }
        
        /// <summary>
        /// Return string XML containing fixture and cue info.
        /// </summary>
        public Task<string> GetFixtureDbData() {
            // Argument-free. The Task's string is the service's reply.
            return base.Channel.GetFixtureDbData();
        }
        
        public Task FireGroup(IEnumerable<int> fixtureIds, AcwPlaybackIdPair playbackId, TimeSpan fadeTime, float level, AcwOutputStream stream, AcwControlSource source, TimeSpan timeStamp) {
            // Fires a group with a fade time, a float level, a stream, a source and a timestamp.
            // Nothing is validated here.
            return base.Channel.FireGroup(fixtureIds, playbackId, fadeTime, level, stream, source, timeStamp);
        }
        
        /// <summary>
        /// This method is also called by Test O' Tron. 
        /// </summary>
        public Task RunShapeOnSubFixtures(AcwTransactionToken token, int shapeId, bool switchOptionOn, IEnumerable<AcwFixtureLocation> fixtureLocations, AcwPlaybackIdPair playbackId, TimeSpan timeStamp, bool subfixturesMaskSuperfixture) {
            // Token-carrying call with seven arguments forwarded in order.
            return base.Channel.RunShapeOnSubFixtures(token, shapeId, switchOptionOn, fixtureLocations, playbackId, timeStamp, subfixturesMaskSuperfixture);
        }
        
        /// <summary>
        /// This method is also called by Test O' Tron. 
        /// </summary>
        public Task SetFixtureControlxFade(AcwTransactionToken token, int playbackId, int cueId, AcwPlaybackType playbackType, IEnumerable<int> fixtures, int controlId, bool xFadeOn, AcwOutputStream stream, int sceneId, TimeSpan timeStamp) {
            // Ten arguments are forwarded in order. xFadeOn is the only bool among them.
            return base.Channel.SetFixtureControlxFade(token, playbackId, cueId, playbackType, fixtures, controlId, xFadeOn, stream, sceneId, timeStamp);
        }
        
        public Task SetTimelineLevel(int timelineId, AcwOutputStream stream, float level) {
            // Timeline level for one stream, as a float.
            return base.Channel.SetTimelineLevel(timelineId, stream, level);
        }
        
        public Task SetTimelineOffset(int timelineId, TimeSpan offset) {
            // Offset for one timeline, forwarded unchanged.
            return base.Channel.SetTimelineOffset(timelineId, offset);
        }
        
        public Task SetTimerSnapShot(Dictionary<int, TimeSpan?> timerSnapShots) {
            // Null TimeSpan values in the map are forwarded as null.
            return base.Channel.SetTimerSnapShot(timerSnapShots);
        }
        
        public Task ReleaseTimelines(IEnumerable<int> timelines, AcwInternalPaletteInformation palettes) {
            // The timeline ids and palette information are forwarded together.
            return base.Channel.ReleaseTimelines(timelines, palettes);
        }
        
        public Task FillTimelineCache(System.Collections.Generic.Dictionary<int, System.Collections.Generic.IEnumerable<TimelineCacheEntry>> timelineCache, IEnumerable<int> fixtures, AcwInternalPaletteInformation palettes) {
            // The map of timeline ids to cache entries is forwarded whole, with fixtures and
            // palettes.
            return base.Channel.FillTimelineCache(timelineCache, fixtures, palettes);
        }
        
        public Task AddTimelineCacheEntries(int timelineId, IEnumerable<TimelineCacheEntry> timelineCache, IEnumerable<int> fixtures, AcwInternalPaletteInformation palettes) {
            // Single-timeline form of FillTimelineCache.
            return base.Channel.AddTimelineCacheEntries(timelineId, timelineCache, fixtures, palettes);
        }
        
        public Task ChangeTimelineOutputToScrubPosition(Dictionary<int, TimeSpan> timelinesToScrub) {
            // Maps timeline ids to scrub positions.
            return base.Channel.ChangeTimelineOutputToScrubPosition(timelinesToScrub);
        }
        
        /// <summary>
        /// Updates the list of surface layers to the specified list without clearing existing layers.
        /// </summary>
        /// <param name="layerKeyMap">Map of surface layers to use.</param>
        public Task ReIndexSurfaceLayers(Dictionary<int, SurfaceLayerKey> layerKeyMap) {
            // The layer map is forwarded whole.
            return base.Channel.ReIndexSurfaceLayers(layerKeyMap);
        }
        
        /// <summary>
        /// Enable/disable dmx node cache to allow a pc node to return cached dmx values (used by iPhone remote client).
        /// </summary>
        public void EnableDmxCache(bool enable) {
            // Synchronous and void.
            base.Channel.EnableDmxCache(enable);
        }
        
        /// <summary>
        /// Get a list of cues that use a trackable palette from the specified list. Returns a map of cue and the paletteIds referenced.
        /// </summary>
        /// <param name="paletteFilter">Only include cues with the filtered palette references.</param>
        public Task<Dictionary<int, HashSet<int>>> GetCuesUsingPalettes(IEnumerable<int> paletteFilter) {
            // The filter sequence is not enumerated here.
            return base.Channel.GetCuesUsingPalettes(paletteFilter);
        }
        
        /// <summary>
        /// Only the surfaces in this collection will affected by calls to select, highlight, locate and jump to default
        /// </summary>
        public void SetAllowedSurfaces(HashSet<int> allowedSurfaces) {
            // Synchronous. The set is forwarded as given.
            base.Channel.SetAllowedSurfaces(allowedSurfaces);
        }
        
        public AcwRecordMask GetAvailableFixtureControlGroups(IEnumerable<int> fixtures) {
            // Synchronous. It returns one mask covering the given fixtures.
            return base.Channel.GetAvailableFixtureControlGroups(fixtures);
        }
        
        /// <summary>
        /// Ping is virtual and backs IAcwServiceKeepAlive. A faulted channel surfaces here as
        /// an exception from the channel.
        /// </summary>
        public virtual bool Ping() {
            // The service's bool is returned unchanged. There is no try/catch, so a caller that
            // wants false on failure must catch the exception itself.
            return base.Channel.Ping();
        }
    }
}
