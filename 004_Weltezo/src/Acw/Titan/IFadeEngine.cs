/*
 * Declares the duplex WCF service contract through which callers drive the fade engine: patching
 * and loading fixtures, reading and changing fixture, control and cue data, firing cues, palettes,
 * groups and shapes, recording, timing, masters and timelines. The ServiceContract names
 * IFadeEngineTalkback as its callback contract, so the service can send messages back to a
 * connected client on the same channel. No member sets IsOneWay, so every operation is
 * request-reply: even a void member sends a reply, and any fault travels back to the caller.
 * Task-returning members reply when the service's task completes. FaultContract lists the typed
 * faults a client can catch, and ServiceKnownType registers the runtime types carried inside
 * loosely typed values.
 */
using Weltezo.Acw.Ai;
using Weltezo.Acw.Dfe.Database;
using Weltezo.Acw.Titan.Timeline;
using Weltezo.Acw.Titan.TrackingData;
using Weltezo.Menus.Maths;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// CallbackContract makes this a duplex contract, so it can only be hosted on a binding that
	/// supports duplex communication. Clients must open the channel with a callback object
	/// implementing IFadeEngineTalkback, for example through DuplexChannelFactory, or the channel
	/// cannot be built.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IFadeEngineTalkback))]
	public interface IFadeEngine : IDfeUndo, IAcwServiceKeepAlive
	{
		#region Loading and patching

		/// <summary>
		/// FaultContract(TitanException) lets a client catch FaultException&lt;TitanException&gt;
		/// from this call. A fault detail of a type not declared on the operation is not delivered
		/// as a typed fault, so a new exception type the service may raise needs its own
		/// FaultContract here.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task SendFixtureControlSubscriptionChange(IEnumerable<int> addedFixtures, IEnumerable<int> removedFixtures);
		/// <summary>
		/// The argument is a HashSet&lt;int&gt;, so the set of subscribed fixture ids reaches the
		/// service with duplicates already removed.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task DistributeSubscribedFixtures(HashSet<int> allSubscribedFixtures);
		/// <summary>
		/// The Stream is the only parameter, which WCF needs when a message body is carried as a
		/// raw stream. Adding a second parameter to this operation would break that shape. The
		/// operation declares no fault contract.
		/// </summary>
		[OperationContract]
		Task LoadCurvesAsync(Stream curveXml);
		/// <summary>
		/// Declares no fault contract, so the result is expected to come back as a plain bool
		/// rather than a fault.
		/// </summary>
		[OperationContract]
		bool DoesFixtureExist(int fixtureId);
		[OperationContract]
		bool DoesFixtureCueExist(int fixtureId, int cueId);
		/// <summary>
		/// Unlike the two checks above, this one declares TitanFixtureNotFoundException, so callers
		/// must handle that fault as well as a false result.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		bool DoesFixtureCueControlExist(int fixtureId, int cueId, int controlId);
		/// <summary>
		/// The AcwOutputStream argument is part of the lookup, so the same fixture, playback, cue
		/// and control ids can give different answers for different streams.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		bool DoesFadeExist(int fixtureId, int playbackId, int cueId, int controlId, AcwOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task PatchFixtures(IEnumerable<PatchFixtureInformation> fixturesToPatch, AcwInternalPaletteInformation sharedPaletteInformation);
		[OperationContract]
		Task FireCueAsync(List<FadeInformation> fadeInfoList);
		[OperationContract]
		Task<List<int>> PreloadCue(FadeInformation fade, List<int> fixtures);
		/// <summary>
		/// Declares two separate typed faults, so a client can tell a missing fixture apart from a
		/// missing control by the fault detail type.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanControlNotFoundException))]
		List<ControlFadeInformation> GetControlFades(int fixtureId, int controlId);
		/// <summary>
		/// fixturePositions maps an int id to a float value for each entry; an empty dictionary is
		/// a valid message.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task FirePaletteAsync(FadeInformation fadeInfo, Dictionary<int, float> fixturePositions);

		#endregion Loading and patching

		#region Fixture Control Information Get Set Methods

		/// <summary>
		/// The item argument goes in and a TitanProperty of the same generic type comes back. The
		/// three ServiceKnownType entries are the runtime types the serializer can recognise inside
		/// that property on this operation. A property value of a type the serializer does not know
		/// fails to serialize, so a new value type needs a new entry.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(AcwColour))]
		[ServiceKnownType(typeof(AcwUserNumber))]
		[ServiceKnownType(typeof(AcwFixtureLocation))]
		TitanProperty<FixtureProperties> GetFixtureProperty(int fixtureId, TitanProperty<FixtureProperties> item);
		/// <summary>
		/// Lists DmxAssignment and List&lt;DmxAssignment&gt; as known types in addition to the
		/// getter's three. A value of those types can therefore be sent to this setter but is not
		/// declared for GetFixtureProperty, so both lists must change together if the getter has to
		/// return such values. The call is synchronous and void, so the client waits for the reply.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(AcwColour))]
		[ServiceKnownType(typeof(AcwUserNumber))]
		[ServiceKnownType(typeof(AcwFixtureLocation))]
		[ServiceKnownType(typeof(DmxAssignment))]
		[ServiceKnownType(typeof(List<DmxAssignment>))]
		void SetFixtureProperty(AcwTransactionToken token, int fixtureId, TitanProperty<FixtureProperties> value);

		/// <summary>
		/// The fixture ids go in as a sequence and are filtered by the AcwRecordMask. The result is
		/// a sequence of ints.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		IEnumerable<int> GetFixtureControls(IEnumerable<int> fixtureIds, AcwRecordMask mask);
		/// <summary>
		/// Declares TitanNotFoundException next to TitanFixtureNotFoundException, so a missing item
		/// other than the fixture has its own typed fault.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanNotFoundException))]
		[FaultContract(typeof(TitanException))]
		bool GetFixtureControlFrozen(int fixtureId, int controlId);
		/// <summary>
		/// Takes a list of fixture ids and one control id, while the getter above takes a single
		/// fixture. The AcwTransactionData result is what the caller receives back for the change.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<AcwTransactionData> SetFixtureControlFreeze(AcwTransactionToken token, List<int> fixtureIds, int controlId, bool frozen);
		/// <summary>
		/// Unlike SetFixtureControlFreeze, this takes no AcwTransactionToken and no control id, yet
		/// it still returns AcwTransactionData.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<AcwTransactionData> FreezeFixtures(IEnumerable<int> fixtureIds, bool frozen);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanNotFoundException))]
		[FaultContract(typeof(TitanException))]
		bool GetFixtureControlInvert(int fixtureId, int controlId);
		/// <summary>
		/// Shares the token, fixture-sequence and control-id shape of SetFixtureControlFreeze; only
		/// the trailing bool differs in meaning.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<AcwTransactionData> SetFixtureControlInvertAsync(AcwTransactionToken token, IEnumerable<int> fixtureIds, int controlId, bool invert);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task SetCueControlEffectBlockedAsync(AcwTransactionToken token, SetCueControlEffectBlockedInformation info);
		/// <summary>
		/// The stream argument selects which output stream's level is read for the fixture and
		/// control.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanNotFoundException))]
		[FaultContract(typeof(TitanException))]
		ControlValue GetFixtureControlLevel(int fixtureId, int controlId, AcwOutputStream stream);
		/// <summary>
		/// filterByCondition is a plain bool on the wire; GetFixtureControlFunctionsAll further
		/// down takes a similar flag for a whole fixture.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlFunctionInformation> GetFixtureControlFunctions(int fixtureId, int controlId, bool filterByCondition);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		FixtureControlFunctionInformation GetFixtureControlFunction(int fixtureId, int controlId, int functionId);
		/// <summary>
		/// Declares no fault contract, so failures inside the service do not reach the client as a
		/// typed fault.
		/// </summary>
		[OperationContract]
		Task ApplyFixtureControlTransformsAsync(IEnumerable<AcwControlTransform> transforms);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<AcwControlTransform> GetFixtureControlTransforms(int fixtureId, int controlId, AcwOutputStream stream);
		/// <summary>
		/// The cue id comes first here, while GetFixtureControlLevel puts the fixture id first. All
		/// the ids are ints, so swapped arguments still compile and are sent unchanged.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		ControlValue GetFixtureControlCueLevel(int cueId, int fixtureId, int controlId, AcwOutputStream stream);
		/// <summary>
		/// Takes the same SetCueControlLevelInformation as SetCueControlLevelAsync below but no
		/// transaction token.
		/// </summary>
		[OperationContract]
		Task SetProgrammerCueControlLevelAsync(SetCueControlLevelInformation info);
		[OperationContract]
		Task SetCueControlLevelAsync(AcwTransactionToken token, SetCueControlLevelInformation info);
		/// <summary>
		/// Sets the level of control in programmer. Cell fixtures selected via parent or cells given. 
		/// </summary>
		[OperationContract]
		Task SetProgrammerControlLevelAsync(SetProgrammerControlLevelInformation options);
		/// <summary>
		/// Returns an ICollection&lt;int&gt; built from the given cue-control links and the
		/// tracking mode applied to all of them.
		/// </summary>
		[OperationContract]
		Task<ICollection<int>> SetCueControlTrackingMode(AcwTransactionToken token, IEnumerable<CueControlLink> controls, AcwTrackingType trackingMode);
		/// <summary>
		/// AttributeTime is listed so that values of that type inside the returned property can be
		/// serialized.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(AttributeTime))]
		TitanProperty<AcwFixtureCueControlProperties> GetFixtureCueControlProperty(int fixtureId, int cueId, int controlId, TitanProperty<AcwFixtureCueControlProperties> item);
		/// <summary>
		/// Asynchronous counterpart in shape to GetFixtureControls, but scoped to a single cue id
		/// and with no record mask.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<int>> GetCueFixtureControls(IEnumerable<int> fixtureIds, int cueId);
		/// <summary>
		/// Returns the attribute masks given some fixture cells
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<AcwRecordMask> GetCueAttributeGroups(int cueId);
		/// <summary>
		/// Returns a list of ints for one fixture and declares both fixture-not-found and general
		/// typed faults.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		List<int> GetFixtureCells(int fixtureId);
		#endregion Fixture Control Information Get Set Methods

		#region Cue listing and recording
		/// <summary>
		/// Saves programmer to cue for fixture(s)
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(AcwProgrammerIdPair))]
		Task<RecordedCueResults> RecordCue(AcwTransactionToken token, RecordInformation recordInfo);
		/// <summary>
		/// Clears fixture cell states according to keep cue controls groups
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<ClearResultInformation> ClearFixtureCueControls(ClearInformation info);
		/// <summary>
		/// Removes controls in cue according to mask, deleting cue if the cue becomes empty
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<ClearResultInformation> ClearFixtureCueMask(ClearInformation info);
		/// <summary>
		/// All options travel in one LocateFixtureInformation object, and no fault contract is
		/// declared.
		/// </summary>
		[OperationContract]
		Task LocateFixturesAsync(LocateFixtureInformation options);
		/// <summary>
		/// Per-fixture version of GetGlobalFixtureControlDefaultValues, which takes only a control
		/// id.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		ControlDefaultValues GetFixtureControlDefaultValues(int fixtureId, int controlId);
		/// <summary>
		/// Returns control defaults from types and personality dynamically
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		ControlDefaultValues GetGlobalFixtureControlDefaultValues(int controlId);
		#endregion Cue listing and recording
		#region Cue functions - Copying, Timing etc
		/// <summary>
		/// The cue's own delay and fade times are passed in as TimeSpan values next to the fixtures
		/// and cue id, and the result comes back as one CueMinMaxTimeInformation.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<CueMinMaxTimeInformation> GetMinMaxFadeTimesAsync(IEnumerable<int> fixtures, int cueId, TimeSpan cueDelayTime, TimeSpan cueFadeTime);
		/// <summary>
		/// Kill a single playback(playbackId) on all fixtures, or all playbacks on a single fixture (fixtureId must be null)
		/// </summary>
		[OperationContract]
		Task KillPlaybackAllFixturesAsync(KillPlaybackInformation info);
		/// <summary>
		/// WCF uses parameter names as message element names, so renaming a parameter here, such as
		/// CueId, changes the wire contract and clients built against the old name stop matching.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task PrepareForwardTrackedControlsForDeletion(AcwTransactionToken token, IEnumerable<int> fixtureIds, int CueId);
		/// <summary>
		/// Prepare Forward Tracked Cue Controls then Dirty States or Remove them entirely.
		/// The controls are forward tracked into all cues that do not already have values
		/// </summary>
		/// <param name="cueControlLookup">the fixtures and controls we need to deal with</param>
		/// <param name="onlyRedundant">Only do this if they are Redundant (not changing at all)</param>
		[OperationContract]
		Task PrepareForwardTrackedCueControlsForDeletion(AcwTransactionToken token, Dictionary<int, Dictionary<int, List<int>>> cueControlLookup, bool onlyRedundant);
		/// <summary>
		/// Prepare Forward Tracked Cue Controls then Dirty States or Remove them entirely.
		/// The controls are forward tracked into all cues that do not already have values on all fixtures
		/// </summary>
		[OperationContract]
		Task PrepareForwardTrackedControlsForDeletionAllFixtures(AcwTransactionToken token, int CueId);
		/// <summary>
		/// Removes given cue from fixture, and from database if all fixtures are cleared from it
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task RemoveCue(AcwTransactionToken token, TimeSpan timeStamp, IEnumerable<int> fixtureIds, int cueId, bool deleteCue);
		/// <summary>
		/// Removes the given control state(s) from multiple or all fixtures
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task RemoveCueControls(AcwTransactionToken token, TimeSpan timeStamp, Dictionary<int, Dictionary<int, List<int>>> cueControlsToDelete, bool onlyRedundant);
		/// <summary>
		/// Removes given cue from ALL fixtures, and from database
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task RemoveCueAllFixtures(AcwTransactionToken token, TimeSpan timeStamp, int cueId, bool deleteCue);

		/// <summary>
		/// Takes a sequence of cue ids where RemoveCueAllFixtures takes one. The final bool is the
		/// only parameter that is not shared between the two.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task RemoveCuesAllFixtures(AcwTransactionToken token, TimeSpan timeStamp, IEnumerable<int> cueIds, bool removingAllPlaybackCues);
		/// <summary>
		/// Adds a value (fRateStep) to the control functionId in a cue
		/// </summary>
		[OperationContract]
		Task IncrementFixtureControlValueAsync(IncrementFixtureControlValueInformation info);
		/// <summary>
		/// The only member in the contract that takes an ObvolinTimeStamp rather than a TimeSpan
		/// for its time value.
		/// </summary>
		[OperationContract]
		Task MoveFadeToTopOfStack(int playbackId, int cueId, ObvolinTimeStamp timeStamp);
		/// <summary>
		/// newTimelineId is a nullable int, so callers may send null, which is a distinct message
		/// value from any id.
		/// </summary>
		[OperationContract]
		Task UpdateCueSourceAllFixtures(int playbackId, int cueId, AcwControlSource source, bool remove, TimeSpan timeStamp, int? newTimelineId);
		/// <summary>
		/// updateTicksCurrentTimestamp is a nullable TimeSpan, so null is a valid argument.
		/// </summary>
		[OperationContract]
		Task UpdateTimelineTimerId(int timelineId, int newTimerId, TimeSpan? updateTicksCurrentTimestamp);
		/// <summary>
		/// Stop updating all running fades
		/// </summary>
		[OperationContract]
		void StopUpdateFade();
		/// <summary>
		/// Start updating all running fades
		/// </summary>
		[OperationContract]
		void StartUpdateFade();
		/// <summary>
		/// Like StopUpdateFade, StartUpdateFade, AdvanceFade and AdvanceTime, this is a synchronous
		/// void request-reply call, so the caller's call returns only after the service method has
		/// finished or faulted.
		/// </summary>
		[OperationContract]
		void SetManualTimer(bool enable, TimeSpan serverTick);
		/// <summary>
		/// Increment time by one frame time and update all running fades
		/// </summary>
		[OperationContract]
		void AdvanceFade();
		/// <summary>
		/// Advance time and update all running fades
		/// </summary>
		[OperationContract]
		void AdvanceTime(TimeSpan Time);
		/// <summary>
		/// Synchronous and parameterless; the caller waits for the reply before continuing.
		/// </summary>
		[OperationContract]
		void ProcessNotifications();
		/// <summary>
		/// Pause and continue share the PlaybackIdCueIdTimeInformation message type, so a field
		/// added to it reaches both operations.
		/// </summary>
		[OperationContract]
		Task PauseFadeAllFixturesAsync(PlaybackIdCueIdTimeInformation info);
		[OperationContract]
		Task ContinueFadeAllFixturesAsync(PlaybackIdCueIdTimeInformation info);
		/// <summary>
		/// Get the colours of a single fixture's memory in the programmer
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		AcwColour GetFixtureLiveColour(int programmerCueId, int fixtureId);
		/// <summary>
		/// Get Colours for all fixtures in programmer and/or a cue
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<Dictionary<int, AcwColour>> GetFixtureColoursAsync(int programmerCueId, List<int> fixtureIds);
		/// <summary>
		/// Get Colour of a single fixture from the cue.
		/// </summary>
		/// <returns>AcwColour instance</returns>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		AcwColour GetFixtureCueColour(int cueId, int fixtureId);
		/// <summary>
		/// All fade settings arrive in one SetPlaybackFadeInformation object, and the call declares
		/// no fault contract.
		/// </summary>
		[OperationContract]
		Task SetPlaybackFadeInfoAsync(SetPlaybackFadeInformation info);
		/// <summary>
		/// Cache value for playback flash level
		/// </summary>
		[OperationContract]
		Task SetPlaybackFlashLevelCache(int playbackId, float flashLevel, AcwOutputStream stream);

		#endregion Cue functions
		/// <summary>
		/// Sets the playback fixture order on a given cue
		/// </summary>
		[OperationContract]
		Task SetCueFixtureOrder(int cueId, IEnumerable<FixtureLocationLite> fixtureOrder);
		/// <summary>
		/// Sets the playback fixture order on many cues
		/// </summary>
		[OperationContract]
		Task SetCueFixtureOrders(IEnumerable<Tuple<int, IEnumerable<FixtureLocationLite>>> cueFixtureOrderMap);
		/// <summary>
		/// Load the global shared file into the fade engine
		/// </summary>
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task LoadGlobalSharedFile(int showFileVersion);
		/// <summary>
		/// The Load members that follow return AcwTransactionData, while the Import members return
		/// a Dictionary&lt;int, List&lt;int&gt;&gt;; callers must handle the two result shapes
		/// differently.
		/// </summary>
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<AcwTransactionData> LoadFixtureFile(string fileName, int showFileVersion);
		/// <summary>
		/// Takes only the show file version, with no file name, unlike LoadFixtureFile.
		/// </summary>
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<AcwTransactionData> LoadOldFixtureCueData( int showFileVersion);
		/// <summary>
		/// Import counterpart of LoadGlobalSharedFile, driven by ImportCuesInformation instead of a
		/// version number.
		/// </summary>
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<Dictionary<int, List<int>>> ImportGlobalSharedFile(ImportCuesInformation importInfo);
		/// <summary>
		/// Same result shape as ImportGlobalSharedFile, with the file name passed as a separate
		/// string.
		/// </summary>
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<Dictionary<int, List<int>>> ImportFixtureFile(string fileName, ImportCuesInformation importInfo);
		/// <summary>
		/// fixtureMappings is an int-to-int dictionary; unlike the other imports, this returns
		/// AcwTransactionData.
		/// </summary>
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<AcwTransactionData> ImportFixtureControlBehaviour(string fileName, int showFileVersion, Dictionary<int, int> fixtureMappings);
		/// <summary>
		/// Import counterpart of LoadOldFixtureCueData, returning the same dictionary shape as the
		/// other imports.
		/// </summary>
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<Dictionary<int, List<int>>> ImportOldFixtureCueData(ImportCuesInformation importInfo);
		#region Stored Cue Interaction
		/// <summary>
		/// copies fixtures from the template files (must be ordered according to addresses)
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task CopyFixtures(IEnumerable<Tuple<int, DmxLineKey>> newFixtures, AcwInternalPaletteInformation sharedPaletteInformation);
		/// <summary>
		/// Returns one AcwRecordMask per int key for the given fixtures in a single cue.
		/// </summary>
		[OperationContract]
		Task<Dictionary<int, AcwRecordMask>> GetFixturesCueTimeGroupsAsync(List<int> fixtureIds, int cueId);
		/// <summary>
		/// Declares no fault contract.
		/// </summary>
		[OperationContract]
		Task UpdateActiveCueSpeedAllFixturesAsync(UpdateActiveCueSpeedInformation info);
		/// <summary>
		/// Adds a palette to the cue
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(AcwProgrammerIdPair))]
		Task<AddPaletteToCueReturnInformation> AddPaletteToCueAsync(AcwTransactionToken token, AddPaletteToCueInformation info);
		/// <summary>
		/// Declares no fault contract, and all options travel in HighlightFixtureInformation.
		/// </summary>
		[OperationContract]
		Task HighlightFixturesAsync(HighlightFixtureInformation info);
		/// <summary>
		/// Takes a transaction token and a palette id pair, and returns no result beyond
		/// completion.
		/// </summary>
		[OperationContract]
		Task AddHighlightOrientationCellControlsAsync(AcwTransactionToken token, AcwPaletteIdPair paletteIds);
		/// <summary>
		/// Forward tracks an island of times on cue information and all cues adds to database if there is information to non existing cueand deletes information with specified greeater return
		/// </summary>
		[OperationContract]
		Task<ForwardTrackingResults> ForwardTrackCues(ForwardTrackingInformation trackingInfo);
		/// <summary>
		/// Takes the same ForwardTrackingInformation as ForwardTrackCues but returns nothing, so
		/// the caller gets no ForwardTrackingResults from it.
		/// </summary>
		[OperationContract]
		Task UpdateCueCalculatedTrackingFlags(ForwardTrackingInformation trackingInfo);
		/// <summary>
		/// Takes a transaction token, unlike SwopPlaybacksOut below, which takes a time stamp and
		/// an output stream.
		/// </summary>
		[OperationContract]
		Task SwopPlayback(AcwTransactionToken token, SwopPlaybackInformation info);
		/// <summary>
		/// On all fixtures, move fading playback to position given, and load off a cue in the target playback
		/// </summary>
		[OperationContract]
		Task<List<int>> SwopPlaybacksOut(TimeSpan timeStamp, List<int> fixtures, int PlaybackId, int CueId, AcwOutputStream stream);
		/// <summary>
		/// SetMasterLevels below takes a sequence of the same SetMasterLevelInformation with one
		/// shared time stamp.
		/// </summary>
		[OperationContract]
		Task SetMasterLevel(TimeSpan timeStamp, SetMasterLevelInformation level);
		/// <summary>
		/// The multiplier is sent as a float; SetBpmMasterMultiplierMode sets the matching bool for
		/// the same AcwMaster.
		/// </summary>
		[OperationContract]
		Task SetBpmMasterMultiplier(AcwMaster master, float multiplier);
		[OperationContract]
		Task SetBpmMasterMultiplierMode(AcwMaster master, bool inMultiplierMode);
		[OperationContract]
		Task SetMasterLevels(TimeSpan timeStamp, IEnumerable<SetMasterLevelInformation> levels);
		/// <summary>
		/// The multiplier is a double here, while the BPM master multiplier above is a float.
		/// </summary>
		[OperationContract]
		Task UpdateCueEffectSpeedMultiplier(int cueId, double multiplier);
		/// <summary>
		/// Each ServiceKnownType entry is a runtime type that a value inside a
		/// TitanProperty&lt;PlaybackCueProperties&gt; may carry, including TimeSpan and the enum
		/// and value types listed. A property whose value is of an unlisted type cannot be sent, so
		/// a new property type needs a new entry here.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(PlaybackCueProperties))]
		[ServiceKnownType(typeof(AcwTimeSpan))]
		[ServiceKnownType(typeof(AcwColour))]
		[ServiceKnownType(typeof(TimeSpan))]
		[ServiceKnownType(typeof(AcwCueMode))]
		[ServiceKnownType(typeof(AcwRecordMask))]
		[ServiceKnownType(typeof(AcwChasePlayOrder))]
		[ServiceKnownType(typeof(AcwChaseGlobalLink))]
		[ServiceKnownType(typeof(AcwUserNumber))]
		[ServiceKnownType(typeof(AcwCueListFaderControl))]
		[ServiceKnownType(typeof(AcwPaletteMode))]
		[ServiceKnownType(typeof(AcwPlaybackType))]
		[ServiceKnownType(typeof(AcwClientId))]
		[ServiceKnownType(typeof(AcwLinkType))]
		[ServiceKnownType(typeof(AcwXFadeType))]
		[ServiceKnownType(typeof(AcwControlSource))]
		[ServiceKnownType(typeof(AcwFrameRate))]
		[ServiceKnownType(typeof(AcwShapeSizePlaybackOption))]
		[ServiceKnownType(typeof(AcwFixtureLocation))]
		[ServiceKnownType(typeof(AcwTrackingType))]
		[ServiceKnownType(typeof(AcwMoveInDarkMode))]
		[ServiceKnownType(typeof(AutoloadInformation))]
		[ServiceKnownType(typeof(AcwOutputStream))]
		Task UpdateFadeProperties(int playbackId, int cueId, IEnumerable<TitanProperty<PlaybackCueProperties>> properties, int timelineId);
		/// <summary>
		/// Attribute order has no effect; this declares only the fixture-not-found fault.
		/// </summary>
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[OperationContract]
		FixtureRoleInformation GetFixtureRoles(List<int> fixtureIds);
		/// <summary>
		/// Returns the full list of fixture ids with no arguments and no fault contract.
		/// </summary>
		[OperationContract]
		List<int> GetAllFixtures();
		/// <summary>
		/// Returns a list of ints, while CopyCuesAsync below takes source-to-destination cue id
		/// pairs and returns nothing.
		/// </summary>
		[OperationContract]
		Task<List<int>> CopyCueAsync(AcwTransactionToken token, CopyCueInformation info);
		/// <summary>
		/// sourceTodestinationCueIds is a sequence of key-value pairs rather than a dictionary, so
		/// it can carry a repeated source or destination id.
		/// </summary>
		[OperationContract]
		Task CopyCuesAsync(AcwTransactionToken token, IEnumerable<KeyValuePair<int, int>> sourceTodestinationCueIds, AcwOverwriteMode overwriteMode, bool copyTrackedValues, IEnumerable<int> previousCueIds, AcwPlaybackType destPlaybackType);
		[OperationContract]
		Task CopyPlaybackCuesFixtureDataAsync(AcwTransactionToken token, CopyPlaybackCuesInformation info);
		/// <summary>
		/// Synchronous and void, so the caller waits until the copy has finished or faulted.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void CopyCueAllFixtures(AcwTransactionToken token, int SourceCueId, int DestCueId, AcwOverwriteMode Mode, AcwPlaybackType DestPlaybackType);
		/// <summary>
		/// Takes three AcwRecordMask values in a row; they are positional and share a type, so
		/// swapping them compiles silently.
		/// </summary>
		[OperationContract]
		Task<AcwPaletteMode> GuessRecordPaletteMode(IEnumerable<int> fixtureIds, AcwProgrammerIdPair programmerIds, AcwRecordMask mask, AcwRecordMask forceGroups, AcwRecordMask aliasControlsGroups);
		/// <summary>
		/// Synchronous with many positional int parameters, so swapped ids compile silently.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		void AddFixtureControlToCue(AcwTransactionToken token, int fixtureId, int CueId, int ControlId, int FunctionId, float fRange, AcwPaletteIdPair paletteIds, AcwControlSource Source, AcwPlaybackType playbackType);
		/// <summary>
		/// The first parameter is a sequence of fixture ids despite its singular name; the result
		/// is a list of ints.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<List<int>> IsPaletteUsedOnFixturesAsync(IEnumerable<int> fixtureId, int nPaletteId, int nProgrammerCueId, bool bCheckPlaybacks);
		/// <summary>
		/// Single-object request returning a bool.
		/// </summary>
		[OperationContract]
		Task<bool> IsPaletteUsedInCueAsync(IsPaletteUsedInCueInformation info);
		/// <summary>
		/// Fires macro from database to given fixture(s)
		/// </summary>
		[OperationContract]
		bool FireMacro(List<int> fixtureIds, string strMacroName, TimeSpan timeStamp);
		/// <summary>
		/// Carries no OperationContract, so WCF leaves it out of the service contract description
		/// and it is not exposed to remote callers.
		/// </summary>
		Task<Dictionary<int, string>> GetAllFixtureControlsInProgrammerAsync(AcwProgrammerIdPair programmerIds, IEnumerable<int> fixtureIds, AcwRecordMask mask);
		/// <summary>
		/// Declares TitanException and TitanFixtureNotFoundException as its typed faults.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		bool IsFixtureUsed(int fixtureId, int cueId);
		/// <summary>
		/// Takes three bool flags and several int ids positionally; the result comes back as one
		/// SetFixtureLevelIfMatchedReturnInformation.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		SetFixtureLevelIfMatchedReturnInformation IsFixtureLevelMatched(bool zeroedSinceClear, int fixtureId, LevelAdjust level, bool presetOnly, int programmerCueId, int presetCueId, int sceneId, AcwOutputStream stream);
		/// <summary>
		/// The group master members that follow all declare the same two typed faults.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task AssignGroupMasterToFixtures(IEnumerable<int> fixtureIds, GroupMasterInfo info);
		/// <summary>
		/// Scoped by the output stream argument as well as the fixture ids.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task ClearGroupMasterTakeOver(IEnumerable<int> fixtureIds, AcwOutputStream stream);
		/// <summary>
		/// SetGroupMasterType, SetGroupMasterScale and RemoveGroupMasterFromFixtures take a
		/// List&lt;int&gt; of fixtures, while the two calls above take an IEnumerable&lt;int&gt;.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task SetGroupMasterType(List<int> fixtureIds, int groupId, AcwGroupMasterType masterType);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task SetGroupMasterScale(List<int> fixtureIds, int groupId, float scale);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task RemoveGroupMasterFromFixtures(List<int> fixtureIds, int groupId);
		/// <summary>
		/// SetFadeTimeOfControl and SetDelayTimeOfControl have the same parameter list apart from
		/// the time value, and both are synchronous void calls.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFadeTimeOfControl(AcwTransactionToken token, int fixtureId, int playbackId, int cueId, int controlId, AcwTimeSpan fadeTime, AcwOutputStream stream, AcwControlSource Source);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetDelayTimeOfControl(AcwTransactionToken token, int fixtureId, int playbackId, int cueId, int controlId, AcwTimeSpan delayTime, AcwOutputStream stream, AcwControlSource Source);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task SetFixtureControlCurrentFunctionValueAsync(AcwTransactionToken token, SetFixtureControlCurrentFunctionValueInformation info);
		/// <summary>
		/// allMustPass and comparison together decide the filter; fixtureIds and cueIds are
		/// sequences of ints that narrow the search.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<int>> GetFixturesByLevel(float level, AcwComparison comparison, bool allMustPass, AcwOutputStream stream, IEnumerable<int> fixtureIds, IEnumerable<int> cueIds);
		/// <summary>
		/// includeOffsets is the only flag; the result is a list of ints for one fixture and
		/// control.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<int> GetFixtureDmxChans(int fixtureId, int controlId, bool includeOffsets);
		/// <summary>
		/// Returns one AttributeTimes for the given cue, fixture and record mask group.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		AttributeTimes GetFixtureControlGroupAttributeTime(int cueId, int fixtureId, AcwRecordMask group);
		/// <summary>
		/// Declares only the fixture-not-found fault; the answer is a bool.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		bool IsParentFixture(int fixtureId);
		/// <summary>
		/// Synchronous and void, taking an output stream and a scene id along with the fixtures.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void FlipFixturePanTilt(AcwTransactionToken token, TimeSpan timeStamp, IEnumerable<int> fixtureIds, AcwProgrammerIdPair programmerIds, AcwOutputStream outputStream, int sceneId);
		/// <summary>
		/// Declares no fault contract.
		/// </summary>
		[OperationContract]
		List<int> GetFixtureControlsRelated(int fixtureId, int controlId);
		/// <summary>
		/// dmxAddr is a plain int; the call is synchronous and void.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void RemoveDmxFromFixtureControl(AcwTransactionToken token, int fixtureId, int controlId, int dmxAddr);
		/// <summary>
		/// Returns a HashSet&lt;int&gt;, so the ids in the result are distinct.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<HashSet<int>> RemovePaletteFromFixtureCues(AcwTransactionToken token, int paletteCueId);
		/// <summary>
		/// Takes the complete set of palette cue ids as a HashSet&lt;int&gt;.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task RemoveUnusedPalettesFromFixtureCues(HashSet<int> allPaletteCueIds);
		/// <summary>
		/// Per-fixture query returning a list of cue ids.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		List<int> GetFixtureCues(int fixtureId);
		/// <summary>
		/// GetFixturesInCueAboveLevel and GetFixturesInCuesAboveLevel below add a float level, and
		/// the plural version takes several cues and the forMoveInDark flag.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<List<int>> GetFixturesInCue(int cueId, AcwRecordMask mask);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<List<int>> GetFixturesInCueAboveLevel(int cueId, AcwRecordMask mask, float level);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<FixturesInCuesAboveLevelReturnInformation> GetFixturesInCuesAboveLevel(IEnumerable<int> cueIds, AcwRecordMask mask, float level, bool forMoveInDark);
		/// <summary>
		/// All inputs and outputs are wrapped in CleanShowFromOldVersionInformation and
		/// CleanShowFromOldVersionResult.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<CleanShowFromOldVersionResult> CleanShowFromOldVersion(CleanShowFromOldVersionInformation info);
		/// <summary>
		/// Takes three int sequences and a show file version.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task RemoveUnknownGraphicReferences(IEnumerable<int> validgraphicIds, IEnumerable<int> fixturesToCheck, IEnumerable<int> fixtureTypesToCheck, int showFileVersion);
		/// <summary>
		/// Takes the same RecordInformation as RecordCue and lists the same AcwProgrammerIdPair
		/// known type.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(AcwProgrammerIdPair))]
		Task<IEnumerable<int>> IncludeFixtures(RecordInformation recordInfo);
		/// <summary>
		/// The switch-off and switch-on members all return pairs of an int and an AcwPlaybackType.
		/// Only the two switch-off members declare TitanException; the switch-on members declare
		/// only the fixture-not-found fault.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<KeyValuePair<int, AcwPlaybackType>>> SwitchOffCueFixturesMask(AcwTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, AcwRecordMask Mask, AcwPlaybackType playbackType, int sceneId, AcwOutputStream stream);
		/// <summary>
		/// setOff is sent next to the property to switch; the two switch-on members mirror this
		/// shape with setOn.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<KeyValuePair<int, AcwPlaybackType>>> SwitchOffCueFixturesControlProperty(AcwTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, int controlId, CueControlLink.AcwCueControlProperty cueControlPropertyToOff, AcwPlaybackType playbackType, int sceneId, bool setOff, AcwOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<IEnumerable<KeyValuePair<int, AcwPlaybackType>>> SwitchOnCueFixturesMask(AcwTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, AcwRecordMask onMask, AcwPlaybackType playbackType, int sceneId, AcwOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<IEnumerable<KeyValuePair<int, AcwPlaybackType>>> SwitchOnCueFixturesControlProperty(AcwTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, int controlId, CueControlLink.AcwCueControlProperty cueControlPropertyToOn, AcwPlaybackType playbackType, int sceneId, bool setOn, AcwOutputStream stream);
		/// <summary>
		/// Synchronous and returns the same pair shape as the switch members, for a batch of
		/// SetCueControlInformation updates.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		IEnumerable<KeyValuePair<int, AcwPlaybackType>> SetFixtureControlInformation(AcwTransactionToken token, TimeSpan timeStamp, IEnumerable<SetCueControlInformation> controlUpdates, AcwOutputStream stream);
		/// <summary>
		/// addPowerOnValues is a plain bool flag; the result is a bool.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<bool> SetCueControlHardValue(AcwTransactionToken token, int cueId, IEnumerable<int> fixtureIds, int controlId, bool addPowerOnValues, AcwPlaybackType playbackType);
		/// <summary>
		/// The List&lt;FixtureControlPlaybackCueInformation&gt; returned here is the type that
		/// PerformCueUpdate and PerformPaletteUpdate accept.
		/// </summary>
		[OperationContract]
		Task<List<FixtureControlPlaybackCueInformation>> GetAvailableUpdates(IEnumerable<int> fixtures, AcwRecordMask mask);
		/// <summary>
		/// Synchronous and void, so the caller waits until the update has finished or faulted.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void PerformCueUpdate(AcwTransactionToken token, int ProgrammerCueId, List<FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask);
		/// <summary>
		/// Takes a batch of AttributeTimes with one output stream and one source for the whole
		/// batch.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetFixtureControlTimes(AcwTransactionToken token, IEnumerable<AttributeTimes> times, AcwOutputStream stream, AcwControlSource Source);
		/// <summary>
		/// Fifteen positional parameters, including three adjacent AcwRecordMask values and several
		/// bools. Misordered arguments of the same type compile and are sent unchanged.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		SharedPaletteInformation CreateSharedPalette(AcwTransactionToken token, TimeSpan timeStamp, AcwProgrammerIdPair programmerIds, int nMasterFixId, AcwPlaybackIdPair paletteIds, AcwRecordMask ControlGroup, AcwRecordMask ControlGroupMask, AcwRecordMask aliasControlsGroups, bool bAutoUpdatePlaybackPalettes, bool recordPlaybackCueReferences, AcwOverwriteMode overwriteMode, bool recordPaletteReferences, int nSceneId, bool nOverwriteGlobal, List<CopyPaletteShapeFixtureInformation> shapeList);
		/// <summary>
		/// Shares List&lt;CopyPaletteShapeFixtureInformation&gt; with the last parameter of
		/// CreateSharedPalette.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task MergePaletteShapes(AcwTransactionToken token, List<CopyPaletteShapeFixtureInformation> shapeInfo);
		/// <summary>
		/// mode is a string and personalityVersion an int, passed with the dummy id and shared
		/// palette information.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task PatchDummyFixture(int typeId, string mode, int dummyId, int personalityVersion, AcwInternalPaletteInformation sharedPaletteInformation);
		/// <summary>
		/// Returns a list of ints and declares no fault contract.
		/// </summary>
		[OperationContract]
		List<int> GetDummyFixtures();
		/// <summary>
		/// Takes a sequence of SharedPaletteInformation, the type CreateSharedPalette returns.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task UpdateSharedAndGlobalPalettes(AcwTransactionToken token, TimeSpan timeStamp, IEnumerable<SharedPaletteInformation> shared);
		/// <summary>
		/// Returns a list of ControlValues for one fixture, filtered by mask and programmer cue id.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		List<ControlValues> GetCurrentControlValues(int fixtureId, AcwRecordMask Mask, int programmerCueId);
		/// <summary>
		/// Synchronous; takes the list produced by GetAvailableUpdates together with two cue ids.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void PerformPaletteUpdate(AcwTransactionToken token, List<FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask, int TempCueId, int nProgramCueId);
		/// <summary>
		/// Three bool flags follow the fixture list; they are positional and share a type.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		void DeleteFixtures(AcwTransactionToken token, List<int> fixtureIds, bool deleteSubFixtures, bool checkForTypesOnAllNodes, bool retainType);
		/// <summary>
		/// Synchronous and void.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RemoveSharedCue(AcwTransactionToken token, TimeSpan timeStamp, int cueId);
		/// <summary>
		/// Parameterless; declares both general and fixture-not-found faults.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		FixtureInformation GetGlobalFixtureInformation();
		/// <summary>
		/// The preset cue id and the cue id are both ints next to each other, so their order
		/// matters.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task CopyPresetLevels(AcwTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, int presetCueId, IEnumerable<int> fixtures);
		/// <summary>
		/// Takes separate fixture and control lists with a palette id pair, a scene and a stream.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task LocateFixtureControl(int programmerCueId, AcwPaletteIdPair locatePaletteIds, List<int> fixtures, List<int> controls, int sceneId, AcwOutputStream stream);
		/// <summary>
		/// Returns the fixtures for a palette id pair; GetNormalPaletteFixtures below has the same
		/// shape.
		/// </summary>
		[OperationContract]
		List<int> GetSharedPaletteFixtures(AcwPaletteIdPair paletteIds);
		[OperationContract]
		bool DoesPaletteHaveGlobalInformation(AcwPaletteIdPair paletteIds);
		[OperationContract]
		List<int> GetNormalPaletteFixtures(AcwPaletteIdPair paletteIds);
		/// <summary>
		/// isLocalNode is sent as a separate bool rather than inside GetPaletteCueInformation.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<PaletteCueInformation> GetPaletteCueInformationAsync(GetPaletteCueInformation info, bool isLocalNode);
		/// <summary>
		/// The per-fixture and global control information members come in pairs; the global
		/// versions drop the fixture id.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlInformation> GetFixtureControlsInformation(int fixtureId, AcwRecordMask group);
		/// <summary>
		/// Takes fixtures and returns one AcwRecordMask for all of them.
		/// </summary>
		[OperationContract]
		AcwRecordMask GetAvailableFixtureControlGroups(IEnumerable<int> fixtures);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlInformation> GetGlobalFixtureControlsInformation(AcwRecordMask group);
		/// <summary>
		/// Declares three typed faults, so missing fixtures and missing controls arrive as
		/// different detail types.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanControlNotFoundException))]
		FixtureControlInformation GetFixtureControlInformation(int fixtureId, int controlId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanControlNotFoundException))]
		FixtureControlInformation GetGlobalFixtureControlInformation(int controlId);
		/// <summary>
		/// Synchronous; the mapping dictionary is keyed by AcwExchangeNameInformation with string
		/// values.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<SharedPaletteInformation> ExchangeDummyFixtures(IEnumerable<int> sourceDummyIds, int targetDummyId, Dictionary<AcwExchangeNameInformation, string> mappingFiles);
		/// <summary>
		/// mappingFileXml is passed as a string.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<IEnumerable<int>> UpdateExchangeCues(IEnumerable<int> fixtureIds, AcwExchangeNameInformation exchange, string mappingFileXml);
		/// <summary>
		/// Returns the generic AcwTransactionData&lt;AcwExchangesFixedPoints&gt; rather than the
		/// plain AcwTransactionData used elsewhere.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<AcwTransactionData<AcwExchangesFixedPoints>> ExchangeFixtures(IEnumerable<ExchangeFixtureInformation> fixtures, int destinationTypeId, int destinationDummyId, Dictionary<AcwExchangeNameInformation, string> mappingFiles);
		/// <summary>
		/// Takes a list of ImportExchangeFixtureInformation and returns nothing.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task ExchangeCue(List<ImportExchangeFixtureInformation> importInfo);
		/// <summary>
		/// Returns an int after mapping the original id to the new id.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		int SetFixtureId(AcwTransactionToken token, int originalFixtureId, int newFixtureId);
		/// <summary>
		/// The personality arrives as an XML string along with the dummy fixture map and the
		/// palette information.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<AcwTransactionData> UpdatePersonality(AcwTransactionToken token, int fixtureTypeId, string newPersonalityXmlString, UpdatePersonalityDummyFixtureMap dummyFixtureIds, IEnumerable<ExchangeFixtureInformation> fixtures, AcwInternalPaletteInformation paletteIds);
		/// <summary>
		/// RefreshFixturesDMX below does the same for a given set of fixtures.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task RefreshAllFixturesDMX();
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task RefreshFixturesDMX(IEnumerable<int> fixturesToRefresh);
		/// <summary>
		/// These six cue-control members are the only ones in the contract that declare
		/// TitanCueNotFoundException, so a missing cue has its own fault detail only here.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		PlaybackCueControlInformation GetCueControlInformation(int cueId, int fixtureId, int controlId);
		/// <summary>
		/// calculatedMode selects which tracking mode is returned.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		AcwTrackingType GetCueControlTrackingMode(int cueId, int fixtureId, int controlId, bool calculatedMode);
		/// <summary>
		/// Bool result for one cue, fixture and control.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		bool DoesCueControlHaveValue(int cueId, int fixtureId, int controlId);
		/// <summary>
		/// Returns a list of information for the given fixtures in one cue, filtered by attribute
		/// group.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<List<PlaybackCueControlInformation>> GetCueControlInformationForFixtures(int cueId, IEnumerable<int> fixtureIds, AcwRecordMask attributeGroup);
		/// <summary>
		/// Returns a dictionary keyed by int, each entry holding a list of
		/// ControlTrackingInformation.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<Dictionary<int, List<ControlTrackingInformation>>> GetCueControlTrackingInformation(IEnumerable<int> cueIds, IEnumerable<int> fixtureIds);
		/// <summary>
		/// Returns the palettes for the given fixtures in one cue.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<List<PlaybackCueControlPalettes>> GetCueControlPalettesForFixtures(int cueId, IEnumerable<int> fixtureIds);
		/// <summary>
		/// UseCurrentControlCondition plays the role that filterByCondition plays in
		/// GetFixtureControlFunctions, but for all controls of one fixture.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlFunctionsList> GetFixtureControlFunctionsAll(int FixtureId, bool UseCurrentControlCondition);
		/// <summary>
		/// parentAngle is a float passed with the fixture id; the result maps an int key to a
		/// location.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Dictionary<int, AcwFixtureLocation> GetFixtureCellLocations(int fixtureId, float parentAngle);
		/// <summary>
		/// oldId and newId are both ints after the playback id, so their order decides the result.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetCueId(AcwTransactionToken token, int playbackId, int oldId, int newId);
		/// <summary>
		/// Returns a list of AttributeTimes for one cue and control across the given fixtures.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<AttributeTimes> GetFixtureControlTimesAll(int cueId, IEnumerable<int> fixtures, int controlId);
		/// <summary>
		/// The curve is sent as a string; LoadCurvesAsync at the top of the contract loads curve
		/// XML as a stream.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<AcwTransactionData> SetFixtureControlCurve(List<int> fixtureIds, int controlId, string curve);
		/// <summary>
		/// upperLimit chooses which limit is changed in this and the next two members.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<AcwTransactionData> SetFixtureControlLimitToCurrent(List<int> fixtureIds, int controlId, bool upperLimit);
		/// <summary>
		/// limitValue is a float and is the only parameter not shared with
		/// SetFixtureControlLimitToCurrent.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<AcwTransactionData> SetFixtureControlLimit(List<int> fixtureIds, int controlId, bool upperLimit, float limitValue);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<AcwTransactionData> RemoveFixtureControlLimit(List<int> fixtureIds, int controlId, bool upperLimit);
		/// <summary>
		/// Takes control ids as a sequence, while SetControlOffset and RemoveControlOffset below
		/// take a single control id.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<AcwTransactionData> SetControlOffsetToDifferenceFromCueControls(TimeSpan timeStamp, IEnumerable<int> fixtureIds, IEnumerable<int> controlIds, AcwPaletteIdPair paletteIds, AcwProgrammerIdPair programmerIds, int sceneId, AcwOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<AcwTransactionData> SetControlOffset(List<int> fixtureIds, int controlId, float offsetValue);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<AcwTransactionData> RemoveControlOffset(List<int> fixtureIds, int controlId);
		/// <summary>
		/// Read side of ResetFixturesBehaviour below, returning a list of FixtureBehaviour.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<List<FixtureBehaviour>> GetFixturesBehaviour(List<int> fixtureIds);
		/// <summary>
		/// rootBehaviour and controlMask together select what is reset.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<AcwTransactionData> ResetFixturesBehaviour(List<int> fixtureIds, bool rootBehaviour, AcwRecordMask controlMask);
		/// <summary>
		/// Takes a CueIdsBoolData carrying the cue ids and a flag.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task UpdateCachedPaletteReferencePropertyAsync(CueIdsBoolData info);
		/// <summary>
		/// Declares no fault contract.
		/// </summary>
		[OperationContract]
		Task ReleaseBetweenCuesAsync(ReleaseCueInformation info);
		/// <summary>
		/// Synchronous and parameterless, returning a list of performance entries.
		/// </summary>
		[OperationContract]
		List<AcwDfePerformanceEntry> GetPerformanceCounters();
		/// <summary>
		/// paletteGroup is a string; the other ids are ints in a fixed order.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		CreatedPresetPaletteInformation CreatePresetPaletteInformation(AcwTransactionToken token, int fixtureTypeId, int dummyFixtureId, string paletteGroup, int presetPaletteId, int cueId);
		/// <summary>
		/// Takes a programmer cue id along with the fixtures.
		/// </summary>
		[OperationContract]
		Task<List<AcwSharedPaletteFixtureTypeInformation>> GetSharedPaletteFixtureTypesAsync(IEnumerable<int> fixtureIds, int programmerCueId);
		/// <summary>
		/// Returns a dictionary from an int to a list of ints.
		/// </summary>
		[OperationContract]
		Task<Dictionary<int, List<int>>> InitialiseShapeFixturesAsync(InitialiseShapeFixtureInformation info);
		/// <summary>
		/// LoadOldShapeFixturesAsync, RemoveNonExistingShapes and
		/// GetLoadOldShowShapeFixtureProperties take shape or fixture data without a transaction
		/// token.
		/// </summary>
		[OperationContract]
		Task LoadOldShapeFixturesAsync(List<LoadShapeFixtureInformation> shapeFixtureInfo);
		[OperationContract]
		Task RemoveNonExistingShapes(HashSet<int> shapeIds);
		[OperationContract]
		Task<Dictionary<int, LoadShapeFromFixtureOldShowInformation>> GetLoadOldShowShapeFixtureProperties(HashSet<int> shapes);
		/// <summary>
		/// Returns a string per int key.
		/// </summary>
		[OperationContract]
		Task<Dictionary<int, string>> GetAlignDataAsync(GetAlignDataInformation info);
		[OperationContract]
		Task AlignFixturesAsync(AcwTransactionToken token, AlignFixturesInformation info);
		/// <summary>
		/// GetFixtureShapePositionAsync and SetFixtureShapePositionAsync exchange the same
		/// ShapeFixtureControlPositionInformation list, so a value read from one fixture can be
		/// sent back for several.
		/// </summary>
		[OperationContract]
		Task<List<ShapeFixtureControlPositionInformation>> GetFixtureShapePositionAsync(int fixtureId, int cueId, int shapeId);
		[OperationContract]
		Task SetFixtureShapePositionAsync(IEnumerable<int> fixtureIds, int cueId, List<ShapeFixtureControlPositionInformation> shapePositionInfo);
		/// <summary>
		/// Returns a HashSet&lt;int&gt;, so the ids in the result are distinct.
		/// </summary>
		[OperationContract]
		Task<HashSet<int>> CopyShapeFixturesAsync(AcwTransactionToken token, CopyShapeInformation info);
		/// <summary>
		/// The dictionary maps each shape id to the key frame ids to remove.
		/// </summary>
		[OperationContract]
		Task RemoveKeyFramesFromLibraryAsync(Dictionary<int, List<int>> shapeKeyFramesToRemove);
		/// <summary>
		/// StopShapeAsync and FadeOutShapeAsync each take their own information type and return
		/// nothing.
		/// </summary>
		[OperationContract]
		Task StopShapeAsync(StopShapeInformation info);
		[OperationContract]
		Task FadeOutShapeAsync(FadeOutShapeInformation info);
		#endregion Stored Cue Interaction


		#region KeyFrame Shape functions

		/// <summary>
		/// The five known types are the KeyFrameTransitionInfo subtypes that can travel in the
		/// tuples. A new transition subtype must be listed here or messages carrying it fail to
		/// serialize.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(BounceTransitionInfo))]
		[ServiceKnownType(typeof(EaseBothKeyFrameTransitionInfo))]
		[ServiceKnownType(typeof(EaseKeyFrameTransitionInfo))]
		[ServiceKnownType(typeof(LinearKeyFrameTransitionInfo))]
		[ServiceKnownType(typeof(ParametricLinearKeyFrameTransitionInfo))]
		Task SynchronizeKeyFrameTransitions(IEnumerable<Tuple<int, KeyFrameTransitionInfo>> transitions);
		/// <summary>
		/// The four known types are the shape info subtypes that can appear inside
		/// ShapeFireInformation, and a new subtype needs an entry here.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(SuperShapeInfo))]
		[ServiceKnownType(typeof(GeneratedShapeInfo))]
		[ServiceKnownType(typeof(KeyFrameShapeInfo))]
		[ServiceKnownType(typeof(BlockShapeInfo))]
		Task CacheFireShapeInformation(Dictionary<int, ShapeFireInformation> shapeFireInfo);
		/// <summary>
		/// The nested dictionary holds a ShapeFixturePositionInfo for each pair of int keys.
		/// </summary>
		[OperationContract]
		Task CacheFireShapeFixtureInformation(Dictionary<int, Dictionary<int, ShapeFixturePositionInfo>> shapeFixtureInfo);
		/// <summary>
		/// Returns a dictionary from an int to a list of ints for one shape type.
		/// </summary>
		[OperationContract]
		Task<Dictionary<int, List<int>>> GetShapeFixtures(AcwShapeType shapeType);
		/// <summary>
		/// UpdateShapeGroupFixtures and DeleteShapeFixtures both return
		/// DeleteShapeFixtureReturnInformation.
		/// </summary>
		[OperationContract]
		Task<DeleteShapeFixtureReturnInformation> UpdateShapeGroupFixtures(AcwTransactionToken token, UpdateShapeGroupInformation updateInfo, TimeSpan timeStamp);
		[OperationContract]
		Task<DeleteShapeFixtureReturnInformation> DeleteShapeFixtures(AcwTransactionToken token, DeleteShapeFixtureInformation info, TimeSpan timeStamp);
		/// <summary>
		/// removeFades and removeFixtureData are adjacent positional bools.
		/// </summary>
		[OperationContract]
		Task DeleteShapes(AcwTransactionToken token, IEnumerable<DeleteShapeInformation> deleteShapeFixtureInfo, TimeSpan timeStamp, bool removeFades, bool removeFixtureData);
		[OperationContract]
		Task DeleteKeyFrameFixtureInformationAsync(AcwTransactionToken token, DeleteShapeInformation info, TimeSpan timeStamp);
		/// <summary>
		/// Synchronous, parameterless and void.
		/// </summary>
		[OperationContract]
		void LoadShapeFile();
		#region Methods for set and get from fixture associated to shape

		/// <summary>
		/// Each known type here is a value type that can travel inside
		/// SetShapeFadePropertyValueInformation, and a new property value type needs an entry.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(AcwShapeSizePlaybackOption))]
		[ServiceKnownType(typeof(SizeOnFaderOption))]
		[ServiceKnownType(typeof(AcwControlSource))]
		[ServiceKnownType(typeof(AcwSpeedSource))]
		[ServiceKnownType(typeof(AcwShapeTaggedProperty))]
		[ServiceKnownType(typeof(AcwRunShapeOnSubFixtures))]
		[ServiceKnownType(typeof(AcwBeatCount))]
		[ServiceKnownType(typeof(AcwMaster))]
		[ServiceKnownType(typeof(AcwPlaybackIdPair))]
		Task SetShapeFadePropertyValueAsync(AcwTransactionToken token, SetShapeFadePropertyValueInformation info);
		/// <summary>
		/// Lists three known types for the property values carried in the list.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(AcwShapeFixtureProperty))]
		[ServiceKnownType(typeof(AcwShapeTaggedProperty))]
		[ServiceKnownType(typeof(AcwRunShapeOnSubFixtures))]
		Task SetShapeFixturePropertyValueAsync(AcwTransactionToken token, List<SetShapeFixturePropertyValueInformation> info);
		/// <summary>
		/// propertyValue is declared object and this operation lists no ServiceKnownType, so only
		/// values whose runtime types the serializer already knows can be sent.
		/// </summary>
		[OperationContract]
		Task SetShapeKeyFrameFixturePropertyValue(AcwTransactionToken token, int shapeId, int keyFrameId, IEnumerable<int> fixtureIds, AcwPlaybackIdPair playbackId, ShapeProperties propertyId, object propertyValue);
		/// <summary>
		/// The original and new shape ids are both ints, so their order matters.
		/// </summary>
		[OperationContract]
		Task ChangeShapeId(AcwTransactionToken token, IEnumerable<int> fixtureIds, AcwPlaybackIdPair playbackId, int originalShapeId, int newShapeId);
		/// <summary>
		/// on is a bool passed after the property to switch.
		/// </summary>
		[OperationContract]
		Task SetShapeFixturePropertyOff(int shapeId, IEnumerable<int> fixtureIds, int cueId, AcwShapeTaggedProperty shapeProperty, bool on);
		/// <summary>
		/// The return type is object, so the runtime type of the value that comes back must be
		/// known to the serializer. AcwShapeTaggedProperty is declared for that reason.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(AcwShapeTaggedProperty))]
		[FaultContract(typeof(TitanException))]
		object GetShapeFixturePropertyValue(GetShapeFixturePropertyValueInformation info);
		/// <summary>
		/// Takes a transaction token and a single information object.
		/// </summary>
		[OperationContract]
		Task ToggleShapeReverseAsync(AcwTransactionToken token, ToggleShapeReverseInformation info);
		/// <summary>
		/// Single-fixture version of GetShapeFixturesInformation below.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		ShapeFixtureInformation GetShapeFixtureInformation(int shapeId, int cueId, int fixtureId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<ShapeFixtureInformation>> GetShapeFixturesInformation(int shapeId, int cueId, IEnumerable<int> fixtureIds);
		/// <summary>
		/// Returns a list of ints for one shape, cue and fixture.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> GetFixtureShapeControls(int shapeId, int cueId, int fixtureId);
		#endregion Methods for set and get from fixture associated to shape
		#region Methods for KeyFrame Manipulation
		/// <summary>
		/// RecordKeyFrameAsync and RecordQuickBuildKeyFrameAsync both list AcwProgrammerIdPair as a
		/// known type and return RecordKeyFrameReturnInformation.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(AcwProgrammerIdPair))]
		[FaultContract(typeof(TitanException))]
		Task<RecordKeyFrameReturnInformation> RecordKeyFrameAsync(AcwTransactionToken token, RecordKeyFrameInformation info);

		[OperationContract]
		[ServiceKnownType(typeof(AcwProgrammerIdPair))]
		[FaultContract(typeof(TitanException))]
		Task<RecordKeyFrameReturnInformation> RecordQuickBuildKeyFrameAsync(AcwTransactionToken token, RecordQuickBuildKeyFrameInformation info);
		/// <summary>
		/// Declares TitanException and returns nothing.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task UpdateKeyFrameStartPositionsAsync(UpdateKeyFrameStartPositionsInfo info);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task SetShapeFixturePositionsAsync(SetShapeFixturePositionsInformation info);
		/// <summary>
		/// Destination ids and stream come first, then the source pair, so destination and source
		/// arguments of the same types can be swapped by mistake.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(AcwProgrammerIdPair))]
		[FaultContract(typeof(TitanException))]
		Task SetPlaybackSourceFadesToDestinationOfOtherPlayback(AcwPlaybackIdPair destinationPlaybackIds, AcwOutputStream destinationStream, AcwPlaybackIdPair sourcePlaybackIds, AcwOutputStream sourceStream);
		/// <summary>
		/// Source comes first and destination second.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task CopyOutputStream(AcwOutputStream source, AcwOutputStream dest);
		/// <summary>
		/// Applies one AcwPlaybackType to every cue id in the sequence.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task SetCuePlaybackType(AcwTransactionToken token, IEnumerable<int> cueIds, AcwPlaybackType type);
		#endregion Methods for KeyFrame Manipulation
		/// <summary>
		/// Returns a list of ints for one shape.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<List<int>> GetShapeFixturesFromNodes(int shapeId);
		#endregion methods for keyframe actions
		#region Methods for SharedPalettes
		/// <summary>
		/// Attaches the transferred database from another fade engine
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void AttachTransferredDatabase();
		/// <summary>
		/// CreateFixtureType and EnsureFixtureTypeExists have the same parameter list, so callers
		/// choose between them by name only.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task CreateFixtureType(int typeId, string personalityXml, string modelName);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task EnsureFixtureTypeExists(int typeId, string personalityXml, string modelName);
		/// <summary>
		/// Loads the database from file. Fails if already loaded Database can be loaded via a file transfer if necessary
		/// </summary>
		/// <returns>A list of duplicate dmx ids that found in the dsb file added.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<int>> LoadDatabase(AcwInternalPaletteInformation sharedPaletteInformation, DatabaseSyncMode syncMode, string ownerDeviceId);

		/// <summary>
		/// Get the number of times the fixture data in the Database has been updated. Used to check if sharing our
		/// cue database is necessary
		/// </summary>
		/// <param name="server">Flag to show that we want the count of the server database - used when detaching or we the
		/// server and client cue data counts are no longer in sync</param>
		/// <returns>number of times fixture data has been updated</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		long GetFixtureCueDatabaseChangeCount(bool server);

		/// <summary>
		/// Mark the given lines as 'processing' i.e. being patched. These fixtures not yet sent to clients due to the need to
		/// report issues to user
		/// </summary>
		/// <param name="lines">DMX lines of fixtures being patched (or for which patch cancelled)</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetProcessingLines(IEnumerable<DmxLineKey> lines, string ownerDeviceId);

		/// <summary>
		/// allMoves maps an int key to a DmxAssignment; movingFixtures is a separate flag, and the
		/// result is a sequence of ints.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<int>> Repatch(Dictionary<int, DmxAssignment> allMoves, bool movingFixtures, AcwInternalPaletteInformation sharedPaletteInformation);
		#endregion Methods for SharedPalettes

		#region Palette actions

		/// <summary>
		/// Takes the time stamp and palette ids and returns nothing.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task CreateInternalPalettes(TimeSpan timeStamp, AcwInternalPaletteInformation paletteIds);
		#endregion Palette actions
		#region Server-Client Communication
		/// <summary>
		/// activeCueIds is sent as a HashSet&lt;int&gt; together with the time stamp.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task KillInactiveCueFades(TimeSpan timeStamp, HashSet<int> activeCueIds);
		/// <summary>
		/// Logs the state of the Otron movement(1 x 1 minor, 1 x 1 major) and the lowest values of any movement currently applied
		/// This helps diagnose if the problem with unreadable blip at start of Otron moves is due to Major/Minor control issues
		/// </summary>
		[OperationContract]
		void LogTestOTronState(int fixtureId, int controlId);

		#endregion Server-Client Communication
		/// <summary>
		/// The new personality arrives as an XML string.
		/// </summary>
		[OperationContract]
		Task AddPersonalityVersion(int fixtureTypeId, string newPersonalityXmlString);
		/// <summary>
		/// The fixture id comes first here, while GetFixtureCueColour takes the cue id first; both
		/// are ints, so swapped arguments compile silently.
		/// </summary>
		[OperationContract]
		AcwColour GetFixtureCueColourCached(int fixtureId, int cueId);
		/// <summary>
		/// Remove the AB/AB+ tracking state if present due to loading super old show file (where state was incorrectly maintained
		/// during patch changes)
		/// </summary>
		[OperationContract]
		Task RemoveABModeState();
		/// <summary>
		/// Takes the time stamp to wait for and completes when the service's task completes.
		/// </summary>
		[OperationContract]
		Task WaitForFadeEngineUpdate(TimeSpan timeStamp);
		/// <summary>
		/// Returns a string output for differences showing one-liners of changes for cue properties
		/// </summary>
		/// <param name="fixtureId">fixture from database to use</param>
		/// <param name="cueId">cue to use</param>
		/// <returns>XML string output from scripting system for display</returns>
		[OperationContract]
		string GetCueXmlString(int fixtureId, int cueId, XmlWriterSettings settings);

		/// <summary>
		/// Returns a string.
		/// </summary>
		[OperationContract]
		Task<string> GetFixtureDbData();

		/// <summary>
		/// The fade time, level, stream, source and time stamp apply to all the given fixtures.
		/// </summary>
		[OperationContract]
		Task FireGroup(IEnumerable<int> fixtureIds, AcwPlaybackIdPair playbackId, TimeSpan fadeTime, float level, AcwOutputStream stream, AcwControlSource source, TimeSpan timeStamp);

		/// <summary>
		/// subfixturesMaskSuperfixture and switchOptionOn are positional bools.
		/// </summary>
		[OperationContract]
		Task RunShapeOnSubFixtures(AcwTransactionToken token, int shapeId, bool switchOptionOn, IEnumerable<AcwFixtureLocation> fixtureLocations, AcwPlaybackIdPair playbackId, TimeSpan timeStamp, bool subfixturesMaskSuperfixture);

		/// <summary>
		/// xFadeOn is a bool among many positional arguments, several of them ints.
		/// </summary>
		[OperationContract]
		Task SetFixtureControlxFade(AcwTransactionToken token, int playbackId, int cueId, AcwPlaybackType playbackType, IEnumerable<int> fixtures, int controlId, bool xFadeOn, AcwOutputStream stream, int sceneId, TimeSpan timeStamp);
		/// <summary>
		/// Level is a float tied to one timeline and one output stream.
		/// </summary>
		[OperationContract]
		Task SetTimelineLevel(int timelineId, AcwOutputStream stream, float level);
		[OperationContract]
		Task SetTimelineOffset(int timelineId, TimeSpan offset);
		/// <summary>
		/// Each timer id maps to a nullable TimeSpan, so null entries are valid.
		/// </summary>
		[OperationContract]
		Task SetTimerSnapShot(Dictionary<int, TimeSpan?> timerSnapShots);
		/// <summary>
		/// Takes timeline ids and palette information and returns nothing.
		/// </summary>
		[OperationContract]
		Task ReleaseTimelines(IEnumerable<int> timelines, AcwInternalPaletteInformation palettes);
		/// <summary>
		/// FillTimelineCache takes cache entries for many timelines at once, while
		/// AddTimelineCacheEntries below takes them for one timeline.
		/// </summary>
		[OperationContract]
		Task FillTimelineCache(Dictionary<int, IEnumerable<TimelineCacheEntry>> timelineCache, IEnumerable<int> fixtures, AcwInternalPaletteInformation palettes);
		[OperationContract]
		Task AddTimelineCacheEntries(int timelineId, IEnumerable<TimelineCacheEntry> timelineCache, IEnumerable<int> fixtures, AcwInternalPaletteInformation palettes);
		/// <summary>
		/// Maps each timeline id to the TimeSpan position to scrub to.
		/// </summary>
		[OperationContract]
		Task ChangeTimelineOutputToScrubPosition(Dictionary<int, TimeSpan> timelinesToScrub);
		/// <summary>
		/// Maps an int key to a SurfaceLayerKey.
		/// </summary>
		[OperationContract]
		Task ReIndexSurfaceLayers(Dictionary<int, SurfaceLayerKey> layerKeyMap);
		/// <summary>
		/// Synchronous and void; the bool turns the cache on or off.
		/// </summary>
		[OperationContract]
		void EnableDmxCache(bool enable);
		/// <summary>
		/// paletteFilter is the only input; the result maps an int to a set of ints.
		/// </summary>
		[OperationContract]
		Task<Dictionary<int, HashSet<int>>> GetCuesUsingPalettes(IEnumerable<int> paletteFilter);
		/// <summary>
		/// Synchronous and void, taking the allowed surfaces as a HashSet&lt;int&gt;.
		/// </summary>
		[OperationContract]
		void SetAllowedSurfaces(HashSet<int> allowedSurfaces);
	}
}
