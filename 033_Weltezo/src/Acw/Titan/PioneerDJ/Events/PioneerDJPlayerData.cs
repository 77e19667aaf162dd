/*
 * Holds the track and deck details of one DJ player, keyed by its id. The full constructor fills
 * every field; the id-only constructor leaves the rest at their defaults (null strings and arrays,
 * zero BPM, false flags). The deck state is kept as a serialized int and turned back into the
 * DeckState enum on read.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;
using LXProtocols.TCNet;

namespace Weltezo.Acw.Titan.PioneerDJ.Events
{
    [DataContract]
    public class PioneerDJPlayerData : AcwEventData
    {
        public PioneerDJPlayerData(int id, string trackName, string artist, double bpm, TimeSpan trackLength, byte[] smallWaveformData, byte[] bigWaveformData, bool syncMaster, DeckState deckState, AcwBeatData[] beatData, bool hasMasterBinding)
        {
            this.Id = id;
            this.TrackName = trackName;
            this.Artist = artist;
            this.BPM = bpm;
            this.SmallWaveformData = smallWaveformData;
            this.BigWaveformData = bigWaveformData;
            this.TrackLength = trackLength;
            this.SyncMaster = syncMaster;
            // Goes through the DeckState setter, which stores the enum's integer value in
            // deckState.
            this.DeckState = deckState;
            this.BeatData = beatData;
            this.HasMasterBinding = hasMasterBinding;

            //Don't forget the override!!!
            this.Key = this.BuildKey();
        }

        public PioneerDJPlayerData(int id)
        {
            this.Id = id;

            //Don't forget the override!!!
            this.Key = this.BuildKey();
        }

        [DataMember]
        public int Id { get; protected set; }
        [DataMember]
        public string TrackName { get; set; }
        [DataMember]
        public string Artist { get; set; }
        [DataMember]
        public double BPM { get; set; }
        [DataMember]
        public TimeSpan TrackLength { get; set; }
        [DataMember]
        public byte[] SmallWaveformData { get; set; }
        [DataMember]
        public byte[] BigWaveformData { get; set; }
        [DataMember]
        public AcwBeatData[] BeatData { get; set; }
        [DataMember]
        public bool SyncMaster { get; set; }

        /// <summary>
        /// Not a data member itself: only the backing int is serialized, so the contract carries a
        /// plain number.
        /// </summary>
        public DeckState DeckState
        {
            get
            {
                DeckState returnValue;
                // Rebuilds the enum by parsing the stored int's decimal text; if parsing fails,
                // the enum's default value is returned instead of throwing.
                if (!Enum.TryParse(this.deckState.ToString(), out returnValue))
                {
                    return default(DeckState);
                }

                return returnValue;
            }

            set
            {
                this.deckState = (int)value;
            }
        }

        /// <summary>
        /// Private but marked DataMember, so the serializer reads and writes it even though callers
        /// cannot.
        /// </summary>
        [DataMember]
        private int deckState { get; set; }
        [DataMember]
        public bool HasMasterBinding { get; set; }

        /// <summary>
        /// Key is the player id, so updates for the same player share one key.
        /// </summary>
        public override object BuildKey()
        {
            return this.Id;
        }
    }
}
