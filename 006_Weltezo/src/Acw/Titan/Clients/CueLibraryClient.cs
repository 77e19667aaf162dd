/*
 * Lets callers work with playbacks, cues, cue timings, fixture usage and user numbers on a remote
 * service by forwarding each call to the Channel supplied by AcwSessionClientBase<ICueLibrary>.
 * Every method and property is a one-line pass-through. Arguments reach the channel in the same
 * positional order, and its result is returned unchanged; only SetPlaybackLevel and
 * GetPlaybackLevel add a float cast. The class declares no fields of its own, so each read,
 * including the list properties, goes to the channel again. Members of IAcwUserNumber and
 * IAcwServiceKeepAlive reach the channel through explicit casts, so the channel object must
 * implement those interfaces as well as ICueLibrary.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.CodeDom;
using Weltezo.Menus.Maths;
using DateTime = System.DateTime;
using Weltezo.Acw;

namespace Weltezo.Acw.Titan.Clients
{
	/// <summary>
	/// DebuggerStepThrough makes the debugger step over these forwarding members. The WCF callback
	/// settings allow callbacks to run concurrently on several threads and stop them being posted
	/// to a captured synchronization context such as a UI thread, so any callback handling reached
	/// from here has to tolerate concurrent calls.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough()]
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class CueLibraryClient : AcwSessionClientBase<ICueLibrary>, ICueLibrary, IAcwUserNumber, IAcwServiceKeepAlive
	{
		/// <summary>
		/// Only records the binding and endpoint on the base-class properties ChannelBinding and
		/// Endpoint; nothing in this constructor contacts the service.
		/// </summary>
		public CueLibraryClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
		{
			ChannelBinding = binding;
			Endpoint = endpoint;
		}

		/// <summary>
		/// Leaves binding and endpoint to whatever the base parameterless constructor sets up.
		/// </summary>
		public CueLibraryClient() : base()
		{
		}

		/// <summary>
		/// Each get forwards to the channel and nothing is cached here, so repeated reads go to the
		/// channel each time; keep a local copy if the list is used several times.
		/// </summary>
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackInformation> Playbacks {
			get { return Channel.Playbacks; }
		}
		/// <summary>
		/// PlaybackMemories and PlaybackCueLists follow the same uncached pattern as Playbacks and
		/// differ only in element type.
		/// </summary>
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueInformation> PlaybackMemories {
			get { return Channel.PlaybackMemories; }
		}
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueListInformation> PlaybackCueLists {
			get { return Channel.PlaybackCueLists; }
		}
		/// <summary>
		/// sourcePlaybackId and destinationPlaybackId are both int, so swapping them in this call
		/// would still compile. The bool insertAfter and the float cueNumberHint are likewise only
		/// checked by position.
		/// </summary>
		public virtual void MovePlaybackCues(AcwTransactionToken token, int sourcePlaybackId, System.Collections.Generic.List<int> sourceCueIds, int destinationPlaybackId, int destinationCueId, bool insertAfter, float cueNumberHint, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			Channel.MovePlaybackCues(token, sourcePlaybackId, sourceCueIds, destinationPlaybackId, destinationCueId, insertAfter, cueNumberHint, clientId);
		}
		/// <summary>
		/// Hands back the settings object the channel returns, not the rateSettings argument, so
		/// callers should use the return value.
		/// </summary>
		public virtual Weltezo.Acw.Titan.AcwProgrammerRateSettings TagRateSettingsIntoProgrammer(Weltezo.Acw.AcwProgrammerIdPair programmerIds, Weltezo.Acw.Titan.AcwProgrammerRateSettings rateSettings)
		{
			return Channel.TagRateSettingsIntoProgrammer(programmerIds, rateSettings);
		}
		public virtual System.Collections.Generic.List<PlaybackProperties> GetPlaybackProperties(AcwPlaybackType type)
		{
			return Channel.GetPlaybackProperties(type);
		}
		/// <summary>
		/// PlaybackExists and TryGetPlaybackType add no checks of their own for unknown ids. What
		/// an absent id yields is decided entirely by the channel.
		/// </summary>
		public virtual bool PlaybackExists(int playbackId)
		{
			return Channel.PlaybackExists(playbackId);
		}
		public virtual AcwPlaybackType TryGetPlaybackType(int playbackId)
		{
			return Channel.TryGetPlaybackType(playbackId);
		}
		public virtual Weltezo.Acw.Titan.PlaybackInformation GetPlayback(int playbackId)
		{
			return Channel.GetPlayback(playbackId);
		}
		/// <summary>
		/// Both arguments are int ids, playback first and cue second; a reversed call compiles
		/// without warning.
		/// </summary>
		public virtual Weltezo.Acw.Titan.PlaybackCueInformation GetPlaybackCue(int playbackId, int cueId)
		{
			return Channel.GetPlaybackCue(playbackId, cueId);
		}
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueInformation> GetPlaybackCues(int playbackId)
		{
			return Channel.GetPlaybackCues(playbackId);
		}
		public virtual Weltezo.Acw.Titan.PlaybackCueInformation GetPlaybackMemory(int playbackId)
		{
			return Channel.GetPlaybackMemory(playbackId);
		}

		/// <summary>
		/// reverseDirection and stream go through untouched; the returned cue id is the channel's
		/// answer for that stream.
		/// </summary>
		public virtual int GetNextCueIdToAdvanceTo(int playbackId, bool reverseDirection, AcwOutputStream stream)
		{
			return Channel.GetNextCueIdToAdvanceTo(playbackId, reverseDirection, stream);
		}
		public virtual bool IsLoaded(int playbackId, AcwOutputStream stream)
		{
			return Channel.IsLoaded(playbackId, stream);
		}
		public virtual System.Collections.Generic.List<int> GetCueEffects(int cueId)
		{
			return Channel.GetCueEffects(cueId);
		}
		/// <summary>
		/// The three fixture-usage lookups (cues, playbacks, palettes) take the same fixId and
		/// differ only in the channel method they call.
		/// </summary>
		public virtual System.Collections.Generic.List<int> GetCuesWhereFixtureUsed(int fixId)
		{
			return Channel.GetCuesWhereFixtureUsed(fixId);
		}
		public virtual System.Collections.Generic.List<int> GetPlaybacksWhereFixtureUsed(int fixId)
		{
			return Channel.GetPlaybacksWhereFixtureUsed(fixId);
		}
		public virtual System.Collections.Generic.List<int> GetPalettesWhereFixtureUsed(int fixId)
		{
			return Channel.GetPalettesWhereFixtureUsed(fixId);
		}
		/// <summary>
		/// Takes no token, client id or stream, unlike KillPlayback, ReleasePlayback and
		/// FlashPlayback, which carry their own releaseToHome on every call.
		/// </summary>
		public virtual void SetReleaseToHome(bool releaseToHome)
		{
			Channel.SetReleaseToHome(releaseToHome);
		}
		public virtual Weltezo.Acw.Titan.PlaybackUnfoldedPairInformation GetPlaybackUnfolded(int playbackId)
		{
			return Channel.GetPlaybackUnfolded(playbackId);
		}
		/// <summary>
		/// Returns the channel's list of ints. DeleteUnfoldPlayback below takes the same token,
		/// playbackId and clientId triple.
		/// </summary>
		public virtual System.Collections.Generic.List<int> UnfoldPlayback(AcwTransactionToken token, int playbackId, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			return Channel.UnfoldPlayback(token, playbackId, clientId);
		}
		public virtual void DeleteUnfoldPlayback(AcwTransactionToken token, int playbackId, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			Channel.DeleteUnfoldPlayback(token, playbackId, clientId);
		}
		/// <summary>
		/// Three AcwRecordMask values go through in the order mask, forceStoreGroups,
		/// aliasControlsGroups. They share a type, so the compiler will not catch them being
		/// swapped. The int result is whatever the channel returns for the store.
		/// </summary>
		public virtual int StorePlayback(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmerIds, AcwPlaybackType playbackType, AcwRecordMode recordMode, AcwRecordMask mask, AcwRecordMask forceStoreGroups, AcwRecordMask aliasControlsGroups, bool recordPaletteReferences, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			return Channel.StorePlayback(token, programmerIds, playbackType, recordMode, mask, forceStoreGroups, aliasControlsGroups, recordPaletteReferences, clientId);
		}
		public virtual int StoreLinkedPlayback(AcwTransactionToken token, int parentPlaybackId, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			return Channel.StoreLinkedPlayback(token, parentPlaybackId, clientId);
		}
		public virtual int StoreEmptyPlayback(AcwTransactionToken token, AcwPlaybackType playbackType, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			return Channel.StoreEmptyPlayback(token, playbackType, clientId);
		}
		/// <summary>
		/// Takes the same values as InsertPlaybackCue but in a different order: here cueNumber
		/// follows mask, while there it follows playbackId. Copy calls between the two carefully.
		/// </summary>
		public virtual int StorePlaybackCue(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmerIds, int playbackId, AcwRecordMode recordMode, AcwRecordMask mask, float cueNumber, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			return Channel.StorePlaybackCue(token, programmerIds, playbackId, recordMode, mask, cueNumber, clientId);
		}
		/// <summary>
		/// CopyPlayback and MutatePlayback return the channel's int for the resulting playback.
		/// Neither changes sourcePlaybackId here.
		/// </summary>
		public virtual int CopyPlayback(AcwTransactionToken token, int sourcePlaybackId, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			return Channel.CopyPlayback(token, sourcePlaybackId, clientId);
		}
		public virtual int MutatePlayback(AcwTransactionToken token, int sourcePlaybackId, AcwPlaybackType playbackType, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			return Channel.MutatePlayback(token, sourcePlaybackId, playbackType, clientId);
		}
		public virtual void DeletePlayback(AcwTransactionToken token, int playbackId, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			Channel.DeletePlayback(token, playbackId, clientId);
		}
		/// <summary>
		/// The source list, destination id, fixtures and legend are forwarded as given. Nothing
		/// here checks legend or the lists for null or emptiness.
		/// </summary>
		public virtual System.Collections.Generic.List<int> ConvertPlayback(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> sourcePlaybacks, int destinationPlaybackId, System.Collections.Generic.List<AcwFixtureLocation> fixtures, string legend, AcwPlaybackType playbackType, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			return Channel.ConvertPlayback(token, programmerIds, sourcePlaybacks, destinationPlaybackId, fixtures, legend, playbackType, clientId);
		}
		/// <summary>
		/// overwrite and updateOnly are adjacent bools, and recordMode, updateMode and trackingMode
		/// are three enums in a row; keep their positions matched to the channel signature.
		/// </summary>
		public virtual void UpdatePlaybackCue(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmerIds, int playbackId, int cueId, AcwRecordMode recordMode, AcwUpdateMode updateMode, AcwTrackingType trackingMode, AcwRecordMask mask, bool overwrite, bool updateOnly, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			Channel.UpdatePlaybackCue(token, programmerIds, playbackId, cueId, recordMode, updateMode, trackingMode, mask, overwrite, updateOnly, clientId);
		}
		public virtual int InsertPlaybackCue(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmerIds, int playbackId, float cueNumber, AcwRecordMode recordMode, AcwRecordMask mask, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			return Channel.InsertPlaybackCue(token, programmerIds, playbackId, cueNumber, recordMode, mask, clientId);
		}
		public virtual void DeletePlaybackCue(AcwTransactionToken token, int playbackId, int cueId, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			Channel.DeletePlaybackCue(token, playbackId, cueId, clientId);
		}
		public virtual void DeleteEffectFromCue(AcwTransactionToken token, int playbackId, int cueId, int effectId, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			Channel.DeleteEffectFromCue(token, playbackId, cueId, effectId, clientId);
		}
		/// <summary>
		/// Renaming, renumbering and changing a cue number take a token but no client id, unlike
		/// the store and delete calls above.
		/// </summary>
		public virtual void RenamePlayback(AcwTransactionToken token, int playbackId, string name)
		{
			Channel.RenamePlayback(token, playbackId, name);
		}
		public virtual void RenumberPlaybackCues(AcwTransactionToken token, int playbackId)
		{
			Channel.RenumberPlaybackCues(token, playbackId);
		}
		public virtual void ChangePlaybackCueNumber(AcwTransactionToken token, int playbackId, int cueId, float cueNumber)
		{
			Channel.ChangePlaybackCueNumber(token, playbackId, cueId, cueNumber);
		}
		/// <summary>
		/// The type argument of TitanProperty ties each setter to its property set:
		/// PlaybackProperties here, and PlaybackCueProperties for the cue and programmer cue-time
		/// setters below.
		/// </summary>
		public virtual void SetPlaybackPropertyValue(AcwTransactionToken token, int playbackId, TitanProperty<Weltezo.Acw.Titan.PlaybackProperties> value)
		{
			Channel.SetPlaybackPropertyValue(token, playbackId, value);
		}
		public virtual void SetPlaybackCuePropertyValue(AcwTransactionToken token, int playbackId, int cueId, TitanProperty<Weltezo.Acw.Titan.PlaybackCueProperties> value)
		{
			Channel.SetPlaybackCuePropertyValue(token, playbackId, cueId, value);
		}
		public virtual void SetProgrammerCueTimePropertyValue(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmer, TitanProperty<PlaybackCueProperties> value)
		{
			Channel.SetProgrammerCueTimePropertyValue(token, programmer, value);
		}
		/// <summary>
		/// addFlag goes through as given; its effect on the time source is decided by the channel.
		/// </summary>
		public virtual void AlterCuePropertyTimeSource(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmer, TitanProperty<PlaybackCueProperties> value, bool addFlag)
		{
			Channel.AlterCuePropertyTimeSource(token, programmer, value, addFlag);
		}
		public virtual void SetPlaybackReleaseMask(AcwTransactionToken token, int playbackId, AcwRecordMask releaseAttributes)
		{
			Channel.SetPlaybackReleaseMask(token, playbackId, releaseAttributes);
		}
		/// <summary>
		/// SwitchOff and SwitchOn take identical arguments and differ only in the channel method
		/// called, so calling the wrong one compiles silently. The same holds for the
		/// FixtureControls pair below.
		/// </summary>
		public virtual void SwitchOffPlaybackCueFixtures(AcwTransactionToken token, int playbackId, int cueId, System.Collections.Generic.List<int> fixtureIds, AcwRecordMask mask)
		{
			Channel.SwitchOffPlaybackCueFixtures(token, playbackId, cueId, fixtureIds, mask);
		}
		public virtual void SwitchOnPlaybackCueFixtures(AcwTransactionToken token, int playbackId, int cueId, System.Collections.Generic.List<int> fixtureIds, AcwRecordMask mask)
		{
			Channel.SwitchOnPlaybackCueFixtures(token, playbackId, cueId, fixtureIds, mask);
		}
		public virtual void SwitchOffPlaybackCueFixtureControls(AcwTransactionToken token, System.Collections.Generic.List<Weltezo.Acw.Titan.CueControlLink> controls, Weltezo.Acw.Titan.CueControlLink.AcwCueControlProperty cueControlPropertiesToOff)
		{
			Channel.SwitchOffPlaybackCueFixtureControls(token, controls, cueControlPropertiesToOff);
		}
		public virtual void SwitchOnPlaybackCueFixtureControls(AcwTransactionToken token, System.Collections.Generic.List<Weltezo.Acw.Titan.CueControlLink> controls, Weltezo.Acw.Titan.CueControlLink.AcwCueControlProperty cueControlPropertiesToOn)
		{
			Channel.SwitchOnPlaybackCueFixtureControls(token, controls, cueControlPropertiesToOn);
		}
		/// <summary>
		/// The blocked-shape and remove-fixture calls identify the cue with an AcwPlaybackIdPair
		/// rather than separate playback and cue ints. They take ids as IEnumerable&lt;int&gt;.
		/// </summary>
		public virtual void AddBlockedShapesToPlaybackCue(AcwTransactionToken token, AcwPlaybackIdPair playbackId, System.Collections.Generic.IEnumerable<int> shapeIds)
		{
			Channel.AddBlockedShapesToPlaybackCue(token, playbackId, shapeIds);
		}
		public virtual void RemoveBlockedShapesFromPlaybackCue(AcwTransactionToken token, AcwPlaybackIdPair playbackId, System.Collections.Generic.IEnumerable<int> shapeIds)
		{
			Channel.RemoveBlockedShapesFromPlaybackCue(token, playbackId, shapeIds);
		}
		public virtual void RemoveFixturesFromCue(AcwTransactionToken token, Weltezo.Acw.Titan.AcwPlaybackIdPair playbackCueId, System.Collections.Generic.IEnumerable<int> fixtureIds)
		{
			Channel.RemoveFixturesFromCue(token, playbackCueId, fixtureIds);
		}
		/// <summary>
		/// Returns the channel's load results. stream comes before clientId here.
		/// </summary>
		public virtual Weltezo.Acw.Titan.AcwLoadPlaybackResults LoadPlayback(int playbackId, AcwLoadPlaybackType loadType, Weltezo.Acw.Titan.AcwOutputStream stream, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			return Channel.LoadPlayback(playbackId, loadType, stream, clientId);
		}
		public virtual void PreLoadPlayback(int playbackId, float time, Weltezo.Acw.Titan.AcwOutputStream stream)
		{
			Channel.PreLoadPlayback(playbackId, time, stream);
		}
		/// <summary>
		/// fadeTime, releaseMask and releaseToHome are per-call values. This client does not
		/// combine them with the SetReleaseToHome setting.
		/// </summary>
		public virtual void KillPlayback(int playbackId, float fadeTime, AcwRecordMask releaseMask, bool releaseToHome, Weltezo.Acw.Titan.AcwOutputStream stream, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			Channel.KillPlayback(playbackId, fadeTime, releaseMask, releaseToHome, stream, clientId);
		}
		/// <summary>
		/// This call has three bools (useMasterReleaseTime, useMasterReleaseMask, releaseToHome),
		/// and priority sits between stream and clientId. Same-typed swaps compile, so argument
		/// positions must match the channel exactly. The bool result is the channel's.
		/// </summary>
		public virtual bool ReleasePlayback(int playbackId, float fadeTime, bool useMasterReleaseTime, AcwRecordMask releaseMask, bool useMasterReleaseMask, bool releaseToHome, Weltezo.Acw.Titan.AcwOutputStream stream, AcwDefaultPlaybackPriorities priority, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			return Channel.ReleasePlayback(playbackId, fadeTime, useMasterReleaseTime, releaseMask, useMasterReleaseMask, releaseToHome, stream, priority, clientId);
		}
		/// <summary>
		/// The channel's result is cast explicitly to float. Here clientId comes before stream, the
		/// reverse of LoadPlayback and ReleasePlayback.
		/// </summary>
		public virtual float SetPlaybackLevel(int playbackId, LevelAdjust level, AcwClientId clientId, AcwOutputStream stream)
		{
			return (float)Channel.SetPlaybackLevel(playbackId, level, clientId, stream);
		}
		public virtual float GetPlaybackLevel(int playbackId, AcwOutputStream stream)
		{
			return (float)Channel.GetPlaybackLevel(playbackId, stream);
		}
		/// <summary>
		/// Takes the same arguments as SetPlaybackLevel but returns nothing.
		/// </summary>
		public virtual void SetPlaybackManualLevel(int playbackId, LevelAdjust level, AcwClientId clientId, AcwOutputStream stream)
		{
			Channel.SetPlaybackManualLevel(playbackId, level, clientId, stream);
		}
		public virtual void FlashPlayback(int playbackId, bool flashEnable, Weltezo.Acw.Titan.AcwFlashOptions options, float releaseTime, bool releaseToHome, AcwRecordMask releaseMask, Weltezo.Acw.Titan.AcwClientId clientId, Weltezo.Acw.Titan.AcwOutputStream stream)
		{
			Channel.FlashPlayback(playbackId, flashEnable, @options, releaseTime, releaseToHome, releaseMask, clientId, stream);
		}
		/// <summary>
		/// swopEnable and swopAllShapes are separate bools, with releaseToHome between them; keep
		/// their order.
		/// </summary>
		public virtual void SwopPlayback(int playbackId, bool swopEnable, float releaseTime, bool releaseToHome, AcwRecordMask releaseMask, bool swopAllShapes, Weltezo.Acw.Titan.AcwClientId clientId, Weltezo.Acw.Titan.AcwOutputStream stream)
		{
			Channel.SwopPlayback(playbackId, swopEnable, releaseTime, releaseToHome, releaseMask, swopAllShapes, clientId, stream);
		}
		/// <summary>
		/// Most of the cue-control and attribute-time queries that follow address a cue by cueId
		/// alone, with no playback id. GetCueControlIdsForFixtures is the exception and takes an
		/// AcwPlaybackIdPair.
		/// </summary>
		public virtual Weltezo.Acw.Titan.PlaybackCueControlInformation GetCueControlInformation(int cueId, int fixtureId, int controlId)
		{
			return Channel.GetCueControlInformation(cueId, fixtureId, controlId);
		}
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueControlInformation> GetCueControlInformationForFixtures(int cueId, System.Collections.Generic.IEnumerable<int> fixtureIds, AcwRecordMask attributeGroup)
		{
			return Channel.GetCueControlInformationForFixtures(cueId, fixtureIds, attributeGroup);
		}
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueControlInformation> GetCueControlInformationAllFixtures(int cueId, AcwRecordMask attributeGroup)
		{
			return Channel.GetCueControlInformationAllFixtures(cueId, attributeGroup);
		}
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueControlPalettes> GetCueControlPalettesAllFixtures(int cueId)
		{
			return Channel.GetCueControlPalettesAllFixtures(cueId);
		}
		public virtual void SetCueControlInformation(AcwTransactionToken token, System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueControlInformation> info, AcwOutputStream stream, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			Channel.SetCueControlInformation(token, info, stream, clientId);
		}
		/// <summary>
		/// Returns a HashSet of control ids as the channel produced it.
		/// </summary>
		public virtual System.Collections.Generic.HashSet<int> GetCueControlIdsForFixtures(Weltezo.Acw.Titan.AcwPlaybackIdPair playbackCue, System.Collections.Generic.IEnumerable<int> fixtureIds)
		{
			return Channel.GetCueControlIdsForFixtures(playbackCue, fixtureIds);
		}
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.AttributeTimes> GetCueAttributeGroupTimes(int cueId, System.Collections.Generic.IEnumerable<int> fixtureIds, AcwRecordMask attributeGroup)
		{
			return Channel.GetCueAttributeGroupTimes(cueId, fixtureIds, attributeGroup);
		}
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.AttributeTimes> GetCueAttributeGroupTimesAllFixtures(int cueId, AcwRecordMask attributeGroup)
		{
			return Channel.GetCueAttributeGroupTimesAllFixtures(cueId, attributeGroup);
		}
		public virtual Weltezo.Acw.Titan.AttributeTimes GetCueAttributeTimes(int cueId, int fixtureId, int attributeId)
		{
			return Channel.GetCueAttributeTimes(cueId, fixtureId, attributeId);
		}
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.AttributeTimes> GetCueAttributeTimesAllFixtures(int cueId, int attributeId)
		{
			return Channel.GetCueAttributeTimesAllFixtures(cueId, attributeId);
		}
		/// <summary>
		/// Writes the whole times list in one call through the channel, with the token, stream and
		/// client id.
		/// </summary>
		public virtual void SetCueAttributeTimes(AcwTransactionToken token, System.Collections.Generic.List<Weltezo.Acw.Titan.AttributeTimes> times, AcwOutputStream stream, Weltezo.Acw.Titan.AcwClientId clientId)
		{
			Channel.SetCueAttributeTimes(token, times, stream, clientId);
		}
		/// <summary>
		/// Returns the channel's dictionary, keyed by int, with an AcwRecordMask per entry.
		/// </summary>
		public virtual System.Collections.Generic.Dictionary<int, AcwRecordMask> GetCueTimeGroupsForFixtures(int cueId, System.Collections.Generic.List<int> fixtureIds)
		{
			return Channel.GetCueTimeGroupsForFixtures(cueId, fixtureIds);
		}
		/// <summary>
		/// dateTime is System.DateTime through the file's using alias. bpm and setTemporarySpeed
		/// are forwarded as given.
		/// </summary>
		public virtual void SetPlaybackSpeedAndSync(AcwTransactionToken token, int playbackId, float bpm, DateTime dateTime, bool setTemporarySpeed)
		{
			Channel.SetPlaybackSpeedAndSync(token, playbackId, bpm, dateTime, setTemporarySpeed);
		}
		public virtual Weltezo.Acw.AcwFixtureLocation GetPlaybackCueFixtureOrder(int playbackId, int cueId, int fixtureId)
		{
			return Channel.GetPlaybackCueFixtureOrder(playbackId, cueId, fixtureId);
		}
		public virtual void SetPlaybackCueFixtureOrder(AcwTransactionToken token, int playbackId, int cueId, Weltezo.Acw.AcwFixtureLocation fixtureOrder)
		{
			Channel.SetPlaybackCueFixtureOrder(token, playbackId, cueId, fixtureOrder);
		}
		/// <summary>
		/// startLevel, endLevel and accuracy are three floats in a row; their order is only checked
		/// by position.
		/// </summary>
		public virtual bool IsPlaybackLevelMatched(int playbackId, float startLevel, float endLevel, float accuracy, AcwOutputStream stream)
		{
			return Channel.IsPlaybackLevelMatched(playbackId, startLevel, endLevel, accuracy, stream);
		}
		/// <summary>
		/// SetPlaybackAutoload takes an AutoloadInformation action, while RemoveAutoload takes a
		/// target playback id.
		/// </summary>
		public virtual void SetPlaybackAutoload(AcwTransactionToken token, int playbackId, int cueId, Weltezo.Acw.Titan.AutoloadInformation action)
		{
			Channel.SetPlaybackAutoload(token, playbackId, cueId, action);
		}
		public virtual void RemoveAutoload(AcwTransactionToken token, int playbackId, int cueId, int targetPlaybackId)
		{
			Channel.RemoveAutoload(token, playbackId, cueId, targetPlaybackId);
		}
		/// <summary>
		/// The macro id is a string, unlike the int ids used elsewhere; add and remove take the
		/// same arguments.
		/// </summary>
		public virtual void AddMacroLink(AcwTransactionToken token, int playbackId, int cueId, string macroId)
		{
			Channel.AddMacroLink(token, playbackId, cueId, macroId);
		}
		public virtual void RemoveMacroLink(AcwTransactionToken token, int playbackId, int cueId, string macroId)
		{
			Channel.RemoveMacroLink(token, playbackId, cueId, macroId);
		}
		/// <summary>
		/// Returns a list of the same element type that PerformCueUpdate and PerformPaletteUpdate
		/// accept as fixtureControlCues.
		/// </summary>
		public virtual System.Collections.Generic.List<Weltezo.Acw.Titan.FixtureControlPlaybackCueInformation> GetAvailableUpdates(Weltezo.Acw.AcwProgrammerIdPair programmerIds, AcwRecordMask mask)
		{
			return Channel.GetAvailableUpdates(programmerIds, mask);
		}
		public virtual void PerformCueUpdate(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<Weltezo.Acw.Titan.FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask)
		{
			Channel.PerformCueUpdate(token, programmerIds, fixtureControlCues, mask);
		}
		public virtual void PerformPaletteUpdate(AcwTransactionToken token, Weltezo.Acw.AcwProgrammerIdPair programmerIds, int paletteId, System.Collections.Generic.List<Weltezo.Acw.Titan.FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask, bool autoUpdatePalettePlaybacks)
		{
			Channel.PerformPaletteUpdate(token, programmerIds, paletteId, fixtureControlCues, mask, autoUpdatePalettePlaybacks);
		}
		/// <summary>
		/// Takes the same arguments as MovePlaybackCues, plus copyLegend and copyTrackedValues.
		/// </summary>
		public virtual void CopyPlaybackCues(AcwTransactionToken token, int sourcePlaybackId, System.Collections.Generic.List<int> sourceCueIds, int destinationPlaybackId, int destinationCueId, bool insertAfter, float cueNumberHint, bool copyLegend, bool copyTrackedValues, AcwClientId clientId)
		{
			Channel.CopyPlaybackCues(token, sourcePlaybackId, sourceCueIds, destinationPlaybackId, destinationCueId, insertAfter, cueNumberHint, copyLegend, copyTrackedValues, clientId);
		}
		/// <summary>
		/// The user-number members cast Channel to IAcwUserNumber. If the channel does not
		/// implement it, each call throws InvalidCastException rather than reaching the service.
		/// </summary>
		public virtual int GetTitanIdFromUserNumber(AcwUserNumber userNumber)
		{
			return ((IAcwUserNumber)(Channel)).GetTitanIdFromUserNumber(userNumber);
		}
		public virtual void SetUserNumber(AcwTransactionToken token, int titanId, AcwUserNumber userNumber)
		{
			((IAcwUserNumber)(Channel)).SetUserNumber(token, titanId, userNumber);
		}
		public virtual void SetUserNumbers(AcwTransactionToken token, System.Collections.Generic.Dictionary<int, AcwUserNumber> idToUserNumber)
		{
			((IAcwUserNumber)(Channel)).SetUserNumbers(token, idToUserNumber);
		}
		/// <summary>
		/// start is passed by ref, so any value the channel writes back into it is visible to the
		/// caller after the call.
		/// </summary>
		public virtual System.Collections.Generic.Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(System.Collections.Generic.IEnumerable<int> ids, System.Collections.Generic.HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first)
		{
			return ((IAcwUserNumber)(Channel)).GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first);
		}
		public virtual bool DoesUserNumberExist(AcwUserNumber userNumber)
		{
			return ((IAcwUserNumber)(Channel)).DoesUserNumberExist(userNumber);
		}
		/// <summary>
		/// searchup is forwarded as given.
		/// </summary>
		public virtual AcwUserNumber GetNextFreeUserNumber(AcwUserNumber start, bool searchup)
		{
			return ((IAcwUserNumber)(Channel)).GetNextFreeUserNumber(start, searchup);
		}
		/// <summary>
		/// The cast to IAcwServiceKeepAlive means a channel lacking that interface makes Ping throw
		/// InvalidCastException instead of returning false.
		/// </summary>
		public virtual bool Ping()
		{
			return ((IAcwServiceKeepAlive)(Channel)).Ping();
		}
	}
}
