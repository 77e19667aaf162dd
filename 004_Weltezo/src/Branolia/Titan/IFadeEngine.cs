using Weltezo.Branolia.Ai;
using Weltezo.Branolia.Dfe.Database;
using Weltezo.Branolia.Titan.PixelMapper.Info;
using Weltezo.Branolia.Titan.PixelMapper.Info.Shapes;
using Weltezo.Branolia.Titan.Timeline;
using Weltezo.Branolia.Titan.Timer;
using Weltezo.Branolia.Titan.TrackingData;
using Weltezo.Branolia.Titan.UpdateChainData;
using Weltezo.Branolia.Titan.UpdateMiddlewareChainData;
using Weltezo.Menus.Maths;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;

namespace Weltezo.Branolia.Titan
{
	/// <summary>
	/// WCF service contract for the fade engine; every call to a client goes through the
	/// IFadeEngineTalkback callback contract, so the binding must be a duplex one such as
	/// NetTcpBinding, and a client has to supply a callback instance when it opens the channel.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IFadeEngineTalkback))]
	public interface IFadeEngine : IDfeUndo, IBranoliaServiceKeepAlive
	{
		#region Loading and patching

		/// <summary>
		/// Operations that declare FaultContract can send a typed FaultException&lt;T&gt; to the
		/// client. Any other exception reaches the client as a general fault unless the service is
		/// configured to include exception details.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task SendFixtureControlSubscriptionChange(IEnumerable<int> addedFixtures, IEnumerable<int> removedFixtures);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task DistributeSubscribedFixtures(HashSet<int> allSubscribedFixtures);
		/// <summary>
		/// The Stream parameter means this operation has to travel as a single-body message. With
		/// streamed transfer, a Stream must be the only body parameter, so adding parameters here
		/// would break the contract.
		/// </summary>
		[OperationContract]
		Task LoadCurvesAsync(Stream curveXml);
		[OperationContract]
		bool DoesFixtureExist(int fixtureId);
		[OperationContract]
		bool DoesFixtureCueExist(int fixtureId, int cueId);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		bool DoesFixtureCueControlExist(int fixtureId, int cueId, int controlId);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		bool DoesFadeExist(int fixtureId, int playbackId, int cueId, int controlId, BranoliaOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task PatchFixtures(IEnumerable<PatchFixtureInformation> fixturesToPatch, BranoliaInternalPaletteInformation sharedPaletteInformation);
		[OperationContract]
		Task FireCueAsync(List<FadeInformation> fadeInfoList);
		[OperationContract]
		Task<List<int>> PreloadCue(FadeInformation fade, List<int> fixtures);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanControlNotFoundException))]
		List<ControlFadeInformation> GetControlFades(int fixtureId, int controlId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task FirePaletteAsync(FadeInformation fadeInfo, Dictionary<int, float> fixturePositions);

		#endregion Loading and patching

		#region Fixture Control Information Get Set Methods

		/// <summary>
		/// The ServiceKnownType attributes list the concrete types the value inside TitanProperty
		/// can hold. If a property value of any other runtime type is returned, the
		/// DataContractSerializer fails when it serializes the reply, so every new property value
		/// type has to be added here.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(BranoliaColour))]
		[ServiceKnownType(typeof(BranoliaUserNumber))]
		[ServiceKnownType(typeof(BranoliaFixtureLocation))]
		TitanProperty<FixtureProperties> GetFixtureProperty(int fixtureId, TitanProperty<FixtureProperties> item);
		/// <summary>
		/// Setting a property accepts two more value types than reading one does (DmxAssignment and
		/// a list of them). Any type that can arrive in the value parameter must be listed, or
		/// deserialization of the request fails before the method runs.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(BranoliaColour))]
		[ServiceKnownType(typeof(BranoliaUserNumber))]
		[ServiceKnownType(typeof(BranoliaFixtureLocation))]
		[ServiceKnownType(typeof(DmxAssignment))]
		[ServiceKnownType(typeof(List<DmxAssignment>))]
		void SetFixtureProperty(BranoliaTransactionToken token, int fixtureId, TitanProperty<FixtureProperties> value);

		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		IEnumerable<int> GetFixtureControls(IEnumerable<int> fixtureIds, BranoliaRecordMask mask);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanNotFoundException))]
		[FaultContract(typeof(TitanException))]
		bool GetFixtureControlFrozen(int fixtureId, int controlId);
		/// <summary>
		/// Returns transaction data rather than void, so callers can record the change as one
		/// undoable step through IDfeUndo.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<BranoliaTransactionData> SetFixtureControlFreeze(BranoliaTransactionToken token, List<int> fixtureIds, int controlId, bool frozen);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<BranoliaTransactionData> FreezeFixtures(IEnumerable<int> fixtureIds, bool frozen);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanNotFoundException))]
		[FaultContract(typeof(TitanException))]
		bool GetFixtureControlInvert(int fixtureId, int controlId);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<BranoliaTransactionData> SetFixtureControlInvertAsync(BranoliaTransactionToken token, IEnumerable<int> fixtureIds, int controlId, bool invert);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task SetCueControlEffectBlockedAsync(BranoliaTransactionToken token, SetCueControlEffectBlockedInformation info);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanNotFoundException))]
		[FaultContract(typeof(TitanException))]
		ControlValue GetFixtureControlLevel(int fixtureId, int controlId, BranoliaOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlFunctionInformation> GetFixtureControlFunctions(int fixtureId, int controlId, bool filterByCondition);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		FixtureControlFunctionInformation GetFixtureControlFunction(int fixtureId, int controlId, int functionId);
		[OperationContract]
		Task ApplyFixtureControlTransformsAsync(IEnumerable<BranoliaControlTransform> transforms);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<BranoliaControlTransform> GetFixtureControlTransforms(int fixtureId, int controlId, BranoliaOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		ControlValue GetFixtureControlCueLevel(int cueId, int fixtureId, int controlId, BranoliaOutputStream stream);
		[OperationContract]
		Task SetProgrammerCueControlLevelAsync(SetCueControlLevelInformation info);
		[OperationContract]
		Task SetCueControlLevelAsync(BranoliaTransactionToken token, SetCueControlLevelInformation info);
		/// <summary>
		/// Sets the level of control in programmer. Cell fixtures selected via parent or cells given. 
		/// </summary>
		[OperationContract]
		Task SetProgrammerControlLevelAsync(SetProgrammerControlLevelInformation options);
		/// <summary>
		/// The returned collection contains ids that the tracking mode change affected. The
		/// declared type is ICollection, so it must be something the serializer can handle as a
		/// collection type.
		/// </summary>
		[OperationContract]
		Task<ICollection<int>> SetCueControlTrackingMode(BranoliaTransactionToken token, IEnumerable<CueControlLink> controls, BranoliaTrackingType trackingMode);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(AttributeTime))]
		TitanProperty<BranoliaFixtureCueControlProperties> GetFixtureCueControlProperty(int fixtureId, int cueId, int controlId, TitanProperty<BranoliaFixtureCueControlProperties> item);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<int>> GetCueFixtureControls(IEnumerable<int> fixtureIds, int cueId);
		/// <summary>
		/// Returns the attribute masks given some fixture cells
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<BranoliaRecordMask> GetCueAttributeGroups(int cueId);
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
		[ServiceKnownType(typeof(BranoliaProgrammerIdPair))]
		Task<RecordedCueResults> RecordCue(BranoliaTransactionToken token, RecordInformation recordInfo);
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
		[OperationContract]
		Task LocateFixturesAsync(LocateFixtureInformation options);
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
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<CueMinMaxTimeInformation> GetMinMaxFadeTimesAsync(IEnumerable<int> fixtures, int cueId, TimeSpan cueDelayTime, TimeSpan cueFadeTime);
		/// <summary>
		/// Kill a single playback(playbackId) on all fixtures, or all playbacks on a single fixture (fixtureId must be null)
		/// </summary>
		[OperationContract]
		Task KillPlaybackAllFixturesAsync(KillPlaybackInformation info);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task PrepareForwardTrackedControlsForDeletion(BranoliaTransactionToken token, IEnumerable<int> fixtureIds, int CueId);
		/// <summary>
		/// Prepare Forward Tracked Cue Controls then Dirty States or Remove them entirely.
		/// The controls are forward tracked into all cues that do not already have values
		/// </summary>
		/// <param name="cueControlLookup">the fixtures and controls we need to deal with</param>
		/// <param name="onlyRedundant">Only do this if they are Redundant (not changing at all)</param>
		[OperationContract]
		Task PrepareForwardTrackedCueControlsForDeletion(BranoliaTransactionToken token, Dictionary<int, Dictionary<int, List<int>>> cueControlLookup, bool onlyRedundant);
		/// <summary>
		/// Prepare Forward Tracked Cue Controls then Dirty States or Remove them entirely.
		/// The controls are forward tracked into all cues that do not already have values on all fixtures
		/// </summary>
		[OperationContract]
		Task PrepareForwardTrackedControlsForDeletionAllFixtures(BranoliaTransactionToken token, int CueId);
		/// <summary>
		/// Removes given cue from fixture, and from database if all fixtures are cleared from it
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task RemoveCue(BranoliaTransactionToken token, TimeSpan timeStamp, IEnumerable<int> fixtureIds, int cueId, bool deleteCue);
		/// <summary>
		/// Removes the given control state(s) from multiple or all fixtures
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task RemoveCueControls(BranoliaTransactionToken token, TimeSpan timeStamp, Dictionary<int, Dictionary<int, List<int>>> cueControlsToDelete, bool onlyRedundant);
		/// <summary>
		/// Removes given cue from ALL fixtures, and from database
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task RemoveCueAllFixtures(BranoliaTransactionToken token, TimeSpan timeStamp, int cueId, bool deleteCue);

		/// <summary>
		/// removingAllPlaybackCues tells the service that the whole playback is being emptied, so
		/// work on each cue can be scoped to that case.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task RemoveCuesAllFixtures(BranoliaTransactionToken token, TimeSpan timeStamp, IEnumerable<int> cueIds, bool removingAllPlaybackCues);
		/// <summary>
		/// Adds a value (fRateStep) to the control functionId in a cue
		/// </summary>
		[OperationContract]
		Task IncrementFixtureControlValueAsync(IncrementFixtureControlValueInformation info);
		/// <summary>
		/// Fades are stacked per output; this operation moves the given playback cue's fade to the
		/// top so that it wins over lower entries. timeStamp gives the point on the engine clock
		/// where the move takes place.
		/// </summary>
		[OperationContract]
		Task MoveFadeToTopOfStack(int playbackId, int cueId, ObvolinTimeStamp timeStamp);
		[OperationContract]
		Task UpdateCueSourceAllFixtures(int playbackId, int cueId, BranoliaControlSource source, bool remove, TimeSpan timeStamp, int? newTimelineId);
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
		/// When enable is true the engine clock is driven by serverTick instead of real time.
		/// AdvanceFade and AdvanceTime then step the clock forward by hand.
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
		/// Sends notifications that have been queued; a test or a manual-timer client calls this
		/// after advancing time so the callbacks go out.
		/// </summary>
		[OperationContract]
		void ProcessNotifications();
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
		BranoliaColour GetFixtureLiveColour(int programmerCueId, int fixtureId);
		/// <summary>
		/// Get Colours for all fixtures in programmer and/or a cue
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<Dictionary<int, BranoliaColour>> GetFixtureColoursAsync(int programmerCueId, List<int> fixtureIds);
		/// <summary>
		/// Get Colour of a single fixture from the cue.
		/// </summary>
		/// <returns>BranoliaColour instance</returns>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		BranoliaColour GetFixtureCueColour(int cueId, int fixtureId);
		[OperationContract]
		Task SetPlaybackFadeInfoAsync(SetPlaybackFadeInformation info);
		/// <summary>
		/// Cache value for playback flash level
		/// </summary>
		[OperationContract]
		Task SetPlaybackFlashLevelCache(int playbackId, float flashLevel, BranoliaOutputStream stream);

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
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<BranoliaTransactionData> LoadFixtureFile(string fileName, int showFileVersion);
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<BranoliaTransactionData> LoadOldFixtureCueData( int showFileVersion);
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<Dictionary<int, List<int>>> ImportGlobalSharedFile(ImportCuesInformation importInfo);
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<Dictionary<int, List<int>>> ImportFixtureFile(string fileName, ImportCuesInformation importInfo);
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<BranoliaTransactionData> ImportFixtureControlBehaviour(string fileName, int showFileVersion, Dictionary<int, int> fixtureMappings);
		[FaultContract(typeof(TitanException))]
		[OperationContract]
		Task<Dictionary<int, List<int>>> ImportOldFixtureCueData(ImportCuesInformation importInfo);
		#region Stored Cue Interaction
		/// <summary>
		/// copies fixtures from the template files (must be ordered according to addresses)
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task CopyFixtures(IEnumerable<Tuple<int, DmxLineKey>> newFixtures, BranoliaInternalPaletteInformation sharedPaletteInformation);
		[OperationContract]
		Task<Dictionary<int, BranoliaRecordMask>> GetFixturesCueTimeGroupsAsync(List<int> fixtureIds, int cueId);
		[OperationContract]
		Task UpdateActiveCueSpeedAllFixturesAsync(UpdateActiveCueSpeedInformation info);
		/// <summary>
		/// Adds a palette to the cue
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(BranoliaProgrammerIdPair))]
		Task<AddPaletteToCueReturnInformation> AddPaletteToCueAsync(BranoliaTransactionToken token, AddPaletteToCueInformation info);
		[OperationContract]
		Task HighlightFixturesAsync(HighlightFixtureInformation info);
		[OperationContract]
		Task AddHighlightOrientationCellControlsAsync(BranoliaTransactionToken token, BranoliaPaletteIdPair paletteIds);
		/// <summary>
		/// Forward tracks an island of times on cue information and all cues adds to database if there is information to non existing cueand deletes information with specified greeater return
		/// </summary>
		[OperationContract]
		Task<ForwardTrackingResults> ForwardTrackCues(ForwardTrackingInformation trackingInfo);
		[OperationContract]
		Task UpdateCueCalculatedTrackingFlags(ForwardTrackingInformation trackingInfo);
		[OperationContract]
		Task SwopPlayback(BranoliaTransactionToken token, SwopPlaybackInformation info);
		/// <summary>
		/// On all fixtures, move fading playback to position given, and load off a cue in the target playback
		/// </summary>
		[OperationContract]
		Task<List<int>> SwopPlaybacksOut(TimeSpan timeStamp, List<int> fixtures, int PlaybackId, int CueId, BranoliaOutputStream stream);
		[OperationContract]
		Task SetMasterLevel(TimeSpan timeStamp, SetMasterLevelInformation level);
		[OperationContract]
		Task SetBpmMasterMultiplier(BranoliaMaster master, float multiplier);
		[OperationContract]
		Task SetBpmMasterMultiplierMode(BranoliaMaster master, bool inMultiplierMode);
		[OperationContract]
		Task SetMasterLevels(TimeSpan timeStamp, IEnumerable<SetMasterLevelInformation> levels);
		[OperationContract]
		Task UpdateCueEffectSpeedMultiplier(int cueId, double multiplier);
		/// <summary>
		/// Every runtime type that may appear in a PlaybackCueProperties value has to be listed
		/// here, TimeSpan and enum types included, because the value travels as a loosely typed
		/// property over the wire. A type missing from this list makes the call fail in
		/// serialization.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(PlaybackCueProperties))]
		[ServiceKnownType(typeof(BranoliaTimeSpan))]
		[ServiceKnownType(typeof(BranoliaColour))]
		[ServiceKnownType(typeof(TimeSpan))]
		[ServiceKnownType(typeof(BranoliaCueMode))]
		[ServiceKnownType(typeof(BranoliaRecordMask))]
		[ServiceKnownType(typeof(BranoliaChasePlayOrder))]
		[ServiceKnownType(typeof(BranoliaChaseGlobalLink))]
		[ServiceKnownType(typeof(BranoliaUserNumber))]
		[ServiceKnownType(typeof(BranoliaCueListFaderControl))]
		[ServiceKnownType(typeof(BranoliaPaletteMode))]
		[ServiceKnownType(typeof(BranoliaPlaybackType))]
		[ServiceKnownType(typeof(BranoliaClientId))]
		[ServiceKnownType(typeof(BranoliaLinkType))]
		[ServiceKnownType(typeof(BranoliaXFadeType))]
		[ServiceKnownType(typeof(BranoliaControlSource))]
		[ServiceKnownType(typeof(BranoliaFrameRate))]
		[ServiceKnownType(typeof(BranoliaShapeSizePlaybackOption))]
		[ServiceKnownType(typeof(BranoliaFixtureLocation))]
		[ServiceKnownType(typeof(BranoliaTrackingType))]
		[ServiceKnownType(typeof(BranoliaMoveInDarkMode))]
		[ServiceKnownType(typeof(AutoloadInformation))]
		[ServiceKnownType(typeof(BranoliaOutputStream))]
		Task UpdateFadeProperties(int playbackId, int cueId, IEnumerable<TitanProperty<PlaybackCueProperties>> properties, int timelineId);
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[OperationContract]
		FixtureRoleInformation GetFixtureRoles(List<int> fixtureIds);
		/// <summary>
		/// Returns every patched fixture id; on a large show this can be a large message, so the
		/// binding's maxReceivedMessageSize has to allow for it.
		/// </summary>
		[OperationContract]
		List<int> GetAllFixtures();
		[OperationContract]
		Task<List<int>> CopyCueAsync(BranoliaTransactionToken token, CopyCueInformation info);
		[OperationContract]
		Task CopyCuesAsync(BranoliaTransactionToken token, IEnumerable<KeyValuePair<int, int>> sourceTodestinationCueIds, BranoliaOverwriteMode overwriteMode, bool copyTrackedValues, IEnumerable<int> previousCueIds, BranoliaPlaybackType destPlaybackType);
		[OperationContract]
		Task CopyPlaybackCuesFixtureDataAsync(BranoliaTransactionToken token, CopyPlaybackCuesInformation info);
		/// <summary>
		/// Synchronous, unlike CopyCueAsync, so the client waits while the copy runs across every
		/// fixture.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void CopyCueAllFixtures(BranoliaTransactionToken token, int SourceCueId, int DestCueId, BranoliaOverwriteMode Mode, BranoliaPlaybackType DestPlaybackType);
		[OperationContract]
		Task<BranoliaPaletteMode> GuessRecordPaletteMode(IEnumerable<int> fixtureIds, BranoliaProgrammerIdPair programmerIds, BranoliaRecordMask mask, BranoliaRecordMask forceGroups, BranoliaRecordMask aliasControlsGroups);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		void AddFixtureControlToCue(BranoliaTransactionToken token, int fixtureId, int CueId, int ControlId, int FunctionId, float fRange, BranoliaPaletteIdPair paletteIds, BranoliaControlSource Source, BranoliaPlaybackType playbackType);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<List<int>> IsPaletteUsedOnFixturesAsync(IEnumerable<int> fixtureId, int nPaletteId, int nProgrammerCueId, bool bCheckPlaybacks);
		[OperationContract]
		Task<bool> IsPaletteUsedInCueAsync(IsPaletteUsedInCueInformation info);
		/// <summary>
		/// Fires macro from database to given fixture(s)
		/// </summary>
		[OperationContract]
		bool FireMacro(List<int> fixtureIds, string strMacroName, TimeSpan timeStamp);
		/// <summary>
		/// This method has no OperationContract attribute, so WCF does not expose it on the
		/// service; a client proxy built from this contract will not contain it.
		/// </summary>
		Task<Dictionary<int, string>> GetAllFixtureControlsInProgrammerAsync(BranoliaProgrammerIdPair programmerIds, IEnumerable<int> fixtureIds, BranoliaRecordMask mask);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		bool IsFixtureUsed(int fixtureId, int cueId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		SetFixtureLevelIfMatchedReturnInformation IsFixtureLevelMatched(bool zeroedSinceClear, int fixtureId, LevelAdjust level, bool presetOnly, int programmerCueId, int presetCueId, int sceneId, BranoliaOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task AssignGroupMasterToFixtures(IEnumerable<int> fixtureIds, GroupMasterInfo info);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task ClearGroupMasterTakeOver(IEnumerable<int> fixtureIds, BranoliaOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task SetGroupMasterType(List<int> fixtureIds, int groupId, BranoliaGroupMasterType masterType);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task SetGroupMasterScale(List<int> fixtureIds, int groupId, float scale);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task RemoveGroupMasterFromFixtures(List<int> fixtureIds, int groupId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetFadeTimeOfControl(BranoliaTransactionToken token, int fixtureId, int playbackId, int cueId, int controlId, BranoliaTimeSpan fadeTime, BranoliaOutputStream stream, BranoliaControlSource Source);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetDelayTimeOfControl(BranoliaTransactionToken token, int fixtureId, int playbackId, int cueId, int controlId, BranoliaTimeSpan delayTime, BranoliaOutputStream stream, BranoliaControlSource Source);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task SetFixtureControlCurrentFunctionValueAsync(BranoliaTransactionToken token, SetFixtureControlCurrentFunctionValueInformation info);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<int>> GetFixturesByLevel(float level, BranoliaComparison comparison, bool allMustPass, BranoliaOutputStream stream, IEnumerable<int> fixtureIds, IEnumerable<int> cueIds);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<int> GetFixtureDmxChans(int fixtureId, int controlId, bool includeOffsets);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		AttributeTimes GetFixtureControlGroupAttributeTime(int cueId, int fixtureId, BranoliaRecordMask group);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		bool IsParentFixture(int fixtureId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void FlipFixturePanTilt(BranoliaTransactionToken token, TimeSpan timeStamp, IEnumerable<int> fixtureIds, BranoliaProgrammerIdPair programmerIds, BranoliaOutputStream outputStream, int sceneId);
		[OperationContract]
		List<int> GetFixtureControlsRelated(int fixtureId, int controlId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void RemoveDmxFromFixtureControl(BranoliaTransactionToken token, int fixtureId, int controlId, int dmxAddr);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<HashSet<int>> RemovePaletteFromFixtureCues(BranoliaTransactionToken token, int paletteCueId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task RemoveUnusedPalettesFromFixtureCues(HashSet<int> allPaletteCueIds);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		List<int> GetFixtureCues(int fixtureId);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<List<int>> GetFixturesInCue(int cueId, BranoliaRecordMask mask);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<List<int>> GetFixturesInCueAboveLevel(int cueId, BranoliaRecordMask mask, float level);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<FixturesInCuesAboveLevelReturnInformation> GetFixturesInCuesAboveLevel(IEnumerable<int> cueIds, BranoliaRecordMask mask, float level, bool forMoveInDark);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<CleanShowFromOldVersionResult> CleanShowFromOldVersion(CleanShowFromOldVersionInformation info);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task RemoveUnknownGraphicReferences(IEnumerable<int> validgraphicIds, IEnumerable<int> fixturesToCheck, IEnumerable<int> fixtureTypesToCheck, int showFileVersion);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		[ServiceKnownType(typeof(BranoliaProgrammerIdPair))]
		Task<IEnumerable<int>> IncludeFixtures(RecordInformation recordInfo);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<KeyValuePair<int, BranoliaPlaybackType>>> SwitchOffCueFixturesMask(BranoliaTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, BranoliaRecordMask Mask, BranoliaPlaybackType playbackType, int sceneId, BranoliaOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<KeyValuePair<int, BranoliaPlaybackType>>> SwitchOffCueFixturesControlProperty(BranoliaTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, int controlId, CueControlLink.BranoliaCueControlProperty cueControlPropertyToOff, BranoliaPlaybackType playbackType, int sceneId, bool setOff, BranoliaOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<IEnumerable<KeyValuePair<int, BranoliaPlaybackType>>> SwitchOnCueFixturesMask(BranoliaTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, BranoliaRecordMask onMask, BranoliaPlaybackType playbackType, int sceneId, BranoliaOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<IEnumerable<KeyValuePair<int, BranoliaPlaybackType>>> SwitchOnCueFixturesControlProperty(BranoliaTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, List<int> fixtures, int controlId, CueControlLink.BranoliaCueControlProperty cueControlPropertyToOn, BranoliaPlaybackType playbackType, int sceneId, bool setOn, BranoliaOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		IEnumerable<KeyValuePair<int, BranoliaPlaybackType>> SetFixtureControlInformation(BranoliaTransactionToken token, TimeSpan timeStamp, IEnumerable<SetCueControlInformation> controlUpdates, BranoliaOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<bool> SetCueControlHardValue(BranoliaTransactionToken token, int cueId, IEnumerable<int> fixtureIds, int controlId, bool addPowerOnValues, BranoliaPlaybackType playbackType);
		[OperationContract]
		Task<List<FixtureControlPlaybackCueInformation>> GetAvailableUpdates(IEnumerable<int> fixtures, BranoliaRecordMask mask);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void PerformCueUpdate(BranoliaTransactionToken token, int ProgrammerCueId, List<FixtureControlPlaybackCueInformation> fixtureControlCues, BranoliaRecordMask mask);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetFixtureControlTimes(BranoliaTransactionToken token, IEnumerable<AttributeTimes> times, BranoliaOutputStream stream, BranoliaControlSource Source);
		/// <summary>
		/// Many positional flags: arguments must be passed in the order declared. Reordering
		/// parameters breaks existing proxies, because WCF binds parameters by name and position in
		/// the message.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		SharedPaletteInformation CreateSharedPalette(BranoliaTransactionToken token, TimeSpan timeStamp, BranoliaProgrammerIdPair programmerIds, int nMasterFixId, BranoliaPlaybackIdPair paletteIds, BranoliaRecordMask ControlGroup, BranoliaRecordMask ControlGroupMask, BranoliaRecordMask aliasControlsGroups, bool bAutoUpdatePlaybackPalettes, bool recordPlaybackCueReferences, BranoliaOverwriteMode overwriteMode, bool recordPaletteReferences, int nSceneId, bool nOverwriteGlobal, List<CopyPaletteShapeFixtureInformation> shapeList);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		Task MergePaletteShapes(BranoliaTransactionToken token, List<CopyPaletteShapeFixtureInformation> shapeInfo);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task PatchDummyFixture(int typeId, string mode, int dummyId, int personalityVersion, BranoliaInternalPaletteInformation sharedPaletteInformation);
		[OperationContract]
		List<int> GetDummyFixtures();
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task UpdateSharedAndGlobalPalettes(BranoliaTransactionToken token, TimeSpan timeStamp, IEnumerable<SharedPaletteInformation> shared);
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		List<ControlValues> GetCurrentControlValues(int fixtureId, BranoliaRecordMask Mask, int programmerCueId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void PerformPaletteUpdate(BranoliaTransactionToken token, List<FixtureControlPlaybackCueInformation> fixtureControlCues, BranoliaRecordMask mask, int TempCueId, int nProgramCueId);
		/// <summary>
		/// deleteSubFixtures controls whether child cell fixtures are deleted too; retainType keeps
		/// the fixture type even when no fixture uses it any more.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[FaultContract(typeof(TitanException))]
		void DeleteFixtures(BranoliaTransactionToken token, List<int> fixtureIds, bool deleteSubFixtures, bool checkForTypesOnAllNodes, bool retainType);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RemoveSharedCue(BranoliaTransactionToken token, TimeSpan timeStamp, int cueId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		FixtureInformation GetGlobalFixtureInformation();
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task CopyPresetLevels(BranoliaTransactionToken token, TimeSpan timeStamp, int playbackId, int cueId, int presetCueId, IEnumerable<int> fixtures);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task LocateFixtureControl(int programmerCueId, BranoliaPaletteIdPair locatePaletteIds, List<int> fixtures, List<int> controls, int sceneId, BranoliaOutputStream stream);
		[OperationContract]
		List<int> GetSharedPaletteFixtures(BranoliaPaletteIdPair paletteIds);
		[OperationContract]
		bool DoesPaletteHaveGlobalInformation(BranoliaPaletteIdPair paletteIds);
		[OperationContract]
		List<int> GetNormalPaletteFixtures(BranoliaPaletteIdPair paletteIds);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<PaletteCueInformation> GetPaletteCueInformationAsync(GetPaletteCueInformation info, bool isLocalNode);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlInformation> GetFixtureControlsInformation(int fixtureId, BranoliaRecordMask group);
		[OperationContract]
		BranoliaRecordMask GetAvailableFixtureControlGroups(IEnumerable<int> fixtures);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlInformation> GetGlobalFixtureControlsInformation(BranoliaRecordMask group);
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
		/// mappingFiles is keyed by exchange name information, so that key type must be
		/// serializable as a dictionary key with stable equality.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<SharedPaletteInformation> ExchangeDummyFixtures(IEnumerable<int> sourceDummyIds, int targetDummyId, Dictionary<BranoliaExchangeNameInformation, string> mappingFiles);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<IEnumerable<int>> UpdateExchangeCues(IEnumerable<int> fixtureIds, BranoliaExchangeNameInformation exchange, string mappingFileXml);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<BranoliaTransactionData<BranoliaExchangesFixedPoints>> ExchangeFixtures(IEnumerable<ExchangeFixtureInformation> fixtures, int destinationTypeId, int destinationDummyId, Dictionary<BranoliaExchangeNameInformation, string> mappingFiles);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task ExchangeCue(List<ImportExchangeFixtureInformation> importInfo);
		/// <summary>
		/// Returns an int; callers should use the returned id rather than assume newFixtureId was
		/// applied as given.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		int SetFixtureId(BranoliaTransactionToken token, int originalFixtureId, int newFixtureId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<BranoliaTransactionData> UpdatePersonality(BranoliaTransactionToken token, int fixtureTypeId, string newPersonalityXmlString, UpdatePersonalityDummyFixtureMap dummyFixtureIds, IEnumerable<ExchangeFixtureInformation> fixtures, BranoliaInternalPaletteInformation paletteIds);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task RefreshAllFixturesDMX();
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task RefreshFixturesDMX(IEnumerable<int> fixturesToRefresh);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		PlaybackCueControlInformation GetCueControlInformation(int cueId, int fixtureId, int controlId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		BranoliaTrackingType GetCueControlTrackingMode(int cueId, int fixtureId, int controlId, bool calculatedMode);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		bool DoesCueControlHaveValue(int cueId, int fixtureId, int controlId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<List<PlaybackCueControlInformation>> GetCueControlInformationForFixtures(int cueId, IEnumerable<int> fixtureIds, BranoliaRecordMask attributeGroup);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<Dictionary<int, List<ControlTrackingInformation>>> GetCueControlTrackingInformation(IEnumerable<int> cueIds, IEnumerable<int> fixtureIds);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Task<List<PlaybackCueControlPalettes>> GetCueControlPalettesForFixtures(int cueId, IEnumerable<int> fixtureIds);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<FixtureControlFunctionsList> GetFixtureControlFunctionsAll(int FixtureId, bool UseCurrentControlCondition);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		Dictionary<int, BranoliaFixtureLocation> GetFixtureCellLocations(int fixtureId, float parentAngle);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetCueId(BranoliaTransactionToken token, int playbackId, int oldId, int newId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<AttributeTimes> GetFixtureControlTimesAll(int cueId, IEnumerable<int> fixtures, int controlId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<BranoliaTransactionData> SetFixtureControlCurve(List<int> fixtureIds, int controlId, string curve);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<BranoliaTransactionData> SetFixtureControlLimitToCurrent(List<int> fixtureIds, int controlId, bool upperLimit);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<BranoliaTransactionData> SetFixtureControlLimit(List<int> fixtureIds, int controlId, bool upperLimit, float limitValue);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<BranoliaTransactionData> RemoveFixtureControlLimit(List<int> fixtureIds, int controlId, bool upperLimit);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<BranoliaTransactionData> SetControlOffsetToDifferenceFromCueControls(TimeSpan timeStamp, IEnumerable<int> fixtureIds, IEnumerable<int> controlIds, BranoliaPaletteIdPair paletteIds, BranoliaProgrammerIdPair programmerIds, int sceneId, BranoliaOutputStream stream);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<BranoliaTransactionData> SetControlOffset(List<int> fixtureIds, int controlId, float offsetValue);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<BranoliaTransactionData> RemoveControlOffset(List<int> fixtureIds, int controlId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<List<FixtureBehaviour>> GetFixturesBehaviour(List<int> fixtureIds);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<BranoliaTransactionData> ResetFixturesBehaviour(List<int> fixtureIds, bool rootBehaviour, BranoliaRecordMask controlMask);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task UpdateCachedPaletteReferencePropertyAsync(CueIdsBoolData info);
		[OperationContract]
		Task ReleaseBetweenCuesAsync(ReleaseCueInformation info);
		[OperationContract]
		List<BranoliaDfePerformanceEntry> GetPerformanceCounters();
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		CreatedPresetPaletteInformation CreatePresetPaletteInformation(BranoliaTransactionToken token, int fixtureTypeId, int dummyFixtureId, string paletteGroup, int presetPaletteId, int cueId);
		[OperationContract]
		Task<List<BranoliaSharedPaletteFixtureTypeInformation>> GetSharedPaletteFixtureTypesAsync(IEnumerable<int> fixtureIds, int programmerCueId);
		[OperationContract]
		Task<Dictionary<int, List<int>>> InitialiseShapeFixturesAsync(InitialiseShapeFixtureInformation info);
		[OperationContract]
		Task LoadOldShapeFixturesAsync(List<LoadShapeFixtureInformation> shapeFixtureInfo);
		[OperationContract]
		Task RemoveNonExistingShapes(HashSet<int> shapeIds);
		[OperationContract]
		Task<Dictionary<int, LoadShapeFromFixtureOldShowInformation>> GetLoadOldShowShapeFixtureProperties(HashSet<int> shapes);
		[OperationContract]
		Task<Dictionary<int, string>> GetAlignDataAsync(GetAlignDataInformation info);
		[OperationContract]
		Task AlignFixturesAsync(BranoliaTransactionToken token, AlignFixturesInformation info);
		[OperationContract]
		Task<List<ShapeFixtureControlPositionInformation>> GetFixtureShapePositionAsync(int fixtureId, int cueId, int shapeId);
		[OperationContract]
		Task SetFixtureShapePositionAsync(IEnumerable<int> fixtureIds, int cueId, List<ShapeFixtureControlPositionInformation> shapePositionInfo);
		[OperationContract]
		Task<HashSet<int>> CopyShapeFixturesAsync(BranoliaTransactionToken token, CopyShapeInformation info);
		[OperationContract]
		Task RemoveKeyFramesFromLibraryAsync(Dictionary<int, List<int>> shapeKeyFramesToRemove);
		[OperationContract]
		Task StopShapeAsync(StopShapeInformation info);
		[OperationContract]
		Task FadeOutShapeAsync(FadeOutShapeInformation info);
		#endregion Stored Cue Interaction


		#region KeyFrame Shape functions

		/// <summary>
		/// The transition objects are sent through the KeyFrameTransitionInfo base type, so each
		/// derived transition type must be declared here for the serializer to rebuild it on the
		/// service side.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(BounceTransitionInfo))]
		[ServiceKnownType(typeof(EaseBothKeyFrameTransitionInfo))]
		[ServiceKnownType(typeof(EaseKeyFrameTransitionInfo))]
		[ServiceKnownType(typeof(LinearKeyFrameTransitionInfo))]
		[ServiceKnownType(typeof(ParametricLinearKeyFrameTransitionInfo))]
		Task SynchronizeKeyFrameTransitions(IEnumerable<Tuple<int, KeyFrameTransitionInfo>> transitions);
		/// <summary>
		/// ShapeFireInformation carries shape info through a base type; SuperShapeInfo,
		/// GeneratedShapeInfo, KeyFrameShapeInfo and BlockShapeInfo are the subtypes that are
		/// allowed to arrive. A new shape subtype has to be added here.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(SuperShapeInfo))]
		[ServiceKnownType(typeof(GeneratedShapeInfo))]
		[ServiceKnownType(typeof(KeyFrameShapeInfo))]
		[ServiceKnownType(typeof(BlockShapeInfo))]
		Task CacheFireShapeInformation(Dictionary<int, ShapeFireInformation> shapeFireInfo);
		[OperationContract]
		Task CacheFireShapeFixtureInformation(Dictionary<int, Dictionary<int, ShapeFixturePositionInfo>> shapeFixtureInfo);
		[OperationContract]
		Task<Dictionary<int, List<int>>> GetShapeFixtures(BranoliaShapeType shapeType);
		[OperationContract]
		Task<DeleteShapeFixtureReturnInformation> UpdateShapeGroupFixtures(BranoliaTransactionToken token, UpdateShapeGroupInformation updateInfo, TimeSpan timeStamp);
		[OperationContract]
		Task<DeleteShapeFixtureReturnInformation> DeleteShapeFixtures(BranoliaTransactionToken token, DeleteShapeFixtureInformation info, TimeSpan timeStamp);
		[OperationContract]
		Task DeleteShapes(BranoliaTransactionToken token, IEnumerable<DeleteShapeInformation> deleteShapeFixtureInfo, TimeSpan timeStamp, bool removeFades, bool removeFixtureData);
		[OperationContract]
		Task DeleteKeyFrameFixtureInformationAsync(BranoliaTransactionToken token, DeleteShapeInformation info, TimeSpan timeStamp);
		[OperationContract]
		void LoadShapeFile();
		#region Methods for set and get from fixture associated to shape

		/// <summary>
		/// The property value in the info object is polymorphic, so the enum and pair types it may
		/// hold are declared as known types for this operation.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(BranoliaShapeSizePlaybackOption))]
		[ServiceKnownType(typeof(SizeOnFaderOption))]
		[ServiceKnownType(typeof(BranoliaControlSource))]
		[ServiceKnownType(typeof(BranoliaSpeedSource))]
		[ServiceKnownType(typeof(BranoliaShapeTaggedProperty))]
		[ServiceKnownType(typeof(BranoliaRunShapeOnSubFixtures))]
		[ServiceKnownType(typeof(BranoliaBeatCount))]
		[ServiceKnownType(typeof(BranoliaMaster))]
		[ServiceKnownType(typeof(BranoliaPlaybackIdPair))]
		Task SetShapeFadePropertyValueAsync(BranoliaTransactionToken token, SetShapeFadePropertyValueInformation info);
		/// <summary>
		/// As with the fade property setter, the value types that may be carried in the info list
		/// have to be declared here for serialization.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(BranoliaShapeFixtureProperty))]
		[ServiceKnownType(typeof(BranoliaShapeTaggedProperty))]
		[ServiceKnownType(typeof(BranoliaRunShapeOnSubFixtures))]
		Task SetShapeFixturePropertyValueAsync(BranoliaTransactionToken token, List<SetShapeFixturePropertyValueInformation> info);
		/// <summary>
		/// propertyValue is typed as object, yet this operation declares no known types. Only
		/// values the serializer already knows, such as primitives, can be sent through it.
		/// </summary>
		[OperationContract]
		Task SetShapeKeyFrameFixturePropertyValue(BranoliaTransactionToken token, int shapeId, int keyFrameId, IEnumerable<int> fixtureIds, BranoliaPlaybackIdPair playbackId, ShapeProperties propertyId, object propertyValue);
		[OperationContract]
		Task ChangeShapeId(BranoliaTransactionToken token, IEnumerable<int> fixtureIds, BranoliaPlaybackIdPair playbackId, int originalShapeId, int newShapeId);
		[OperationContract]
		Task SetShapeFixturePropertyOff(int shapeId, IEnumerable<int> fixtureIds, int cueId, BranoliaShapeTaggedProperty shapeProperty, bool on);
		/// <summary>
		/// The return type is object, so the runtime type of the value that comes back must be
		/// known to the serializer. BranoliaShapeTaggedProperty is declared for that reason.
		/// </summary>
		[OperationContract]
		[ServiceKnownType(typeof(BranoliaShapeTaggedProperty))]
		[FaultContract(typeof(TitanException))]
		object GetShapeFixturePropertyValue(GetShapeFixturePropertyValueInformation info);
		[OperationContract]
		Task ToggleShapeReverseAsync(BranoliaTransactionToken token, ToggleShapeReverseInformation info);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		ShapeFixtureInformation GetShapeFixtureInformation(int shapeId, int cueId, int fixtureId);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<ShapeFixtureInformation>> GetShapeFixturesInformation(int shapeId, int cueId, IEnumerable<int> fixtureIds);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> GetFixtureShapeControls(int shapeId, int cueId, int fixtureId);
		#endregion Methods for set and get from fixture associated to shape
		#region Methods for KeyFrame Manipulation
		[OperationContract]
		[ServiceKnownType(typeof(BranoliaProgrammerIdPair))]
		[FaultContract(typeof(TitanException))]
		Task<RecordKeyFrameReturnInformation> RecordKeyFrameAsync(BranoliaTransactionToken token, RecordKeyFrameInformation info);

		[OperationContract]
		[ServiceKnownType(typeof(BranoliaProgrammerIdPair))]
		[FaultContract(typeof(TitanException))]
		Task<RecordKeyFrameReturnInformation> RecordQuickBuildKeyFrameAsync(BranoliaTransactionToken token, RecordQuickBuildKeyFrameInformation info);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task UpdateKeyFrameStartPositionsAsync(UpdateKeyFrameStartPositionsInfo info);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task SetShapeFixturePositionsAsync(SetShapeFixturePositionsInformation info);
		[OperationContract]
		[ServiceKnownType(typeof(BranoliaProgrammerIdPair))]
		[FaultContract(typeof(TitanException))]
		Task SetPlaybackSourceFadesToDestinationOfOtherPlayback(BranoliaPlaybackIdPair destinationPlaybackIds, BranoliaOutputStream destinationStream, BranoliaPlaybackIdPair sourcePlaybackIds, BranoliaOutputStream sourceStream);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task CopyOutputStream(BranoliaOutputStream source, BranoliaOutputStream dest);
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task SetCuePlaybackType(BranoliaTransactionToken token, IEnumerable<int> cueIds, BranoliaPlaybackType type);
		#endregion Methods for KeyFrame Manipulation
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
		Task<IEnumerable<int>> LoadDatabase(BranoliaInternalPaletteInformation sharedPaletteInformation, DatabaseSyncMode syncMode, string ownerDeviceId);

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
		/// allMoves is keyed by fixture id and gives each fixture's new DMX assignment;
		/// movingFixtures says whether fixtures are being relocated rather than newly placed.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task<IEnumerable<int>> Repatch(Dictionary<int, DmxAssignment> allMoves, bool movingFixtures, BranoliaInternalPaletteInformation sharedPaletteInformation);
		#endregion Methods for SharedPalettes

		#region Palette actions

		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Task CreateInternalPalettes(TimeSpan timeStamp, BranoliaInternalPaletteInformation paletteIds);
		#endregion Palette actions
		#region Server-Client Communication
		/// <summary>
		/// Every cue not in activeCueIds has its fades killed; passing an empty set kills all cue
		/// fades.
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
		[OperationContract]
		Task AddPersonalityVersion(int fixtureTypeId, string newPersonalityXmlString);
		[OperationContract]
		BranoliaColour GetFixtureCueColourCached(int fixtureId, int cueId);
		/// <summary>
		/// Remove the AB/AB+ tracking state if present due to loading super old show file (where state was incorrectly maintained
		/// during patch changes)
		/// </summary>
		[OperationContract]
		Task RemoveABModeState();
		/// <summary>
		/// Completes once the engine has processed the update at timeStamp, so it can be used to
		/// sequence calls after a change.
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

		[OperationContract]
		Task<string> GetFixtureDbData();

		[OperationContract]
		Task FireGroup(IEnumerable<int> fixtureIds, BranoliaPlaybackIdPair playbackId, TimeSpan fadeTime, float level, BranoliaOutputStream stream, BranoliaControlSource source, TimeSpan timeStamp);

		[OperationContract]
		Task RunShapeOnSubFixtures(BranoliaTransactionToken token, int shapeId, bool switchOptionOn, IEnumerable<BranoliaFixtureLocation> fixtureLocations, BranoliaPlaybackIdPair playbackId, TimeSpan timeStamp, bool subfixturesMaskSuperfixture);

		[OperationContract]
		Task SetFixtureControlxFade(BranoliaTransactionToken token, int playbackId, int cueId, BranoliaPlaybackType playbackType, IEnumerable<int> fixtures, int controlId, bool xFadeOn, BranoliaOutputStream stream, int sceneId, TimeSpan timeStamp);
		[OperationContract]
		Task SetTimelineLevel(int timelineId, BranoliaOutputStream stream, float level);
		[OperationContract]
		Task SetTimelineOffset(int timelineId, TimeSpan offset);
		/// <summary>
		/// A null value in the dictionary means that timer has no snapshot.
		/// </summary>
		[OperationContract]
		Task SetTimerSnapShot(Dictionary<int, TimeSpan?> timerSnapShots);
		[OperationContract]
		Task ReleaseTimelines(IEnumerable<int> timelines, BranoliaInternalPaletteInformation palettes);
		[OperationContract]
		Task FillTimelineCache(Dictionary<int, IEnumerable<TimelineCacheEntry>> timelineCache, IEnumerable<int> fixtures, BranoliaInternalPaletteInformation palettes);
		[OperationContract]
		Task AddTimelineCacheEntries(int timelineId, IEnumerable<TimelineCacheEntry> timelineCache, IEnumerable<int> fixtures, BranoliaInternalPaletteInformation palettes);
		[OperationContract]
		Task ChangeTimelineOutputToScrubPosition(Dictionary<int, TimeSpan> timelinesToScrub);
		[OperationContract]
		Task ReIndexSurfaceLayers(Dictionary<int, SurfaceLayerKey> layerKeyMap);
		/// <summary>
		/// Turns the DMX cache on or off for the whole engine rather than for a single fixture.
		/// </summary>
		[OperationContract]
		void EnableDmxCache(bool enable);
		[OperationContract]
		Task<Dictionary<int, HashSet<int>>> GetCuesUsingPalettes(IEnumerable<int> paletteFilter);
		/// <summary>
		/// Replaces the set of surfaces the engine may use; surfaces not in the set are treated as
		/// not allowed.
		/// </summary>
		[OperationContract]
		void SetAllowedSurfaces(HashSet<int> allowedSurfaces);
	}
}
