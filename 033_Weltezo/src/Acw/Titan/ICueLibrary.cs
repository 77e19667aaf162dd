/*
 * Defines the WCF service contract through which clients read, record, edit and run playbacks and
 * their cues, and look up which cues, playbacks and palettes use a fixture. Lookups are by int
 * playback, cue and fixture ids. Most operations that change stored playbacks or cues take an
 * AcwTransactionToken first. The load, release, level, flash and swop operations instead take an
 * AcwOutputStream and no token. Failures reach clients as declared typed faults, and operations
 * whose declared types can carry other runtime types list those types for the serializer. The
 * contract also takes in the operations of IAcwUserNumber and IAcwServiceKeepAlive.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

using Weltezo.Menus.Maths;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// SessionMode.Required makes WCF reject a binding without session support, such as
    /// BasicHttpBinding, when the host or the client channel opens. Every client of this contract
    /// therefore talks to it over a sessionful channel.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface ICueLibrary : IAcwUserNumber, IAcwServiceKeepAlive
    {
        /// <summary>
        /// Reports whether a playback id is present. Many calls below declare
        /// TitanPlaybackNotFoundException for an unknown id, but this one declares only the general
        /// TitanException.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        bool PlaybackExists(int playbackId);
        
        /// <summary>
        /// Because the OperationContract sits on the getter, WCF exposes this property as an
        /// operation named get_Playbacks. Over a WCF channel each read returns a newly deserialized
        /// list, not a live view.
        /// </summary>
        System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackInformation> Playbacks {
            [System.ServiceModel.OperationContractAttribute]
            [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
            get;
        }
        
        /// <summary>
        /// The declared return type is the base PlaybackInformation. The four known types let the
        /// serializer send a programmer, cue list, chase or unfolded information object in its
        /// place, so callers can type-test the result. A new derived playback type must be listed
        /// here, or made known in some other way, or sending it fails.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.PlaybackProgrammerInformation))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.PlaybackCueListInformation))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.PlaybackChaseInformation))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.PlaybackUnfoldedInformation))]
        Weltezo.Acw.Titan.PlaybackInformation GetPlayback(int playbackId);
        
        /// <summary>
        /// Declares separate faults for an unknown cue and an unknown playback, so a caller can
        /// tell which of the two ids was rejected.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        Weltezo.Acw.Titan.PlaybackCueInformation GetPlaybackCue(int playbackId, int cueId);
        
        /// <summary>
        /// Returns every cue of one playback as PlaybackCueInformation, the same type that
        /// GetPlaybackCue returns for a single cue. An unknown playback id is declared to fault
        /// with TitanPlaybackNotFoundException.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueInformation> GetPlaybackCues(int playbackId);
        
        /// <summary>
        /// Exposed to WCF as get_PlaybackMemories. Its elements are PlaybackCueInformation, the
        /// same type that GetPlaybackMemory returns for one playback id.
        /// </summary>
        System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueInformation> PlaybackMemories {
            [System.ServiceModel.OperationContractAttribute]
            [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
            get;
        }
        
        /// <summary>
        /// Takes only a playback id, with no cue id, and returns a single PlaybackCueInformation,
        /// the element type of PlaybackMemories.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        Weltezo.Acw.Titan.PlaybackCueInformation GetPlaybackMemory(int playbackId);
        
        /// <summary>
        /// Exposed as get_PlaybackCueLists. Its element type is already PlaybackCueListInformation,
        /// so callers get that type without the known-type lookup that GetPlayback relies on.
        /// </summary>
        System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueListInformation> PlaybackCueLists {
            [System.ServiceModel.OperationContractAttribute]
            [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
            get;
        }

        /// <summary>
        /// Takes an AcwOutputStream, as LoadPlayback and the other live operations do, so the
        /// loaded state is asked about one stream at a time.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        bool IsLoaded(int playbackId, AcwOutputStream stream);
        
        /// <summary>
        /// Takes a cue id with no playback id and returns the effects as int ids.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        System.Collections.Generic.List<int> GetCueEffects(int cueId);
        
        /// <summary>
        /// Returns the int ids of cues that use the given fixture. Like the two queries after it,
        /// it declares only TitanException, with no fixture-not-found fault.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        System.Collections.Generic.List<int> GetCuesWhereFixtureUsed(int fixId);
        
        /// <summary>
        /// Same fixture id input as GetCuesWhereFixtureUsed, but returns playback ids.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        System.Collections.Generic.List<int> GetPlaybacksWhereFixtureUsed(int fixId);
        
        /// <summary>
        /// Same fixture id input again, returning palette ids.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        System.Collections.Generic.List<int> GetPalettesWhereFixtureUsed(int fixId);
        
        /// <summary>
        /// Declares no fault contract, so clients have no typed fault to catch here. It sets the
        /// flag with no playback id, whereas KillPlayback, ReleasePlayback, FlashPlayback,
        /// FlashPlaybackWithTimes and SwopPlayback each take their own releaseToHome argument per
        /// call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        void SetReleaseToHome(bool releaseToHome);
        
        /// <summary>
        /// Returns a single pair information object for one playback's unfolded state. Compare
        /// UnfoldPlayback, which returns only a list of int ids.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        Weltezo.Acw.Titan.PlaybackUnfoldedPairInformation GetPlaybackUnfolded(int playbackId);
        
        /// <summary>
        /// Takes the playback id and a client id and returns int ids. Neither this call nor
        /// DeleteUnfoldPlayback takes a transaction token.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        System.Collections.Generic.List<int> UnfoldPlayback(int playbackId, AcwClientId clientId);
        
        /// <summary>
        /// Takes the same playbackId and clientId arguments as UnfoldPlayback and returns nothing.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void DeleteUnfoldPlayback(int playbackId, AcwClientId clientId);
        
        /// <summary>
        /// Records from the programmer pair under three separate AcwRecordMask arguments: mask,
        /// forceStoreGroups and aliasControlsGroups. They share a type and sit next to each other,
        /// so swapping two of them still compiles. Named arguments at call sites keep them apart.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        int StorePlayback(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, AcwPlaybackType playbackType, AcwRecordMode recordMode, AcwRecordMask mask, AcwRecordMask forceStoreGroups, AcwRecordMask aliasControlsGroups, bool recordPaletteReferences, AcwClientId clientId);
        
        /// <summary>
        /// Takes no programmer ids, unlike StorePlayback. The parentPlaybackId is its only playback
        /// input, and TitanPlaybackNotFoundException is declared for it.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        int StoreLinkedPlayback(AcwTransactionToken token, int parentPlaybackId, AcwClientId clientId);
        
        /// <summary>
        /// Takes no programmer ids and no source playback, yet declares cue-not-found and
        /// playback-not-found faults as well as TitanException.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        int StoreEmptyPlayback(AcwTransactionToken token, AcwPlaybackType playbackType, AcwClientId clientId);
        
        /// <summary>
        /// cueNumber is a float, while the rest of the contract addresses cues by an int cueId. A
        /// cue's number, such as 1.5, and its id are therefore separate values.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        int StorePlaybackCue(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int playbackId, AcwRecordMode recordMode, AcwRecordMask mask, float cueNumber, AcwClientId clientId);
        
        /// <summary>
        /// Takes the source playback as its only playback id and returns an int.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        int CopyPlayback(AcwTransactionToken token, int sourcePlaybackId, AcwClientId clientId);
        
        /// <summary>
        /// Takes the same arguments as CopyPlayback plus a target AcwPlaybackType.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        int MutatePlayback(AcwTransactionToken token, int sourcePlaybackId, AcwPlaybackType playbackType, AcwClientId clientId);
        
        /// <summary>
        /// Removes one playback under a token. Like the store and copy calls, it also takes a
        /// clientId.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void DeletePlayback(AcwTransactionToken token, int playbackId, AcwClientId clientId);
        
        /// <summary>
        /// Takes several source playback ids, a destination id, a fixture location list and a
        /// legend string, and returns a list of ints. Although it takes playback ids, it declares
        /// only TitanException and no TitanPlaybackNotFoundException.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        System.Collections.Generic.List<int> ConvertPlayback(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<int> sourcePlaybacks, int destinationPlaybackId, System.Collections.Generic.List<Weltezo.Acw.Titan.FixtureLocation> fixtures, string legend, AcwPlaybackType playbackType, AcwClientId clientId);
        
        /// <summary>
        /// The result is shaped by three enums (recordMode, updateMode, trackingMode) plus a mask.
        /// overwrite and updateOnly are adjacent bools, so swapping them compiles without notice;
        /// naming them at the call site guards against that.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        void UpdatePlaybackCue(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int playbackId, int cueId, AcwRecordMode recordMode, AcwUpdateMode updateMode, AcwTrackingType trackingMode, AcwRecordMask mask, bool overwrite, bool updateOnly, AcwClientId clientId);
        
        /// <summary>
        /// The argument order differs from StorePlaybackCue. Here cueNumber comes before recordMode
        /// and mask, while StorePlaybackCue takes recordMode and mask first and cueNumber last.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        int InsertPlaybackCue(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int playbackId, float cueNumber, AcwRecordMode recordMode, AcwRecordMask mask, AcwClientId clientId);
        
        /// <summary>
        /// Needs both the playback id and the cue id. Each id has its own declared not-found fault.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        void DeletePlaybackCue(AcwTransactionToken token, int playbackId, int cueId, AcwClientId clientId);
        
        /// <summary>
        /// This is the only operation in the contract that declares
        /// TitanPixelMapEffectNotFoundException. It declares it alongside the playback, cue and
        /// general faults for the effectId it takes.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPixelMapEffectNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        void DeleteEffectFromCue(AcwTransactionToken token, int playbackId, int cueId, int effectId, AcwClientId clientId);
        
        /// <summary>
        /// Renames by a plain string under a token and takes no clientId. RenumberPlaybackCues and
        /// ChangePlaybackCueNumber below also take a token but no client id.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void RenamePlayback(AcwTransactionToken token, int playbackId, string name);
        
        /// <summary>
        /// Takes no cue ids, so the renumbering applies to the whole playback given.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void RenumberPlaybackCues(AcwTransactionToken token, int playbackId);
        
        /// <summary>
        /// The cue is named by its int cueId and given a new float cueNumber. The id and the number
        /// are separate values.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void ChangePlaybackCueNumber(AcwTransactionToken token, int playbackId, int cueId, float cueNumber);

        /// <summary>
        /// Whatever value the property carries must have a runtime type the serializer knows. This
        /// list names the value types allowed for a playback property, among them enums,
        /// System.TimeSpan and AcwTimeSpan. A property whose value has any other type needs an
        /// entry added here, or the call fails to serialize.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwCueListFaderControl))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwTimeSpan))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwOutputStream))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwColour))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.TimeSpan))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwMoveInDarkMode))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwBeatCount))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwShapeSizePlaybackOption))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.PlaybackProperties))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwPlaybackEffectTracking))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwShapeLTPType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwPaletteMode))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwChasePlayOrder))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwControlSource))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwMaster))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwChaseGlobalLink))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwCueMode))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwPlaybackType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwRecordMask))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwUserNumber))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwClientId))]
        void SetPlaybackPropertyValue(AcwTransactionToken token, int playbackId, Weltezo.Acw.Titan.TitanProperty<Weltezo.Acw.Titan.PlaybackProperties> value);

        /// <summary>
        /// Keeps its own known-type list, separate from SetPlaybackPropertyValue's. It adds
        /// AcwTrackingType, AcwFrameRate, FixtureLocation, AcwLinkType and AutoloadInformation, and
        /// lacks AcwBeatCount and AcwMaster, so the two lists are maintained apart. It declares no
        /// fault contract.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.TimeSpan))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwCueListFaderControl))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwTimeSpan))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwTrackingType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwColour))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwFrameRate))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwMoveInDarkMode))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.FixtureLocation))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwShapeSizePlaybackOption))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwControlSource))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwPaletteMode))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwLinkType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwChasePlayOrder))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwPlaybackType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwUserNumber))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwRecordMask))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwChaseGlobalLink))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AutoloadInformation))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwCueMode))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.PlaybackCueProperties))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwClientId))]
        void SetPlaybackCuePropertyValue(AcwTransactionToken token, int playbackId, int cueId, Weltezo.Acw.Titan.TitanProperty<Weltezo.Acw.Titan.PlaybackCueProperties> value);
        
        /// <summary>
        /// Takes a programmer pair instead of playback and cue ids, yet uses the same
        /// TitanProperty&lt;PlaybackCueProperties&gt; type. Only AcwTimeSpan, AcwColour,
        /// System.TimeSpan and PlaybackCueProperties are listed as known types for the value.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwTimeSpan))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.AcwColour))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.TimeSpan))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.PlaybackCueProperties))]
        void SetProgrammerCueTimePropertyValue(AcwTransactionToken token, AcwProgrammerIdPair programmer, Weltezo.Acw.Titan.TitanProperty<Weltezo.Acw.Titan.PlaybackCueProperties> value);
        
        /// <summary>
        /// Uses the same property type and programmer pair as SetProgrammerCueTimePropertyValue,
        /// plus an addFlag bool. It lists only PlaybackCueProperties as a known type.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Weltezo.Acw.Titan.PlaybackCueProperties))]
        void AlterCuePropertyTimeSource(AcwTransactionToken token, AcwProgrammerIdPair programmer, Weltezo.Acw.Titan.TitanProperty<Weltezo.Acw.Titan.PlaybackCueProperties> value, bool addFlag);
        
        /// <summary>
        /// Sets a release mask on a playback under a token. KillPlayback and ReleasePlayback, by
        /// contrast, receive a releaseMask on each call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void SetPlaybackReleaseMask(AcwTransactionToken token, int playbackId, AcwRecordMask releaseAttributes);
        
        /// <summary>
        /// This and SwitchOnPlaybackCueFixtures have identical parameter lists, so only the method
        /// name tells them apart and a mix-up still compiles.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanFixtureNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        void SwitchOffPlaybackCueFixtures(AcwTransactionToken token, int playbackId, int cueId, System.Collections.Generic.List<int> fixtureIds, AcwRecordMask mask);
        
        /// <summary>
        /// The switch-on counterpart of SwitchOffPlaybackCueFixtures, taking the same fixture id
        /// list and mask.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanFixtureNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        void SwitchOnPlaybackCueFixtures(AcwTransactionToken token, int playbackId, int cueId, System.Collections.Generic.List<int> fixtureIds, AcwRecordMask mask);
        
        /// <summary>
        /// Takes a list of CueControlLink items and a selector from the nested
        /// AcwCueControlProperty type, rather than separate playback, cue and fixture ids.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanFixtureNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        void SwitchOffPlaybackCueFixtureControls(AcwTransactionToken token, System.Collections.Generic.List<Weltezo.Acw.Titan.CueControlLink> controls, Weltezo.Acw.Titan.CueControlLink.AcwCueControlProperty cueControlPropertiesToOff);
        
        /// <summary>
        /// Same shape as SwitchOffPlaybackCueFixtureControls. Only the name and the parameter name
        /// cueControlPropertiesToOn differ.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanFixtureNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        void SwitchOnPlaybackCueFixtureControls(AcwTransactionToken token, System.Collections.Generic.List<Weltezo.Acw.Titan.CueControlLink> controls, Weltezo.Acw.Titan.CueControlLink.AcwCueControlProperty cueControlPropertiesToOn);
        
        /// <summary>
        /// Addresses the cue through one AcwPlaybackIdPair. The shape ids are an
        /// IEnumerable&lt;int&gt; that the serializer enumerates in full on the sending side, so a
        /// lazily built sequence runs at call time.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void AddBlockedShapesToPlaybackCue(AcwTransactionToken token, AcwPlaybackIdPair playbackId, System.Collections.Generic.IEnumerable<int> shapeIds);
        
        /// <summary>
        /// Mirror of AddBlockedShapesToPlaybackCue, with the same pair addressing and the same
        /// enumerated shape id sequence.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void RemoveBlockedShapesFromPlaybackCue(AcwTransactionToken token, AcwPlaybackIdPair playbackId, System.Collections.Generic.IEnumerable<int> shapeIds);
        
        /// <summary>
        /// Also addresses the cue by AcwPlaybackIdPair, named playbackCueId here. It declares only
        /// TitanException.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void RemoveFixturesFromCue(AcwTransactionToken token, AcwPlaybackIdPair playbackCueId, System.Collections.Generic.IEnumerable<int> fixtureIds);
        
        /// <summary>
        /// The reload bool and the stream shape the load, and the outcome comes back as an
        /// AcwLoadPlaybackResults value rather than through a fault alone.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        AcwLoadPlaybackResults LoadPlayback(int playbackId, bool reload, AcwOutputStream stream, AcwClientId clientId);
        
        /// <summary>
        /// Takes a float time and a stream, but neither a client id nor a token.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void PreLoadPlayback(int playbackId, float time, AcwOutputStream stream);
        
        /// <summary>
        /// Takes fadeTime, releaseMask and releaseToHome directly, with no flags that defer them to
        /// master settings.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void KillPlayback(int playbackId, float fadeTime, AcwRecordMask releaseMask, bool releaseToHome, AcwOutputStream stream, AcwClientId clientId);
        
        /// <summary>
        /// Each explicit value is paired with a flag: fadeTime with useMasterReleaseTime, and
        /// releaseMask with useMasterReleaseMask. Callers therefore pass both. It also takes a
        /// priority and returns a bool.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        bool ReleasePlayback(int playbackId, float fadeTime, bool useMasterReleaseTime, AcwRecordMask releaseMask, bool useMasterReleaseMask, bool releaseToHome, AcwOutputStream stream, AcwDefaultPlaybackPriorities priority, AcwClientId clientId);

        /// <summary>
        /// Takes a LevelAdjust and returns a float. It puts clientId before stream, the reverse of
        /// LoadPlayback and KillPlayback; because the two types differ, swapping them fails to
        /// compile.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        float SetPlaybackLevel(int playbackId, Weltezo.Menus.Maths.LevelAdjust level, AcwClientId clientId, AcwOutputStream stream);
        
        /// <summary>
        /// Reads the level for one stream and takes no client id.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        float GetPlaybackLevel(int playbackId, AcwOutputStream stream);
        
        /// <summary>
        /// Takes a raw float level instead of a LevelAdjust, with the same clientId-then-stream
        /// order as SetPlaybackLevel.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void SetPlaybackManualLevel(int playbackId, float level, AcwClientId clientId, AcwOutputStream stream);
        
        /// <summary>
        /// Has the same parameter types in the same order as FlashPlaybackWithTimes. Only the first
        /// bool's name differs, flashEnable here and enable there.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void FlashPlayback(int playbackId, bool flashEnable, float releaseTime, bool releaseToHome, AcwClientId clientId, AcwOutputStream stream);
        
        /// <summary>
        /// Its argument list matches FlashPlayback type for type, so the choice between the two
        /// rests on the method name alone.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void FlashPlaybackWithTimes(int playbackId, bool enable, float releaseTime, bool releaseToHome, AcwClientId clientId, AcwOutputStream stream);
        
        /// <summary>
        /// Adds swopAllShapes to the flash argument list. swopEnable, releaseToHome and
        /// swopAllShapes are three bools in a row, easy to misplace by position.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void SwopPlayback(int playbackId, bool swopEnable, float releaseTime, bool releaseToHome, bool swopAllShapes, AcwClientId clientId, AcwOutputStream stream);
        
        /// <summary>
        /// Takes cue, fixture and control ids with no playback id. It declares separate faults for
        /// an unknown cue and an unknown fixture.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanFixtureNotFoundException))]
        Weltezo.Acw.Titan.PlaybackCueControlInformation GetCueControlInformation(int cueId, int fixtureId, int controlId);
        
        /// <summary>
        /// The batch form of GetCueControlInformation over a fixture id list, narrowed by an
        /// attribute group mask.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanFixtureNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueControlInformation> GetCueControlInformationForFixtures(int cueId, System.Collections.Generic.List<int> fixtureIds, AcwRecordMask attributeGroup);
        
        /// <summary>
        /// The all-fixture form. It passes no fixture ids and declares no fixture-not-found fault.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueControlInformation> GetCueControlInformationAllFixtures(int cueId, AcwRecordMask attributeGroup);
        
        /// <summary>
        /// Returns PlaybackCueControlPalettes for one cue, with no fixture list or mask to narrow
        /// it.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueControlPalettes> GetCueControlPalettesAllFixtures(int cueId);
        
        /// <summary>
        /// Writes back a list of PlaybackCueControlInformation, the type the
        /// GetCueControlInformation calls return. It runs under a token and takes a stream and a
        /// client id.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanFixtureNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        void SetCueControlInformation(AcwTransactionToken token, System.Collections.Generic.List<Weltezo.Acw.Titan.PlaybackCueControlInformation> info, AcwOutputStream stream, AcwClientId clientId);
        
        /// <summary>
        /// The fixture ids are an IEnumerable&lt;int&gt;, enumerated in full when the request is
        /// serialized.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanFixtureNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        System.Collections.Generic.List<Weltezo.Acw.Titan.AttributeTimes> GetCueAttributeGroupTimes(int cueId, System.Collections.Generic.IEnumerable<int> fixtureIds, AcwRecordMask attributeGroup);
        
        /// <summary>
        /// Marked obsolete, so compiling a call gives a warning that names
        /// GetCueControlInformationAllFixtures. The attribute does not remove the operation from
        /// the WCF contract.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ObsoleteAttribute("Please use GetCueControlInformationAllFixtures instead")]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        System.Collections.Generic.List<Weltezo.Acw.Titan.AttributeTimes> GetCueAttributeGroupTimesAllFixtures(int cueId, AcwRecordMask attributeGroup);
        
        /// <summary>
        /// Marked obsolete with a warning that names GetCueControlInformation. It remains an
        /// exposed operation.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanFixtureNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ObsoleteAttribute("Please use GetCueControlInformation instead")]
        Weltezo.Acw.Titan.AttributeTimes GetCueAttributeTimes(int cueId, int fixtureId, int attributeId);
        
        /// <summary>
        /// Unlike its two neighbours that return AttributeTimes, this one is not marked obsolete.
        /// It takes one attributeId and covers all fixtures.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        System.Collections.Generic.List<Weltezo.Acw.Titan.AttributeTimes> GetCueAttributeTimesAllFixtures(int cueId, int attributeId);
        
        /// <summary>
        /// Writes a list of AttributeTimes, the type the GetCueAttribute reads return, under a
        /// token with a stream and a client id.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void SetCueAttributeTimes(AcwTransactionToken token, System.Collections.Generic.List<Weltezo.Acw.Titan.AttributeTimes> times, AcwOutputStream stream, AcwClientId clientId);
        
        /// <summary>
        /// The Dictionary&lt;int, AcwRecordMask&gt; result is sent by the data contract serializer
        /// as a collection of key/value entries. A dictionary cannot hold a key twice, so each key
        /// appears once in the result.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        System.Collections.Generic.Dictionary<int, AcwRecordMask> GetCueTimeGroupsForFixtures(int cueId, System.Collections.Generic.List<int> fixtureIds);

        /// <summary>
        /// Takes a float bpm, a DateTime and a setTemporarySpeed bool. The DataContractSerializer
        /// writes the DateTime with its Kind, so a Local value travels with the sender's offset.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void SetPlaybackSpeedAndSync(AcwTransactionToken token, int playbackId, float bpm, System.DateTime dateTime, bool setTemporarySpeed);

        /// <summary>
        /// Reads one fixture's FixtureLocation within a given playback and cue, the same type that
        /// SetPlaybackCueFixtureOrder writes.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        Weltezo.Acw.Titan.FixtureLocation GetPlaybackCueFixtureOrder(int playbackId, int cueId, int fixtureId);

        /// <summary>
        /// Writes the FixtureLocation for a cue under a token. It takes no separate fixture id,
        /// unlike the matching get call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void SetPlaybackCueFixtureOrder(AcwTransactionToken token, int playbackId, int cueId, Weltezo.Acw.Titan.FixtureLocation fixtureOrder);

        /// <summary>
        /// Takes startLevel, endLevel and accuracy as three adjacent floats, plus a stream, and
        /// returns a bool. Because the floats are positional, swapping two of them compiles.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        bool IsPlaybackLevelMatched(int playbackId, float startLevel, float endLevel, float accuracy, AcwOutputStream stream);
        
        /// <summary>
        /// Attaches an AutoloadInformation to a cue. AutoloadInformation is also a known type of
        /// SetPlaybackCuePropertyValue.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void SetPlaybackAutoload(AcwTransactionToken token, int playbackId, int cueId, Weltezo.Acw.Titan.AutoloadInformation action);

        /// <summary>
        /// Removal names a targetPlaybackId as well as the playback and cue, so an autoload is
        /// picked out by its target.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void RemoveAutoload(AcwTransactionToken token, int playbackId, int cueId, int targetPlaybackId);

        /// <summary>
        /// Links a macro to a cue by a string macroId, not by an int id as the other ids in this
        /// contract are.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void AddMacroLink(AcwTransactionToken token, int playbackId, int cueId, string macroId);

        /// <summary>
        /// Takes the same arguments as AddMacroLink and identifies the link by the same string
        /// macroId.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        void RemoveMacroLink(AcwTransactionToken token, int playbackId, int cueId, string macroId);

        /// <summary>
        /// Returns FixtureControlPlaybackCueInformation items, the element type that
        /// PerformCueUpdate and PerformPaletteUpdate accept. Its result can be passed to either
        /// one.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        System.Collections.Generic.List<Weltezo.Acw.Titan.FixtureControlPlaybackCueInformation> GetAvailableUpdates(AcwProgrammerIdPair programmerIds, AcwRecordMask mask);

        /// <summary>
        /// Applies updates to the listed fixture control cues from the programmer pair, under a
        /// token and a mask.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void PerformCueUpdate(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, System.Collections.Generic.List<Weltezo.Acw.Titan.FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask);

        /// <summary>
        /// Same inputs as PerformCueUpdate, plus a paletteId and an autoUpdatePalettePlaybacks
        /// bool.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void PerformPaletteUpdate(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int paletteId, System.Collections.Generic.List<Weltezo.Acw.Titan.FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask, bool autoUpdatePalettePlaybacks);

        /// <summary>
        /// Placement comes from destinationCueId, the insertAfter bool and a float cueNumberHint.
        /// copyLegend and copyTrackedValues are adjacent bools, so their order matters at call
        /// sites.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void CopyPlaybackCues(AcwTransactionToken token, int sourcePlaybackId, System.Collections.Generic.List<int> sourceCueIds, int destinationPlaybackId, int destinationCueId, bool insertAfter, float cueNumberHint, bool copyLegend, bool copyTrackedValues, AcwClientId clientId);

        /// <summary>
        /// Takes the same placement arguments as CopyPlaybackCues, but without the copyLegend and
        /// copyTrackedValues flags.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanCueNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanPlaybackNotFoundException))]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        void MovePlaybackCues(AcwTransactionToken token, int sourcePlaybackId, System.Collections.Generic.List<int> sourceCueIds, int destinationPlaybackId, int destinationCueId, bool insertAfter, float cueNumberHint, AcwClientId clientId);

        /// <summary>
        /// Takes an AcwProgrammerRateSettings and returns one for the programmer pair. It runs
        /// without a transaction token.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(Weltezo.Acw.Titan.TitanException))]
        AcwProgrammerRateSettings TagRateSettingsIntoProgrammer(AcwProgrammerIdPair programmerIds, AcwProgrammerRateSettings rateSettings);
        
    }
}
