using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan.Exceptions;
using Weltezo.Menus.Maths;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Contract for working with playbacks
	/// </summary>
	[ServiceContract(SessionMode = SessionMode.Required)]
	public interface ICueLibrary : IAcwUserNumber, IAcwServiceKeepAlive
	{
		/// <summary>
		/// Query to see if the playback ID currently exists.
		/// </summary>
		/// <param name="playbackId">The ID of the playback.</param>
		/// <returns>True if it exists, false otherwise</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		bool PlaybackExists(int playbackId);

		/// <summary>
		/// Gets the type of the playback we have.
		/// </summary>
		/// <param name="playbackId">The ID of the playback to query</param>
		/// <returns>The type of the playback, or if not found.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		AcwPlaybackType TryGetPlaybackType(int playbackId);

		/// <summary>
		/// Gets the index of all existing playbacks
		/// </summary>
		/// <value>
		/// The list of playbacks. The first element is the ID, the second is the name, and the last is the type of playback object.
		/// </value>
		List<PlaybackInformation> Playbacks
		{
			// WCF accepts OperationContract only on methods, so the attribute sits on the getter.
			// The operation is then named after the accessor method, get_Playbacks, and that name
			// forms the default message action. Renaming the property changes the action and
			// breaks clients built against the old name. There is no setter, so clients can only
			// read the list. On a client channel each read of the property is a separate call over
			// the session, and the whole list comes back every time. A caller that walks the list
			// should read it once and keep the result rather than reading the property inside a
			// loop. Only TitanException is declared here, so that is the only typed fault a client
			// can catch from this read.
			[OperationContract]
			[FaultContract(typeof(TitanException))]
			get;
		}

		/// <summary>
		/// Gets the details of the specified playback.
		/// </summary>
		/// <param name="playbackId">The ID of the playback.</param>
		/// <returns>The playback.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[ServiceKnownType(typeof(PlaybackUnfoldedInformation))]
		[ServiceKnownType(typeof(PlaybackChaseInformation))]
		[ServiceKnownType(typeof(PlaybackCueListInformation))]
		[ServiceKnownType(typeof(PlaybackProgrammerInformation))]
		PlaybackInformation GetPlayback(int playbackId);

		/// <summary>
		/// Gets the type properties from the specified playback type.
		/// </summary>
		/// <param name="type">Playback types</param>
		/// <returns>list of matching Properties</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		List<PlaybackProperties> GetPlaybackProperties(AcwPlaybackType type);

		/// <summary>
		/// Gets the playback cue.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The cue id.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanException))]
		PlaybackCueInformation GetPlaybackCue(int playbackId, int cueId);

		/// <summary>
		/// Gets the playback cues.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanException))]
		List<PlaybackCueInformation> GetPlaybackCues(int playbackId);

		/// <summary>
		/// Gets the index of all existing playback memories (from chases).
		/// </summary>
		/// <value>
		/// The list of playback memories with their chase indexes.
		/// </value>
		List<PlaybackCueInformation> PlaybackMemories
		{
			// As with Playbacks, the attribute on the getter is what exposes the
			// get_PlaybackMemories operation, and renaming the property changes its action on the
			// wire. Each read fetches every memory over the session, so keep the result when it is
			// used more than once. To fetch a single memory, call GetPlaybackMemory with its
			// playback ID instead of pulling the full list. That method also declares
			// TitanPlaybackNotFoundException, while this getter declares only TitanException.
			[OperationContract]
			[FaultContract(typeof(TitanException))]
			get;
		}

		/// <summary>
		/// Gets the specified playback memory (from a chase)
		/// </summary>
		/// <param name="playbackId">The playback ID.</param>
		/// <returns>The playback memory</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		PlaybackCueInformation GetPlaybackMemory(int playbackId);

		/// <summary>
		/// Gets the index of all existing playbacks oif type cuelist
		/// </summary>
		/// <value>
		/// The list of playbacks. The first element is the ID, the second is the name, and the last is the type of playback object.
		/// </value>
		List<PlaybackCueListInformation> PlaybackCueLists
		{
			// The attribute on the getter exposes the get_PlaybackCueLists operation, and renaming
			// the property changes its action. The element type is declared as
			// PlaybackCueListInformation, which GetPlayback lists as a known type of
			// PlaybackInformation. A client that needs only cue lists can read this property
			// instead of reading Playbacks and checking each entry's type. Each read is one round
			// trip that returns the whole list.
			[OperationContract]
			[FaultContract(typeof(TitanException))]
			get;
		}

		/// <summary>
		/// Gets the ID of a cue that an attempt would advance to.
		/// </summary>
		/// <param name="playbackId">The playback ID to ask.</param>
		/// <param name="reverseDirection">if direction is reversed.</param>
		/// <param name="stream">Output stream</param>
		/// <returns>The ID of the cue to advance to, otherwise -1.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		int GetNextCueIdToAdvanceTo(int playbackId, bool reverseDirection, AcwOutputStream stream);

		/// <summary>
		/// Determines if the given appearance is loaded.
		/// </summary>
		/// <param name="playbackId">The id of the playback</param>
		/// <param name="stream">The output stream</param>
		/// <returns>True if that appearance is loaded, false otherwise</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		bool IsLoaded(int playbackId, AcwOutputStream stream);

		/// <summary>
		/// Gets the effect ids used in the cue.
		/// </summary>
		/// <param name="cueId">The cue id.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> GetCueEffects(int cueId);

		/// <summary>
		/// Gets the cues where fixture used.
		/// </summary>
		/// <param name="fixId">The fixture id.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> GetCuesWhereFixtureUsed(int fixId);

		/// <summary>
		/// Gets the playbacks where fixture used.
		/// </summary>
		/// <param name="fixId">The fixture id.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> GetPlaybacksWhereFixtureUsed(int fixId);

		/// <summary>
		/// Gets the palettes where fixture used.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> GetPalettesWhereFixtureUsed(int fixId);

		/// <summary>
		/// Sets the fixture state to release to home
		/// </summary>
		/// <param name="releaseToHome">Release to home</param>
		[OperationContract]
		void SetReleaseToHome(bool releaseToHome);

		/// <summary>
		/// Gets the specified playback unfolded.
		/// </summary>
		/// <param name="playbackId">The playback ID.</param>
		/// <returns>Unfolded playback information</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		PlaybackUnfoldedPairInformation GetPlaybackUnfolded(int playbackId);

		/// <summary>
		/// Unfolds a existing playback.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The existing playback id.</param>
		/// <param name="clientId">the id of the client</param>
		/// <returns>The list of newly created playback ids</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		List<int> UnfoldPlayback(AcwTransactionToken token, int playbackId, AcwClientId clientId);

		/// <summary>
		/// Deletes an unfoldd playback.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The existing playback id.</param>
		/// <param name="clientId">the id of the client</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void DeleteUnfoldPlayback(AcwTransactionToken token, int playbackId, AcwClientId clientId);

		/// <summary>
		/// Stores a playback by ID.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="playbackType">Type of the playback.</param>
		/// <param name="recordMode">The record mode.</param>
		/// <param name="mask">The mask for which record to use.</param>
		/// <param name="forceStoreGroups">The force store attribute mask.</param>
		/// <param name="aliasControlsGroups">The alias controls attribute mask.</param>
		/// <param name="recordPaletteReferences">if set to <c>true</c> palette references are recorded.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <returns>The playback id</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		int StorePlayback(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, AcwPlaybackType playbackType, AcwRecordMode recordMode, AcwRecordMask mask, AcwRecordMask forceStoreGroups, AcwRecordMask aliasControlsGroups, bool recordPaletteReferences, AcwClientId clientId);

		/// <summary>
		/// Stores a linked playback.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="parentPlaybackId">The id of the playback to attach as a parent for the new linked cue stack.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <returns>The id of the newly stored linked cue stack.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		int StoreLinkedPlayback(AcwTransactionToken token, int parentPlaybackId, AcwClientId clientId);

		/// <summary>
		/// Stores a empty playback by ID.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <remarks>Typically used for stacks. A 'special' cue will be created automatically.</remarks>
		/// <param name="playbackType">Type of the playback.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <returns>The playback id</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		int StoreEmptyPlayback(AcwTransactionToken token, AcwPlaybackType playbackType, AcwClientId clientId);

		/// <summary>
		/// Stores data in playback.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="recordMode">The record mode.</param>
		/// <param name="mask">The mask.</param>
		/// <param name="cueNumber">The playback number.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <returns>The cue id</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		int StorePlaybackCue(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int playbackId, AcwRecordMode recordMode, AcwRecordMask mask, float cueNumber, AcwClientId clientId);

		/// <summary>
		/// Copies data from one playback to another
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="sourcePlaybackId">The playback id.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <returns>
		/// The playback id
		/// </returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		int CopyPlayback(AcwTransactionToken token, int sourcePlaybackId, AcwClientId clientId);

		/// <summary>
		/// Takes the ID of an existing playback and an AcwPlaybackType, and returns an int, just as
		/// CopyPlayback takes a source playback ID and returns one. Like the other operations that
		/// change stored playbacks, it needs the transaction token and the client identifier. Only
		/// TitanException and TitanPlaybackNotFoundException are declared as faults, so these are
		/// the only typed faults a client can catch here, and other failures will not arrive as
		/// either of them. The contract requires a session, so this call, like every other
		/// operation here, must go over a binding that supports sessions.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		int MutatePlayback(AcwTransactionToken token, int sourcePlaybackId, AcwPlaybackType playbackType, AcwClientId clientId);

		/// <summary>
		/// Deletes a playback by ID.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="clientId">The client identifier.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void DeletePlayback(AcwTransactionToken token, int playbackId, AcwClientId clientId);

		/// <summary>
		/// Converts the fixture types in a playback.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="sourcePlaybacks">The source playbacks.</param>
		/// <param name="destinationPlaybackId">The destination playback id.</param>
		/// <param name="fixtures">The new fixtures.</param>
		/// <param name="legend">The legend for the conversion.</param>
		/// <param name="playbackType">Type of the playback.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <returns>the new cue ids</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<int> ConvertPlayback(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, List<int> sourcePlaybacks,
			int destinationPlaybackId, List<AcwFixtureLocation> fixtures, string legend, AcwPlaybackType playbackType, AcwClientId clientId);

		/// <summary>
		/// Updates the playback cue.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The cue id.</param>
		/// <param name="recordMode">The record mode.</param>
		/// <param name="updateMode">The update mode.</param>
		/// <param name="trackingMode">Tracking mode</param>
		/// <param name="mask">The mask.</param>
		/// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
		/// <param name="updateOnly">if set to updateOnly.</param>
		/// <param name="clientId">The client identifier.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void UpdatePlaybackCue(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int playbackId, int cueId, AcwRecordMode recordMode, AcwUpdateMode updateMode, AcwTrackingType trackingMode, AcwRecordMask mask, bool overwrite, bool updateOnly, AcwClientId clientId);

		/// <summary>
		/// Inserts a playback cue into a playback.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="programmerIds">The programmer ids.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueNumber">The target cue number.</param>
		/// <param name="recordMode">The record mode.</param>
		/// <param name="mask">The mask.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <returns>The actual cue ID of the new cue.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		int InsertPlaybackCue(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int playbackId, float cueNumber, AcwRecordMode recordMode, AcwRecordMask mask, AcwClientId clientId);

		/// <summary>
		/// Deletes a playback cue.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The cue id.</param>
		/// <param name="clientId">The client identifier.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void DeletePlaybackCue(AcwTransactionToken token, int playbackId, int cueId, AcwClientId clientId);

		/// <summary>
		/// Deletes a pixelmap effect from a cue
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The cue id.</param>
		/// <param name="effectId">The pixelmap effect id</param>
		/// <param name="clientId">The client identifier.</param>
		[OperationContract]
		[FaultContract(typeof(TitanPixelMapEffectNotFoundException))]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void DeleteEffectFromCue(AcwTransactionToken token, int playbackId, int cueId, int effectId, AcwClientId clientId);

		/// <summary>
		/// Renames a playback.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="name">The new name.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void RenamePlayback(AcwTransactionToken token, int playbackId, string name);

		/// <summary>
		/// Renumbers a playback&apos;s cues
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void RenumberPlaybackCues(AcwTransactionToken token, int playbackId);

		/// <summary>
		/// Changes a playback cue&apos;s number.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The cue id.</param>
		/// <param name="cueNumber">The new cue number</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void ChangePlaybackCueNumber(AcwTransactionToken token, int playbackId, int cueId, float cueNumber);

		/// <summary>
		/// Sets a playback property value.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="value">The property value.</param>
		[OperationContract]
		[ServiceKnownType(typeof(PlaybackProperties))]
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
		[ServiceKnownType(typeof(AcwMoveInDarkMode))]
		[ServiceKnownType(typeof(AcwControlSource))]
		[ServiceKnownType(typeof(AcwMaster))]
		[ServiceKnownType(typeof(AcwBeatCount))]
		[ServiceKnownType(typeof(AcwShapeLTPType))]
		[ServiceKnownType(typeof(AcwShapeSizePlaybackOption))]
		[ServiceKnownType(typeof(AcwOutputStream))]
		[ServiceKnownType(typeof(AcwPlaybackEffectTracking))]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(Exceptions.TitanUserNumberException))]
		void SetPlaybackPropertyValue(AcwTransactionToken token, int playbackId, TitanProperty<PlaybackProperties> value);

		/// <summary>
		/// Sets a playback cue property value.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The cue id.</param>
		/// <param name="value">The value.</param>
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
		[ServiceKnownType(typeof(AcwControlSource))]
		[ServiceKnownType(typeof(AcwFrameRate))]
		[ServiceKnownType(typeof(AcwShapeSizePlaybackOption))]
		[ServiceKnownType(typeof(AcwFixtureLocation))]
		[ServiceKnownType(typeof(AcwTrackingType))]
		[ServiceKnownType(typeof(AcwMoveInDarkMode))]
		[ServiceKnownType(typeof(AutoloadInformation))]
		void SetPlaybackCuePropertyValue(AcwTransactionToken token, int playbackId, int cueId, TitanProperty<PlaybackCueProperties> value);

		/// <summary>
		/// Sets a Programmer cue property value. Will error if the programmer is not set.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="programmer">The programmer</param>
		/// <param name="value">The value.</param>
		[OperationContract]
		[ServiceKnownType(typeof(PlaybackCueProperties))]
		[ServiceKnownType(typeof(AcwTimeSpan))]
		[ServiceKnownType(typeof(AcwColour))]
		[ServiceKnownType(typeof(TimeSpan))]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		void SetProgrammerCueTimePropertyValue(AcwTransactionToken token, AcwProgrammerIdPair programmer, TitanProperty<PlaybackCueProperties> value);

		/// <summary>
		/// Alters the cue property time source.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="programmer">The programmer</param>
		/// <param name="value">The value.</param>
		/// <param name="addFlag">True if we are adding this to the list, false if we are removing it</param>
		[OperationContract]
		[ServiceKnownType(typeof(PlaybackCueProperties))]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void AlterCuePropertyTimeSource(AcwTransactionToken token, AcwProgrammerIdPair programmer, TitanProperty<PlaybackCueProperties> value, bool addFlag);

		/// <summary>
		/// Sets the playback release mask.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="releaseAttributes">The release attributes.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void SetPlaybackReleaseMask(AcwTransactionToken token, int playbackId, AcwRecordMask releaseAttributes);

		/// <summary>
		/// Switches fixtures off in a playback cue.  If the fixture is running on 
		/// any playbacks/cues themselves, it will be blocked.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The target cue id.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="mask">The mask of which attribs to switch off.  This may require 
		/// multiple calls if multiple attribs are to be switched.  Use COMPLETE to switch off 
		/// all attribs.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SwitchOffPlaybackCueFixtures(AcwTransactionToken token, int playbackId, int cueId, List<int> fixtureIds, AcwRecordMask mask);

		/// <summary>
		/// Switches fixtures on in a playback cue
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The target cue id.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="mask">The mask of which attribs to switch off.  This may require 
		/// multiple calls if multiple attribs are to be switched.  Use COMPLETE to switch off 
		/// all attribs.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SwitchOnPlaybackCueFixtures(AcwTransactionToken token, int playbackId, int cueId, List<int> fixtureIds, AcwRecordMask mask);

		/// <summary>
		/// Switches the playback cue fixture controls off.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="controls">The list of controls.</param>
		/// <param name="cueControlPropertiesToOff">The mask of which attribs to switch off.  This may require 
		/// multiple calls if multiple attribs are to be switched.  Use COMPLETE to switch off 
		/// all attribs.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SwitchOffPlaybackCueFixtureControls(AcwTransactionToken token, List<CueControlLink> controls, CueControlLink.AcwCueControlProperty cueControlPropertiesToOff);

		/// <summary>
		/// Switches the playback cue fixture controls on.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="controls">The list of controls.</param>
		/// <param name="cueControlPropertiesToOn">The mask of which control properties to switch on.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SwitchOnPlaybackCueFixtureControls(AcwTransactionToken token, List<CueControlLink> controls, CueControlLink.AcwCueControlProperty cueControlPropertiesToOn);

		/// <summary>
		/// Adds blocked shapes to playback cue.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="shapeIds">The shape ids.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		void AddBlockedShapesToPlaybackCue(AcwTransactionToken token, AcwPlaybackIdPair playbackId, IEnumerable<int> shapeIds);

		/// <summary>
		/// Removes blocked shapes from playback cue.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="shapeIds">The shape ids.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		void RemoveBlockedShapesFromPlaybackCue(AcwTransactionToken token, AcwPlaybackIdPair playbackId, IEnumerable<int> shapeIds);

		/// <summary>
		/// Removes the fixtures from cue.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackCueId">The playback cue id.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void RemoveFixturesFromCue(AcwTransactionToken token, AcwPlaybackIdPair playbackCueId, IEnumerable<int> fixtureIds);

		/// <summary>
		/// Loads a playback.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="loadType">Type of the load.</param>
		/// <param name="stream">The stream.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <returns>The results of the load</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		AcwLoadPlaybackResults LoadPlayback(int playbackId, AcwLoadPlaybackType loadType, AcwOutputStream stream, AcwClientId clientId);

		/// <summary>
		/// Preloads a playback (prepares it for release).  Not to be confused with kill, which 
		/// is effective a soft key 3.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="time">The time to apply to the preload.</param>
		/// <param name="stream">Stream</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void PreLoadPlayback(int playbackId, float time, AcwOutputStream stream);

		/// <summary>
		/// Kills a playback
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="fadeTime">The fade time</param>
		/// <param name="releaseMask">The release mask.</param>
		/// <param name="releaseToHome">Release to home</param>
		/// <param name="stream">Stream</param>
		/// <param name="clientId">The client identifier.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void KillPlayback(int playbackId, float fadeTime, AcwRecordMask releaseMask, bool releaseToHome, AcwOutputStream stream, AcwClientId clientId);

		/// <summary>
		/// Releases the playback.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="fadeTime">The fade time</param>
		/// <param name="useMasterReleaseTime">If we should use master release time instead of fade time.</param>
		/// <param name="releaseMask">The release mask.</param>
		/// <param name="useMasterReleaseMask">If we should use master release mask instead of specified release mask.</param>
		/// <param name="releaseToHome">Release to home</param>
		/// <param name="stream">Stream</param>
		/// <param name="priority">The column to do the fade on</param>
		/// <param name="clientId">The client identifier.</param>
		/// <returns>true if succeeded, false otherwise.</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		bool ReleasePlayback(int playbackId, float fadeTime, bool useMasterReleaseTime, AcwRecordMask releaseMask, bool useMasterReleaseMask, bool releaseToHome, AcwOutputStream stream, AcwDefaultPlaybackPriorities priority, AcwClientId clientId);

		/// <summary>
		/// Sets the playback level.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="level">The level.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <param name="stream">The stream.</param>
		/// <returns>The final level 0 - 1.0</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		float SetPlaybackLevel(int playbackId, LevelAdjust level, AcwClientId clientId, AcwOutputStream stream);

		/// <summary>
		/// Gets the playback level.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="stream">Stream</param>
		/// <returns>The final level 0 - 1.0</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		float GetPlaybackLevel(int playbackId, AcwOutputStream stream);

		/// <summary>
		/// Sets the playback manual level.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="level">The level.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <param name="stream">The stream.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void SetPlaybackManualLevel(int playbackId, LevelAdjust level, AcwClientId clientId, AcwOutputStream stream);

		/// <summary>
		/// Flashes the playback.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="flashEnable">true to enable flash, otherwise we release the flash.</param>
		/// <param name="options">Flash options</param>
		/// <param name="releaseTime">The release time.</param>
		/// <param name="releaseToHome">Release to home</param>
		/// <param name="releaseMask">The release mask.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <param name="stream">The stream.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void FlashPlayback(int playbackId, bool flashEnable, AcwFlashOptions options, float releaseTime, bool releaseToHome, AcwRecordMask releaseMask, AcwClientId clientId, AcwOutputStream stream);

		/// <summary>
		/// Swops the playback.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="swopEnable">true to enable swop, otherwise we release the swop.</param>
		/// <param name="releaseTime">The release time.</param>
		/// <param name="releaseToHome">Release to home</param>
		/// <param name="releaseMask">The release mask.</param>
		/// <param name="swopAllShapes">true to swop all shapes.</param>
		/// <param name="clientId">The client identifier.</param>
		/// <param name="stream">The stream.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		void SwopPlayback(int playbackId, bool swopEnable, float releaseTime, bool releaseToHome, AcwRecordMask releaseMask, bool swopAllShapes, AcwClientId clientId, AcwOutputStream stream);

		/// <summary>
		/// Gets the cue control settings information.
		/// </summary>
		/// <param name="cueId">The cue id.</param>
		/// <param name="fixtureId">The fixture id.</param>
		/// <param name="controlId">The control id.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		PlaybackCueControlInformation GetCueControlInformation(int cueId, int fixtureId, int controlId);

		/// <summary>
		/// Gets the cue control information for fixtures.
		/// </summary>
		/// <param name="cueId">The cue id.</param>
		/// <param name="fixtureIds">The fixtures ids.</param>
		/// <param name="attributeGroup">The attribute group.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<PlaybackCueControlInformation> GetCueControlInformationForFixtures(int cueId, IEnumerable<int> fixtureIds, AcwRecordMask attributeGroup);

		/// <summary>
		/// Gets the cue control information for all fixtures.
		/// </summary>
		/// <param name="cueId">The cue id.</param>
		/// <param name="attributeGroup">The attribute group.  If null or empty all groups are assumed.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		List<PlaybackCueControlInformation> GetCueControlInformationAllFixtures(int cueId, AcwRecordMask attributeGroup);

		/// <summary>
		/// Gets the cue control palettes for all fixtures.
		/// </summary>
		/// <param name="cueId">The cue id</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		List<PlaybackCueControlPalettes> GetCueControlPalettesAllFixtures(int cueId);

		/// <summary>
		/// Sets the cue control information.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="info">The information.</param>
		/// <param name="stream">The stream.</param>
		/// <param name="clientId">The client identifier.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		void SetCueControlInformation(AcwTransactionToken token, List<PlaybackCueControlInformation> info, AcwOutputStream stream, AcwClientId clientId);

		/// <summary>
		/// Given a playback, cue and a list of fixtures, retieve all of the cue control IDs.
		/// </summary>
		/// <param name="playbackCue">The playback/cue id pair</param>
		/// <param name="fixtureIds">The fixture ids to retrieve</param>
		/// <returns>The list of cue control ids</returns>
		/// <exception cref="TitanPlaybackNotFoundException">If the given playback can't be found</exception>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		HashSet<int> GetCueControlIdsForFixtures(AcwPlaybackIdPair playbackCue, IEnumerable<int> fixtureIds);

		/// <summary>
		/// Gets the cue attribute time for members of a specified group.
		/// </summary>
		/// <param name="cueId">The cue id.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <param name="attributeGroup">The attribute group to look at.</param>
		/// <returns>time</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		List<AttributeTimes> GetCueAttributeGroupTimes(int cueId, IEnumerable<int> fixtureIds, AcwRecordMask attributeGroup);

		/// <summary>
		/// Gets the cue attribute time for members of a specified group for all fixtures in the cue.
		/// </summary>
		/// <param name="cueId">The cue id.</param>
		/// <param name="attributeGroup">The attribute group to look at.</param>
		/// <returns>time</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[Obsolete("Please use GetCueControlInformationAllFixtures instead")]
		List<AttributeTimes> GetCueAttributeGroupTimesAllFixtures(int cueId, AcwRecordMask attributeGroup);

		/// <summary>
		/// Gets the cue attribute times for given fixture and attribute.
		/// </summary>
		/// <param name="cueId">The cue id.</param>
		/// <param name="fixtureId">THe fixture id.</param>
		/// <param name="attributeId">The attribute id.</param>
		/// <returns>times</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		[FaultContract(typeof(TitanFixtureNotFoundException))]
		[Obsolete("Please use GetCueControlInformation instead")]
		AttributeTimes GetCueAttributeTimes(int cueId, int fixtureId, int attributeId);

		/// <summary>
		/// Gets the cue-attribute times for given fixture and attribute for all fixtures in the cue.
		/// </summary>
		/// <param name="cueId">The cue id.</param>
		/// <param name="attributeId">The attribute id.</param>
		/// <returns>A list of times, one for each fixture</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		List<AttributeTimes> GetCueAttributeTimesAllFixtures(int cueId, int attributeId);

		/// <summary>
		/// Sets the cue attribute times.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="times">The times.</param>
		/// <param name="stream">The stream.</param>
		/// <param name="clientId">The client identifier.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetCueAttributeTimes(AcwTransactionToken token, List<AttributeTimes> times, AcwOutputStream stream, AcwClientId clientId);

		/// <summary>
		/// Gets the cue time groups for fixtures.
		/// </summary>
		/// <param name="cueId">The cue id.</param>
		/// <param name="fixtureIds">The fixture ids.</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		Dictionary<int, AcwRecordMask> GetCueTimeGroupsForFixtures(int cueId, List<int> fixtureIds);

		/// <summary>
		/// Sets the playback speed and syncs to a specific time.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="bpm">The bpm.</param>
		/// <param name="dateTime">The date time.</param>
		/// <param name="setTemporarySpeed">if we are setting temporary speed</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void SetPlaybackSpeedAndSync(AcwTransactionToken token, int playbackId, float bpm, DateTime dateTime, bool setTemporarySpeed);

		/// <summary>
		/// Gets the playback cue fixture order.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The cue id.</param>
		/// <param name="fixtureId">The fixture id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		AcwFixtureLocation GetPlaybackCueFixtureOrder(int playbackId, int cueId, int fixtureId);

		/// <summary>
		/// Sets the playback cue fixture order.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The cue id.</param>
		/// <param name="fixtureOrder">The fixture order.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		void SetPlaybackCueFixtureOrder(AcwTransactionToken token, int playbackId, int cueId, AcwFixtureLocation fixtureOrder);

		/// <summary>
		/// Determines whether playback level is within a certain tolerance.
		/// </summary>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="startLevel">The start level.</param>
		/// <param name="endLevel">The end level.</param>
		/// <param name="accuracy">The accuracy.</param>
		/// <param name="stream">Stream</param>
		/// <returns></returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		bool IsPlaybackLevelMatched(int playbackId, float startLevel, float endLevel, float accuracy, AcwOutputStream stream);

		/// <summary>
		/// Sets the playback autoload information.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The cue id.</param>
		/// <param name="action">The action.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		void SetPlaybackAutoload(AcwTransactionToken token, int playbackId, int cueId, AutoloadInformation action);

		/// <summary>
		/// Removes the autoload action from the specified cue.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id.</param>
		/// <param name="cueId">The cue id.</param>
		/// <param name="targetPlaybackId">The target playback id.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		void RemoveAutoload(AcwTransactionToken token, int playbackId, int cueId, int targetPlaybackId);

		/// <summary>
		/// Adds a macro called from a cue.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id to call from.</param>
		/// <param name="cueId">The cue id that the macro should be linked to.</param>
		/// <param name="macroId">The macro id of the macro to call</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		void AddMacroLink(AcwTransactionToken token, int playbackId, int cueId, string macroId);

		/// <summary>
		/// Removes a macro link called from a cue.
		/// </summary>
		/// <param name="token">The transaction token.</param>
		/// <param name="playbackId">The playback id to call from.</param>
		/// <param name="cueId">The cue id that the macro should be linked to.</param>
		/// <param name="macroId">The macro id of the macro to call</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		void RemoveMacroLink(AcwTransactionToken token, int playbackId, int cueId, string macroId);

		/// <summary>
		/// Gets a list of potential updates given a programmer and a mask (goodhand etc)
		/// </summary>
		/// <param name="programmerIds">The programmers id</param>
		/// <param name="mask">Attributes to use</param>
		/// <returns>The list of matches</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		List<FixtureControlPlaybackCueInformation> GetAvailableUpdates(AcwProgrammerIdPair programmerIds, AcwRecordMask mask);

		/// <summary>
		/// Performs the cue update, updating the given fixtures/controls/cues with the values from the programmer.
		/// </summary>
		/// <param name="token">Transaction token for locking protection</param>
		/// <param name="programmerIds">The programmer ids involved.</param>
		/// <param name="fixtureControlCues">The fixture control cues involved</param>
		/// <param name="mask">Attributes to use</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void PerformCueUpdate(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, List<FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask);

		/// <summary>
		/// Performs the palette update, updating the given fixtures/controls/cues with the values from the programmer.
		/// </summary>
		/// <param name="token">Transaction token for locking protection</param>
		/// <param name="programmerIds">The programmer ids involved.</param>
		/// <param name="paletteId">The palette that should be used as the base for the update</param>
		/// <param name="fixtureControlCues">The fixture control cues involved</param>
		/// <param name="mask">Attributes to use</param>
		/// <param name="autoUpdatePalettePlaybacks">Autoupdate palette playbacks</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		void PerformPaletteUpdate(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int paletteId, List<FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask, bool autoUpdatePalettePlaybacks);

		/// <summary>
		/// Copies the playback cues from one playback to another, with the option of inserting after a given cue.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="sourcePlaybackId">The source playback id.</param>
		/// <param name="sourceCueIds">The source cue ids.</param>
		/// <param name="destinationPlaybackId">The destination playback id.</param>
		/// <param name="destinationCueId">The destination cue id, which if insertAfter is false should be unused (should be 0), and true means insert after, false means replace.</param>
		/// <param name="insertAfter">if set to <c>true</c> [insert after].</param>
		/// <param name="cueNumberHint">The cue number hint.</param>
		/// <param name="copyLegend">if set to <c>true</c> [copy legend].</param>
		/// <param name="copyTrackedValues">if set to <c>true</c> [copy tracked values].</param>
		/// <param name="clientId">The client identifier.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		void CopyPlaybackCues(AcwTransactionToken token, int sourcePlaybackId, List<int> sourceCueIds, int destinationPlaybackId, int destinationCueId, bool insertAfter, float cueNumberHint, bool copyLegend, bool copyTrackedValues, AcwClientId clientId);

		/// <summary>
		/// Moves the playback cues from one playback to another, with the option of inserting after a given cue.
		/// </summary>
		/// <param name="token">The token.</param>
		/// <param name="sourcePlaybackId">The source playback id.</param>
		/// <param name="sourceCueIds">The source cue ids.</param>
		/// <param name="destinationPlaybackId">The destination playback id.</param>
		/// <param name="destinationCueId">The destination cue id, which if insertAfter is false should be unused (should be 0), and true means insert after, false means replace.</param>
		/// <param name="insertAfter">if set to <c>true</c> [insert after].</param>
		/// <param name="cueNumberHint">The cue number hint.</param>
		/// <param name="clientId">The client identifier.</param>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		[FaultContract(typeof(TitanPlaybackNotFoundException))]
		[FaultContract(typeof(TitanCueNotFoundException))]
		void MovePlaybackCues(AcwTransactionToken token, int sourcePlaybackId, List<int> sourceCueIds, int destinationPlaybackId, int destinationCueId, bool insertAfter, float cueNumberHint, AcwClientId clientId);

		/// <summary>
		/// Attempts to tag the given programmer into the indicated recording locations
		/// </summary>
		/// <param name="programmerIds">The affected programmer ids</param>
		/// <param name="rateSettings">The rate setting to attempt to tag in.</param>
		/// <returns>The final rate settings</returns>
		[OperationContract]
		[FaultContract(typeof(TitanException))]
		AcwProgrammerRateSettings TagRateSettingsIntoProgrammer(AcwProgrammerIdPair programmerIds, AcwProgrammerRateSettings rateSettings);
	}
}
