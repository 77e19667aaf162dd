using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Entities;
using System.Xml.XPath;

namespace Weltezo.TitanEmulator.Playbacks
{
    /// <summary>
    /// Both maps are emptied together by Reset so no cue points at a removed playback.
    /// </summary>
    class PlaybackManager : IManager, IAcwServiceKeepAlive
    {
        private Dictionary<int, Playback> playbackIdMap = new Dictionary<int, Playback>(); 
        private Dictionary<int, int> cueIdToPlaybackIdMap = new Dictionary<int, int>(); 

        public void Reset()
        {
            playbackIdMap.Clear();
            cueIdToPlaybackIdMap.Clear();
        }

        internal IdManager IdManager { get; set; }
        public PaletteManager Palettes { get; set; }

        public void Load(XPathNavigator node)
        {
            foreach (XPathNavigator child in node.Select("Playback"))
            {
                var playback = new Playback();

                playback.Load(child, IdManager);
                // Indexer assignment lets a later Playback element with the same Id replace the
                // earlier one instead of throwing. Cues loaded here are not added to the cue map,
                // so a zero-playback cue lookup finds only cues of registered playbacks.
                playbackIdMap[playback.Id] = playback;

                // Palette playbacks are stored here as well as handed to the palette store, so
                // Palettes must be set before Load.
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
            get { return 3; }
            // Writes are ignored; the frequency always reads 3.
            set { }
        }

        public void Subscribe(Weltezo.Acw.Titan.Playbacks.Events.PlaybackEvents eventId, Weltezo.Acw.Events.IAcwEventFilter filter, string clientId)
        {
        }

        public void UnSubscribe(Weltezo.Acw.Titan.Playbacks.Events.PlaybackEvents eventId, string clientId)
        {
        }

        public void UnSubscribeAll(string clientId)
        {
        }

        internal void RegisterPlayback(Playback playback)
        {
            // Add throws on a duplicate Id, unlike Load, so a playback can be registered only
            // once.
            playbackIdMap.Add(playback.Id, playback);

            foreach (var cue in playback.Cues)
            {
                // A cue already mapped is reassigned to this playback; the last registration wins.
                cueIdToPlaybackIdMap[cue] = playback.Id;
            }
        }

        public PlaybackInformation GetPlayback(int playbackId)
        {
            EmulatorHub.CommunicationDelay();
            // An unknown playbackId throws KeyNotFoundException rather than returning null.
            return playbackIdMap[playbackId].GetInformation();
        }

        public PlaybackCueInformation GetPlaybackCue(int playbackId, int cueId)
        {
            EmulatorHub.CommunicationDelay();

            // A playbackId of 0 means the caller knows only the cue, so the owning playback is
            // looked up from the cue map; an unregistered cue throws KeyNotFoundException.
            if (playbackId == 0)
            {
                playbackId = cueIdToPlaybackIdMap[cueId]; 
            }

            return playbackIdMap[playbackId].GetCue(cueId);
        }

        public bool PlaybackExists(int playbackId)
        {
            EmulatorHub.CommunicationDelay();

            return playbackIdMap.ContainsKey(playbackId);
        }

        public List<PlaybackInformation> Playbacks
        {
            get 
            { 
                EmulatorHub.CommunicationDelay();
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
                return new List<int>();
            }
        }

        public LivePlaybackInformation LiveState(int playbackId, AcwOutputStream stream)
        {
            EmulatorHub.CommunicationDelay();
            return playbackIdMap[playbackId].GetLiveState(stream);
        }

        #region IAcwServiceKeepAlive Members

        public bool Ping()
        {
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
    }
}
