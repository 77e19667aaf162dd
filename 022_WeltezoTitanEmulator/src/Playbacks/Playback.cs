using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace Weltezo.TitanEmulator.Playbacks
{
    class Playback : PlaybackInformation
    {
        /// <summary>
        /// Cues keyed by Id; the Cues list inherited from PlaybackInformation is rebuilt from these
        /// keys after each add.
        /// </summary>
        Dictionary<int, PlaybackCue> cueIdMap = new Dictionary<int, PlaybackCue>();

        internal PlaybackCueInformation GetCue(int cueId)
        {
            return cueIdMap[cueId].GetInformation();
        }
        /// <summary>
        /// The ids of the cues that hold the fixture.
        /// </summary>
        internal IEnumerable<int> CuesUsing(int fixtureId)
        {
            return cueIdMap.Values.Where(cue => cue.FixturesInThisCue != null && cue.FixturesInThisCue.Any(location => location.Id == fixtureId)).Select(cue => cue.Id);
        }

        internal PlaybackInformation GetInformation()
        {
            return this;
        }


        public void CreateCue(int id)
        {
            PlaybackCue playbackCue = new PlaybackCue();
            playbackCue.Id = id;
            // Add throws on a duplicate cue Id, leaving Cues unchanged.
            cueIdMap.Add(playbackCue.Id, playbackCue);
            Cues = cueIdMap.Keys.ToList();
        }




        /// <summary>
        /// The live cue, or null while the playback is not live; cue 0 while it is loaded before
        /// its first cue or has no cues. One state serves every output stream.
        /// </summary>
        int? liveCue;

        internal bool IsLive
        {
            get { return liveCue.HasValue; }
        }

        /// <summary>
        /// Steps to the cue after the live one, back to the first after the last.
        /// </summary>
        internal LivePlaybackInformation Fire(AcwOutputStream stream)
        {
            int next = liveCue.HasValue ? Cues.IndexOf(liveCue.Value) + 1 : 0;
            liveCue = Cues.Count == 0 ? 0 : Cues[next % Cues.Count];
            return GetLiveState(stream);
        }

        /// <summary>
        /// The playback's level, 0 from its release until a fader sets it.
        /// </summary>
        internal float Level { get; set; }

        /// <summary>
        /// Puts a playback that is not live live before its first cue, which its next Go fires;
        /// false when it was live already.
        /// </summary>
        internal bool Load()
        {
            if (IsLive) return false;
            liveCue = 0;
            return true;
        }

        internal void Release()
        {
            liveCue = null;
            Level = 0;
        }

        internal LivePlaybackInformation GetLiveState(AcwOutputStream stream)
        {
            return new LivePlaybackInformation(Id, stream){
                State = IsLive ? LivePlaybackStates.Running : LivePlaybackStates.Stopped,
                Level = Level,
                LiveCue = liveCue ?? 0,
                ActiveCues = IsLive && Cues.Contains(liveCue.Value) ? new List<int> { liveCue.Value } : new List<int>()
            };
        }

        public void Load(XPathNavigator node, IdManager idManager)
        {
            XPathNavigator idNode = node.SelectSingleNode("@ID");
            Id = idNode.ValueAsInt;
            // Reserves the loaded Id with the id manager so it is not handed out again; a missing
            // ID attribute throws before this.
            idManager.ClaimReservedId(Id);

            XPathNavigator typeNode = node.SelectSingleNode("@Type");
            base.Type = (AcwPlaybackType)typeNode.ValueAsInt;

            XPathNavigator legendNode = node.SelectSingleNode("@Legend");
            if (legendNode != null)
            {
                Legend = legendNode.Value;
            }

            XPathNavigator iconNode = node.SelectSingleNode("@Icon");
            if (iconNode != null)
            {
                IconId = iconNode.ValueAsInt;
            }

            XPathNavigator userNumberNode = node.SelectSingleNode("@UserNumber");
            if (userNumberNode != null)
            {
                AcwUserNumber userNumber;
                // The return value is ignored, so a failed parse continues with whatever
                // userNumber holds afterwards.
                AcwUserNumber.TryParse(userNumberNode.Value, out userNumber);
                // A first component of -1 means no user number; a two-part number whose second
                // part is -1 collapses to its first part, so "5.-1" becomes 5.
                if (userNumber.Length >= 1 && userNumber[0] == -1)
                    base.UserNumber = AcwUserNumber.Empty;
                else
                    base.UserNumber = userNumber.Length == 2 && userNumber[1] == -1 ?
                       new AcwUserNumber(userNumber[0])
                       : userNumber;
            }
        }
    }
}
