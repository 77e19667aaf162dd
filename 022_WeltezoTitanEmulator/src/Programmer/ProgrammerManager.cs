/*
 * Serves programmer requests from panel clients and keeps just enough state for the edit window
 * and locate to work. On its first request, each client id gets a collection of six programmer id
 * pairs, and each pair is backed by a playback holding one cue and registered with
 * PlaybackManager. Fixtures added to the edit window go into one set that is shared by every
 * client and every programmer pair. GetProgrammerFixtures reads that set and ClearProgrammer
 * empties it. LocateFixtures adds fixtures to the set and drives their Bright control to full
 * through FixtureManager. Most other calls throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using System.Xml.XPath;
using Weltezo.Acw;
using Weltezo.TitanEmulator.Playbacks;

namespace Weltezo.TitanEmulator.Programmer
{
    /// <summary>
    /// Ping is the keep-alive answer and returns true, so the service reads as reachable for as
    /// long as it runs.
    /// </summary>
    class ProgrammerManager : IManager, IProgrammer, IAcwServiceKeepAlive
    {
        /// <summary>
        /// Keyed by the client id string. Each panel gets its collection on first request and keeps
        /// it until Reset clears it.
        /// </summary>
        private Dictionary<string, ContextProgrammerCollection> programmers = new Dictionary<string, ContextProgrammerCollection>();

        /// <summary>
        /// No method keys this set by client or programmer pair, so all panels share one edit
        /// window. Because it is a HashSet, adding a fixture twice keeps one entry, and the order
        /// of additions is not kept.
        /// </summary>
        private HashSet<int> programmerFixtures = new HashSet<int>();

        /// <summary>
        /// None of these three is set in this class, so each must be assigned first.
        /// GetPanelProgrammerPlaybacks needs IdManager and PlaybackManager, and LocateFixtures
        /// needs FixtureManager.
        /// </summary>
        public IdManager IdManager { get; set; }
        public PlaybackManager PlaybackManager { get; set; }
        public FixtureManager FixtureManager { get; set; }

        #region IManager Members

        /// <summary>
        /// Only the per-client map is cleared here. The shared fixture set survives, and this
        /// method does not unregister playbacks already given to PlaybackManager. A client's next
        /// request builds six new pairs with fresh ids.
        /// </summary>
        public void Reset()
        {
            programmers.Clear();
        }

        /// <summary>
        /// Load ignores the node it is given, so no programmer state is read from XML.
        /// </summary>
        public void Load(XPathNavigator node)
        {
        }

        public string XmlNodeName
        {
            get { return "programmer"; }
        }

        #endregion

        /// <summary>
        /// Repeated calls with the same client id return the same instance. For example, the first
        /// call for a client draws twelve ids from IdManager and registers six playbacks, while a
        /// second call draws nothing and returns the cached collection.
        /// </summary>
        public ContextProgrammerCollection GetPanelProgrammerPlaybacks(AcwClientId clientId)
        {
            ContextProgrammerCollection panelProgrammers;

            // The key is the ClientId string, so two AcwClientId objects with equal strings share
            // one collection.
            if(!programmers.TryGetValue(clientId.ClientId, out panelProgrammers))
            {
                // Each of the six CreateProgrammer calls draws its own ids and registers its own
                // playback, so no two pairs in a collection share ids.
                panelProgrammers = new ContextProgrammerCollection(CreateProgrammer(), CreateProgrammer(), CreateProgrammer(), CreateProgrammer(), CreateProgrammer(), CreateProgrammer());
                programmers[clientId.ClientId] = panelProgrammers;
            }

            return panelProgrammers;
        }

        /// <summary>
        /// Takes two fresh ids from IdManager to form the pair. It then builds a playback whose Id
        /// is the pair's PlaybackId and whose Cues list starts empty.
        /// </summary>
        private AcwProgrammerIdPair CreateProgrammer()
        {
            AcwProgrammerIdPair idPair = new AcwProgrammerIdPair(IdManager.GetId(), IdManager.GetId());

            ProgrammerPlayback pb = new ProgrammerPlayback()
            {
                Id = idPair.PlaybackId,
                Cues = new List<int>(),
            };

            // The playback's single cue uses the pair's CueId, so one pair names both the playback
            // and the cue inside it.
            pb.CreateCue(idPair.CueId);

            // Registration comes after the cue is created, so PlaybackManager receives the
            // playback with its cue already in place.
            PlaybackManager.RegisterPlayback(pb);
            return idPair;
        }

        /// <summary>
        /// Add the given fixtures to the edit window.
        /// </summary>
        public void AddEditFixturesOrdered(List<AcwFixtureLocation> fixtures, AcwProgrammerIdPair programmerIds, AcwClientId clientId)
        {
            // The simulated communication delay runs before the shared set changes.
            EmulatorHub.CommunicationDelay();
            // Only fixture ids are kept, and programmerIds and clientId are ignored. For example,
            // if the set holds {1, 2}, adding fixtures 2 and 3 leaves {1, 2, 3}.
            programmerFixtures.UnionWith(fixtures.Select(f => f.Id));
        }

        public void SetEditFixturesOrdered(List<AcwFixtureLocation> fixtures, AcwProgrammerIdPair programmerIds, AcwClientId clientId)
        {
            // The delay runs before the throw, so a caller waits out the simulated latency and
            // then gets NotSupportedException. The other delayed members that throw behave the
            // same way.
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public void UpdateEditFixturesOrder(List<AcwFixtureLocation> fixtures, AcwProgrammerIdPair programmerIds, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clears the fixtures held in the programmer.
        /// </summary>
        /// <param name="clearOptions"></param>
        public void ClearProgrammer(ClearOptions clearOptions, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            // This empties the whole shared set whatever clearOptions or clientId say, so clearing
            // from one panel clears it for all panels.
            programmerFixtures.Clear();
        }

        public PlaybackInformation CreateProgrammer(AcwClientId clientId, AcwOutputStream stream, ProgrammerType programmerType)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public void DeleteRestorePoint(int restorePointId, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public AcwPaletteMode GuessRecordPaletteMode(AcwRecordMask mask, AcwRecordMask forceRecordGroups, AcwRecordMask aliasControlsGroups, AcwProgrammerIdPair programmerIds)
        {
            EmulatorHub.CommunicationDelay();
            // Returns Preset whatever masks or programmer ids are passed.
            return AcwPaletteMode.Preset;
        }

        public bool DoesPanelProgrammerExist(AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public List<FixtureControlInformation> GetAllControlsInProgrammer(AcwRecordMask mask, AcwProgrammerIdPair programmerIds)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public IEnumerable<int> GetProgrammerFixtures(AcwProgrammerIdPair programmerIds)
        {
            EmulatorHub.CommunicationDelay();
            // Returns a new list built from the set, so later changes to the set do not show up in
            // the list and callers cannot alter the set through it. Enumeration order of a HashSet
            // is not defined.
            return new List<int>(programmerFixtures);
        }

        public void IncludeCue(int playbackId, int cueId, AcwProgrammerIdPair programmerIds, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public void IncludeCueFiltered(int playbackId, int cueId, List<int> fixtureIds, AcwRecordMask attributeMask, bool includeSharedPalettes, AcwProgrammerIdPair programmerIds, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public void IncludePlayback(int playbackId, AcwProgrammerIdPair programmerIds, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public bool IsFixtureControlInProgrammer(int FixtureId, int ControlId, AcwProgrammerIdPair programmerIds)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public void LoadRestorePoint(int restorePointId, RestoreMode mode, AcwProgrammerIdPair programmerIds, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public void LocateShapeFixturesDimmer(int shapeId, AcwProgrammerIdPair programmerIds, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public void LocateFixtureControls(AcwClientId clientId, IEnumerable<AcwFixtureLocation> fixtureIds, List<int> controlIds, AcwProgrammerIdPair programmerIds)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        /// <summary>
        /// Locates the fixtures with the given mask.  This method also updates the edit window
        /// with the list fo fixtures given.
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="fixtureIds"></param>
        /// <param name="mask"></param>
        /// <param name="locateMode"></param>
        /// <param name="programmerIds"></param>
        public void LocateFixtures(AcwClientId clientId, IEnumerable<AcwFixtureLocation> fixtureIds, AcwRecordMask mask, AcwLocateMode locateMode, AcwProgrammerIdPair programmerIds)
        {
            EmulatorHub.CommunicationDelay();

            // Materialising the sequence once means it is enumerated a single time, and the edit
            // set and the brightness call both see the same fixtures.
            List<AcwFixtureLocation> fixtures = fixtureIds.ToList();
            // This also adds its own communication delay on top of the one above.
            AddEditFixturesOrdered(fixtures, programmerIds, clientId);
            // Sets the Bright control of every located fixture to a range value scaled to 1.0,
            // passing AcwClientId.Empty instead of the caller's clientId. The mask and locateMode
            // parameters are not used. For example, locating fixtures 5 and 7 adds both to the
            // edit set and sets Bright to 1.0 on each.
            FixtureManager.SetFixtureControlCurrentValue(programmerIds, fixtures.Select(f => f.Id).ToList(), (int)AcwFixtureControl.Bright, new ControlValue((int)AcwValueType.RangeValue, new AcwRangeValue() { ScaledValue = 1.0f }), true, AcwClientId.Empty);

        }

        public void RecordLocate(AcwTransactionToken token, AcwRecordMask mask, AcwRecordMask aliasControlsGroups, bool shared, AcwProgrammerIdPair programmerIds, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public int SaveRestorePoint(AcwProgrammerIdPair programmerIds, bool includePaletteReferenceInSnapShot, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public void SetBlindMode(bool BlindModeActive)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        public void SetPresetLevel(List<FixtureLevel> levels, AcwProgrammerIdPair programmerIds, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        #region IProgrammer Members


        public void SetBlindMode(bool BlindModeActive, AcwProgrammerIdPair blindProgrammerIds, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        #endregion

        public void TryCue(AcwProgrammerIdPair programmerIds, AcwProgrammerIdPair previousCue, AcwOutputStream stream, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotSupportedException();
        }

        /// <summary>
        /// This and the members after it throw NotSupportedException at once, without the
        /// communication delay.
        /// </summary>
        public void LocateProgrammerCueTimes(AcwProgrammerIdPair programmers)
        {
            throw new NotSupportedException();
        }
        public void RecordRelease(AcwTransactionToken token, AcwRecordMask mask, AcwRecordMask aliasControlsGroups, bool shared, AcwProgrammerIdPair programmerIds, AcwClientId clientId)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<int> GetPalettesInProgrammer(AcwProgrammerIdPair programmerIds)
        {
            throw new NotSupportedException();
        }

        public AcwAppliedProgrammerPalettes GetPalettesAppliedInProgrammers(params int[] programmerPlaybackIds)
        {
            throw new NotSupportedException();
        }

        public void RefireProgrammer(AcwProgrammerIdPair programmerIds)
        {
            throw new NotSupportedException();
        }

        public void EnterABMode(AcwProgrammerIdPair liveProgrammerIds, AcwProgrammerIdPair abProgrammerIds, AcwClientId clientId)
        {
            throw new NotSupportedException();
        }

        public void InitialiseABCrossOver(AcwProgrammerIdPair liveProgrammerIds, AcwProgrammerIdPair abProgrammerIds, AcwClientId clientId)
        {
            throw new NotSupportedException();
        }

        public void CommitABMode(AcwClientId clientId, AcwProgrammerIdPair liveProgrammerIds, AcwProgrammerIdPair abProgrammerIds, AcwTimeSpan fadeTime, bool exitAbMode)
        {
            throw new NotSupportedException();
        }

        public void CommitProgrammer(AcwProgrammerIdPair sourceProgrammerIds, AcwProgrammerIdPair destProgrammerIds, float fadeTime, float fixtureOverlap, AcwClientId clientId)
        {
            throw new NotSupportedException();
        }

        public void DiscardABMode(AcwProgrammerIdPair abProgrammerIds, AcwProgrammerIdPair liveProgrammerIds, bool exitABMode, AcwClientId clientId)
        {
            throw new NotSupportedException();
        }

        public void PreloadABState(AcwClientId clientId, AcwTimeSpan preloadTime)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Answers without the communication delay.
        /// </summary>
        public bool Ping()
        {
            return true;
        }
    }
}
