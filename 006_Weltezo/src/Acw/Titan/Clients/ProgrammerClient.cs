/*
 * Exposes the programmer service as a session client in which every member is a one-line
 * pass-through to the base class's channel, returning its result unchanged and keeping no state of
 * its own. Most members name their target with an AcwProgrammerIdPair, and many also pass the
 * acting AcwClientId. The AB-mode members take both a live pair and an AB pair, and
 * CommitProgrammer takes a source pair and a destination pair. No member catches exceptions, so
 * channel failures reach the caller directly.
 */
namespace Weltezo.Acw.Titan.Clients {
    using Weltezo.Acw.Titan.Clients;
    using System.ServiceModel;
    using System.Collections.Generic;
    using System.ServiceModel.Channels;
    
    
    /// <summary>
    /// Callbacks, if any, may run concurrently on worker threads; this class holds no mutable
    /// fields, so concurrent calls share only the base class's channel.
    /// </summary>
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ProgrammerClient : Weltezo.Acw.AcwSessionClientBase<IProgrammer>, IProgrammer, Weltezo.Acw.IAcwServiceKeepAlive {
        
        /// <summary>
        /// Stores the binding and endpoint in base-class properties; the parameterless constructor
        /// below sets neither.
        /// </summary>
        public ProgrammerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        public ProgrammerClient() {
        }
        
        /// <summary>
        /// Returns the PlaybackInformation the service produces for the created programmer; stream
        /// and programmerType are forwarded unchanged.
        /// </summary>
        public virtual Weltezo.Acw.Titan.PlaybackInformation CreateProgrammer(AcwClientId clientId, Weltezo.Acw.Titan.AcwOutputStream stream, ProgrammerType programmerType) {
            return base.Channel.CreateProgrammer(clientId, stream, programmerType);
        }
        
        public virtual ContextProgrammerCollection GetPanelProgrammerPlaybacks(AcwClientId clientId) {
            return base.Channel.GetPanelProgrammerPlaybacks(clientId);
        }
        
        public virtual bool DoesPanelProgrammerExist(AcwClientId clientId) {
            return base.Channel.DoesPanelProgrammerExist(clientId);
        }
        
        public virtual System.Collections.Generic.IEnumerable<int> GetProgrammerFixtures(AcwProgrammerIdPair programmerIds) {
            return base.Channel.GetProgrammerFixtures(programmerIds);
        }
        
        public virtual System.Collections.Generic.IEnumerable<int> GetPalettesInProgrammer(AcwProgrammerIdPair programmerIds) {
            return base.Channel.GetPalettesInProgrammer(programmerIds);
        }
        
        /// <summary>
        /// Takes a plain int array of programmer playback ids instead of an id pair, so several
        /// programmers are queried in one call.
        /// </summary>
        public virtual AcwAppliedProgrammerPalettes GetPalettesAppliedInProgrammers(int[] programmerPlaybackIds) {
            return base.Channel.GetPalettesAppliedInProgrammers(programmerPlaybackIds);
        }
        
        /// <summary>
        /// previousCue is a second id pair sent alongside the target pair; both go to the service
        /// unchanged.
        /// </summary>
        public virtual void TryCue(AcwProgrammerIdPair programmerIds, AcwProgrammerIdPair previousCue, Weltezo.Acw.Titan.AcwOutputStream stream, AcwClientId clientId) {
            base.Channel.TryCue(programmerIds, previousCue, stream, clientId);
        }
        
        /// <summary>
        /// The three fixture-order members share one signature. The list is passed as given, so the
        /// order of its elements is the order the service receives.
        /// </summary>
        public virtual void AddEditFixturesOrdered(System.Collections.Generic.List<Weltezo.Acw.AcwFixtureLocation> fixtures, AcwProgrammerIdPair programmerIds, AcwClientId clientId) {
            base.Channel.AddEditFixturesOrdered(fixtures, programmerIds, clientId);
        }
        
        public virtual void SetEditFixturesOrdered(System.Collections.Generic.List<Weltezo.Acw.AcwFixtureLocation> fixtures, AcwProgrammerIdPair programmerIds, AcwClientId clientId) {
            base.Channel.SetEditFixturesOrdered(fixtures, programmerIds, clientId);
        }
        
        public virtual void UpdateEditFixturesOrder(System.Collections.Generic.List<Weltezo.Acw.AcwFixtureLocation> fixtures, AcwProgrammerIdPair programmerIds, AcwClientId clientId) {
            base.Channel.UpdateEditFixturesOrder(fixtures, programmerIds, clientId);
        }
        
        /// <summary>
        /// The boolean comes straight from the service; nothing is cached, so each check is a round
        /// trip.
        /// </summary>
        public virtual bool IsFixtureControlInProgrammer(int FixtureId, int ControlId, AcwProgrammerIdPair programmerIds) {
            return base.Channel.IsFixtureControlInProgrammer(FixtureId, ControlId, programmerIds);
        }
        
        public virtual void SetBlindMode(bool BlindModeActive, AcwProgrammerIdPair blindProgrammerIds, AcwClientId clientId) {
            base.Channel.SetBlindMode(BlindModeActive, blindProgrammerIds, clientId);
        }
        
        public virtual void SetPresetLevel(System.Collections.Generic.List<FixtureLevel> levels, AcwProgrammerIdPair programmerIds, AcwClientId clientId) {
            base.Channel.SetPresetLevel(levels, programmerIds, clientId);
        }
        
        /// <summary>
        /// Unlike most members, this takes no programmer id pair; only clearOptions and clientId
        /// reach the service.
        /// </summary>
        public virtual void ClearProgrammer(ClearOptions clearOptions, AcwClientId clientId) {
            base.Channel.ClearProgrammer(clearOptions, clientId);
        }
        
        public virtual void LocateProgrammerCueTimes(AcwProgrammerIdPair programmers) {
            base.Channel.LocateProgrammerCueTimes(programmers);
        }
        
        /// <summary>
        /// mask and locateMode are forwarded unchanged alongside the fixture locations, and the
        /// sequence is not enumerated here.
        /// </summary>
        public virtual void LocateFixtures(AcwClientId clientId, System.Collections.Generic.IEnumerable<Weltezo.Acw.AcwFixtureLocation> fixtureIds, AcwRecordMask mask, AcwLocateMode locateMode, AcwProgrammerIdPair programmerIds) {
            base.Channel.LocateFixtures(clientId, fixtureIds, mask, locateMode, programmerIds);
        }
        
        public virtual void LocateFixtureControls(AcwClientId clientId, System.Collections.Generic.IEnumerable<Weltezo.Acw.AcwFixtureLocation> fixtureIds, System.Collections.Generic.List<int> controlIds, AcwProgrammerIdPair programmerIds) {
            base.Channel.LocateFixtureControls(clientId, fixtureIds, controlIds, programmerIds);
        }
        
        public virtual void LocateShapeFixturesDimmer(int shapeId, AcwProgrammerIdPair programmerIds, AcwClientId clientId) {
            base.Channel.LocateShapeFixturesDimmer(shapeId, programmerIds, clientId);
        }
        
        /// <summary>
        /// RecordLocate and RecordRelease take identical parameters, including a transaction token,
        /// and differ only in the channel operation they invoke.
        /// </summary>
        public virtual void RecordLocate(AcwTransactionToken token, AcwRecordMask mask, AcwRecordMask aliasControlsGroups, bool shared, AcwProgrammerIdPair programmerIds, AcwClientId clientId) {
            base.Channel.RecordLocate(token, mask, aliasControlsGroups, shared, programmerIds, clientId);
        }
        
        public virtual void RecordRelease(AcwTransactionToken token, AcwRecordMask mask, AcwRecordMask aliasControlsGroups, bool shared, AcwProgrammerIdPair programmerIds, AcwClientId clientId) {
            base.Channel.RecordRelease(token, mask, aliasControlsGroups, shared, programmerIds, clientId);
        }
        
        /// <summary>
        /// Returns the list built by the service; mask is forwarded as given and no filtering
        /// happens in this client.
        /// </summary>
        public virtual System.Collections.Generic.List<FixtureControlInformation> GetAllControlsInProgrammer(AcwRecordMask mask, AcwProgrammerIdPair programmerIds) {
            return base.Channel.GetAllControlsInProgrammer(mask, programmerIds);
        }
        
        public virtual void IncludePlayback(int playbackId, AcwProgrammerIdPair programmerIds, AcwClientId clientId) {
            base.Channel.IncludePlayback(playbackId, programmerIds, clientId);
        }
        
        public virtual void IncludeCue(int playbackId, int cueId, AcwProgrammerIdPair programmerIds, AcwClientId clientId) {
            base.Channel.IncludeCue(playbackId, cueId, programmerIds, clientId);
        }
        
        /// <summary>
        /// Filtered form of IncludeCue: fixtureIds, attributeMask and includeCueTimes travel with
        /// the same playback, cue, pair and client arguments.
        /// </summary>
        public virtual void IncludeCueFiltered(int playbackId, int cueId, System.Collections.Generic.List<int> fixtureIds, AcwRecordMask attributeMask, bool includeCueTimes, AcwProgrammerIdPair programmerIds, AcwClientId clientId) {
            base.Channel.IncludeCueFiltered(playbackId, cueId, fixtureIds, attributeMask, includeCueTimes, programmerIds, clientId);
        }
        
        /// <summary>
        /// Returns the AcwPaletteMode the service computes from the three masks; this client
        /// records nothing itself.
        /// </summary>
        public virtual AcwPaletteMode GuessRecordPaletteMode(AcwRecordMask mask, AcwRecordMask forceRecordGroups, AcwRecordMask aliasControlsGroups, AcwProgrammerIdPair programmerIds) {
            return base.Channel.GuessRecordPaletteMode(mask, forceRecordGroups, aliasControlsGroups, programmerIds);
        }
        
        /// <summary>
        /// Returns the int from the service; LoadRestorePoint and DeleteRestorePoint each take an
        /// int restorePointId.
        /// </summary>
        public virtual int SaveRestorePoint(AcwProgrammerIdPair programmerIds, bool includePaletteReferenceInSnapShot, AcwClientId clientId) {
            return base.Channel.SaveRestorePoint(programmerIds, includePaletteReferenceInSnapShot, clientId);
        }
        
        public virtual void LoadRestorePoint(int restorePointId, RestoreMode mode, AcwProgrammerIdPair programmerIds, AcwClientId clientId) {
            base.Channel.LoadRestorePoint(restorePointId, mode, programmerIds, clientId);
        }
        
        /// <summary>
        /// Takes no id pair; only the restore point id and the client id are sent.
        /// </summary>
        public virtual void DeleteRestorePoint(int restorePointId, AcwClientId clientId) {
            base.Channel.DeleteRestorePoint(restorePointId, clientId);
        }
        
        public virtual void RefireProgrammer(AcwProgrammerIdPair programmerIds) {
            base.Channel.RefireProgrammer(programmerIds);
        }
        
        /// <summary>
        /// Enter, Commit and Discard each take a live pair and an AB pair, but in different orders:
        /// CommitABMode puts clientId first and DiscardABMode lists the AB pair before the live
        /// pair. Because both pairs share a type, swapped arguments compile, so check each call
        /// against its own signature.
        /// </summary>
        public virtual void EnterABMode(AcwProgrammerIdPair liveProgrammerIds, AcwProgrammerIdPair abProgrammerIds, AcwClientId clientId) {
            base.Channel.EnterABMode(liveProgrammerIds, abProgrammerIds, clientId);
        }
        
        public virtual void CommitABMode(AcwClientId clientId, AcwProgrammerIdPair liveProgrammerIds, AcwProgrammerIdPair abProgrammerIds, AcwTimeSpan fadeTime, bool exitAbMode) {
            base.Channel.CommitABMode(clientId, liveProgrammerIds, abProgrammerIds, fadeTime, exitAbMode);
        }
        
        /// <summary>
        /// fadeTime and fixtureOverlap are plain floats here, whereas CommitABMode takes its fade
        /// as an AcwTimeSpan.
        /// </summary>
        public virtual void CommitProgrammer(AcwProgrammerIdPair sourceProgrammerIds, AcwProgrammerIdPair destProgrammerIds, float fadeTime, float fixtureOverlap, AcwClientId clientId) {
            base.Channel.CommitProgrammer(sourceProgrammerIds, destProgrammerIds, fadeTime, fixtureOverlap, clientId);
        }
        
        /// <summary>
        /// exitABMode plays the same role as the exitAbMode flag on CommitABMode; both are
        /// forwarded unchanged.
        /// </summary>
        public virtual void DiscardABMode(AcwProgrammerIdPair abProgrammerIds, AcwProgrammerIdPair liveProgrammerIds, bool exitABMode, AcwClientId clientId) {
            base.Channel.DiscardABMode(abProgrammerIds, liveProgrammerIds, exitABMode, clientId);
        }
        
        /// <summary>
        /// Needs only the client id and the preload time; no programmer pairs are sent.
        /// </summary>
        public virtual void PreloadABState(AcwClientId clientId, AcwTimeSpan preloadTime) {
            base.Channel.PreloadABState(clientId, preloadTime);
        }
        
        /// <summary>
        /// Returns the service's bool. Nothing is caught here, so a channel exception reaches the
        /// caller rather than becoming false.
        /// </summary>
        public virtual bool Ping() {
            return base.Channel.Ping();
        }
    }
}
