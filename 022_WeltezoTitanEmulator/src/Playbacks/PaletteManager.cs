/*
 * Answers palette and user-number queries from an in-memory set of playbacks passed in one at a
 * time through Load(Playback), which files each playback under its id and under its user number.
 * GetPalette, Palettes and GetPaletteIds build PaletteInformation from the stored playbacks
 * through ConvertInfo. DoesUserNumberExist and GetNextFreeUserNumber consult only the user-number
 * map. Every call that answers from the maps first waits through EmulatorHub.CommunicationDelay.
 * Reset empties both maps, so playbacks must be loaded again after it.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Linq;

using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers;


namespace Weltezo.TitanEmulator.Playbacks
{
    /// <summary>
    /// The XML Load(XPathNavigator) reads nothing, so the maps are filled only through
    /// Load(Playback).
    /// </summary>
    class PaletteManager : Weltezo.TitanEmulator.IManager, IPaletteLibrary, IAcwUserNumber, Weltezo.Acw.IAcwServiceKeepAlive
    {
        /// <summary>
        /// Playbacks keyed by Titan id; ids must be unique because Load(Playback) inserts with Add.
        /// </summary>
        Dictionary<int, Playback> playbackIdMap = new Dictionary<int, Playback>();
        /// <summary>
        /// The same playbacks keyed by user number, filled by Load(Playback) beside playbackIdMap.
        /// </summary>
        Dictionary<AcwUserNumber, Playback> userNumberMap = new Dictionary<AcwUserNumber, Playback>();


        #region IManager Members

        /// <summary>
        /// Both maps are cleared together so that DoesUserNumberExist never reports a number for a
        /// playback that GetPaletteIds no longer lists.
        /// </summary>
        public void Reset()
        {
            playbackIdMap.Clear();
            userNumberMap.Clear();
        }

        public void Load(System.Xml.XPath.XPathNavigator node)
        {

        }

        #endregion

        /// <summary>
        /// Add throws ArgumentException on a duplicate id before the user-number map is touched, so
        /// a rejected playback leaves both maps unchanged. The indexer on the user-number map
        /// overwrites instead, so when two playbacks share a user number, the later one wins there
        /// while both stay in the id map.
        /// </summary>
        public void Load(Playback playback)
        {
            playbackIdMap.Add(playback.Id, playback);
            userNumberMap[playback.UserNumber] = playback;
        }

        #region IManager Members


        /// <summary>
        /// Fixed element name reported through IManager.
        /// </summary>
        public string XmlNodeName
        {
            get { return "paletteManager"; }
        }

        #endregion

        #region IPaletteLibrary


        public void ApplyPaletteOrdered(AcwProgrammerIdPair programmerIds, int PaletteId, List<AcwFixtureLocation> Fixtures, List<int> groups, SelectionPattern selectionPattern, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags firingOptions, AcwClientId clientId, AcwOutputStream stream)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void ApplyQuickPalette(AcwProgrammerIdPair programmerIds, int PaletteId, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags firingOptions, AcwOutputStream stream, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void ApplyQuickPaletteToFixtures(AcwProgrammerIdPair programmerIds, int PaletteId, List<int> fixtures, AcwTimeSpan paletteTime, AcwTimeSpan masterTime, float FixtureOverlap, FireFlags firingOptions, AcwOutputStream stream, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<PresetPaletteInformation> CreateOrMergePresetPalettes(AcwTransactionToken token, List<int> fixtureIds, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        /// <summary>
        /// After the delay the call returns without storing the palette group or preset id
        /// anywhere.
        /// </summary>
        public void SetPresetPaletteInformation(AcwTransactionToken token, int paletteId, string paletteGroup, int presetId)
        {
            EmulatorHub.CommunicationDelay();
            return;
        }

        public int CreatePalette(AcwTransactionToken token, AcwPaletteMode paletteMode, AcwProgrammerIdPair programmerIds, AcwRecordMask mask, AcwRecordMask forceRecordGroups, AcwRecordMask aliasControlsGroups, bool recordPaletteReferences, bool autoUpdatePalettePlaybacks)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public PaletteInformation GetPalette(int PaletteId)
        {
            EmulatorHub.CommunicationDelay();
            // The id is used as a direct dictionary index, so an unknown palette id throws
            // KeyNotFoundException rather than returning null.
            return ConvertInfo(playbackIdMap[PaletteId]);
        }


        public List<AcwFixtureLocation> GetPaletteFixtures(int paletteId, AcwPaletteMode fixtureTypes)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public PaletteInformation GetPaletteFromUserNumber(AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<int> GetSharedFixtureTypes(int paletteId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public Dictionary<int, List<AcwPlaybackIdPair>> GetPlaybackCuesUsingPalettes(IEnumerable<int> paletteFilter)
        {
            throw new NotImplementedException();
        }

        public void IncludePalette(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int PaletteId, List<AcwFixtureLocation> Fixtures, AcwClientId clientId)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public List<PaletteInformation> Palettes
        {
            get
            {
                EmulatorHub.CommunicationDelay();
                // Each read builds new PaletteInformation objects in the id map's enumeration
                // order, so editing the returned list or its items does not change the stored
                // playbacks.
                return playbackIdMap.Values.Select(c => ConvertInfo(c)).ToList(); ;
            }
        }

        /// <summary>
        /// Only id, name, user number and icon are carried over; other palette fields keep their
        /// defaults.
        /// </summary>
        protected PaletteInformation ConvertInfo(Playback playback)
        {
            return new PaletteInformation()
            {
                Id = playback.Id,
                Legend = playback.Legend,
                UserNumber = playback.UserNumber,
                IconId = playback.IconId
            };
        }

        public List<int> GetPaletteIds()
        {
            EmulatorHub.CommunicationDelay();
            // A snapshot of the current ids, so later loads or a Reset do not alter a list already
            // returned.
            return playbackIdMap.Keys.ToList();
        }

        public void SetPaletteUserNumber(AcwTransactionToken token, int paletteId, AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void UpdatePalette(AcwTransactionToken token, AcwProgrammerIdPair programmerIds, int paletteId, AcwRecordMask mask, AcwRecordMask forceRecordGroups, AcwRecordMask aliasControlsGroups, bool overwrite, AcwPaletteMode paletteMode, bool autoUpdatePalettePlaybacks)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }
        #endregion

        #region IAcwUserNumber Members

        public bool DoesUserNumberExist(AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            // Only user numbers recorded by Load(Playback) count as taken; a playback whose number
            // was overwritten by a later one is not found here.
            return userNumberMap.ContainsKey(userNumber);
        }

        /// <summary>
        /// Steps one at a time from start until the number is absent from the user-number map, and
        /// returns start unchanged if it is already free. For example, with 2 and 3 taken, start 2
        /// searching up checks 2, then 3, then returns 4, while searching down returns 1.
        /// </summary>
        public AcwUserNumber GetNextFreeUserNumber(AcwUserNumber start, bool searchup)
        {
            EmulatorHub.CommunicationDelay();
            // Each step keeps only the first component, so a two-part number such as 3.2 becomes 4
            // after one step up.
            while (DoesUserNumberExist(start))
            {
                start = new AcwUserNumber(start[0] + (searchup ? 1 : -1));
            }
            return start;
        }

        public int GetTitanIdFromUserNumber(AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetUserNumber(AcwTransactionToken token, int titanId, AcwUserNumber userNumber)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        public void SetUserNumbers(AcwTransactionToken token, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        #endregion


        #region IAcwUserNumber Members


        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<int> ids, HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first)
        {
            EmulatorHub.CommunicationDelay();
            throw new NotImplementedException();
        }

        #endregion


        #region IAcwServiceKeepAlive Members

        /// <summary>
        /// Answers true at once, without the communication delay that the other calls wait through.
        /// </summary>
        public bool Ping()
        {
            return true;
        }

        #endregion
    }
}
