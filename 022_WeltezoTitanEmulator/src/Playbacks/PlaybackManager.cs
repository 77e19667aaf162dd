/*
 * Keeps the emulator's playbacks in memory, keyed by id, and answers playback queries and
 * live-control calls from that store. Load builds Playback objects from XML child elements named
 * Playback and passes palette-type ones on to Palettes. RegisterPlayback adds a single playback
 * and records which playback owns each of its cues. Each lookup first calls
 * EmulatorHub.CommunicationDelay and then reads a Playback by id. The control calls change a
 * playback's live state or level and post the resulting live state through
 * EmulatorHub.NotificationManager. IdManager and Palettes must be set before Load runs, and Reset
 * empties both maps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Entities;
using Weltezo.Menus.Maths;
using System.Xml.XPath;

namespace Weltezo.TitanEmulator.Playbacks
{
    /// <summary>
    /// Two dictionaries hold all the state. One maps playback ids to playbacks and the other maps
    /// cue ids to their owning playback ids. Every implemented lookup, query and control member
    /// works through these maps.
    /// </summary>
    class PlaybackManager : IManager, ILivePlayback, ICueLibrary, IPlaybackEvents, IAcwServiceKeepAlive
    {
        /// <summary>
        /// Keyed by Playback.Id. Load overwrites an existing entry with the same id, while
        /// RegisterPlayback uses Add and so throws ArgumentException on a duplicate id. Indexer
        /// lookups on an unknown id throw KeyNotFoundException, and PlaybackExists and
        /// TryGetPlaybackType are the shown ways to test for an id without throwing.
        /// </summary>
        private Dictionary<int, Playback> playbackIdMap = new Dictionary<int, Playback>(); 
        /// <summary>
        /// Maps each cue id to the id of the playback that holds it. Among the shown methods, only
        /// RegisterPlayback writes to it, and only GetPlaybackCue reads it, when that call is given
        /// playback id 0.
        /// </summary>
        private Dictionary<int, int> cueIdToPlaybackIdMap = new Dictionary<int, int>(); 

        /// <summary>
        /// Empties both maps. IdManager and Palettes are left as they are, so a later Load can run
        /// straight away with the same collaborators.
        /// </summary>
        public void Reset()
        {
            playbackIdMap.Clear();
            cueIdToPlaybackIdMap.Clear();
        }

        /// <summary>
        /// Passed to every Playback.Load call, so it has to be assigned before Load is called.
        /// </summary>
        internal IdManager IdManager { get; set; }
        /// <summary>
        /// Load dereferences this for every Palette-type playback. If it is still null when such an
        /// element is read, Load throws NullReferenceException partway through, and the playbacks
        /// read before that point stay in the map.
        /// </summary>
        public PaletteManager Palettes { get; set; }

        /// <summary>
        /// Adds to whatever the map already holds, because nothing is cleared here; call Reset
        /// first to replace the contents. If a later element has the same id as an earlier one, the
        /// later playback replaces the earlier one in the map.
        /// </summary>
        public void Load(XPathNavigator node)
        {
            // The relative XPath "Playback" matches only direct child elements of node with that
            // name. Deeper descendants are not visited.
            foreach (XPathNavigator child in node.Select("Playback"))
            {
                var playback = new Playback();

                playback.Load(child, IdManager);
                // The playback is stored under its id before any palette handling, so it is in the
                // map even if the Palettes call then throws.
                playbackIdMap[playback.Id] = playback;

                // Only playbacks of type Palette are handed to the palette manager. All of them,
                // palettes included, are also stored in playbackIdMap, which is why PlaybacksUsing
                // has to filter them apart.
                if (playback.Type == AcwPlaybackType.Palette)
                {
                    Palettes.Load(playback);
                }
            }
        }

        public string XmlNodeName
        {
            get { return "Playbacks";  }
        }

        public int EventFrequency
        {
            // The getter always answers 3. The setter discards the value it is given.
            get { return 3; }
            set { }
        }

        public void Subscribe(Weltezo.Acw.Titan.Playbacks.Events.PlaybackEvents eventId, Weltezo.Acw.Events.IAcwEventFilter filter, string clientId, bool masterClient)
        {
        }

        public void UnSubscribe(Weltezo.Acw.Titan.Playbacks.Events.PlaybackEvents eventId, string clientId)
        {
        }

        public void UnSubscribeAll(string clientId)
        {
        }

        /// <summary>
        /// The Add comes before any cue is mapped, so when the id already exists the exception
        /// leaves the cue map untouched. If a cue id already belongs to another playback, this call
        /// remaps it to the new one.
        /// </summary>
        internal void RegisterPlayback(Playback playback)
        {
            playbackIdMap.Add(playback.Id, playback);

            foreach (var cue in playback.Cues)
            {
                cueIdToPlaybackIdMap[cue] = playback.Id;
            }
        }

        public PlaybackInformation GetPlayback(int playbackId)
        {
            EmulatorHub.CommunicationDelay();
            // An id that is not in the map throws KeyNotFoundException. Call PlaybackExists first
            // if the id may be unknown.
            return playbackIdMap[playbackId].GetInformation();
        }

        /// <summary>
        /// A playback id of 0 means "find the owner from the cue id". For example, after a playback
        /// with id 12 has been registered with cue 57, GetPlaybackCue(0, 57) resolves playback 12
        /// and returns playbackIdMap[12].GetCue(57).
        /// </summary>
        public PlaybackCueInformation GetPlaybackCue(int playbackId, int cueId)
        {
            EmulatorHub.CommunicationDelay();

            if (playbackId == 0)
            {
                // A cue id that no registered playback holds throws KeyNotFoundException here.
                playbackId = cueIdToPlaybackIdMap[cueId]; 
            }

            return playbackIdMap[playbackId].GetCue(cueId);
        }

        public bool PlaybackExists(int playbackId)
        {
            EmulatorHub.CommunicationDelay();

            // Unlike GetPlayback, this answers false for an unknown id instead of throwing.
            return playbackIdMap.ContainsKey(playbackId);
        }

        public List<PlaybackInformation> Playbacks
        {
            get 
            { 
                EmulatorHub.CommunicationDelay();
                // Builds a new list on each read, with one delay call whatever the number of
                // playbacks. The order follows the dictionary's enumeration, which is not a
                // defined sort order.
                return playbackIdMap.Values.Select(p => p.GetInformation()).ToList(); }
        }

        public void SetPlaybackCuePropertyValue(AcwTransactionToken token, int playbackId, int cueId, TitanProperty<PlaybackCueProperties> value)
        {
            EmulatorHub.CommunicationDelay();
        }

        public List<int> LivePlaybacks
        {
            get 
            {
                EmulatorHub.CommunicationDelay();
                // Answers only the ids of the playbacks whose IsLive flag is currently set. The
                // result is a fresh list each time it is read.
                return playbackIdMap.Values.Where(p => p.IsLive).Select(p => p.Id).ToList();
            }
        }

        /// <summary>
        /// Fires the playback's next cue (its first when it is not live) and posts its new live
        /// state. The fade time is not used: the cue is live at once.
        /// </summary>
        public void Play(int playbackId, float overrideFadeTime, AcwOutputStream stream, AcwClientId clientId)
        {
            // overrideFadeTime and clientId are not read. The value that Fire returns for the
            // stream is posted as the changed live state.
            EmulatorHub.CommunicationDelay();
            EmulatorHub.NotificationManager.PostLiveStateChanged(playbackIdMap[playbackId].Fire(stream));
        }

        public void FireNextCue(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            // Passes -1 as the fade time, which Play ignores. The single delay call therefore
            // comes from inside Play.
            Play(playbackId, -1f, stream, clientId);
        }

        /// <summary>
        /// Answers whether the playback was live; times, masks and priority are not used.
        /// </summary>
        public bool ReleasePlayback(int playbackId, float fadeTime, bool useMasterReleaseTime, AcwRecordMask releaseMask, bool useMasterReleaseMask, bool releaseToHome, AcwOutputStream stream, AcwDefaultPlaybackPriorities priority, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            var playback = playbackIdMap[playbackId];
            // IsLive is read before Release so that the return value describes the state before
            // this call. A playback that was not live still goes through Release and still has its
            // state posted, but the call answers false.
            bool wasLive = playback.IsLive;
            playback.Release();
            // The live state is read after Release, so the posted notification carries the
            // released state.
            EmulatorHub.NotificationManager.PostLiveStateChanged(playback.GetLiveState(stream));
            return wasLive;
        }

        public LivePlaybackInformation LiveState(int playbackId, AcwOutputStream stream)
        {
            EmulatorHub.CommunicationDelay();
            // Reads the state directly and posts nothing. This makes it the read-only counterpart
            // of the control methods that notify.
            return playbackIdMap[playbackId].GetLiveState(stream);
        }

        #region IAcwServiceKeepAlive Members

        public bool Ping()
        {
            // Answers true straight away, without the delay call that the other queries make.
            return true;
        }

        #endregion

        public void AutoFireRecordedCue(int playbackId, int cueId, AcwOutputStream stream, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
        }

        public void SetReleaseToHome(bool releaseToHome)
        {
            EmulatorHub.CommunicationDelay();
        }

        public void AddBlockedShapesToPlaybackCue(AcwTransactionToken token, AcwPlaybackIdPair playbackId, IEnumerable<int> shapeIds)
        {
            throw new NotImplementedException();
        }

        public void AddMacroLink(AcwTransactionToken token, int playbackId, int cueId, string macroId)
        {
            throw new NotImplementedException();
        }

        public void AlterCuePropertyTimeSource(AcwTransactionToken token, AcwProgrammerIdPair programmer, TitanProperty<PlaybackCueProperties> value, bool addFlag)
        {
            throw new NotImplementedException();
        }

        public void ChangePlaybackCueNumber(AcwTransactionToken token, int playbackId, int cueId, float cueNumber)
        {
            throw new NotImplementedException();
        }

        public List<int> ConvertPlayback(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, List<int> sourcePlaybacks, int destinationPlaybackId, List<AcwFixtureLocation> fixtures, string legend, AcwPlaybackType playbackType, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public int CopyPlayback(AcwTransactionToken token, int sourcePlaybackId, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void CopyPlaybackCues(AcwTransactionToken token, int sourcePlaybackId, List<int> sourceCueIds, int destinationPlaybackId, int destinationCueId, bool insertAfter, float cueNumberHint, bool copyLegend, bool copyTrackedValues, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void DeleteEffectFromCue(AcwTransactionToken token, int playbackId, int cueId, int effectId, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void DeletePlayback(AcwTransactionToken token, int playbackId, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void DeletePlaybackCue(AcwTransactionToken token, int playbackId, int cueId, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void DeleteUnfoldPlayback(AcwTransactionToken token, int playbackId, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void FlashPlayback(int playbackId, bool flashEnable, AcwFlashOptions options, float releaseTime, bool releaseToHome, AcwRecordMask releaseMask, AcwClientId clientId, AcwOutputStream stream)
        {
            throw new NotImplementedException();
        }

        public List<FixtureControlPlaybackCueInformation> GetAvailableUpdates(AcwProgrammerIdPair programmerIds, AcwRecordMask mask)
        {
            throw new NotImplementedException();
        }

        public List<AttributeTimes> GetCueAttributeGroupTimes(int cueId, IEnumerable<int> fixtureIds, AcwRecordMask attributeGroup)
        {
            throw new NotImplementedException();
        }

        public List<AttributeTimes> GetCueAttributeGroupTimesAllFixtures(int cueId, AcwRecordMask attributeGroup)
        {
            throw new NotImplementedException();
        }

        public AttributeTimes GetCueAttributeTimes(int cueId, int fixtureId, int attributeId)
        {
            throw new NotImplementedException();
        }

        public List<AttributeTimes> GetCueAttributeTimesAllFixtures(int cueId, int attributeId)
        {
            throw new NotImplementedException();
        }

        public HashSet<int> GetCueControlIdsForFixtures(AcwPlaybackIdPair playbackCue, IEnumerable<int> fixtureIds)
        {
            throw new NotImplementedException();
        }

        public PlaybackCueControlInformation GetCueControlInformation(int cueId, int fixtureId, int controlId)
        {
            throw new NotImplementedException();
        }

        public List<PlaybackCueControlInformation> GetCueControlInformationAllFixtures(int cueId, AcwRecordMask attributeGroup)
        {
            throw new NotImplementedException();
        }

        public List<PlaybackCueControlInformation> GetCueControlInformationForFixtures(int cueId, IEnumerable<int> fixtureIds, AcwRecordMask attributeGroup)
        {
            throw new NotImplementedException();
        }

        public List<PlaybackCueControlPalettes> GetCueControlPalettesAllFixtures(int cueId)
        {
            throw new NotImplementedException();
        }

        public List<int> GetCueEffects(int cueId)
        {
            throw new NotImplementedException();
        }

        public Dictionary<int, AcwRecordMask> GetCueTimeGroupsForFixtures(int cueId, List<int> fixtureIds)
        {
            throw new NotImplementedException();
        }

        public List<int> GetCuesWhereFixtureUsed(int fixId)
        {
            EmulatorHub.CommunicationDelay();
            // Only non-palette playbacks that hold the fixture are searched. Their cue ids are
            // then flattened into one list, so cues held by palettes are never included. CuesUsing
            // runs twice for each matching playback: once inside the filter and once here.
            return PlaybacksUsing(fixId, false).SelectMany(playback => playback.CuesUsing(fixId)).ToList();
        }

        /// <summary>
        /// The palettes, or the other playbacks, with a cue that holds the fixture.
        /// </summary>
        IEnumerable<Playback> PlaybacksUsing(int fixId, bool palettes)
        {
            // Comparing the type test against the flag selects exactly one group. A flag of true
            // keeps only Palette playbacks, and a flag of false keeps every other type. A playback
            // is kept only when at least one of its cues uses the fixture.
            return playbackIdMap.Values.Where(playback => (playback.Type == AcwPlaybackType.Palette) == palettes && playback.CuesUsing(fixId).Any());
        }

        public int GetNextCueIdToAdvanceTo(int playbackId, bool reverseDirection, AcwOutputStream stream)
        {
            throw new NotImplementedException();
        }

        public List<int> GetPalettesWhereFixtureUsed(int fixId)
        {
            EmulatorHub.CommunicationDelay();
            // Answers the ids of the palette-type playbacks with a cue that holds the fixture. Its
            // counterpart for non-palette playbacks is GetPlaybacksWhereFixtureUsed.
            return PlaybacksUsing(fixId, true).Select(playback => playback.Id).ToList();
        }

        public AcwFixtureLocation GetPlaybackCueFixtureOrder(int playbackId, int cueId, int fixtureId)
        {
            throw new NotImplementedException();
        }

        public List<PlaybackCueInformation> GetPlaybackCues(int playbackId)
        {
            throw new NotImplementedException();
        }

        public float GetPlaybackLevel(int playbackId, AcwOutputStream stream)
        {
            throw new NotImplementedException();
        }

        public PlaybackCueInformation GetPlaybackMemory(int playbackId)
        {
            throw new NotImplementedException();
        }

        public List<PlaybackProperties> GetPlaybackProperties(AcwPlaybackType type)
        {
            throw new NotImplementedException();
        }

        public PlaybackUnfoldedPairInformation GetPlaybackUnfolded(int playbackId)
        {
            throw new NotImplementedException();
        }

        public List<int> GetPlaybacksWhereFixtureUsed(int fixId)
        {
            EmulatorHub.CommunicationDelay();
            // Answers the same playbacks whose cues GetCuesWhereFixtureUsed lists, but as playback
            // ids instead of cue ids.
            return PlaybacksUsing(fixId, false).Select(playback => playback.Id).ToList();
        }

        public int InsertPlaybackCue(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int playbackId, float cueNumber, AcwRecordMode recordMode, AcwRecordMask mask, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public bool IsLoaded(int playbackId, AcwOutputStream stream)
        {
            EmulatorHub.CommunicationDelay();
            // Treats "loaded" as IsLive and does not read the stream argument. An unknown id
            // throws KeyNotFoundException.
            return playbackIdMap[playbackId].IsLive;
        }

        /// <summary>
        /// Whether the fader's move from one level to the other passed the playback's level,
        /// give or take the accuracy.
        /// </summary>
        public bool IsPlaybackLevelMatched(int playbackId, float startLevel, float endLevel, float accuracy, AcwOutputStream stream)
        {
            EmulatorHub.CommunicationDelay();
            float level = playbackIdMap[playbackId].Level;
            // The start and end levels may come in either order. For example, start 0.8, end 0.2
            // and accuracy 0.05 give the range 0.15 to 0.85, so a level of 0.5 answers true and
            // 0.9 answers false. Both ends of the range are inclusive.
            return Math.Min(startLevel, endLevel) - accuracy <= level && level <= Math.Max(startLevel, endLevel) + accuracy;
        }

        /// <summary>
        /// Releases the playback as ReleasePlayback does.
        /// </summary>
        public void KillPlayback(int playbackId, float fadeTime, AcwRecordMask releaseMask, bool releaseToHome, AcwOutputStream stream, AcwClientId clientId)
        {
            // Sends false for both "use master" flags and the default priority, and discards the
            // returned bool. The delay and the notification both come from ReleasePlayback.
            ReleasePlayback(playbackId, fadeTime, false, releaseMask, false, releaseToHome, stream, default(AcwDefaultPlaybackPriorities), clientId);
        }

        /// <summary>
        /// Loads the playback live before its first cue; one that is live stays as it is.
        /// </summary>
        public AcwLoadPlaybackResults LoadPlayback(int playbackId, AcwLoadPlaybackType loadType, AcwOutputStream stream, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            var playback = playbackIdMap[playbackId];
            // When Playback.Load reports false, no notification is posted and AlreadyLoaded is
            // returned. loadType is not read, so every load type behaves the same way.
            if (!playback.Load()) return AcwLoadPlaybackResults.AlreadyLoaded;
            // Posted only after an actual load, and it carries the state read after the load.
            EmulatorHub.NotificationManager.PostLiveStateChanged(playback.GetLiveState(stream));
            return AcwLoadPlaybackResults.Loaded;
        }

        public void MovePlaybackCues(AcwTransactionToken token, int sourcePlaybackId, List<int> sourceCueIds, int destinationPlaybackId, int destinationCueId, bool insertAfter, float cueNumberHint, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public int MutatePlayback(AcwTransactionToken token, int sourcePlaybackId, AcwPlaybackType playbackType, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void PerformCueUpdate(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, List<FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask)
        {
            throw new NotImplementedException();
        }

        public void PerformPaletteUpdate(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int paletteId, List<FixtureControlPlaybackCueInformation> fixtureControlCues, AcwRecordMask mask, bool autoUpdatePalettePlaybacks)
        {
            throw new NotImplementedException();
        }

        public void PreLoadPlayback(int playbackId, float time, AcwOutputStream stream)
        {
            throw new NotImplementedException();
        }

        public void RemoveAutoload(AcwTransactionToken token, int playbackId, int cueId, int targetPlaybackId)
        {
            throw new NotImplementedException();
        }

        public void RemoveBlockedShapesFromPlaybackCue(AcwTransactionToken token, AcwPlaybackIdPair playbackId, IEnumerable<int> shapeIds)
        {
            throw new NotImplementedException();
        }

        public void RemoveFixturesFromCue(AcwTransactionToken token, AcwPlaybackIdPair playbackCueId, IEnumerable<int> fixtureIds)
        {
            throw new NotImplementedException();
        }

        public void RemoveMacroLink(AcwTransactionToken token, int playbackId, int cueId, string macroId)
        {
            throw new NotImplementedException();
        }

        public void RenamePlayback(AcwTransactionToken token, int playbackId, string name)
        {
            throw new NotImplementedException();
        }

        public void RenumberPlaybackCues(AcwTransactionToken token, int playbackId)
        {
            throw new NotImplementedException();
        }

        public void SetCueAttributeTimes(AcwTransactionToken token, List<AttributeTimes> times, AcwOutputStream stream, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void SetCueControlInformation(AcwTransactionToken token, List<PlaybackCueControlInformation> info, AcwOutputStream stream, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void SetPlaybackAutoload(AcwTransactionToken token, int playbackId, int cueId, AutoloadInformation action)
        {
            throw new NotImplementedException();
        }

        public void SetPlaybackCueFixtureOrder(AcwTransactionToken token, int playbackId, int cueId, AcwFixtureLocation fixtureOrder)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets the playback's level (a delta from the level it has) and answers it.
        /// </summary>
        public float SetPlaybackLevel(int playbackId, LevelAdjust level, AcwClientId clientId, AcwOutputStream stream)
        {
            EmulatorHub.CommunicationDelay();
            var playback = playbackIdMap[playbackId];
            // A Delta adjustment is added to the current level and then clamped to the range 0 to
            // 1. For example, 0.7 + 0.5 stores 1, and 0.2 - 0.5 stores 0. Any other adjustment
            // type stores level.Level exactly as given.
            playback.Level = level.Adjustment == AdjustmentType.Delta ? Math.Min(Math.Max(playback.Level + level.Level, 0), 1) : level.Level;
            // The live state is read after the new level is stored. The value returned below is
            // that stored level, after any clamping.
            EmulatorHub.NotificationManager.PostLiveStateChanged(playback.GetLiveState(stream));
            return playback.Level;
        }

        public void SetPlaybackManualLevel(int playbackId, LevelAdjust level, AcwClientId clientId, AcwOutputStream stream)
        {
            throw new NotImplementedException();
        }

        public void SetPlaybackPropertyValue(AcwTransactionToken token, int playbackId, TitanProperty<PlaybackProperties> value)
        {
            throw new NotImplementedException();
        }

        public void SetPlaybackReleaseMask(AcwTransactionToken token, int playbackId, AcwRecordMask releaseAttributes)
        {
            throw new NotImplementedException();
        }

        public void SetPlaybackSpeedAndSync(AcwTransactionToken token, int playbackId, float bpm, DateTime dateTime, bool setTemporarySpeed)
        {
            throw new NotImplementedException();
        }

        public void SetProgrammerCueTimePropertyValue(AcwTransactionToken token, AcwProgrammerIdPair programmer, TitanProperty<PlaybackCueProperties> value)
        {
            throw new NotImplementedException();
        }

        public int StoreEmptyPlayback(AcwTransactionToken token, AcwPlaybackType playbackType, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public int StoreLinkedPlayback(AcwTransactionToken token, int parentPlaybackId, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public int StorePlayback(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, AcwPlaybackType playbackType, AcwRecordMode recordMode, AcwRecordMask mask, AcwRecordMask forceStoreGroups, AcwRecordMask aliasControlsGroups, bool recordPaletteReferences, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public int StorePlaybackCue(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int playbackId, AcwRecordMode recordMode, AcwRecordMask mask, float cueNumber, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void SwitchOffPlaybackCueFixtureControls(AcwTransactionToken token, List<CueControlLink> controls, CueControlLink.AcwCueControlProperty cueControlPropertiesToOff)
        {
            throw new NotImplementedException();
        }

        public void SwitchOffPlaybackCueFixtures(AcwTransactionToken token, int playbackId, int cueId, List<int> fixtureIds, AcwRecordMask mask)
        {
            throw new NotImplementedException();
        }

        public void SwitchOnPlaybackCueFixtureControls(AcwTransactionToken token, List<CueControlLink> controls, CueControlLink.AcwCueControlProperty cueControlPropertiesToOn)
        {
            throw new NotImplementedException();
        }

        public void SwitchOnPlaybackCueFixtures(AcwTransactionToken token, int playbackId, int cueId, List<int> fixtureIds, AcwRecordMask mask)
        {
            throw new NotImplementedException();
        }

        public void SwopPlayback(int playbackId, bool swopEnable, float releaseTime, bool releaseToHome, AcwRecordMask releaseMask, bool swopAllShapes, AcwClientId clientId, AcwOutputStream stream)
        {
            throw new NotImplementedException();
        }

        public AcwProgrammerRateSettings TagRateSettingsIntoProgrammer(AcwProgrammerIdPair programmerIds, AcwProgrammerRateSettings rateSettings)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The playback's type, or None when no playback has the id.
        /// </summary>
        public AcwPlaybackType TryGetPlaybackType(int playbackId)
        {
            EmulatorHub.CommunicationDelay();
            Playback playback;
            // TryGetValue avoids the KeyNotFoundException that the indexer-based lookups throw. An
            // unknown id answers AcwPlaybackType.None instead.
            return playbackIdMap.TryGetValue(playbackId, out playback) ? playback.Type : AcwPlaybackType.None;
        }

        public List<int> UnfoldPlayback(AcwTransactionToken token, int playbackId, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void UpdatePlaybackCue(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int playbackId, int cueId, AcwRecordMode recordMode, AcwUpdateMode updateMode, AcwTrackingType trackingMode, AcwRecordMask mask, bool overwrite, bool updateOnly, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public List<PlaybackCueListInformation> PlaybackCueLists
        {
            get { throw new NotImplementedException(); }
        }

        public List<PlaybackCueInformation> PlaybackMemories
        {
            get { throw new NotImplementedException(); }
        }

        public void CancelLiveLinkPending(int playbackId, AcwOutputStream stream, AcwClientId client)
        {
            throw new NotImplementedException();
        }

        public void GoBackToPlaybackPreviousCue(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void GoToCue(int playbackId, int cueId, float overrideFadeTime, AcwOutputStream stream, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void Pause(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void ReviewLivePlaybackCue(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void SetNextCue(int playbackId, int cueId, AcwOutputStream stream, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void SnapBack(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void SnapNext(int playbackId, AcwOutputStream stream, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public void SnapToCue(int playbackId, int cueId, AcwOutputStream stream, AcwClientId clientId)
        {
            throw new NotImplementedException();
        }

        public bool DoesUserNumberExist(AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        public AcwUserNumber GetNextFreeUserNumber(AcwUserNumber start, bool searchup)
        {
            throw new NotImplementedException();
        }

        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first)
        {
            throw new NotImplementedException();
        }

        public int GetTitanIdFromUserNumber(AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        public void SetUserNumber(AcwTransactionToken token, int titanId, AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        public void SetUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            throw new NotImplementedException();
        }

        public List<AcwEventDefinition<Weltezo.Acw.Titan.Playbacks.Events.PlaybackEvents>> AvailableEvents
        {
            get { throw new NotImplementedException(); }
        }
    }
}
